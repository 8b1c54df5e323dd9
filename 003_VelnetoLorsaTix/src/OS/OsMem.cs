using System;
using System.Collections.Generic;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Runtime.InteropServices;
using System.Threading;
using Velneto.LorsaTix.OS.Logging;

namespace Velneto.LorsaTix.OS
{
    /// <summary>
    /// Memory shared between processes: a file mapped into memory, with a lock that one process
    /// (and one object within it) holds at a time.  The lock is a record lock on the file's first
    /// byte, so it is released when its process ends.
    /// </summary>
    [ComVisible(true)]
    public class OsMem
    {
        /// <summary>
        /// Create opens or makes the file; the Temp forms delete it again on Free, and
        /// CreateNewTemp starts from an empty file; Open takes an existing file at its size.
        /// </summary>
        public enum OsSharedAlloc { Create, CreateTemp, CreateNewTemp, Open }
        public enum OsSharedLock { Never, Success, Busy, Fail }

        private const int LOCK_TIMEOUT_MS = 1000;
        private static readonly Dictionary<string, object> ms_dictionaryLocks = new Dictionary<string, object>();

        private FileStream m_filestream;
        private MemoryMappedFile m_memorymappedfile;
        private MemoryMappedViewAccessor m_memorymappedviewaccessor;
        private IntPtr m_intptrMemory = IntPtr.Zero;
        private string m_strFile;
        private bool m_blTemp;
        private bool m_blLocked;
        private object m_objectLock;

        ~OsMem()
        {
            Free();
        }

        public unsafe IntPtr SharedAlloc(OsSharedAlloc a_ossharedalloc, string a_strFile, uint a_u32Size, uint a_u32Offset, uint a_u32ViewSize, OsSharedLock a_ossharedlock)
        {
            Free();
            try
            {
                m_strFile = OsFile.PathSet(a_strFile);
                m_blTemp = (a_ossharedalloc == OsSharedAlloc.CreateTemp) || (a_ossharedalloc == OsSharedAlloc.CreateNewTemp);
                FileMode filemode = (a_ossharedalloc == OsSharedAlloc.Open) ? FileMode.Open : (a_ossharedalloc == OsSharedAlloc.CreateNewTemp) ? FileMode.Create : FileMode.OpenOrCreate;
                if (a_ossharedalloc != OsSharedAlloc.Open)
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(m_strFile));
                }
                m_filestream = new FileStream(m_strFile, filemode, FileAccess.ReadWrite, FileShare.ReadWrite | FileShare.Delete);
                if (m_filestream.Length < a_u32Offset + a_u32Size)
                {
                    m_filestream.SetLength(a_u32Offset + a_u32Size);
                }
                long lView = (a_u32ViewSize == 0) ? m_filestream.Length - a_u32Offset : a_u32ViewSize;
                m_memorymappedfile = MemoryMappedFile.CreateFromFile(m_filestream, null, m_filestream.Length, MemoryMappedFileAccess.ReadWrite, null, HandleInheritability.None, true);
                m_memorymappedviewaccessor = m_memorymappedfile.CreateViewAccessor(a_u32Offset, lView, MemoryMappedFileAccess.ReadWrite);
                byte* pbMemory = null;
                m_memorymappedviewaccessor.SafeMemoryMappedViewHandle.AcquirePointer(ref pbMemory);
                m_intptrMemory = new IntPtr(pbMemory + m_memorymappedviewaccessor.PointerOffset);
                lock (ms_dictionaryLocks)
                {
                    if (!ms_dictionaryLocks.TryGetValue(m_strFile, out m_objectLock))
                    {
                        ms_dictionaryLocks[m_strFile] = m_objectLock = new object();
                    }
                }
            }
            catch (Exception exception)
            {
                OsLog.WriteMessage("shared memory not mapped: " + a_strFile + ": " + exception.Message);
                Free();
                return IntPtr.Zero;
            }
            if ((a_ossharedlock != OsSharedLock.Never) && (SharedLock() != OsSharedLock.Success))
            {
                Free();
                return IntPtr.Zero;
            }
            return m_intptrMemory;
        }

        /// <summary>
        /// Waits up to a second for the lock; Busy when another holder keeps it.
        /// </summary>
        public OsSharedLock SharedLock()
        {
            if (m_filestream == null)
            {
                return OsSharedLock.Fail;
            }
            if (!System.Threading.Monitor.TryEnter(m_objectLock, LOCK_TIMEOUT_MS))
            {
                return OsSharedLock.Busy;
            }
            for (int ii = 0; ii < LOCK_TIMEOUT_MS; ii++)
            {
                try
                {
                    m_filestream.Lock(0, 1);
                    m_blLocked = true;
                    return OsSharedLock.Success;
                }
                catch (IOException)
                {
                    Thread.Sleep(1);
                }
            }
            System.Threading.Monitor.Exit(m_objectLock);
            return OsSharedLock.Busy;
        }

        public void SharedUnlock()
        {
            if (m_blLocked)
            {
                m_blLocked = false;
                m_filestream.Unlock(0, 1);
                System.Threading.Monitor.Exit(m_objectLock);
            }
        }

        public void Free()
        {
            if (m_filestream == null)
            {
                return;
            }
            SharedUnlock();
            if (m_memorymappedviewaccessor != null)
            {
                m_memorymappedviewaccessor.SafeMemoryMappedViewHandle.ReleasePointer();
                m_memorymappedviewaccessor.Dispose();
            }
            if (m_memorymappedfile != null)
            {
                m_memorymappedfile.Dispose();
            }
            m_filestream.Dispose();
            if (m_blTemp)
            {
                OsFile.Delete(m_strFile);
            }
            m_memorymappedviewaccessor = null;
            m_memorymappedfile = null;
            m_filestream = null;
            m_intptrMemory = IntPtr.Zero;
        }

        #region Structures and copies
        public static int SizeOf(Type a_type) { return Marshal.SizeOf(a_type); }
        public static int SizeOf(object a_object) { return Marshal.SizeOf(a_object); }

        public static object StructureRead(Type a_type, IntPtr a_intptr, int a_iOffset)
        {
            return Marshal.PtrToStructure(new IntPtr(a_intptr.ToInt64() + a_iOffset), a_type);
        }

        public static object StructureRead(Type a_type, byte[] a_abData, int a_iOffset)
        {
            GCHandle gchandle = GCHandle.Alloc(a_abData, GCHandleType.Pinned);
            try
            {
                return StructureRead(a_type, gchandle.AddrOfPinnedObject(), a_iOffset);
            }
            finally
            {
                gchandle.Free();
            }
        }

        public static void StructureWrite(IntPtr a_intptr, int a_iOffset, object a_object)
        {
            Marshal.StructureToPtr(a_object, new IntPtr(a_intptr.ToInt64() + a_iOffset), false);
        }

        /// <summary>
        /// The Cpy forms take the destination first, as memcpy does.
        /// </summary>
        public static void Cpy(IntPtr a_intptrDestination, int a_iDestinationOffset, byte[] a_abSource, int a_iSourceOffset, int a_iSize)
        {
            Marshal.Copy(a_abSource, a_iSourceOffset, new IntPtr(a_intptrDestination.ToInt64() + a_iDestinationOffset), a_iSize);
        }

        public static void Cpy(byte[] a_abDestination, int a_iDestinationOffset, IntPtr a_intptrSource, int a_iSourceOffset, int a_iSize)
        {
            Marshal.Copy(new IntPtr(a_intptrSource.ToInt64() + a_iSourceOffset), a_abDestination, a_iDestinationOffset, a_iSize);
        }

        /// <summary>
        /// Copies the bytes of a structure (or of a byte array) into a_abDestination.
        /// </summary>
        public static void Cpy(byte[] a_abDestination, object a_objectSource, int a_iSize)
        {
            byte[] abSource = a_objectSource as byte[];
            if (abSource == null)
            {
                IntPtr intptr = Marshal.AllocHGlobal(SizeOf(a_objectSource));
                Marshal.StructureToPtr(a_objectSource, intptr, false);
                Marshal.Copy(intptr, a_abDestination, 0, Math.Min(a_iSize, SizeOf(a_objectSource)));
                Marshal.FreeHGlobal(intptr);
                return;
            }
            Array.Copy(abSource, a_abDestination, Math.Min(a_iSize, abSource.Length));
        }
        #endregion
    }
}
