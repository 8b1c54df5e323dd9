using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using Velneto.LorsaTix.OS.Logging;

namespace Velneto.LorsaTix.OS
{
    /// <summary>
    /// Path and file helpers, the file monitor, and the loading of shared libraries.
    /// Paths may come with either separator; they are set to this platform's.
    /// </summary>
    [ComVisible(true)]
    public class OsFile
    {
        #region SPECIAL IMPORTS
        [DllImport("libdl.so.2", EntryPoint = "dlopen")]
        private static extern IntPtr dlopen(string a_strFile, int a_iFlags);
        [DllImport("libdl.so.2", EntryPoint = "dlsym")]
        private static extern IntPtr dlsym(IntPtr a_intptrHandle, string a_strSymbol);
        [DllImport("libdl.so.2", EntryPoint = "dlclose")]
        private static extern int dlclose(IntPtr a_intptrHandle);
        [DllImport("libdl.so.2", EntryPoint = "dlerror")]
        private static extern IntPtr dlerror();
        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern IntPtr LoadLibrary(string a_strFile);
        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Ansi)]
        private static extern IntPtr GetProcAddress(IntPtr a_intptrModule, string a_strProc);
        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool FreeLibrary(IntPtr a_intptrModule);
        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool MoveFileEx(string a_strExisting, string a_strNew, int a_iFlags);
        private const int RTLD_NOW = 2;
        private const int MOVEFILE_REPLACE_EXISTING = 1;
        private const int MOVEFILE_DELAY_UNTIL_REBOOT = 4;
        #endregion

        private IntPtr m_intptrLibrary = IntPtr.Zero;

        #region Paths
        /// <summary>
        /// The path with this platform's separators and without a trailing one.
        /// </summary>
        public static string PathSet(string a_strPath)
        {
            if (String.IsNullOrEmpty(a_strPath))
            {
                return "";
            }
            string strPath = a_strPath.Replace('\\', Path.DirectorySeparatorChar).Replace('/', Path.DirectorySeparatorChar);
            return PathRemoveTrailingSlash(strPath);
        }

        public static string PathRemoveTrailingSlash(string a_strPath)
        {
            if (String.IsNullOrEmpty(a_strPath))
            {
                return a_strPath;
            }
            string strPath = a_strPath.TrimEnd('\\', '/');
            if ((strPath.Length == 0) || strPath.EndsWith(":"))
            {
                return a_strPath.Substring(0, strPath.Length + 1);
            }
            return strPath;
        }

        public static string PathAppend(string a_strPath, string a_strMore)
        {
            string strMore = PathSet(a_strMore).TrimStart(Path.DirectorySeparatorChar);
            if (String.IsNullOrEmpty(a_strPath))
            {
                return strMore;
            }
            return Path.Combine(PathSet(a_strPath), strMore);
        }

        /// <summary>
        /// The folder that holds a_strPath (a file or a folder).
        /// </summary>
        public static string PathBase(string a_strPath, bool a_blFile = false)
        {
            string strPath = PathSet(a_strPath);
            int iSlash = strPath.LastIndexOf(Path.DirectorySeparatorChar);
            if (iSlash < 0)
            {
                return "";
            }
            return PathSet(strPath.Substring(0, iSlash + 1));
        }

        /// <summary>
        /// The last part of a path.
        /// </summary>
        public static string PathSplit(string a_strPath)
        {
            string strPath = PathSet(a_strPath);
            return strPath.Substring(strPath.LastIndexOf(Path.DirectorySeparatorChar) + 1);
        }

        public static string PathNormalize(string a_strPath)
        {
            return String.IsNullOrEmpty(a_strPath) ? "" : PathSet(Path.GetFullPath(PathSet(a_strPath)));
        }

        public static string GetTempPath() { return Path.GetTempPath(); }
        public static string GetPathProgramFiles() { return OsCfg.GetSpecialFolder(Environment.SpecialFolder.ProgramFiles); }
        public static string GetPathProgramFilesx86() { return OsCfg.GetSpecialFolder(Environment.SpecialFolder.ProgramFilesX86); }
        public static string GetPathProgramFilesCommon() { return OsCfg.GetSpecialFolder(Environment.SpecialFolder.CommonProgramFiles); }
        public static string GetPathProgramFilesx86Common() { return OsCfg.GetSpecialFolder(Environment.SpecialFolder.CommonProgramFilesX86); }
        public static string GetPathProgramGroupRoot() { return OsCfg.GetSpecialFolder(Environment.SpecialFolder.CommonPrograms); }

        /// <summary>
        /// True for the folders of the system, which are never made or removed by an install.
        /// </summary>
        public static bool IsDirectorySpecial(string a_strDirectory)
        {
            string strDirectory = PathSet(a_strDirectory);
            Environment.SpecialFolder[] aspecialfolder = {
                Environment.SpecialFolder.ProgramFiles, Environment.SpecialFolder.ProgramFilesX86,
                Environment.SpecialFolder.CommonProgramFiles, Environment.SpecialFolder.CommonProgramFilesX86,
                Environment.SpecialFolder.System, Environment.SpecialFolder.SystemX86, Environment.SpecialFolder.Windows,
                Environment.SpecialFolder.CommonPrograms, Environment.SpecialFolder.Programs,
                Environment.SpecialFolder.CommonApplicationData, Environment.SpecialFolder.ApplicationData,
                Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolder.UserProfile };
            return aspecialfolder.Any(f => String.Equals(PathSet(OsCfg.GetSpecialFolder(f)), strDirectory, StringComparison.OrdinalIgnoreCase));
        }
        #endregion

        #region Files and folders
        public static bool Exists(string a_strPath) { return File.Exists(PathSet(a_strPath)); }
        public static bool DirectoryExists(string a_strPath) { return Directory.Exists(PathSet(a_strPath)); }

        /// <summary>
        /// Runs an action up to a_iRetries more times, 10 ms apart, while it throws an IO error.
        /// </summary>
        private static bool Retry(string a_strWhat, int a_iRetries, Action a_action)
        {
            for (int ii = 0; ; ii++)
            {
                try
                {
                    a_action();
                    return true;
                }
                catch (Exception exception)
                {
                    if ((ii >= a_iRetries) || !((exception is IOException) || (exception is UnauthorizedAccessException)))
                    {
                        OsLog.WriteMessage(a_strWhat + " failed: " + exception.Message);
                        return false;
                    }
                    Thread.Sleep(10);
                }
            }
        }

        public static bool CreateDirectory(string a_strPath)
        {
            return Retry("create directory " + a_strPath, 0, () => Directory.CreateDirectory(PathSet(a_strPath)));
        }

        public static bool Delete(string a_strPath, string a_strDescription = null)
        {
            string strPath = PathSet(a_strPath);
            return Retry("delete " + (a_strDescription ?? strPath), 0, () => { if (File.Exists(strPath)) File.Delete(strPath); });
        }

        /// <summary>
        /// Deletes a file that may still be held by a process that is ending.
        /// </summary>
        public static bool DeleteInUse(string a_strPath, int a_iRetries = 100)
        {
            string strPath = PathSet(a_strPath);
            return Retry("delete " + strPath, a_iRetries, () => { if (File.Exists(strPath)) File.Delete(strPath); });
        }

        public static bool DeleteDirectory(string a_strPath, bool a_blRecursive)
        {
            string strPath = PathSet(a_strPath);
            return Retry("delete directory " + strPath, 0, () => { if (Directory.Exists(strPath)) Directory.Delete(strPath, a_blRecursive); });
        }

        public static bool DeleteDirectoryIfEmpty(string a_strPath)
        {
            string strPath = PathSet(a_strPath);
            if (!Directory.Exists(strPath) || Directory.EnumerateFileSystemEntries(strPath).Any())
            {
                return false;
            }
            return DeleteDirectory(strPath, false);
        }

        /// <summary>
        /// Deletes a folder and then each parent while they are empty, up to a_strStop (kept).
        /// </summary>
        public static bool DeleteDirectoryIfEmptyRecursive(string a_strPath, string a_strStop)
        {
            string strPath = PathSet(a_strPath);
            string strStop = PathSet(a_strStop);
            bool blDeleted = false;
            while (!String.IsNullOrEmpty(strPath) && !String.Equals(strPath, strStop, StringComparison.OrdinalIgnoreCase) && DeleteDirectoryIfEmpty(strPath))
            {
                blDeleted = true;
                strPath = PathBase(strPath);
            }
            return blDeleted;
        }

        public static bool Copy(string a_strSource, string a_strDestination, bool a_blOverwrite, bool a_blCreateDirectory = false)
        {
            string strDestination = PathSet(a_strDestination);
            if (a_blCreateDirectory && !CreateDirectory(PathBase(strDestination)))
            {
                return false;
            }
            return Retry("copy " + a_strSource + " to " + strDestination, 0, () => File.Copy(PathSet(a_strSource), strDestination, a_blOverwrite));
        }

        /// <summary>
        /// Copies a folder with all it holds; a_blMove removes the source afterwards.
        /// </summary>
        public static bool CopyDirectory(string a_strSource, string a_strDestination, bool a_blOverwrite, bool a_blMove = false)
        {
            string strSource = PathSet(a_strSource);
            string strDestination = PathSet(a_strDestination);
            if (!CreateDirectory(strDestination))
            {
                return false;
            }
            foreach (string strDirectory in Directory.GetDirectories(strSource))
            {
                if (!CopyDirectory(strDirectory, PathAppend(strDestination, PathSplit(strDirectory)), a_blOverwrite))
                {
                    return false;
                }
            }
            foreach (string strFile in Directory.GetFiles(strSource))
            {
                string strTarget = PathAppend(strDestination, PathSplit(strFile));
                if ((a_blOverwrite || !File.Exists(strTarget)) && !Copy(strFile, strTarget, a_blOverwrite))
                {
                    return false;
                }
            }
            return !a_blMove || DeleteDirectory(strSource, true);
        }

        public static bool Create(string a_strPath, bool a_blOverwrite, bool a_blCreateDirectory, int a_iRetries = 0)
        {
            string strPath = PathSet(a_strPath);
            if (a_blCreateDirectory && !CreateDirectory(PathBase(strPath)))
            {
                return false;
            }
            return Retry("create " + strPath, a_iRetries, () => new FileStream(strPath, a_blOverwrite ? FileMode.Create : FileMode.CreateNew).Dispose());
        }

        public static string Read(string a_strPath, Encoding a_encoding = null, bool a_blShareRead = true, bool a_blShareWrite = true, int a_iRetries = 0)
        {
            string strText = null;
            string strPath = PathSet(a_strPath);
            Retry("read " + strPath, a_iRetries, () =>
            {
                using (FileStream filestream = new FileStream(strPath, FileMode.Open, FileAccess.Read, Share(a_blShareRead, a_blShareWrite)))
                using (StreamReader streamreader = new StreamReader(filestream, a_encoding ?? Encoding.UTF8, true))
                {
                    strText = streamreader.ReadToEnd();
                }
            });
            return strText;
        }

        public static string[] ReadLines(string a_strPath, Encoding a_encoding = null, bool a_blShareRead = true, bool a_blShareWrite = true, int a_iRetries = 0)
        {
            string strText = Read(a_strPath, a_encoding, a_blShareRead, a_blShareWrite, a_iRetries);
            if (strText == null)
            {
                return null;
            }
            return strText.Replace("\r\n", "\n").TrimEnd('\n').Split('\n');
        }

        public static bool Write(string a_strPath, string a_strText)
        {
            return CreateDirectory(PathBase(a_strPath)) && Retry("write " + a_strPath, 0, () => File.WriteAllText(PathSet(a_strPath), a_strText));
        }

        public static bool WriteAppend(string a_strPath, string a_strText, Encoding a_encoding, bool a_blShareRead, bool a_blShareWrite, int a_iRetries = 0)
        {
            string strPath = PathSet(a_strPath);
            return Retry("append " + strPath, a_iRetries, () =>
            {
                using (FileStream filestream = new FileStream(strPath, FileMode.Append, FileAccess.Write, Share(a_blShareRead, a_blShareWrite)))
                {
                    byte[] abText = (a_encoding ?? new UTF8Encoding(false)).GetBytes(a_strText);
                    filestream.Write(abText, 0, abText.Length);
                }
            });
        }

        public static bool WriteLines(string a_strPath, string[] a_astrLines, Encoding a_encoding, bool a_blShareRead, bool a_blShareWrite, int a_iRetries = 0)
        {
            return Create(a_strPath, true, false, a_iRetries) &&
                WriteAppend(a_strPath, String.Concat(a_astrLines.Select(s => s + "\r\n")), a_encoding, a_blShareRead, a_blShareWrite, a_iRetries);
        }

        private static FileShare Share(bool a_blShareRead, bool a_blShareWrite)
        {
            return (a_blShareRead ? FileShare.Read : FileShare.None) | (a_blShareWrite ? FileShare.Write | FileShare.Delete : FileShare.None);
        }

        public static bool UpdateAttributes(string a_strPath, FileAttributes[] a_afileattributes)
        {
            string strPath = PathSet(a_strPath);
            return Retry("attributes of " + strPath, 0, () => File.SetAttributes(strPath, a_afileattributes.Aggregate(File.GetAttributes(strPath), (a, b) => a | b)));
        }

        /// <summary>
        /// Below zero when the source was written before the destination; a missing destination
        /// counts as older than any source.
        /// </summary>
        public static int CompareTimestamp(string a_strSource, string a_strDestination, out bool a_blFailed, int a_iRetries = 0)
        {
            a_blFailed = !File.Exists(PathSet(a_strSource));
            if (a_blFailed)
            {
                return 0;
            }
            if (!File.Exists(PathSet(a_strDestination)))
            {
                return 1;
            }
            return File.GetLastWriteTimeUtc(PathSet(a_strSource)).CompareTo(File.GetLastWriteTimeUtc(PathSet(a_strDestination)));
        }

        /// <summary>
        /// Below zero when the source's file version is lower; files without a version compare equal.
        /// </summary>
        public static int CompareVersion(string a_strSource, string a_strDestination)
        {
            Func<string, Version> version = s =>
            {
                try
                {
                    FileVersionInfo fileversioninfo = FileVersionInfo.GetVersionInfo(PathSet(s));
                    return new Version(fileversioninfo.FileMajorPart, fileversioninfo.FileMinorPart, fileversioninfo.FileBuildPart, fileversioninfo.FilePrivatePart);
                }
                catch (Exception)
                {
                    return new Version(0, 0, 0, 0);
                }
            };
            if (!File.Exists(PathSet(a_strDestination)))
            {
                return 1;
            }
            return version(a_strSource).CompareTo(version(a_strDestination));
        }

        /// <summary>
        /// Windows replaces or removes the file when it next starts; other platforms have no such step.
        /// </summary>
        public static bool RenameOnReboot(string a_strSource, string a_strDestination, bool a_blReplace)
        {
            if (!OsCfg.IsWindows())
            {
                OsLog.WriteMessage("rename on reboot is not supported off Windows: " + a_strSource);
                return false;
            }
            return MoveFileEx(a_strSource, a_strDestination, MOVEFILE_DELAY_UNTIL_REBOOT | (a_blReplace ? MOVEFILE_REPLACE_EXISTING : 0));
        }

        public static bool DeleteOnReboot(string a_strPath)
        {
            if (!OsCfg.IsWindows())
            {
                OsLog.WriteMessage("delete on reboot is not supported off Windows: " + a_strPath);
                return false;
            }
            return MoveFileEx(a_strPath, null, MOVEFILE_DELAY_UNTIL_REBOOT);
        }

        /// <summary>
        /// A shortcut in the program group, made by the Windows shell.
        /// </summary>
        public static bool AddProgramGroup(string a_strGroup, string a_strText, string a_strTarget, string a_strArguments, string a_strIcon, int a_iIcon, bool a_blMinimized, string a_strWorkingDirectory)
        {
            if (!OsCfg.IsWindows())
            {
                OsLog.WriteMessage("program groups are not supported off Windows: " + a_strGroup);
                return false;
            }
            string strDirectory = PathAppend(GetPathProgramGroupRoot(), a_strGroup);
            CreateDirectory(strDirectory);
            dynamic shell = Activator.CreateInstance(Type.GetTypeFromProgID("WScript.Shell"));
            dynamic shortcut = shell.CreateShortcut(PathAppend(strDirectory, a_strText + ".lnk"));
            shortcut.TargetPath = a_strTarget;
            shortcut.Arguments = a_strArguments;
            shortcut.IconLocation = a_strIcon + "," + a_iIcon;
            shortcut.WindowStyle = a_blMinimized ? 7 : 1;
            shortcut.WorkingDirectory = a_strWorkingDirectory;
            shortcut.Save();
            return true;
        }

        public static bool DeleteProgramGroup(string a_strGroup, string a_strText)
        {
            string strDirectory = PathAppend(GetPathProgramGroupRoot(), a_strGroup);
            bool blDeleted = Delete(PathAppend(strDirectory, a_strText + ".lnk"));
            DeleteDirectoryIfEmpty(strDirectory);
            return blDeleted;
        }
        #endregion

        #region Shared libraries and packages
        public bool SharedLibraryLoad(string a_strLibrary, bool a_blKeepLoaded)
        {
            SharedLibraryFree();
            string strLibrary = PathSet(a_strLibrary);
            if (OsCfg.IsWindows())
            {
                m_intptrLibrary = LoadLibrary(strLibrary);
            }
            else
            {
                m_intptrLibrary = dlopen(strLibrary, RTLD_NOW);
                if (m_intptrLibrary == IntPtr.Zero)
                {
                    OsLog.WriteMessage("dlopen: " + Marshal.PtrToStringAnsi(dlerror()));
                }
            }
            return m_intptrLibrary != IntPtr.Zero;
        }

        public IntPtr SharedLibraryGetProc(string a_strName)
        {
            if (m_intptrLibrary == IntPtr.Zero)
            {
                return IntPtr.Zero;
            }
            return OsCfg.IsWindows() ? GetProcAddress(m_intptrLibrary, a_strName) : dlsym(m_intptrLibrary, a_strName);
        }

        public void SharedLibraryFree()
        {
            if (m_intptrLibrary != IntPtr.Zero)
            {
                if (OsCfg.IsWindows())
                {
                    FreeLibrary(m_intptrLibrary);
                }
                else
                {
                    dlclose(m_intptrLibrary);
                }
                m_intptrLibrary = IntPtr.Zero;
            }
        }

        /// <summary>
        /// The native unpacker of the platform; there is none here, so every package is left to
        /// the caller (NoData).
        /// </summary>
        public OsStatus.OsSts Unpackage(string a_strDirectory, string a_strFile, bool a_blOverwrite, string a_strFilter, bool a_blLog)
        {
            return OsStatus.OsSts.NoData;
        }
        #endregion

        #region Monitor
        public enum MonitorEventType { Init, Created, Changed, Deleted, Renamed }
        public delegate void MonitorEvent(MonitorEventType a_monitoreventtype, string a_strFile);

        /// <summary>
        /// Watches one file: every 100 ms it compares the file's existence, size and time with
        /// what it saw last, and reports Created, Changed or Deleted.
        /// </summary>
        public class Monitor
        {
            private Timer m_timer;
            private MonitorEvent m_monitorevent;
            private string m_strFile;
            private DateTime m_datetimeLast;
            private long m_lLength;
            private bool m_blExists;
            private readonly object m_objectLock = new object();

            public bool Start(MonitorEvent a_monitorevent, string a_strFile, bool a_blInit)
            {
                if ((a_monitorevent == null) || String.IsNullOrEmpty(a_strFile))
                {
                    return false;
                }
                Stop();
                lock (m_objectLock)
                {
                    m_monitorevent = a_monitorevent;
                    m_strFile = PathSet(a_strFile);
                    Look();
                    m_timer = new Timer(Tick, null, 100, 100);
                    if (a_blInit && m_blExists)
                    {
                        ThreadPool.QueueUserWorkItem(o => a_monitorevent(MonitorEventType.Init, m_strFile));
                    }
                }
                return true;
            }

            public void Stop()
            {
                lock (m_objectLock)
                {
                    if (m_timer != null)
                    {
                        m_timer.Dispose();
                        m_timer = null;
                    }
                }
            }

            private void Look()
            {
                FileInfo fileinfo = new FileInfo(m_strFile);
                m_blExists = fileinfo.Exists;
                m_datetimeLast = m_blExists ? fileinfo.LastWriteTimeUtc : DateTime.MinValue;
                m_lLength = m_blExists ? fileinfo.Length : -1;
            }

            private void Tick(object a_object)
            {
                MonitorEventType? monitoreventtype = null;
                lock (m_objectLock)
                {
                    if (m_timer == null)
                    {
                        return;
                    }
                    bool blExisted = m_blExists;
                    DateTime datetimeLast = m_datetimeLast;
                    long lLength = m_lLength;
                    Look();
                    if (!blExisted && m_blExists) monitoreventtype = MonitorEventType.Created;
                    else if (blExisted && !m_blExists) monitoreventtype = MonitorEventType.Deleted;
                    else if (m_blExists && ((datetimeLast != m_datetimeLast) || (lLength != m_lLength))) monitoreventtype = MonitorEventType.Changed;
                }
                if (monitoreventtype != null)
                {
                    m_monitorevent(monitoreventtype.Value, m_strFile);
                }
            }
        }
        #endregion
    }
}
