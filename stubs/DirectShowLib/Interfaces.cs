// Stand-in for the DirectShowLib interop library (DirectShow): the interfaces, with only the
// methods that SharpMedia's players call. Methods return HRESULTs as in DirectShow.
using System;
using System.Runtime.InteropServices;
using DirectShowLib.Dvd;

namespace DirectShowLib
{
    public interface IPersist { int GetClassID(out Guid pClassID); }
    public interface IPersistStream : IPersist
    {
        int Load(System.Runtime.InteropServices.ComTypes.IStream pStm);
        int Save(System.Runtime.InteropServices.ComTypes.IStream pStm, bool fClearDirty);
    }
    public interface IMediaFilter : IPersist { }
    /// <summary>
    /// Unlike DirectShowLib, which marks these interfaces ComImport with their interface ids, this
    /// stub gives most of them no attributes, so a native COM filter could not be cast to them.
    /// IBaseFilter here also holds only QueryFilterInfo, where the library's declares the full
    /// filter methods such as EnumPins and JoinFilterGraph.
    /// </summary>
    public interface IBaseFilter : IMediaFilter { int QueryFilterInfo(out FilterInfo pInfo); }
    /// <summary>
    /// IPin has no members in this stub, while DirectShowLib's declares the pin methods such as
    /// Connect and ConnectedTo.
    /// </summary>
    public interface IPin { }
    public interface IEnumFilters { int Next(int cFilters, IBaseFilter[] ppFilter, IntPtr pcFetched); }
    public interface IFilterGraph
    {
        int AddFilter(IBaseFilter pFilter, string pName);
        int EnumFilters(out IEnumFilters ppEnum);
    }
    public interface IGraphBuilder : IFilterGraph
    {
        int Render(IPin ppinOut);
        int RenderFile(string lpcwstrFile, string lpcwstrPlayList);
    }
    public interface IFilterGraph2 : IGraphBuilder { }
    public interface IMediaControl
    {
        int Run();
        int Pause();
        int Stop();
        int StopWhenReady();
        int GetState(int msTimeout, out FilterState pfs);
    }
    public interface IMediaEvent
    {
        int GetEvent(out EventCode lEventCode, out IntPtr lParam1, out IntPtr lParam2, int msTimeout);
        int FreeEventParams(EventCode lEvCode, IntPtr lParam1, IntPtr lParam2);
    }
    public interface IMediaEventEx : IMediaEvent { int SetNotifyWindow(IntPtr hwnd, int lMsg, IntPtr lInstanceData); }
    public interface IMediaSeeking
    {
        int GetCapabilities(out AMSeekingSeekingCapabilities pCapabilities);
        int GetDuration(out long pDuration);
        int GetCurrentPosition(out long pCurrent);
        int SetPositions(DsLong pCurrent, AMSeekingSeekingFlags dwCurrentFlags, DsLong pStop, AMSeekingSeekingFlags dwStopFlags);
    }
    /// <summary>
    /// IMediaPosition is empty here, unlike the library's, which declares get_Duration,
    /// put_CurrentPosition and the rest.
    /// </summary>
    public interface IMediaPosition { }
    public interface IVideoWindow
    {
        int put_Owner(IntPtr Owner);
        int put_WindowStyle(WindowStyle WindowStyle);
        int SetWindowPosition(int Left, int Top, int Width, int Height);
        int get_Visible(out OABool pfVisible);
        int put_Visible(OABool Visible);
        int NotifyOwnerMessage(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam);
    }
    /// <summary>
    /// IBasicVideo is empty here, while DirectShowLib's declares the source and destination
    /// rectangle and video size methods.
    /// </summary>
    public interface IBasicVideo { }
    public interface IBasicAudio
    {
        int get_Volume(out int plVolume);
        int put_Volume(int lVolume);
    }
    public interface IVideoFrameStep { int CanStep(int bMultiple, object pStepObject); }
    public interface IAMStreamSelect
    {
        int Count(out int pcStreams);
        int Info(int lIndex, out AMMediaType ppmt, out AMStreamSelectInfoFlags pdwFlags, out int plcid, out int pdwGroup, out string ppszName, out object ppObject, out object ppUnk);
        int Enable(int lIndex, AMStreamSelectEnableFlags dwFlags);
    }
    /// <summary>
    /// Only two of the real interface's methods are declared; the library's also has
    /// GetNumberOfStreams, SetRenderingPrefs, GetRenderingMode and others.
    /// </summary>
    [Guid("5a804648-4f66-4867-9c43-4f5c822cf1b8")]
    public interface IVMRFilterConfig9
    {
        int SetNumberOfStreams(int dwMaxStreams);
        int SetRenderingMode(VMR9Mode Mode);
    }
    public interface IVMRSurfaceAllocator9
    {
        int InitializeDevice(IntPtr dwUserID, ref VMR9AllocationInfo lpAllocInfo, ref int lpNumBuffers);
        int TerminateDevice(IntPtr dwID);
        int GetSurface(IntPtr dwUserID, int SurfaceIndex, int SurfaceFlags, out IntPtr lplpSurface);
        int AdviseNotify(IVMRSurfaceAllocatorNotify9 lpIVMRSurfAllocNotify);
    }
    public interface IVMRImagePresenter9
    {
        int StartPresenting(IntPtr dwUserID);
        int StopPresenting(IntPtr dwUserID);
        int PresentImage(IntPtr dwUserID, ref VMR9PresentationInfo lpPresInfo);
    }
    public interface IVMRSurfaceAllocatorNotify9
    {
        int AdviseSurfaceAllocator(IntPtr dwUserID, IVMRSurfaceAllocator9 lpIVRMSurfaceAllocator);
        int SetD3DDevice(IntPtr lpD3DDevice, IntPtr hMonitor);
    }
    public interface IVMRMixerControl9
    {
        int SetMixingPrefs(VMR9MixerPrefs dwMixerPrefs);
        int SetProcAmpControl(int dwStreamID, ref VMR9ProcAmpControl lpClrControl);
        int GetProcAmpControl(int dwStreamID, ref VMR9ProcAmpControl lpClrControl);
        int GetProcAmpControlRange(int dwStreamID, ref VMR9ProcAmpControlRange lpClrControl);
    }
    public interface ICaptureGraphBuilder2
    {
        int SetFiltergraph(IGraphBuilder pfg);
        int FindInterface(DsGuid pCategory, DsGuid pType, IBaseFilter pf, Guid riid, out object ppint);
        int RenderStream(DsGuid PinCategory, DsGuid MediaType, object pSource, IBaseFilter pfCompressor, IBaseFilter pfRenderer);
        int FindPin(object pSource, PinDirection pindir, DsGuid PinCategory, DsGuid MediaType, bool fUnconnected, int ZeroBasedIndex, out IPin ppPin);
    }
    public interface IAMTuner
    {
        int put_Channel(int lChannel, AMTunerSubChannel lVideoSubChannel, AMTunerSubChannel lAudioSubChannel);
        int get_Channel(out int plChannel, out AMTunerSubChannel plVideoSubChannel, out AMTunerSubChannel plAudioSubChannel);
        int ChannelMinMax(out int lChannelMin, out int lChannelMax);
        int SignalPresent(out AMTunerSignalStrength plSignalStrength);
        int get_Mode(out AMTunerModeType plMode);
        int AutoTune(int lChannel, out int plFoundSignal);
    }
    [Guid("211a8766-03ac-11d1-8d13-00aa00bd8339")]
    public interface IAMTVTuner : IAMTuner
    {
        int put_InputType(int lIndex, TunerInputType InputType);
        int get_InputType(int lIndex, out TunerInputType pInputType);
    }
    [Guid("83ec1c30-23d1-11d1-99e6-00a0c9560266")]
    public interface IAMTVAudio { }
    [Guid("c6e13380-30ac-11d0-a18c-00a0c9118956")]
    public interface IAMCrossbar { }
    [Guid("6e8d4a21-310c-11d0-b79a-00aa003767a7")]
    public interface IAMLine21Decoder { int SetCurrentService(AMLine21CCService Service); }
}

namespace DirectShowLib.Dvd
{
    /// <summary>
    /// IDvdCmd has no members here, unlike the library's, which has WaitForStart and WaitForEnd.
    /// </summary>
    public interface IDvdCmd { }
    public interface IDvdState { }
    public interface IDvdGraphBuilder
    {
        int GetFiltergraph(out IGraphBuilder ppGB);
        int GetDvdInterface(Guid riid, out object ppvIF);
        int RenderDvdVideoVolume(string lpcwszPathName, AMDvdGraphFlags dwFlags, out AMDvdRenderStatus pStatus);
    }
    [Guid("33bc7430-eec0-11d2-8201-00a0c9d74842")]
    public interface IDvdControl2
    {
        int SetOption(DvdOptionFlag flag, bool fState);
        int Pause(bool bState);
        int SelectAudioStream(int ulAudio, DvdCmdFlags dwFlags, out IDvdCmd ppCmd);
        int SetSubpictureState(bool bState, DvdCmdFlags dwFlags, out IDvdCmd ppCmd);
        int SelectSubpictureStream(int ulSubPicture, DvdCmdFlags dwFlags, out IDvdCmd ppCmd);
        int SelectRelativeButton(DvdRelativeButton buttonDir);
        int ActivateButton();
        int PlayChapter(int ulChapter, DvdCmdFlags dwFlags, out IDvdCmd ppCmd);
        int PlayNextChapter(DvdCmdFlags dwFlags, out IDvdCmd ppCmd);
        int PlayPrevChapter(DvdCmdFlags dwFlags, out IDvdCmd ppCmd);
        int ShowMenu(DvdMenuId MenuID, DvdCmdFlags dwFlags, out IDvdCmd ppCmd);
        int PlayAtTime(DvdHMSFTimeCode pTime, DvdCmdFlags dwFlags, out IDvdCmd ppCmd);
        int SetState(IDvdState pState, DvdCmdFlags dwFlags, out IDvdCmd ppCmd);
    }
    [Guid("34151510-eec0-11d2-8201-00a0c9d74842")]
    public interface IDvdInfo2
    {
        int GetDVDVolumeInfo(out int pulNumOfVolumes, out int pulVolume, out DvdDiscSide pSide, out int pulNumOfTitles);
        int GetCurrentDomain(out DvdDomain pDomain);
        int GetCurrentAngle(out int pulAnglesAvailable, out int pulCurrentAngle);
        int GetCmdFromEvent(IntPtr lParam1, out IDvdCmd pCmdObj);
        int GetCurrentLocation(out DvdPlaybackLocation2 pLocation);
        int GetTotalTitleTime(DvdHMSFTimeCode pTotalTime, out DvdTimeCodeFlags ulTimeCodeFlags);
        int GetTitleAttributes(int ulTitle, out DvdMenuAttributes pMenu, DvdTitleAttributes pTitle);
        int GetNumberOfChapters(int ulTitle, out int pulNumOfChapters);
        int IsAudioStreamEnabled(int ulStreamNum, out bool pbEnabled);
        int IsSubpictureStreamEnabled(int ulStreamNum, out bool pbEnabled);
        int GetCurrentSubpicture(out int pulStreamsAvailable, out int pulCurrentStream, out bool pbIsDisabled);
        int GetState(out IDvdState pStateData);
    }
}
