using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace Velneto.LorsaTix.OS
{
    [ComVisibleAttribute(true)]
    public class OsThread
    {
        /// <summary>
        /// Retrieves the current process ID.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("kernel32.dll", EntryPoint = "GetCurrentProcessId")]
        private static extern System.UInt32 GetCurrentProcessId();
        
        /// <summary>
        /// Retrieves the current thread ID.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("kernel32.dll", EntryPoint = "GetCurrentThreadId")]
        private static extern System.UInt32 GetCurrentThreadId();
        
        [System.Flags]
        enum SysCallOption : int
        {
            SYS_gettid = 224,
        };

        /// <summary>
        /// Returns the current process ID.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("libc", EntryPoint = "getpid", SetLastError = true)]
        private static extern Int32 getpid();

        /// <summary>
        /// Manage process threads via the kernel.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("libc", EntryPoint = "syscall", SetLastError = true)]
        private static extern Int32 syscall(Int32 number);

        /// <summary>
        /// The kernel id of the calling thread (glibc 2.30 and later).
        /// </summary>
        [System.Runtime.InteropServices.DllImport("libc", EntryPoint = "gettid")]
        private static extern Int32 gettid();

        /// <summary>
        /// Windows returns the kernel32 id, cast from UInt32; Linux and macOS call libc getpid. Any
        /// other platform throws ArgumentException.
        /// </summary>
        public static Int32 GetProcessId()
        {
            if (OsCfg.IsWindows())
            {
                return (Int32) GetCurrentProcessId();
            }
            else if (OsCfg.IsLinux() || OsCfg.IsMacOsX())
            {
                return getpid();
            }
            throw new System.ArgumentException("Unsupported OS...");
        }

        /// <summary>
        /// The OS thread id: kernel32 on Windows, the kernel thread id (/proc/&lt;pid&gt;/task/&lt;tid&gt;)
        /// on Linux. On macOS it is the managed thread id, which differs from the kernel thread id
        /// and cannot be compared with ids from other processes.
        /// </summary>
        public static long GetThreadId()
        {
            if (OsCfg.IsWindows())
            {
                return (long) GetCurrentThreadId();
            }
            else if (OsCfg.IsLinux())
            {
                return (long) gettid();
            }
            else if (OsCfg.IsMacOsX())
            {
                return (long) Thread.CurrentThread.ManagedThreadId;
            }
            throw new System.ArgumentException("Unsupported OS...");
        }
    }
}
