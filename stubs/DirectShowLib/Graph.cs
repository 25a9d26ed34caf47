// Stand-in for the DirectShow objects that the players create. A device is not rebuilt: nothing is
// decoded or drawn. A graph renders an existing file and keeps the state that the players drive:
// stopped, paused or running, a position that moves while it runs, a duration taken from the
// file's size (10 ms a byte), and the end of the stream, which it reports to the notify window as
// DirectShow does.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

namespace DirectShowLib
{
    public class FilterGraph : IFilterGraph2, IMediaControl, IMediaEventEx, IMediaSeeking, IMediaPosition, IVideoFrameStep, IBasicAudio
    {
        public const int E_ABORT = unchecked((int)0x80004004);
        const int FileNotFound = unchecked((int)0x80070002);
        public static readonly TimeSpan TimePerByte = TimeSpan.FromMilliseconds(10);
        static readonly MethodInfo wndProc = typeof(Control).GetMethod("WndProc", BindingFlags.Instance | BindingFlags.NonPublic);

        readonly List<IBaseFilter> filters = new List<IBaseFilter>();
        readonly Queue<Tuple<EventCode, IntPtr, IntPtr>> events = new Queue<Tuple<EventCode, IntPtr, IntPtr>>();
        readonly Stopwatch clock = new Stopwatch();
        FilterState state = FilterState.Stopped;
        long duration, start;
        IntPtr window, instance;
        int message, volume;
        System.Threading.Timer end;

        public long Duration
        {
            get { return duration; }
            set { duration = value; }
        }

        public FilterState State { get { return state; } }

        /// <summary>
        /// The position in 100 ns units.
        /// </summary>
        public long Position
        {
            get
            {
                lock (clock)
                {
                    long p = start + clock.Elapsed.Ticks;
                    return duration > 0 ? Math.Min(duration, p) : p;
                }
            }
            set
            {
                lock (clock)
                {
                    start = value;
                    if (clock.IsRunning) clock.Restart(); else clock.Reset();
                }
                ScheduleEnd();
            }
        }

        public int AddFilter(IBaseFilter pFilter, string pName) { filters.Add(pFilter); return 0; }

        public int EnumFilters(out IEnumFilters ppEnum)
        {
            ppEnum = new FilterEnum(filters.ToArray());
            return 0;
        }

        /// <summary>
        /// Succeeds without connecting anything, unlike DirectShow, which builds the chain from the
        /// pin to a renderer.
        /// </summary>
        public int Render(IPin ppinOut) { return 0; }

        public int RenderFile(string lpcwstrFile, string lpcwstrPlayList)
        {
            if (!File.Exists(lpcwstrFile)) return FileNotFound;
            duration = TimePerByte.Ticks * new FileInfo(lpcwstrFile).Length;
            filters.Add(new SourceFilter(lpcwstrFile));
            return 0;
        }

        /// <summary>
        /// Raised each time the graph starts running.
        /// </summary>
        public event EventHandler Started;

        public int Run()
        {
            lock (clock) { state = FilterState.Running; clock.Start(); }
            ScheduleEnd();
            if (Started != null) Started(this, EventArgs.Empty);
            return 0;
        }

        public int Pause()
        {
            Halt(FilterState.Paused);
            return 0;
        }

        public int Stop()
        {
            Halt(FilterState.Stopped);
            return 0;
        }

        public int StopWhenReady() { return Stop(); }

        public int GetState(int msTimeout, out FilterState pfs)
        {
            pfs = state;
            return 0;
        }

        void Halt(FilterState s)
        {
            lock (clock)
            {
                start = Position;
                clock.Reset();
                state = s;
            }
            ScheduleEnd();
        }

        /// <summary>
        /// A running stream with a length ends when its position reaches the duration.
        /// </summary>
        void ScheduleEnd()
        {
            if (end != null) end.Dispose();
            end = null;
            if (state != FilterState.Running || duration <= 0) return;
            long left = Math.Max(0, duration - Position);
            end = new System.Threading.Timer(o =>
            {
                if (state != FilterState.Running) return;
                if (Position >= duration) Notify(EventCode.Complete, IntPtr.Zero, IntPtr.Zero);
                else ScheduleEnd();             // the timer came early
            }, null, TimeSpan.FromTicks(left), Timeout.InfiniteTimeSpan);
        }

        /// <summary>
        /// Queues an event and sends the notify message to the window's message handler.
        /// </summary>
        public void Notify(EventCode code, IntPtr param1, IntPtr param2)
        {
            lock (events) events.Enqueue(Tuple.Create(code, param1, param2));
            Control c = window == IntPtr.Zero ? null : Control.FromHandle(window);
            if (c == null || c.IsDisposed) return;
            // The message is handed straight to the control's WndProc on its thread rather than
            // posted to the window's queue as DirectShow does, so it does not pass through the
            // message loop or its message filters.
            Message m = Message.Create(window, message, IntPtr.Zero, instance);
            try
            {
                c.BeginInvoke((MethodInvoker)delegate { wndProc.Invoke(c, new object[] { m }); });
            }
            catch (InvalidOperationException)
            {
                // the window is gone
            }
        }

        /// <summary>
        /// msTimeout is ignored: an empty queue gives E_ABORT at once, where DirectShow waits up to
        /// the timeout for an event.
        /// </summary>
        public int GetEvent(out EventCode lEventCode, out IntPtr lParam1, out IntPtr lParam2, int msTimeout)
        {
            lock (events)
            {
                if (events.Count == 0)
                {
                    lEventCode = 0;
                    lParam1 = lParam2 = IntPtr.Zero;
                    return E_ABORT;
                }
                var e = events.Dequeue();
                lEventCode = e.Item1;
                lParam1 = e.Item2;
                lParam2 = e.Item3;
                return 0;
            }
        }

        public int FreeEventParams(EventCode lEvCode, IntPtr lParam1, IntPtr lParam2) { return 0; }

        public int SetNotifyWindow(IntPtr hwnd, int lMsg, IntPtr lInstanceData)
        {
            window = hwnd;
            message = lMsg;
            instance = lInstanceData;
            return 0;
        }

        public int GetCapabilities(out AMSeekingSeekingCapabilities pCapabilities)
        {
            pCapabilities = AMSeekingSeekingCapabilities.CanSeekAbsolute | AMSeekingSeekingCapabilities.CanSeekForwards |
                AMSeekingSeekingCapabilities.CanSeekBackwards | AMSeekingSeekingCapabilities.CanGetCurrentPos |
                (duration > 0 ? AMSeekingSeekingCapabilities.CanGetDuration : 0);
            return 0;
        }

        public int GetDuration(out long pDuration)
        {
            pDuration = duration;
            return 0;
        }

        public int GetCurrentPosition(out long pCurrent)
        {
            pCurrent = Position;
            return 0;
        }

        /// <summary>
        /// The stop position and its flags are ignored, unlike IMediaSeeking, which also sets where
        /// playback stops.
        /// </summary>
        public int SetPositions(DsLong pCurrent, AMSeekingSeekingFlags dwCurrentFlags, DsLong pStop, AMSeekingSeekingFlags dwStopFlags)
        {
            if ((dwCurrentFlags & AMSeekingSeekingFlags.AbsolutePositioning) != 0) Position = pCurrent.Value;
            else if ((dwCurrentFlags & AMSeekingSeekingFlags.RelativePositioning) != 0) Position += pCurrent.Value;
            return 0;
        }

        public int CanStep(int bMultiple, object pStepObject) { return 0; }

        public int get_Volume(out int plVolume)
        {
            plVolume = volume;
            return 0;
        }

        public int put_Volume(int lVolume)
        {
            volume = lVolume;
            return 0;
        }

        class FilterEnum : IEnumFilters
        {
            readonly IBaseFilter[] all;
            int next;

            public FilterEnum(IBaseFilter[] all) { this.all = all; }

            /// <summary>
            /// pcFetched is never written, unlike IEnumFilters, which stores the number of filters
            /// fetched there when it is not null.
            /// </summary>
            public int Next(int cFilters, IBaseFilter[] ppFilter, IntPtr pcFetched)
            {
                int n = 0;
                while (n < cFilters && next < all.Length) ppFilter[n++] = all[next++];
                return n == cFilters ? 0 : 1;
            }
        }
    }

    /// <summary>
    /// The file's source and splitter: its streams are the file's own audio and the audio and
    /// subtitle files beside it that share its name.
    /// </summary>
    public class SourceFilter : IBaseFilter, IAMStreamSelect
    {
        public static readonly Guid ClassId = new Guid("1b544c20-fd0b-11ce-8c63-00aa0044b51e");
        static readonly string[] audioExtensions = { ".mka", ".ac3", ".dts", ".mp3" };
        static readonly string[] subtitleExtensions = { ".srt", ".ass", ".ssa", ".sub" };

        readonly List<Tuple<int, string>> streams = new List<Tuple<int, string>>();     // group, name
        readonly int[] enabled = { -1, -1, -1 };

        public SourceFilter(string file)
        {
            streams.Add(Tuple.Create(1, "Audio"));
            string dir = Path.GetDirectoryName(Path.GetFullPath(file)), name = Path.GetFileNameWithoutExtension(file);
            foreach (string f in Directory.GetFiles(dir, name + ".*").OrderBy(f => f))
            {
                string ext = Path.GetExtension(f).ToLowerInvariant();
                if (audioExtensions.Contains(ext)) streams.Add(Tuple.Create(1, Path.GetFileName(f)));
                if (subtitleExtensions.Contains(ext)) streams.Add(Tuple.Create(2, Path.GetFileName(f)));
            }
            for (int i = streams.Count - 1; i >= 0; i--) enabled[streams[i].Item1] = i;
        }

        public int GetClassID(out Guid pClassID)
        {
            pClassID = ClassId;
            return 0;
        }

        public int QueryFilterInfo(out FilterInfo pInfo)
        {
            pInfo = new FilterInfo { achName = "Source" };
            return 0;
        }

        public int Count(out int pcStreams)
        {
            pcStreams = streams.Count;
            return 0;
        }

        public int Info(int lIndex, out AMMediaType ppmt, out AMStreamSelectInfoFlags pdwFlags, out int plcid, out int pdwGroup, out string ppszName, out object ppObject, out object ppUnk)
        {
            ppmt = null;
            ppObject = ppUnk = null;
            plcid = 0;
            pdwGroup = streams[lIndex].Item1;
            ppszName = streams[lIndex].Item2;
            pdwFlags = enabled[pdwGroup] == lIndex ? AMStreamSelectInfoFlags.Enabled : AMStreamSelectInfoFlags.Disabled;
            return 0;
        }

        /// <summary>
        /// dwFlags is ignored and the stream is always enabled, whereas in IAMStreamSelect a zero
        /// flag disables the streams of its group.
        /// </summary>
        public int Enable(int lIndex, AMStreamSelectEnableFlags dwFlags)
        {
            if (lIndex < 0 || lIndex >= streams.Count) return unchecked((int)0x80070057);
            enabled[streams[lIndex].Item1] = lIndex;
            return 0;
        }
    }

    /// <summary>
    /// The renderer: it keeps its picture controls; it draws nothing.
    /// </summary>
    public class VideoMixingRenderer9 : IBaseFilter, IVMRFilterConfig9, IVMRSurfaceAllocatorNotify9, IVMRMixerControl9
    {
        VMR9ProcAmpControl procAmp = new VMR9ProcAmpControl { dwFlags = VMR9ProcAmpControlFlags.Mask, Contrast = 1, Saturation = 1 };

        public VMR9ProcAmpControl ProcAmp { get { return procAmp; } }

        public int GetClassID(out Guid pClassID)
        {
            pClassID = new Guid("51b4abf3-748f-4e3b-a276-c828330e926a");
            return 0;
        }

        public int QueryFilterInfo(out FilterInfo pInfo)
        {
            pInfo = new FilterInfo { achName = "Video Mixing Renderer 9" };
            return 0;
        }

        public int SetNumberOfStreams(int dwMaxStreams) { return 0; }
        public int SetRenderingMode(VMR9Mode Mode) { return 0; }

        public int AdviseSurfaceAllocator(IntPtr dwUserID, IVMRSurfaceAllocator9 lpIVRMSurfaceAllocator) { return 0; }

        public int SetD3DDevice(IntPtr lpD3DDevice, IntPtr hMonitor) { return 0; }
        public int SetMixingPrefs(VMR9MixerPrefs dwMixerPrefs) { return 0; }

        public int SetProcAmpControl(int dwStreamID, ref VMR9ProcAmpControl lpClrControl)
        {
            VMR9ProcAmpControlFlags f = lpClrControl.dwFlags;
            if ((f & VMR9ProcAmpControlFlags.Brightness) != 0) procAmp.Brightness = lpClrControl.Brightness;
            if ((f & VMR9ProcAmpControlFlags.Contrast) != 0) procAmp.Contrast = lpClrControl.Contrast;
            if ((f & VMR9ProcAmpControlFlags.Hue) != 0) procAmp.Hue = lpClrControl.Hue;
            if ((f & VMR9ProcAmpControlFlags.Saturation) != 0) procAmp.Saturation = lpClrControl.Saturation;
            return 0;
        }

        public int GetProcAmpControl(int dwStreamID, ref VMR9ProcAmpControl lpClrControl)
        {
            lpClrControl = procAmp;
            return 0;
        }

        /// <summary>
        /// The ranges of VMR-9's picture controls.
        /// </summary>
        public int GetProcAmpControlRange(int dwStreamID, ref VMR9ProcAmpControlRange lpClrControl)
        {
            switch (lpClrControl.dwProperty)
            {
                case VMR9ProcAmpControlFlags.Brightness: Range(ref lpClrControl, -100, 100, 0, 1); break;
                case VMR9ProcAmpControlFlags.Hue: Range(ref lpClrControl, -180, 180, 0, 1); break;
                default: Range(ref lpClrControl, 0, 10, 1, 0.01f); break;
            }
            return 0;
        }

        static void Range(ref VMR9ProcAmpControlRange r, float min, float max, float def, float step)
        {
            r.MinValue = min;
            r.MaxValue = max;
            r.DefaultValue = def;
            r.StepSize = step;
        }
    }

    public class CaptureGraphBuilder2 : ICaptureGraphBuilder2
    {
        class Pin : IPin { }

        public int SetFiltergraph(IGraphBuilder pfg) { return 0; }

        /// <summary>
        /// The filter itself when it has the interface.
        /// </summary>
        public int FindInterface(DsGuid pCategory, DsGuid pType, IBaseFilter pf, Guid riid, out object ppint)
        {
            // Only the filter itself is checked, unlike the capture graph builder, which also
            // searches the filters upstream and downstream of it.
            ppint = pf != null && pf.GetType().GetInterfaces().Any(i => i.GUID == riid) ? pf : null;
            return ppint == null ? unchecked((int)0x80004002) : 0;
        }

        public int RenderStream(DsGuid PinCategory, DsGuid MediaType, object pSource, IBaseFilter pfCompressor, IBaseFilter pfRenderer)
        {
            // Nothing is connected: any filter as the source gives success.
            return pSource is IBaseFilter ? 0 : unchecked((int)0x80004005);
        }

        public int FindPin(object pSource, PinDirection pindir, DsGuid PinCategory, DsGuid MediaType, bool fUnconnected, int ZeroBasedIndex, out IPin ppPin)
        {
            // Always gives a new pin whatever the direction, category or index, where the real
            // builder fails when no pin matches.
            ppPin = new Pin();
            return 0;
        }
    }

    /// <summary>
    /// The tuner card's filter: it keeps the channel it is tuned to.
    /// </summary>
    public class TunerFilter : IBaseFilter, IAMTVTuner, IAMCrossbar, IAMTVAudio
    {
        public const int MinChannel = 1, MaxChannel = 125;
        readonly string name;
        readonly TunerInputType[] inputs = new TunerInputType[1];
        int channel = MinChannel;

        public TunerFilter(string name) { this.name = name; }

        public int GetClassID(out Guid pClassID)
        {
            pClassID = new Guid("266eee40-6c63-11cf-8a03-00aa006ecb65");
            return 0;
        }

        public int QueryFilterInfo(out FilterInfo pInfo)
        {
            pInfo = new FilterInfo { achName = name };
            return 0;
        }

        public int put_Channel(int lChannel, AMTunerSubChannel lVideoSubChannel, AMTunerSubChannel lAudioSubChannel)
        {
            if (lChannel < MinChannel || lChannel > MaxChannel) return unchecked((int)0x80070057);
            channel = lChannel;
            return 0;
        }

        public int get_Channel(out int plChannel, out AMTunerSubChannel plVideoSubChannel, out AMTunerSubChannel plAudioSubChannel)
        {
            plChannel = channel;
            plVideoSubChannel = plAudioSubChannel = AMTunerSubChannel.Default;
            return 0;
        }

        public int ChannelMinMax(out int lChannelMin, out int lChannelMax)
        {
            lChannelMin = MinChannel;
            lChannelMax = MaxChannel;
            return 0;
        }

        public int SignalPresent(out AMTunerSignalStrength plSignalStrength)
        {
            plSignalStrength = AMTunerSignalStrength.SignalPresent;
            return 0;
        }

        public int get_Mode(out AMTunerModeType plMode)
        {
            plMode = AMTunerModeType.TV;
            return 0;
        }

        public int AutoTune(int lChannel, out int plFoundSignal)
        {
            plFoundSignal = put_Channel(lChannel, AMTunerSubChannel.Default, AMTunerSubChannel.Default) == 0 ? 1 : 0;
            return 0;
        }

        public int put_InputType(int lIndex, TunerInputType InputType)
        {
            inputs[lIndex] = InputType;
            return 0;
        }

        public int get_InputType(int lIndex, out TunerInputType pInputType)
        {
            pInputType = inputs[lIndex];
            return 0;
        }
    }
}
