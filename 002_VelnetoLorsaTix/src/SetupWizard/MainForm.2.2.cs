/*
 * Runs install steps and keeps a running install log for the setup wizard. It restarts the cfgmgr
 * service, copies each drvlet's files, then runs each drvlet's installer. It copies directory
 * trees with age and version checks, and falls back to a replace-on-reboot when a file can't be
 * copied. It runs external installers, registers the uninstaller in Add/Remove Programs, and can
 * dump directory listings to a file. The helpers share the install paths and the recorded wizard
 * error code and error object, and most of them pass their outcome through
 * InstallHelperWizardErrorCode. InstallHelperInit or InstallHelperInitNoInstallLog must run first,
 * because they set the log path and reset the code; InstallHelperEnd runs last.
 */
using System;
using System.Windows.Forms;
using System.Reflection;
using System.Resources;
using Velneto.LorsaTix.Wizard;
using Velneto.LorsaTix.OS;
using System.Collections.Generic;
using Velneto.LorsaTix.SetupWizard.Resources;
using Velneto.LorsaTix.OS.Logging;
using System.Management.Instrumentation;
using System.Management;
using System.Text.RegularExpressions;
using System.ServiceProcess;
using System.IO;
using System.Threading;

namespace Velneto.LorsaTix.SetupWizard
{
    public partial class MainForm : Form
    {
        #region Install End V2

        #endregion

        #region Install Drvlet & Cfgmgr

        // sc restart cfgmr
        private void InstallDrvletCfgMgrRestart()
        {
            // Restarts cfgmgr only after three checks, in this order: the installer stopped it
            // earlier, it was not told to skip the start, and no reboot is pending. Any of these
            // ends the step without setting an error.
            OsLog.WriteDebugMessage("InstallDrvletCfgMgrRestart", 0);

            // if installer did not stop cfgmgr's, then no need to start again
            if (_installdrvletCfgMgrStopped == false)
            {
                InstallHelperLog("cfgmgr is not stopped, so no need to start it",
                    "", "", "", true);
                return;
            }

            // if installer was explicitly told to not start cfgmgr, then skip it.
            if (Program._skipStartCfgMgr)
            {
                InstallHelperLog("skip restart of cfgmgr",
                    "", "", "", true);
                return;
            }

            // The restart goes through the executable named in the Drivers/Cfgmgr/PcFile setup
            // entry; a missing entry sets an Unexpected error instead.
            string filename = _setupHelper.GetItemValue(SetupHelper.Section.Drivers, "Cfgmgr", "PcFile");
            if (string.IsNullOrEmpty(filename))
            {
                // programmer forgot to put entry in ini file?
                InstallHelperLogError("programmer error: cfgmgr filename missing",
                    "", "", "");
                InstallHelperWizardErrorSet(WizardData.WizardError.Codes.Unexpected,
                    Strings.Error_InstallFile, "kacfgmgr", "", "");
                return;
            }


            // if a reboot is pending we should not restart cfgmgr,
            // as we want a clean cfgmgr after reboot
            WizardData.WizardError.Codes code = InstallHelperWizardErrorCodeGet();
            // A reboot already recorded means cfgmgr is left stopped, so that it comes up fresh
            // after the restart.
            switch (code)
            {
                case WizardData.WizardError.Codes.RebootAndReInstall:
                case WizardData.WizardError.Codes.Reboot:
                    InstallHelperLog("skip cfgmgr because user needs to reboot", 
                        "", "", "", true);
                    return;
            }

            int exitCode;
            // Passes true for forceReInstallForReboot and false for returnNoErrorIfReboot;
            // exitCode is not examined here.
            WizardData.WizardError.Codes ret = InstallHelperRunExe(filename, "-os", "restart cfgmr", true, false, out exitCode);
            // Any non-NoError result, including a reboot-type code, is replaced by an
            // InstallStartFailed error that names cfgmgr.
            if ((int)ret != (int)WizardData.WizardError.Codes.NoError)
            {
                InstallHelperWizardErrorSet(WizardData.WizardError.Codes.InstallStartFailed,
                    Strings.Error_InstallStartAppFailed, Strings.Cfgmgr_Name, "", "");
                return;
            }

            return;
        }

        private void InstallDrvletDrvlets()
        {
            OsLog.WriteDebugMessage("InstallDrvletDrvlets", 0);

            // The installer is passed these mode switches, with --silent appended in silent mode;
            // the uninstall form is only written to the log.
            string mode = "--mode=install";
            string uninstall = "--mode=uninstall";
            if (WizardData.Silent)
            {
                mode += " --silent";
                uninstall += " --silent";
            }

            InstallHelperLog("InUse Ignore Dir Files: \"{0}\"",
                _installdrvletInstallPath, "", "", true);

            // Each entry is read as [0] drvlet name, [1] source dir, [2] destination dir, [3]
            // installer path. The first pass copies every drvlet before any installer runs, and it
            // stops at the first failed copy.
            foreach (List<string> list in _installdrvletCopyInfo)
            {
                // _installdrvletStep advances once per drvlet in each of the two passes, so N
                // drvlets advance it by 2N.
                _installdrvletStep++;
                InstallHelperLog("InUse Check: \"{0}\" \"{1}\"",
                    list[2], WizardData.Title, "", true);

                string msg = "copy drvlet: " + list[0];
                WizardData.WizardError.Codes ret = InstallHelperCopyDir(list[1], list[2], msg, true, true);
                if ((int)ret != (int)WizardData.WizardError.Codes.NoError)
                {
                    return;
                }


                InstallHelperLog("Execute Program: {0} {1}",
                    list[3], uninstall, "", true);
            }

            // Even when every copy returned NoError, an error object may already be recorded (for
            // example by InstallHelperWizardErrorSet); in that case no installer is run.
            if (_installhelperWizardError != null)
            {
                return;
            }

            // counter is 1-based so that it equals the list count on the last drvlet.
            int counter = 1;
            foreach (List<string> list in _installdrvletCopyInfo)
            {
                _installdrvletStep++;
                WizardData.WizardError.Codes ret = InstallHelperLog("run drvlet's installer: " + list[0],
                    "", "", "", true);
                if ((int)ret != (int)WizardData.WizardError.Codes.NoError)
                {
                    return;
                }

                // True for every drvlet except the last one, and passed as
                // forceReInstallForReboot. Example: with 3 drvlets, counters 1 and 2 give true and
                // counter 3 gives false.
                bool migrateIsPending = counter < _installdrvletCopyInfo.Count;

                string installParms = mode;
                // Extra command-line arguments are added for the first name in
                // Program._cmdLineDrvletName that matches this drvlet, compared without case.
                // Example: "--mode=install" plus args "-x" becomes "--mode=install -x".
                for (int i = 0; i < Program._cmdLineDrvletName.Count; i++)
                {
                    if (Program._cmdLineDrvletName[i].ToUpperInvariant() == list[0].ToUpperInvariant())
                    {
                        installParms += " " + Program._cmdLineDrvletArgs[i];
                        break;
                    }
                }

                int exitCode;
                // The first installer that returns a non-NoError code stops the loop, and the
                // remaining drvlets are not installed.
                ret = InstallHelperRunExe(list[3], installParms, "drvlet installer", migrateIsPending, false, out exitCode);
                if ((int)ret != (int)WizardData.WizardError.Codes.NoError)
                {
                    return;
                }

                counter++;
            }
        }
        #endregion

        /// <summary>
        /// Writes a listing of dir to outputFolder\outputFile; any exception is only logged, so a
        /// failed dump never stops the install.
        /// </summary>
        protected void InstallHelperDumpDir(bool recursive, string dir, string pattern, string outputFolder, string outputFile)
        {
            try
            {
                // PathSet is applied to the folder before the file name is appended; the resulting
                // file is created or overwritten by the StreamWriter.
                outputFile = OsFile.PathAppend(OsFile.PathSet(outputFolder), outputFile);
                using (StreamWriter sw = new StreamWriter(outputFile))
                {
                    InstallHelperDumpDirInfo(sw, recursive, dir, pattern);
                }
            }
            catch (Exception e)
            {
                OsLog.WriteMessage("Unable to dump directory <" + dir + ">: " + e.Message, 0);
            }
        }

        // returns empty string if key not found
        // assumes key name is followed immediately by equals then value
        // key names cant contain equal signs, and cant be whitespace
        protected string InstallHelperGetIniValueString(string contents, string key, string defaultValue="")
        {
            // find key
            int pos = contents.IndexOf(key + "=", 0);
            // A missing key returns defaultValue. Only the first occurrence of "key=" in contents
            // is used.
            if (pos < 0)
            {
                return defaultValue;
            }

            // find equals sign
            pos = contents.IndexOf("=", pos);
            // This finds the '=' that ends the matched "key=", so pos then points at the first
            // character of the value.
            if (pos <= 0)
            {
                return defaultValue;
            }
            pos++;

            // get the value
            string ret = "";
            // Reads up to CR, LF, NUL or the end of contents. Example: contents "A=1\r\nB=22", key
            // "B" gives "22". A key with nothing after '=' gives "" rather than defaultValue.
            for (; pos < contents.Length && contents[pos] != '\r' && contents[pos] != '\n' && contents[pos] != 0; pos++)
            {
                ret += contents[pos];
            }

            return ret;
        }

        /// <summary>
        /// Sets every install path from installPath and resets the recorded code to NoError. An
        /// empty path nulls all paths and records Unexpected, which turns file logging off.
        /// </summary>
        protected void InstallHelperInit(string installPath)
        {
            if (string.IsNullOrEmpty(installPath))
            {
                _installhelperInstallPath = null;
                _installhelperInstallLog = null;
                _installhelperUnwizardPath = null;
                _installhelperUnwizardExe = null;
                InstallHelperWizardErrorCode(WizardData.WizardError.Codes.Unexpected, null, false, false, true, false);

                OsLog.WriteMessage("invalid log filename", 0);
                return;
            }

            _installhelperInstallPath = installPath;
            _installhelperInstallLog = OsFile.PathAppend(installPath, "install.log");
            _installhelperUnwizardPath = OsFile.PathAppend(_installhelperInstallPath, "unwizard");
            _installhelperUnwizardExe = OsFile.PathAppend(_installhelperUnwizardPath, Helper.NetDirectory);
            _installhelperUnwizardExe = OsFile.PathAppend(_installhelperUnwizardExe, "set_up_unwizard.exe");
            InstallHelperWizardErrorCode(WizardData.WizardError.Codes.NoError, null, false, false, true, false);

            // This banner is the first line written to install.log; InstallHelperLog creates the
            // file and its folder if they are missing.
            InstallHelperLog("***  Installation Started {0}  ***", DateTime.Now.ToString("MM/dd/yyyy HH:mm"), "", "", true);
        }


        /// <summary>
        /// Used when the installer runs without an install folder: with the log path null,
        /// InstallHelperLog only writes to the debug log and returns NoError.
        /// </summary>
        protected void InstallHelperInitNoInstallLog()
        {
            _installhelperInstallPath = null;
            _installhelperInstallLog = null;
            _installhelperUnwizardPath = null;
            _installhelperUnwizardExe = null;
            InstallHelperWizardErrorCode(WizardData.WizardError.Codes.NoError, null, false, false, true, false);

            InstallHelperLog("***  Installation Started {0}  ***", DateTime.Now.ToString("MM/dd/yyyy HH:mm"), "", "", true);
        }


        /// <summary>
        /// Writes the closing log lines, then copies install.log to the location that
        /// OsCfg.GetLogFile gives.
        /// </summary>
        protected void InstallHelperEnd()
        {
            string msg = "";
            // Maps the final code to restart flags: Reboot gives "S", RebootAndReInstall gives "S
            // R", and NoError or any other code gives "N".
            switch (_installhelperWizardErrorCode)
            {
                case WizardData.WizardError.Codes.NoError:
                    msg = "N";
                    break;
                case WizardData.WizardError.Codes.Reboot:
                    msg = "S";
                    break;
                case WizardData.WizardError.Codes.RebootAndReInstall:
                    msg = "S R";
                    break;
                default:
                    msg = "N";
                    break;
            }

            InstallHelperLog("RESTART - " + msg + " (S means yes); R means re-install", "", "", "", true);
            InstallHelperLog("exit code: {0} {1}", ((int)_installhelperWizardErrorCode).ToString(), 
                _installhelperWizardErrorCode.ToString(), "", true);
            InstallHelperLog("{0}  - End of install", DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss"), "", "", true);

            // copy install.log to a "safe" place on the system
            string start = _installhelperInstallLog;
            // The copy is skipped when no install log was set up or the file was never created; a
            // failed copy is only logged.
            if (!string.IsNullOrEmpty(start) && OsFile.Exists(start))
            {
                string end = OsCfg.GetLogFile("install.log", true);
                OsLog.WriteDebugMessage("Copy install.log: <" + start + "> <" + end + ">", 0);
                Thread.Sleep(500);
                if (!OsFile.Copy(start, end, true, false))
                {
                    OsLog.WriteMessage("unable to copy install.log", 0);
                }
            }
        }


        /// <summary>
        /// Copies a tree: files first, then each subdirectory recursively, and it creates dest and
        /// then each subfolder as it goes. msg is logged once at the top, and the final result
        /// passes through InstallHelperWizardErrorCode with the caller's flags.
        /// </summary>
        protected WizardData.WizardError.Codes InstallHelperCopyDir(string source, string dest, string msg,
            bool forceReInstallForReboot, bool returnNoErrorIfReboot)
        {
            // log message
            WizardData.WizardError.Codes ret = WizardData.WizardError.Codes.NoError;
            // A null msg skips the log line; recursive calls pass null, so a whole tree produces
            // only one msg entry.
            if (msg != null)
            {
                ret = InstallHelperLog(msg, "", "", "", true);
                if ((int)ret != (int)WizardData.WizardError.Codes.NoError)
                {
                    return ret;
                }
            }

            // checks bad args
            if (string.IsNullOrEmpty(source) || string.IsNullOrEmpty(dest))
            {
                OsLog.WriteMessage("null parameters not allowed", 0);
                return InstallHelperWizardErrorCode(WizardData.WizardError.Codes.Unexpected, msg, forceReInstallForReboot, returnNoErrorIfReboot);
            }

            // create top level dest dir, if needed
            if (!OsFile.DirectoryExists(dest))
            {
                if (!OsFile.CreateDirectory(dest))
                {
                    OsLog.WriteMessage("unable to create directory: " + dest, 0);
                    return InstallHelperWizardErrorCode(WizardData.WizardError.Codes.Unexpected, msg, forceReInstallForReboot, returnNoErrorIfReboot);
                }
                InstallHelperLog("Made Dir: {0}",
                    dest, "", "", true);
            }

            // handle all files, then all sub dirs
            string nextDest;
            // Each target is dest joined with the last path component of the source entry.
            // Example: source C:\s\a.txt into dest D:\d gives D:\d\a.txt.
            string[] files = Directory.GetFiles(source);
            foreach (string file in files)
            {
                // add last file/dir folder in source to the end of dest
                nextDest = OsFile.PathSet(dest);
                nextDest = OsFile.PathAppend(nextDest, OsFile.PathSplit(file));

                // copy file
                ret = InstallHelperCopyFile(file, nextDest, null, forceReInstallForReboot);
                if ((int)ret != (int)WizardData.WizardError.Codes.NoError)
                {
                    return InstallHelperWizardErrorCode(ret, msg, forceReInstallForReboot, returnNoErrorIfReboot);
                }
            }

            string[] dirs = Directory.GetDirectories(source);
            // Subdirectories always recurse with returnNoErrorIfReboot true. The first non-NoError
            // result ends the copy and is reported with this call's own flags.
            foreach (string dir in dirs)
            {
                // add last file/dir folder in source to the end of dest
                nextDest = OsFile.PathSet(dest);
                nextDest = OsFile.PathAppend(nextDest, OsFile.PathSplit(dir));

                // recursively copy dir
                ret = InstallHelperCopyDir(dir, nextDest, null, forceReInstallForReboot, true);
                if ((int)ret != (int)WizardData.WizardError.Codes.NoError)
                {
                    return InstallHelperWizardErrorCode(ret, msg, forceReInstallForReboot, returnNoErrorIfReboot);
                }
            }

            // The result is worked out from whatever code is recorded at this point, not from a
            // fixed NoError, so a state left by earlier calls carries into the result.
            return InstallHelperWizardErrorCode(_installhelperWizardErrorCode, msg, forceReInstallForReboot, returnNoErrorIfReboot);
        }


        /// <summary>
        /// Copies one file over dest, unless dest exists and the source is older by timestamp or
        /// lower by file version; a skipped copy counts as NoError.
        /// </summary>
        protected WizardData.WizardError.Codes InstallHelperCopyFile(string source, string dest, string msg, 
            bool forceReInstallForReboot, bool returnNoErrorIfReboot=true)
        {
            // checks bad args
            if (string.IsNullOrEmpty(source) || string.IsNullOrEmpty(dest))
            {
                OsLog.WriteMessage("null parameters not allowed", 0);
                return InstallHelperWizardErrorCode(WizardData.WizardError.Codes.Unexpected, msg, forceReInstallForReboot, returnNoErrorIfReboot);
            }

            // see if dest is being overwritten
            string temp = "File Copy: {0}";
            bool failed;
            int compareStatus;
            int compareVersion;
            // Only an existing dest is compared, and the log label becomes "File Overwrite"
            // instead of "File Copy".
            if (OsFile.Exists(dest))
            {
                temp = "File Overwrite: {0}";

                // if source is older, get out w/ no error and just ignore.
                compareStatus = OsFile.CompareTimestamp(source, dest, out failed, 0);
                // If the timestamps can't be read, the result is Unexpected; the version
                // comparison has no failure output and is not checked.
                if (failed)
                {
                    OsLog.WriteMessage("unable to get file information", 0);
                    return InstallHelperWizardErrorCode(WizardData.WizardError.Codes.Unexpected, 
                        msg, forceReInstallForReboot, returnNoErrorIfReboot);
                }

                // if version is older, get out w/ no error and just ignore.
                compareVersion = OsFile.CompareVersion(source, dest);

                // Both comparisons are computed before either test. The timestamp test runs first,
                // so an older source is reported as older even if its version is higher.
                if (compareStatus < 0)
                {
                    OsLog.WriteDebugMessage("do not copy <" + source + "> is older than <" + dest + ">", 0);
                    return InstallHelperWizardErrorCode(WizardData.WizardError.Codes.NoError, 
                        msg, forceReInstallForReboot, returnNoErrorIfReboot);
                }

                if (compareVersion < 0)
                {
                    OsLog.WriteDebugMessage("do not copy <" + source + "> has lower version than <" + dest + ">", 0);
                    return InstallHelperWizardErrorCode(WizardData.WizardError.Codes.NoError, 
                        msg, forceReInstallForReboot, returnNoErrorIfReboot);
                }
            }

            // log file being copied
            WizardData.WizardError.Codes ret = InstallHelperLogPath(temp, dest, false);
            // The log line is written before the copy is tried; make32BitPath is false here, so
            // the path is logged unchanged.
            if ((int)ret != (int)WizardData.WizardError.Codes.NoError)
            {
                return InstallHelperWizardErrorCode(ret, msg, forceReInstallForReboot, returnNoErrorIfReboot);
            }

            // try to copy file
            if (OsFile.Copy(source, dest, true, true))
            {
                return InstallHelperWizardErrorCode(WizardData.WizardError.Codes.NoError, msg, forceReInstallForReboot, returnNoErrorIfReboot);
            }
            else if (!OsFile.RenameOnReboot(source, dest, true))
            {
                return InstallHelperWizardErrorCode(WizardData.WizardError.Codes.Unexpected, msg, forceReInstallForReboot, returnNoErrorIfReboot);
            }
            else
            {
                // Reached only when the direct copy failed but the replace was scheduled for the
                // next boot, so the step reports Reboot rather than failure.
                return InstallHelperWizardErrorCode(WizardData.WizardError.Codes.Reboot, msg, forceReInstallForReboot, returnNoErrorIfReboot);
            }
        }

        /// <summary>
        /// Runs an executable through Helper.RunExe and waits for it to exit. The optional
        /// arguments (codes to skip, the success code, and whether "is older" counts as success)
        /// are forwarded unchanged to RunExe and InstallHelperWizardErrorCode.
        /// </summary>
        protected WizardData.WizardError.Codes InstallHelperRunExe(string filename, string parameters, string msg, 
            bool forceReInstallForReboot, bool returnNoErrorIfReboot, 
            out int exitCode,
            List<int> exitCodesToSkip=null, int exitCodeSuccess=0, bool exitCodeIsOlderIsOk=false)
        {
            // start exe, wait for it to exit
            WizardData.WizardError.Codes code = Helper.RunExe(filename,
                parameters, out exitCode, exitCodesToSkip, exitCodeSuccess, exitCodeIsOlderIsOk);

            // it's ok if we don't know error codes from exe, since
            // we didnt write some drvlet or setup exe.
            if (!Enum.IsDefined(typeof(WizardData.WizardError.Codes), exitCode))
            {
                // An exit code that is not a WizardError code is only logged and does not change
                // code; third-party installers have their own exit codes.
                InstallHelperLog("exe exit code not known: " + exitCode.ToString(), 
                    "", "", "", true);
            }

            // The sixth argument is exitCodeIsOlderIsOk, passed after an explicit false for the
            // fifth.
            return InstallHelperWizardErrorCode(code, msg, forceReInstallForReboot, returnNoErrorIfReboot, false,
                exitCodeIsOlderIsOk);
        }


        /// <summary>
        /// Copies the uninstaller files into the unwizard folder, then writes the Add/Remove
        /// Programs entry under HKLM. It needs InstallHelperInit to have set the paths and needs
        /// the WizardData title, version, publisher and URLs to be filled in.
        /// </summary>
        protected WizardData.WizardError.Codes InstallHelperUninstaller(string displayIcon,
            bool forceReInstallForReboot = true)
        {
            string msg = "copy uninstaller";

            // destinations for uninstaller files are created in here, so dir wont already
            // exist, so dont test for existence
            if (string.IsNullOrEmpty(_installhelperInstallPath)
                || string.IsNullOrEmpty(_installhelperInstallLog) || string.IsNullOrEmpty(_installhelperUnwizardExe)
                || string.IsNullOrEmpty(WizardData.Title) || string.IsNullOrEmpty(WizardData.TitleRegistry)
                || string.IsNullOrEmpty(WizardData.Version) || string.IsNullOrEmpty(WizardData.Publisher)
                || string.IsNullOrEmpty(WizardData.PublisherUrl) || string.IsNullOrEmpty(WizardData.SupportUrl))
            {
                OsLog.WriteMessage("invalid parameters", 0);
                return InstallHelperWizardErrorCode(WizardData.WizardError.Codes.Unexpected, msg, forceReInstallForReboot, false);
            }

            // Helper.UninstallerDirectory is the source of the uninstaller files, so it must exist
            // before anything is copied.
            if (!OsFile.DirectoryExists(Helper.UninstallerDirectory))
            {
                OsLog.WriteMessage("invalid parameters", 0);
                return InstallHelperWizardErrorCode(WizardData.WizardError.Codes.Unexpected, msg, forceReInstallForReboot, false);
            }

            // copy uninstaller
            WizardData.WizardError.Codes ret = InstallHelperCopyDir(Helper.UninstallerDirectory,
                _installhelperUnwizardPath, msg, forceReInstallForReboot, true);
            // The copy uses returnNoErrorIfReboot true, so a non-NoError result stops the step
            // before any registry change is made.
            if ((int)ret != (int)WizardData.WizardError.Codes.NoError)
            {
                return ret;
            }


            // make the uninstall entry
            string uninstallString = "\"" + _installhelperUnwizardExe + "\" -uil \"" + _installhelperInstallLog + "\"";
            uninstallString += " -64";

            // write the specific key in add/remove control panel
            string keyApp = "kadrvlet " + WizardData.TitleRegistry;
            // The entry's subkey name is "kadrvlet " followed by WizardData.TitleRegistry;
            // CreateSubKey opens the key if it already exists.
            string key = @"Software\Microsoft\Windows\CurrentVersion\Uninstall\" + keyApp;
            Microsoft.Win32.RegistryKey regKey;
            try
            {
                // create and open key
                regKey = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(key,
                    Microsoft.Win32.RegistryKeyPermissionCheck.ReadWriteSubTree);

                // A null key and an exception both give InstallRegUpdateFail.
                if (regKey == null)
                {
                    InstallHelperLogError("unable to create uninstall entry: {0}", key, "", "");
                    return InstallHelperWizardErrorCode(WizardData.WizardError.Codes.InstallRegUpdateFail,
                        msg, forceReInstallForReboot, true);
                }
            }
            catch (Exception e)
            {
                InstallHelperLogError("unable to create uninstall entry: {0}", key, "", "");
                OsLog.WriteMessage("exception: " + e.Message, 0);
                return InstallHelperWizardErrorCode(WizardData.WizardError.Codes.InstallRegUpdateFail, msg, forceReInstallForReboot, true);
            }
 

            // set vals
            ret = InstallHelperRegSetValue(regKey, "DisplayName", WizardData.Title);
            // Values are written in a chain: after the first failure, the later values are skipped
            // and ret keeps that failure.
            if ((int)ret == (int)WizardData.WizardError.Codes.NoError)
            {
                ret = InstallHelperRegSetValue(regKey, "DisplayVersion", WizardData.Version);
            }

            // DisplayIcon is optional; an empty displayIcon skips it without affecting ret.
            if ((int)ret == (int)WizardData.WizardError.Codes.NoError && !string.IsNullOrEmpty(displayIcon))
            {
                ret = InstallHelperRegSetValue(regKey, "DisplayIcon", displayIcon);
            }

            if ((int)ret == (int)WizardData.WizardError.Codes.NoError)
            {
                ret = InstallHelperRegSetValue(regKey, "UninstallString", uninstallString);
            }

            if ((int)ret == (int)WizardData.WizardError.Codes.NoError)
            {
                ret = InstallHelperRegSetValue(regKey, "Publisher", WizardData.Publisher);
            }

            if ((int)ret == (int)WizardData.WizardError.Codes.NoError)
            {
                ret = InstallHelperRegSetValue(regKey, "URLInfoAbout", WizardData.PublisherUrl);
            }

            if ((int)ret == (int)WizardData.WizardError.Codes.NoError)
            {
                ret = InstallHelperRegSetValue(regKey, "HelpLink", WizardData.SupportUrl);
            }

            // The key is closed whether or not a value write failed.
            regKey.Close();

            return InstallHelperWizardErrorCode(ret, msg, forceReInstallForReboot, true);
        }


        /// <summary>
        /// Unlike InstallHelperInit, this requires a log path and fails with InstallLogUpdateFail
        /// when none is set.
        /// </summary>
        protected WizardData.WizardError.Codes InstallHelperLogStart()
        {
            // init log file
            if (string.IsNullOrEmpty(_installhelperInstallLog))
            {
                OsLog.WriteMessage("invalid log filename", 0);
                return InstallHelperWizardErrorCode(WizardData.WizardError.Codes.InstallLogUpdateFail);
            }

            WizardData.WizardError.Codes ret = InstallHelperLog("***  Installation Started {0}  ***", DateTime.Now.ToString("MM/dd/yyyy HH:mm"));
            if ((int)ret != (int)WizardData.WizardError.Codes.NoError)
            {
                return ret;
            }

            return InstallHelperWizardErrorCode(WizardData.WizardError.Codes.NoError);
        }


        /// <summary>
        /// Formats the message with up to three "{n}" placeholders and writes it to the debug log
        /// if logMsg is set. It then appends it to install.log, creating the log's folder and file
        /// first if needed. Every outcome passes through InstallHelperWizardErrorCode.
        /// </summary>
        protected WizardData.WizardError.Codes InstallHelperLog(string format, 
            string arg0 = "", string arg1 = "", string arg2 = "", bool logMsg = true)
        {
            // checks bad params
            if (format == null)
            {
                OsLog.WriteMessage("null parameters not allowed", 0);
                return InstallHelperWizardErrorCode(WizardData.WizardError.Codes.InstallLogUpdateFail, null);
            }

            // Null arguments become empty strings so that string.Format always gets three values;
            // only a null format counts as a failure.
            if (arg0 == null)
            {
                arg0 = "";
            }

            if (arg1 == null)
            {
                arg1 = "";
            }

            if (arg2 == null)
            {
                arg2 = "";
            }

            // The format string must hold no placeholder above {2}.
            string toLog = string.Format(format, arg0, arg1, arg2);
            if (logMsg)
            {
                OsLog.WriteDebugMessage(toLog, 0);
            }

            // this sets log to empty strings if we arent installing, just executing installer
            if (string.IsNullOrEmpty(_installhelperInstallLog))
            {
                // With no install log set, the debug-log write above is the only output, and the
                // call still counts as success.
                return InstallHelperWizardErrorCode(WizardData.WizardError.Codes.NoError);
            }

            // log message, create file if needed
            List<string> mkDirs = new List<string>();
            // The check is made on every call, so a log file deleted during the install is created
            // again.
            if (!OsFile.Exists(_installhelperInstallLog))
            {
                string dir = OsFile.PathBase(_installhelperInstallLog, true);
                if (!OsFile.DirectoryExists(dir))
                {
                    // The missing folders are collected before CreateDirectory makes them, because
                    // afterwards they would all exist.
                    mkDirs = InstallHelperUncreatedDirs(dir);

                    if (!OsFile.CreateDirectory(dir))
                    {
                        OsLog.WriteMessage("unable to create install folder for: " + _installhelperInstallLog, 0);
                        return InstallHelperWizardErrorCode(WizardData.WizardError.Codes.InstallLogUpdateFail, null);
                    }
                }

                // The folder exists at this point; 500 is passed to Create in the same position as
                // the retry count used for WriteAppend.
                if (!OsFile.Create(_installhelperInstallLog, true, false, 500))
                {
                    OsLog.WriteMessage("unable to create install log file: " + _installhelperInstallLog, 0);
                    return InstallHelperWizardErrorCode(WizardData.WizardError.Codes.InstallLogUpdateFail, null);
                }
            }

            // Passes 500 as the retry count for each append.
            const int RETRIES = 500;
            if (!OsFile.WriteAppend(_installhelperInstallLog, toLog + "\r\n", null, true, false, RETRIES))
            {
                OsLog.WriteMessage("unable to write to install log file: " + _installhelperInstallLog, 0);
                return InstallHelperWizardErrorCode(WizardData.WizardError.Codes.InstallLogUpdateFail, null);
            }

            // The "Made Dir" lines are appended after the message that caused the folders to be
            // created.
            foreach (string mkDir in mkDirs)
            {
                string msg = String.Format("Made Dir: {0}\r\n", mkDir);
                if (!OsFile.WriteAppend(_installhelperInstallLog, msg, null, true, false, RETRIES))
                {
                    OsLog.WriteMessage("unable to write to install log file: " + _installhelperInstallLog, 0);
                    return InstallHelperWizardErrorCode(WizardData.WizardError.Codes.InstallLogUpdateFail, null);
                }
            }
           
            return InstallHelperWizardErrorCode(WizardData.WizardError.Codes.NoError);
        }

        // determine the uncreated list of dirs for the given log file
        protected List<string> InstallHelperUncreatedDirs(string dir)
        {
            List<string> ret = new List<string>();

            // Walks up from dir, collecting each missing folder, until it reaches an existing
            // folder or one that OsFile.IsDirectorySpecial flags.
            while (!OsFile.DirectoryExists(dir))
            {
                if (OsFile.IsDirectorySpecial(dir))
                {
                    break;
                }

                ret.Add(dir);

                // up one dir for next check
                dir = OsFile.PathBase(dir, true);
            }

            // order mkdir's in shortest to longest
            ret.Reverse();

            // Reversed so that parents come first. Example: if only C:\A exists, C:\A\B\C gives
            // [C:\A\B, C:\A\B\C].
            return ret;
        }

        /// <summary>
        /// The "ERROR - " line goes to the general log here, and to install.log with logMsg false
        /// so that it is not also written to the debug log.
        /// </summary>
        protected WizardData.WizardError.Codes InstallHelperLogError(string format,
            string arg0 = "", string arg1 = "", string arg2 = "")
        {
            format = "ERROR - " + format;
            OsLog.WriteMessage(String.Format(format, arg0, arg1, arg2), 0);
            return InstallHelperLog(format, arg0, arg1, arg2, false);
        }

        /// <summary>
        /// Logs a path with the format's {0}; only when make32BitPath is true on a 64-bit OS are
        /// the system folder names rewritten first.
        /// </summary>
        protected WizardData.WizardError.Codes InstallHelperLogPath(string format, string path, bool make32BitPath = false)
        {
            // 64 bit os scan translate to 32 bit very easily.
            if (!string.IsNullOrEmpty(path) && OsCfg.IsOs64bit() && make32BitPath)
            {
                // This code was added so that we can measure registry changes on a 64 bit install.
                // By default, 64 bit installations will write to \Windows\System32\14003R.DLL
                // (even though it actually is redirected by the OS to \Windows\SysWOW64\14003R.DLL)
                // We replace it ourselves to avoid such confusion
                path = Regex.Replace(path, "System32", "sysnative", RegexOptions.IgnoreCase);
                // The order matters: System32 becomes sysnative first, so the system32 produced
                // here is not turned back. Example: C:\Windows\SysWOW64\x.dll logs as
                // C:\Windows\system32\x.dll.
                path = Regex.Replace(path, "SysWOW64", "system32", RegexOptions.IgnoreCase);
            }

            return InstallHelperLog(format, path);
        }

        protected WizardData.WizardError InstallHelperWizardErrorGet()
        {
            return _installhelperWizardError;
        }

        protected WizardData.WizardError.Codes InstallHelperWizardErrorCodeGet()
        {
            return _installhelperWizardErrorCode;
        }

        /// <summary>
        /// Records code through InstallHelperWizardErrorCode, then builds the user-facing error
        /// from format and its arguments.
        /// </summary>
        protected void InstallHelperWizardErrorSet(WizardData.WizardError.Codes code, string format,
            string arg0 = "", string arg1 = "", string arg2 = "")
        {
            InstallHelperWizardErrorCode(code);
            // The error object is replaced only if the recorded code now equals code; otherwise
            // the existing error object stays.
            if (code == _installhelperWizardErrorCode)
            {
                _installhelperWizardError = new WizardData.WizardError(code, format, arg0, arg1, arg2);
            }
        }

        #region Dump Helpers

        /// <summary>
        /// Appends a listing of dir to sw: a header, then one line per matching subdirectory, then
        /// one line per matching file. With recursive set, it then lists each matching subdirectory
        /// the same way.
        /// </summary>
        private void InstallHelperDumpDirInfo(StreamWriter sw, bool recursive, string dir, string pattern)
        {
            // dump dir
            sw.WriteLine("");
            sw.WriteLine("");
            sw.WriteLine("");
            sw.WriteLine("Directory " + dir);
            sw.WriteLine("");
            // A missing directory leaves only its header in the output.
            if (!Directory.Exists(dir))
            {
                OsLog.WriteDebugMessage("Directory does not exist, so nothing to dump: " + dir,
                    0);
                return;
            }
            DirectoryInfo mydir = new DirectoryInfo(dir);


            // dump files
            DirectoryInfo[] mydirs = mydir.GetDirectories(pattern);
            // pattern filters both subdirectories and files at this level.
            FileInfo[] myfiles = mydir.GetFiles(pattern);

            DateTime time;
            foreach (DirectoryInfo info in mydirs)
            {
                time = info.CreationTime;
                string temp = time.ToString("MM/dd/yyyy hh:mm:ss.fff tt   ");

                // Each line holds the creation time in 12-hour form with milliseconds, then three
                // flag columns (r read-only, h hidden, s system), each a space when the flag is
                // clear.
                temp += (info.Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly ? "r" : " ";
                temp += (info.Attributes & FileAttributes.Hidden) == FileAttributes.Hidden ? "h" : " ";
                temp += (info.Attributes & FileAttributes.System) == FileAttributes.System ? "s" : " "; 

                // Directories show <DIR> right-aligned in the same 15-character column that files
                // use for their size.
                temp += ("<DIR>").PadLeft(15);
                temp += " " + info.Name;
                sw.WriteLine(temp);
            }


            foreach (FileInfo info in myfiles)
            {
                time = info.CreationTime;
                string temp = time.ToString("MM/dd/yyyy hh:mm:ss.fff tt   ");

                temp += (info.Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly ? "r" : " ";
                temp += (info.Attributes & FileAttributes.Hidden) == FileAttributes.Hidden ? "h" : " ";
                temp += (info.Attributes & FileAttributes.System) == FileAttributes.System ? "s" : " ";

                // Size with digit grouping in the current culture. Example: 1234567 bytes shows as
                // "1,234,567" in an English culture, padded to 15 characters.
                temp += info.Length.ToString("N0").PadLeft(15);
                temp += " " + info.Name;
                sw.WriteLine(temp);
            }

            // Only subdirectories that matched pattern are entered, and everything below them is
            // listed with "*".
            if (recursive)
            {
                foreach (DirectoryInfo info in mydirs)
                {
                    InstallHelperDumpDirInfo(sw, recursive, info.FullName, "*");
                }
            }
        }
        #endregion
    }
}
