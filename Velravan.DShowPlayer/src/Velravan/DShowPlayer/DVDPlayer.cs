/*
 * Plays a DVD volume through a DirectShow DVD graph whose VMR-9 renderer runs renderless on a
 * caller-supplied surface allocator. Load builds the graph and asks it to post its events to the
 * owner form as a private window message. Message drains those events and keeps titles, chapters,
 * tracks, angles, menu buttons and the playback position current. Navigation methods send
 * asynchronous DVD commands, keep each returned command object in a list, and finish them when the
 * matching command-end event arrives. Most calls are wrapped in BeforeSendAsync and
 * AfterSendAsync, and bookmarks persist the navigator state into named streams of a compound file.
 */
#region using directives

using System;
using System.Collections.Generic;
using System.IO;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Text.RegularExpressions;
using System.Windows.Forms;

using DirectShowLib;
using DirectShowLib.Dvd;
using DirectShowLib.Utils;

#endregion

namespace Velravan.DShowPlayer {
    /// <summary>
    /// Results of asynchronous DVD commands and domain changes reach this class only through
    /// Message, so the fields it keeps change only while the owner form's message loop runs.
    /// </summary>
    public class DVDPlayer: Player {
        #region declarations

        /// <summary>
        /// Pairs a command object returned by the DVD navigator with the kind of request that
        /// produced it, so the command-end event can decide which follow-up work to run.
        /// </summary>
        private class DvdCommand
        {
            internal IDvdCmd Command { get; set; }
            internal Command Type { get; set; }
        }

        /// <summary>
        /// Kinds of pending command. Only RootMenu, Seek and ChangeChapter trigger work when their
        /// command ends; TrackChange entries are released and removed with no further action.
        /// </summary>
        private enum Command
        {
            RootMenu,
            Seek,
            ChangeChapter,
            TrackChange
        }

        /// <summary>
        /// HRESULTs from the storage calls in SaveBookmark are cast to this enum, but the code only
        /// compares the result against zero.
        /// </summary>
        private enum STG_E
        {
            STG_E_ACCESSDENIED = -2147287035,
            STG_E_FILEALREADYEXISTS = -2147286960,
            STG_E_INSUFFICIENTMEMORY = -2147287032,
            STG_E_INVALIDFLAG = -2147286785,
            STG_E_INVALIDPOINTER = -2147287031,
            STG_E_INVALIDNAME = -2147286788,
            STG_E_INVALIDPARAMETER = -2147286953,
            STG_E_REVERTED = -2147286782,
            STG_E_TOOMANYOPENFILES = -2147287036
        }

        /// <summary>
        /// Static, so every player shares one bookmark file. It must be set before SaveBookmark or
        /// LoadBookmark, which pass it straight to the storage API.
        /// </summary>
        public static string BookMarkFile { get; set; }
        /// <summary>
        /// Message id given to SetNotifyWindow in Load; Message reads the graph's event queue only
        /// when this id arrives.
        /// </summary>
        private const int WM_DVD_EVENT = 0x8002;
        private IVMRSurfaceAllocator9 allocator = null;
        private IDvdGraphBuilder dvdGraphBuilder = null;
        private IDvdControl2 dvdControl = null;
        private IDvdInfo2 dvdInfo = null;
        private IAMLine21Decoder line21 = null;
        /// <summary>
        /// True while subpictures are switched off. It makes subpicture-change events report -1
        /// instead of the stream number.
        /// </summary>
        private bool subtitlesDisabled = false;
        /// <summary>
        /// Set from the second parameter of DvdButtonChange. MenuSelect does nothing while it is
        /// zero.
        /// </summary>
        private int selectedButton = 0;
        /// <summary>
        /// Number of menu buttons from the first parameter of DvdButtonChange. Zero blocks MenuMove
        /// and MenuSelect.
        /// </summary>
        private int buttons = 0;
        /// <summary>
        /// Last domain reported by DvdDomainChange. Title-change events refresh title info only
        /// while it is Title.
        /// </summary>
        private DvdDomain domain;

        public string File { get; set; }
        public int CurrentTitle { get; set; }
        public int CurrentChapter { get; set; }
        public int Titles { get; set; }
        public int Chapters { get; set; }

        public int CurrentAngle {get; set;}
        public int Angles {get; set;}

        public event EventHandler TitleChanged;
        public event EventHandler TrackChanged;
        public event EventHandler BeforeSendAsync;
        public event EventHandler AfterSendAsync;
        public event EventHandler DiskError;
        public event EventHandler DiskEjected;

        /// <summary>
        /// Cached playback time, updated by HMSF time events and by finished seek or chapter
        /// commands. GetPosition returns it as is.
        /// </summary>
        private TimeSpan position = new TimeSpan();

        /// <summary>
        /// Commands still waiting for their DvdCmdEnd event. Pause refuses to run while any entry
        /// remains.
        /// </summary>
        private List<DvdCommand> commands = new List<DvdCommand>();
        
        /// <summary>
        /// Calls that return this code are treated as refused by the disc: no exception is thrown
        /// and no command is recorded.
        /// </summary>
        public const int E_DVDOperationInhibited = -2147220874;

        #endregion

        #region constructor
        /// <summary>
        /// Only stores the path. The graph is built later in Load, which uses the directory of this
        /// path as the DVD volume.
        /// </summary>
        public DVDPlayer(string file)
        {
            this.File = file;
        }
        #endregion

        #region open
        /// <summary>
        /// Only the owner-form and allocator overload is supported, because events must be posted
        /// to a form handle and rendering is renderless.
        /// </summary>
        public override void Load(Control targetControl)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Must be called once before any other member. It leaves the graph running and the state
        /// Playing, and every failing step throws from DsError.
        /// </summary>
        public override void Load(Form owner, IVMRSurfaceAllocator9 allocator)
        {
            mainForm = owner;
            this.allocator = allocator;

            dvdGraphBuilder = (IDvdGraphBuilder)new DvdGraphBuilder();

            object o;
            // The DVD graph builder's own VMR-9 instance is obtained here, so it must be
            // configured before RenderDvdVideoVolume connects pins to it.
            int hr = dvdGraphBuilder.GetDvdInterface(typeof(IVMRFilterConfig9).GUID, out o);
            DsError.ThrowExceptionForHR(hr);

            vmr9 = (IBaseFilter)o;
            IVMRFilterConfig9 filterConfig = (IVMRFilterConfig9)o;
            // Renderless mode must be set before a surface allocator can be attached; otherwise
            // the VMR would draw into its own window.
            hr = filterConfig.SetRenderingMode(VMR9Mode.Renderless);
            DsError.ThrowExceptionForHR(hr);

            IVMRSurfaceAllocatorNotify9 allocatorNotify9 = (IVMRSurfaceAllocatorNotify9)o;
            // The allocator and the VMR are linked both ways: the VMR is told to ask this
            // allocator for surfaces, and the allocator is given the notify interface it reports
            // device changes through.
            hr = allocatorNotify9.AdviseSurfaceAllocator(IntPtr.Zero, allocator);
            DsError.ThrowExceptionForHR(hr);
            hr = allocator.AdviseNotify(allocatorNotify9);
            DsError.ThrowExceptionForHR(hr);

            IVMRMixerControl9 mixerControl = (IVMRMixerControl9)o;
            hr = mixerControl.SetMixingPrefs(VMR9MixerPrefs.NoDecimation | VMR9MixerPrefs.BiLinearFiltering | VMR9MixerPrefs.RenderTargetYUV);
            DsError.ThrowExceptionForHR(hr);

            AMDvdRenderStatus status;
            // The volume path is the folder holding File. For example "D:\VIDEO_TS\VIDEO_TS.IFO"
            // renders "D:\VIDEO_TS".
            hr = dvdGraphBuilder.RenderDvdVideoVolume(Path.GetDirectoryName(File), AMDvdGraphFlags.HWDecPrefer, out status);
            DsError.ThrowExceptionForHR(hr);

            IGraphBuilder graphBuilder;
            hr = dvdGraphBuilder.GetFiltergraph(out graphBuilder);
            DsError.ThrowExceptionForHR(hr);
            // All four casts query the one filter graph, so Dispose releases only graphBuilder and
            // just clears the other references.
            this.graphBuilder = (IFilterGraph2)graphBuilder;
            this.mediaControl = (IMediaControl)graphBuilder;
            this.mediaEventEx = (IMediaEventEx)graphBuilder;
            this.mediaSeeking = (IMediaSeeking)graphBuilder;

            // The instance hash code is passed as the message's lParam. Message does not check it,
            // so each form should host one player.
            hr = mediaEventEx.SetNotifyWindow(mainForm.Handle, WM_DVD_EVENT, new IntPtr(this.GetHashCode()));
            DsError.ThrowExceptionForHR(hr);
            
            dvdGraphBuilder.GetDvdInterface(typeof(IAMLine21Decoder).GUID, out o);
            line21 = (IAMLine21Decoder)o;

            if(line21 != null)
            {            
                hr = line21.SetCurrentService(AMLine21CCService.None);
                DsError.ThrowExceptionForHR(hr);
            }

            dvdGraphBuilder.GetDvdInterface(typeof(IDvdControl2).GUID, out o);
            dvdControl = (IDvdControl2)o;

            // Turns on the per-second DvdCurrentHmsfTime events that keep position current.
            hr = dvdControl.SetOption(DvdOptionFlag.HMSFTimeCodeEvents, true);
            DsError.ThrowExceptionForHR(hr);
            // Stopping then does not reset the navigator to the start of the disc.
            hr = dvdControl.SetOption(DvdOptionFlag.ResetOnStop, false);
            DsError.ThrowExceptionForHR(hr);
            
            dvdGraphBuilder.GetDvdInterface(typeof(IDvdInfo2).GUID, out o);
            dvdInfo = (IDvdInfo2)o;

            int volumes, volume, titles;
            DvdDiscSide side;
            // The values read here are not stored. The call only serves as a check that throws
            // when the volume information cannot be read.
            hr = dvdInfo.GetDVDVolumeInfo(out volumes, out volume, out side, out titles);
            DsError.ThrowExceptionForHR(hr);

            mediaControl.Run();
            ChangeState(PlayerState.Playing);
        }
        #endregion

        #region methods

        #region player methods


        /// <summary>
        /// Not recorded in commands: the resulting track number arrives through
        /// DvdAudioStreamChange instead. Does nothing while paused.
        /// </summary>
        public override void EnableAudioTrack(int id)
        {
            if (! CanUseCommands())
                return;

            if (BeforeSendAsync != null)
                BeforeSendAsync(this, null);

            IDvdCmd cmd;
            int hr = dvdControl.SelectAudioStream(id, DvdCmdFlags.Flush | DvdCmdFlags.SendEvents, out cmd);
            
            // Any other failure throws before AfterSendAsync, so the two events are not always
            // paired.
            if (hr != E_DVDOperationInhibited)
                DsError.ThrowExceptionForHR(hr);

            if (AfterSendAsync != null)
                AfterSendAsync(this, null);
        }

        /// <summary>
        /// Id -1 means subtitles off and matches the "Subtitles off" entry that UpdateTitleInfo
        /// adds. Calls are ignored while paused.
        /// </summary>
        public override void EnableSubtitle(int id)
        {
            if (!CanUseCommands() || state == PlayerState.Paused) return;

            if (BeforeSendAsync != null) BeforeSendAsync(this, null);

            IDvdCmd cmd;
            int hr = 0;
            // Turning subtitles off only switches the subpicture off; stream -1 is never selected.
            if (id == -1)
            {
                hr = dvdControl.SetSubpictureState(false, DvdCmdFlags.Flush | DvdCmdFlags.SendEvents, out cmd);
                if (hr != E_DVDOperationInhibited)
                {
                    DsError.ThrowExceptionForHR(hr);
                    commands.Add(new DvdCommand() { Type = Command.TrackChange, Command = cmd });
                    subtitle = -1;
                    subtitlesDisabled = true;
                }
                if (AfterSendAsync != null) AfterSendAsync(this, null);
                return;
            }

            else if (id != -1)
            {
                hr = dvdControl.SetSubpictureState(true, DvdCmdFlags.Flush | DvdCmdFlags.SendEvents, out cmd);
                if (hr != E_DVDOperationInhibited)
                {
                    DsError.ThrowExceptionForHR(hr);
                    commands.Add(new DvdCommand() { Type = Command.TrackChange, Command = cmd });
                    subtitlesDisabled = false;
                    
                }
            }
            // Reached only for a real stream id, after the subpicture has been switched on. Both
            // commands are queued so their ends are collected in Message.
            hr = dvdControl.SelectSubpictureStream(id, DvdCmdFlags.Flush | DvdCmdFlags.SendEvents, out cmd);
            if (hr != E_DVDOperationInhibited)
            {
                DsError.ThrowExceptionForHR(hr);
                commands.Add(new DvdCommand() { Type = Command.TrackChange, Command = cmd });
            }
            if (AfterSendAsync != null) AfterSendAsync(this, null);
        }

        /// <summary>
        /// Returns the cached value from events rather than querying mediaSeeking, so it moves only
        /// while window messages are processed.
        /// </summary>
        protected override TimeSpan GetPosition()
        {
            return position;
        }

        /// <summary>
        /// Resumes both the DVD navigator and the graph. If the navigator refuses to unpause, the
        /// graph is not run and the state stays as it was.
        /// </summary>
        public override void Play()
        {
            if (BeforeSendAsync != null)
                BeforeSendAsync(this, null);

            int hr = dvdControl.Pause(false);
            if (hr != E_DVDOperationInhibited)
            {
                DsError.ThrowExceptionForHR(hr);
                hr = mediaControl.Run();
                DsError.ThrowExceptionForHR(hr);
            }
            if (AfterSendAsync != null)
                AfterSendAsync(this, null);

            if (hr != E_DVDOperationInhibited)
                ChangeState(PlayerState.Playing);
        }

        /// <summary>
        /// Always returns false whether or not a DVD event was handled.
        /// </summary>
        protected override bool Message(ref Message m)
        {

            if (mediaEventEx != null)
            {
                if (m.Msg == WM_DVD_EVENT)
                {

                    IntPtr eParam1, eParam2;
                    int hr = 0;
                    EventCode eCode;

                    do
                    {
                        // A timeout of 0 reads without waiting, so the loop empties the queue and
                        // stops at the first failed read.
                        hr = mediaEventEx.GetEvent(out eCode, out eParam1, out eParam2, 0);

                        if (hr < 0) break;

                        switch (eCode)
                        {
                            case EventCode.Paused:
                                ChangeState(PlayerState.Paused);
                                break;
                            case EventCode.DvdDomainChange:

                                if (BeforeSendAsync != null) BeforeSendAsync(this, null);

                                // The new domain arrives in the first event parameter.
                                domain = (DvdDomain)(int)eParam1;
                                switch (domain)
                                {
                                    case DvdDomain.FirstPlay:
                                        ChangeState(PlayerState.Playing);
                                        break;
                                    case DvdDomain.VideoManagerMenu:
                                    case DvdDomain.VideoTitleSetMenu:
                                        ChangeState(PlayerState.Menu);
                                        // Menus have no title streams, so track lists are emptied
                                        // and their counts refreshed.
                                        Subtitles.Clear();
                                        AudioTracks.Clear();
                                        UpdateTrackAmount();
                                     
                                        break;
                                    case DvdDomain.Title:
                                        ChangeState(PlayerState.Playing);
                                        // The domain is read again from the navigator. Title info
                                        // is refreshed only once the title number is known from an
                                        // earlier title-change event.
                                        dvdInfo.GetCurrentDomain(out domain);
                                        if (domain == DvdDomain.Title && CurrentTitle > 0)
                                        {
                                            UpdateTitleInfo(CurrentTitle);
                                        }
                                        break;
                                    case DvdDomain.Stop:
                                        ChangeState(PlayerState.Paused);
                                        break;
                                }
                                if (AfterSendAsync != null) AfterSendAsync(this, null);
                                break;
                            case EventCode.DvdTitleChange:
                                // The title number is stored even outside the Title domain, so the
                                // later domain change to Title can use it.
                                CurrentTitle = eParam1.ToInt32();
                                if (BeforeSendAsync != null) BeforeSendAsync(this, null);
                                // Track indices are reset to -1 before UpdateTitleInfo reads the
                                // current streams of the new title again.
                                if (domain == DvdDomain.Title)
                                {
                                    audioTrack = subtitle = -1;
                                    UpdateTitleInfo(CurrentTitle);
                                }
                                if (AfterSendAsync != null) AfterSendAsync(this, null);
                                if (TrackChanged != null) TrackChanged(this, EventArgs.Empty);
                                break;
                            case EventCode.DvdChapterStart:
                                CurrentChapter = eParam1.ToInt32();
                                ChangeState(PlayerState.Playing);
                                if (TrackChanged != null) TrackChanged(this, EventArgs.Empty);
                                break;
                            case EventCode.DvdAudioStreamChange:
                                audioTrack = eParam1.ToInt32();
                                if (TrackChanged != null) TrackChanged(this, EventArgs.Empty);
                                break;
                            case EventCode.DvdSubPicictureStreamChange:
                                // Subpicture changes inside menus do not touch subtitle or raise
                                // TrackChanged.
                                if (state != PlayerState.Menu)
                                {
                                    if (!subtitlesDisabled)
                                        subtitle = eParam1.ToInt32();
                                    else subtitle = -1;
                                    if (TrackChanged != null) TrackChanged(this, EventArgs.Empty);
                                }
                                break;
                            case EventCode.DvdAngleChange:
                                // This event carries the angle count in the first parameter and
                                // the current angle in the second.
                                Angles = eParam1.ToInt32();
                                CurrentAngle = eParam2.ToInt32();
                                if (TrackChanged != null) TrackChanged(this, EventArgs.Empty);
                                break;
                            // Only cached here; MenuMove and MenuSelect check these values before
                            // acting.
                            case EventCode.DvdButtonChange:
                                buttons = eParam1.ToInt32();
                                selectedButton = eParam2.ToInt32();
                                break;

                            case EventCode.DvdError:

                                if (DiskError != null)
                                    DiskError(this, null);

                                break;
                            case EventCode.DvdAnglesAvailable:
                                if (BeforeSendAsync != null) BeforeSendAsync(this, null);
                                // A first parameter of 1 means angles are available, so count and
                                // current angle are read. Any other value resets both to a single
                                // angle.
                                if (eParam1.ToInt32() == 1)
                                {
                                    int angles, angle;
                                    dvdInfo.GetCurrentAngle(out angles, out angle);
                                    Angles = angles;
                                    CurrentAngle = angle;
                                }
                                else CurrentAngle = Angles = 1;
                                if (AfterSendAsync != null) AfterSendAsync(this, null);
                                break;
                            case EventCode.DvdCmdEnd:
                                if (BeforeSendAsync != null) BeforeSendAsync(this, null);
                                // Turns the event's cookie into the command object, which is then
                                // matched by reference against the stored list.
                                hr = dvdInfo.GetCmdFromEvent(eParam1, out IDvdCmd pOutCmd);

                                for (int i = 0; i < commands.Count; i++)
                                {
                                    // Each matching entry is handled and removed. RemoveAt(i--)
                                    // moves the index back so the element shifted into slot i is
                                    // not skipped.
                                    if (commands[i].Command == pOutCmd)
                                    {
                                        switch (commands[i].Type)
                                        {
                                            case Command.RootMenu:
                                                ChangeState(PlayerState.Menu);
                                                break;
                                            case Command.Seek:
                                            case Command.ChangeChapter:
                                                hr = dvdInfo.GetCurrentLocation(out DvdPlaybackLocation2 location);
                                                DsError.ThrowExceptionForHR(hr);
                                                CurrentChapter = location.ChapterNum;
                                                CurrentTitle = location.TitleNum;
                                                // Frames are dropped: a location of 0:12:34 plus 20
                                                // frames gives a position of 12 minutes 34 seconds.
                                                position = new TimeSpan(location.TimeCode.bHours, location.TimeCode.bMinutes, location.TimeCode.bSeconds);
                                                ChangeState(PlayerState.Playing);
                                                break;
                                        }
                                        Marshal.ReleaseComObject(commands[i].Command);
                                        commands.RemoveAt(i--);
                                    }
                                }
                                // The object from GetCmdFromEvent is released separately from the
                                // stored reference, whether or not a match was found.
                                Marshal.ReleaseComObject(pOutCmd);
                                if (AfterSendAsync != null) AfterSendAsync(this, null);
                                break;
                            case EventCode.DvdDiscEjected:

                                if (DiskEjected != null)
                                    DiskEjected(this, null);

                                break;
                            case EventCode.DvdCurrentHmsfTime:
                                // The packed time code is split into bytes, lowest first on a
                                // little-endian machine: hours, minutes, seconds, frames. For
                                // example 0x001E0201 gives bytes 01, 02, 1E, 00, which is 1 h 2
                                // min 30 s; the frame byte is ignored.
                                byte[] bytes = BitConverter.GetBytes(eParam1.ToInt32());
                                position = new TimeSpan(bytes[0], bytes[1], bytes[2]);

                                break;
                        }

                        // Each event's parameters are freed. The loop continues while this returns
                        // 0, and otherwise ends once GetEvent reports an empty queue.
                        hr = mediaEventEx.FreeEventParams(eCode, eParam1, eParam2);
                    } while (hr == 0);
                }
            }

            return false;
        }

        /// <summary>
        /// Ticks are a TimeSpan count: an absolute target, or an offset added to the cached
        /// position. Only hours, minutes and seconds reach the navigator.
        /// </summary>
        public void Seek(long ticks, bool absolute)
        {
            // A paused player is resumed first. If Play could not leave the paused state, the seek
            // is dropped.
            if (!CanUseCommands())
                Play();

            if (!CanUseCommands())
                return;

            if (BeforeSendAsync != null)
                BeforeSendAsync(this, null);

            DvdHMSFTimeCode tc = new DvdHMSFTimeCode();
            if (! absolute)
                ticks += position.Ticks;
            // The target is clamped to [0, duration]. For example, position 0:05:00 with a
            // relative -10 minutes gives 0, and a target past the end lands exactly on duration.
            if (ticks < 0) ticks = 0;
            if (ticks >= duration.Ticks) ticks = duration.Ticks;

            // Fractions of a second are dropped: 90.7 s becomes 0 h 1 min 30 s. Hours come from
            // TimeSpan.Hours, so whole days are not carried.
            TimeSpan cur = new TimeSpan(ticks);
            tc.bSeconds = (byte)cur.Seconds;
            tc.bMinutes = (byte)cur.Minutes;
            tc.bHours = (byte)cur.Hours;

            int hr = 0;

            // Waits up to 1000 ms for any pending graph state transition before the jump is
            // issued; the returned state is not otherwise used.
            hr = mediaControl.GetState(1000, out FilterState state);
            DsError.ThrowExceptionForHR(hr);

            // The command is recorded as Seek, so its end reads the new location and updates
            // chapter, title and position.
            hr = dvdControl.PlayAtTime(tc, DvdCmdFlags.Flush | DvdCmdFlags.SendEvents, out IDvdCmd cmd);
            if (hr != E_DVDOperationInhibited)
            {
                DsError.ThrowExceptionForHR(hr);
                commands.Add(new DvdCommand() { Type = Command.Seek, Command = cmd });
            }
            if (AfterSendAsync != null)
                AfterSendAsync(this, null);
        }
        #endregion

        /// <summary>
        /// The graph is stopped first, with errors swallowed. Then event delivery to the form is
        /// switched off so no messages arrive for freed interfaces.
        /// </summary>
        public override void Dispose()
        {
            if (dvdControl != null && mediaControl != null)
            {
                try
                {
                    DsError.ThrowExceptionForHR(mediaControl.Stop());
                }
                catch { }
            }
            if (mediaEventEx != null)
            {
                mediaEventEx.SetNotifyWindow(IntPtr.Zero, 0, IntPtr.Zero);
            }
            if (dvdInfo != null)
            {
                Marshal.ReleaseComObject(dvdInfo);
                dvdInfo = null;
            }
            if (dvdControl != null)
            {
                Marshal.ReleaseComObject(dvdControl);
                dvdControl = null;
            }
            if (vmr9 != null)
            {
                Marshal.ReleaseComObject(vmr9); 
                vmr9 = null;
            }
            if (line21 != null)
            {
                Marshal.ReleaseComObject(line21); line21 = null;
            }
            // These were casts of graphBuilder in Load, so they are only cleared here and the
            // graph object is released once below.
            mediaControl = null;
            mediaSeeking = null;
            mediaPosition = null;
            mediaEventEx = null;
            if (graphBuilder != null)
            {
                Marshal.ReleaseComObject(graphBuilder);
                graphBuilder = null;
            }
            if (dvdGraphBuilder != null)
            {
                Marshal.ReleaseComObject(dvdGraphBuilder); dvdGraphBuilder = null;
            }
        }
        
            /// <summary>
            /// Releases the runtime wrapper of every filter that the graph's enumerator hands out,
            /// one at a time, and always releases the enumerator in finally. Throws on a null
            /// graph.
            /// </summary>
            private void DisposeFilter(IGraphBuilder graphBuilder)
            {
                int hr = 0;

                if (graphBuilder == null)
                {
                    throw new ArgumentNullException("graphBuilder");
                }
                // Enum the filters
                hr = graphBuilder.EnumFilters(out IEnumFilters enumFilters);
                DsError.ThrowExceptionForHR(hr);

                try
                {
                    IBaseFilter[] persist = new IBaseFilter[1];

                    // Next returns 0 only while it filled the one-element array, so the loop ends
                    // at the last filter or on a failure.
                    while (enumFilters.Next(persist.Length, persist, IntPtr.Zero) == 0)
                    {
                        Marshal.ReleaseComObject(persist[0]);
                    }
                }
                finally
                {
                    Marshal.ReleaseComObject(enumFilters);
                }
            }

            /// <summary>
            /// Works only after a DvdButtonChange event has reported buttons on screen. A refused
            /// move is ignored and any other failure throws.
            /// </summary>
            public void MenuMove(DvdRelativeButton button)
            {
                if(dvdControl != null && buttons!=0)
                {
                    int hr = dvdControl.SelectRelativeButton(button);
                    if (hr != E_DVDOperationInhibited) DsError.ThrowExceptionForHR(hr);
                }
            }

            /// <summary>
            /// Activates the highlighted button, but only when both a button count and a selected
            /// button have been reported.
            /// </summary>
            public void MenuSelect()
            {
                if(dvdControl != null && selectedButton != 0 && buttons != 0)
                {
                    int hr = dvdControl.ActivateButton();
                    if (hr != E_DVDOperationInhibited) DsError.ThrowExceptionForHR(hr);
                }
            }

            /// <summary>
            /// Like Seek, a paused player is resumed first. Only a success code records the
            /// command, and every failure, the inhibited code included, is ignored without an
            /// exception.
            /// </summary>
            public void SetChapter(int chapter)
            {
                if (!CanUseCommands()) Play();

                if (!CanUseCommands()) return;

                if (BeforeSendAsync != null) BeforeSendAsync(this, null);

                int hr = dvdControl.PlayChapter(chapter, DvdCmdFlags.Flush | DvdCmdFlags.SendEvents, out IDvdCmd cmd);

                // Recorded as ChangeChapter, so its command end reads the new chapter, title and
                // time.
                if (hr >= 0) commands.Add(new DvdCommand() { Type = Command.ChangeChapter, Command = cmd });
                if (AfterSendAsync != null) AfterSendAsync(this, null);
            }

            public void NextChapter()
            {

                if (!CanUseCommands()) Play();

                if (!CanUseCommands()) return;

                if (BeforeSendAsync != null) BeforeSendAsync(this, null);

                int hr = dvdControl.PlayNextChapter(DvdCmdFlags.Flush | DvdCmdFlags.SendEvents, out IDvdCmd cmd);

                if (hr >= 0) commands.Add(new DvdCommand() { Type = Command.ChangeChapter, Command = cmd });
                if (AfterSendAsync != null) AfterSendAsync(this, null);
            }

            public void PreviousChapter()
            {

                if (! CanUseCommands())
                    Play();

                if (!CanUseCommands())
                    return;

                if (BeforeSendAsync != null)
                    BeforeSendAsync(this, null);

                int hr = dvdControl.PlayPrevChapter(DvdCmdFlags.Flush | DvdCmdFlags.SendEvents, out IDvdCmd cmd);

                if (hr >= 0) commands.Add(new DvdCommand() { Type = Command.ChangeChapter, Command = cmd });
                if (AfterSendAsync != null) AfterSendAsync(this, null);
            }

            /// <summary>
            /// Refused while any DVD command is pending, and also when the navigator reports the
            /// operation as inhibited. Only when both the navigator and the graph pause does the
            /// state become Paused.
            /// </summary>
            public void Pause()
            {
                if (commands.Count > 0)
                    return;

                int hr = dvdControl.Pause(true);
                if (hr != E_DVDOperationInhibited)
                {
                    DsError.ThrowExceptionForHR(hr);
                    hr = mediaControl.Pause();
                    DsError.ThrowExceptionForHR(hr);
                    ChangeState(PlayerState.Paused);
                }

            }
        #endregion

        /// <summary>
        /// Commands are allowed in every state except Paused, including Menu.
        /// </summary>
        private bool CanUseCommands()
        {
            return state != PlayerState.Paused;
        }

        /// <summary>
        /// Returns true only when ShowMenu returns exactly 0; an inhibited call gives false without
        /// an exception. The state changes to Menu only when the command's end event arrives.
        /// </summary>
        public bool RootMenu()
        {
            if (! CanUseCommands())
                return false;

            if (BeforeSendAsync != null)
                BeforeSendAsync(this, null);

            if (dvdControl == null)
                return false;
            int hr = dvdControl.ShowMenu(DvdMenuId.Root, DvdCmdFlags.Flush | DvdCmdFlags.SendEvents, out IDvdCmd cmd);
            if (hr != E_DVDOperationInhibited)
            {
                DsError.ThrowExceptionForHR(hr);
                commands.Add(new DvdCommand() { Command = cmd, Type = Command.RootMenu });
            }
            if (AfterSendAsync != null)
                AfterSendAsync(this, null);

            return hr == 0;
        }

        /// <summary>
        /// Rebuilds duration, chapter count and both track lists for the given title, reads the
        /// current subpicture, then raises TitleChanged and refreshes the track counts.
        /// </summary>
        private void UpdateTitleInfo(int title)
        {
            int hr;
            DvdTitleAttributes atts = new DvdTitleAttributes();
            DvdHMSFTimeCode totalTime = new DvdHMSFTimeCode();

            // The total time comes from the navigator's current title, not from the title
            // argument, and frames are dropped when building duration.
            hr = dvdInfo.GetTotalTitleTime(totalTime, out DvdTimeCodeFlags flags);
            DsError.ThrowExceptionForHR(hr);
            duration = new TimeSpan(totalTime.bHours, totalTime.bMinutes, totalTime.bSeconds);

            hr = dvdInfo.GetTitleAttributes(title, out DvdMenuAttributes menuAtt, atts);
            DsError.ThrowExceptionForHR(hr);
            //Chapters
            hr = dvdInfo.GetNumberOfChapters(title, out int chapters);
            DsError.ThrowExceptionForHR(hr);
            Chapters = chapters;

            // Both lists are keyed by stream index, so the ids given to EnableAudioTrack and
            // EnableSubtitle are navigator stream numbers.
            audioTracks.Clear();
            subtitles.Clear();

            // Only streams the navigator reports as enabled are listed, so keys can skip numbers,
            // for example 0 and 2.
            for (int i = 0; i < atts.ulNumberOfAudioStreams; i++)
            {
                dvdInfo.IsAudioStreamEnabled(i, out bool enabled);
                if(enabled)
                {
                    string lang;
                    try
                    {
                        CultureInfo info = new CultureInfo(atts.AudioAttributes[i].Language);
                        // The greedy pattern removes everything from the first "(" to the last
                        // ")". For example "English (United States)" with 2 channels gives
                        // "English (2ch)", while a name with no brackets gives "English(2ch)".
                        lang = Regex.Replace(info.EnglishName, @"\(.*\)", "") + "(" + atts.AudioAttributes[i].bNumberOfChannels + "ch)"; 


                    }
                    catch
                    {
                        // Used when no culture can be built from the stream's language, for
                        // example "Unknown (6ch)".
                        lang = "Unknown" + " (" + atts.AudioAttributes[i].bNumberOfChannels + "ch)";
                    }

                    if(atts.AudioAttributes[i].LanguageExtension == DvdAudioLangExt.DirectorComments1)
                    {
                        lang += " Director's Commentary";
                    }else if(atts.AudioAttributes[i].LanguageExtension == DvdAudioLangExt.DirectorComments2)
                    {
                        lang += " Director's Commentary 2";
                    }
                    
                        
                    audioTracks.Add(i, lang);
                }
            }

            // Added first so the off choice always exists, even for a title with no enabled
            // subpicture streams.
            subtitles.Add(-1, "Subtitles off");

            for (int i = 0; i < atts.ulNumberOfSubpictureStreams; i++)
            {
                dvdInfo.IsSubpictureStreamEnabled(i, out bool enabled);
                if(enabled)
                {
                    string lang;
                    try
                    {
                        CultureInfo info = new CultureInfo(atts.SubpictureAttributes[i].Language);
                        lang = Regex.Replace(info.EnglishName, @"\(.*\)", "");


                    }
                    catch
                    {
                        lang = "Unknown";
                    }

                    subtitles.Add(i, lang);
                }
            }
            
            // The current subpicture stream and its disabled flag are read back from the
            // navigator. A disabled subpicture is reported as -1 so it matches the "Subtitles off"
            // entry.
            hr = dvdInfo.GetCurrentSubpicture(out int max, out subtitle, out subtitlesDisabled);

            if (subtitlesDisabled) subtitle = -1;
            if (TitleChanged != null) TitleChanged(this, null);

            UpdateTrackAmount();
        }

        /// <summary>
        /// Saves the navigator state under bookmarkName inside the compound file BookMarkFile,
        /// creating the file or the stream when missing. Returns false when the state, the file or
        /// the stream cannot be obtained.
        /// </summary>
        public bool SaveBookmark(string bookmarkName)
        {
            int hr = 0;
            hr = dvdInfo.GetState(out IDvdState state);
            try
            {
                DsError.ThrowExceptionForHR(hr);
            } catch
            {
                return false;
            }

            
            // Opening the existing file is tried first so other named bookmarks in it are kept;
            // only when that fails is a new file created.
            hr = NativeMethods.StgOpenStorage(BookMarkFile, null, STGM.Write | STGM.ShareExclusive, IntPtr.Zero, 0, out IStorage storage);
            IStream st;
            STG_E err;
            if(hr == 0)
            {
                // An existing stream with this name is reused for writing; if none opens, one is
                // created with Create set.
                err = (STG_E)storage.OpenStream(bookmarkName, IntPtr.Zero, STGM.Write | STGM.ShareExclusive, 0, out st);
                if(err != 0)
                {
                    err = (STG_E)storage.CreateStream(bookmarkName, STGM.Write | STGM.ShareExclusive | STGM.Create, 0, 0, out st);
                    if(err != 0)
                    {
                        Marshal.ReleaseComObject(state);
                        Marshal.ReleaseComObject(storage);
                        return false;
                    }
                }
            }
            else
            {
                // Create replaces whatever is at the path with a new, empty compound file before
                // the stream is added.
                hr = NativeMethods.StgCreateDocfile(BookMarkFile, STGM.Write | STGM.ShareExclusive | STGM.Create, 0, out storage);
                if(hr != 0)
                {
                    Marshal.ReleaseComObject(state);
                    return false;
                }
                hr = storage.CreateStream(bookmarkName, STGM.Write | STGM.ShareExclusive | STGM.Create, 0, 0, out st);
                if(hr != 0)
                {
                    Marshal.ReleaseComObject(state);
                    Marshal.ReleaseComObject(storage);
                    return false;
                }
            }

            try
            {
                // The state object is written through its IPersistStream interface. All four COM
                // references are released on both the success and the exception path.
                IPersistStream persistStream = (IPersistStream)state;
                hr = NativeMethods.OleSaveToStream(persistStream, st);
                Marshal.ReleaseComObject(persistStream);
                Marshal.ReleaseComObject(storage);
                Marshal.ReleaseComObject(st);
                Marshal.ReleaseComObject(state);
                return true;
            }
            catch
            {
                Marshal.ReleaseComObject(storage);
                Marshal.ReleaseComObject(st);
                Marshal.ReleaseComObject(state);
                return false;
            }
        }

        /// <summary>
        /// Reads a saved navigator state from BookMarkFile and applies it with SetState. Returns
        /// false when the file, the stream or the stored object cannot be loaded, or when SetState
        /// does not return 0.
        /// </summary>
        public bool LoadBookmark(string bookmarkName)
        {
            int hr = 0;
            // Only ShareExclusive is passed; since STGM read access has the value 0, both storage
            // and stream open read-only with exclusive sharing.
            hr = NativeMethods.StgOpenStorage(BookMarkFile, null, STGM.ShareExclusive, IntPtr.Zero, 0, out IStorage storage);
            if(hr != 0)
            {
                return false;
            }

            hr = storage.OpenStream(bookmarkName, IntPtr.Zero, STGM.ShareExclusive, 0, out IStream st);
            if (hr != 0)
            {
                Marshal.ReleaseComObject(storage);
                return false;
            }

            // Class id handed to OleLoadFromStream for the stored state.
            Guid clsid = new Guid("86303d6d-1c4a-4087-ab42-f711167048ef");

            // The cast happens before hr is checked; storage and stream are released on both paths
            // before the result is tested.
            hr = NativeMethods.OleLoadFromStream(st, ref clsid, out object o);
            IDvdState state = (IDvdState)o;

            Marshal.ReleaseComObject(storage);
            Marshal.ReleaseComObject(st);

            if (hr != 0)
                return false;

            if (BeforeSendAsync != null)
                BeforeSendAsync(this, null);

            
            // Sent with Flush only, without SendEvents, and the returned command is not added to
            // commands, so no command-end work follows. Title and chapter updates come from the
            // navigator's regular events.
            int err = dvdControl.SetState(state, DvdCmdFlags.Flush, out IDvdCmd cmd);


            Marshal.ReleaseComObject(state);

            if (AfterSendAsync != null)
                AfterSendAsync(this, null);

            if (err == 0)
            {
                return true;
            }
            else return false;
        }
    }
}
