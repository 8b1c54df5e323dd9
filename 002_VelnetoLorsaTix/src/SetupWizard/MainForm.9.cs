using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Text;
using System.IO;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using Velneto.LorsaTix.Wizard;
using Velneto.LorsaTix.Wizard.Helper;
using Velneto.LorsaTix.SetupWizard.Resources;

namespace Velneto.LorsaTix.SetupWizard
{
    public partial class MainForm : Form
    {
        #region Hardware model section

        protected static void SectionHardwareModelRemove()
        {
        }
        // sets it all up to display the models
        protected void SectionHardwareModelInit()
        {
            OS.Logging.OsLog.WriteDebugMessage("HardwareModelInit");

            // Models are only listed in ConnectionMix mode; otherwise the list stays empty and the
            // section is skipped.
            if(WizardData.ConnectionMix)
            {
                // show all models
                for(int i = 0; ; i++)
                {
                    string configurationName = WizardData.ModelNameByIndex(i);
                    if(String.IsNullOrEmpty(configurationName))
                    {
                        break;
                    }
                    else
                    {
                        _hardwareModelChoices.AddOption(WizardData.ModelNumberByIndex(i), configurationName, false, "");
                    }
                }
            }
        }
        // returns true if this section should be skipped
        // otherwise it shows the panels, and sets the buttons and 
        protected bool SectionHardwareModelStart(bool fromPrevious, bool checkOnly)
        {
            string pad = "";

            if(checkOnly)
            {
                pad = "   ";
            }
            OS.Logging.OsLog.WriteDebugMessage(pad + "HardwareModelStart: " + "fromPrevious=" + fromPrevious + " checkOnly=" + checkOnly);

            // skip this section, if has only one option, or we are silent
            //
            if(_hardwareModelChoices.Count <= 1)
            {
                OS.Logging.OsLog.WriteDebugMessage(pad + "   has no steps");
                return true;
            }
            else if(WizardData.Silent)
            {
                OS.Logging.OsLog.WriteDebugMessage(pad + "   slient mode so skip");
                return true;
            }
            else if(checkOnly)
            {
                return false;
            }

            // we were not already showing the selection so check all defaults
            // else are returning from nex section, so keep current display
            //
            if(!fromPrevious)
            {
                _hardwareModelChoices.CheckAllDefaults();

                // get all that are checked
                _hardwareModel = "";
                for(int i = 0; i < _hardwareModelChoices.Count; i++)
                {
                    if(_hardwareModelChoices.IsChecked(_hardwareModelChoices.Name(i)))
                    {
                        _hardwareModel = _hardwareModelChoices.Name(i);
                        break;
                    }
                }
            }

            // set the buttons based on previous selections
            {
                // Next stays disabled until a model is picked.
                ButtonVisibility next = (ButtonVisibility)(String.IsNullOrEmpty(_hardwareModel) ? ButtonVisibility.Disabled : ButtonVisibility.Enabled);
                InitializeSection(panelSelection, ButtonVisibility.Enabled, next, Velneto.LorsaTix.SetupWizard.Resources.Strings.Completed_LabelModel, false);
            }


            Done = false;
            _hardwareModelChoices.FillPanel(wizardListSelection, SectionModelEventHandler, true);

            return false;
        }
        // goto previous section
        protected bool SectionHardwareModelPrevious()
        {
            OS.Logging.OsLog.WriteDebugMessage("HardwareModelPrevious: all done, only one step");
            return true;
        }
        protected bool SectionHardwareModelNext()
        {
            OS.Logging.OsLog.WriteDebugMessage("HardwareModelNext: all done, only one step");
            // The model is only stored in WizardData when the user moves forward.
            WizardData.SettingModelNumber = _hardwareModel;
            return true;
        }
        protected CloseType SectionHardwareModelCloseAllowed()
        {
            OS.Logging.OsLog.WriteDebugMessage("HardwareModelCloseAllowed");
            return (CloseType.Prompt);
        }
        protected CloseType SectionHardwareModelClosePerform()
        {
            OS.Logging.OsLog.WriteDebugMessage("HardwareModelClosePerform");
            return (CloseType.Ok);
        }
        protected string SectionHardwareModelGetModel()
        {
            OS.Logging.OsLog.WriteDebugMessage("HardwareModelGetModel");
            return _hardwareModel;
        }
        private void SectionModelEventHandler(object sender, EventArgs e)
        {
            for (int i = 0; i < _hardwareModelChoices.Count; i++)
            {
                // Sender is the option name as a string. A name that is not in the list is
                // ignored.
                if(_hardwareModelChoices.Name(i) == (string)sender)
                {
                    _hardwareModel = (string)sender;
                    ShowButton(wizardButtonNext, ButtonVisibility.Enabled);
                    break;
                }
            }
        }

        #endregion

        #region Install Drvlet section

        // return null if the CD doesn't include a drvlet
        protected string InstallDrvletName()
        {
            // if there is no drvlet in the application, we are done
            //
            if (String.IsNullOrEmpty(WizardData.DrvletName))
            {
                return null;
            }

            // Must differ from -1, which InstallDrvletGetVersion uses for a read or parse failure.
            // Otherwise a missing version could not be told apart from a broken file.
            const int versionNotFound = -2;

            _installdrvletCopyInfo = new List<List<String>>();

            // CD has a drvlet, so see if we are done
            //
            bool foundIt = false;
            // Walks Drvlet0, Drvlet1, ... until a title has no Name, so the numbering must have no
            // gaps; everything after a gap is never seen. A drvlet without a CdPath is skipped but
            // the walk carries on.
            for (int drvletNum = 0 ; ; drvletNum++)
            {
                string drvletTitle = "Drvlet" + drvletNum.ToString();

                string name = _setupHelper.GetItemValue(SetupHelper.Section.Drvlets, drvletTitle, "Name");
                if (name == null)
                {
                    break;            
                }

                string cdPath = _setupHelper.GetItemValue(SetupHelper.Section.Drvlets, drvletTitle, "CdPath");
                if (String.IsNullOrEmpty(cdPath))
                {
                    // this drvlet is not on the CD, so ignore it
                    OS.Logging.OsLog.WriteDebugMessage("drvlet is not on CD, so it won't be installed: " + name);
                    continue;
                }

                string pcPath = _setupHelper.GetItemValue(SetupHelper.Section.Drvlets, drvletTitle, "PcPath");
                if (String.IsNullOrEmpty(pcPath))
                {
                    OS.Logging.OsLog.WriteMessage("do not know where the drvlet needs to go, missing PcPath: " + name);
                    return null;
                }

                string pcFile = _setupHelper.GetItemValue(SetupHelper.Section.Drvlets, drvletTitle, "PcFile");
                if (String.IsNullOrEmpty(pcFile))
                {
                    OS.Logging.OsLog.WriteMessage("do not know what the drvlet exe is, missing PcFile: " + name);
                    return null;
                }

                // tell if we need to upgrade
                //
                string match = "1";
                string pcVer;
                // The PC copy may be missing, which gives versionNotFound and counts as a fresh
                // install. An unreadable file stops the whole lookup with null.
                long pcVal = InstallDrvletGetVersion(pcPath, versionNotFound, out pcVer);
                if (pcVal == -1)
                {
                    return null;
                }
                string cdVer;
                long cdVal = InstallDrvletGetVersion(cdPath, versionNotFound, out cdVer);
                if (cdVal == -1)
                {
                    return null;
                }
                // The CD copy must carry a version, because it is the side being installed.
                if (cdVal == versionNotFound)
                {
                    OS.Logging.OsLog.WriteMessage("CD's setupwizard.xml is missing a version: " + cdPath);
                    return null;
                }
                // match "0" marks a downgrade: the CD is older than what is on the PC.
                // InstallDrvletStart refuses to start when any entry has it. Equal versions keep
                // "1" and are reinstalled.
                if ((pcVal != versionNotFound) && (cdVal < pcVal))
                {
                    OS.Logging.OsLog.WriteDebugMessage("CD v" + cdVer + " < PC v" + pcVer);
                    match = "0";
                }

                // use "List<string>" so can Add()
                _installdrvletCopyInfo.Add(new List<String> { name, cdPath, pcPath, pcFile, match, cdVer, pcVer });

                // Every listed drvlet is queued for copying. Only the one named in
                // WizardData.DrvletName sets the exe and install path used by the worker, and if
                // it appears more than once the last match wins.
                if (name == WizardData.DrvletName)
                {
                    // we found the drvlet and it is on the CD
                    //
                    OS.Logging.OsLog.WriteDebugMessage("drvlet is CD: " + WizardData.Title);

                    foundIt = true;
                    _installdrvletPcFile = pcFile;

                    _installdrvletInstallPath = OS.OsFile.PathSet(pcPath);
                    _installdrvletInstallPath = OS.OsFile.PathAppend(_installdrvletInstallPath, "install");
                }
            }

            // Returns the title only when the named drvlet has a CdPath. Otherwise the section
            // reports nothing to install.
            if (!foundIt)
            {
                OS.Logging.OsLog.WriteMessage("drvlet is not on CD - this is not expected");
                return null;
            }
            else
            {
                return WizardData.Title;
            }
        }
        
        // start doing work: create program panel, and start background worker 
        protected WizardData.WizardError InstallDrvletStart(ref List<WizardData.WizardError.Codes> errorCodesToSkip)
        {
            OS.Logging.OsLog.WriteDebugMessage("InstallDrvletStart");
            
            // check for error codes to skip
            _installdrvletSkipInUse = false;
            // InUse is taken out of the caller's list, so the in-use check is skipped for this run
            // only, and the caller does not act on that code again.
            if(errorCodesToSkip.Contains(WizardData.WizardError.Codes.InUse))
            {
                _installdrvletSkipInUse = true;
                errorCodesToSkip.Remove(WizardData.WizardError.Codes.InUse);
            }

            // check upgrade needs first, otherwise we could fial before printing any the messages
            foreach (List<String> parts in _installdrvletCopyInfo)
            {
                if (parts[4] != "1")
                {
                    return new WizardData.WizardError(WizardData.WizardError.Codes.WiseSetup2, Strings.Error_Setup2, parts[6], parts[5], "");
                }
            }

            // The total has to match the increments made in InstallDrvletWorkerDoWork, or the
            // progress bar stops short or runs past the end. Each drvlet counts two steps, so with
            // 3 drvlets the total is 7 + 3*2 = 13.
            _installdrvletStep = 0;
            _installdrvletSteps = 0;
            _installdrvletSteps++; // initing
            _installdrvletSteps++; // .NET 6 check
            _installdrvletSteps++; // in use check
            _installdrvletSteps++; // space check
            _installdrvletSteps++; // run uninstaller
            _installdrvletSteps++; // stop cfgmgr
            _installdrvletSteps += _installdrvletCopyInfo.Count * 2;   // install each drvlet
            _installdrvletSteps++; // finishing

            // The worker and its handlers are made once and reused. Subscribing again on a later
            // start would run DoWork twice.
            if (_installdrvletWorker == null)
            {
                _installdrvletWorker = new System.ComponentModel.BackgroundWorker();
                _installdrvletWorker.DoWork += InstallDrvletWorkerDoWork;
                _installdrvletWorker.RunWorkerCompleted += InstallDrvletWorkerCompleted;
            }

            // fire up the background worker
            _installdrvletItem = -1;
            _installdrvletWorker.RunWorkerAsync();

            // no work being done....
            return null;
        }

        // tell how much progress we have made
        //
        // if the progress needs updated, returns the text to display (and reset the progress bar)
        // if not, returns null
        protected string InstallDrvletStatus(ref int itemCurrent, ref int itemTotal, bool force=false)
        {
            // if we are told to force it, no skip
            // if it has not changed, lets leave it alone (it flickers)
            //
            if (!force)
            {
                // Returns null while the step is unchanged, so the caller only redraws on a new
                // step.
                if (_installdrvletItem == _installdrvletStep)
                {
                    return null;
                }
            }
            _installdrvletItem = _installdrvletStep;

            // ProgressBar is having problems - the value must be less than maximum
            //
            itemCurrent = _installdrvletStep;
            // Clamped because the worker could count more steps than planned, and the progress
            // bar rejects a value above its maximum.
            if (itemCurrent > _installdrvletSteps)
            {
                itemCurrent = _installdrvletSteps;
            }

            itemTotal = _installdrvletSteps;

            return Strings.Software_Status_Simple;
        }

        // tell if work is already being done
        protected bool InstallDrvletRunning()
        {
            return ((_installdrvletWorker != null) && _installdrvletWorker.IsBusy);
        }

        // tell if work succeeded or failed
        //
        // work is over, so clean up after the background worker
        protected WizardData.WizardError InstallDrvletEnd()
        {
            // wait for it to finish (which it may have already done)
            while (InstallDrvletRunning()) ;

            // reset variables
            //
            InstallHelperEnd();

            // check the results?
            //
            InstallDrvletDumpDirs("after");

            // null means every step succeeded.
            return InstallHelperWizardErrorGet();
        }

        // get the version from the config file
        //
        // if there is an error, returns -1
        // if there is no version, return returnIfNotFound
        // else returns the version string and the version number
        private long InstallDrvletGetVersion(string path, int returnIfNotFound, out string version)
        {
           string fileXml = OS.OsFile.PathAppend(path, "setupwizard.xml");
            // version always holds something on return, "0.0" on every path that finds no version,
            // so callers can log it without a null check.
            version = "0.0";

            // A missing setupwizard.xml is not an error. The caller gets returnIfNotFound, so it
            // can tell "nothing installed" apart from the -1 read or parse failure.
            if (!OS.OsFile.Exists(fileXml))
            {
                OS.Logging.OsLog.WriteDebugMessage("no xml file, so no version to read: " + fileXml);
                return returnIfNotFound;
            }

            // read in the file
            string configuration = OS.OsFile.Read(fileXml, Encoding.UTF8, true, true, 500);
            if(configuration == null)
            {
                return (-1);
            }

            // get some useful information from the file
            // these are XML turned into strings, so it makes using an XML parser difficult - just parse it ourselves
            configuration = OS.OsCfg.XmlGetContent(configuration, "setupwizard");
            configuration = OS.OsCfg.XmlGetContent(configuration, "info");

            // pull out the <data ... /> part: this has the version
            int startTag = configuration.IndexOf("<data");
            if (startTag < 0)
            {
                configuration = "";
            }
            else
            {
                configuration = configuration.Remove(0, startTag);
                int endTag = configuration.IndexOf("/>");
                if (endTag < 0)
                {
                    configuration = "";
                }
                else
                {
                    configuration = configuration.Remove(endTag);
                }
            }
            // Splitting on the leading space plus version=" must give exactly two pieces. No
            // match, or the attribute appearing twice, both count as no version rather than as an
            // error.
            string[] lines = configuration.Split(new string[] { " version=\"" }, System.StringSplitOptions.None);
            if (lines.Length != 2)
            {
                OS.Logging.OsLog.WriteDebugMessage("no version attribute: " + fileXml);
                return returnIfNotFound;
            }
            // The text up to the next double quote is the version value. A single piece means the
            // closing quote is missing.
            lines = lines[1].Split(new char[] { '"' });
            if (lines.Length <= 1)
            {
                OS.Logging.OsLog.WriteDebugMessage("no version attribute: " + fileXml);
                return returnIfNotFound;
            }
            version = lines[0];

            int major = 0, minor = 0, micro = 0, nano = 0;
            string[] parts = version.Split(new char[] { '.' });
            if ((parts.Length > 4) || (parts.Length < 2) || !Int32.TryParse(parts[0], out major) || !Int32.TryParse(parts[1], out minor) || ((parts.Length > 2) && !Int32.TryParse(parts[2], out micro)) || ((parts.Length > 3) && !Int32.TryParse(parts[3], out nano)))
            {
                OS.Logging.OsLog.WriteMessage("invalid version: " + version);
                return -1;
            }

            return (major * 16777216L) + (minor * 65536) + (micro * 256) + nano;
        }
        // for display by engineering
        //
        private bool InstallDrvletDumpDirs(string tag)
        {
            if (!OS.OsCfg.IsWindows())
            {
                OS.Logging.OsLog.WriteDebugMessageAlways("Skip, not running on Windows");
                return true;
            }

            string logFile = OS.OsCfg.GetLogFile("dump_" + tag, true);

            try
            {
                OS.OsFile.CreateDirectory(logFile);

                string systemPath = Directory.GetParent(OS.OsCfg.GetSpecialFolder(System.Environment.SpecialFolder.System)).FullName + @"\system32";
                string commonPath = systemPath + @"\" + WizardData.MfgDir + @"\common";
                string cfgmgrPath = systemPath + @"\" + WizardData.MfgDir + @"\kacfgmgr";
                string drvletPath = systemPath + @"\" + WizardData.MfgDir + @"\drvlet";

                // The kacfgmgr listing is written to the same file name as the drvlet listing.
                InstallHelperDumpDir(true, commonPath, "*", logFile, "dir_windows_system32_common.txt");
                InstallHelperDumpDir(true, cfgmgrPath, "*", logFile, "dir_windows_system32_drvlet.txt");
                InstallHelperDumpDir(true, drvletPath, "*", logFile, "dir_windows_system32_drvlet.txt");

                return true;
            }
            catch (Exception ex)
            {
                OS.Logging.OsLog.WriteMessage("Unable to dump directory info: " + ex.Message);
                return false;
            }
        }
        // runs in the background
        // installs all the drvlet
        private void InstallDrvletWorkerDoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            OS.Logging.OsLog.WriteDebugMessage("InstallDrvletWorkerDoWork");

            // required to do anything
            InstallHelperInit(_installdrvletInstallPath);

            // Each step runs only while no error has been recorded, so the first failure skips
            // everything after it while the later steps still check in turn. The step counter
            // advances only for steps that actually start.
            if(InstallHelperWizardErrorGet() == null)
            {
                _installdrvletStep++;
                InstallDrvletNet6();
            }

            // do not install if anything is in use
            //
            if (InstallHelperWizardErrorGet() == null)
            {
                _installdrvletStep++;
                InstallDrvletCheckInUse();
            }
            // check disk space requirements
            //
            if (InstallHelperWizardErrorGet() == null)
            {
                _installdrvletStep++;
                InstallDrvletDiskspace();
            }
            // run the old uninstaller
            //
            if (InstallHelperWizardErrorGet() == null)
            {
                _installdrvletStep++;
                // The old uninstaller runs before cfgmgr is stopped and before the new files are
                // copied.
                InstallHelperUninstaller(_installdrvletPcFile, true);
            }
            // stop cfgmgr
            //
            if (InstallHelperWizardErrorGet() == null)
            {
                _installdrvletStep++;
                InstallDrvletCfgMgrStop(false);
            }
            // copy each drvlet appliation to the PC
            // 
            if (InstallHelperWizardErrorGet() == null)
            {
                // No step increment here, because InstallDrvletDrvlets is expected to advance the
                // counter itself, two steps per drvlet.
                InstallDrvletDrvlets();
            }
            // restart cfgmgr where needed
            //
            if (InstallHelperWizardErrorGet() == null)
            {
                _installdrvletStep++;
                // Restart comes after the copy so cfgmgr picks up the new files.
                InstallDrvletCfgMgrRestart();
            }

            if (InstallHelperWizardErrorGet() == null)
            {
                _installdrvletStep++;
            }
        }
        // done in the background
        private void InstallDrvletWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e)
        {
            OS.Logging.OsLog.WriteDebugMessage("InstallDrvletWorkerrCompleted");
            // done here, gets deleted in InstallDrvletEnd()
        }

        // Net v6 is extracted in the default areas, but of we need to copy it
        // from the CD because the version in the HomeAppWin directory did not match,
        // then we need to install it; it at least tells us what version it is for.
        // 
        // this doesn't get called if there was already an error
        // sets the error code if it was not found
        // uses a member variable so need to call this function from within the thread
        private void InstallDrvletNet6()
        {                
            OS.Logging.OsLog.WriteDebugMessage("InstallDrvletNet6");

            string cdVersion = _setupHelper.GetItemValue(SetupHelper.Section.General, "Net6Version", "Value");
            string needed = _setupHelper.GetItemValue(SetupHelper.Section.General, "Net6NeededButMissing", "Value");

            // An entry for Net6NeededButMissing means the prerequisite is on neither the PC nor
            // the CD, and that is fatal.
            if (!String.IsNullOrEmpty(needed))
            {
                InstallHelperLogError(".NET 6+ missing form PC and CD: " + needed + ", " + cdVersion);
                InstallHelperWizardErrorSet(WizardData.WizardError.Codes.SoftwareGeneral, Strings.Error_Setup29, needed, cdVersion, "");
            }
            else
            {
                string cd6Version = _setupHelper.GetItemValue(SetupHelper.Section.General, "Net6InstallFromCd", "Value");

                // Net6InstallFromCd also stops the install with the same error, reporting the CD
                // version as both the needed and the available version.
                if (!String.IsNullOrEmpty(cd6Version))
                {
                    // this indicates that we need to re-install the v6 prerequsite (it is accompanying this install) so that can handle the runtime version

                    string cdVersion6 = _setupHelper.GetItemValue(SetupHelper.Section.General, "Net6InstallFromCdVersion", "Value");

                    InstallHelperLogError(".NET 6+ needed to be installed from CD: " + cdVersion6);
                    InstallHelperWizardErrorSet(WizardData.WizardError.Codes.SoftwareGeneral, Strings.Error_Setup29, cdVersion6, cdVersion6, "");
                }
                else
                {
                    InstallHelperLog(".NET 6+ prerequsite is installed: " + cdVersion);
                }
            }
        }
        // checks to see if it is ok to install the drvlet, or what is in use
        //
        private void InstallDrvletCheckInUse()
        {
            OS.Logging.OsLog.WriteDebugMessage("InstallDrvletCheckInUse");

            // skip this test if requested
            if(_installdrvletSkipInUse)
            {
                OS.Logging.OsLog.WriteDebugMessage("InstallDrvletCheckInUse - skiping the check");
                return;
            }

            // Walks InUse0, InUse1, ... until a title has no File, so a gap ends the scan early.
            // The first item that is really in use records the error and stops, so only one app is
            // reported.
            for (int item = 0 ; ; item++)
            {
                // find the next in use item
                string inUseTitle = "InUse" + item.ToString();
                string file = _setupHelper.GetItemValue(SetupHelper.Section.InUse, inUseTitle, "File");

                if (file == null)
                {
                    // we are done, so leave loop
                    break;
                }

                string fileUpper = file.ToUpperInvariant();

                // some things we expect to interfere, so ignore them
                //
                string app = _setupHelper.GetItemValue(SetupHelper.Section.InUse, inUseTitle, "App");

                if (String.IsNullOrEmpty(app))
                {
                    // this shouldn't happen, because we tell it what to look for
                    //
                    OS.Logging.OsLog.WriteMessage("no app given for: " + file);
                    // An in-use item with no App cannot match any of the exceptions below, so it
                    // always blocks the install.
                    app = "";
                }
                else
                {
                    string appUpper = app.ToUpperInvariant();

                    // Explorer and cfgmgr are expected to hold files. Cfgmgr gets stopped before
                    // the copy, so it must not block the install here.
                    if(appUpper.EndsWith(@"\EXPLORER.EXE"))
                    {
                        OS.Logging.OsLog.WriteDebugMessage("skipping explorer: " + app);
                        continue;
                    }
                    if(appUpper.EndsWith(@"\KACFGMGR\KACFGMGR.EXE"))
                    {
                        OS.Logging.OsLog.WriteDebugMessage("skipping cfgmgr: " + app);
                        continue;
                    }
                    if(appUpper.Contains(@"\KACFGMGR\") && fileUpper.EndsWith(@"\KACFGMGR"))
                    {
                        OS.Logging.OsLog.WriteDebugMessage("skipping cfgmgr item: " + app);
                        continue;
                    }
                }

                string appTitle = _setupHelper.GetItemValue(SetupHelper.Section.InUse, inUseTitle, "Title");
                InstallHelperLogError("'" + WizardData.Title + "' is in-use by '" + appTitle + "': " + app);

                if (String.IsNullOrEmpty(appTitle))
                {
                    InstallHelperWizardErrorSet(WizardData.WizardError.Codes.InUse, Strings.Error_UninstallInUseRetryNoApp, WizardData.Title, "", "");
                }
                else
                {
                    InstallHelperWizardErrorSet(WizardData.WizardError.Codes.InUse, Strings.Error_UninstallInUseRetry, WizardData.Title, appTitle, "");
                }
                return;
            }

            InstallHelperLog("nothing is in use");
        }
        private void InstallDrvletDiskspace()
        {
            OS.Logging.OsLog.WriteDebugMessage("InstallDrvletDiskspace");
 
            string byteStr = _setupHelper.GetItemValue(SetupHelper.Section.General, "WinFreeSpaceBytes", "Value");
            string freeStr = _setupHelper.GetItemValue(SetupHelper.Section.General, "WinFreeSpaceGB", "Value");
            string okStr = _setupHelper.GetItemValue(SetupHelper.Section.General, "WinAtLeast1GB", "Value");
            string ok2Str = _setupHelper.GetItemValue(SetupHelper.Section.General, "WinAtLeast2GB", "Value");
            string ok10Str = _setupHelper.GetItemValue(SetupHelper.Section.General, "WinAtLeast10GB", "Value");
            InstallHelperLog("Space: " + byteStr + " " + freeStr + "GB " + okStr + " " + ok2Str + " " + ok10Str);

            // The decision rests only on the WinAtLeast1GB flag being exactly "1". A missing or
            // other value fails, and the byte, GB and 2GB/10GB values are only logged.
            if ("1" == _setupHelper.GetItemValue(SetupHelper.Section.General, "WinAtLeast1GB", "Value"))
            {
                InstallHelperLog("Space: have at least 1GB, so we are good to go");
            }
            else
            {
                InstallHelperLogError("Space: not enough disk space");
                InstallHelperWizardErrorSet(WizardData.WizardError.Codes.SoftwareGeneral, Strings.Error_Setup10, "", "", "");
            }
        }
        private void InstallDrvletCfgMgrStop(bool a_force = false)
        {
            OS.Logging.OsLog.WriteDebugMessage("InstallDrvletCfgMgrStop");
            
            // Cleared first so a skipped or failed stop does not leave the flag set from an
            // earlier run.
            _installdrvletCfgMgrStopped = false;

            if (Program._skipStartCfgMgr)
            {
                InstallHelperLog("skip restart of cfgmgr");
                return;
            }
            if(!a_force)
            {
                // Unless forced, cfgmgr is stopped only when its IsOnPc flag is exactly "1".
                if ("1" != _setupHelper.GetItemValue(SetupHelper.Section.Drivers, "Cfgmgr", "IsOnPc"))
                {
                    InstallHelperLog("cfgmgr is not on the PC, so no need to stop it");
                    return;
                }
            }

            // full path to kacfgmgr
            string kacfgmgrPath = _setupHelper.GetItemValue(SetupHelper.Section.Drivers, "Cfgmgr", "PcFile");

            if(String.IsNullOrEmpty(kacfgmgrPath))
            {
                InstallHelperLogError("programmer error: cfgmgr filename missing");
                InstallHelperWizardErrorSet(WizardData.WizardError.Codes.Unexpected, Strings.Error_InstallFile, "kacfgmgr", "", "");
            }
            else
            {
                int exitCode;
                // Any non-zero result from running kacfgmgr with -ox counts as a failed stop and
                // blocks the rest of the install.
                if ((int)InstallHelperRunExe(kacfgmgrPath, @"-ox", "stop cfgmgr", true, false, out exitCode, null, 0, false) != 0)
                {
                    InstallHelperWizardErrorSet(WizardData.WizardError.Codes.InstallStopFailed, Strings.Error_InstallStopAppFailed, Strings.Cfgmgr_Name, "", "");
                }
                else
                {
                    _installdrvletCfgMgrStopped = true;
                }
            }
        }

        private string _installdrvletPcFile;
        private string _installdrvletInstallPath;

        private List<List<string>> _installdrvletCopyInfo; // name, cd-path, pc-path, pc-file, match, cd-version, pc-version

        private volatile int _installdrvletStep;   
        private volatile int _installdrvletSteps;   // count the number of steps 

        private System.ComponentModel.BackgroundWorker _installdrvletWorker;

        private bool _installdrvletCfgMgrStopped;

        private bool _installdrvletSkipInUse;

        #endregion

        #region Install Helper

        private volatile WizardData.WizardError _installhelperWizardError;
        private volatile WizardData.WizardError.Codes _installhelperWizardErrorCode;
        private string _installhelperInstallPath;
        private string _installhelperInstallLog;
        private string _installhelperUnwizardPath;
        private string _installhelperUnwizardExe;

        #endregion

        #region Setup Drvlet

        private System.ComponentModel.BackgroundWorker _setupdrvletWorker;

        private volatile int _setupdrvletStep;

        #endregion

        ///////////////////////////////////////////////////////////////////////////

        #region main

        private bool _initialized;

        private WizardData.WizardError _errorMessage = null;
        
        private ButtonVisibility _visibilityNext;
        
        private ButtonVisibility _visibilityPrev; 

        private bool _atLastSection;

        private System.ComponentModel.BackgroundWorker _backgroundWorker;

        [DllImport("kernel32", EntryPoint = "GetShortPathNameW", CharSet = CharSet.Auto)]
        public static extern UInt32 GetShortPathName(
           string lpszLongPath,
           StringBuilder lpszShortPath,
           int bufSize
        );
        
        private string _setupdriverTempDirShort;
        private string _setupdriverVariablesFile;
        private string _setupdriverVariablesFileShort;
        private string _setupdriverIniFile;
        private string _setupdriverIniFileShort;
        private string _setupdriverStatusFile;
        private string _setupdriverStatusFileShort;
        private System.Diagnostics.Process _setupdriverProcess;
       

        #endregion

        #region Completed section

        private bool _completedIniitalized;
        private bool _completedIsCompleted;
        private SectionStepGraphical _completedGraphicSuccess;
        private SectionStepGraphical _completedGraphicFailed;
        private bool _completedAllowClose;

        #endregion

        #region Documentation section

        private bool _documentationInitialized;
        private bool _documentationInstalling;

        #endregion

        #region Applications section

        private bool _applicationsInitialized;
        private bool _applicationsInstalling;

        // do not localize
        //
        private const string _applicationsSectionName = "Section_Applications";

        #endregion

        #region Software eula section

        private bool _softwareeulaInitialized;

        // do not localize
        //
        private const string _softwareeulaSectionName = "Section_Eula";

        #endregion

        #region Testscan section

        private bool _testscanInitialized;

        // must initialized once done
        private bool _showingDone;
        // must initialized once done
        private bool _sectionDone;

        // got all the needed information
        private int _testscanManualSteps;
        // wait a few seconds before running automatic test scan
        private int _testscanStepWait;
        // mark as done
        private int _testscanStepDone;
        // file for testscan
        private string _testscanImageFile;
        //
        // do not localize
        //
        private const string _testscanSectionName = "Section_TestScan";

        #endregion

        #region Sections Section

        private bool _sectionsInitialized;

        private bool _softwareInitialized;


        // done if true
        private bool _sectionsFilledIn;
        #endregion

        #region Software section

        private bool _softwareProgressInitialized;

        private int _softwareManualSteps;

        private System.Windows.Forms.Timer _softwareTimer;

        private System.Windows.Forms.TableLayoutPanel _softwarePanel;

        #endregion

        private Velneto.LorsaTix.Wizard.WizardData.WizardError _softwareErrorMessage;

        private List<Velneto.LorsaTix.Wizard.WizardData.WizardError.Codes> _softwareErrorCodesToIgnore;
        
        // do not localize
        //
        private const string _softwareSectionName = "Section_Software";
        private const string _softwareSectionNameGeneral = "Section_Install";

        #region Hardware Section

        // done if true
        private bool _hardwareInitialized;
        //
        // do not localize
        //
        private const string _hardwareSectionName = "Section_Hardware";
        private const string _hardwareIdModify = "Modify";
        private const string _hardwareIdSkip = "Skip";
        #endregion

        #region Hardware Find Scanner Section

        private MainForm.HardwareFindScannerStep _hardwarefindscannerstep;

        private bool _hardwarefindscannerHasSteps;

        #endregion

        #region Mediatype Section

        // made it once
        private bool _mediatypeInitialized;
        // allow close
        private bool _mediatypeAllowClose;

        #endregion

        #region Installtype section

        private bool _installtypeIniitalized;
        private bool _installtypeHaveSubChoices;

        // do not localize
        //
        private const string _installtypeSectionName = "Section_InstallType";

        #endregion

        #region Controls

        private System.ComponentModel.IContainer components;
        private Velneto.LorsaTix.Wizard.WizardPanel panelImageOnly;
        private Velneto.LorsaTix.Wizard.WizardPanel panelInstructions;
        private System.Windows.Forms.TableLayoutPanel tablelayoutpanelExit;
        private System.Windows.Forms.TableLayoutPanel tablelayoutpanelNav;
        private Velneto.LorsaTix.Wizard.WizardLabel labelPrompt;
        private Velneto.LorsaTix.Wizard.WizardButton wizardButtonPrev;
        private Velneto.LorsaTix.Wizard.WizardButton wizardButtonNext;
        private Velneto.LorsaTix.Wizard.WizardButton wizardButtonExit;
        private Velneto.LorsaTix.Wizard.WizardButton wizardButtonDocs;
        private Velneto.LorsaTix.Wizard.WizardPanel panelSelection;
        private Velneto.LorsaTix.Wizard.WizardListPanel wizardListSelection;
        private Velneto.LorsaTix.Wizard.WizardPanel panelImageTestScan;
        private System.Windows.Forms.Panel panelMain;
        private System.Windows.Forms.Panel panelPairingId;
        private Velneto.LorsaTix.Wizard.WizardLabel labelPairingIdBefore;
        private Velneto.LorsaTix.Wizard.WizardLabel labelPairingId;
        private System.Windows.Forms.TextBox textBoxPairingId;
        private Velneto.LorsaTix.Wizard.WizardLabel labelInstructions;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanelPairingId;
        private Velneto.LorsaTix.Wizard.WizardLabel labelPairingIdAfter;
        private Velneto.LorsaTix.Wizard.WizardPanel panelSections;
        private Velneto.LorsaTix.Wizard.WizardPanel panelDivider;
        private Velneto.LorsaTix.Wizard.WizardPanel panelProgress;
        private Velneto.LorsaTix.Wizard.WizardListPanel wizardListPanelSections;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanelTestScan;
        private Velneto.LorsaTix.Wizard.WizardLabel wizardLabelTestScanFront;
        private Velneto.LorsaTix.Wizard.WizardLabel wizardLabelTestScanBack;
        private Velneto.LorsaTix.Wizard.WizardPanel wizardPanelTestScanImage;

        #endregion
    }
}
