/*
 * Runs the wizard step that installs the driver packages, and the step that asks for the scanner
 * model. InstallDrvletName reads the Drvlet entries from the setup configuration and compares the
 * setupwizard.xml version on the disc with the one on the PC. It also records a copy list and this
 * package's install folder, so it must run before InstallDrvletStart. InstallDrvletStart sizes the
 * progress count and runs InstallDrvletWorkerDoWork on a BackgroundWorker, which walks the
 * prerequisite, in-use, disk-space, uninstall, stop, install and restart stages until one of them
 * records an error through the InstallHelper methods. The caller polls InstallDrvletStatus for
 * progress, then calls InstallDrvletEnd to wait for the worker, finish and collect that error. The
 * model step fills a choice list from WizardData, is shown unless there is at most one choice or
 * the run is silent, and saves the picked model on Next.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Management;
using System.ServiceProcess;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Velneto.LorsaTix.OS;
using Velneto.LorsaTix.OS.Logging;
using Velneto.LorsaTix.Wizard;
using static Velneto.LorsaTix.Wizard.Helper;
using Velneto.LorsaTix.SetupWizard.Resources;


namespace Velneto.LorsaTix.SetupWizard
{
    public partial class MainForm : Form
    {
        #region INSTALL DRVLET

        #region Variables used for availability and installation for all installers

        /// <summary>
        /// One entry per Drvlet item that is on the disc, filled by InstallDrvletName in this
        /// order: name, disc path, PC path, PC file, updatable flag ("1" or "0"), disc version
        /// string, PC version string. InstallDrvletStart reads it without a null check, so
        /// InstallDrvletName must have run first.
        /// </summary>
        private List<List<string>> _installdrvletCopyInfo = null;
        /// <summary>
        /// PC file of the entry whose name matches WizardData.DrvletName; the worker passes it to
        /// InstallHelperUninstaller.
        /// </summary>
        private string _installdrvletPcFile = null;
        /// <summary>
        /// The matching entry's PcPath with "install" appended; the worker hands it to
        /// InstallHelperInit.
        /// </summary>
        private string _installdrvletInstallPath = null;
        /// <summary>
        /// Progress counter that the worker thread raises before each stage and InstallDrvletStatus
        /// reads from the polling thread, hence volatile.
        /// </summary>
        private volatile int _installdrvletStep = 0;
        /// <summary>
        /// Total used as the progress maximum, computed in InstallDrvletStart from the stage list
        /// and the number of copy entries.
        /// </summary>
        private volatile int _installdrvletSteps = 0;

        // used for the background worker
        private BackgroundWorker _installdrvletWorker = null;
        /// <summary>
        /// Set to true only after the stop command for the configuration manager returns no error;
        /// each stop attempt first clears it.
        /// </summary>
        private bool _installdrvletCfgMgrStopped = false;
        /// <summary>
        /// Set by InstallDrvletStart when the caller asked to skip the InUse error, so
        /// InstallDrvletCheckInUse returns without checking.
        /// </summary>
        private bool _installdrvletSkipInUse = false;

        private string _installhelperInstallPath = null;
        private string _installhelperInstallLog = null;
        private string _installhelperUnwizardPath = null;
        private string _installhelperUnwizardExe = null;
        /// <summary>
        /// Error state kept by the InstallHelper methods; volatile because the worker thread sets
        /// it while other threads read it.
        /// </summary>
        private volatile WizardData.WizardError.Codes _installhelperWizardErrorCode = WizardData.WizardError.Codes.NoError;
        private volatile WizardData.WizardError _installhelperWizardError = null;

        #endregion

        #region Variables used by the other sections

        private BackgroundWorker _setupdrvletWorker;
        private volatile int _setupdrvletStep;
        private bool _mediatypeInitialized;
        private bool _mediatypeAllowClose;
        private HardwareFindScannerStep _hardwarefindscannerstep;
        private bool _hardwarefindscannerHasSteps;
        private string _setupdriverTempDirShort;
        private string _setupdriverVariablesFile;
        private string _setupdriverVariablesFileShort;
        private string _setupdriverIniFile;
        private string _setupdriverIniFileShort;
        private string _setupdriverStatusFile;
        private string _setupdriverStatusFileShort;
        private System.Diagnostics.Process _setupdriverProcess;
        private bool _completedIniitalized;
        private bool _completedIsCompleted;
        private SectionStepGraphical _completedGraphicSuccess;
        private SectionStepGraphical _completedGraphicFailed;
        private bool _completedAllowClose;
        private bool _documentationInitialized;
        private bool _documentationInstalling;
        private bool _applicationsInitialized;
        private bool _applicationsInstalling;
        private const string _applicationsSectionName = "Section_Applications";
        private bool _initialized;
        private WizardData.WizardError _errorMessage;
        private ButtonVisibility _visibilityNext;
        private ButtonVisibility _visibilityPrev;
        private bool _softwareeulaInitialized;
        private const string _softwareeulaSectionName = "Section_Eula";
        private bool _installtypeIniitalized;
        private bool _installtypeHaveSubChoices;
        private const string _installtypeSectionName = "Section_InstallType";
        private bool _testscanInitialized;
        private int _testscanManualSteps;
        private int _testscanStepWait;
        private int _testscanStepDone;
        private string _testscanImageFile;
        private const string _testscanSectionName = "Section_TestScan";
        private bool _showingDone;
        private bool _sectionDone;
        private bool _sectionsInitialized;
        private bool _sectionsFilledIn;
        private bool _softwareInitialized;
        private bool _softwareProgressInitialized;
        private int _softwareManualSteps;
        private System.Windows.Forms.Timer _softwareTimer;
        private TableLayoutPanel _softwarePanel;
        private WizardData.WizardError _softwareErrorMessage;
        private List<WizardData.WizardError.Codes> _softwareErrorCodesToIgnore;
        private const string _softwareSectionName = "Section_Software";
        private const string _softwareSectionNameGeneral = "Section_Install";
        private bool _hardwareInitialized;
        private const string _hardwareSectionName = "Section_Hardware";
        private const string _hardwareIdModify = "Modify";
        private const string _hardwareIdSkip = "Skip";
        private bool _atLastSection;
        private BackgroundWorker _backgroundWorker;

        #endregion

        #region Controls

        private IContainer components;
        private WizardPanel panelImageOnly;
        private WizardPanel panelInstructions;
        private TableLayoutPanel tablelayoutpanelExit;
        private TableLayoutPanel tablelayoutpanelNav;
        private WizardLabel labelPrompt;
        private WizardButton wizardButtonPrev;
        private WizardButton wizardButtonNext;
        private WizardButton wizardButtonExit;
        private WizardButton wizardButtonDocs;
        private WizardPanel panelSelection;
        private WizardListPanel wizardListSelection;
        private WizardPanel panelImageTestScan;
        private Panel panelMain;
        private Panel panelPairingId;
        private WizardLabel labelPairingIdBefore;
        private WizardLabel labelPairingId;
        private TextBox textBoxPairingId;
        private WizardLabel labelInstructions;
        private TableLayoutPanel tableLayoutPanelPairingId;
        private WizardLabel labelPairingIdAfter;
        private WizardPanel panelSections;
        private WizardPanel panelDivider;
        private WizardPanel panelProgress;
        private WizardListPanel wizardListPanelSections;
        private TableLayoutPanel tableLayoutPanelTestScan;
        private WizardLabel wizardLabelTestScanFront;
        private WizardLabel wizardLabelTestScanBack;
        private WizardPanel wizardPanelTestScanImage;

        #endregion

        /// <summary>
        /// Returns WizardData.Title when this package's own drvlet is among the disc entries. It
        /// returns null when the configuration is incomplete, when a version can't be read, or when
        /// no drvlet name is set.
        /// </summary>
        protected string InstallDrvletName()
        {
            if (string.IsNullOrEmpty(WizardData.DrvletName))    // we ARE the drvlet
                return null;

            // Rebuilt on every call, so calling again replaces the earlier copy list rather than
            // adding to it.
            _installdrvletCopyInfo = new List<List<string>>();
            bool foundPc = false;

            // Reads Drvlet0, Drvlet1 and so on, and stops at the first index whose Name is
            // missing. The numbering must therefore have no gaps, or later entries are never seen.
            for (int index = 0; true; index++)
            {
                string itemName = "Drvlet" + index.ToString();

                string driverName = _setupHelper.GetItemValue(SetupHelper.Section.Drvlets, itemName, "Name");
                if (driverName == null)
                    break;

                // see if is on CD as a driver to install (not all will be)
                string driverCdPath = _setupHelper.GetItemValue(SetupHelper.Section.Drvlets, itemName, "CdPath");
                // Only drivers with a disc path get a copy entry; the others are logged and
                // skipped without failing the step.
                if (string.IsNullOrEmpty(driverCdPath))
                {
                    // if empty, the driver is not on the CD
                    OsLog.WriteDebugMessage("drvlet is not on CD, so it won't be installed: " + driverName);
                    continue;
                }

                // get the other info
                string driverPcPath = _setupHelper.GetItemValue(SetupHelper.Section.Drvlets, itemName, "PcPath");
                // A disc driver without PcPath or PcFile can't be placed, so the whole step
                // returns null instead of skipping that one driver.
                if (string.IsNullOrEmpty(driverPcPath))
                {
                    OsLog.WriteMessage("do not know where the drvlet needs to go, missing PcPath: " + driverName);
                    return null;
                }

                string driverPcFile = _setupHelper.GetItemValue(SetupHelper.Section.Drvlets, itemName, "PcFile");
                if (string.IsNullOrEmpty(driverPcFile))
                {
                    OsLog.WriteMessage("do not know what the drvlet exe is, missing PcFile: " + driverName);
                    return null;
                }

                // If we need to defer up gradint this device, let the user know
                string updatable = "1";

                // get the version numbers
                string versionStringOnPc;
                // -2 means no setupwizard.xml or no version on the PC, which is normal for a first
                // install; -1 means a read or parse failure and aborts the step.
                long versionNumOnPc = InstallDrvletGetVersion(driverPcPath, -2, out versionStringOnPc);
                if (versionNumOnPc == -1)
                    return null;

                string versionStringOnCd;
                // The disc copy uses the same -2 sentinel, but a missing disc version is treated
                // as an error just below.
                long versionNumOnCd = InstallDrvletGetVersion(driverCdPath, -2, out versionStringOnCd);
                if (versionNumOnCd == -1)
                    return null;

                // must have a valid version number on the CD
                if (versionNumOnCd == -2)
                {
                    OsLog.WriteMessage("CD's setupwizard.xml is missing a version: " + driverCdPath);
                    return null;
                }

                if (versionNumOnPc != -2 && versionNumOnCd < versionNumOnPc)
                {
                    // Do not update the driverlet on the pc.
                    OsLog.WriteDebugMessage("CD v" + versionStringOnCd + " < PC v" + versionStringOnPc);
                    updatable = "0";
                }

                // The entry is recorded whether or not it is updatable, so InstallDrvletStart can
                // report the two versions of a blocked entry.
                _installdrvletCopyInfo.Add(new List<string>() { driverName, driverCdPath, driverPcPath, driverPcFile, updatable, versionStringOnCd, versionStringOnPc });

                // see if this driver is us
                if (driverName == WizardData.DrvletName)
                {
                    OsLog.WriteDebugMessage("drvlet is CD: " + WizardData.Title);
                    foundPc = true;

                    // Only the entry named like WizardData.DrvletName supplies the uninstall file
                    // and install folder. If several entries share that name, the last one wins.
                    _installdrvletPcFile = driverPcFile;
                    // The install folder becomes "<PcPath>\install".
                    _installdrvletInstallPath = OsFile.PathSet(driverPcPath);
                    _installdrvletInstallPath = OsFile.PathAppend(_installdrvletInstallPath, "install");
                }
            }

            // The loop collects the other drivers too, but the step is only usable when this
            // package's own drvlet was found among them.
            if (!foundPc)
            {
                OsLog.WriteMessage("drvlet is not on CD - this is not expected");
                return null;
            }

            return WizardData.Title;
        }

        /// <summary>
        /// Validates the copy list and starts the background install. It returns an error right
        /// away if any entry is not updatable, and otherwise returns null while the worker runs.
        /// </summary>
        protected WizardData.WizardError InstallDrvletStart(ref List<WizardData.WizardError.Codes> errorCodesToSkip)
        {
            OsLog.WriteDebugMessage("InstallDrvletStart");

            _installdrvletSkipInUse = false;

            // An InUse code in the caller's skip list is used up here: it is removed from the
            // caller's list through the ref parameter and turns into a flag for this run only.
            if (errorCodesToSkip.Contains(WizardData.WizardError.Codes.InUse))
            {
                _installdrvletSkipInUse = true;
                errorCodesToSkip.Remove(WizardData.WizardError.Codes.InUse);
            }

            foreach (List<string> info in _installdrvletCopyInfo)
            {
                // Index 4 is the updatable flag; the error is given the PC version (index 6) and
                // the disc version (index 5) of the first blocked entry.
                if (info[4] != "1")
                {
                    // don't allow them to continue install
                    return new WizardData.WizardError(WizardData.WizardError.Codes.WiseSetup2, Strings.Error_Setup2, info[6], info[5], "");
                }
            }

            _installdrvletStep = 0;
            _installdrvletSteps = 0;

            // The total has one extra slot for step 0, so a fresh run reports 0 of N. With two
            // copy entries the total is 7 + 2*2 = 11.
            _installdrvletSteps++; // _installdrvletStep == 0 is "not ready"
            _installdrvletSteps++; // check prereq
            _installdrvletSteps++; // check InUse
            _installdrvletSteps++; // check diskspace
            _installdrvletSteps++; // uninstall
            _installdrvletSteps++; // stop kacfgmgr
            _installdrvletSteps += _installdrvletCopyInfo.Count * 2; // install
            _installdrvletSteps++; // restart kacfgmgr

            // The worker is created once and reused on later runs, so its event handlers are
            // attached only once.
            if (_installdrvletWorker == null)
            {
                _installdrvletWorker = new BackgroundWorker();
                _installdrvletWorker.DoWork += InstallDrvletWorkerDoWorkGuarded;
                _installdrvletWorker.RunWorkerCompleted += InstallDrvletWorkerCompleted;
            }

            // Resetting the last reported step to -1 makes the first InstallDrvletStatus call
            // report even though the step is still 0.
            _installdrvletItem = -1;
            _installdrvletWorker.RunWorkerAsync();

            return null;
        }

        /// <summary>
        /// Meant for polling. It returns null when the step has not changed since the last report
        /// unless force is set, and otherwise fills itemCurrent and itemTotal and returns the
        /// status text.
        /// </summary>
        protected string InstallDrvletStatus(ref int itemCurrent, ref int itemTotal, bool force = false)
        {
            if (!force)
            {
                if (_installdrvletItem == _installdrvletStep)
                    return null;
            }
            _installdrvletItem = _installdrvletStep;

            itemCurrent = _installdrvletStep;
            // The value shown is capped at the total computed in InstallDrvletStart, which counts
            // every step the worker makes.
            if (itemCurrent > _installdrvletSteps)
                itemCurrent = _installdrvletSteps;

            itemTotal = _installdrvletSteps;
            return Strings.Software_Status_Simple;
        }

        protected bool InstallDrvletRunning()
        {
            return _installdrvletWorker != null && _installdrvletWorker.IsBusy;
        }

        /// <summary>
        /// Blocks the calling thread until the worker has finished, then closes the install helper,
        /// writes the "after" directory dump and returns the error the worker recorded, or null on
        /// success.
        /// </summary>
        protected WizardData.WizardError InstallDrvletEnd()
        {
            // Spins on IsBusy with no sleep, using a core until the background install ends.
            while (InstallDrvletRunning())
            {
            }

            InstallHelperEnd();

            // get rid of junk driver in c:\windows\system32
            InstallDrvletDumpDirs("after");

            // return installhelper _wizardError
            return InstallHelperWizardErrorGet();
        }

        // returns number version of 0 to 255.255.255.255, -1 on error, or returnIfNotFound
        // on file does not exit, or there is no version tag
        private long InstallDrvletGetVersion(string path, int returnIfNotFound, out string version)
        {
            // Reads the version attribute of the data element inside setupwizard/info.
            string filePath = OsFile.PathAppend(path, "setupwizard.xml");
            // Set before any early return, so callers always get a string, "0.0" when nothing was
            // found.
            version = "0.0";
            if (!OsFile.Exists(filePath))
            {
                OsLog.WriteDebugMessage("no xml file, so no version to read: " + filePath);
                return returnIfNotFound;
            }

            // Null from the read counts as a hard failure (-1), unlike a missing file, which
            // returns returnIfNotFound.
            string content = OsFile.Read(filePath, Encoding.UTF8, true, true, 500);
            if (content == null)
                return -1;

            content = OsCfg.XmlGetContent(content, "setupwizard");
            content = OsCfg.XmlGetContent(content, "info");

            // get the <data version="1.2.3.4"> or return
            int index = content.IndexOf("<data");
            if (index < 0)
            {
                content = "";
            }
            else
            {
                content = content.Remove(0, index);
                index = content.IndexOf("/>");
                if (index < 0)
                {
                    content = "";
                }
                else
                {
                    content = content.Remove(index);
                }
            }

            // Exactly one ` version="` must be present. None, or more than one, both count as no
            // version.
            string[] items = content.Split(new string[] { " version=\"" }, StringSplitOptions.None);
            if (items.Length != 2)
            {
                OsLog.WriteDebugMessage("no version attribute: " + filePath);
                return returnIfNotFound;
            }

            // The value is the text up to the next double quote; without a closing quote it counts
            // as missing.
            items = items[1].Split(new char[] { '\"' }, StringSplitOptions.None);
            if (items.Length <= 1)
            {
                OsLog.WriteDebugMessage("no version attribute: " + filePath);
                return returnIfNotFound;
            }

            version = items[0];

            int first = 0;
            int second = 0;
            int third = 0;
            int forth = 0;

            // Two to four dot-separated integers are accepted, and missing parts stay 0. For
            // example, "2.5.1" gives 2*16777216 + 5*65536 + 1*256 = 33883392. Anything non-numeric,
            // or with one part or more than four parts, returns -1 rather than returnIfNotFound.
            string[] dots = version.Split('.');
            if ((dots.Length > 4) ||
                (dots.Length < 2) ||
                !int.TryParse(dots[0], out first) ||
                !int.TryParse(dots[1], out second) ||
                (dots.Length > 2 && !int.TryParse(dots[2], out third)) ||
                (dots.Length > 3 && !int.TryParse(dots[3], out forth)))
            {
                OsLog.WriteMessage("invalid version: " + version);
                return -1;
            }

            return ((first * 16777216L) +
                    (second * 65536) +
                    (third * 256) +
                    (forth * 1));
        }

        /// <summary>
        /// Writes directory listings of the manufacturer's common, kacfgmgr and drvlet folders
        /// under system32 into a log subfolder named after tag. It returns false only if an
        /// exception occurs, and true when not on Windows.
        /// </summary>
        private bool InstallDrvletDumpDirs(string tag)
        {
            if (!OsCfg.IsWindows())
            {
                OsLog.WriteDebugMessageAlways("Skip, not running on Windows");
                return true;
            }

            string dumpDir = OsCfg.GetLogFile("dump_" + tag, true);
            try
            {
                OsFile.CreateDirectory(dumpDir);

                // The system32 path is built from the parent of the system special folder, so it
                // resolves to <parent>\system32.
                string dir = Directory.GetParent(OsCfg.GetSpecialFolder(Environment.SpecialFolder.System)).FullName + @"\system32";
                string common = dir + @"\" + WizardData.MfgDir + @"\common";
                string drvlet = dir + @"\" + WizardData.MfgDir + @"\drvlet";
                string kacfgmgr = dir + @"\" + WizardData.MfgDir + @"\kacfgmgr";

                InstallHelperDumpDir(true, common, "*", dumpDir, "dir_windows_system32_common.txt");
                InstallHelperDumpDir(true, kacfgmgr, "*", dumpDir, "dir_windows_system32_kacfgmgr.txt");
                InstallHelperDumpDir(true, drvlet, "*", dumpDir, "dir_windows_system32_drvlet.txt");
            }
            catch (Exception e)
            {
                OsLog.WriteMessage("Unable to dump directory info: " + e.Message);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Win32 GetShortPathNameW: writes the short (8.3) form of lpszLongPath into lpszShortPath.
        /// It returns the number of characters written, the buffer size needed when bufSize is too
        /// small, or 0 on failure.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("kernel32", EntryPoint = "GetShortPathNameW", CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        public static extern uint GetShortPathName(string lpszLongPath, StringBuilder lpszShortPath, int bufSize);

        /// <summary>
        /// Runs on the BackgroundWorker thread. Each stage runs only while
        /// InstallHelperWizardErrorGet is still null, so the first stage that records an error
        /// stops every later one, and the step count stops there. The step is raised before a stage
        /// runs, so the progress shows the stage that is in progress.
        /// </summary>
        void InstallDrvletWorkerDoWork(object sender, DoWorkEventArgs e)
        {
            OsLog.WriteDebugMessage("InstallDrvletWorkerDoWork");
            // Must come first, because it points the InstallHelper logging and error state at this
            // package's install folder.
            InstallHelperInit(_installdrvletInstallPath);

            // make sure .NET 6+ is found
            if (InstallHelperWizardErrorGet() == null)
            {
                _installdrvletStep++;
                InstallDrvletNet6();
            }

            // check for in-use software
            if (InstallHelperWizardErrorGet() == null)
            {
                _installdrvletStep++;
                InstallDrvletCheckInUse();
            }

            // is there disk space
            if (InstallHelperWizardErrorGet() == null)
            {
                _installdrvletStep++;
                InstallDrvletDiskspace();
            }

            // uninstall the WiseSetup6 driverlet
            if (InstallHelperWizardErrorGet() == null)
            {
                _installdrvletStep++;
                InstallHelperUninstaller(_installdrvletPcFile, true, false);
            }

            // stop kacfgmgr
            if (InstallHelperWizardErrorGet() == null)
            {
                _installdrvletStep++;
                InstallDrvletCfgMgrStop();
            }

            // install from the driver folders
            if (InstallHelperWizardErrorGet() == null)
            {
                // No step increment here; the install stage moves the counter itself.
                InstallDrvletDrvlets();
            }

            // reaquire kacfgmgr
            if (InstallHelperWizardErrorGet() == null)
            {
                _installdrvletStep++;
                InstallDrvletCfgMgrRestart();
            }

            // all done
            if (InstallHelperWizardErrorGet() == null)
                _installdrvletStep++;

        }

        /// <summary>
        /// Only logs. Results are collected by InstallDrvletEnd through
        /// InstallHelperWizardErrorGet, not from the event arguments.
        /// </summary>
        void InstallDrvletWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            OsLog.WriteDebugMessage("InstallDrvletWorkerrCompleted");
        }

        /// <summary>
        /// Runs InstallDrvletWorkerDoWork and records an exception from any stage as an error, so
        /// InstallDrvletEnd collects it through InstallHelperWizardErrorGet.
        /// </summary>
        private void InstallDrvletWorkerDoWorkGuarded(object sender, DoWorkEventArgs e)
        {
            try
            {
                InstallDrvletWorkerDoWork(sender, e);
            }
            catch (Exception ex)
            {
                InstallHelperLogError("install stage threw an exception: " + ex.Message);
                InstallHelperWizardErrorSet(WizardData.WizardError.Codes.Unexpected, Strings.Error_InstallFile, WizardData.Title);
            }
        }

        /// <summary>
        /// Reads flags that the setup configuration gives about the .NET 6 prerequisite and records
        /// an error if either is set.
        /// </summary>
        private void InstallDrvletNet6()
        {
            OsLog.WriteDebugMessage("InstallDrvletNet6");

            string net6Version = _setupHelper.GetItemValue(SetupHelper.Section.General, "Net6Version",          "Value");
            string net6Missing = _setupHelper.GetItemValue(SetupHelper.Section.General, "Net6NeededButMissing", "Value");
            // Any non-empty Net6NeededButMissing value means it is on neither the PC nor the disc,
            // which is an error.
            if (!string.IsNullOrEmpty(net6Missing))
            {
                InstallHelperLogError(".NET 6+ missing form PC and CD: " + net6Missing + ", " + net6Version);
                InstallHelperWizardErrorSet(WizardData.WizardError.Codes.SoftwareGeneral, Strings.Error_Setup29, net6Missing, net6Version);
                return;
            }

            string net6FromCd = _setupHelper.GetItemValue(SetupHelper.Section.General, "Net6InstallFromCd", "Value");
            // Any non-empty Net6InstallFromCd value also ends in an error: this stage does not
            // install .NET 6 from the disc, it only reports the version that would be needed.
            if (!string.IsNullOrEmpty(net6FromCd))
            {
                string net6FromCdVersion = _setupHelper.GetItemValue(SetupHelper.Section.General, "Net6InstallFromCdVersion", "Value");
                InstallHelperLogError(".NET 6+ needed to be installed from CD: " + net6FromCdVersion);
                InstallHelperWizardErrorSet(WizardData.WizardError.Codes.SoftwareGeneral, Strings.Error_Setup29, net6FromCdVersion, net6FromCdVersion);
                return;
            }

            InstallHelperLog(".NET 6+ prerequsite is installed: " + net6Version);
        }

        /// <summary>
        /// Walks the InUse0, InUse1 and later entries until File is missing, and records an InUse
        /// error for the first entry that is not excepted. Only one holder is ever reported.
        /// </summary>
        private void InstallDrvletCheckInUse()
        {
            OsLog.WriteDebugMessage("InstallDrvletCheckInUse");

            if (_installdrvletSkipInUse)
            {
                OsLog.WriteDebugMessage("InstallDrvletCheckInUse - skiping the check");
                return;
            }

            for (int index = 0; true; index++)
            {
                string itemName = "InUse" + index.ToString();

                // get file that must not be in use
                string inUseFileOrFolder = _setupHelper.GetItemValue(SetupHelper.Section.InUse, itemName, "File");
                if (inUseFileOrFolder == null)
                    break;

                // Compared in upper case, so the suffix and folder tests below ignore case.
                string inUseFileOrFolderUpper = inUseFileOrFolder.ToUpperInvariant();

                // get app that is using it
                string inUseApp = _setupHelper.GetItemValue(SetupHelper.Section.InUse, itemName, "App");
                // An entry without an app is still reported as in use, with an empty app name; it
                // only skips the exceptions below.
                if (string.IsNullOrEmpty(inUseApp))
                {
                    OsLog.WriteMessage("no app given for: " + inUseFileOrFolder);
                    inUseApp = "";
                }
                else
                {
                    string inUseAppUpper = inUseApp.ToUpperInvariant();

                    // Explorer is never reported as a blocker.
                    if (inUseAppUpper.EndsWith(@"\EXPLORER.EXE"))
                    {
                        OsLog.WriteDebugMessage("skipping explorer: " + inUseApp);
                        continue;
                    }

                    // The configuration manager's executable, and any program under a kacfgmgr
                    // folder that holds a path ending in kacfgmgr, are not reported. The worker
                    // stops that program in a later stage.
                    if (inUseAppUpper.EndsWith(@"\KACFGMGR\KACFGMGR.EXE"))
                    {
                        OsLog.WriteDebugMessage("skipping cfgmgr: " + inUseApp);
                        continue;
                    }

                    if (inUseAppUpper.Contains(@"\KACFGMGR\") && inUseFileOrFolderUpper.EndsWith(@"\KACFGMGR"))
                    {
                        OsLog.WriteDebugMessage("skipping cfgmgr item: " + inUseApp);
                        continue;
                    }
                }

                // lets tell the user about it
                string appTitle = _setupHelper.GetItemValue(SetupHelper.Section.InUse, itemName, "Title");
                InstallHelperLogError("'" + WizardData.Title + "' is in-use by '" + appTitle + "': " + inUseApp);
                // With no Title the message names only the package; otherwise it also names the
                // program that holds the file.
                if (string.IsNullOrEmpty(appTitle))
                    InstallHelperWizardErrorSet(WizardData.WizardError.Codes.InUse, Strings.Error_UninstallInUseRetryNoApp, WizardData.Title);
                else
                    InstallHelperWizardErrorSet(WizardData.WizardError.Codes.InUse, Strings.Error_UninstallInUseRetry, WizardData.Title, appTitle);

                return;
            }

            InstallHelperLog("nothing is in use");
        }

        /// <summary>
        /// Logs the free-space values from the setup configuration, but only WinAtLeast1GB decides
        /// the result: it must equal "1", or the stage records a SoftwareGeneral error.
        /// </summary>
        private void InstallDrvletDiskspace()
        {
            OsLog.WriteDebugMessage("InstallDrvletDiskspace");

            string space = _setupHelper.GetItemValue(SetupHelper.Section.General, "WinFreeSpaceBytes", "Value");
            string gb    = _setupHelper.GetItemValue(SetupHelper.Section.General, "WinFreeSpaceGB"   , "Value");
            string gb1   = _setupHelper.GetItemValue(SetupHelper.Section.General, "WinAtLeast1GB"    , "Value");
            string gb2   = _setupHelper.GetItemValue(SetupHelper.Section.General, "WinAtLeast2GB"    , "Value");
            string gb10  = _setupHelper.GetItemValue(SetupHelper.Section.General, "WinAtLeast10GB"   , "Value");

            InstallHelperLog("Space: " + space + " " + gb + "GB " + gb1 + " " + gb2 + " " + gb10);

            // minimum CFS : 1024*1024*1024*1
            if ("1" == _setupHelper.GetItemValue(SetupHelper.Section.General, "WinAtLeast1GB", "Value"))
                InstallHelperLog("Space: have at least 1GB, so we are good to go");
            else
            {
                InstallHelperLogError("Space: not enough disk space");
                InstallHelperWizardErrorSet(WizardData.WizardError.Codes.SoftwareGeneral, Strings.Error_Setup10);
                return;
            }
        }

        /// <summary>
        /// Stops the configuration manager by running its PC executable with "-ox". It is a no-op
        /// when Program._skipStartCfgMgr is set, and also when the setup configuration says it is
        /// not on the PC, unless a_force is set.
        /// </summary>
        private void InstallDrvletCfgMgrStop(bool a_force = false)
        {
            OsLog.WriteDebugMessage("InstallDrvletCfgMgrStop");

            // Cleared before any early return, so a skipped or failed stop always leaves it false.
            _installdrvletCfgMgrStopped = false;

            if (Program._skipStartCfgMgr)
            {
                InstallHelperLog("skip restart of cfgmgr");
                return;
            }

            if (!a_force && "1" != _setupHelper.GetItemValue(SetupHelper.Section.Drivers, "Cfgmgr", "IsOnPc"))
            {
                InstallHelperLog("cfgmgr is not on the PC, so no need to stop it");
                return;
            }

            string cfgmgrFile = _setupHelper.GetItemValue(SetupHelper.Section.Drivers, "Cfgmgr", "PcFile");
            if (string.IsNullOrEmpty(cfgmgrFile))
            {
                InstallHelperLogError("programmer error: cfgmgr filename missing");
                InstallHelperWizardErrorSet(WizardData.WizardError.Codes.Unexpected, Strings.Error_InstallFile, "kacfgmgr");
                return;
            }

            int exitCode;
            // Any result other than NoError counts as failure, whatever the exit code was; the exit
            // code itself is not checked.
            if (InstallHelperRunExe(cfgmgrFile, "-ox", "stop cfgmgr", true, false, out exitCode) != WizardData.WizardError.Codes.NoError)
            {
                InstallHelperWizardErrorSet(WizardData.WizardError.Codes.InstallStopFailed, Strings.Error_InstallStopAppFailed, Strings.Cfgmgr_Name);
                return;
            }

            _installdrvletCfgMgrStopped = true;
        }
        #endregion

        #region MODEL SETUP

        // "Hardware" Window

        #region GET HARDWARE MODEL

        protected static void SectionHardwareModelRemove()
        {

        }

        /// <summary>
        /// Adds one choice per model that WizardData lists, for index 0 upward until a name comes
        /// back empty. Nothing is added unless WizardData.ConnectionMix is set.
        /// </summary>
        protected void SectionHardwareModelInit()
        {
            OsLog.WriteDebugMessage("HardwareModelInit");

            // dynamically create a list of 3220 and 3250 suffixes

            if (WizardData.ConnectionMix)
            {
                for (int index = 0; true; index++)
                {
                    string name = WizardData.ModelNameByIndex(index);
                    if (string.IsNullOrEmpty(name))
                        break;

                    _hardwareModelChoices.AddOption(WizardData.ModelNumberByIndex(index), name, false, "");
                }
            }
        }

        /// <summary>
        /// Returns true when the step should be skipped and false when it is, or would be, shown.
        /// With checkOnly set it only answers that question and changes nothing on screen.
        /// </summary>
        protected bool SectionHardwareModelStart(bool fromPrevious, bool checkOnly)
        {
            string m = checkOnly ? "   " : "";
            OsLog.WriteDebugMessage(m + "HardwareModelStart: fromPrevious=" + fromPrevious.ToString() + " checkOnly=" + checkOnly.ToString());

            // With zero or one choice there is nothing to ask, so the step is skipped.
            if (_hardwareModelChoices.Count <= 1)
            {
                OsLog.WriteDebugMessage(m + "   has no steps");
                // skip if we have no model choices
                return true;
            }

            // Silent runs skip the question and leave _hardwareModel as it is.
            if (WizardData.Silent)
            {
                OsLog.WriteDebugMessage(m + "   slient mode so skip");
                //set whatever is the current model in the registry and move on
                return true;
            }

            if (checkOnly)
                return false;

            // When coming back from a later step, the earlier pick is kept. Otherwise the defaults
            // are applied and the first checked choice becomes the model, or empty if none is
            // checked.
            if (!fromPrevious)
            {
                // look for value attribute
                _hardwareModelChoices.CheckAllDefaults();

                // find the chosen one
                _hardwareModel = "";
                for (int index = 0; index < _hardwareModelChoices.Count; index++)
                {
                    if (_hardwareModelChoices.IsChecked(_hardwareModelChoices.Name(index)))
                    {
                        _hardwareModel = _hardwareModelChoices.Name(index);
                        break;
                    }
                }
            }

            // Next stays hidden until a model is known; SectionModelEventHandler shows it once the
            // user picks one.
            ButtonVisibility validInput = string.IsNullOrEmpty(_hardwareModel) ? ButtonVisibility.Hidden : ButtonVisibility.Enabled;

            InitializeSection(panelSelection, ButtonVisibility.Enabled, validInput, Strings.Completed_LabelModel, false);
            Done = false;

            // Each choice sends its name as sender to SectionModelEventHandler when picked.
            _hardwareModelChoices.FillPanel(wizardListSelection, SectionModelEventHandler);
            return false;
        }

        protected bool SectionHardwareModelPrevious()
        {
            OsLog.WriteDebugMessage("HardwareModelPrevious: all done, only one step");
            return true;
        }

        /// <summary>
        /// Stores the chosen model in WizardData.SettingModelNumber, so the next run of the wizard
        /// can see that this step already ran.
        /// </summary>
        protected bool SectionHardwareModelNext()
        {
            OsLog.WriteDebugMessage("HardwareModelNext: all done, only one step");

            // save in XML, so the next invocation of setupwizard will know it already ran
            WizardData.SettingModelNumber = _hardwareModel;
            return true;
        }

        /// <summary>
        /// Closing during this step asks the user first; SectionHardwareModelClosePerform then
        /// always lets the close go ahead.
        /// </summary>
        protected CloseType SectionHardwareModelCloseAllowed()
        {
            OsLog.WriteDebugMessage("HardwareModelCloseAllowed");
            return CloseType.Prompt;
        }

        protected CloseType SectionHardwareModelClosePerform()
        {
            OsLog.WriteDebugMessage("HardwareModelClosePerform");
            return CloseType.Ok;
        }

        protected string SectionHardwareModelGetModel()
        {
            OsLog.WriteDebugMessage("HardwareModelGetModel");
            return _hardwareModel;
        }

        /// <summary>
        /// Takes the sender as the picked choice's name and accepts it only if it matches a known
        /// choice. It then stores it and enables Next; any other sender is ignored.
        /// </summary>
        private void SectionModelEventHandler(object sender, EventArgs e)
        {
            for (int index = 0; index < _hardwareModelChoices.Count; index++)
            {
                if (_hardwareModelChoices.Name(index) == (string)sender)
                {
                    _hardwareModel = (string)sender;
                    ShowButton(wizardButtonNext, ButtonVisibility.Enabled);
                    return;
                }
            }
        }

        #endregion

        #endregion

    }
}
