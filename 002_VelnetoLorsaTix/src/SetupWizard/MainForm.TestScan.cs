/*
 * Runs the test scan section: picture steps the user follows, then a wait step while a scan runs
 * on a background worker, then a done step showing the scanned image. Init loads the steps once
 * and appends the wait and done steps, recording their indices. Start, Next and Previous move
 * _testscanStepCurrent through those steps and return true when the section is left.
 * SectionTestScanDoWork opens the scanner, scans, stores the image path in the done step, and
 * leaves any failure text in _testscanErrorMessage.
 */
using Velneto.LorsaTix.OS;
using Velneto.LorsaTix.OS.Logging;
using Velneto.LorsaTix.OS.Xml;
using Velneto.LorsaTix.Wizard;
using System.ComponentModel;

namespace Velneto.LorsaTix.SetupWizard
{
    public partial class MainForm
    {
        /// <summary>
        /// Deletes the testscan*.png images and marks the section removed, so Init and Start both
        /// skip it afterwards.
        /// </summary>
        protected static void SectionTestScanRemove()
        {
            Installer.RemoveImageFiles("testscan*.png");
            WizardData.RemovedSections.Add(WizardData.WizardSection.TestScan);
        }

        protected void SectionTestScanInit()
        {
            if (_testscanInitialized)
            {
                return;
            }
            _testscanInitialized = true;
            OsLog.WriteDebugMessage("TestScanInit", 0);

            // not in the list
            if (WizardData.RemovedSections.Contains(WizardData.WizardSection.TestScan))
            {
                OsLog.WriteDebugMessage("section was removed, so do not include any", 0);
                return;
            }

            // check for override
            const string ovrTestScanStep = "skiptestscansteps";
            // Only an override value of exactly "1" removes the section; any other value, or none,
            // keeps it.
            string ovr = _setupHelper.GetItemValue(SetupHelper.Section.Overrides, ovrTestScanStep, "");
            if ("1" == ovr)
            {
                OsLog.WriteDebugMessageAlways("told to skip test scan steps", 0, false); // don't include location -- it's ugly and we don't have the install log in the kit
                SectionTestScanRemove();
                return;
            }

            // Wait and done steps are appended only when manual steps exist. The wait index is the
            // manual step count and the done index is one more, so 3 manual steps give wait 3 and
            // done 4. The done step starts with the wait image, which DoWork later replaces with
            // the scanned file.
            _testscanManualSteps = LoadGraphicalSteps(_testscanSteps, "TestScan", WizardXml.WizardXmlType.ImageNumAndLabel, null);
            if (_testscanManualSteps > 0)
            {
                _testscanStepWait = _testscanManualSteps;
                _testscanSteps.Add(new SectionStepGraphical(_setupHelper.FindImage("testscan_wait.png", false), "TestScan_PleaseWait", false));
                _testscanStepDone = _testscanStepWait + 1;
                _testscanSteps.Add(new SectionStepGraphical(_setupHelper.FindImage("testscan_wait.png", false), "TestScan_Done", true));

                wizardLabelTestScanFront.Text = Resources.Strings.TestScan_Front;
                wizardLabelTestScanBack.Text = Resources.Strings.TestScan_Back;
            }
        }

        protected bool SectionTestScanStart(bool fromPrevious, bool checkOnly)
        {
            SectionInfo sectionInfo = new SectionInfo();
            return SectionTestScanStart(fromPrevious, checkOnly, ref sectionInfo);
        }
        /// <summary>
        /// Returns true to skip when the section is removed, not chosen, has no steps, or is
        /// silent. Otherwise it fills sectionInfo, including ShowCompletedWhenDone, and returns
        /// false.
        /// </summary>
        protected bool SectionTestScanStart(bool fromPrevious, bool checkOnly, ref SectionInfo sectionInfo)
        {
            string s = checkOnly ? "   " : "";
            OsLog.WriteDebugMessage(s + "TestScanStart: fromPrevious=" + fromPrevious.ToString() + " checkOnly=" + checkOnly.ToString(), 0);

            // make sure init step is done
            SectionTestScanInit();

            // not in the list
            if (WizardData.RemovedSections.Contains(WizardData.WizardSection.TestScan))
            {
                OsLog.WriteDebugMessage(s + "   section was removed, so skip it", 0);
                return true;
            }

            // customized the install and user selected to deselect it
            if (!SectionInstallTypeSectionIsChecked(CustomChoice.TestScan))
            {
                OsLog.WriteDebugMessage(s + "   not selected so skip section", 0);
                return true;
            }

            // do we have anything to do?
            // note: this happens AFTER checking InstallSectionIsChecked() as this
            // is what will show '100% completed' when the section is done
            if (_testscanManualSteps <= 0)
            {
                OsLog.WriteDebugMessage(s + "   has no steps", 0);
                return true;
            }

            // silent install
            if (WizardData.Silent)
            {
                OsLog.WriteDebugMessage(s + "   slient mode so skip", 0);
                return true;
            }

            // go to the section
            sectionInfo.Name = _testscanSectionName;
            sectionInfo.CustomChoice = CustomChoice.TestScan;
            sectionInfo.ShowCompletedWhenDone = true;
            if (checkOnly)
            {
                return false;
            }
            // Coming back from a later section sets the index just before done, so the following
            // Next shows the done page again without a new scan.
            if (fromPrevious)
            {
                // go to the last step
                OsLog.WriteDebugMessage(s + "   go to the last step", 0);
                _testscanStepCurrent = _testscanStepDone - 1;
                SectionTestScanNext();
                return false;
            }
            // A fresh start uses -1 so that Next moves to step 0 and sets up the panel.
            _testscanStepCurrent = -1;
            SectionTestScanNext();
            return false;
        }
        /// <summary>
        /// At the first step, or at or beyond the done step, this returns true and the wizard
        /// leaves the section backwards; from the done page this means Back never re-enters the
        /// wait step.
        /// </summary>
        protected bool SectionTestScanPrevious()
        {
            if (_testscanStepCurrent <= 0 || _testscanStepCurrent >= _testscanStepDone)
            {
                OsLog.WriteDebugMessage("TestScanPrevious: all done, at first step or last", 0);
                return true;
            }
            --_testscanStepCurrent;
            OsLog.WriteDebugMessage("TestScanPrevious: go to previous step " + _testscanStepCurrent.ToString(), 0);
            DisplayStepGraphical(_testscanSteps[_testscanStepCurrent], null, false);
            return false;
        }
        protected bool SectionTestScanNext()
        {
            // are we done?
            if (_testscanStepCurrent >= _testscanStepDone)
            {
                OsLog.WriteDebugMessage("TestScanNext: all done, at last step", 0);
                return true;
            }
            ++_testscanStepCurrent;
            OsLog.WriteDebugMessage("TestScanNext: go to next step " + _testscanStepCurrent.ToString(), 0);

            // Entering the wait step disables both buttons and starts the background worker; the
            // index stays on the wait step while the worker runs.
            if (_testscanStepCurrent == _testscanStepWait)
            {
                OsLog.WriteDebugMessage("   now at wait step", 0);
                DisplayStepGraphical(_testscanSteps[_testscanStepCurrent], null, false);
                ShowButton(wizardButtonPrev, Wizard.Helper.ButtonVisibility.Disabled);
                ShowButton(wizardButtonNext, Wizard.Helper.ButtonVisibility.Disabled);
                BackgroundWorkerStart(null);
                Done = false;
                return false;
            }

            // show the image and scroll as needed
            if (_testscanStepCurrent == _testscanStepDone)
            {
                OsLog.WriteDebugMessage("   finished wait step", 0);
                InitializeSection(panelImageTestScan, Wizard.Helper.ButtonVisibility.Disabled, Wizard.Helper.ButtonVisibility.Enabled, "", false);
                DisplayStepGraphical(_testscanSteps[_testscanStepCurrent], wizardPanelTestScanImage, false);
                // display 'test scan done' step and set done
                Done = true;
                return false;
            }

            // start section
            if (_testscanStepCurrent == 0)
            {
                InitializeSection(panelImageOnly, Wizard.Helper.ButtonVisibility.Enabled, Wizard.Helper.ButtonVisibility.Enabled, "", false);
            }
            DisplayStepGraphical(_testscanSteps[_testscanStepCurrent], null, false);
            Done = false;
            return false;
        }
        protected CloseType SectionTestScanCloseAllowed()
        {
            OsLog.WriteDebugMessage("TestScanCloseAllowed", 0);
            // Closing is refused while the index is on the wait step, which is when the scan runs.
            if (_testscanStepCurrent == _testscanStepWait)
            {
                return CloseType.Deny;
            }
            return CloseType.Prompt;
        }
        protected CloseType SectionTestScanClosePerform()
        {
            OsLog.WriteDebugMessage("TestScanClosePerform", 0);
            return CloseType.Ok;
        }
        /// <summary>
        /// Runs as the background worker body. The driver timeout starts at 2048 and is replaced by
        /// an integer debugdriver value. Only when debugdriver is empty is an integer debug value
        /// used instead, so a non-numeric debugdriver keeps 2048.
        /// </summary>
        protected void SectionTestScanDoWork(object sender, DoWorkEventArgs e)
        {
            WizardScanner wizardScanner = new WizardScanner();
            OsXmlTask.Status status = OsXmlTask.Status.Busy;

            OsLog.WriteDebugMessage("TestScanDoWork", 0);

            // change test scan timout in order to scan quickly
            int timeout = 2048;
            string s = OsCfg.GetConstIni("debugdriver", "");
            if (!string.IsNullOrEmpty(s))
            {
                int i;
                if (int.TryParse(s, out i))
                {
                    timeout = i;
                }
            }
            else
            {
                s = OsCfg.GetConstIni("debug", "");
                if (!string.IsNullOrEmpty(s))
                {
                    int i;
                    if (int.TryParse(s, out i))
                    {
                        timeout = i;
                    }
                }
            }
            // Debug driver settings are reset both on the open-failure return and at the normal
            // end.
            OsCfg.SetDebugSettingsDrvEnv(timeout);

            // we only handle single image scanners
            _testscanErrorMessage = "";
            // An empty _testscanErrorMessage after this method means the scan succeeded.
            status = wizardScanner.Open();
            if (status != OsXmlTask.Status.Success)
            {
                // Open failures map Busy to scannerbusy, NotOwner to scannernotowner, and any
                // other status to scannernotfound.
                _testscanErrorMessage = "scannernotfound";
                if (status == OsXmlTask.Status.Busy)
                {
                    _testscanErrorMessage = "scannerbusy";
                }
                else if (status == OsXmlTask.Status.NotOwner)
                {
                    _testscanErrorMessage = "scannernotowner";
                }
                OsCfg.ResetDebugSettingsDrvEnv();
                return;
            }

            status = wizardScanner.ScanImage(ref _testscanImageFile);
            // A scan failure records the status name in lower case; on success, the done step is
            // pointed at the scanned file.
            if (status != OsXmlTask.Status.Success)
            {
                _testscanErrorMessage = status.ToString().ToLowerInvariant();
            }
            else
            {
                // setup last step
                _testscanSteps[_testscanStepDone].ImageFileName = _testscanImageFile;
            }
            wizardScanner.Close();
            OsCfg.ResetDebugSettingsDrvEnv();
        }
        /// <summary>
        /// Progress reports are only logged.
        /// </summary>
        protected void SectionTestScanProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            OsLog.WriteDebugMessage("TestScanProgressChanged", 0);
        }
    }
}
