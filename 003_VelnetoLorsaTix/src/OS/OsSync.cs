using System;
using System.Runtime.InteropServices;
using System.IO;
using System.Threading;
using System.Diagnostics;
using System.Net.NetworkInformation;
using Velneto.LorsaTix.OS.Logging;

using System.Management;

namespace Velneto.LorsaTix.OS
{
    /// <summary>
    /// This class defines mechanisms which can be used to syncrhonize the access to
    /// shared, interprocess memory. These inlcude mutexes and a special type of event which allow a
    /// thread to wait on multiple events in a single function call. When multiple events are included
    /// in a wait (EventWait), the awakened functions of those threads must be capable of deteriming
    /// which of the events has occurred. The case where one event protects multiple mutexes further
    /// complicates those wait routines.
    /// Here is the documentation for the structure which defines the state of the synchronization.
    ///     OsSyncPublic = new unmanaged memory area to define the state of the sync mechanisms
    /// u64Size             0   size of the objects
    ///   OsSyncObject      1   defines the state of the object idle, wait read or write
    ///   OsSyncFlag        2   defines each flag, manual or auto reset or mutex and state using a mutext, each flag can only have one
    ///                         type of mechanism
    /// </summary>
    [ComVisible(true)]
    public class OsSync
    {

        #region SPECIAL IMPORTS
        [DllImport("librt.so.1", SetLastError = true)]
        private static extern int clock_gettime(Clock clock, ref Timespec ts);
		[DllImport("libc", SetLastError = true)]
        private static extern int link(string file, string newlink);
        [DllImport("libpthread.so.0", SetLastError = true)]
        private static extern int pthread_cond_timedwait(IntPtr cond, IntPtr mutex, ref Timespec ts);
        [DllImport("libpthread.so.0", SetLastError = true)]
        private static extern int pthread_mutex_lock(IntPtr mutex);
        [DllImport("libpthread.so.0", SetLastError = true)]
        private static extern int pthread_mutex_unlock(IntPtr mutex);
        [DllImport("libpthread.so.0", SetLastError = true)]
        private static extern int pthread_mutex_destroy(IntPtr mutex);
        [DllImport("libpthread.so.0", SetLastError = true)]
        private static extern int pthread_cond_broadcast(IntPtr cond);
        [DllImport("libpthread.so.0", SetLastError = true)]
        private static extern int pthread_cond_destroy(IntPtr cond);
        [DllImport("libpthread.so.0", SetLastError = true)]
        private static extern int pthread_mutex_init(IntPtr mutex, byte[] pthreadmutexattrt);
        [DllImport("libpthread.so.0", SetLastError = true)]
        private static extern int pthread_cond_init(IntPtr cond, byte[] pthreadcondattrt);
		[DllImport("libpthread.so.0", SetLastError = true)]
		private static extern int pthread_mutexattr_init(byte[] pthreadmutexattrt);
        [DllImport("libpthread.so.0", SetLastError = true)]
		private static extern int pthread_condattr_init(byte[] pthreadcondattrt);
        [DllImport("libpthread.so.0", SetLastError = true)]
        private static extern int pthread_mutexattr_setpshared(byte[] pthreadmutexattrt, int flag);
        [DllImport("libpthread.so.0", SetLastError = true)]
        private static extern int pthread_condattr_setpshared(byte[] pthreadcondattrt, int flag);
        [DllImport("libc", SetLastError = true)]
        private static extern int waitpid(int pid, ref int status, WaitOptions waitoptions);
        [DllImport("MonoPosixHelper", EntryPoint = "Mono_Posix_Syscall_stat", SetLastError = true)]
        private static extern int stat(string file_name, out Stat buf);
        #endregion SPECIAL IMPORTS

        #region PRIVATE DECLARATIONS
        // constants
        private const int OS_MAX_PATH = 512;
        /// <summary>
        /// -1 selects the one-year deadline in WaitGnu and blocks forever on Windows.
        /// </summary>
        private const int INFINITE = -1;            // timeout
        /// <summary>
        /// Eight flags and sixteen objects fix the size of the shared block. Changing either moves
        /// the FieldOffset values in OsSyncPublic and OsSyncGroup.
        /// </summary>
        private const int OS_MAX_FLAGS = 8;
        private const int OS_MAX_OBJECTS = 16;
        private const int SIZEOF_PTHREAD_MUTEX_ATTR_T_LINUX = 512;
        private const int SIZEOF_PTHREAD_COND_ATTR_T_LINUX = 512;

        // prevent the compiler from warning that I'm hiding a field
        #pragma warning disable 0109
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 512)]
		private byte[] m_pthreadmutexattrt;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 512)]
		private byte[] m_pthreadcondattrt;
        #pragma warning restore 0109

        /// <summary>
        /// 128 bytes reserved for each native pthread object; the OsSyncPrivate array sizes of 512
        /// / 4 have to match.
        /// </summary>
        private const int SIZEOF_PTHREAD_MUTEX_T_LINUX = 128;
        private const int SIZEOF_PTHREAD_COND_T_LINUX = 128;

        // the PUBLIC-and-PRIVATE interface to the OsSync mechanisms are:
        //      OsSync() - Constructor
        //      ~OsSync() - Destructor
        //
        //      EventClose() - Close event mechanism
        //      EventCreate() - Create an event
        //      EventIncludeProcessId() - Waits return if there is a signal or the process exits
        //      EventOpen() - Open an event
        //      EventSet() - Signal the event
        //      EventReset() - Clear the singal on a manual event
        //      EventWait() - Wait for the event object
        //
        //      MutexClose() - Close mutex
        //      MutexCreate() - Create a mutex
        //      MutexOpen() - Open a mutex
        //      MutexClaim() - Claim a mutex
        //      MutexIncludeProcessId() - Mutexs return if there is a signal or the process exits
        //      MutexRelease() - Release a mutex
        //
        //      GetType() - Get a sync object type
        //      GetName() - Get a sync object name
        //      GetGroup() - Get a sync object group
        //      SpinLock() - A static function to return when the lock is achieved
        //      SpinLockNoWait() - A static function to return immediately from a spin lock
        //      SpinUnlock() - A static function to release a spin lock

        // the private data members are as follows:
        //      string          m_szName - the object name or ""
        //      string          m_szGroup - the object group or "". A group is a collection of names.
        //      OsSyncMode      the object was created, opened or idle
        //      OsSyncStruct    the object is a grouch, a named object or an unnamed object
        //      OsSyncType      the object is an event or a mutex
        //      ulong           m_ui64PorcessId - watch for this process id to assure we don't wait
        //                        when our process is dead.
        //      ulong           m_ui64PidTime - use with process id to assure we don't wait when our
        //                        process is dead.
        //      ulong           m_ui64ThreadId - thread id used during the create
        //      event var       m_evtProcess - process handle for Windows to assure we don't wait when
        //                        our process is dead
        //      event var       m_evtEvent - used for windows events
        //      Process         m_process - used for Windows to assure we don't wait when our process
        //                        is dead.
        //      string          m_szFileGroup - a file for group OsSyncGroup, if there is one shared
        //                        by all group members
        //      string          m_szFileLink - a file to link to m_szFileGroup based on the name
        //      IntPtr          m_intptrFile - handle to the group file
        //      IntPtr          m_intptrOssyncpublic - shortcut to the public data area
        //      IntPtr          m_intptrOssyncprivate - shortcut to the private data area
        //      OsSyncPublic    m_ossyncpublic - local copy of the public data
        //      OsSyncPrivate   m_ossyncprivate - local copy of the private data
        //      int             m_iObject - object index in the arrary boundby OS_MAX_OBJECTS
        //      IntPtr          m_intptrPthreadmutext - shortcut to the pthread data
        //      IntPtr          m_intptrPthreadcondt - shortcut to the condition data

        private string          m_szName;                       // OS.Sync.OsSyncInit(unnamed), OsSync.OsSyncInit(name), OsSync.OsSyncInit(group),
        private string          m_szGroup;                      // OS.Sync.OsSyncInit(unnamed), OsSync.OsSyncInit(name), OsSync.OsSyncInit(group),
        private OsSyncMode      m_ossyncmode;                   // OsEvent.OsSyncInit(), OsSync.OsSyncClose(), see enum
        private OsSyncStruct    m_ossyncstruct;                 // OsEvent.OsSyncInit(), see enum
        private OsSyncType      m_ossynctype;                   // OsEvent.OsSyncInit(), see enum
        private ulong           m_u64ProcessId;                 // OsEvent.IncludeProcessId() optional
        private ulong           m_u64PidTime;                   // OsEvent.IncludeProcessId() optional (for multiple
                                                                //      processes using the same pid).
        private ulong           m_u64ThreadId;                  // OsEvent.OsSyncInit(), when creating the object helps us
                                                                //      to use stale pid/tids in an object array
        private EventWaitHandle m_ewhEvent;                     // OsEvent.OsSyncInit(), Windows event object
        private EventWaitHandle m_ewhProcessEvent;              // OsEvent.IndludeProcessId(), to enclude the process in the wait.
        private Process         m_process;                      // OsEvent.IncludeProcessId(), Windows Process object
        private bool            m_blDelegateAdded;              // OsEvent.IncludeProcessId(), Windows Process object
        private string          m_szFileGroup;                  // OsEvent.OsSyncInit(), path to the created file
        private string          m_szFileLink;                   // EventOpen, path to the opened file
        private IntPtr          m_intptrFile;                   // OsEvent.OsSyncInit(), returns m_fileGroup handle
        // shared memory
        private OsMem           m_osmem = null;                 // OS shared memory interface object
        private IntPtr          m_intptrOssyncpublic;           // pointer to the struct
        private IntPtr          m_intptrOssyncprivate;          // pointer to the struct
        private OsSyncPublic    m_ossyncpublic;                 // copy of the public
        private OsSyncPrivate   m_ossyncprivate;                // copy of the private
        private int             m_iObject;                      // the index of this object to array of objects
        private IntPtr          m_intptrPthreadmutext;          // pthread
        private IntPtr          m_intptrPthreadcondt;           // pthread
        private volatile bool[] m_blIsOurMutex;

        /// <summary>
        /// Static and shared by every instance in the process, so object numbers stay unique within
        /// the process across all objects.
        /// </summary>
        private static ulong    ms_u64Object = 4096;            // perpetuate unique numbers
        private static int      s_iDumpShareCount = -1;         // used for name collision bug diagnostics

        /// <summary>
        /// Clock ids passed to clock_gettime. REALTIME is used because pthread_cond_timedwait
        /// measures its absolute deadline against the realtime clock by default.
        /// </summary>
        private enum Clock
        {
            REALTIME = 0,
            MONOTONIC = 1,
            PROCESS_CPUTIME_ID = 2,
            THREAD_CPUTIME_ID = 3
        }

        /// <summary>
        /// Two 64-bit fields make the 16-byte timespec of 64-bit Linux; the deadline code relies
        /// on tv_nsec staying below one billion.
        /// </summary>
        [StructLayout(LayoutKind.Explicit, Pack = 8)]
        private struct Timespec
        {
            [FieldOffset(0)]
            public Int64 tv_sec;
            [FieldOffset(8)]
            public Int64 tv_nsec;
        }

        private enum PthreadProcess
        {
            PRIVATE = 0,
            SHARED = 1
        }

        [Flags]
        private enum WaitOptions : int
        {
            WNOHANG     = 1,
            WUNTRACED   = 2
        }

        private enum errno
        {
            ECHILD      = 10,       // No child processes
            ETIMEDOUT   = 110,      // Connection timed out
        }

        [Flags]
        private enum FilePermissions : uint
        {
            // Inode Mode Bits
            S_ISUID     = 0x0800,
            S_ISGID     = 0x0400,
            S_ISVTX     = 0x0200,

            S_IRUSR     = 0x0100,
            S_IWUSR     = 0x0080,
            S_IXUSR     = 0x0040,
            S_IRGRP     = 0x0020,
            S_IWGRP     = 0x0010,
            S_IXGRP     = 0x0008,
            S_IROTH     = 0x0004,
            S_IWOTH     = 0x0002,
            S_IXOTH     = 0x0001,

            S_IRWXG     = S_IRGRP | S_IWGRP | S_IXGRP,
            S_IRWXU     = S_IRUSR | S_IXUSR | S_IWUSR,
            S_IRWXO     = S_IROTH | S_IWOTH | S_IXOTH,

            ACCESSPERMS = S_IRWXU | S_IRWXG | S_IRWXO, /* 0777 */
            ALLPERMS    = S_ISUID|S_ISGID|S_ISVTX|S_IRWXU|S_IRWXG|S_IRWXO, /* 07777 */
            DEFFILEMODE = S_IRUSR | S_IWUSR | S_IRGRP | S_IWGRP | S_IROTH | S_IWOTH, /* 0666 */

            S_IFMT      = 0xF000,
            S_IFDIR     = 0x4000,
            S_IFCHR     = 0x2000,
            S_IFBLK     = 0x6000,
            S_IFREG     = 0x8000,
            S_IFIFO     = 0x1000,
            S_IFLNK     = 0xA000,
            S_IFSOCK    = 0xC000
        }

        /// <summary>
        /// The field order and the padding after st_mode have to match the struct filled in by the
        /// Mono_Posix_Syscall_stat helper. Only the return code is used here.
        /// </summary>
        private struct Stat
        {
            public ulong        st_dev;
            public ulong        st_ino;
            public FilePermissions      st_mode;
            private uint        _padding_;
            public ulong        st_nlink;
            public uint         st_uid;
            public uint         st_gid;
            public ulong        st_rdev;
            public Int64        st_size;
            public Int64        st_blksize;
            public Int64        st_blocks;
            public Int64        st_atime;
            public Int64        st_mtime;
            public Int64        st_ctime;
            public Int64        st_atime_nsec;
            public Int64        st_mtime_nsec;
            public Int64        st_ctime_nsec;
        }

        public enum OsSyncType
        {
            Undefined = 0,
            Event,
            Mutex,

            Last
        }
        private enum OsSyncMode
        {
            Undefined = 0,
            Create,
            Open,

            Last
        }
        private enum OsSyncStruct
        {
            Undefined = 0,
            Unnamed,
            Named,
            Group,

            Last
        }
        private enum OsSyncLockManager
        {
            Undefined = 0,
            MutexLock,
            MutexUnlock,

            Last
        }

        /// m_ossyncpublic is in a protected space of shared memory. If
        /// the app crashes or is halted and continued, we could be using
        /// a pid/tid that is new and the pid/tid from a previous process
        /// by sheer chance. We need to know when these objects are created
        /// so that we know when the old process has really died because it
        /// is possible for our new OsSync object to be using the object
        /// of the old process that died. Can this happen? Yes, because
        /// the pid/tid might be reissued during this process. The event,
        /// specifically the object we are using, can't be signaled because
        /// we have our own pid/tid in the array of objects. But the ref.
        /// count has been decremented and the flag has been zeroed if
        /// necessary.
        [StructLayout(LayoutKind.Explicit, Pack = 8)]       // important to align on 8 to match c++
        private struct OsSyncObject
        {
            [FieldOffset(0)]
            public ulong    u64OsSyncMode;
            [FieldOffset(8)]
            public ulong    u64Pid;
            [FieldOffset(16)]
            public ulong    u64Tid;
            [FieldOffset(24)]      // incrementing unique numbers
            public ulong    u64Object;
            [FieldOffset(32)]      // index to the flag we are using
            public ulong    u64FlagIndex;
        }

        [StructLayout(LayoutKind.Explicit, Pack = 8)]
        private struct OsSyncFlag
        {
            [FieldOffset(0)]
            public ulong u64OsSyncType;
            [FieldOffset(8)]
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 512)]
            public string szName;
            /// <summary>
            /// szName takes 512 bytes from offset 8, so the reference count starts at 8 + 512 =
            /// 520. Each flag ends at 552, which is the stride the flag array uses.
            /// </summary>
            [FieldOffset(520)]
            public ulong u64ReferenceCount;
            /// <summary>
            /// The condition value is non-zero while a set or release waits to be consumed, and
            /// zero once a waiter has taken it.
            /// </summary>
            [FieldOffset(528)]
            public ulong vi64Condition;
            [FieldOffset(536)]
            public ulong vi64ManualReset;
            /// <summary>
            /// Zero means unowned; otherwise it holds the owning object index plus one.
            /// </summary>
            [FieldOffset(544)]
            public ulong vu64Mutex;
        }

        [StructLayout(LayoutKind.Explicit, Pack = 8)]
        private struct OsSyncGroupWindows
        {
            [FieldOffset(0)]
            public ulong u64OsSyncGroup;
            [FieldOffset(8)]
            public ulong u64Lock;
            [FieldOffset(16)]
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = (int)OS_MAX_FLAGS)]
            public ulong[] u64Handle;
            [FieldOffset(80)]
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 16 * 256)]
            private string aszName;
        }

        [StructLayout(LayoutKind.Explicit, Pack = 8)]
        private struct OsSyncPublic
        {
            [FieldOffset(0)]
            public ulong u64Size;

            /// From OsSync object
            [FieldOffset(8)]
            public ulong u64OsSyncStruct;

            /// From OsSyncObject object
            [FieldOffset(16)]
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = (int)OS_MAX_OBJECTS)]
            public OsSyncObject[] aossyncobject;

            /// From OsSyncFlag object
            [FieldOffset(656)]
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = (int)OS_MAX_FLAGS)]
            public OsSyncFlag[] aossyncflag;
        }

        /// The size of this struct in bytes must be 256 on a linux 64-bit machine.
        [StructLayout(LayoutKind.Explicit, Pack = 8)]
        private struct OsSyncPrivate
        {
            [FieldOffset(0)]
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 512 / 4)]
            public byte[] pthreadmutext;
            /// <summary>
            /// 512 / 4 = 128, so the condition variable starts right after the 128-byte mutex. The
            /// whole private block is 256 bytes.
            /// </summary>
            [FieldOffset((512 / 4))]
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 512 / 4)]
            public byte[] pthreadcondt;
        }

        [StructLayout(LayoutKind.Explicit, Pack = 8)]
        private struct OsSyncGroup
        {
            [FieldOffset(0)]
            public OsSyncPublic ossyncpublic;
            /// <summary>
            /// The public block spans 5072 bytes: 16 header bytes, 16 objects of 40 bytes ending at
            /// 656, then 8 flags of 552 bytes (656 + 4416 = 5072). The private block must start
            /// exactly here, so changing either array size or either struct moves this offset.
            /// </summary>
            [FieldOffset(5072)]
            public OsSyncPrivate ossyncprivate;
        }

        // doing all the marshaling all the time would make this module really slow
        // so, we will marshal it the first time we connect. After that, we do all
        // polling from the local copy
        #endregion PRIVATE DECLARATIONS

        #region W32 and Posix
        private void Close()
        {
            Close(false);
        }
        private void Close(bool a_blProcessOnly)
        {
            if (OsCfg.IsWindows())
            {
                #region IS WINDOWS
                // The Exited handler is removed before the Process is closed, so a late exit
                // notification no longer reaches this instance.
                if (m_process != null)
                {
                    if (m_blDelegateAdded)
                    {
                        m_blDelegateAdded = false;
                        m_process.Exited -= ProcessExitDelegate;
                    }
                    m_process.Close();
                    m_process = null;
                }
                if(m_ewhProcessEvent != null)
                {
                    m_ewhProcessEvent.Close();
                    m_ewhProcessEvent = null;
                }
                // With a_blProcessOnly set, only the watched-process part is dropped and the event
                // handle stays open. IncludeProcessId(0) relies on this to stop watching without
                // closing the event.
                if(!a_blProcessOnly && m_ewhEvent != null)
                {
                    m_ewhEvent.Close();
                    m_ewhEvent = null;
                }
                #endregion IS WINDOWS
            }
            else if (OsCfg.IsLinux() || OsCfg.IsMacOsX())
            {
                #region IS LINUX
                // The result tells whether other objects still use the resources. When it is
                // false, the pthread mutex and condition are destroyed, after the shared lock has
                // been released.
                Boolean blMutex = false;
                if (m_intptrOssyncpublic != IntPtr.Zero && m_iObject != -1)
                {
                    // Unregistering changes the shared slot and flag tables, so it runs under the
                    // shared lock with a fresh copy, and Unlock writes the result back.
                    Lock();
                    UInt64 u64FlagIndex = m_ossyncpublic.aossyncobject[m_iObject].u64FlagIndex;
                    if (m_ossyncpublic.aossyncflag[u64FlagIndex].u64OsSyncType == (UInt64)OsSyncType.Mutex)
                    {
                        // For a mutex flag, a mutex this object owns is released while the lock is
                        // held, before its slot is cleared, and the waiters are woken below.
                        LockManager(OsSyncLockManager.MutexUnlock, m_iObject, (int)u64FlagIndex);
                        m_ossyncpublic.aossyncflag[u64FlagIndex].vi64Condition = 1;
                    }
                    blMutex = UnregisterObject();
                    Unlock();
                    pthread_cond_broadcast(m_intptrPthreadcondt);

                    // these are only destroyed if there are no more objects using the resources
                    if(!blMutex)
                    {
                        // destroy pthreads mutex and cond variables
                        int i32Status = pthread_mutex_destroy(m_intptrPthreadmutext);
                        i32Status = pthread_cond_destroy(m_intptrPthreadcondt);
                    }
                    // Marks the instance as having no slot, so the Linux branch does not
                    // unregister it again on a later close.
                    m_iObject = -1;
                }
                if (m_osmem != null)
                {
                    // Unmapping happens after unregistering, because unregistering still writes
                    // through the mapped pointers.
                    m_osmem.Free();
                    m_osmem = null;
                }
                #endregion IS LINUX
            }
            else
                throw new ArgumentException("Unsupported OS...");

            // All fields are reset, so the instance can be used again with a new Create or Open.
            ZeroOsSync();
        }
        private OsStatus.OsSts Create(OsSyncType a_ossynctype, string a_szName, string a_szGroup)
        {
            OsLog.WriteDebugMessage("sync>>> Create(" +
                a_ossynctype.ToString() + "," +
                a_szName + "," + a_szGroup + ")", 0);

            // An unnamed object has no file name that others could find, so combining it with a
            // group is rejected.
            if (a_szName == null || a_szName == "")
            {
                if (a_szGroup != null && a_szGroup != "")
                {
                    OsLog.WriteMessage("sync>>> cannot specify a group for an unnamed event...", 0);
                    Close();
                    return OsStatus.OsSts.Fail;
                }
            }
            if (a_ossynctype == OsSyncType.Mutex)
            {
                // Mutexes are only found by name, so an unnamed one could never be opened from
                // elsewhere.
                if (a_szName == null || a_szName == "")
                {
                    OsLog.WriteMessage("sync>>> a mutex must have a name...", 0);
                    Close();
                    return OsStatus.OsSts.Fail;
                }
            }

            // caller should have already closed the object
            if (m_ossyncmode != OsSyncMode.Undefined)
            {
                OsLog.WriteMessage("sync>>> this object is already in use...", 0);
                Close();
                return OsStatus.OsSts.Fail;
            }

            // object is alive ...
            m_ossyncmode = OsSyncMode.Create;
            m_ossynctype = a_ossynctype;
            m_u64ThreadId = (UInt64)OsThread.GetThreadId();
            m_szName = a_szName;
            m_szGroup = a_szGroup;
            // Group takes precedence over Named, which takes precedence over Unnamed. Note that a
            // null group reaches the Named test, and a null name reaches Unnamed.
            if (m_szGroup != "")
            {
                m_ossyncstruct = OsSyncStruct.Group;
            }
            else if (m_szName != "")
            {
                m_ossyncstruct = OsSyncStruct.Named;
            }
            else
            {
                m_ossyncstruct = OsSyncStruct.Unnamed;
            }

            if (OsCfg.IsWindows())
            {
                #region IS WINDOWS
                // The Windows path creates nothing: Create always fails there, and Windows events
                // can only be opened.
                OsLog.WriteMessage("sync>>> create not implemented...", 0);
                Close();
                return OsStatus.OsSts.Fail;
                #endregion IS WINDOWS
            }
            else if (OsCfg.IsLinux() || OsCfg.IsMacOsX())
            {
                #region IS LINUX
                OsStatus.OsSts oss = OsStatus.OsSts.Success;

                //// create the shareable object
                m_pthreadmutexattrt = new byte[SIZEOF_PTHREAD_MUTEX_ATTR_T_LINUX];
                m_pthreadcondattrt = new byte[SIZEOF_PTHREAD_COND_ATTR_T_LINUX];

                // create the attributes
                pthread_mutexattr_init(m_pthreadmutexattrt);
                pthread_condattr_init(m_pthreadcondattrt);

                // create an unnamed event or mutex
                if (m_szName == "")
                {
                    oss = CreateGnu();                // after setting attributes
                    if (oss != OsStatus.OsSts.Success)
                    {
                        OsLog.WriteMessage("sync>>> Create failed...", 0);
                        Close();
                        return OsStatus.OsSts.Fail;
                    }
                }
                // create a named or grouped event or mutex
                else
                {
                    // Process-shared attributes must be set before CreateGnu calls
                    // pthread_mutex_init and pthread_cond_init. Without them the objects in shared
                    // memory cannot be used from other processes.
                    int iStatus = pthread_mutexattr_setpshared(m_pthreadmutexattrt, (int)PthreadProcess.SHARED);
                    if (iStatus != 0)
                    {
                        OsLog.WriteMessage("sync>>> pthread_mutexattr_setpshared failed...", 0);
                        Close();
                        return OsStatus.OsSts.Fail;
                    }
                    iStatus = pthread_condattr_setpshared(m_pthreadcondattrt, (int)PthreadProcess.SHARED);
                    if (iStatus != 0)
                    {
                        OsLog.WriteMessage("sync>>> pthread_condattr_setpshared failed...", 0);
                        Close();
                        return OsStatus.OsSts.Fail;
                    }

                    // with no group, an event and mutex are the group
                    if (m_szGroup == "")
                    {
                        oss = CreateGnu(a_ossynctype, OsSyncStruct.Named, a_szName, "");
                        if (oss != OsStatus.OsSts.Success)
                        {
                            OsLog.WriteMessage("sync>>> Create failed...", 0);
                            Close();
                            return OsStatus.OsSts.Fail;
                        }
                    }
                    // with a group, all events and mutexes are in the group
                    else
                    {
                        oss = CreateGnu(a_ossynctype, OsSyncStruct.Group, a_szName, m_szGroup);
                        if (oss != OsStatus.OsSts.Success)
                        {
                            OsLog.WriteMessage("sync>>> Create failed...", 0);
                            Close();
                            return OsStatus.OsSts.Fail;
                        }
                        // create a link so that the clients can find us by name
                        oss = CreateGnuLink(a_ossynctype, a_szName);
                        if (oss != OsStatus.OsSts.Success)
                        {
                            OsLog.WriteMessage("sync>>> CreateGnuLink failed...", 0);
                            Close();
                            return OsStatus.OsSts.Fail;
                        }
                    }
                }
                #endregion IS LINUX
            }
            else
                throw new ArgumentException("Unsupported OS...");

            return OsStatus.OsSts.Success;
        }
        private OsStatus.OsSts Open(OsSyncType a_ossynctype, string a_szName)
        {
            OsLog.WriteDebugMessage("sync>>> Open(" +
                    a_ossynctype.ToString() + "," + a_szName + ")", 0);

            if (a_szName == null || a_szName == "")
            {
                OsLog.WriteMessage("sync>>> a_szName is null or empty...", 0);
                return OsStatus.OsSts.Fail;
            }
            m_ossynctype = a_ossynctype;
            m_szName = a_szName;

            if (OsCfg.IsWindows())
            {
                #region IS WINDOWS

                String aszEventName = null;

                // don't open events or mutexs more than once
                if (m_ewhEvent != null)
                {
                    OsLog.WriteMessage("Event already opened...", 0);
                    Close();
                    return OsStatus.OsSts.Fail;
                }

                switch (m_ossynctype)
                {
                    case OsSyncType.Event:

                        // This only applies to events
                        // Use hardcoded Global prefix if none is specified
                        if (!String.IsNullOrEmpty(a_szName))
                        {
                            if (a_szName.StartsWith("Global\\"))
                            {
                                aszEventName = a_szName;
                            }
                            else
                            {
                                aszEventName = "Global\\" + a_szName;
                            }
                        }
                        // Try to open it
                        try
                        {
                            // OpenExisting throws if nobody has created the event, and that is
                            // reported as Fail. The method returns from here, so m_ossyncmode is
                            // never set on Windows.
                            m_ewhEvent = EventWaitHandle.OpenExisting(aszEventName);
                        }
                        catch (Exception exc)
                        {
                            OsLog.WriteMessage("EventOpen: " + exc.Message, 0);
                            return OsStatus.OsSts.Fail;
                        }
                        return OsStatus.OsSts.Success;

                    case OsSyncType.Mutex:
                        OsLog.WriteMessage("sync>>> mutex not implemented...", 0);
                        Close();
                        return OsStatus.OsSts.Fail;

                    default:
                        OsLog.WriteMessage("sync>>> unrecognzied m_ossynctype..." + a_ossynctype.ToString(), 0);
                        Close();
                        return OsStatus.OsSts.Fail;
                }

                #endregion IS WINDOWS
            }
            else if (OsCfg.IsLinux() || OsCfg.IsMacOsX())
            {
                #region IS LINUX

                // The Linux path refuses an instance that is already created or opened. Windows
                // relies on the m_ewhEvent check instead.
                if (m_ossyncmode != OsSyncMode.Undefined)
                {
                    OsLog.WriteMessage("sync>>> this object is already in use...", 0);
                    return OsStatus.OsSts.Fail;
                }
                OsStatus.OsSts oss = OpenGnu(a_ossynctype, a_szName);
                if (oss != OsStatus.OsSts.Success)
                {
                    OsLog.WriteMessage("sync>>> Open failed...", 0);
                    Close();
                    return OsStatus.OsSts.Fail;
                }
                // The mode is set only after the slot is registered, so a failed open leaves the
                // instance unused. An opened object always has a name.
                m_ossyncmode = OsSyncMode.Open;
                m_ossyncstruct = OsSyncStruct.Named;

                #endregion IS LINUX
            }
            else
                throw new ArgumentException("Unsupported OS...");

            OsLog.WriteDebugMessage("sync>>> Open was successful...", 0);

            return OsStatus.OsSts.Success;
        }
        public OsStatus.OsSts IncludeProcessId(UInt64 a_u64ProcessId)
        {
            if (OsCfg.IsWindows())
            {
                #region IS WINDOWS
                // A process id of 0 stops watching and closes only the process part; the event
                // itself stays open.
                if (a_u64ProcessId == 0	)
                {
                    Close(true);
                    return OsStatus.OsSts.Success;
                }

                try
                {
                    // The auto-reset event is the second handle in EventWait's WaitAny.
                    // ProcessExitDelegate sets it when the watched process exits.
                    m_ewhProcessEvent = new EventWaitHandle(false, EventResetMode.AutoReset);
                    m_process = Process.GetProcessById((int)a_u64ProcessId);
                    // The handler is attached and the flag recorded before raising events is
                    // enabled. Close then knows it has to unsubscribe.
                    m_process.Exited += ProcessExitDelegate;
                    m_blDelegateAdded = true;
                    // Process.Exited is raised only when EnableRaisingEvents is true. If the
                    // process has already exited, enabling may raise immediately or throw, and the
                    // catch then releases everything.
                    m_process.EnableRaisingEvents = true;
                }
                catch (Exception exception)
                {
                    Close(true);
                    OsLog.WriteMessage("GetProcessById failed. ProcessId = " + a_u64ProcessId.ToString() + ": " + exception.Message, 0);
                    return OsStatus.OsSts.Fail;
                }
                #endregion IS WINDOWS
            }
            else if (OsCfg.IsLinux() || OsCfg.IsMacOsX())
            {
                #region IS LINUX
                // On Linux, id 0 stops watching. WaitGnu then skips the liveness check unless a
                // mutex flag forces polling.
                if (a_u64ProcessId == 0)
                {
                    // take out the process or clipserver to be watched
                    m_u64ProcessId = 0;
                    m_u64PidTime = 0;
                }
                else
                {
                    m_u64ProcessId = a_u64ProcessId;

                    // we don't return fail if we don't know our own pid,
                    // this can happen if we have stale pid/tids in our list
                    // and we are using 64 bit pid in an app that was originally
                    // designed using 32 bit pids. It's not a fatal error, so
                    // just noop and move on
                    if (!IsPidThreadRunning(m_u64ProcessId, 0))
                    {
                        OsLog.WriteMessage("sync>>> there is no process with that pid..." +
                                m_u64ProcessId.ToString(), 0);
                        m_u64ProcessId = 0;
                        m_u64PidTime = 0;
                        return OsStatus.OsSts.Fail;
                    }
                    OsLog.WriteDebugMessage("sync>>> watching pid " + m_u64ProcessId.ToString() + " " +
                        m_u64PidTime.ToString(), 0);
                }
                #endregion IS LINUX
            }
            else
                throw new ArgumentException("Unsupported OS...");

            return OsStatus.OsSts.Success;
        }
        private void ProcessExitDelegate(Object a_object, EventArgs a_eventargs)
        {
            // Set the wait for my own process
            if(m_ewhProcessEvent == null || !m_ewhProcessEvent.Set())
            {
                OsLog.WriteDebugMessage("Failed to set process event when process exited", 0);
                return;
            }
        }

        private void ZeroOsSync()
        {
            m_szName = "";
            m_szGroup = "";
            m_ossyncmode = OsSyncMode.Undefined;
            m_ossyncstruct = OsSyncStruct.Undefined;
            m_ossynctype = OsSyncType.Undefined;
            m_u64ProcessId = 0;
            m_u64PidTime = 0;
            m_u64ThreadId = 0;
            m_ewhEvent = null;
            m_ewhProcessEvent = null;
            m_process = null;
            m_blDelegateAdded = false;
            m_szFileGroup = "";
            m_szFileLink = "";
            m_intptrFile = (IntPtr)0;
            m_osmem = null;
            m_intptrOssyncpublic = (IntPtr)0;
            m_intptrOssyncprivate = (IntPtr)0;
            m_iObject = 0;
            m_intptrPthreadmutext = (IntPtr)0;
            m_intptrPthreadcondt = (IntPtr)0;
            // A fresh ownership array means this instance owns no mutex flag after a reset.
            m_blIsOurMutex = new Boolean[OS_MAX_FLAGS];
        }

        private void ZeroOsSyncObject(int a_iObject)
        {
            m_ossyncpublic.aossyncobject[a_iObject].u64FlagIndex = 0;
            m_ossyncpublic.aossyncobject[a_iObject].u64Object = 0;
            m_ossyncpublic.aossyncobject[a_iObject].u64OsSyncMode = 0;
            m_ossyncpublic.aossyncobject[a_iObject].u64Pid = 0;
            m_ossyncpublic.aossyncobject[a_iObject].u64Tid = 0;
        }

        private void ZeroOsSyncFlag(int a_iFlagIndex)
        {
            m_ossyncpublic.aossyncflag[a_iFlagIndex].szName = "";
            m_ossyncpublic.aossyncflag[a_iFlagIndex].u64OsSyncType = 0;
            m_ossyncpublic.aossyncflag[a_iFlagIndex].u64ReferenceCount = 0;
            m_ossyncpublic.aossyncflag[a_iFlagIndex].vi64Condition = 0;
            m_ossyncpublic.aossyncflag[a_iFlagIndex].vi64ManualReset = 0;
            m_ossyncpublic.aossyncflag[a_iFlagIndex].vu64Mutex = 0;
        }

        #region W32 and Posix COMMON SERVICES
        /// <summary>
        /// A no-op returning Success while no mutex is mapped. Callers that assume the copy was
        /// refreshed must have called Create or Open first.
        /// </summary>
        private OsStatus.OsSts Lock()
        {
            if (m_intptrPthreadmutext != IntPtr.Zero)
            {
                int i32Status = pthread_mutex_lock(m_intptrPthreadmutext);
                if (i32Status != 0)
                {
                    OsLog.WriteMessage("sync>>> pthread_mutex_lock failed...", 0);
                    return OsStatus.OsSts.Fail;
                }
                // now that we are locked, marshal to public
                m_ossyncpublic = (OsSyncPublic)OsMem.StructureRead(typeof(OsSyncPublic), m_intptrOssyncpublic, 0);
            }
            return OsStatus.OsSts.Success;
        }
        private void Unlock()
        {
            // if we are locked, marshal back to the public
            OsMem.StructureWrite(m_intptrOssyncpublic, 0, m_ossyncpublic);
            if (m_intptrPthreadmutext != IntPtr.Zero)
            {
                int i32Status = pthread_mutex_unlock(m_intptrPthreadmutext);
            }
        }
        #endregion W32 and Posix COMMON SERVICES

        /// <summary>
        /// The unnamed path: a private event in a uniquely named file. It never joins an existing
        /// block, because no other creator can know the name.
        /// </summary>
        private OsStatus.OsSts CreateGnu()
        {
            // open or create the group name sharedmem (file) and initialize - optional - not used
            m_szFileGroup = OsFile.PathSet(OsCfg.GetRootCommonDirectory());
            m_szFileGroup = OsFile.PathAppend(m_szFileGroup, "event_" + Guid.NewGuid().ToString());

            m_osmem = new OsMem(); 

            // open the group object. this is a shared memory object
            OsSyncGroup osSyncGroup = new OsSyncGroup();
            IntPtr intptrGroup = m_osmem.SharedAlloc(
            OsMem.OsSharedAlloc.CreateTemp, m_szFileGroup,
                (UInt32)Marshal.SizeOf(osSyncGroup),
                0, (UInt32)Marshal.SizeOf(osSyncGroup),
                OsMem.OsSharedLock.Never);
            if (intptrGroup == IntPtr.Zero)
            {
                OsLog.WriteMessage("sync>>> m_osmem.SharedAlloc failed...", 0);
                return OsStatus.OsSts.Fail;
            }
            // setup shortcuts to indidvidual structs in shared memory 
            m_intptrOssyncpublic = (IntPtr)(intptrGroup.ToInt64() + Marshal.OffsetOf(osSyncGroup.GetType(), "ossyncpublic").ToInt64());
            m_intptrOssyncprivate = (IntPtr)(intptrGroup.ToInt64() + Marshal.OffsetOf(osSyncGroup.GetType(), "ossyncprivate").ToInt64());
            m_intptrPthreadmutext = (IntPtr)(((IntPtr)m_intptrOssyncprivate).ToInt64() + Marshal.OffsetOf(m_ossyncprivate.GetType(), "pthreadmutext").ToInt64());
            m_intptrPthreadcondt = (IntPtr)(((IntPtr)m_intptrOssyncprivate).ToInt64() + Marshal.OffsetOf(m_ossyncprivate.GetType(), "pthreadcondt").ToInt64());

            // initialize shareable synce objects (pthread mutex and cond), signal (create)
            int i32Status = pthread_mutex_init(m_intptrPthreadmutext, m_pthreadmutexattrt);
            if (i32Status != 0)
            {
                OsLog.WriteMessage("sync>>> pthread_mutex_init failed...", 0);
                Close();
                return OsStatus.OsSts.Fail;
            }
            i32Status = pthread_cond_init(m_intptrPthreadcondt, m_pthreadcondattrt);
            if (i32Status != 0)
            {
                OsLog.WriteMessage("sync>>> pthread_cond_init failed...", 0);
                Close();
                return OsStatus.OsSts.Fail;
            }

            // lock access to the object storage area
            OsStatus.OsSts oss = Lock();
            if (oss != OsStatus.OsSts.Success) { OsLog.WriteMessage("sync>>> Lock failed...", 0); Close(); return OsStatus.OsSts.Fail; }

            // create the object
            m_ossyncpublic.u64Size = (UInt64)Marshal.SizeOf(osSyncGroup);
            // Marking the block Unnamed records that it was created by the unnamed path. The one
            // registered object is always an Event, whatever type was asked for.
            m_ossyncpublic.u64OsSyncStruct = (UInt64)OsSyncStruct.Unnamed;

            // initialize the object
            oss = RegisterObject(OsSyncMode.Create, OsSyncType.Event, "");
            if (oss != OsStatus.OsSts.Success)
            {
                OsLog.WriteMessage("sync>>> RegisterObject failed...", 0);
                Unlock();
                Close();
                return OsStatus.OsSts.Fail;
            }

            Unlock();

            return OsStatus.OsSts.Success;
        }
        /// <summary>
        /// The named and group path: maps event_&lt;name&gt;, mutex_&lt;name&gt; or
        /// group_&lt;group&gt; under the common root. It initializes the pthread pair only when no
        /// live user exists, then registers a new slot and flag.
        /// </summary>
        private OsStatus.OsSts CreateGnu(OsSyncType a_ossynctype, OsSyncStruct a_ossyncstruct, string a_szName, string a_szGroup)
        {
            // open or create the group name sharedmem (file) and initialize - optional - not used
            m_szFileGroup = OsFile.PathSet(OsCfg.GetRootCommonDirectory());
            switch (a_ossyncstruct)
            {
                case OsSyncStruct.Named:
                    switch (a_ossynctype)
                    {
                        case OsSyncType.Event:
                            m_szFileGroup = OsFile.PathAppend(m_szFileGroup, "event_");
                            break;
                        case OsSyncType.Mutex:
                            m_szFileGroup = OsFile.PathAppend(m_szFileGroup, "mutex_");
                            break;
                        default:
                            OsLog.WriteMessage("sync>>> unrecognized m_eossynctype..." +
                                a_ossynctype.ToString(), 0);
                            Close();
                            return OsStatus.OsSts.Fail;
                    }
                    m_szFileGroup += a_szName;
                    break;
                case OsSyncStruct.Group:
                    m_szFileGroup = OsFile.PathAppend(m_szFileGroup, "group_");
                    m_szFileGroup += a_szGroup;
                    // we must create a link effective when an object is OsSyncMode.Created
                    break;
                default:
                    OsLog.WriteMessage("sync>>> unrecognized m_eossyncstruct..." +
                        a_ossyncstruct.ToString(), 0);
                    Close();
                    return OsStatus.OsSts.Fail;
            }

            OsLog.WriteDebugMessage("sync>>> creating " + m_szFileGroup, 0);

            m_osmem = new OsMem(); 

            // open the group object. this is a shared memory object
            OsSyncGroup osSyncGroup = new OsSyncGroup();
            IntPtr intptrGroup = m_osmem.SharedAlloc(
                File.Exists(m_szFileGroup) ? OsMem.OsSharedAlloc.Open : OsMem.OsSharedAlloc.Create,
                m_szFileGroup, (UInt32)Marshal.SizeOf(osSyncGroup),
                0, (UInt32)Marshal.SizeOf(osSyncGroup), OsMem.OsSharedLock.Never);
            if (intptrGroup == IntPtr.Zero)
            {
                OsLog.WriteMessage("sync>>> m_osmem.SharedAlloc failed...", 0);
                return OsStatus.OsSts.Fail;
            }
            // setup shortcuts to indidvidual structs in shared memory 
            m_intptrOssyncpublic = (IntPtr)(intptrGroup.ToInt64() + Marshal.OffsetOf(osSyncGroup.GetType(), "ossyncpublic").ToInt64());
            m_intptrOssyncprivate = (IntPtr)(intptrGroup.ToInt64() + Marshal.OffsetOf(osSyncGroup.GetType(), "ossyncprivate").ToInt64());
            m_intptrPthreadmutext = (IntPtr)(((IntPtr)m_intptrOssyncprivate).ToInt64() + Marshal.OffsetOf(m_ossyncprivate.GetType(), "pthreadmutext").ToInt64());
            m_intptrPthreadcondt = (IntPtr)(((IntPtr)m_intptrOssyncprivate).ToInt64() + Marshal.OffsetOf(m_ossyncprivate.GetType(), "pthreadcondt").ToInt64());

            // marshal to public, needed to remove stale objects and flags
            m_ossyncpublic = (OsSyncPublic)OsMem.StructureRead(typeof(OsSyncPublic), m_intptrOssyncpublic, 0);

            // if no live object uses the shared memory, initialize it from scratch
            if (!RemoveStaleObjectsAndFlags(true))
            {
                // initialize shareable synce objects (pthread mutex and cond)
                int i32Status = pthread_mutex_init(m_intptrPthreadmutext, m_pthreadmutexattrt);
                if (i32Status != 0)
                {
                    OsLog.WriteMessage("sync>>> pthread_mutex_init failed...", 0);
                    Close();
                    return OsStatus.OsSts.Fail;
                }
                i32Status = pthread_cond_init(m_intptrPthreadcondt, m_pthreadcondattrt);
                if (i32Status != 0)
                {
                    OsLog.WriteMessage("sync>>> pthread_cond_init failed...", 0);
                    Close();
                    return OsStatus.OsSts.Fail;
                }
            }

            // lock access to the object storage area
            OsStatus.OsSts oss = Lock();
            if (oss != OsStatus.OsSts.Success) { OsLog.WriteMessage("sync>>> Lock failed...", 0); Close(); return OsStatus.OsSts.Fail; }

            // create the object
            if (m_ossyncpublic.u64OsSyncStruct == 0)
            {
                m_ossyncpublic.u64Size = (UInt64)Marshal.SizeOf(osSyncGroup);
                m_ossyncpublic.u64OsSyncStruct = (UInt64)a_ossyncstruct;
            }

            // initialize the object
            oss = RegisterObject(OsSyncMode.Create, a_ossynctype, a_szName);
            if (oss != OsStatus.OsSts.Success)
            {
                OsLog.WriteMessage("sync>>> RegisterObject failed...", 0);
                Unlock();
                Close();
                return OsStatus.OsSts.Fail;
            }

            Unlock();

            return OsStatus.OsSts.Success;
        }
        /// <summary>
        /// Only the group path calls this. The link name follows the same event_/mutex_ scheme that
        /// OpenGnu builds, so openers find grouped objects without knowing the group.
        /// </summary>
        private OsStatus.OsSts CreateGnuLink(OsSyncType a_ossynctype, string a_szLinkName)
        {
            // open or create the group name sharedmem (file) and initialize - optional - not used
            m_szFileLink = OsFile.PathSet(OsCfg.GetRootCommonDirectory());
            switch (a_ossynctype)
            {
                case OsSyncType.Event:
                    m_szFileLink = OsFile.PathAppend(m_szFileLink, "event_");
                    break;
                case OsSyncType.Mutex:
                    m_szFileLink = OsFile.PathAppend(m_szFileLink, "mutex_");
                    break;
                default:
                    OsLog.WriteMessage("sync>>> unrecognized m_eossynctype..." + a_ossynctype.ToString(), 0);
                    m_szFileLink = "";
                    return OsStatus.OsSts.Fail;
            }
            m_szFileLink += a_szLinkName;

            OsLog.WriteDebugMessage("sync>>> linking <" + m_szFileLink + "> to <" + m_szFileGroup + ">", 0);

            // link() fails when the new path already exists, so any leftover link is deleted
            // first. A link left by a process that died is replaced this way.
            File.Delete(m_szFileLink);
            // This creates a hard link rather than a copy: both paths name the same file, so a
            // mapping through either one shares memory.
            int i32Status = link(m_szFileGroup, m_szFileLink);
            if (i32Status != 0)
            {
                OsLog.WriteMessage("sync>>> link failed...<" + m_szFileLink + "> <" + m_szFileGroup + ">", 0);
                m_szFileLink = "";
                return OsStatus.OsSts.Fail;
            }

            return OsStatus.OsSts.Success;
        }
        /// <summary>
        /// Builds the same path a named creator or a group link uses, maps it, and joins the
        /// creator's flag as a new slot.
        /// </summary>
        private OsStatus.OsSts OpenGnu(OsSyncType a_ossynctype, string a_szName)
        {
            // determine the group name (filename)
            m_szFileGroup = OsFile.PathSet(OsCfg.GetRootCommonDirectory());
            switch (a_ossynctype)
            {
                case OsSyncType.Event:
                    m_szFileGroup = OsFile.PathAppend(m_szFileGroup, "event_");
                    break;
                case OsSyncType.Mutex:
                    m_szFileGroup = OsFile.PathAppend(m_szFileGroup, "mutex_");
                    break;
                default:
                    OsLog.WriteMessage("sync>>> unrecognized m_eossynctype..." + a_ossynctype.ToString(), 0);
                    return OsStatus.OsSts.Fail;
            }
            m_szFileGroup += a_szName;

            OsLog.WriteDebugMessage("sync>>> opening " + m_szFileGroup, 0);

            // open the shared memory file
            m_osmem = new OsMem(); 
            // Open maps only an existing file; it never creates one. A name nobody created fails
            // here before any lookup in the block.
            IntPtr intptrGroup = m_osmem.SharedAlloc(OsMem.OsSharedAlloc.Open,
                m_szFileGroup, 0, 0, 0, OsMem.OsSharedLock.Never);
            if (intptrGroup == IntPtr.Zero)
            {
                OsLog.WriteMessage("sync>>> m_osmem.SharedAlloc failed...", 0);
                return OsStatus.OsSts.Fail;
            }
            // setup shortcuts to indidvidual structs in shared memory 
            OsSyncGroup osSyncGroup = new OsSyncGroup();
            m_intptrOssyncpublic = (IntPtr)(intptrGroup.ToInt64() + Marshal.OffsetOf(osSyncGroup.GetType(), "ossyncpublic").ToInt64());
            m_intptrOssyncprivate = (IntPtr)(intptrGroup.ToInt64() + Marshal.OffsetOf(osSyncGroup.GetType(), "ossyncprivate").ToInt64());
            m_intptrPthreadmutext = (IntPtr)(((IntPtr)m_intptrOssyncprivate).ToInt64() + Marshal.OffsetOf(m_ossyncprivate.GetType(), "pthreadmutext").ToInt64());
            m_intptrPthreadcondt = (IntPtr)(((IntPtr)m_intptrOssyncprivate).ToInt64() + Marshal.OffsetOf(m_ossyncprivate.GetType(), "pthreadcondt").ToInt64());

            // lock access to the object storage area
            OsStatus.OsSts oss = Lock();
            if (oss != OsStatus.OsSts.Success) { OsLog.WriteMessage("sync>>> Lock failed...", 0); return OsStatus.OsSts.Fail; }

            // register the object
            // we can cause multiple of the same kind of event, so it is not an error
            // if the object name is already registered
            oss = RegisterObject(OsSyncMode.Open, a_ossynctype, a_szName);
            if (oss != OsStatus.OsSts.Success)
            {
                OsLog.WriteMessage("sync>>> RegisterObject failed...", 0);
                Unlock();
                Close();
                return OsStatus.OsSts.Fail;
            }

            Unlock();

            return OsStatus.OsSts.Success;
        }

        private Boolean RemoveStaleObjectsAndFlags()
        {
            return RemoveStaleObjectsAndFlags(false);
        }

        /// <summary>
        /// Clears object slots whose pid/tid is no longer running, then removes unused flags and
        /// repairs reference counts. The caller must hold the shared lock with a fresh local copy,
        /// because only the copy is changed.
        /// </summary>
        private Boolean RemoveStaleObjectsAndFlags(Boolean a_blTestForOneLiveObject)
        {
            // Manage a stale object array, watching the pid/tid for unique
            // operating system entries. Examine the processes each time
            // this function is call.
            Boolean blLiveObjectPresent = false;
            int i = 0;
            for (; i < OS_MAX_OBJECTS; ++i)
            {
                // Slots with pid 0 are free or already cleared and are skipped.
                if (m_ossyncpublic.aossyncobject[i].u64Pid != 0)
                {
                    // if the pid/tid is unique
                    int j = 0;
                    // Several slots with the same pid/tid pair are checked only once, at the first
                    // occurrence. This keeps the /proc lookups down when one thread holds many
                    // objects.
                    for (; j < i; ++j)
                    {
                        if (m_ossyncpublic.aossyncobject[j].u64Pid ==
                            m_ossyncpublic.aossyncobject[i].u64Pid &&
                            m_ossyncpublic.aossyncobject[j].u64Tid ==
                            m_ossyncpublic.aossyncobject[i].u64Tid)
                        {
                            break;
                        }
                    }
                    if (j < i)
                        continue;		// not unique

                    // if it doesn't exist no message is generated, the poll has to be fast
                    Boolean blPidExists = IsPidThreadRunning(m_ossyncpublic.aossyncobject[i].u64Pid,
                        m_ossyncpublic.aossyncobject[i].u64Tid);
                    // In test mode the scan stops at the first live object and clears nothing past
                    // it. CreateGnu relies on this only to decide whether the pthread objects need
                    // initializing.
                    if (a_blTestForOneLiveObject == true)
                    {
                        if (blPidExists == true)
                        {
                            return true;
                        }
                    }
                    // we are cleaning up all stale objects
                    else
                    {
                        if (blPidExists == true)
                        {
                            blLiveObjectPresent = true;
                        }
                    }
                    if (blPidExists == true)
                        continue;

                    OsLog.WriteMessage("Removing stale object at index=" + i.ToString(), 0);
                    // The slot is cleared only when its pid/tid is no longer running, including
                    // threads that ended inside a still-running process.
                    ZeroOsSyncObject(i);
                }
            }
            // If we are only here to test and know our object count
            // is zero at this point we wouldn't have returned yet
            if (a_blTestForOneLiveObject == true)
            {
                return false;
            }
            // no objects left that have had flags, remove the flags with no objects
            for (int k = 0; k < OS_MAX_FLAGS; ++k)
            {
                if (m_ossyncpublic.aossyncflag[k].u64OsSyncType != 0)
                {
                    // are there any objects using this flag?
                    int iRefCount = 0;
                    i = 0;
                    for (; i < OS_MAX_OBJECTS; ++i)
                    {
                        // The reference count is rebuilt by counting objects whose mode is
                        // non-zero. Flags that no object uses any more are cleared entirely.
                        if (m_ossyncpublic.aossyncobject[i].u64OsSyncMode != 0 &&
                            m_ossyncpublic.aossyncobject[i].u64FlagIndex == (UInt64)k)
                            ++iRefCount;
                    }
                    if (iRefCount == 0)
                    {
                        OsLog.WriteMessage("Removing stale flag at index=" + k.ToString(), 0);
                        ZeroOsSyncFlag(k);
                    }
                    else
                    {
                        // does the reference count match, this might occur due to shared memory read/writes
                        if (m_ossyncpublic.aossyncflag[k].u64ReferenceCount != (UInt64)iRefCount)
                        {
                            m_ossyncpublic.aossyncflag[k].u64ReferenceCount = (UInt64)iRefCount;
                        }
                    }
                }
            }
            return blLiveObjectPresent;
        }

        // RegisterObject() is called only after the protected area is locked!
        // it looks for existing accesses, it generates an error for the access
        // if the flag is named and if it already exists. it returns success if
        // the object name and flag name does not exist.
        private OsStatus.OsSts RegisterObject(OsSyncMode a_ossyncmode, OsSyncType a_ossynctype, string a_szName)
        {
            // initialize flag index for create to invalid, for open to valid
            int iFlagIndex = -1;

            // remove dead pids, processes that have exit'ed by looking at the pid/tid
            // see notes in header file about objects and flags in shared memory
            RemoveStaleObjectsAndFlags();

            // initialize, caller should verify this
            m_iObject = -1;

            // we don't want the m_ossyncpublic checked by assignment to the & address, we want to actually
            // modify the data
            switch (a_ossyncmode)
            {
                case OsSyncMode.Create:
                {
                    // verify that we don't already have an object and flag using a_szName
                    OsStatus.OsSts oss = OsStatus.OsSts.Success;
                    int i = 0;
                    for (; i < OS_MAX_OBJECTS; ++i)
                    {
                        // Slots with no matching live creator are skipped. A slot counts only when
                        // its pid, tid and object number are all non-zero, so cleared slots never
                        // match.
                        if (m_ossyncpublic.aossyncflag[m_ossyncpublic.aossyncobject[i].u64FlagIndex].u64OsSyncType == (UInt64)a_ossynctype &&
                            m_ossyncpublic.aossyncflag[m_ossyncpublic.aossyncobject[i].u64FlagIndex].szName == a_szName &&
                            m_ossyncpublic.aossyncobject[i].u64Pid > 0 && m_ossyncpublic.aossyncobject[i].u64Tid > 0 &&
                            m_ossyncpublic.aossyncobject[i].u64Object > 0
                            )
                        {
                            OsLog.WriteMessage("sync>>> <" + a_szName + "> unrecognized a_eossyncmode..." +
                                a_szName, 0);
                            // A name already held by a live object of the same type makes the
                            // create fail with FileAlreadyExists. The slot table is left
                            // unchanged.
                            return OsStatus.OsSts.FileAlreadyExists;
                        }
                    }
                    break;
                }
                case OsSyncMode.Open:
                {
                    // look for the object name and flag to open
                    OsStatus.OsSts oss = OsStatus.OsSts.Success;
                    int i = 0;
                    for (; i < OS_MAX_OBJECTS; ++i)
                    {
                        if (m_ossyncpublic.aossyncflag[m_ossyncpublic.aossyncobject[i].u64FlagIndex].u64OsSyncType == (UInt64)a_ossynctype &&
                            m_ossyncpublic.aossyncflag[m_ossyncpublic.aossyncobject[i].u64FlagIndex].szName == a_szName &&
                            m_ossyncpublic.aossyncobject[i].u64Pid > 0 && m_ossyncpublic.aossyncobject[i].u64Tid > 0 &&
                            m_ossyncpublic.aossyncobject[i].u64Object > 0
                            )
                        {
                            iFlagIndex = (int)m_ossyncpublic.aossyncobject[i].u64FlagIndex;
                            break;
                        }
                    }
                    // The loop ran to the end without a break, so no live object carries this name
                    // and type.
                    if(i == OS_MAX_OBJECTS)
                    {
                        OsLog.WriteMessage("sync>>> <" + a_szName + "> not found..." +
                            a_szName, 0);
                        return OsStatus.OsSts.FileNotFound;
                    }
                    break;
                }
                default:
                {
                    OsLog.WriteMessage("sync>>> unrecognized a_eossyncmode..." +
                            a_ossyncmode.ToString(), 0);
                    return OsStatus.OsSts.Fail;
                }
            }


            // assign a slot to the object
            {
                int i = 0;
                for (; i < OS_MAX_OBJECTS; ++i)
                {
                    // The first slot whose mode is Undefined is taken. With 16 slots, a 17th
                    // registration fails with LowMemory until some slot is freed or found stale.
                    if (m_ossyncpublic.aossyncobject[i].u64OsSyncMode == (UInt64)OsSyncMode.Undefined)
                        break;
                }
                if (i >= OS_MAX_OBJECTS)
                {
                    OsLog.WriteMessage("sync>>> no room for a new object...<" + a_szName + ">", 0);
                    return OsStatus.OsSts.LowMemory;
                }

                // assign a slot to the flag
                if (a_ossyncmode == OsSyncMode.Create)
                {
                    iFlagIndex = 0;
                    for (; iFlagIndex < OS_MAX_FLAGS; ++iFlagIndex)
                    {
                        // A flag slot is free when its reference count is zero.
                        // RemoveStaleObjectsAndFlags has just corrected the counts, so slots owned
                        // by dead processes become free again.
                        if (m_ossyncpublic.aossyncflag[iFlagIndex].u64ReferenceCount == 0)
                            break;
                    }
                    if (iFlagIndex >= OS_MAX_FLAGS)
                    {
                        OsLog.WriteMessage("sync>>> no room for a new flag...<" + a_szName + ">", 0);
                        // no flags are avaiable, we can't support any more objects
                        return OsStatus.OsSts.LowMemory;
                    }
                }

                // associate the object with the pid tid
                m_ossyncpublic.aossyncobject[i].u64OsSyncMode = (ulong)a_ossyncmode;
                m_ossyncpublic.aossyncobject[i].u64Pid = (UInt64)OsThread.GetProcessId();
                m_ossyncpublic.aossyncobject[i].u64Tid = (UInt64)OsThread.GetThreadId();
                // The counter is static per process and starts at 4096, so the first object gets
                // 4097. It is never zero, which the lookups above depend on through u64Object > 0.
                m_ossyncpublic.aossyncobject[i].u64Object = ++ms_u64Object;
                m_ossyncpublic.aossyncobject[i].u64FlagIndex = (UInt64)iFlagIndex;

                // bind the object to the flag if we created the object
                // independent of the flag, because open only opens an existing
                // object which has already been bound to a flag or array of flags
                if (a_ossyncmode == OsSyncMode.Create)
                {
                    // The flag is zeroed before its type and name are set, so condition,
                    // manual-reset and mutex-owner values from an earlier user of the slot are
                    // cleared.
                    ZeroOsSyncFlag(iFlagIndex);
                    m_ossyncpublic.aossyncflag[iFlagIndex].u64OsSyncType = (ulong)a_ossynctype;
                    m_ossyncpublic.aossyncflag[iFlagIndex].szName = a_szName;
                }
                // Both creators and openers add one here. UnregisterObject takes it away and
                // clears the flag when the count reaches zero.
                m_ossyncpublic.aossyncflag[iFlagIndex].u64ReferenceCount++;
                m_iObject = i;
                OsLog.WriteDebugMessage("sync>>> RegisterObject(" + a_ossyncmode.ToString() + "," +
                    a_ossynctype.ToString() + "," + a_szName, 0);
                OsLog.WriteDebugMessage("sync>>> iObject=" + i.ToString(), 0);
                OsLog.WriteDebugMessage("sync>>> iFlagIndex=" + iFlagIndex.ToString(), 0);
            }

            return OsStatus.OsSts.Success;
        }

        // we are a sync object and we want to unregister ourselves
        private Boolean UnregisterObject()
        {
            // do can we have put some memory area in shared memory? is it a sync object at least?
            if (m_intptrOssyncpublic == IntPtr.Zero)
                return true;

            if (m_iObject != -1)
            {
                // remove dead pids, processes that have exit'ed by looking at the pid/tid
                // see notes in header file about objects and flags in shared memory
                RemoveStaleObjectsAndFlags();

                // remove the object that we are
                int iFlagIndex = (int)m_ossyncpublic.aossyncobject[m_iObject].u64FlagIndex;
                // The count is checked before decrementing, so the unsigned value never wraps
                // below zero if cleanup has already reset it.
                if (m_ossyncpublic.aossyncflag[iFlagIndex].u64ReferenceCount > 0)
                {
                    m_ossyncpublic.aossyncflag[iFlagIndex].u64ReferenceCount--;
                    if (m_ossyncpublic.aossyncflag[iFlagIndex].u64ReferenceCount == 0)
                    {
                        ZeroOsSyncFlag(iFlagIndex);
                    }
                }
                // The slot is cleared after the flag has been updated, because the flag index is
                // read from this slot.
                ZeroOsSyncObject(m_iObject);
                m_iObject = -1;

                // close the GnuFile link
                if (m_szFileLink != null && m_szFileLink != "")
                {
                    File.Delete(m_szFileLink);
                    m_szFileLink = "";
                }
            }
            if (m_szFileGroup != null && m_szFileGroup != "")
            {
                // if there are any objects to track, the file is not deleted with this object
                for (int i = 0; i < OS_MAX_OBJECTS; ++i)
                {
                    if (m_ossyncpublic.aossyncobject[i].u64OsSyncMode != 0)
                        return true;
                }
                File.Delete(m_szFileGroup);
                m_szFileGroup = "";
                return false;
            }
            return true;
        }

        // wait for the event or mutex
        private OsStatus.OsSts WaitGnu(int a_iTimeoutMilliseconds, ref string a_szName)
        {
            // m_iObject must be a registered slot (not -1) before this is called. The public
            // callers only check that shared memory is mapped.
            int iFlagIndex = (int)m_ossyncpublic.aossyncobject[m_iObject].u64FlagIndex;
            Timespec ts_test = new Timespec();
            Timespec ts_timeout = new Timespec();
            Timespec ts_1ms = new Timespec();

            if (a_iTimeoutMilliseconds == INFINITE)
            {
                // if block for a long time - years as unistd.h timedwait wants a timeout
                clock_gettime(Clock.REALTIME, ref ts_timeout);
                // pthread_cond_timedwait needs an absolute deadline, so "forever" becomes now plus
                // 365 days (31,536,000 seconds).
                ts_timeout.tv_sec += 3600 * 24 * 365;
                ts_timeout.tv_nsec = 0;
            }
            else
            {
                // convert clock ticks to seconds and nanoseconds, the timespec adds new time
                clock_gettime(Clock.REALTIME, ref ts_timeout);
                // For a 2500 ms timeout this gives 2 s and 500,000,000 ns. If the clock reads
                // 700,000,000 ns, the sum reaches 1,200,000,000, so the else branch adds 3 s and
                // keeps 200,000,000 ns, keeping tv_nsec under one second.
                int i32Seconds = a_iTimeoutMilliseconds / 1000;
                int i32Nanoseconds = (a_iTimeoutMilliseconds - i32Seconds * 1000) * 1000000;
                // tv_nsec must stay below 1,000,000,000 or pthread_cond_timedwait rejects the
                // deadline. The else branch carries one whole second into tv_sec.
                if (ts_timeout.tv_nsec + i32Nanoseconds < 1000000000)
                {
                    ts_timeout.tv_sec += (UInt32)i32Seconds;
                    ts_timeout.tv_nsec += (UInt32)i32Nanoseconds;
                }
                else
                {
                    ts_timeout.tv_sec += (UInt32)(i32Seconds + 1);
                    ts_timeout.tv_nsec = (UInt32)((int)ts_timeout.tv_nsec + i32Nanoseconds - 1000000000);
                }
            }

            // callers can specify a name of "" in the select list
            OsStatus.OsSts oss = Lock();
            if (oss != OsStatus.OsSts.Success)
            {
                OsLog.WriteMessage("sync>>> Lock failed...", 0);
                return OsStatus.OsSts.Fail;
            }

            // Our object array can contain stale pid/tids from closed processes.
            // If this object, our object, is holding a stale pid tid as it's use
            // then we can skip the process death code
            Boolean blSkipProcessDeathLogic = true;
            // Watching a process forces the sliced, polling wait, because only that path checks
            // whether the process is still alive.
            if (m_u64ProcessId != 0)
            {
                blSkipProcessDeathLogic = false;
            }

			// A creator watches every flag in the shared block. If any of them is a mutex, the
			// wait uses the polling path and the first mutex flag, so abandoned mutexes can be
			// recovered.
			if (m_ossyncpublic.aossyncobject[m_iObject].u64OsSyncMode == (ulong)OsSyncMode.Create)
			{
				// find the first mutex flag
				iFlagIndex = 0;
				for (; iFlagIndex < OS_MAX_FLAGS; ++iFlagIndex)
				{
					if (m_ossyncpublic.aossyncflag[iFlagIndex].u64OsSyncType == (UInt64)OsSyncType.Mutex)
					{
						// a mutex needs the polling wait
						blSkipProcessDeathLogic = false;
						break;
					}
				}
				if (iFlagIndex >= OS_MAX_FLAGS)
				{
					// no mutex, use our own flag
					iFlagIndex = (int)m_ossyncpublic.aossyncobject[m_iObject].u64FlagIndex;
				}
			}
			else
			{
				if (m_ossyncpublic.aossyncflag[iFlagIndex].u64OsSyncType == (UInt64)OsSyncType.Mutex)
				{
					blSkipProcessDeathLogic = false;
				}
			}

            // are we waiting on a named event with single flag/condition -or-
            // an unnamed event with multiple flags/conditions?
            switch ((OsSyncType)m_ossyncpublic.aossyncflag[iFlagIndex].u64OsSyncType)
            {
            case OsSyncType.Event:
            {
                // A condition that is already set is consumed immediately, without blocking. A set
                // that happened before the wait started is therefore not lost.
                if (m_ossyncpublic.aossyncflag[iFlagIndex].vi64Condition != 0)
                {
                    // was the object signaled before the timeout?
                    if (a_szName != null)
                        a_szName = m_ossyncpublic.aossyncflag[iFlagIndex].szName;
                    m_ossyncpublic.aossyncflag[iFlagIndex].vi64Condition = 0;
                    Unlock();
                    return OsStatus.OsSts.Success;
                }
                break;
            }
            case OsSyncType.Mutex:
                // The claim is tried once before waiting, so an uncontended mutex returns Success
                // without any pthread wait.
                oss = LockManager(OsSyncLockManager.MutexLock, m_iObject, iFlagIndex);
                if (oss == OsStatus.OsSts.Success)
                {
                    if (a_szName != null)
                        a_szName = m_ossyncpublic.aossyncflag[iFlagIndex].szName;
                    m_ossyncpublic.aossyncflag[iFlagIndex].vi64Condition = 0;
                    Unlock();
                    return OsStatus.OsSts.Success;
                }
                else
                {
                    // We know the resource is locked by another, so clear
                    // the contition flag which was set when a stale thread
                    // unlocked the mutex. The contention issue occurs when
                    // the newly created mutex flag breaks out of this stale state
                    // as opposed to when UnlockManager decrements the ref count
                    // to zero which returns it to its normal state for new objects
                    // to be registered
                    m_ossyncpublic.aossyncflag[iFlagIndex].vi64Condition = 0;
                    break;
                }
            default:
                OsLog.WriteMessage("sync>>> unrecognized aeosynctype..." +
                    ((OsSyncType)m_ossyncpublic.aossyncflag[iFlagIndex].u64OsSyncType).ToString(), 0);
                Unlock();
                return OsStatus.OsSts.Fail;
            }

            int i32Status = 0;
            errno errnoStatus;
            if (blSkipProcessDeathLogic)
            {
                OsLog.WriteDebugMessage("Wait the requested time...", 0);

                // this method will wait for the defined seconds and at the end of the defined timeout
                while (true)
                {
                    // pthread_cond_timedwait releases the shared mutex while blocked and holds it
                    // again on return. Other processes may therefore have changed the block, which
                    // is why it is re-read right away.
                    i32Status = pthread_cond_timedwait(m_intptrPthreadcondt, m_intptrPthreadmutext, ref ts_timeout);
                    // now that we are locked, marshal to public
                    m_ossyncpublic = (OsSyncPublic)OsMem.StructureRead(typeof(OsSyncPublic), m_intptrOssyncpublic, 0);
                    errnoStatus = (errno)i32Status;
                    if (errnoStatus == errno.ETIMEDOUT)
                    {
                        Unlock();
                        return OsStatus.OsSts.Timeout;
                    }
                    if (errnoStatus == 0)
                    {
                        // find the first flag with a changed condition
                        iFlagIndex = -1;
                        // A creator reports the first flag with a set condition across the whole
                        // block, while an opener looks only at its own flag. A wake for another
                        // flag is then treated as spurious and the wait continues.
                        if (m_ossyncpublic.aossyncobject[m_iObject].u64OsSyncMode == (ulong)OsSyncMode.Create)
                        {
                            for (int iIndexLoop = 0; iIndexLoop < OS_MAX_FLAGS; ++iIndexLoop)
                            {
                                if (m_ossyncpublic.aossyncflag[iIndexLoop].vi64Condition != 0)
                                {
                                    iFlagIndex = iIndexLoop;
                                    break;
                                }
                            }
                        }
                        else
                        {
                            iFlagIndex = (int)m_ossyncpublic.aossyncobject[m_iObject].u64FlagIndex;
                            if (m_ossyncpublic.aossyncflag[iFlagIndex].vi64Condition == 0)
                            {
                                // the condition must have toggled while we weren't looking
                                iFlagIndex = -1;
                            }
                        }
                        // Spurious wakeups and broadcasts for flags not watched here go back to
                        // waiting with the same absolute deadline, so the total wait is not
                        // extended.
                        if(iFlagIndex == -1)
                            continue;

                        // condition was true - send back the name and leave
                        OsSyncType osSyncType = (OsSyncType)m_ossyncpublic.aossyncflag[iFlagIndex].u64OsSyncType;
                        switch (osSyncType)
                        {
                            case OsSyncType.Event:
                                if (a_szName != null)
                                    a_szName = m_ossyncpublic.aossyncflag[iFlagIndex].szName;
                                m_ossyncpublic.aossyncflag[iFlagIndex].vi64Condition = 0;
                                Unlock();
                                return OsStatus.OsSts.Success;
                            default:
                                OsLog.WriteMessage("sync>>> unrecognized aeosynctype..." +
                                    ((OsSyncType)m_ossyncpublic.aossyncflag[iFlagIndex].u64OsSyncType).ToString(), 0);
                                Unlock();
                                return OsStatus.OsSts.Fail;
                        }
                    }
                    OsLog.WriteMessage("sync>>> unexpected status, assuming the thread is dead..." + i32Status.ToString(), 0);
                    Unlock();
                    return OsStatus.OsSts.Fail;
                }
            }
            else
            {
                // wait for the requested time, but the wait is broken up so that we
                // can poll for process exit and other objects
                while (true)
                {
                    // cond wait for 1 second or return immediately if cond is met
                    // If it conditions are met, if will return 0, otherwise it will essentially
                    // timeout every 1 second if it doesn't spurriously wake up.
                    clock_gettime(Clock.REALTIME, ref ts_1ms);
                    // Each slice waits until the next whole second (nanoseconds reset to zero), so
                    // a slice lasts up to one second. Between slices the overall deadline, the
                    // watched process and stale owners are checked again.
                    ts_1ms.tv_sec += 1;
                    ts_1ms.tv_nsec = 0;
                    i32Status = pthread_cond_timedwait(m_intptrPthreadcondt, m_intptrPthreadmutext, ref ts_1ms);
                    // now that we are locked, marshal to public
                    m_ossyncpublic = (OsSyncPublic)OsMem.StructureRead(typeof(OsSyncPublic), m_intptrOssyncpublic, 0);
                    errnoStatus = (errno)i32Status;
                    if(errnoStatus == 0)
                    {
                        // find the first flag with a changed condition
                        iFlagIndex = -1;
                        for (int iIndexLoop = 0; iIndexLoop < OS_MAX_FLAGS; ++iIndexLoop)
                        {
                            if (m_ossyncpublic.aossyncflag[iIndexLoop].vi64Condition != 0)
                            {
                                iFlagIndex = iIndexLoop;
                                break;
                            }
                        }
                        if (iFlagIndex == -1)
                            continue;

                        // Ok, we have a candidate that may have the right conditions

                        // We don't release our locked read while waiting
                        // on this cond, so set condition false right away
                        m_ossyncpublic.aossyncflag[iFlagIndex].vi64Condition = 0;

                        if (m_ossyncpublic.aossyncflag[iFlagIndex].u64OsSyncType == (UInt64)OsSyncType.Mutex)
                        {
                            oss = LockManager(OsSyncLockManager.MutexLock, m_iObject, iFlagIndex);
                            if (oss != OsStatus.OsSts.Success)
                            {
                                // The condition was cleared in the local copy but the claim
                                // failed. Writing the copy back keeps that cleared condition in
                                // shared memory before the next wait releases the mutex.
                                OsMem.StructureWrite(m_intptrOssyncpublic, 0, m_ossyncpublic);
                                continue;
                            }
                        }

                        // ok, we waited when it was really just a mutex condition, send back this condition
                        if (a_szName != null)
                            a_szName = m_ossyncpublic.aossyncflag[iFlagIndex].szName;
                        Unlock();
                        return OsStatus.OsSts.Success;
                    }
                    if (errnoStatus == errno.ETIMEDOUT)
                    {
                        // now check for the stop condition
                        clock_gettime(Clock.REALTIME, ref ts_test);
                        // The overall deadline is compared field by field: seconds first, then
                        // nanoseconds when the seconds are equal. Leaving the loop falls through
                        // to the Timeout return at the end.
                        if (ts_timeout.tv_sec < ts_test.tv_sec)
                            break;
                        if (ts_timeout.tv_sec == ts_test.tv_sec && ts_timeout.tv_nsec <= ts_test.tv_nsec)
                            break;

                        // now check the death of our owning app
                        if (m_u64ProcessId != 0)
                        {
                            // Only the process is checked (thread 0). Once the watched pid is
                            // gone, waiting is abandoned with ProcessExited and nothing is
                            // claimed.
                            Boolean blPidExists = IsPidThreadRunning(m_u64ProcessId, 0);
                            if (blPidExists == false)
                            {
                                OsLog.WriteMessage("sync>>> our process died..." +
                                    m_u64ProcessId.ToString() + " " + m_u64PidTime.ToString(), 0);
                                Unlock();
                                return OsStatus.OsSts.ProcessExited;
                            }
                        }
                        // remove stale objects and flags, after we are locked!
                        RemoveStaleObjectsAndFlags();

                        // check for a missed event
                        for (iFlagIndex = 0; iFlagIndex < OS_MAX_FLAGS; ++iFlagIndex)
                        {
                            if (m_ossyncpublic.aossyncflag[iFlagIndex].u64OsSyncType == (UInt64)OsSyncType.Mutex)
                            {
                                oss = LockManager(OsSyncLockManager.MutexLock, m_iObject, iFlagIndex);
                                if (oss == OsStatus.OsSts.Success)
                                {
                                    if (a_szName != null)
                                        a_szName = m_ossyncpublic.aossyncflag[iFlagIndex].szName;
                                    Unlock();
                                    return OsStatus.OsSts.Success;
                                }
                            }
                        }

                        // now that we are locked, marshal back to our public, our local copy
                        OsMem.StructureWrite(m_intptrOssyncpublic, 0, m_ossyncpublic);
                        continue;
                    }
                    OsLog.WriteMessage("sync>>> unexpected status, assuming the thread is dead..." + i32Status.ToString(), 0);
                    Unlock();
                    return OsStatus.OsSts.Fail;
                }
            }
            Unlock();
            return OsStatus.OsSts.Timeout;
        }

        /// <summary>
        /// Operates on the local copy, so the caller must hold the shared lock and call Unlock to
        /// publish. The flag index is range-checked but the object index is not.
        /// </summary>
        private OsStatus.OsSts LockManager(OsSyncLockManager a_ossynclockmanager, int a_iObject, int a_iFlagIndex)
        {
            if (a_iFlagIndex < 0 || a_iFlagIndex >= OS_MAX_FLAGS)
            {
                OsLog.WriteMessage("a_iFlagIndex out of range..." + a_iFlagIndex.ToString(), 0);
                return OsStatus.OsSts.Fail;
            }

            switch (a_ossynclockmanager)
            {
                case OsSyncLockManager.MutexLock:
                    // if we already own it, noop
                    if (m_blIsOurMutex[a_iFlagIndex] == true)
                        return OsStatus.OsSts.Success;

                    // someone else doesn't own it, we can have it
                    if (m_ossyncpublic.aossyncflag[a_iFlagIndex].vu64Mutex == 0)
                    {
                        // The owner is stored as the object index plus one, so that zero can mean
                        // "unowned". Object slot 3 is stored as 4, and the stale-owner check below
                        // subtracts one to get back to the slot.
                        m_ossyncpublic.aossyncflag[a_iFlagIndex].vu64Mutex = (UInt64)((int)a_iObject + 1);
                        m_blIsOurMutex[a_iFlagIndex] = true;
                        return OsStatus.OsSts.Success;
                    }

                    // remove stale objects and flags, after we are locked!
                    RemoveStaleObjectsAndFlags();

                    // take the mutex if it isn't owned and if the owner was not one of ours
                    if (m_ossyncpublic.aossyncflag[a_iFlagIndex].vu64Mutex >= 1 &&
                        m_ossyncpublic.aossyncflag[a_iFlagIndex].vu64Mutex <= OS_MAX_OBJECTS &&
                        m_ossyncpublic.aossyncobject[m_ossyncpublic.aossyncflag[a_iFlagIndex].vu64Mutex - 1].u64Pid == 0)
                    {
                        m_ossyncpublic.aossyncflag[a_iFlagIndex].vu64Mutex = (UInt64)((int)a_iObject + 1);
                        m_blIsOurMutex[a_iFlagIndex] = true;
                        return OsStatus.OsSts.Success;
                    }
                    return OsStatus.OsSts.Busy;
                case OsSyncLockManager.MutexUnlock:
                    // if it isn't ours, noop
                    if (m_blIsOurMutex[a_iFlagIndex] != true)
                        return OsStatus.OsSts.Success;

                    // Clearing the owner to zero makes the flag claimable by the next MutexLock.
                    // The caller sets the condition and broadcasts afterwards so waiters notice.
                    m_ossyncpublic.aossyncflag[a_iFlagIndex].vu64Mutex = (UInt64)0;
                    m_blIsOurMutex[a_iFlagIndex] = false;
                    return OsStatus.OsSts.Success;
                default:
                    OsLog.WriteMessage("unrecognized a_eossynclockmanager..." + a_ossynclockmanager.ToString(), 0);
                    return OsStatus.OsSts.Fail;
            }
        }

        /// Return whether the current running Thread is running, WaitForStatus
        /// may not bee useful as it may reset the status of a Process that loops
        /// until a return is recieved to tell the user some background process 
        /// exited
        private Boolean IsPidThreadRunning(ulong a_pidt, ulong a_pthreadt)
        {
            // error condition, shouldn't happen
            if (a_pidt == 0)
            {
                OsLog.WriteMessage("sync>>> bad pid arguments...", 0);
                return false;
            }

            // if we are this process and this thread, return true
            if ((long)a_pidt == OsThread.GetProcessId())
            {
                if (a_pthreadt == 0 || (long)a_pthreadt == OsThread.GetThreadId())
                    return true;
            }

            // this test includes 'zombie' sttus
            int iStatus = 0;
            // WNOHANG makes waitpid return at once. It reaps only children of this process: for
            // anything else it returns -1 with ECHILD, which falls through to the /proc checks.
            int iReturn = waitpid((int)a_pidt, ref iStatus, WaitOptions.WNOHANG);
            if (iReturn == -1)
            {
                // Marshal.GetLastWin32Error returns errno here because the import sets
                // SetLastError. Errno values follow Linux numbering: ECHILD is 10, ETIMEDOUT is
                // 110.
                if (Marshal.GetLastWin32Error() != (int)errno.ECHILD)
                {
                    OsLog.WriteMessage("sync>>> waitpid failed..." + a_pidt.ToString(), 0);
                    return false;
                }
                // fall through, this thread might just be a thread
            }
            else if (iReturn == (int)a_pidt)
            {
                OsLog.WriteMessage("process has exited..." + a_pidt.ToString(), 0);
                return false;
            }

            // this test can take a while if the zombie priority is low
            string a_szFilename = OsFile.PathSet("/proc/" + a_pidt.ToString());
            Stat stat;
            iReturn = OsSync.stat(a_szFilename, out stat);
            if (iReturn != 0) { 
                OsLog.WriteDebugMessage("stat() failed for " + a_szFilename, 0);
                return false;
            }
            if (a_pthreadt == 0)
                return true;

            // Each thread appears under /proc/<pid>/task/<tid>, so this confirms the specific
            // thread. It is how thread ids recorded in slots get tested for liveness.
            a_szFilename = OsFile.PathSet("/proc/" + a_pidt.ToString() + "/task/" + a_pthreadt.ToString());
            iReturn = OsSync.stat(a_szFilename, out stat);
            if (iReturn != 0)
            {
                OsLog.WriteDebugMessage("stat() failed for " + a_szFilename, 0);
                return false;
            }
            return true;
        }
        #endregion W32 and Posix

        #region PUBLIC DEFINITIONS
        /// <summary>
        /// Constructor called by the OsCustomizer
        /// </summary>
        public OsSync()
        {
            // Puts every field in its empty state and allocates the per-flag ownership array.
            // Without this, m_blIsOurMutex would be null at the first LockManager call.
            ZeroOsSync();
        }
        /// <summary>
        /// Destructor called by the OsCustomizer
        /// </summary>
        ~OsSync()
        {
            // Warning - you cannot call Close here,
            // by the time Close is called, the memory is gone. but you get no exception!
        }

        /// <summary>
        /// Close an event or and generate warnings if there are general mutexes
        /// used within the event
        /// </summary>
        public void EventClose()
        {
            // Closing an instance that was never set up does nothing, and one of the wrong type is
            // left open with only a log message.
            if (m_ossynctype == OsSyncType.Undefined)
                return;

            if (m_ossynctype != OsSyncType.Event)
            {
                OsLog.WriteMessage("sync>>> not an event..." + m_ossynctype.ToString(), 0);
                return;
            }

            Close();
        }

        /// <summary>
        /// Create an event.
        /// </summary>
        /// <param name="a_szName">The name of the event to create.</param>
        /// <returns></returns>
        public OsStatus.OsSts EventCreate(string a_szName)
        {
            return EventCreate(a_szName, "");
        }

        /// <summary>
        /// Create an event in the specified group.
        /// </summary>
        /// <param name="a_szName">The name of the event to create.</param>
        /// <param name="a_szGroupName">The group to restrict the name to.</param>
        /// <returns></returns>
        public OsStatus.OsSts EventCreate(string a_szName, string a_szGroupName)
        {
            // caller should have already closed the object
            if (m_ossynctype != OsSyncType.Undefined)
            {
                 return OsStatus.OsSts.Fail;
            }

            return Create(OsSyncType.Event, a_szName, a_szGroupName);
        }

        /// <summary>
        /// Open the named event in the names and groups hierarchy.
        /// </summary>
        /// <param name="a_szName">The name of the event to be opened.</param>
        /// <returns></returns>
        public OsStatus.OsSts EventOpen(string a_szName)
        {
            return Open(OsSyncType.Event, a_szName);
        }

        public OsStatus.OsSts EventIncludeProcessId(UInt64 a_u64ProcessId)
        {
            if (m_ossynctype != OsSyncType.Event)
            {
                OsLog.WriteMessage("sync>>> not an event..." + m_ossynctype.ToString(), 0);
                return OsStatus.OsSts.Fail;
            }

            return IncludeProcessId(a_u64ProcessId);
        }

        /// <summary>
        /// Signal that the event has occurred, this can also be done by unlocking a mutex.
        /// </summary>
        /// <returns></returns>
        public OsStatus.OsSts EventSet()
        {
            if (OsCfg.IsWindows())
            {
                #region IS WINDOWS

                if (m_ewhEvent == null)
                {
                    OsLog.WriteMessage("Must create/open event first...", 0);
                    return OsStatus.OsSts.Fail;
                }
                if (m_ewhEvent.Set() == false)
                {
                    OsLog.WriteMessage("SetEvent failed", 0);
                    return OsStatus.OsSts.Fail;
                }
                #endregion IS WINDOWS
            }
            else if (OsCfg.IsLinux() || OsCfg.IsMacOsX())
            {
                #region IS LINUX
                if (m_osmem == null)
                {
                    OsLog.WriteMessage("Must create/open event first...", 0);
                    return OsStatus.OsSts.Fail;
                }

                // lock access to the object public
                OsStatus.OsSts oss = Lock();
                if (oss != OsStatus.OsSts.Success)
                {
                    OsLog.WriteMessage("Lock failed...", 0);
                    return OsStatus.OsSts.Fail;
                }

                // set the condition for this event
                m_ossyncpublic.aossyncflag[m_ossyncpublic.aossyncobject[m_iObject].u64FlagIndex].vi64Condition = 1;

                Unlock();

                // wakeup all threads waiting on this
                int i32Status = pthread_cond_broadcast(m_intptrPthreadcondt);
                if (i32Status != 0)
                {
                    OsLog.WriteMessage("pthread_cond_broadcast failed...", 0);
                    return OsStatus.OsSts.Fail;
                }

                #endregion IS LINUX
            }
            else
                throw new ArgumentException("Unsupported OS...");

            return OsStatus.OsSts.Success;
        }

        /// <summary>
        /// Clear the event if the event is a manual event.
        /// </summary>
        public void EventReset()
        {
            if (OsCfg.IsWindows())
            {
                #region IS WINDOWS

                if (m_ewhEvent == null)
                {
                    OsLog.WriteMessage("Must create/open event first...", 0);
                    return;
                }
                if (m_ewhEvent.Reset() == false)
                {
                    OsLog.WriteMessage("ResetEvent failed", 0);
                    return;
                }

                #endregion IS WINDOWS
            }
            else if (OsCfg.IsLinux() || OsCfg.IsMacOsX())
            {
                #region IS LINUX

                if (m_osmem == null)
                {
                    OsLog.WriteMessage("Must create/open event first...", 0);
                    return;
                }

                // lock access to the object public
                OsStatus.OsSts oss = Lock();
                if (oss != OsStatus.OsSts.Success)
                {
                    OsLog.WriteMessage("Lock failed...", 0);
                    return;
                }

                // Clearing the condition only cancels a set that nobody has consumed yet. A waiter
                // that has already returned is not affected.
                m_ossyncpublic.aossyncflag[m_ossyncpublic.aossyncobject[m_iObject].u64FlagIndex].vi64Condition = 0;

                Unlock();

                #endregion IS LINUX
            }
            else
                throw new ArgumentException("Unsupported OS...");
        }

        /// <summary>
        /// Wait for the event to occur.
        /// </summary>
        /// <param name="a_i32Timeout">10 for anywhere from 5-25ms, enough to let activities before the wait finish</param>
        /// <returns></returns>
        public OsStatus.OsSts EventWait(int a_i32Timeout)
        {
            string szName;
            return (EventWait(a_i32Timeout, out szName));       // returns keyword and event name
        }
        
        /// <summary>
        /// Wait for the event to occur.
        /// </summary>
        /// <param name="a_iTimeout">10 for anywhere from 5-25ms, enough to let activities before the wait finish</param>
        /// <param name="a_szName">Contains the name of the event that unblocked this wait.</param>
        /// <returns></returns>
        public OsStatus.OsSts EventWait(int a_iTimeout, out string a_szName)
        {
            // The out name starts empty so every return path leaves it assigned.
            a_szName = "";

            if (OsCfg.IsWindows())
            {
                #region IS WINDOWS

                if (m_ewhEvent == null)
                {
                    OsLog.WriteMessage("Must create event first...", 0);
                    return OsStatus.OsSts.Fail;
                }

                // easy, only one event to wait on in windows
				if (m_process == null)
                {
					try
					{
						// Block on the event
						bool bSuccess = m_ewhEvent.WaitOne(a_iTimeout, false);
						// Check for timeout
						if(bSuccess)
						{
							a_szName = m_szName;
							return OsStatus.OsSts.Success;
						}
						else
						{
							return OsStatus.OsSts.Timeout;
						}
					}
					catch(AbandonedMutexException abandonedMutexException)
					{
						// Normally we will never get this, because we aren't using a mutex, but it is a possibility
						// An AbandonedMutexException is simply a WAIT_ABANDONED status encapsulted in a Thread Exception
						OsLog.WriteDebugMessage("WaitOne exception - WAIT_ABANDONED: " + abandonedMutexException.Message, 0);
						return OsStatus.OsSts.Success;
					}
					catch(Exception otherException)
					{
						OsLog.WriteMessage("Failed to wait on single event: " + otherException.Message, 0);
						return OsStatus.OsSts.Fail;
					}
                }

				// Create an Array of two Waits handles - the Event and the processExitEvent
				WaitHandle[] waitHandles = new WaitHandle[2];
				waitHandles[0] = m_ewhEvent;
				waitHandles[1] = m_ewhProcessEvent;

				// Block on Any of the wait handles for iTimeout
				int i;
				try
    			{
					 // WaitAny returns the lowest index that is signaled. If the event and the
					 // process exit arrive together, the event wins and the exit stays pending in
					 // the auto-reset handle.
					 i = WaitHandle.WaitAny(waitHandles, a_iTimeout, false); 
				} 
				catch(AbandonedMutexException abandonedMutexException)
				{
					// Normally we will never get this, because we aren't using a mutex, but it is a possibility
					// An AbandonedMutexException is simply a WAIT_ABANDONED status encapsulted in a Thread Exception
					OsLog.WriteDebugMessage("WaitAny exception - WAIT_ABANDONED: " + abandonedMutexException.Message, 0);
					return OsStatus.OsSts.Success;
				}
				catch(Exception otherException)
				{
					OsLog.WriteMessage("Failed to wait on multiple events " + otherException.Message, 0);
					return OsStatus.OsSts.Fail;
				}

				// Report back on what happened
				switch(i)
				{
					case 0:
						OsLog.WriteDebugMessage("Done Waiting on Event 0", 0);
						a_szName = m_szName;
						return OsStatus.OsSts.Success;
					case 1:
						OsLog.WriteMessage("Process Exiting...", 0);
						return OsStatus.OsSts.ProcessExited;
					// WaitHandle.WaitTimeout is a distinct value that cannot collide with the
					// indexes 0 and 1.
					case WaitHandle.WaitTimeout:
						OsLog.WriteMessage("Wait Times Out!!", 0);
						return OsStatus.OsSts.Timeout;
					default:
						OsLog.WriteMessage("Unrecognized return from WaitAny " + i.ToString(), 0);
						return OsStatus.OsSts.Fail;
				}


                #endregion IS WINDOWS
            }
            else if (OsCfg.IsLinux() || OsCfg.IsMacOsX())
            {
                #region IS LINUX
                if (m_intptrOssyncpublic == IntPtr.Zero)
                {
                    OsLog.WriteMessage("must call open or create first...", 0);
                    return OsStatus.OsSts.Fail;
                }

                // Events and mutexes share WaitGnu; the flag type found in shared memory decides
                // whether the wait claims ownership.
                OsStatus.OsSts oss = WaitGnu(a_iTimeout, ref a_szName);            // BLOCK FOR THE INTERVAL
                return oss;
                    
                #endregion IS LINUX
            }
            else
                throw new ArgumentException("Unsupported OS...");
        }
        /// <summary>
        /// Close the mutex.
        /// </summary>
        public void MutexClose()
        {
            if (m_ossynctype == OsSyncType.Undefined)
                return;

            // A mutex instance must be closed through this method; EventClose refuses it.
            if (m_ossynctype != OsSyncType.Mutex)
            {
                OsLog.WriteMessage("sync>>> not an event..." + m_ossynctype.ToString(), 0);
                return;
            }
            Close();
        }
        /// <summary>
        /// Create a mutex; this is always a name based object because
        /// there is no way the other process can find the object
        /// without the name reference to it.
        /// </summary>
        /// <param name="a_szName">A string containing the only name used to 
        /// open or create this mutex object.</param>
        /// <returns></returns>
        public OsStatus.OsSts MutexCreate(string a_szName)
        {
            return MutexCreate(a_szName, "");
        }
        /// <summary>
        /// Create a mutex within the namespace of a group.
        /// </summary>
        /// <param name="a_szName">A string containing the only name used to 
        /// open or create this mutex object.</param>
        /// <param name="a_szGroupName">Objects created with groups are found by
        /// the simple open using their name. Objects without a group are found
        /// by the group reference in addition to the name reference.</param>
        /// <returns></returns>
        public OsStatus.OsSts MutexCreate(string a_szName, string a_szGroupName)
        {
            // caller should have already closed the object
            if (m_ossynctype != OsSyncType.Undefined)
                return OsStatus.OsSts.Fail;

            return Create(OsSyncType.Mutex, a_szName, a_szGroupName);
        }
        /// <summary>
        /// Open the named mutex in the names and groups namespace.
        /// </summary>
        /// <param name="a_szName">The name of the mutex to be opened.</param>
        /// <returns></returns>
        public OsStatus.OsSts MutexOpen(string a_szName)
        {
            return Open(OsSyncType.Mutex, a_szName);
        }
        /// <summary>
        /// If the process dies during the ownership term, the waits will return.
        /// The caller of release has to determine if the release really happened
        /// by looking at the return status of wait.
        /// </summary>
        /// <param name="a_u32ProcessId">0 to clear the processid and process
        /// time and, otherwise, the id to watch; no spaces in requests</param>
        /// <returns></returns>
        public OsStatus.OsSts MutexIncludeProcessId(UInt32 a_u32ProcessId)
        {
            if (m_ossynctype != OsSyncType.Mutex)
            {
                OsLog.WriteMessage("sync>>> not a mutex..." + m_ossynctype.ToString(), 0);
                return OsStatus.OsSts.Fail;
            }

            return IncludeProcessId(a_u32ProcessId);
        }
        /// <summary>
        /// Claim the mutex, waiting up to the timeout for it.
        /// </summary>
        /// <param name="a_iTimeout">0 (zero), to return immedately, -1 to wait
        /// forever or a number of milliseconds to wait for the mutex. Two or 
        /// three clock ticks is usually enough to resolve all competition with 
        /// other processes. If the owning thread or process dies, the wait and
        /// request will be broken and you will not own the mutex. 
        /// </param>
        /// <param name="a_szName">The name of the event that unblocked the wait
        /// returned if the wait status is OK.</param>
        /// <returns></returns>
        public OsStatus.OsSts MutexClaim(int a_iTimeout, out string a_szName)
        {
            a_szName = "";

            if (OsCfg.IsWindows())
            {
                #region IS WINDOWS
                OsLog.WriteMessage("MutexClaim not implemented...", 0);
                return OsStatus.OsSts.Fail;
                #endregion IS WINDOWS
            }
            else if (OsCfg.IsLinux() || OsCfg.IsMacOsX())
            {
                #region IS LINUX
                if (m_intptrOssyncpublic == IntPtr.Zero)
                {
                    OsLog.WriteMessage("must call open or create first...", 0);
                    return OsStatus.OsSts.Fail;
                }

                // Same wait as EventWait. Success means this object now owns the mutex flag it
                // reports in a_szName.
                OsStatus.OsSts oss = WaitGnu(a_iTimeout, ref a_szName);            // BLOCK FOR THE INTERVAL
                return oss;
                #endregion IS LINUX
            }
            else
                throw new ArgumentException("Unsupported OS...");
        }

        /// <summary>
        /// Release the mutex and wake all threads waiting on it.
        /// </summary>
        /// <param name="a_szName">A string identifying the name of the mutex
        /// that is being relased.</param>
        public void MutexRelease(string a_szName)
        {
            if (OsCfg.IsWindows())
            {
                #region IS WINDOWS
                OsLog.WriteMessage("MutexRelease not implemented...", 0);
                #endregion IS WINDOWS
            }
            else if (OsCfg.IsLinux() || OsCfg.IsMacOsX())
            {
                #region IS LINUX
                if (m_osmem == null)
                {
                    OsLog.WriteMessage("Must create/open event first...", 0);
                    return;
                }
                // did object exist?
                if (a_szName == null || a_szName == "")
                {
                    OsLog.WriteMessage("sync>>> a_szName is null...", 0);
                    return;
                }
                // Unnamed objects have no mutex flag to release, so they are rejected before any
                // shared state is touched.
                if (m_ossyncstruct != OsSyncStruct.Named && m_ossyncstruct != OsSyncStruct.Group)
                {
                    OsLog.WriteMessage("sync>>> must be a named or in a group...", 0);
                    return;
                }

                // lock access to the object public
                OsStatus.OsSts oss = Lock();
                if (oss != OsStatus.OsSts.Success)
                {
                    OsLog.WriteMessage("Lock failed...", 0);
                    return;
                }

                // unlock the mutex
                oss = LockManager(OsSyncLockManager.MutexUnlock, m_iObject, (int)m_ossyncpublic.aossyncobject[m_iObject].u64FlagIndex);
                if (oss != OsStatus.OsSts.Success)
                {
                    OsLog.WriteMessage("sync>>> LockManager unlock failed...", 0);
                }

                // also allow any task that is waiting on us-for-real to get
                // the condition, but also have to unlock the mutex
                m_ossyncpublic.aossyncflag[m_ossyncpublic.aossyncobject[m_iObject].u64FlagIndex].vi64Condition = 1;

                Unlock();

                // wakeup all threads waiting on this
                int i32Status = pthread_cond_broadcast(m_intptrPthreadcondt);
                if (i32Status != 0)
                {
                    OsLog.WriteMessage("pthread_cond_broadcast failed...", 0);
                    return;
                }

                #endregion IS LINUX
            }
            else
                throw new ArgumentException("Unsupported OS...");
        }

        /// <summary>
        /// Get the sync object type: OsSyncType.Undefined, OsSyncType.Event,
        /// OsSyncType.Mutex, OsSyncType.Last
        /// </summary>
        /// <returns></returns>
        public OsSyncType GetType()
        {
            return m_ossynctype;
        }
        /// <summary>
        /// Get the actual name.
        /// </summary>
        /// <returns></returns>
        public String GetName()
        {
            return m_szName;
        }
        /// <summary>
        /// Get the group name.
        /// </summary>
        /// <returns></returns>
        public String GetGroup()
        {
            return m_szGroup;
        }

        /// <summary>
        /// A spin lock on shared memory for intertask access
        /// to shared memory without using a mutex (OsSync).
        /// It returns when the lock is achieved.
        /// </summary>
        /// <param name="a_intptrLock">the pointer to the spin lock on which you
        /// will wait.</param>
        public static void SpinLock(ref IntPtr a_intptrLock)
        {
            for (; ; )
            {
                // CompareExchange returns the old value, so 0 means this call changed 0 to 1 and
                // owns the lock. The second test re-reads the location once.
                if (Interlocked.CompareExchange(ref a_intptrLock, new IntPtr(1), new IntPtr(0)) == (IntPtr)0 && a_intptrLock == (IntPtr)1)
                    break;

                // spin a number of times, but delay for ~10-20ms
                Thread.Sleep(10);
            }
        }
        /// <summary>
        /// A spin lock that does not wait.
        /// </summary>
        /// <param name="a_intptrLock">the pointer to the spin lock on which you
        /// will wait.</param>
        /// <returns></returns>
        public static OsStatus.OsSts SpinLockNoWait(ref IntPtr a_intptrLock)
        {
            // A single attempt with no wait: Busy when the location is already non-zero.
            if (Interlocked.CompareExchange(ref a_intptrLock, new IntPtr(1), new IntPtr(0)) == (IntPtr)0 && a_intptrLock == (IntPtr)1)
                return OsStatus.OsSts.Success;
            return OsStatus.OsSts.Busy;
        }
        /// <summary>
        /// A spin unlock.
        /// </summary>
        /// <param name="a_intptrLock">a pointer to the spin lock that needs
        /// to be unlocked.</param>
        public static void SpinUnlock(ref IntPtr a_intptrLock)
        {
            // A plain store releases the lock. It does not check whether the caller holds the
            // lock.
            a_intptrLock = (IntPtr)0;
        }

        /// <summary>
        /// For debugging only, this method lets you dump the event shared file
        /// so you can see what is in the file.
        /// </summary>
        /// <param name="a_szName">the name of the process or the process
        /// and additional subprocess information</param>
        public void DumpShare(string a_szName)
        {
            if (OsCfg.IsWindows())
            {
                #region IS WINDOWS
                #endregion IS WINDOWS
            }
            else if (OsCfg.IsLinux() || OsCfg.IsMacOsX())
            {
                #region IS LINUX
                string szOsSync = OsFile.PathAppend(OsCfg.GetLogDirectory(), "ossync");
                if (a_szName == null || a_szName == "")
                {
                    // The static counter gives each dump its own file within the process, for
                    // example ossync000.txt and then ossync001.txt.
                    szOsSync = szOsSync + "" + (++s_iDumpShareCount).ToString("000") + ".txt";       // open the OsSync file
                }
                else
                {
                    szOsSync = szOsSync + "" + (++s_iDumpShareCount).ToString("000") + "_" + a_szName + ".txt";       // open the OsSync file
                }

                // data to write
                StreamWriter streamwriter;                        // a class for writing lines to the log
                try
                {
                    streamwriter = new StreamWriter(szOsSync);
                }
                catch (Exception e)
                {
                    OsLog.WriteMessage("unable to dump ossync.txt file...", 0);
                    return;
                }

                // The dump reads shared memory without the pthread lock, so it can show a state
                // that is partly updated.
                m_ossyncpublic = (OsSyncPublic)OsMem.StructureRead(typeof(OsSyncPublic), m_intptrOssyncpublic, 0);
                OsSyncPrivate ossyncprivate = new OsSyncPrivate();
                ossyncprivate = (OsSyncPrivate)OsMem.StructureRead(typeof(OsSyncPrivate), m_intptrOssyncprivate, 0);

                streamwriter.WriteLine("OsSyncPublic(" + m_szFileGroup + ")");
                streamwriter.WriteLine("~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~");
                streamwriter.WriteLine("u64Size................" + m_ossyncpublic.u64Size.ToString());
                streamwriter.WriteLine("u64OsSyncStruct........" + ((OsSyncStruct)m_ossyncpublic.u64OsSyncStruct).ToString());
                streamwriter.WriteLine("");
                streamwriter.WriteLine("OsSyncObject");
                streamwriter.WriteLine("~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~");
                for (int k = 0; k < OS_MAX_OBJECTS; ++k)
                {
                    if (m_ossyncpublic.aossyncobject[k].u64OsSyncMode != 0 ||
                        m_ossyncpublic.aossyncobject[k].u64Pid != 0 || m_ossyncpublic.aossyncobject[k].u64Tid != 0 ||
                        m_ossyncpublic.aossyncobject[k].u64Object != 0 || m_ossyncpublic.aossyncobject[k].u64FlagIndex != 0
                        )
                    {
                        streamwriter.WriteLine(k.ToString("00") + " u64OsSyncMode......." + ((OsSyncMode)m_ossyncpublic.aossyncobject[k].u64OsSyncMode).ToString());
                        streamwriter.WriteLine(k.ToString("00") + " u64Pid.............." + m_ossyncpublic.aossyncobject[k].u64Pid.ToString());
                        streamwriter.WriteLine(k.ToString("00") + " u64Tid.............." + m_ossyncpublic.aossyncobject[k].u64Tid.ToString());
                        streamwriter.WriteLine(k.ToString("00") + " u64Object..........." + m_ossyncpublic.aossyncobject[k].u64Object.ToString());
                        streamwriter.WriteLine(k.ToString("00") + " u64FlagIndex........" + m_ossyncpublic.aossyncobject[k].u64FlagIndex.ToString());
                        streamwriter.WriteLine("");
                    }
                }
                streamwriter.WriteLine("OsSyncFlag");
                streamwriter.WriteLine("~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~");
                for (int k = 0; k < OS_MAX_FLAGS; ++k)
                {
                    if (m_ossyncpublic.aossyncflag[k].u64OsSyncType != 0 ||
                        m_ossyncpublic.aossyncflag[k].szName != "" || m_ossyncpublic.aossyncflag[k].u64ReferenceCount != 0 ||
                        m_ossyncpublic.aossyncflag[k].vi64Condition != 0 || m_ossyncpublic.aossyncflag[k].vi64ManualReset != 0 ||
                        m_ossyncpublic.aossyncflag[k].vu64Mutex != 0
                       )
                    {
                        streamwriter.WriteLine(k.ToString("00") + " u64OsSyncType......." + ((OsSyncType)m_ossyncpublic.aossyncflag[k].u64OsSyncType).ToString());
                        streamwriter.WriteLine(k.ToString("00") + " szName.............." + m_ossyncpublic.aossyncflag[k].szName);
                        streamwriter.WriteLine(k.ToString("00") + " u64ReferenceCount..." + m_ossyncpublic.aossyncflag[k].u64ReferenceCount.ToString());
                        streamwriter.WriteLine(k.ToString("00") + " vi64Condition......." + m_ossyncpublic.aossyncflag[k].vi64Condition.ToString());
                        streamwriter.WriteLine(k.ToString("00") + " vi64ManualReset....." + m_ossyncpublic.aossyncflag[k].vi64ManualReset.ToString());
                        streamwriter.WriteLine(k.ToString("00") + " vu64Mutex..........." + m_ossyncpublic.aossyncflag[k].vu64Mutex.ToString());
                        streamwriter.WriteLine("");
                    }
                }
                streamwriter.WriteLine("OsSyncPrivate");
                streamwriter.WriteLine("~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~");
                streamwriter.Write("pthreadmutext..........");
                // 128 matches the size of each private array, so the loops print the full mutex
                // and condition bytes.
                for (int k = 0; k < 128; ++k)
                {
                    streamwriter.Write(String.Format("{0:x2} ", ossyncprivate.pthreadmutext[k]));
                }
                streamwriter.WriteLine("");
                streamwriter.Write("pthreadcondt...........");
                for (int k = 0; k < 128; ++k)
                {
                    streamwriter.Write(String.Format("{0:x2} ", ossyncprivate.pthreadcondt[k]));
                }
                streamwriter.WriteLine("");

                streamwriter.Close();

                #endregion IS LINUX
            }
            else
                throw new ArgumentException("Unsupported OS...");

            return;
        }

        /// <summary>
        /// Dump the ossync layout so that you can see the address and offset format.
        /// </summary>
        public static void Dump()
        {
            if (OsCfg.IsWindows())
            {
                #region IS WINDOWS
                #endregion IS WINDOWS
            }
            else if (OsCfg.IsLinux() || OsCfg.IsMacOsX())
            {
                #region IS LINUX
                string szOsSync = OsFile.PathAppend(OsCfg.GetLogDirectory(), "ossync.txt");       // open the OsSync file

                // data to write
                StreamWriter streamwriter;                        // a class for writing lines to the log
                try
                {
                    streamwriter = new StreamWriter(szOsSync);
                }
                catch (Exception e)
                {
                    OsLog.WriteMessage("unable to dump ossync.txt file...", 0);
                    return;
                }

                // create a file
                szOsSync = OsFile.PathAppend(OsCfg.GetLogDirectory(), "ossync.map");
                OsMem osmem = new OsMem(); 
                // A temporary mapping provides zeroed memory to read the structures from. Only
                // their marshalled sizes and offsets are printed, and the file is deleted right
                // after.
                IntPtr intpt = osmem.SharedAlloc(OsMem.OsSharedAlloc.CreateTemp,
                    szOsSync, 65536, 0, 65536, OsMem.OsSharedLock.Never);
                OsSyncObject ossyncobject = (OsSyncObject)OsMem.StructureRead(typeof(OsSyncObject), intpt, 0);
                OsSyncFlag ossyncflag = (OsSyncFlag)OsMem.StructureRead(typeof(OsSyncFlag), intpt, 0);
                OsSyncPublic ossyncpublic = (OsSyncPublic)OsMem.StructureRead(typeof(OsSyncPublic), intpt, 0);
                OsSyncPrivate ossyncprivate = (OsSyncPrivate)OsMem.StructureRead(typeof(OsSyncPrivate), intpt, 0);
                OsSyncGroup ossyncgroup = (OsSyncGroup)OsMem.StructureRead(typeof(OsSyncGroup), intpt, 0);
                osmem.Free();
                File.Delete(szOsSync);

                streamwriter.WriteLine("OsSyncObject(" + Marshal.SizeOf(ossyncobject).ToString() + ")");
                streamwriter.WriteLine("~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~");
                streamwriter.WriteLine("u64OsSyncMode........{0,5:d} {1,5:d}",
                    Marshal.OffsetOf(ossyncobject.GetType(), "u64OsSyncMode"), Marshal.SizeOf(ossyncobject.u64OsSyncMode));
                streamwriter.WriteLine("u64Pid...............{0,5:d} {1,5:d}",
                    Marshal.OffsetOf(ossyncobject.GetType(), "u64Pid"), Marshal.SizeOf(ossyncobject.u64Pid));
                streamwriter.WriteLine("u64Tid...............{0,5:d} {1,5:d}",
                    Marshal.OffsetOf(ossyncobject.GetType(), "u64Tid"), Marshal.SizeOf(ossyncobject.u64Tid));
                streamwriter.WriteLine("u64Object............{0,5:d} {1,5:d}",
                    Marshal.OffsetOf(ossyncobject.GetType(), "u64Object"), Marshal.SizeOf(ossyncobject.u64Object));
                streamwriter.WriteLine("u64FlagIndex.........{0,5:d} {1,5:d}",
                    Marshal.OffsetOf(ossyncobject.GetType(), "u64FlagIndex"), Marshal.SizeOf(ossyncobject.u64FlagIndex));
                streamwriter.WriteLine("");
                streamwriter.WriteLine("OsSyncFlag(" + Marshal.SizeOf(ossyncflag).ToString() + ")");
                streamwriter.WriteLine("~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~");
                streamwriter.WriteLine("u64OsSyncType........{0,5:d} {1,5:d}",
                    Marshal.OffsetOf(ossyncflag.GetType(), "u64OsSyncType"), Marshal.SizeOf(ossyncflag.u64OsSyncType));
                streamwriter.WriteLine("szName...............{0,5:d} {1,5:d}",
                    Marshal.OffsetOf(ossyncflag.GetType(), "szName"), OS_MAX_PATH);
                streamwriter.WriteLine("u64ReferenceCount....{0,5:d} {1,5:d}",
                    Marshal.OffsetOf(ossyncflag.GetType(), "u64ReferenceCount"), Marshal.SizeOf(ossyncflag.u64ReferenceCount));
                streamwriter.WriteLine("vi64Condition........{0,5:d} {1,5:d}",
                    Marshal.OffsetOf(ossyncflag.GetType(), "vi64Condition"), Marshal.SizeOf(ossyncflag.vi64Condition));
                streamwriter.WriteLine("vi64ManualReset......{0,5:d} {1,5:d}",
                    Marshal.OffsetOf(ossyncflag.GetType(), "vi64ManualReset"), Marshal.SizeOf(ossyncflag.vi64ManualReset));
                streamwriter.WriteLine("vu64Mutex............{0,5:d} {1,5:d}",
                    Marshal.OffsetOf(ossyncflag.GetType(), "vu64Mutex"), Marshal.SizeOf(ossyncflag.vu64Mutex));
                streamwriter.WriteLine("");
                streamwriter.WriteLine("OsSyncPublic(" + Marshal.SizeOf(ossyncpublic).ToString() + ")");
                streamwriter.WriteLine("~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~");
                streamwriter.WriteLine("u64Size..............{0,5:d} {1,5:d}",
                    Marshal.OffsetOf(ossyncpublic.GetType(), "u64Size"), Marshal.SizeOf(ossyncpublic.u64Size));
                streamwriter.WriteLine("u64OsSyncStruct......{0,5:d} {1,5:d}",
                    Marshal.OffsetOf(ossyncpublic.GetType(), "u64OsSyncStruct"), Marshal.SizeOf(ossyncpublic.u64OsSyncStruct));
                streamwriter.WriteLine("aossyncobject........{0,5:d} {1,5:d} [{2:d}][{3:d}]",
                    Marshal.OffsetOf(ossyncpublic.GetType(), "aossyncobject"),
                    (ossyncpublic.aossyncobject.GetLength(0)) * Marshal.SizeOf(ossyncpublic.aossyncobject[0]),
                    ossyncpublic.aossyncobject.GetLength(0),
                    Marshal.SizeOf(ossyncpublic.aossyncobject[0]));
                streamwriter.WriteLine("aossyncflag..........{0,5:d} {1,5:d} [{2:d}][{3:d}]",
                    Marshal.OffsetOf(ossyncpublic.GetType(), "aossyncflag"),
                    ossyncpublic.aossyncflag.GetLength(0) * Marshal.SizeOf(ossyncpublic.aossyncflag[0]),
                    ossyncpublic.aossyncflag.GetLength(0),
                    Marshal.SizeOf(ossyncpublic.aossyncflag[0]));
                streamwriter.WriteLine("");
                streamwriter.WriteLine("OsSyncPrivate(" + Marshal.SizeOf(ossyncprivate).ToString() + ")");
                streamwriter.WriteLine("~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~");
                streamwriter.WriteLine("pthreadmutext........{0,5:d} {1,5:d}",
                    Marshal.OffsetOf(ossyncprivate.GetType(), "pthreadmutext"),
                    ossyncprivate.pthreadmutext.GetLength(0) * Marshal.SizeOf(ossyncprivate.pthreadmutext[0]));
                streamwriter.WriteLine("pthreadcondt.........{0,5:d} {1,5:d}",
                    Marshal.OffsetOf(ossyncprivate.GetType(), "pthreadcondt"),
                    ossyncprivate.pthreadcondt.GetLength(0) * Marshal.SizeOf(ossyncprivate.pthreadcondt[0]));
                streamwriter.WriteLine("");
                streamwriter.WriteLine("OsSyncGroup(" + Marshal.SizeOf(ossyncgroup).ToString() + ")");
                streamwriter.WriteLine("~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~~");
                streamwriter.WriteLine("ossyncpublic.........{0,5:d} {1,5:d}",
                    Marshal.OffsetOf(ossyncgroup.GetType(), "ossyncpublic"),
                    Marshal.SizeOf(ossyncpublic));
                streamwriter.WriteLine("ossyncprivate........{0,5:d} {1,5:d}",
                    Marshal.OffsetOf(ossyncgroup.GetType(), "ossyncprivate"),
                    Marshal.SizeOf(ossyncprivate));
                streamwriter.Close();
                streamwriter = null;

                #endregion IS LINUX
            }
            else
                throw new ArgumentException("Unsupported OS...");

            return;
        }

        #endregion PUBLIC DEFINITIONS
    }
}
