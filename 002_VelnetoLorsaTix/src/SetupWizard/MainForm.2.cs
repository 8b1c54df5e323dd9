/*
 * Installs the drvlet packages and the uninstaller, and keeps one shared error code and one
 * install log along the way. InstallHelperInit or InstallHelperInitNoInstallLog must run first:
 * they set the install-log and uninstaller paths and reset the shared error code, and every later
 * helper reads both. InstallDrvletDrvlets copies every package, then runs each package's
 * installer. InstallDrvletCfgMgrRestart runs the configuration manager's restart, and
 * InstallHelperUninstaller copies the uninstaller and writes its registry entry. Each step returns
 * through InstallHelperWizardErrorCode, so reboot and failure states build up in
 * _installhelperWizardErrorCode. InstallHelperEnd writes the closing lines and copies install.log
 * to the log folder.
 */
using System;
using System.IO;

namespace Velneto.LorsaTix.SetupWizard {
    public partial class MainForm : System.Windows.Forms.Form {
        /// <summary>
        /// Restarts the configuration manager only when it was stopped earlier, restarting was not
        /// suppressed on the command line, and no reboot is pending. The guards run in that order,
        /// so a skipped restart is logged and never becomes an error.
        /// </summary>
        void InstallDrvletCfgMgrRestart() {
            OS.Logging.OsLog.WriteDebugMessage("InstallDrvletCfgMgrRestart");

            // _installdrvletCfgMgrStopped is set outside this method; when it is false, nothing
            // was stopped, so there is nothing to start again.
            if(!_installdrvletCfgMgrStopped) {
                InstallHelperLog("cfgmgr is not stopped, so no need to start it");
                return;
            }

            if(Program._skipStartCfgMgr) {
                InstallHelperLog("skip restart of cfgmgr");
                return;
            }

            // The executable comes from the Drivers section's "Cfgmgr" item, field "PcFile", of
            // the setup data.
            string cfgmgr = _setupHelper.GetItemValue(Wizard.SetupHelper.Section.Drivers, "Cfgmgr", "PcFile");

            // A missing entry is a setup-data fault rather than a run-time failure, so it records
            // Unexpected with the generic install-file message.
            if(string.IsNullOrEmpty(cfgmgr)) {
                InstallHelperLogError("programmer error: cfgmgr filename missing");
                InstallHelperWizardErrorSet(
                  Wizard.WizardData.WizardError.Codes.Unexpected,
                  Resources.Strings.Error_InstallFile,
                  "kacfgmgr"
                );
                return;
            }

            // When the shared code already asks for a reboot, the restart is skipped, because the
            // configuration manager will start again after the reboot anyway.
            Wizard.WizardData.WizardError.Codes wizState = InstallHelperWizardErrorCodeGet();
            if(    Wizard.WizardData.WizardError.Codes.RebootAndReInstall    == wizState
                || Wizard.WizardData.WizardError.Codes.Reboot                == wizState)
            {
                InstallHelperLog(
                  "skip cfgmgr because user needs to reboot"
                );
                return;
            }


            int exitCode;
            // The restart is passed true for forceReInstallForReboot and false for
            // returnNoErrorIfReboot, so a reboot result is reported as a reboot and not hidden.
            Wizard.WizardData.WizardError.Codes code = InstallHelperRunExe(
              cfgmgr,
              "-os",
              "restart cfgmr",
              true,
              false,
              out exitCode
            );

            // Any result other than NoError, including a reboot, is replaced with
            // InstallStartFailed and the localized start-failed message naming the configuration
            // manager.
            if(code != Wizard.WizardData.WizardError.Codes.NoError) {
                InstallHelperWizardErrorSet(
                  Wizard.WizardData.WizardError.Codes.InstallStartFailed,
                  Resources.Strings.Error_InstallStartAppFailed,
                  Resources.Strings.Cfgmgr_Name
                );
                return;
            }
        }

        /// <summary>
        /// Works in two passes over _installdrvletCopyInfo. Each entry is read as [0] name, [1]
        /// source folder, [2] target folder and [3] installer executable. All packages are copied
        /// before any installer runs, so an installer never sees a half-copied set. The first
        /// failing step ends the method; its error has already been recorded.
        /// </summary>
        void InstallDrvletDrvlets() {
            OS.Logging.OsLog.WriteDebugMessage("InstallDrvletDrvlets");

            // In silent mode both command lines get "--silent", so the package installers show no
            // UI either.
            string installArgs = "--mode=install";
            string uninstallArgs = "--mode=uninstall";
            if(Wizard.WizardData.Silent) {
                installArgs += " --silent";
                uninstallArgs += " --silent";
            }

            InstallHelperLog("InUse Ignore Dir Files: \"{0}\"", _installdrvletInstallPath);

            // First pass: copy each package folder. Both loops advance _installdrvletStep, so a
            // full run adds two steps per package.
            foreach(System.Collections.Generic.List<string> lst in _installdrvletCopyInfo) {
                _installdrvletStep++;

                InstallHelperLog("InUse Check: \"{0}\" \"{1}\"",
                  lst[2],
                  Wizard.WizardData.Title
                );

                // The copy passes forceReInstallForReboot, returnNoErrorIfReboot and forceCopy all
                // as true, so files are always overwritten and a file that is in use is left to a
                // reboot without stopping the loop.
                string copyMsg = "copy drvlet: " + lst[0];
                Wizard.WizardData.WizardError.Codes code = InstallHelperCopyDir(
                  lst[1],
                  lst[2],
                  copyMsg,
                  true,
                  true,
                  true
                );
                if(code != Wizard.WizardData.WizardError.Codes.NoError) {
                    return;  //error message already generated
                }

                // Only writes the uninstall command line to the log; nothing is run in this pass.
                InstallHelperLog(
                    "Execute Program: {0} {1}",
                    lst[3],
                    uninstallArgs
                );
            }

            // Stops before any installer runs if an error object has been recorded, for example
            // through InstallHelperWizardErrorSet.
            if(InstallHelperWizardErrorGet() != null) {
                return;
            }

            // i counts packages from 1, so the last one can be told apart in the loop below.
            int i = 1;
            foreach(System.Collections.Generic.List<string> lst in _installdrvletCopyInfo) {
                _installdrvletStep++;

                Wizard.WizardData.WizardError.Codes code = InstallHelperLog(
                    "run drvlet's installer: " + lst[0]
                );
                if(code != Wizard.WizardData.WizardError.Codes.NoError) {
                    return;  //error message already generated
                }

                // Every package except the last runs with forceReInstallForReboot true. With three
                // packages, i = 1 and 2 give true, and i = 3 gives false.
                bool doReboot = i < _installdrvletCopyInfo.Count;
                string tmpArgs = installArgs;

                //append drvlet's specific command line arguments...
                int j;
                // _cmdLineDrvletName and _cmdLineDrvletArgs are parallel lists. The first name
                // that matches the package name, ignoring case, adds its arguments; for example, a
                // name "ScanA" with args "--x=1" turns "--mode=install" into "--mode=install
                // --x=1".
                for(j = 0; j < Program._cmdLineDrvletName.Count; j++) {
                    if(   Program._cmdLineDrvletName[j].ToUpperInvariant()
                       == lst[0].ToUpperInvariant())
                    {
                        tmpArgs += " " + Program._cmdLineDrvletArgs[j];
                        break;
                    }
                }

                int exitCode;
                // The installer runs with returnNoErrorIfReboot false, so a reboot result ends the
                // loop and later packages are not installed in this run.
                code = InstallHelperRunExe(
                  lst[3],
                  tmpArgs,
                  "drvlet installer",
                  doReboot,
                  false,
                  out exitCode
                );
                if(code != Wizard.WizardData.WizardError.Codes.NoError) {
                    return;  //error message already generated
                }

                ++i;
            }
        }

        /// <summary>
        /// dumps the directory info to outputFile at outputFolder.
        /// </summary>
        /// <param name="recursive">recurse into the subdirs</param>
        /// <param name="dir">the directory to list</param>
        /// <param name="pattern">a search pattern used to list only the desired files</param>
        /// <param name="outputFile">where to append the output, should be something like installer.log</param>
        protected void InstallHelperDumpDir(
                            bool     recursive,
                            string   dir,
                            string   pattern,
                            string   outputFolder,
                            string   outputFile)
        {
            // Any exception, including one raised while listing folders in
            // InstallHelperDumpDirInfo, is caught and logged, so a failed dump never breaks the
            // install.
            try {
                // The output path is outputFile joined to outputFolder after PathSet has been
                // applied to the folder.
                outputFile = OS.OsFile.PathAppend(
                  OS.OsFile.PathSet(outputFolder),
                  outputFile
                );

                // new StreamWriter(path, true) creates the file, or appends to an existing one, so
                // each call adds to earlier output; disposing it flushes and closes the file even
                // if listing throws.
                using (StreamWriter sw = new StreamWriter(outputFile, true)) {
                    InstallHelperDumpDirInfo(sw, recursive, dir, pattern);
                }
            }
            catch(Exception e) {
                // Only the exception message is kept, and it goes to the OS log, not to
                // install.log.
                Velneto.LorsaTix.OS.Logging.OsLog.WriteMessage(
                  "Unable to dump directory <" + dir + ">: " + e.Message
                );
            }
        }


        /// <summary>
        /// Returns the text after "key=" up to the first CR, LF or NUL, or the end of the string.
        /// For contents "A=1\r\nName=Foo\r\n" and key "Name", "Name=" is found at index 5, "=" at
        /// 9, and "Foo" is collected. When the key is not found, defaultValue is returned.
        /// </summary>
        protected string InstallHelperGetIniValueString(
            string     contents,
            string     key,
            string     defaultValue
            = ""
        ) {
            int i;
            // The key match is a plain substring search, so it also matches "key=" inside a longer
            // key or a value.
            if((i = contents.IndexOf(key + "=", 0)) < 0) {
                return defaultValue;
            }

            //move to the =
            if((i = contents.IndexOf("=", i)) <= 0) {
                return defaultValue;
            }

            //move after the =
            i++;

            string value = "";
            // No trimming happens, so spaces around the value are kept, and a key with nothing
            // after "=" returns an empty string, not defaultValue.
            for(   ;    i < contents.Length
                    &&  '\r' != contents[i]
                    &&  '\n' != contents[i]
                    &&  '\0' != contents[i]   ;   ++i)
            {
                value += contents[i];
            }

            return value;
        }


        /// <summary>
        /// Sets up logging and the uninstaller paths for an install into installPath, resets the
        /// shared error code and writes the start banner. InstallHelperLog,
        /// InstallHelperUninstaller and InstallHelperEnd all depend on the fields set here.
        /// </summary>
        protected void InstallHelperInit(string installPath) {
            // With no install path, all four paths are null and Unexpected is recorded, so later
            // logging goes only to the OS log and InstallHelperUninstaller refuses to run.
            if(string.IsNullOrEmpty(installPath)) {
                _installhelperInstallPath = null;
                _installhelperInstallLog = null;
                _installhelperUnwizardPath = null;
                _installhelperUnwizardExe = null;
                InstallHelperWizardErrorCode(
                  Wizard.WizardData.WizardError.Codes.Unexpected,
                  null,
                  false,
                  false,
                  true
                );

                OS.Logging.OsLog.WriteMessage(
                  "invalid log filename"
                );
                return;
            }

            _installhelperInstallPath = installPath;

            //remember the install.log path so we can copy it to the log folder at the end
            _installhelperInstallLog = OS.OsFile.PathAppend(
                installPath,
                "install.log"
            );

            // The uninstaller folder sits under the install path as "unwizard", and
            // InstallHelperUninstaller copies into it.
            _installhelperUnwizardPath = OS.OsFile.PathAppend(
                _installhelperInstallPath,
                "unwizard"
            );

            // The uninstaller executable is
            // unwizard\<Wizard.Helper.NetDirectory>\set_up_unwizard.exe, built in two joins.
            _installhelperUnwizardExe = OS.OsFile.PathAppend(
                _installhelperUnwizardPath,
                Wizard.Helper.NetDirectory
            );
            _installhelperUnwizardExe = OS.OsFile.PathAppend(
                _installhelperUnwizardExe,
                "set_up_unwizard.exe"
            );

            // The code goes back to NoError only after the paths are set, so the banner below is
            // written to the new install.log.
            InstallHelperWizardErrorCode(Wizard.WizardData.WizardError.Codes.NoError, null, false, false, true);

            // This first log call creates the install folder and install.log if they are missing.
            InstallHelperLog(
                "***  Installation Started {0}  ***",
                System.DateTime.Now.ToString("MM/dd/yyyy HH:mm")
            );
        }

        /// <summary>
        /// Starts a run without an install log: all paths are null, so InstallHelperLog writes only
        /// to the OS log, and InstallHelperUninstaller and the log copy in InstallHelperEnd do
        /// nothing useful.
        /// </summary>
        protected void InstallHelperInitNoInstallLog() {
            _installhelperInstallPath = null;
            _installhelperInstallLog = null;
            _installhelperUnwizardPath = null;
            _installhelperUnwizardExe = null;
            InstallHelperWizardErrorCode(Wizard.WizardData.WizardError.Codes.NoError, null, false, false, true);

            InstallHelperLog(
                "***  Installation Started {0}  ***",
                System.DateTime.Now.ToString("MM/dd/yyyy HH:mm")
            );
        }


        /// <summary>
        ///  ends help, used to copy log to the log folder
        /// </summary>
        protected void InstallHelperEnd() {
            // Turns the final shared code into the restart marker: NoError gives "", Reboot gives
            // "S", RebootAndReInstall gives "S R", and any other code gives "N". A Reboot run logs
            // "RESTART - S (S means yes); R means re-install".
            string tmpStr = "";
            switch(_installhelperWizardErrorCode) {
                case Wizard.WizardData.WizardError.Codes.NoError:
                    break;
                case Wizard.WizardData.WizardError.Codes.Reboot:
                    tmpStr = "S";
                    break;
                case Wizard.WizardData.WizardError.Codes.RebootAndReInstall:
                    tmpStr = "S R";
                    break;
                default:
                    tmpStr = "N";
                    break;
            }

            //log to install log
            InstallHelperLog(
                "RESTART - " + tmpStr + " (S means yes); R means re-install"
            );
            // The exit code is logged both as its number and as its enum name.
            InstallHelperLog(
                "exit code: {0} {1}",
                ((int) _installhelperWizardErrorCode).ToString(),
                _installhelperWizardErrorCode.ToString()
            );
            InstallHelperLog(
                "{0}  - End of install",
                System.DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss")
            );

            // The copy needs a real install.log; after InstallHelperInitNoInstallLog, or when the
            // file was never created, the method ends after the log lines.
            string installLog = _installhelperInstallLog;

            if(string.IsNullOrEmpty(installLog) || false == OS.OsFile.Exists(installLog)) {
                return;
            }

            // The target is the install.log path from OsCfg.GetLogFile, called with true.
            string logOut
                = OS.OsCfg.GetLogFile("install.log", true);
            OS.Logging.OsLog.WriteDebugMessage(
                "Copy install.log: <" + installLog + "> <" + logOut + ">"
            );
            // Waits half a second before copying the log that was just written.
            System.Threading.Thread.Sleep(500);
            // Copy failure is only written to the OS log and does not change the shared error
            // code.
            if(false == OS.OsFile.Copy(
                installLog,
                logOut,
                true,
                false
            )) {
                OS.Logging.OsLog.WriteMessage("unable to copy install.log");
            }
        }


        /// <summary>
        ///  Copies the given directory contents to the dest directory.
        ///  It copies all the files in the source directory, recursively
        /// calling itself for each subdirectory.
        /// </summary>
        protected Wizard.WizardData.WizardError.Codes InstallHelperCopyDir(
                string   source,
                string   dest,
                string   msg,
                bool     forceReInstallForReboot,
                bool     returnNoErrorIfReboot,
                bool     forceCopy                    = false)
        {
            // Copies files first, then subfolders by recursion. Only the top call logs msg; child
            // calls get null. Every exit goes through InstallHelperWizardErrorCode with the
            // caller's reboot flags.
            Wizard.WizardData.WizardError.Codes code = Wizard.WizardData.WizardError.Codes.NoError;

            // A failure to log msg returns that logging code before anything is copied.
            if(null != msg) {
                code = InstallHelperLog(msg);
                if(code != Wizard.WizardData.WizardError.Codes.NoError) {
                    return code;
                }
            }

            // The message, if any, has already been logged, so the error shows up after it in
            // install.log.
            if(string.IsNullOrEmpty(source) || string.IsNullOrEmpty(dest)) {
                OS.Logging.OsLog.WriteMessage(
                  "null parameters not allowed"
                );
                return InstallHelperWizardErrorCode(
                  Wizard.WizardData.WizardError.Codes.Unexpected,
                  msg,
                  forceReInstallForReboot,
                  returnNoErrorIfReboot
                );
            }

            //Check if dest dir exists, if not create it:
            if(false == OS.OsFile.DirectoryExists(dest)) {
                // A failed folder creation returns Unexpected; a created folder is logged as "Made
                // Dir".
                if(false == OS.OsFile.CreateDirectory(dest)) {
                    OS.Logging.OsLog.WriteMessage(
                      "unable to create directory: " + dest
                    );
                    return InstallHelperWizardErrorCode(
                      Wizard.WizardData.WizardError.Codes.Unexpected,
                      msg,
                      forceReInstallForReboot,
                      returnNoErrorIfReboot
                    );
                }
                InstallHelperLog("Made Dir: {0}", dest);
            }

            string destSub;  //building as we go

            //Get the source dir files:
            foreach(string file in Directory.GetFiles(source) ) {
                // The target is dest plus the file's name as taken by PathSplit.
                destSub = OS.OsFile.PathSet(dest);
                destSub = OS.OsFile.PathAppend(destSub, OS.OsFile.PathSplit(file));

                // Each file is copied with returnNoErrorIfReboot true, and the first code that is
                // still not NoError stops the copy.
                code = InstallHelperCopyFile(
                  file,
                  destSub,
                  null,
                  forceReInstallForReboot,
                  true,
                  forceCopy
                );
                if(code != Wizard.WizardData.WizardError.Codes.NoError) {
                    return InstallHelperWizardErrorCode(
                        code,
                        msg,
                        forceReInstallForReboot,
                        returnNoErrorIfReboot
                    );
                }
            }

            //Get the source dir sub-folders
            foreach(string dir in Directory.GetDirectories(source)) {
                // Subfolders are handled the same way, with the same flags, so forceCopy applies
                // to the whole tree.
                destSub = OS.OsFile.PathSet(dest);
                destSub = OS.OsFile.PathAppend(destSub, OS.OsFile.PathSplit(dir));

                code = InstallHelperCopyDir(
                  dir,
                  destSub,
                  null,
                  forceReInstallForReboot,
                  true,
                  forceCopy
                );
                if(code != Wizard.WizardData.WizardError.Codes.NoError) {
                    return InstallHelperWizardErrorCode(
                        code,
                        msg,
                        forceReInstallForReboot,
                        returnNoErrorIfReboot
                    );
                }
            }
            // The result comes from the shared code and not from a local one, so a state recorded
            // by any file copy in the tree is reported with this call's own flags.
            return InstallHelperWizardErrorCode(
                _installhelperWizardErrorCode,
                msg,
                forceReInstallForReboot,
                returnNoErrorIfReboot
            );
        }

        /// <summary>
        /// Copies one file. When the target exists and forceCopy is false, it skips a source whose
        /// version is lower, or whose version is equal and whose timestamp is older; a skip returns
        /// NoError. When the copy itself fails, the file is set to be replaced on reboot and Reboot
        /// is returned.
        /// </summary>
        protected Wizard.WizardData.WizardError.Codes InstallHelperCopyFile(string source,
                                                                          string dest,
                                                                          string msg,
                                                                          bool   forceReInstallForReboot,
                                                                          bool   returnNoErrorIfReboot,
                                                                          bool   forceCopy             = false)
        {
            // Empty paths return Unexpected before anything is logged or copied.
            if(string.IsNullOrEmpty(source) || string.IsNullOrEmpty(dest)) {
                OS.Logging.OsLog.WriteMessage(
                  "null parameters not allowed"
                );
                return InstallHelperWizardErrorCode(
                  Wizard.WizardData.WizardError.Codes.Unexpected,
                  msg,
                  forceReInstallForReboot,
                  returnNoErrorIfReboot
                );
            }

            // The log wording tells a new file apart from an overwritten one.
            string m = "File Copy: {0}";

            if(OS.OsFile.Exists(dest)) {
                m = "File Overwrite: {0}";

                bool   fileError;
                // The timestamp is compared before the forceCopy check, so a file whose
                // information cannot be read fails with Unexpected even when forceCopy is true.
                int    compTimestamp
                    = OS.OsFile.CompareTimestamp(source, dest, out fileError);
                if(fileError) {
                    OS.Logging.OsLog.WriteMessage(
                      "unable to get file information"
                    );
                    return InstallHelperWizardErrorCode(
                      Wizard.WizardData.WizardError.Codes.Unexpected,
                      msg,
                      forceReInstallForReboot,
                      returnNoErrorIfReboot
                    );
                }

                // As the log messages read it, a negative result means the source is lower or
                // older than the target. Equal versions with a source timestamp of -1 skip the
                // copy; a source version of -1 skips it whatever the timestamps are.
                int compVersion = OS.OsFile.CompareVersion(source, dest);
                if(false == forceCopy) {
                    if(0 == compVersion) {
                        if(compTimestamp < 0) {
                            OS.Logging.OsLog.WriteDebugMessage(
                              "do not copy <" + source + "> is older than <" + dest + ">"
                            );
                            return InstallHelperWizardErrorCode(
                              Wizard.WizardData.WizardError.Codes.NoError,
                              msg,
                              forceReInstallForReboot,
                              returnNoErrorIfReboot
                            );
                        }
                    } else if(compVersion < 0) {
                        OS.Logging.OsLog.WriteDebugMessage(
                          "do not copy <" + source + "> has lower version than <" + dest + ">"
                        );
                        return InstallHelperWizardErrorCode(
                          Wizard.WizardData.WizardError.Codes.NoError,
                          msg,
                          forceReInstallForReboot,
                          returnNoErrorIfReboot
                        );
                    }
                }
            }

            // The target path is logged before copying, and a logging failure stops the copy.
            Wizard.WizardData.WizardError.Codes code = InstallHelperLogPath(m, dest);
            if(code != Wizard.WizardData.WizardError.Codes.NoError) {
                return InstallHelperWizardErrorCode(
                  code,
                  msg,
                  forceReInstallForReboot,
                  returnNoErrorIfReboot
                );
            }

            // The copy is called with true, true; on success, NoError is returned.
            if(OS.OsFile.Copy(source, dest, true, true)) {
                return InstallHelperWizardErrorCode(
                  Wizard.WizardData.WizardError.Codes.NoError,
                   msg,
                   forceReInstallForReboot,
                   returnNoErrorIfReboot
                 );
            }

            //RenameOnReboot will error if in silent mode
            if(!OS.OsFile.RenameOnReboot(source, dest, true)) {
                // When scheduling the rename also fails, the file cannot be installed at all, so
                // Unexpected is returned.
                return InstallHelperWizardErrorCode(
                  Wizard.WizardData.WizardError.Codes.Unexpected,
                  msg,
                  forceReInstallForReboot,
                  returnNoErrorIfReboot
                );
            }

            // A scheduled rename reports Reboot, and the caller's flags decide how that is passed
            // on.
            return InstallHelperWizardErrorCode(
                  Wizard.WizardData.WizardError.Codes.Reboot,
                  msg,
                  forceReInstallForReboot,
                  returnNoErrorIfReboot
                );
        }

        /// <summary>
        /// Runs an executable through Wizard.Helper.RunExe, which maps the process exit code to a
        /// wizard code. The skip list, success code and exitCodeIsOlderIsOk are passed through
        /// unchanged, and the raw exit code is returned in exitCode.
        /// </summary>
        protected Wizard.WizardData.WizardError.Codes InstallHelperRunExe(
                                                       string filename,
                                                       string parameters,
                                                       string msg,
                                                       bool forceReInstallForReboot,
                                                       bool returnNoErrorIfReboot,
                                                       out int exitCode,
                                                       System.Collections.Generic.List<int> exitCodesToSkip = null,
                                                       int    exitCodeSuccess                               = 0,
                                                       bool   exitCodeIsOlderIsOk                           = false)
        {
            Wizard.WizardData.WizardError.Codes code = Wizard.Helper.RunExe(
                                                         filename,
                                                         parameters,
                                                         out exitCode,
                                                         exitCodesToSkip,
                                                         exitCodeSuccess,
                                                         exitCodeIsOlderIsOk
                                                       );

            // An exit code that matches no value of WizardError.Codes is only logged; it does not
            // change the result.
            if(   false == Enum.IsDefined(
                      typeof(Wizard.WizardData.WizardError.Codes),
                      exitCode
                  )
            ) {
                InstallHelperLog(
                  "exe exit code not known: " + exitCode.ToString()
                );
            }

            // The fifth argument is false here; exitCodeIsOlderIsOk is also passed to
            // InstallHelperWizardErrorCode.
            return InstallHelperWizardErrorCode(
              code,
              msg,
              forceReInstallForReboot,
              returnNoErrorIfReboot,
              false,
              exitCodeIsOlderIsOk
            );
        }

        /// <summary>
        /// Installs the uninstaller: it copies Wizard.Helper.UninstallerDirectory into the unwizard
        /// folder, then writes an entry under HKLM's Windows Uninstall key. It needs
        /// InstallHelperInit with a real path and all WizardData metadata filled in; if anything is
        /// missing, it returns Unexpected before any change is made.
        /// </summary>
        protected Wizard.WizardData.WizardError.Codes InstallHelperUninstaller(
                string         displayIcon,
                bool           forceReInstallForReboot      = true,
                bool           forceCopy                    = false)
        {
            string msg = "copy uninstaller";

            // All three paths are set only by InstallHelperInit with a non-empty path, and every
            // registry value below needs its WizardData field.
            if(    string.IsNullOrEmpty(_installhelperInstallPath)
                || string.IsNullOrEmpty(_installhelperInstallLog)
                || string.IsNullOrEmpty(_installhelperUnwizardExe)
                || string.IsNullOrEmpty(Wizard.WizardData.Title)
                || string.IsNullOrEmpty(Wizard.WizardData.TitleRegistry)
                || string.IsNullOrEmpty(Wizard.WizardData.Version)
                || string.IsNullOrEmpty(Wizard.WizardData.Publisher)
                || string.IsNullOrEmpty(Wizard.WizardData.PublisherUrl)
                || string.IsNullOrEmpty(Wizard.WizardData.SupportUrl))
            {
                OS.Logging.OsLog.WriteMessage(
                  "invalid parameters"
                );
                return InstallHelperWizardErrorCode(
                  Wizard.WizardData.WizardError.Codes.Unexpected,
                  msg,
                  forceReInstallForReboot,
                  false
                );
            }

            // The source of the uninstaller files must exist before anything is copied.
            if(   false ==
                  OS.OsFile.DirectoryExists(Wizard.Helper.UninstallerDirectory)
            ) {
                OS.Logging.OsLog.WriteMessage(
                  "invalid parameters"
                );
                return InstallHelperWizardErrorCode(
                  Wizard.WizardData.WizardError.Codes.Unexpected,
                  msg,
                  forceReInstallForReboot,
                  false
                );
            }

            // The copy passes returnNoErrorIfReboot as true; the registry entry is written only
            // when the copy returns NoError.
            Wizard.WizardData.WizardError.Codes code
                = InstallHelperCopyDir(
                 Wizard.Helper.UninstallerDirectory,
                 _installhelperUnwizardPath,
                 msg,
                 forceReInstallForReboot,
                 true,
                 forceCopy
                );
            if(code != Wizard.WizardData.WizardError.Codes.NoError) {
                return code;
            }

            //create the uninstall reg entry
            string uninst = "\"" + _installhelperUnwizardExe + "\""
                          + " -uil \"" + _installhelperInstallLog + "\" -64";

            // The key name is "kadrvlet " followed by TitleRegistry, under
            // HKLM\Software\Microsoft\Windows\CurrentVersion\Uninstall.
            string regPath
                = "Software\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\kadrvlet " + Wizard.WizardData.TitleRegistry;
            Microsoft.Win32.RegistryKey baseKey;
            try {
                // CreateSubKey opens the key or creates it, so running the install again updates
                // the same entry.
                baseKey = Microsoft.Win32.Registry.LocalMachine.
                    CreateSubKey(
                        regPath,
                        Microsoft.Win32.RegistryKeyPermissionCheck.ReadWriteSubTree
                );
                // A null key and an exception are both reported as InstallRegUpdateFail, with
                // returnNoErrorIfReboot true.
                if(null == baseKey) {
                    InstallHelperLogError(
                        "unable to create uninstall entry: {0}",
                        regPath
                    );
                    return InstallHelperWizardErrorCode(
                        Wizard.WizardData.WizardError.Codes.InstallRegUpdateFail,
                        msg,
                        forceReInstallForReboot,
                        true
                    );
                }
            }
            catch(Exception e) {
                InstallHelperLogError(
                    "unable to create uninstall entry: {0}",
                    regPath
                );
                OS.Logging.OsLog.WriteMessage(
                    "exception: " + e.Message
                );
                return InstallHelperWizardErrorCode(
                    Wizard.WizardData.WizardError.Codes.InstallRegUpdateFail,
                    msg,
                    forceReInstallForReboot,
                    true
                );
            }

            // The values are written in order, and each one runs only while every earlier write
            // returned NoError, so the first failure leaves the later values unwritten.
            code = InstallHelperRegSetValue(baseKey, "DisplayName", Wizard.WizardData.Title);
            if(code == Wizard.WizardData.WizardError.Codes.NoError) {
                code = InstallHelperRegSetValue(
                    baseKey,
                    "DisplayVersion",
                    Wizard.WizardData.Version
                );
            }
            if(code == Wizard.WizardData.WizardError.Codes.NoError) {
                // DisplayIcon is optional; with a null or empty displayIcon, no value is written
                // and the chain goes on.
                if(!string.IsNullOrEmpty(displayIcon)) {
                    code = InstallHelperRegSetValue(baseKey, "DisplayIcon", displayIcon);
                }
            }
            if(code == Wizard.WizardData.WizardError.Codes.NoError) {
                code = InstallHelperRegSetValue(baseKey, "UninstallString", uninst);
            }
            if(code == Wizard.WizardData.WizardError.Codes.NoError) {
                code = InstallHelperRegSetValue(
                    baseKey,
                    "Publisher",
                    Wizard.WizardData.Publisher
                );
            }
            if(code == Wizard.WizardData.WizardError.Codes.NoError) {
                code = InstallHelperRegSetValue(
                    baseKey,
                    "URLInfoAbout",
                    Wizard.WizardData.PublisherUrl
                );
            }
            if(code == Wizard.WizardData.WizardError.Codes.NoError) {
                code = InstallHelperRegSetValue(
                    baseKey,
                    "HelpLink",
                    Wizard.WizardData.SupportUrl
                );
            }

            // The key is closed after the chain whether or not a write failed.
            baseKey.Close();

            return InstallHelperWizardErrorCode(
                code,
                msg,
                forceReInstallForReboot,
                true
            );
        }

        /// <summary>
        /// Writes the start banner again; unlike InstallHelperLog, it treats a missing install-log
        /// path as InstallLogUpdateFail.
        /// </summary>
        protected Wizard.WizardData.WizardError.Codes InstallHelperLogStart() {
            if(string.IsNullOrEmpty(_installhelperInstallLog)) {
                OS.Logging.OsLog.WriteMessage(
                  "invalid log filename"
                );
                return InstallHelperWizardErrorCode(
                  Wizard.WizardData.WizardError.Codes.InstallLogUpdateFail
                );
            }

            Wizard.WizardData.WizardError.Codes code
                = InstallHelperLog(
                  "***  Installation Started {0}  ***",
                  System.DateTime.Now.ToString("MM/dd/yyyy HH:mm")
                );
            if(code != Wizard.WizardData.WizardError.Codes.NoError) {
                return code;
            }

            return InstallHelperWizardErrorCode(
              Wizard.WizardData.WizardError.Codes.NoError
            );
        }

        /// <summary>
        /// Formats a message and writes it to the OS debug log (when logMsg is set) and to
        /// install.log. It creates the log's folder and file when they are missing. It returns
        /// NoError when there is no install-log path; any create or write failure returns
        /// InstallLogUpdateFail.
        /// </summary>
        protected Wizard.WizardData.WizardError.Codes InstallHelperLog(
                string   format,
                string   arg0      = "",
                string   arg1      = "",
                string   arg2      = "",
                bool     logMsg    = true)
        {
            if(null == format) {
                OS.Logging.OsLog.WriteMessage(
                  "null parameters not allowed"
                );
                return InstallHelperWizardErrorCode(
                  Wizard.WizardData.WizardError.Codes.InstallLogUpdateFail
                );
            }

            // A null argument is formatted as empty text, not as a failure.
            if(null == arg0) {
                arg0 = "";
            }
            if(null == arg1) {
                arg1 = "";
            }
            if(null == arg2) {
                arg2 = "";
            }

            //always log to the OS.OsLog even if there is no install.log path
            string   msg = string.Format(format, arg0, arg1, arg2);
            // InstallHelperLogError passes false here, because it has already written the message
            // to the OS log itself.
            if(logMsg) {
                OS.Logging.OsLog.WriteDebugMessage(
                  msg
                );
            }

            // With no install-log path, the message reaches only the OS log, and the call still
            // counts as a success.
            if(string.IsNullOrEmpty(_installhelperInstallLog)) {
                //do not generate an error, caller doesn't have logging path available
                return InstallHelperWizardErrorCode(
                  Wizard.WizardData.WizardError.Codes.NoError
                );
            }


            // madeDirs stays empty unless the install folder had to be created.
            System.Collections.Generic.List<string> madeDirs
                = new System.Collections.Generic.List<string>();

            if(false == OS.OsFile.Exists(_installhelperInstallLog)) {
                string installDir = OS.OsFile.PathBase(_installhelperInstallLog, true);
                if(false == OS.OsFile.DirectoryExists(installDir)) {
                    // The missing folders are listed before CreateDirectory runs, because
                    // afterwards they would exist and could no longer be told apart.
                    madeDirs = InstallHelperUncreatedDirs(installDir);
                    if(false == OS.OsFile.CreateDirectory(installDir)) {
                        OS.Logging.OsLog.WriteMessage(
                          "unable to create install folder for: "
                            + _installhelperInstallLog
                        );
                        return InstallHelperWizardErrorCode(
                          Wizard.WizardData.WizardError.Codes.InstallLogUpdateFail
                        );
                    }
                }

                if(false == OS.OsFile.Create(_installhelperInstallLog, true, false)) {
                    OS.Logging.OsLog.WriteMessage(
                      "unable to create install log file: "
                        + _installhelperInstallLog
                    );
                    return InstallHelperWizardErrorCode(
                      Wizard.WizardData.WizardError.Codes.InstallLogUpdateFail
                    );
                }
            }

            // The message is appended with CRLF; the "Made Dir" lines follow it, so in the log the
            // folder lines appear after the first message.
            if(false == OS.OsFile.WriteAppend(
                _installhelperInstallLog,
                msg + "\r\n",
                null,
                true,
                false
            )) {
                OS.Logging.OsLog.WriteMessage(
                  "unable to write to install log file: "
                    + _installhelperInstallLog
                );
                return InstallHelperWizardErrorCode(
                  Wizard.WizardData.WizardError.Codes.InstallLogUpdateFail
                );
            }

            // log created folders
            foreach(string folder in madeDirs) {
                // Each created folder gets its own line, top level first, in the order
                // InstallHelperUncreatedDirs returned.
                string tmp = string.Format("Made Dir: {0}\r\n", folder);

                if(false == OS.OsFile.WriteAppend(
                    _installhelperInstallLog,
                    tmp,
                    null,
                    true,
                    false
                )) {
                    OS.Logging.OsLog.WriteMessage(
                      "unable to write to install log file: "
                        + _installhelperInstallLog
                    );
                    return InstallHelperWizardErrorCode(
                      Wizard.WizardData.WizardError.Codes.InstallLogUpdateFail
                    );
                }
            }

            return InstallHelperWizardErrorCode(
              Wizard.WizardData.WizardError.Codes.NoError
            );
        }

        /// <summary>
        /// used for internal log to quickly return a list of all the directories in the path
        /// that are NOT on the system.
        /// DOES NOT create the directory (caller needs to)
        /// </summary>
        protected System.Collections.Generic.List<string>  InstallHelperUncreatedDirs(string dir) {
            // Walks up from dir and collects each folder that does not exist, stopping at the
            // first one that does or at one marked special.
            System.Collections.Generic.List<string> madeDirs
                = new System.Collections.Generic.List<string>();

            // Each pass moves to the next folder that PathBase yields, so the loop ends once it
            // reaches a folder that exists.
            while(false == OS.OsFile.DirectoryExists(dir)) {
                ///<remarks>
                /// STARTING at <![CDATA[ "%ProgramW6432%\Velneto\LorsaTix\" == dir ]]>
                /// YES,  we create both "%ProgramW6432%\Velneto\LorsaTix\"
                ///  NO,  we do not create "%ProgramW6432%" or "%ProgramW6432%\"
                /// since "%ProgramW6432%" is a special Windows variable that cannot easily be created.
                /// </remarks>
                if(OS.OsFile.IsDirectorySpecial(dir)) {
                    break;
                }
                //remember to create this directory
                madeDirs.Add(dir);
                // With only "C:\P" existing, "C:\P\M\D" collects "C:\P\M\D" and then "C:\P\M".
                dir = OS.OsFile.PathBase(dir, true);
            }
            // After the reverse, that example gives "C:\P\M" before "C:\P\M\D", the order needed
            // to create them.
            madeDirs.Reverse();  //create directories from top-level down to sub-level
            return madeDirs;
        }

        /// <summary>
        /// Adds the "ERROR - " prefix, writes the message to the OS log as a regular message rather
        /// than a debug one, then appends it to install.log with logMsg false so the OS log does
        /// not get it twice.
        /// </summary>
        protected Wizard.WizardData.WizardError.Codes InstallHelperLogError(
                string   format,
                string   arg0 = "",
                string   arg1 = "",
                string   arg2 = "")
        {
            format = "ERROR - " + format;
            OS.Logging.OsLog.WriteMessage(
              string.Format(format, arg0, arg1, arg2)
            );
            return InstallHelperLog(
              format,
              arg0,
              arg1,
              arg2,
              false
            );
        }

        /// <summary>
        /// Logs a path. On a 64-bit OS with make32BitPath set, it first rewrites System32 to
        /// sysnative and SysWOW64 to system32, ignoring case. Only the logged text changes; no file
        /// path is touched.
        /// </summary>
        protected Wizard.WizardData.WizardError.Codes InstallHelperLogPath(
                string   format,
                string   path,
                bool     make32BitPath = false)
        {
            if(    (false == string.IsNullOrEmpty(path))
                &&  OS.OsCfg.IsOs64bit()
                &&  make32BitPath)
            {
                // The replacements must run in this order: doing SysWOW64 first would turn its
                // result "system32" into "sysnative". For example, "C:\Windows\SysWOW64\a.dll" is
                // logged as "C:\Windows\system32\a.dll", and "C:\Windows\System32\b.dll" as
                // "C:\Windows\sysnative\b.dll".
                path = System.Text.RegularExpressions.Regex.Replace(
                  path,
                  "System32",
                  "sysnative",
                  System.Text.RegularExpressions.RegexOptions.IgnoreCase
                );
                path = System.Text.RegularExpressions.Regex.Replace(
                  path,
                  "SysWOW64",
                  "system32",
                  System.Text.RegularExpressions.RegexOptions.IgnoreCase
                );
            }
            return InstallHelperLog(
              format,
              path
            );
        }

        /// <summary>
        /// returns the current error
        ///</summary>
        protected Wizard.WizardData.WizardError InstallHelperWizardErrorGet()
        {
            // Null unless an error object has been built by InstallHelperWizardErrorSet;
            // InstallDrvletDrvlets checks this after its copy pass.
            return _installhelperWizardError;
        }

        protected Wizard.WizardData.WizardError.Codes
            InstallHelperWizardErrorCodeGet()
        {
            // Returns the shared code that every helper's return goes through; it is read before
            // the restart and when the run ends.
            return _installhelperWizardErrorCode;
        }

        /// <summary>
        /// sets the error code and, if it was taken over, the error
        /// </summary>
        protected void InstallHelperWizardErrorSet(
            Wizard.WizardData.WizardError.Codes code,
            string             format,
            string             arg0 = "",
            string             arg1 = "",
            string             arg2 = ""
        ) {
            // The code goes through the usual InstallHelperWizardErrorCode with no message; the
            // check below then tells whether the shared code now equals the new one.
            InstallHelperWizardErrorCode(code, null);
            // When the shared code was left unchanged, the earlier error object is kept; otherwise
            // a new one is built with the format and its three arguments.
            if(code == _installhelperWizardErrorCode) {
                _installhelperWizardError = new Wizard.WizardData.WizardError(code,
                    format,
                    arg0,
                    arg1,
                    arg2
                );
            }
        }
        /// <summary>
        /// Writes one listing block: three blank lines, a "Directory" header and a blank line, then
        /// matching subfolders and files. When recursive is set, each listed subfolder's block
        /// follows after the whole parent block.
        /// </summary>
        private void InstallHelperDumpDirInfo(StreamWriter sw,
            bool         recursive,
            string       dir,
            string       pattern
        ) {
            sw.WriteLine("");
            sw.WriteLine("");
            sw.WriteLine("");
            sw.WriteLine("Directory " + dir);
            sw.WriteLine("");

            // A missing folder still leaves its header in the output, and its absence is logged
            // only as a debug message.
            if(false == Directory.Exists(dir)) {
                OS.Logging.OsLog.WriteDebugMessage(
                  "Directory does not exist, so nothing to dump: " + dir
                );
                return;
            }

            DirectoryInfo tmpDir = new DirectoryInfo(dir);

            DirectoryInfo [] subDirs;
            // The pattern filters subfolders as well as files, so recursion only reaches
            // subfolders whose names match it.
            subDirs = tmpDir.GetDirectories(pattern);

            FileInfo [] files;
            files = tmpDir.GetFiles(pattern);

            DateTime time;
            foreach(DirectoryInfo d in subDirs) {
                time = d.CreationTime;
                // Each line starts with the creation time in 12-hour form with milliseconds and
                // AM/PM, followed by the r, h and s flags or spaces; for example, "03/04/2021
                // 02:05:09.123 PM   r  ".
                string line = time.ToString("MM/dd/yyyy hh:mm:ss.fff tt   ");
                line +=     (      FileAttributes.ReadOnly
                                == (d.Attributes & FileAttributes.ReadOnly)
                            )
                            ? "r" : " ";
                line +=     (      FileAttributes.Hidden
                                 == (d.Attributes & FileAttributes.Hidden)
                            )
                            ? "h" : " ";
                line +=     (      FileAttributes.System
                                == (d.Attributes & FileAttributes.System)
                            )
                            ? "s" : " ";
                // Folders show "<DIR>" right-aligned in the same 15-character column that files
                // use for their size.
                line += "<DIR>".PadLeft(15);
                line += " " + d.Name;
                sw.WriteLine(line);
            }

            foreach(FileInfo f in files) {
                time = f.CreationTime;
                string line = time.ToString("MM/dd/yyyy hh:mm:ss.fff tt   ");
                line +=     (      FileAttributes.ReadOnly
                                == (f.Attributes & FileAttributes.ReadOnly)
                            )
                            ? "r" : " ";
                line +=     (      FileAttributes.Hidden
                                 == (f.Attributes & FileAttributes.Hidden)
                            )
                            ? "h" : " ";
                line +=     (      FileAttributes.System
                                == (f.Attributes & FileAttributes.System)
                            )
                            ? "s" : " ";
                // The size is formatted with the current culture's group separators, so 1234567
                // shows as "1,234,567" under an English culture, right-aligned to 15 characters.
                line += f.Length.ToString("N0").PadLeft(15);
                line += " " + f.Name;
                sw.WriteLine(line);
            }

            // Deeper levels are listed with "*", so the caller's pattern applies to the top folder
            // only.
            if(recursive) {
                foreach(DirectoryInfo d in subDirs) {
                    InstallHelperDumpDirInfo(sw, true, d.FullName, "*");
                }
            }
        }
    }
}
