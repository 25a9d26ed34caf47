/*
 * Event argument and settings types for the players, plus two internal classes that shape interop
 * calls. Marshal passes COM releases on only for COM objects. NativeMethods sends each structured
 * storage call to ole32 on Windows NT and to FolderStorage on every other platform.
 */
using System;
using System.Runtime.InteropServices.ComTypes;
using DirectShowLib;
using DirectShowLib.Utils;

namespace Velravan.DShowPlayer
{
    public class PlayerEventArgs : EventArgs
    {
        public PlayerState NewState { get; private set; }
        public PlayerState OldState { get; private set; }

        public PlayerEventArgs(PlayerState newState, PlayerState oldState)
        {
            NewState = newState;
            OldState = oldState;
        }
    }

    /// <summary>
    /// The selected subtitle and audio track, by id.
    /// </summary>
    public class LanguageEventArgs : EventArgs
    {
        public int Subtitle { get; private set; }
        public string SubtitleName { get; private set; }
        public int AudioTrack { get; private set; }
        public string AudioTrackName { get; private set; }

        public LanguageEventArgs(int subtitle, string subtitleName, int audioTrack, string audioTrackName)
        {
            Subtitle = subtitle;
            SubtitleName = subtitleName;
            AudioTrack = audioTrack;
            AudioTrackName = audioTrackName;
        }
    }

    /// <summary>
    /// A tuner channel and its name, as kept in a tuner's settings.
    /// </summary>
    public class ChannelInfo
    {
        public int Channel { get; set; }
        public string Name { get; set; }
    }

    /// <summary>
    /// A capture device, as kept in a tuner's settings.
    /// </summary>
    public class InputDevice
    {
        public string Name { get; set; }
        public string DevicePath { get; set; }

        /// <summary>
        /// The parameterless constructor lets an instance be created empty and then filled through
        /// its setters.
        /// </summary>
        public InputDevice() { }

        public InputDevice(string name, string devicePath)
        {
            Name = name;
            DevicePath = devicePath;
        }
    }

    /// <summary>
    /// The COM release calls of the players. Objects that are not COM objects, such as managed
    /// filters, hold nothing to release.
    /// </summary>
    internal static class Marshal
    {
        public static int ReleaseComObject(object o)
        {
            // The framework call throws ArgumentException for a non-COM object; this method
            // returns 0 instead, the same as no references left.
            return System.Runtime.InteropServices.Marshal.IsComObject(o) ? System.Runtime.InteropServices.Marshal.ReleaseComObject(o) : 0;
        }

        public static int SizeOf(Type t)
        {
            // Passed through so that code calling Marshal.SizeOf still compiles against this
            // class.
            return System.Runtime.InteropServices.Marshal.SizeOf(t);
        }
    }

    /// <summary>
    /// The OLE structured storage calls that keep DVD bookmarks: ole32 on Windows, the folder
    /// storage stand-in elsewhere.
    /// </summary>
    internal static class NativeMethods
    {
        /// <summary>
        /// Decided once per process: Win32NT is the Windows NT family, and every other platform
        /// goes to FolderStorage.
        /// </summary>
        static readonly bool ole32 = Environment.OSVersion.Platform == PlatformID.Win32NT;

        public static int StgOpenStorage(string pwcsName, IStorage pstgPriority, STGM grfMode, IntPtr snbExclude, int reserved, out IStorage ppstgOpen)
        {
            // Each method returns an HRESULT-style int on both paths. The FolderStorage path
            // passes only the name, so the priority storage, mode and exclusions matter to ole32
            // alone.
            return ole32 ? Ole32.StgOpenStorage(pwcsName, pstgPriority, grfMode, snbExclude, reserved, out ppstgOpen) : FolderStorage.Open(pwcsName, out ppstgOpen);
        }

        public static int StgCreateDocfile(string pwcsName, STGM grfMode, int reserved, out IStorage ppstgOpen)
        {
            return ole32 ? Ole32.StgCreateDocfile(pwcsName, grfMode, reserved, out ppstgOpen) : FolderStorage.Create(pwcsName, out ppstgOpen);
        }

        public static int OleSaveToStream(IPersistStream pPStm, IStream pStm)
        {
            return ole32 ? Ole32.OleSaveToStream(pPStm, pStm) : FolderStorage.Save(pPStm, pStm);
        }

        public static int OleLoadFromStream(IStream pStm, ref Guid iidInterface, out object ppvObj)
        {
            // FolderStorage.Load is not given the interface id.
            return ole32 ? Ole32.OleLoadFromStream(pStm, ref iidInterface, out ppvObj) : FolderStorage.Load(pStm, out ppvObj);
        }

        static class Ole32
        {
            /// <summary>
            /// PreserveSig keeps the HRESULT as the return value instead of raising it as an
            /// exception, and Unicode marshals the name as a wide string.
            /// </summary>
            [System.Runtime.InteropServices.DllImport("ole32.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode, PreserveSig = true)]
            public static extern int StgOpenStorage(string pwcsName, IStorage pstgPriority, STGM grfMode, IntPtr snbExclude, int reserved, out IStorage ppstgOpen);

            [System.Runtime.InteropServices.DllImport("ole32.dll", CharSet = System.Runtime.InteropServices.CharSet.Unicode, PreserveSig = true)]
            public static extern int StgCreateDocfile(string pwcsName, STGM grfMode, int reserved, out IStorage ppstgOpen);

            [System.Runtime.InteropServices.DllImport("ole32.dll", PreserveSig = true)]
            public static extern int OleSaveToStream(IPersistStream pPStm, IStream pStm);

            /// <summary>
            /// The out object is marshaled as an IUnknown pointer, so the caller gets a runtime
            /// callable wrapper for whatever object was loaded.
            /// </summary>
            [System.Runtime.InteropServices.DllImport("ole32.dll", PreserveSig = true)]
            public static extern int OleLoadFromStream(IStream pStm, ref Guid iidInterface, [System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.IUnknown)] out object ppvObj);
        }
    }
}
