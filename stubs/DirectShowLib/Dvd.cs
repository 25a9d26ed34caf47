// Stand-in for DirectShow's DVD navigator. The disc is a VIDEO_TS folder: each VTS_nn_0.IFO is a
// title and each of its VTS_nn_k.VOB files a chapter, whose length comes from its size as a file's
// does. The navigator starts in the disc menu, whose buttons are the titles, and reports domain,
// title, chapter, button, stream and time events to the notify window as DirectShow does.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Text.RegularExpressions;
using System.Threading;

namespace DirectShowLib.Dvd
{
    public enum AMDvdGraphFlags { None = 0, HWDecPrefer = 1, HWDecOnly = 2, SWDecPrefer = 4, SWDecOnly = 8 }
    public enum DvdDomain { FirstPlay = 1, VideoManagerMenu, VideoTitleSetMenu, Title, Stop }
    [Flags] public enum DvdCmdFlags { None = 0, Flush = 1, SendEvents = 2, Block = 4 }
    public enum DvdOptionFlag { ResetOnStop = 1, NotifyParentalLevelChange, HMSFTimeCodeEvents }
    public enum DvdDiscSide { SideA = 1, SideB }
    public enum DvdMenuId { Title = 2, Root = 3 }
    public enum DvdRelativeButton { Upper = 1, Lower, Left, Right }
    public enum DvdAudioLangExt { NotSpecified, Captions, VisuallyImpaired, DirectorComments1, DirectorComments2 }
    [Flags] public enum DvdTimeCodeFlags { None = 0, FPS25 = 1, FPS30 = 2 }

    public struct AMDvdRenderStatus { }
    public struct DvdMenuAttributes { }
    public struct DvdAudioAttributes
    {
        public int Language;
        public byte bNumberOfChannels;
        public DvdAudioLangExt LanguageExtension;
    }
    public struct DvdSubpictureAttributes { public int Language; }

    public class DvdHMSFTimeCode
    {
        public byte bHours, bMinutes, bSeconds, bFrames;
    }

    public class DvdTitleAttributes
    {
        public int ulNumberOfAudioStreams;
        public DvdAudioAttributes[] AudioAttributes = new DvdAudioAttributes[8];
        public int ulNumberOfSubpictureStreams;
        public DvdSubpictureAttributes[] SubpictureAttributes = new DvdSubpictureAttributes[32];
    }

    public struct DvdPlaybackLocation2
    {
        public int TitleNum;
        public int ChapterNum;
        public DvdHMSFTimeCode TimeCode;
    }

    /// <summary>
    /// A place on the disc, as a bookmark keeps it.
    /// </summary>
    [Guid("86303d6d-1c4a-4087-ab42-f711167048ef")]
    public class DvdState : IDvdState, IPersistStream
    {
        public int Title, Chapter;
        public long Position;

        public int GetClassID(out Guid pClassID)
        {
            pClassID = GetType().GUID;
            return 0;
        }

        public int Save(IStream pStm, bool fClearDirty)
        {
            byte[] b = BitConverter.GetBytes(Title).Concat(BitConverter.GetBytes(Chapter)).Concat(BitConverter.GetBytes(Position)).ToArray();
            pStm.Write(b, b.Length, IntPtr.Zero);
            return 0;
        }

        public int Load(IStream pStm)
        {
            byte[] b = new byte[16];
            pStm.Read(b, b.Length, IntPtr.Zero);
            Title = BitConverter.ToInt32(b, 0);
            Chapter = BitConverter.ToInt32(b, 4);
            Position = BitConverter.ToInt64(b, 8);
            return 0;
        }
    }

    public class DvdGraphBuilder : IDvdGraphBuilder
    {
        readonly FilterGraph graph = new FilterGraph();
        readonly VideoMixingRenderer9 vmr = new VideoMixingRenderer9();
        DvdNavigator navigator;

        public int GetFiltergraph(out IGraphBuilder ppGB)
        {
            ppGB = graph;
            return 0;
        }

        public int GetDvdInterface(Guid riid, out object ppvIF)
        {
            ppvIF = null;
            if (riid == typeof(IVMRFilterConfig9).GUID) ppvIF = vmr;
            else if (riid == typeof(IDvdControl2).GUID || riid == typeof(IDvdInfo2).GUID) ppvIF = navigator;
            return ppvIF == null ? unchecked((int)0x80004002) : 0;
        }

        /// <summary>
        /// The flags are ignored, and a null path fails here, unlike DirectShow, which then
        /// searches for a default DVD volume.
        /// </summary>
        public int RenderDvdVideoVolume(string lpcwszPathName, AMDvdGraphFlags dwFlags, out AMDvdRenderStatus pStatus)
        {
            pStatus = new AMDvdRenderStatus();
            string dir = lpcwszPathName;
            if (dir == null || !File.Exists(Path.Combine(dir, "VIDEO_TS.IFO"))) return unchecked((int)0x80040276);     // no DVD volume
            navigator = new DvdNavigator(graph, dir);
            graph.AddFilter(vmr, "Video Mixing Renderer 9");
            graph.AddFilter(navigator, "DVD Navigator");
            return 0;
        }
    }

    public class DvdNavigator : IBaseFilter, IDvdControl2, IDvdInfo2
    {
        class Cmd : IDvdCmd { }

        readonly FilterGraph graph;
        readonly List<long[]> titles = new List<long[]>();      // chapter lengths of each title
        readonly Dictionary<int, IDvdCmd> sent = new Dictionary<int, IDvdCmd>();
        readonly Timer clock;
        DvdDomain domain = DvdDomain.Stop;
        int title, button = 1, audio, subpicture, nextCmd;
        bool subpictureOn;

        public DvdNavigator(FilterGraph graph, string dir)
        {
            this.graph = graph;
            foreach (string ifo in Directory.GetFiles(dir).Where(f => Regex.IsMatch(Path.GetFileName(f), @"^VTS_\d\d_0\.IFO$", RegexOptions.IgnoreCase)).OrderBy(f => f))
            {
                string set = Path.GetFileName(ifo).Substring(0, 7);
                long[] chapters = Directory.GetFiles(dir, "*").Where(f => Regex.IsMatch(Path.GetFileName(f), "^" + set + @"[1-9]\.VOB$", RegexOptions.IgnoreCase))
                    .OrderBy(f => f).Select(f => Math.Max(1, new FileInfo(f).Length) * FilterGraph.TimePerByte.Ticks).ToArray();
                titles.Add(chapters.Length > 0 ? chapters : new[] { FilterGraph.TimePerByte.Ticks });
            }
            if (titles.Count == 0) titles.Add(new[] { FilterGraph.TimePerByte.Ticks });
            graph.Started += delegate { if (domain == DvdDomain.Stop) { Post(EventCode.DvdDomainChange, (int)DvdDomain.FirstPlay); Menu(); } };
            clock = new Timer(Tick, null, 1000, 1000);
        }

        void Post(EventCode code, int p1, int p2 = 0)
        {
            graph.Notify(code, new IntPtr(p1), new IntPtr(p2));
        }

        /// <summary>
        /// With SendEvents only DvdCmdEnd is posted, and at once, unlike DirectShow's navigator,
        /// which also sends DvdCmdStart when the command begins.
        /// </summary>
        int Done(DvdCmdFlags flags, out IDvdCmd cmd)
        {
            cmd = new Cmd();
            if ((flags & DvdCmdFlags.SendEvents) != 0)
            {
                int id = ++nextCmd;
                lock (sent) sent[id] = cmd;
                Post(EventCode.DvdCmdEnd, id);
            }
            return 0;
        }

        void Menu()
        {
            domain = DvdDomain.VideoManagerMenu;
            graph.Duration = 0;
            Post(EventCode.DvdDomainChange, (int)domain);
            Post(EventCode.DvdButtonChange, titles.Count, button);
        }

        /// <summary>
        /// Plays a title from a chapter and a time into that chapter.
        /// </summary>
        void Play(int t, int chapter, long offset)
        {
            bool newTitle = domain != DvdDomain.Title || t != title;
            title = t;
            domain = DvdDomain.Title;
            graph.Duration = titles[t - 1].Sum();
            graph.Position = titles[t - 1].Take(chapter - 1).Sum() + offset;
            if (newTitle)
            {
                Post(EventCode.DvdDomainChange, (int)domain);
                Post(EventCode.DvdTitleChange, t);
            }
            Post(EventCode.DvdChapterStart, chapter);
        }

        int Chapter()
        {
            long p = graph.Position, sum = 0;
            long[] c = titles[title - 1];
            for (int i = 0; i < c.Length; i++)
            {
                sum += c[i];
                if (p < sum) return i + 1;
            }
            return c.Length;
        }

        void Tick(object o)
        {
            if (domain != DvdDomain.Title || graph.State != FilterState.Running) return;
            if (graph.Position >= graph.Duration)
            {
                domain = DvdDomain.Stop;
                Post(EventCode.DvdDomainChange, (int)domain);
                return;
            }
            TimeSpan t = TimeSpan.FromTicks(graph.Position);
            Post(EventCode.DvdCurrentHmsfTime, t.Hours | t.Minutes << 8 | t.Seconds << 16);
        }

        public int GetClassID(out Guid pClassID)
        {
            pClassID = new Guid("9b8c4620-2c1a-11d0-8493-00a02438ad48");
            return 0;
        }

        public int QueryFilterInfo(out FilterInfo pInfo)
        {
            pInfo = new FilterInfo { achName = "DVD Navigator" };
            return 0;
        }

        /// <summary>
        /// Both do nothing but succeed: the option is not kept, and Pause neither pauses nor
        /// resumes playback as it does in DirectShow's navigator.
        /// </summary>
        public int SetOption(DvdOptionFlag flag, bool fState) { return 0; }
        public int Pause(bool bState) { return 0; }

        public int SelectAudioStream(int ulAudio, DvdCmdFlags dwFlags, out IDvdCmd ppCmd)
        {
            audio = ulAudio;
            Post(EventCode.DvdAudioStreamChange, audio);
            return Done(dwFlags, out ppCmd);
        }

        public int SetSubpictureState(bool bState, DvdCmdFlags dwFlags, out IDvdCmd ppCmd)
        {
            subpictureOn = bState;
            return Done(dwFlags, out ppCmd);
        }

        public int SelectSubpictureStream(int ulSubPicture, DvdCmdFlags dwFlags, out IDvdCmd ppCmd)
        {
            subpicture = ulSubPicture;
            Post(EventCode.DvdSubPicictureStreamChange, subpicture);
            return Done(dwFlags, out ppCmd);
        }

        public int SelectRelativeButton(DvdRelativeButton buttonDir)
        {
            if (domain != DvdDomain.VideoManagerMenu) return DVDPlayerInhibited;
            int step = buttonDir == DvdRelativeButton.Upper || buttonDir == DvdRelativeButton.Left ? -1 : 1;
            button = Math.Max(1, Math.Min(titles.Count, button + step));
            Post(EventCode.DvdButtonChange, titles.Count, button);
            return 0;
        }

        const int DVDPlayerInhibited = -2147220874;
        const int InvalidArgument = unchecked((int)0x80070057);

        public int ActivateButton()
        {
            if (domain != DvdDomain.VideoManagerMenu) return DVDPlayerInhibited;
            Play(button, 1, 0);
            return 0;
        }

        public int PlayChapter(int ulChapter, DvdCmdFlags dwFlags, out IDvdCmd ppCmd)
        {
            ppCmd = null;
            if (domain != DvdDomain.Title || ulChapter < 1 || ulChapter > titles[title - 1].Length) return DVDPlayerInhibited;
            Play(title, ulChapter, 0);
            return Done(dwFlags, out ppCmd);
        }

        public int PlayNextChapter(DvdCmdFlags dwFlags, out IDvdCmd ppCmd)
        {
            ppCmd = null;
            return domain != DvdDomain.Title ? DVDPlayerInhibited : PlayChapter(Chapter() + 1, dwFlags, out ppCmd);
        }

        public int PlayPrevChapter(DvdCmdFlags dwFlags, out IDvdCmd ppCmd)
        {
            ppCmd = null;
            return domain != DvdDomain.Title ? DVDPlayerInhibited : PlayChapter(Chapter() - 1, dwFlags, out ppCmd);
        }

        /// <summary>
        /// MenuID is ignored and every call leads to the one disc menu, unlike DirectShow, which
        /// shows the menu that was asked for.
        /// </summary>
        public int ShowMenu(DvdMenuId MenuID, DvdCmdFlags dwFlags, out IDvdCmd ppCmd)
        {
            Menu();
            return Done(dwFlags, out ppCmd);
        }

        public int PlayAtTime(DvdHMSFTimeCode pTime, DvdCmdFlags dwFlags, out IDvdCmd ppCmd)
        {
            ppCmd = null;
            if (domain != DvdDomain.Title) return DVDPlayerInhibited;
            graph.Position = new TimeSpan(pTime.bHours, pTime.bMinutes, pTime.bSeconds).Ticks;
            return Done(dwFlags, out ppCmd);
        }

        public int SetState(IDvdState pState, DvdCmdFlags dwFlags, out IDvdCmd ppCmd)
        {
            DvdState s = (DvdState)pState;
            ppCmd = null;
            if (s.Title < 1 || s.Title > titles.Count) return InvalidArgument;
            Play(s.Title, Math.Max(1, s.Chapter), s.Position);
            return Done(dwFlags, out ppCmd);
        }

        /// <summary>
        /// The values are fixed here (one volume, side A) rather than read from the disc as
        /// DirectShow does.
        /// </summary>
        public int GetDVDVolumeInfo(out int pulNumOfVolumes, out int pulVolume, out DvdDiscSide pSide, out int pulNumOfTitles)
        {
            pulNumOfVolumes = pulVolume = 1;
            pSide = DvdDiscSide.SideA;
            pulNumOfTitles = titles.Count;
            return 0;
        }

        public int GetCurrentDomain(out DvdDomain pDomain)
        {
            pDomain = domain;
            return 0;
        }

        public int GetCurrentAngle(out int pulAnglesAvailable, out int pulCurrentAngle)
        {
            pulAnglesAvailable = pulCurrentAngle = 1;
            return 0;
        }

        public int GetCmdFromEvent(IntPtr lParam1, out IDvdCmd pCmdObj)
        {
            lock (sent)
            {
                sent.TryGetValue(lParam1.ToInt32(), out pCmdObj);
                sent.Remove(lParam1.ToInt32());
            }
            return pCmdObj == null ? InvalidArgument : 0;
        }

        public int GetCurrentLocation(out DvdPlaybackLocation2 pLocation)
        {
            TimeSpan t = TimeSpan.FromTicks(graph.Position);
            pLocation = new DvdPlaybackLocation2
            {
                TitleNum = title,
                ChapterNum = title > 0 ? Chapter() : 0,
                TimeCode = new DvdHMSFTimeCode { bHours = (byte)t.Hours, bMinutes = (byte)t.Minutes, bSeconds = (byte)t.Seconds }
            };
            return 0;
        }

        /// <summary>
        /// The frame rate flag is always FPS25 and bFrames is left as it was, whereas DirectShow
        /// reports the title's own rate and frame count.
        /// </summary>
        public int GetTotalTitleTime(DvdHMSFTimeCode pTotalTime, out DvdTimeCodeFlags ulTimeCodeFlags)
        {
            TimeSpan t = TimeSpan.FromTicks(graph.Duration);
            pTotalTime.bHours = (byte)t.Hours;
            pTotalTime.bMinutes = (byte)t.Minutes;
            pTotalTime.bSeconds = (byte)t.Seconds;
            ulTimeCodeFlags = DvdTimeCodeFlags.FPS25;
            return 0;
        }

        /// <summary>
        /// Every title has one English stereo sound track and one English subtitle stream.
        /// </summary>
        public int GetTitleAttributes(int ulTitle, out DvdMenuAttributes pMenu, DvdTitleAttributes pTitle)
        {
            pMenu = new DvdMenuAttributes();
            if (ulTitle < 1 || ulTitle > titles.Count) return InvalidArgument;
            pTitle.ulNumberOfAudioStreams = 1;
            pTitle.AudioAttributes[0] = new DvdAudioAttributes { Language = 0x0409, bNumberOfChannels = 2 };
            pTitle.ulNumberOfSubpictureStreams = 1;
            pTitle.SubpictureAttributes[0] = new DvdSubpictureAttributes { Language = 0x0409 };
            return 0;
        }

        public int GetNumberOfChapters(int ulTitle, out int pulNumOfChapters)
        {
            pulNumOfChapters = ulTitle >= 1 && ulTitle <= titles.Count ? titles[ulTitle - 1].Length : 0;
            return pulNumOfChapters > 0 ? 0 : InvalidArgument;
        }

        public int IsAudioStreamEnabled(int ulStreamNum, out bool pbEnabled)
        {
            pbEnabled = ulStreamNum == 0;
            return 0;
        }

        public int IsSubpictureStreamEnabled(int ulStreamNum, out bool pbEnabled)
        {
            pbEnabled = ulStreamNum == 0;
            return 0;
        }

        public int GetCurrentSubpicture(out int pulStreamsAvailable, out int pulCurrentStream, out bool pbIsDisabled)
        {
            pulStreamsAvailable = 1;
            pulCurrentStream = subpicture;
            pbIsDisabled = !subpictureOn;
            return 0;
        }

        public int GetState(out IDvdState pStateData)
        {
            long start = title > 0 ? titles[title - 1].Take(Chapter() - 1).Sum() : 0;
            pStateData = new DvdState { Title = title, Chapter = title > 0 ? Chapter() : 0, Position = graph.Position - start };
            return domain == DvdDomain.Title ? 0 : unchecked((int)0x80004005);
        }
    }
}
