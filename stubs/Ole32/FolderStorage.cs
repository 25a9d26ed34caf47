// Stand-in for OLE structured storage (ole32's StgOpenStorage, StgCreateDocfile, OleSaveToStream and
// OleLoadFromStream) where Windows is not there: a storage is a folder and each of its streams a
// file. It is compiled into Velravan.DShowPlayer, whose NativeMethods turn to it off Windows.
using System;
using System.IO;
using System.Linq;
using Marshal = System.Runtime.InteropServices.Marshal;
using System.Runtime.InteropServices.ComTypes;

namespace DirectShowLib.Utils
{
    internal class FolderStorage : IStorage
    {
        const int STG_E_FILENOTFOUND = unchecked((int)0x80030002), E_NOTIMPL = unchecked((int)0x80004001);
        readonly string folder;

        FolderStorage(string folder) { this.folder = folder; }

        public static int Open(string name, out IStorage storage)
        {
            storage = Directory.Exists(name) ? new FolderStorage(name) : null;
            return storage == null ? STG_E_FILENOTFOUND : 0;
        }

        public static int Create(string name, out IStorage storage)
        {
            Directory.CreateDirectory(name);
            storage = new FolderStorage(name);
            return 0;
        }

        /// <summary>
        /// Writes the object's class id, then the object itself.
        /// </summary>
        public static int Save(IPersistStream persist, IStream stream)
        {
            Guid clsid;
            persist.GetClassID(out clsid);
            stream.Write(clsid.ToByteArray(), 16, IntPtr.Zero);
            return persist.Save(stream, true);
        }

        /// <summary>
        /// Makes an object of the class id that the stream starts with, and has it read the rest.
        /// </summary>
        public static int Load(IStream stream, out object obj)
        {
            byte[] id = new byte[16];
            stream.Read(id, 16, IntPtr.Zero);
            Guid clsid = new Guid(id);
            // OleLoadFromStream creates the class through the COM registry; this looks only among
            // managed classes in already loaded assemblies whose Guid attribute matches and which
            // implement IPersistStream.
            Type type = AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => { try { return a.GetTypes(); } catch (Exception) { return new Type[0]; } })
                .FirstOrDefault(t => t.IsClass && t.GUID == clsid && typeof(IPersistStream).IsAssignableFrom(t));
            obj = type == null ? null : Activator.CreateInstance(type);
            return obj == null ? unchecked((int)0x80040154) : ((IPersistStream)obj).Load(stream);     // REGDB_E_CLASSNOTREG
        }

        /// <summary>
        /// The file of a stream; a name may hold characters that a file name can't, such as the
        /// slashes of a volume label that is a mount path.
        /// </summary>
        string File(string stream)
        {
            return Path.Combine(folder, Uri.EscapeDataString(stream));
        }

        public int CreateStream(string pwcsName, STGM grfMode, int reserved1, int reserved2, out IStream ppstm)
        {
            // grfMode is ignored: the file is always opened for reading and writing, shared, where
            // ole32 honours the access and share bits of STGM.
            ppstm = new FileStreamAdapter(new FileStream(File(pwcsName), FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite | FileShare.Delete));
            return 0;
        }

        public int OpenStream(string pwcsName, IntPtr reserved1, STGM grfMode, int reserved2, out IStream ppstm)
        {
            string file = File(pwcsName);
            ppstm = System.IO.File.Exists(file) ? new FileStreamAdapter(new FileStream(file, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite | FileShare.Delete)) : null;
            return ppstm == null ? STG_E_FILENOTFOUND : 0;
        }

        /// <summary>
        /// Nested storages, copying, moving, renaming, deleting and listing elements return
        /// E_NOTIMPL here, while ole32 storages support them.
        /// </summary>
        public int CreateStorage(string pwcsName, STGM grfMode, int reserved1, int reserved2, out IStorage ppstg) { ppstg = null; return E_NOTIMPL; }
        public int OpenStorage(string pwcsName, IStorage pstgPriority, STGM grfMode, int snbExclude, int reserved, out IStorage ppstg) { ppstg = null; return E_NOTIMPL; }
        public int CopyTo(int ciidExclude, Guid[] rgiidExclude, string[] snbExclude, IStorage pstgDest) { return E_NOTIMPL; }
        public int MoveElementTo(string pwcsName, IStorage pstgDest, string pwcsNewName, STGM grfFlags) { return E_NOTIMPL; }
        public int Commit(STGC grfCommitFlags) { return 0; }
        public int Revert() { return E_NOTIMPL; }
        public int EnumElements(int reserved1, IntPtr reserved2, int reserved3, out object ppenum) { ppenum = null; return E_NOTIMPL; }
        public int DestroyElement(string pwcsName) { return E_NOTIMPL; }
        public int RenameElement(string pwcsOldName, string pwcsNewName) { return E_NOTIMPL; }
        public int SetElementTimes(string pwcsName, FILETIME pctime, FILETIME patime, FILETIME pmtime) { return E_NOTIMPL; }
        public int SetClass(Guid clsid) { return E_NOTIMPL; }
        public int SetStateBits(int grfStateBits, int grfMask) { return E_NOTIMPL; }
        /// <summary>
        /// Fills in only the name, where ole32 also gives the type, times and class id.
        /// </summary>
        public int Stat(out STATSTG pStatStg, int grfStatFlag) { pStatStg = new STATSTG { pwcsName = folder }; return 0; }

        /// <summary>
        /// A stream of the storage; every write reaches the file at once.
        /// </summary>
        class FileStreamAdapter : IStream
        {
            readonly FileStream file;

            public FileStreamAdapter(FileStream file) { this.file = file; }

            public void Read(byte[] pv, int cb, IntPtr pcbRead)
            {
                int n = file.Read(pv, 0, cb);
                if (pcbRead != IntPtr.Zero) Marshal.WriteInt32(pcbRead, n);
            }

            public void Write(byte[] pv, int cb, IntPtr pcbWritten)
            {
                file.Write(pv, 0, cb);
                file.Flush();
                if (pcbWritten != IntPtr.Zero) Marshal.WriteInt32(pcbWritten, cb);
            }

            public void Seek(long dlibMove, int dwOrigin, IntPtr plibNewPosition)
            {
                long p = file.Seek(dlibMove, (SeekOrigin)dwOrigin);
                if (plibNewPosition != IntPtr.Zero) Marshal.WriteInt64(plibNewPosition, p);
            }

            public void SetSize(long libNewSize) { file.SetLength(libNewSize); }
            public void Commit(int grfCommitFlags) { file.Flush(); }
            public void Stat(out STATSTG pstatstg, int grfStatFlag) { pstatstg = new STATSTG { cbSize = file.Length, type = 2 }; }
            public void CopyTo(IStream pstm, long cb, IntPtr pcbRead, IntPtr pcbWritten) { throw new NotSupportedException(); }
            public void Revert() { throw new NotSupportedException(); }
            public void LockRegion(long libOffset, long cb, int dwLockType) { throw new NotSupportedException(); }
            public void UnlockRegion(long libOffset, long cb, int dwLockType) { throw new NotSupportedException(); }
            public void Clone(out IStream ppstm) { throw new NotSupportedException(); }
        }
    }
}
