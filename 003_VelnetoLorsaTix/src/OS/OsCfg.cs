using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Xml;
using Microsoft.Win32;
using Velneto.LorsaTix.OS.Logging;

namespace Velneto.LorsaTix.OS
{
    /// <summary>
    /// Ordered from the least to the most trusted.
    /// </summary>
    public enum ProcessIntegrityLevel { Untrusted, Low, MediumRestricted, Medium, High, System }

    /// <summary>
    /// The configuration of the OS layer: the platform, the folders, const.ini and the services
    /// (the log) that every program starts and stops.
    /// Off Windows the folders that only Windows has resolve under one root folder, which the
    /// environment variable LORSATIX_ROOT names (default: ~/.local/share/lorsatix).
    /// </summary>
    public static class OsCfg
    {
        public const string ROOT_VARIABLE = "LORSATIX_ROOT";
        public const string DRIVER_DEBUG_VARIABLE = "KDS_DEBUGDRIVER";

        [Flags]
        public enum EOSCFGUSEUSERSFOLDER { NOTCONFIGURED = 0, CONFIGURED = 1 }
        public enum EOSCFGUSELOCALORROAMING { ROAMING, LOCAL }

        public static class Brand
        {
            public const string CompanyName = "Velneto";
            public const string CompanyNameShort = "Velneto";
            public const string ScannerServiceName = "VelnetoScannerService";
            public const string SvtTitle = "Velneto Scan Validation Tool";
            public const string DefaultLanguageIso = "";
        }

        private static OsFile.Monitor ms_monitorConstIni;

        #region Platform
        public static bool IsWindows() { return Environment.OSVersion.Platform == PlatformID.Win32NT; }
        public static bool IsMacOsX() { return (Environment.OSVersion.Platform == PlatformID.MacOSX) || (!IsWindows() && Directory.Exists("/System/Library/CoreServices")); }
        public static bool IsLinux() { return !IsWindows() && !IsMacOsX(); }
        public static bool IsOs64bit() { return Environment.Is64BitOperatingSystem; }
        private static bool IsWindowsVersion(int a_iMajor, int a_iMinor)
        {
            return IsWindows() && (Environment.OSVersion.Version >= new Version(a_iMajor, a_iMinor));
        }
        public static bool IsWindowsXp() { return IsWindows() && (Environment.OSVersion.Version.Major == 5); }
        public static bool IsWindowsVista() { return IsWindowsVersion(6, 0); }
        public static bool IsWindows7() { return IsWindowsVersion(6, 1); }
        public static bool IsWindows10() { return IsWindowsVersion(10, 0); }

        /// <summary>
        /// Windows reports 6.2 to programs that have no manifest for 10; the registry does not.
        /// </summary>
        public static bool IsWindows10ForReal()
        {
            return IsWindows() && (Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion", "CurrentMajorVersionNumber", 0) as int? >= 10);
        }

        public static bool PcIsServerSystem()
        {
            return IsWindows() && ((Registry.GetValue(@"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Control\ProductOptions", "ProductType", "WinNT") as string) != "WinNT");
        }

        public static ProcessIntegrityLevel GetProcessIntegrity()
        {
            return ProcessIntegrityLevel.Medium;
        }
        #endregion

        #region Folders
        /// <summary>
        /// The root under which the folders that only Windows has are laid off Windows.
        /// </summary>
        public static string GetRoot()
        {
            string strRoot = Environment.GetEnvironmentVariable(ROOT_VARIABLE);
            if (String.IsNullOrEmpty(strRoot))
            {
                strRoot = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "lorsatix");
            }
            return strRoot;
        }

        public static string GetSpecialFolder(Environment.SpecialFolder a_specialfolder)
        {
            string strFolder = Environment.GetFolderPath(a_specialfolder);
            if (IsWindows())
            {
                return strFolder;
            }
            if (String.IsNullOrEmpty(strFolder) || (a_specialfolder == Environment.SpecialFolder.CommonApplicationData) || !strFolder.StartsWith(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile)))
            {
                strFolder = Path.Combine(GetRoot(), a_specialfolder.ToString());
            }
            return strFolder;
        }

        public static string GetRootCommonDirectory()
        {
            return OsFile.PathAppend(GetSpecialFolder(Environment.SpecialFolder.CommonApplicationData), Brand.CompanyNameShort.ToLowerInvariant() + "/common");
        }

        public static string GetLegacyRootCommonDirectory()
        {
            return OsFile.PathAppend(GetSpecialFolder(Environment.SpecialFolder.CommonApplicationData), "kds_" + Brand.CompanyNameShort.ToLowerInvariant() + "/common");
        }

        public static string GetLogDirectory()
        {
            return OsFile.PathAppend(GetRootCommonDirectory(), "log");
        }

        public static string GetLogFile(string a_strName, bool a_blCreateDirectory = false)
        {
            if (a_blCreateDirectory)
            {
                OsFile.CreateDirectory(GetLogDirectory());
            }
            return OsFile.PathAppend(GetLogDirectory(), a_strName);
        }

        /// <summary>
        /// The path of a file beside the program, or of the program itself for "".
        /// </summary>
        public static string GetApp(string a_strName)
        {
            Assembly assembly = Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();
            return String.IsNullOrEmpty(a_strName) ? assembly.Location : OsFile.PathAppend(Path.GetDirectoryName(assembly.Location), a_strName);
        }

        public static string GetEnv(string a_strName)
        {
            return Environment.GetEnvironmentVariable(a_strName) ?? "";
        }
        #endregion

        #region const.ini
        public static string GetConstIniFile()
        {
            return OsFile.PathAppend(GetRootCommonDirectory(), "const.ini");
        }

        /// <summary>
        /// A value of const.ini, which holds key=value lines.
        /// </summary>
        public static string GetConstIni(string a_strKey, string a_strDefault)
        {
            try
            {
                if (File.Exists(GetConstIniFile()))
                {
                    foreach (string strLine in File.ReadAllLines(GetConstIniFile()))
                    {
                        int iEquals = strLine.IndexOf('=');
                        if ((iEquals > 0) && (strLine.Substring(0, iEquals).Trim().Equals(a_strKey, StringComparison.OrdinalIgnoreCase)))
                        {
                            return strLine.Substring(iEquals + 1).Trim();
                        }
                    }
                }
            }
            catch (IOException exception)
            {
                OsLog.WriteMessage("const.ini not read: " + exception.Message);
            }
            return a_strDefault;
        }

        /// <summary>
        /// Calls a_action with a message each time const.ini is made, changed or removed.
        /// </summary>
        public static void ConstIniMonitor(Action<string> a_action)
        {
            OsFile.CreateDirectory(GetRootCommonDirectory());
            if (ms_monitorConstIni != null)
            {
                ms_monitorConstIni.Stop(); // one monitor: a new registration replaces the last one
            }
            OsFile.Monitor monitor = new OsFile.Monitor();
            monitor.Start((type, file) => { if (type != OsFile.MonitorEventType.Init) a_action(type + " " + file); }, GetConstIniFile(), false);
            ms_monitorConstIni = monitor;
        }

        /// <summary>
        /// The users folder mode: configured by const.ini's usersfolder (local or roaming).
        /// </summary>
        public static EOSCFGUSEUSERSFOLDER UseUsersFolder(bool a_blService)
        {
            EOSCFGUSELOCALORROAMING runmode;
            return UseUsersFolder(a_blService, out runmode);
        }

        public static EOSCFGUSEUSERSFOLDER UseUsersFolder(bool a_blService, out EOSCFGUSELOCALORROAMING a_runmode)
        {
            string strMode = GetConstIni("usersfolder", "").ToLowerInvariant();
            a_runmode = (strMode == "roaming") ? EOSCFGUSELOCALORROAMING.ROAMING : EOSCFGUSELOCALORROAMING.LOCAL;
            return ((strMode == "local") || (strMode == "roaming")) ? EOSCFGUSEUSERSFOLDER.CONFIGURED : EOSCFGUSEUSERSFOLDER.NOTCONFIGURED;
        }

        public static bool ForceNoDpiAware()
        {
            return GetConstIni("nodpiaware", "0") == "1";
        }

        public static Font OverrideFont(Font a_font)
        {
            return a_font;
        }

        /// <summary>
        /// Hands the driver the debug timeout that a test asks for, through its environment.
        /// </summary>
        public static void SetDebugSettingsDrvEnv(int a_iTimeout)
        {
            Environment.SetEnvironmentVariable(DRIVER_DEBUG_VARIABLE, a_iTimeout.ToString());
        }

        public static void ResetDebugSettingsDrvEnv()
        {
            Environment.SetEnvironmentVariable(DRIVER_DEBUG_VARIABLE, null);
        }
        #endregion

        /// <summary>
        /// The inner XML of the first a_strTag element of a_strContent, "" when there is none.
        /// </summary>
        public static string XmlGetContent(string a_strContent, string a_strTag)
        {
            if (String.IsNullOrEmpty(a_strContent))
            {
                return "";
            }
            int iStart = a_strContent.IndexOf("<" + a_strTag + ">");
            int iLength = a_strTag.Length + 2;
            if (iStart < 0)
            {
                iStart = a_strContent.IndexOf("<" + a_strTag + " ");
                iLength = (iStart < 0) ? 0 : a_strContent.IndexOf('>', iStart) - iStart + 1;
            }
            int iEnd = a_strContent.IndexOf("</" + a_strTag + ">", Math.Max(0, iStart));
            if ((iStart < 0) || (iEnd < 0))
            {
                return "";
            }
            return a_strContent.Substring(iStart + iLength, iEnd - iStart - iLength);
        }

        /// <summary>
        /// Starts the services of the OS layer from &lt;arguments&gt;&lt;uniquename/&gt;&lt;entity/&gt;&lt;loglevel/&gt;&lt;/arguments&gt;:
        /// the log &lt;logdir&gt;/&lt;uniquename&gt;.log at that level.
        /// </summary>
        public static void OsServicesStart(string a_strArguments)
        {
            string strUniqueName = XmlGetContent(a_strArguments, "uniquename");
            int iLogLevel;
            Int32.TryParse(XmlGetContent(a_strArguments, "loglevel"), out iLogLevel);
            if (GetEnv("KDS_DEBUG") != "")
            {
                Int32.TryParse(GetEnv("KDS_DEBUG"), out iLogLevel); // KDS_DEBUG, when set, overrides the level (SolroDor's startup trace sets it)
            }
            OsLog.Open(GetLogFile((String.IsNullOrEmpty(strUniqueName) ? "lorsatix" : strUniqueName) + ".log", true), XmlGetContent(a_strArguments, "entity"), iLogLevel);
            OsLog.WriteMessage("services started: " + strUniqueName);
        }

        public static void OsServicesStop()
        {
            if (ms_monitorConstIni != null)
            {
                ms_monitorConstIni.Stop();
                ms_monitorConstIni = null;
            }
            OsLog.WriteMessage("services stopped");
            OsLog.Close();
        }
    }
}
