/*
 * Plays a live feed from a DirectShow video capture device, typically a TV tuner card, through a
 * filter graph, and exposes tuning, input-type and volume controls. Either Load overload creates
 * the graph, and BuildGraph takes its control interfaces and routes graph events to the owning
 * form. SetDevice then binds the configured capture device and renders its streams. Tuning members
 * use tunerFilter, so they need a loaded tuner device. Graph events arrive as WMGraphNotify window
 * messages and are drained in Message, and Dispose unwinds everything in roughly reverse order.
 * The COM storage interface and flag enums are declared alongside for interop.
 */
using System;
using System.Collections.Generic;
using System.Threading;

using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;

using DirectShowLib;
using Velravan.DShowPlayer;

namespace DirectShowLib.Utils
{
    /// <summary>
    /// Managed view of the COM structured-storage interface; with InterfaceIsIUnknown the methods
    /// must stay in this exact order because COM calls them by vtable slot, not by name.
    /// </summary>
    [ComImport, Guid("0000000b-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    internal interface IStorage
    {
        /// <summary>
        /// PreserveSig makes every method return the raw HRESULT instead of throwing, so callers
        /// must check the returned int themselves.
        /// </summary>
        [PreserveSig]
        int CreateStream([In, MarshalAs(UnmanagedType.LPWStr)] string pwcsName, [In] STGM grfMode, [In] int reserved1, [In] int reserved2, out IStream ppstm);
        [PreserveSig]
        int OpenStream([In, MarshalAs(UnmanagedType.LPWStr)] string pwcsName, [In] IntPtr reserved1, [In] STGM grfMode, [In] int reserved2, out IStream ppstm);
        [PreserveSig]
        int CreateStorage([In, MarshalAs(UnmanagedType.LPWStr)] string pwcsName, [In] STGM grfMode, [In] int reserved1, [In] int reserved2, out IStorage ppstg);
        [PreserveSig]
        int OpenStorage([In, MarshalAs(UnmanagedType.LPWStr)] string pwcsName, [In] IStorage pstgPriority, [In] STGM grfMode, [In] int snbExclude, [In] int reserved, out IStorage ppstg);
        [PreserveSig]
        int CopyTo([In] int ciidExclude, [In] Guid[] rgiidExclude, [In] string[] snbExclude, [In] IStorage pstgDest);
        [PreserveSig]
        int MoveElementTo([In, MarshalAs(UnmanagedType.LPWStr)] string pwcsName, [In] IStorage pstgDest, [In, MarshalAs(UnmanagedType.LPWStr)] string pwcsNewName, [In] STGM grfFlags);
        [PreserveSig]
        int Commit([In] STGC grfCommitFlags);
        [PreserveSig]
        int Revert();
        [PreserveSig]
        int EnumElements([In] int reserved1, [In] IntPtr reserved2, [In] int reserved3, [MarshalAs(UnmanagedType.Interface)] out object ppenum);
        [PreserveSig]
        int DestroyElement([In, MarshalAs(UnmanagedType.LPWStr)] string pwcsName);
        [PreserveSig]
        int RenameElement([In, MarshalAs(UnmanagedType.LPWStr)] string pwcsOldName, [In, MarshalAs(UnmanagedType.LPWStr)] string pwcsNewName);
        [PreserveSig]
        int SetElementTimes([In, MarshalAs(UnmanagedType.LPWStr)] string pwcsName, [In] System.Runtime.InteropServices.ComTypes.FILETIME pctime, [In] System.Runtime.InteropServices.ComTypes.FILETIME patime, [In] System.Runtime.InteropServices.ComTypes.FILETIME pmtime);
        [PreserveSig]
        int SetClass([In, MarshalAs(UnmanagedType.LPStruct)] Guid clsid);
        [PreserveSig]
        int SetStateBits([In] int grfStateBits, [In] int grfMask);
        [PreserveSig]
        int Stat(out System.Runtime.InteropServices.ComTypes.STATSTG pStatStg, [In] int grfStatFlag);
    }

    /// <summary>
    /// Commit options for IStorage.Commit; values are bit flags that may be OR-ed together.
    /// </summary>
    [Flags]
    internal enum STGC
    {
        Default = 0,
        Overwrite = 1,
        OnlyIfCurrent = 2,
        DangerouslyCommitMerelyToDiskCache = 4,
        Consolidate = 8
    }

    /// <summary>
    /// Access, sharing and creation flags combined with bitwise OR; Read, FailIfThere and Direct
    /// are all zero, so their presence cannot be detected by testing bits and they are simply the
    /// defaults when no other bit in their group is set.
    /// </summary>
    [Flags]
    internal enum STGM
    {
        Read = 0x00000000,
        Write = 0x00000001,
        ReadWrite = 0x00000002,
        ShareDenyNone = 0x00000040,
        ShareDenyRead = 0x00000030,
        ShareDenyWrite = 0x00000020,
        ShareExclusive = 0x00000010,
        Priority = 0x00040000,
        Create = 0x00001000,
        Convert = 0x00020000,
        FailIfThere = 0x00000000,
        Direct = 0x00000000,
        Transacted = 0x00010000,
        NoScratch = 0x00100000,
        NoSnapShot = 0x00200000,
        Simple = 0x08000000,
        DirectSWMR = 0x00400000,
        DeleteOnRelease = 0x04000000
    }

}

namespace Velravan.DShowPlayer
{
    /// <summary>
    /// Lifecycle states passed to ChangeState; TVPlayer itself moves only between Loaded, Playing
    /// and Disposed.
    /// </summary>
    public enum PlayerState
    {
        /// <summary>
        /// No media
        /// </summary>
        NotLoaded,
        /// <summary>
        /// Media loaded
        /// </summary>
        Loaded,
        /// <summary>
        /// Media played
        /// </summary>
        Playing,
        /// <summary>
        /// Player paused
        /// </summary>
        Paused,
        /// <summary>
        /// Player disposed
        /// </summary>
        Disposed,
        /// <summary>
        /// DVD Menu shown
        /// </summary>
        Menu,
        /// <summary>
        /// Set nowhere; the allocator waits while a player is in it.
        /// </summary>
        Pausing
    }

    /// <summary>
    /// Player for a capture device chosen by device path in the TvSettings passed to the
    /// constructor; nothing touches the device until a Load overload runs.
    /// </summary>
    public class TVPlayer : Player, IDisposable
    {
        /// <summary>
        /// Capture source filter bound from the device moniker; stays null when no device with the
        /// configured path exists, which Load treats as failure.
        /// </summary>
        private IBaseFilter tvdevice;
        /// <summary>
        /// Tuner control found on or around the capture filter; null for devices without a tuner,
        /// so every tuning member requires a device that exposes one.
        /// </summary>
        private IAMTVTuner tunerFilter;
        private IAMTVAudio audio;
        /// <summary>
        /// Only looked up when a tuner was found, and audio only when this crossbar lookup also
        /// succeeded.
        /// </summary>
        private IBaseFilter crossbar;
        private TvSettings tuner;
        private AMTunerModeType tunerMode;
        private AMTunerSubChannel videoSubChannel;
        private AMTunerSubChannel audioSubChannel;
        private bool hasSignal;
        /// <summary>
        /// Channel last read back from the tuner, used as the start point for AutoTune.
        /// </summary>
        private int channel;

        private InputType inputType;

        public enum InputType
        {
            Antenna,
            Cable
        }

        public TVPlayer(TvSettings tuner)
        {
            this.tuner = tuner;
        }

        /// <summary>
        /// Variant for custom rendering: AddVmr9 runs before SetDevice because SetDevice renders
        /// the video stream into vmr9, so the renderer must already exist. A null owner throws
        /// before any COM object is created; any later exception disposes the partial graph and
        /// rethrows. When no device matches, the player is disposed and the method returns without
        /// an exception, leaving the state Disposed.
        /// </summary>
        public override void Load(Form owner, IVMRSurfaceAllocator9 allocator)
        {
            mainForm = owner;
            if (mainForm == null)
            {
                throw new ArgumentException("A form is needed to receive messages");
            }
            try
            {
                graphBuilder = new FilterGraph() as IFilterGraph2;
                AddVmr9(allocator);
                BuildGraph();
                SetDevice();
                if (tvdevice == null)
                {
                    Dispose();
                    return;
                }
                ChangeState(PlayerState.Loaded);
            }
            catch
            {
                Dispose();
                throw;
            }
        }

        /// <summary>
        /// Variant for windowed rendering into a control; the notify window is the control's
        /// top-level form, which must exist before BuildGraph calls SetNotifyWindow. AddVmr9 is not
        /// called here, so RenderStream receives whatever vmr9 holds.
        /// </summary>
        public override void Load(Control targetControl)
        {
            this.targetControl = targetControl;
            mainForm = targetControl.TopLevelControl as Form;
            if (mainForm == null)
            {
                throw new ArgumentException("The target control does not have a toplevel form");
            }

            try
            {
                int hr = 0;
                graphBuilder = new FilterGraph() as IFilterGraph2;
                BuildGraph();
                SetDevice();
                if (tvdevice == null)
                {
                    Dispose();
                    return;
                }

                // The video window is only attached when the graph actually exposes working video
                // interfaces; noVideo is also read by Dispose to decide whether to detach it.
                noVideo = AudioOnly();

                if (!noVideo)
                {
                    // The handler is stored in resizeEvent so Dispose can unsubscribe the same
                    // delegate instance.
                    resizeEvent = new EventHandler(targetControl_Resize);
                    targetControl.Resize += resizeEvent;

                    hr = videoWindow.put_Owner(targetControl.Handle);
                    DsError.ThrowExceptionForHR(hr);

                    // Child style embeds the video inside the control; the clip flags stop the
                    // video from painting over sibling and child windows.
                    hr = videoWindow.put_WindowStyle(WindowStyle.Child | WindowStyle.ClipSiblings | WindowStyle.ClipChildren);
                    DsError.ThrowExceptionForHR(hr);

                    hr = videoWindow.SetWindowPosition(0, 0, targetControl.Width, targetControl.Height);
                    DsError.ThrowExceptionForHR(hr);
                }

                ChangeState(PlayerState.Loaded);
            }
            catch
            {
                Dispose();
                throw;
            }
        }

        /// <summary>
        /// Finds the configured device among all video input devices, binds it as an IBaseFilter,
        /// adds it to the graph and renders its audio and video, then reads the tuner's current
        /// input type, channel and mode.
        /// </summary>
        private void SetDevice()
        {
            DsDevice dev = null;
            object comObj = null;
            Guid iBaseFilterGUID = typeof(IBaseFilter).GUID;

            // Devices are matched by DevicePath; the first match is bound, and every DsDevice is
            // disposed.
            foreach (DsDevice d in DsDevice.GetDevicesOfCat(FilterCategory.VideoInputDevice))
            {
                // Only the first device whose path matches is bound; later duplicates are skipped.
                // comObj is obtained before d.Dispose runs, and the loop disposes every enumerated
                // device, the matched one included.
                if (dev == null && d.DevicePath == tuner.Device.DevicePath)
                {
                    dev = d;
                    dev.Mon.BindToObject(null, null, ref iBaseFilterGUID, out comObj);
                }
                d.Dispose();
            }

            if (dev == null)
                return;
            if (comObj == null)
                return;
            // Either the path not matching or the bind yielding nothing leaves tvdevice null,
            // which both Load overloads check.
            tvdevice = (IBaseFilter)comObj;

            ICaptureGraphBuilder2 capGraph = null;
            int hr = 0;

            // The capture graph builder is attached to the existing graph so the filters it
            // inserts land in graphBuilder.
            capGraph = new CaptureGraphBuilder2() as ICaptureGraphBuilder2;
            hr = capGraph.SetFiltergraph(graphBuilder);
            DsError.ThrowExceptionForHR(hr);

            hr = graphBuilder.AddFilter(tvdevice, "source filter");
            DsError.ThrowExceptionForHR(hr);

            IPin pinAudio;
            // Finds the first unconnected audio output pin on the capture filter, if any.
            hr = capGraph.FindPin(comObj, PinDirection.Output,
                                                null,
                                                MediaType.Audio,
                                                true, 0, out pinAudio);

            // this builds the pin to the audio smartTee and the audio renderer
            hr = graphBuilder.Render(pinAudio);

            // this builds the pin to the video smartTee and the vmr9 renderer
            hr = capGraph.RenderStream(PinCategory.Capture,
                                        MediaType.Video,
                                        tvdevice,
                                        null,
                                        vmr9);

            DsError.ThrowExceptionForHR(hr);

            object o;
            // With null category and media type, FindInterface searches the capture filter and the
            // filters connected to it, which is where tuner, crossbar and TV audio interfaces
            // usually live.
            hr = capGraph.FindInterface(null, null, tvdevice, typeof(IAMTVTuner).GUID, out o);

            if (hr >= 0)
            {
                // o is cleared after each hit so the next FindInterface call starts from a fresh
                // out value.
                this.tunerFilter = (IAMTVTuner)o;
                o = null;

                hr = capGraph.FindInterface(null, null, tvdevice, typeof(IAMCrossbar).GUID, out o);

                if (hr >= 0)
                {
                    this.crossbar = (IBaseFilter)o;
                    o = null;

                    hr = capGraph.FindInterface(null, null, tvdevice, typeof(IAMTVAudio).GUID, out o);

                    if (hr >= 0)
                    {
                        this.audio = (IAMTVAudio)o;
                        o = null;
                    }
                }
            }

            // A capture device without a tuner (a camera) has no input type or channel to read.
            if (tunerFilter == null)
                return;

            TunerInputType currentPinType;
            // Reads the input type of input index 0; only Antenna and Cable are mapped, so any
            // other value leaves inputType at its previous value, which is Antenna by default.
            hr = tunerFilter.get_InputType(0, out currentPinType);
            DsError.ThrowExceptionForHR(hr);

            switch (currentPinType)
            {
                case TunerInputType.Antenna:
                    inputType = InputType.Antenna;
                    break;
                case TunerInputType.Cable:
                    inputType = InputType.Cable;
                    break;
            }

            hr = tunerFilter.get_Channel(out channel, out videoSubChannel, out audioSubChannel);
            DsError.ThrowExceptionForHR(hr);

            hr = tunerFilter.get_Mode(out tunerMode);
            DsError.ThrowExceptionForHR(hr);
        }

        public bool HasSignal
        {
            get { return hasSignal; }
        }
        public int Channel
        {
            get { return channel; }
        }
        /// <summary>
        /// Requests the channel with default sub-channels, then reads the channel back so the
        /// Channel property reports what the tuner actually accepted. hasSignal is true only for
        /// SignalPresent; NoSignal or a tuner without signal-strength support both give false.
        /// Throws NullReferenceException when the device has no tuner.
        /// </summary>
        public void SetChannel(int channel)
        {
            int hr = tunerFilter.put_Channel(channel, AMTunerSubChannel.Default, AMTunerSubChannel.Default);
            DsError.ThrowExceptionForHR(hr);

            hr = tunerFilter.get_Channel(out this.channel, out videoSubChannel, out audioSubChannel);
            DsError.ThrowExceptionForHR(hr);

            AMTunerSignalStrength strength;
            hr = tunerFilter.SignalPresent(out strength);
            DsError.ThrowExceptionForHR(hr);

            hasSignal = (strength == AMTunerSignalStrength.SignalPresent);
        }


        /// <summary>
        /// Running the graph starts the live feed; there is no file end, so playback continues
        /// until stopped or an EC_COMPLETE event arrives.
        /// </summary>
        public override void Play()
        {
            int hr = mediaControl.Run();
            DsError.ThrowExceptionForHR(hr);

            ChangeState(PlayerState.Playing);
        }

        public InputType Input
        {
            get { return inputType; }
        }

        /// <summary>
        /// Returns the channel range the tuner reports for its current mode and input type.
        /// </summary>
        public void GetMaxAndMinChan(out int min, out int max)
        {
            int hr = tunerFilter.ChannelMinMax(out min, out max);
            DsError.ThrowExceptionForHR(hr);
        }

        /// <summary>
        /// The field is updated before put_InputType, so when that call throws, Input already
        /// reports the new type.
        /// </summary>
        public void SetInputType(int index, InputType type)
        {
            TunerInputType dsType = TunerInputType.Antenna;
            switch (type)
            {
                case InputType.Antenna:
                    dsType = TunerInputType.Antenna;
                    break;
                case InputType.Cable:
                    dsType = TunerInputType.Cable;
                    break;
            }

            this.inputType = type;

            int hr = tunerFilter.put_InputType(index, dsType);
            DsError.ThrowExceptionForHR(hr);
        }

        /// <summary>
        /// Scans starting from the last channel read in SetDevice or SetChannel; the station count
        /// reported by the tuner is discarded.
        /// </summary>
        public void AutoTune()
        {
            int stations;
            int hr = tunerFilter.AutoTune(channel, out stations);
            DsError.ThrowExceptionForHR(hr);
        }

        /// <summary>
        /// Keeps the video filling the whole control after every resize.
        /// </summary>
        private void targetControl_Resize(object sender, EventArgs e)
        {
            if (videoWindow != null)
            {
                int hr = videoWindow.SetWindowPosition(0, 0, targetControl.Width, targetControl.Height);
                DsError.ThrowExceptionForHR(hr);
            }
        }

        /// <summary>
        /// All control interfaces are casts on the same filter graph object, so they share its
        /// lifetime. SetNotifyWindow must run on the form's thread; when called from another
        /// thread, Invoke marshals a delegate that receives this player as its argument. The hash
        /// code passed as lParam comes back with every WMGraphNotify message.
        /// </summary>
        private void BuildGraph()
        {
            int hr = 0;
            DsError.ThrowExceptionForHR(hr);

            this.mediaControl = (IMediaControl)this.graphBuilder;
            this.mediaEventEx = (IMediaEventEx)this.graphBuilder;
            this.mediaSeeking = (IMediaSeeking)this.graphBuilder;
            this.mediaPosition = (IMediaPosition)this.graphBuilder;

            this.videoWindow = this.graphBuilder as IVideoWindow;
            this.basicVideo = this.graphBuilder as IBasicVideo;
            this.basicAudio = this.graphBuilder as IBasicAudio;

            if (mainForm.InvokeRequired)
            {
                mainForm.Invoke(new WaitCallback(o =>
                {
                    TVPlayer player = (TVPlayer)o;
                    // Uses the player passed in through Invoke rather than capturing this, so the
                    // delegate matches the single-object WaitCallback signature.
                    int hr2 = player.mediaEventEx.SetNotifyWindow(player.mainForm.Handle, WMGraphNotify, new IntPtr(player.GetHashCode()));
                    DsError.ThrowExceptionForHR(hr2);
                }), this);
            }
            else
            {
                hr = mediaEventEx.SetNotifyWindow(mainForm.Handle, WMGraphNotify, new IntPtr(this.GetHashCode()));
                DsError.ThrowExceptionForHR(hr);
            }
        }

        /// <summary>
        /// Reports true when the graph has no video interfaces or none is connected; any other
        /// failure from get_Visible is thrown, so only that interface error counts as audio-only.
        /// </summary>
        private bool AudioOnly()
        {
            int hr = 0;

            if (videoWindow == null || this.basicVideo == null)
            {
                return true;
            }

            OABool isVisible;
            hr = videoWindow.get_Visible(out isVisible);
            if (hr < 0)
            {
                // E_NOINTERFACE
                if (hr == unchecked((int)0x80004002))
                {
                    return true;
                }
                else
                {
                    DsError.ThrowExceptionForHR(hr);
                }
            }

            return false;
        }

        /// <summary>
        /// Events are detached first so no WMGraphNotify message reaches Message while interfaces
        /// are being released; the graph is stopped before the video window loses its owner. Every
        /// step checks for null, so it can run on a player that failed halfway through Load.
        /// </summary>
        public override void Dispose()
        {
            mainForm = null;
            int hr;

            if (mediaEventEx != null)
            {
                hr = mediaEventEx.SetNotifyWindow(IntPtr.Zero, 0, IntPtr.Zero);
            }

            // stop mediaControl
            if (this.mediaControl != null)
            {
                hr = this.mediaControl.Stop();
            }

            // stop using videoWindow         
            if (!this.noVideo && this.videoWindow != null && this.targetControl != null)
            {
                // Relinquish ownership
                hr = this.videoWindow.put_Visible(OABool.False);
                DsError.ThrowExceptionForHR(hr);
                hr = this.videoWindow.put_Owner(IntPtr.Zero);
                DsError.ThrowExceptionForHR(hr);
            }

            if (targetControl != null && resizeEvent != null)
            {
                targetControl.Resize -= resizeEvent;
            }


            // Errors while releasing tuner-related interfaces are swallowed so the remaining
            // cleanup always runs.
            try
            {
                if (tunerFilter != null)
                {
                    Marshal.ReleaseComObject(this.tunerFilter);
                }
                if (crossbar != null)
                {
                    Marshal.ReleaseComObject(this.crossbar);
                }
                if (audio != null)
                {
                    Marshal.ReleaseComObject(this.audio);
                }
            }
            catch { }

            tunerFilter = null;
            crossbar = null;
            audio = null;

            if (this.vmr9 != null)
            {
                Marshal.ReleaseComObject(this.vmr9);
                this.vmr9 = null;
            }

            // release all
            mediaControl = null;
            // These were obtained by casting graphBuilder, so they are only cleared here; the
            // graph itself is released once below.
            mediaSeeking = null;
            mediaPosition = null;
            mediaEventEx = null;
            videoWindow = null;
            basicVideo = null;
            basicAudio = null;

            // release remaining objects
            if (this.graphBuilder != null)
            {
                Marshal.ReleaseComObject(this.graphBuilder);
                this.graphBuilder = null;
            }


            ChangeState(PlayerState.Disposed);
        }

        /// <summary>
        /// Drains every queued graph event for each notify message: GetEvent with a zero timeout
        /// fails once the queue is empty, ending the loop, and each event's parameters are freed
        /// after handling. EC_COMPLETE stops the graph and returns the player to Loaded. Always
        /// returns false.
        /// </summary>
        protected override bool Message(ref Message m)
        {
            switch (m.Msg)
            {
                case WMGraphNotify:
                    IntPtr p1, p2;
                    int hr = 0;
                    EventCode evCode;

                    do
                    {
                        hr = mediaEventEx.GetEvent(out evCode, out p1, out p2, 0);
                        if (hr < 0)
                            break;

                        switch (evCode)
                        {
                            case EventCode.Complete:
                                {
                                    this.mediaControl.Stop();
                                    ChangeState(PlayerState.Loaded);
                                    break;
                                }
                            case EventCode.LengthChanged:
                                {
                                    break;
                                }
                        }

                        hr = mediaEventEx.FreeEventParams(evCode, p1, p2);
                    } while (hr == 0);
                    break;
            }
            return false;
        }

        /// <summary>
        /// Subtitle and audio-track selection do nothing for a live capture source.
        /// </summary>
        public override void EnableSubtitle(int id)
        {
        }

        public override void EnableAudioTrack(int id)
        {
        }

        /// <summary>
        /// Gets/sets the audio volume
        /// </summary>
        public int Volume
        {
            // IBasicAudio volume runs from -10000 (silence) to 0 (full) in hundredths of a
            // decibel; the getter maps it back to 0–100. Example: -2500 becomes 2500, then 25.0,
            // giving 100 - 25 = 75. Returns 0 when the graph has no audio interface.
            get
            {
                if (this.basicAudio != null)
                {
                    int vol;
                    this.basicAudio.get_Volume(out vol);

                    vol = vol * -1;
                    float nV = vol;
                    nV = nV / 100;
                    return (int)(100 - nV);
                }

                return 0;
            }
            // Clamps to 0–100, then maps linearly to -10000..0: 75 gives num 25 and
            // put_Volume(-2500); 0 gives -10000 and 100 gives 0.
            set
            {
                if (this.basicAudio != null)
                {
                    if (value > 100)
                    {
                        value = 100;
                    }
                    if (value < 0)
                    {
                        value = 0;
                    }
                    int hr;
                    int num = (100 - value);
                    hr = this.basicAudio.put_Volume(num * -100);
                    DsError.ThrowExceptionForHR(hr);
                }
            }
        }

        /// <summary>
        /// A live feed has no seekable position, so zero is always reported.
        /// </summary>
        protected override TimeSpan GetPosition()
        {
            return TimeSpan.Zero;
        }

        /// <summary>
        /// Lists the name and device path of every video input device; each DsDevice is disposed
        /// after its strings are copied. The DevicePath values listed here are what SetDevice
        /// compares against the configured tuner device.
        /// </summary>
        public static IEnumerable<InputDevice> CaptureDevices
        {
            get
            {
                List<InputDevice> list = new List<InputDevice>();

                foreach (DsDevice d in DsDevice.GetDevicesOfCat(FilterCategory.VideoInputDevice))
                {
                    list.Add(new InputDevice(d.Name, d.DevicePath));
                    d.Dispose();
                }

                return list;
            }
        }
    }
}
