// Stand-in for the DirectShowLib interop library: enums, structs and helper classes that the
// players use.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;

namespace DirectShowLib
{
    public enum FilterState { Stopped, Paused, Running }

    public enum EventCode
    {
        Complete = 0x01, Paused = 0x0E, LengthChanged = 0x1F,
        DvdDomainChange = 0x101, DvdTitleChange, DvdChapterStart, DvdAudioStreamChange, DvdSubPicictureStreamChange,
        DvdAngleChange, DvdButtonChange, DvdError, DvdAnglesAvailable, DvdCmdEnd, DvdDiscEjected, DvdCurrentHmsfTime
    }

    [Flags] public enum AMSeekingSeekingCapabilities { None = 0, CanSeekAbsolute = 0x1, CanSeekForwards = 0x2, CanSeekBackwards = 0x4, CanGetCurrentPos = 0x8, CanGetStopPos = 0x10, CanGetDuration = 0x20 }
    [Flags] public enum AMSeekingSeekingFlags { NoPositioning = 0, AbsolutePositioning = 1, RelativePositioning = 2 }
    [Flags] public enum WindowStyle { Child = 0x40000000, ClipSiblings = 0x04000000, ClipChildren = 0x02000000 }
    public enum OABool { False = 0, True = -1 }
    public enum VMR9Mode { Windowed = 1, Windowless = 2, Renderless = 4 }
    [Flags] public enum VMR9MixerPrefs { NoDecimation = 0x1, ARAdjustXorY = 0x8, BiLinearFiltering = 0x10, AnisotropicFiltering = 0x40, RenderTargetYUV = 0x1000 }
    [Flags] public enum VMR9ProcAmpControlFlags { Brightness = 0x1, Contrast = 0x2, Hue = 0x4, Saturation = 0x8, Mask = 0xF }
    [Flags] public enum VMR9SurfaceAllocationFlags { None = 0, TextureSurface = 0x8, OffscreenSurface = 0x10, DXVATarget = 0x20 }
    [Flags] public enum AMStreamSelectInfoFlags { Disabled = 0, Enabled = 1, Exclusive = 2 }
    [Flags] public enum AMStreamSelectEnableFlags { DisableAll = 0, Enable = 1, EnableAll = 2 }
    public enum PinDirection { Input, Output }
    public enum TunerInputType { Cable, Antenna }
    public enum AMTunerSubChannel { NoTune = -2, Default = -1 }
    public enum AMTunerModeType { Default = 0, TV = 1 }
    public enum AMTunerSignalStrength { HasNoSignalStrength = -1, NoSignal = 0, SignalPresent = 1 }
    public enum AMLine21CCService { None = 0, Caption1 = 1 }

    public struct FilterInfo
    {
        public string achName;
        public IFilterGraph pGraph;
    }

    /// <summary>
    /// AMMediaType is empty in this stub, while DirectShowLib's carries majorType, subType,
    /// formatType and the format block pointer.
    /// </summary>
    public class AMMediaType { }

    [StructLayout(LayoutKind.Sequential)]
    public struct VMR9ProcAmpControl
    {
        public int dwSize;
        public VMR9ProcAmpControlFlags dwFlags;
        public float Brightness, Contrast, Hue, Saturation;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct VMR9ProcAmpControlRange
    {
        public int dwSize;
        public VMR9ProcAmpControlFlags dwProperty;
        public float MinValue, MaxValue, DefaultValue, StepSize;
    }

    public struct VMR9AllocationInfo
    {
        public VMR9SurfaceAllocationFlags dwFlags;
        public int dwWidth, dwHeight;
        public int Format;
        public int Pool;
        public int MinBuffers;
        public Size szAspectRatio;
        public Size szNativeSize;
    }

    /// <summary>
    /// Empty here; DirectShowLib's holds the flags, surface, start and end times and aspect ratio
    /// of the frame.
    /// </summary>
    public struct VMR9PresentationInfo { }

    public class DsLong
    {
        public long Value;
        public DsLong(long value) { Value = value; }
        public static implicit operator DsLong(long l) { return new DsLong(l); }
    }

    public class DsGuid
    {
        public Guid Value;
        public DsGuid(Guid g) { Value = g; }
        public static implicit operator DsGuid(Guid g) { return new DsGuid(g); }
    }

    public static class DsError
    {
        public static void ThrowExceptionForHR(int hr)
        {
            if (hr < 0) throw new COMException("DirectShow call failed", hr);
        }
    }

    public static class DsUtils
    {
        /// <summary>
        /// Does nothing here, where DirectShowLib frees the format block and releases the media
        /// type's IUnknown.
        /// </summary>
        public static void FreeAMMediaType(AMMediaType mt) { }
    }

    public static class FilterCategory
    {
        public static readonly Guid VideoInputDevice = new Guid("860bb310-5d01-11d0-bd3b-00a0c911ce86");
    }

    public static class MediaType
    {
        public static readonly Guid Video = new Guid("73646976-0000-0010-8000-00aa00389b71");
        public static readonly Guid Audio = new Guid("73647561-0000-0010-8000-00aa00389b71");
    }

    public static class PinCategory
    {
        public static readonly Guid Capture = new Guid("fb6c4281-0353-11d1-905f-0000c0cc16ba");
    }

    /// <summary>
    /// What a device's moniker does here: it makes the device's filter.
    /// </summary>
    public interface IDeviceMoniker
    {
        void BindToObject(object pbc, object pmkToLeft, ref Guid riidResult, out object ppvResult);
    }

    /// <summary>
    /// A capture device. The stand-in has one TV tuner card.
    /// </summary>
    public class DsDevice : IDisposable, IDeviceMoniker
    {
        public string Name { get; private set; }
        public string DevicePath { get; private set; }
        /// <summary>
        /// Mon is the device itself in this stub, not the system moniker that DirectShowLib gives
        /// as an IMoniker.
        /// </summary>
        public IDeviceMoniker Mon { get { return this; } }

        DsDevice(string name, string path)
        {
            Name = name;
            DevicePath = path;
        }

        /// <summary>
        /// Returns one fixed device for the video input category and an empty array for any other,
        /// unlike DirectShowLib, which lists the devices installed on the system.
        /// </summary>
        public static DsDevice[] GetDevicesOfCat(Guid category)
        {
            if (category != FilterCategory.VideoInputDevice) return new DsDevice[0];
            return new[] { new DsDevice("Stand-in TV Tuner", @"@device:pnp:\\?\standin#tvtuner#0") };
        }

        public void BindToObject(object pbc, object pmkToLeft, ref Guid riidResult, out object ppvResult)
        {
            ppvResult = new TunerFilter(Name);
        }

        public void Dispose() { }
    }
}

namespace DirectShowLib.Utils
{
    public static class FilterGraphTools
    {
        /// <summary>
        /// The first filter of the graph whose class id is the one given, or null.
        /// </summary>
        public static IBaseFilter FindFilterByClsid(IGraphBuilder graphBuilder, Guid filterClsid)
        {
            IEnumFilters e;
            if (graphBuilder.EnumFilters(out e) != 0) return null;
            IBaseFilter[] f = new IBaseFilter[1];
            while (e.Next(1, f, IntPtr.Zero) == 0)
            {
                Guid clsid;
                f[0].GetClassID(out clsid);
                if (clsid == filterClsid) return f[0];
            }
            return null;
        }
    }
}

namespace DirectShowLib.DES { internal class Namespace { } }
namespace DirectShowLib.DMO { internal class Namespace { } }
namespace DirectShowLib.SBE { internal class Namespace { } }
