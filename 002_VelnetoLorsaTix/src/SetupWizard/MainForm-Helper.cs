using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Velneto.LorsaTix.OS.Logging;
using Velneto.LorsaTix.SetupWizard.Resources;
using Velneto.LorsaTix.Wizard;

namespace Velneto.LorsaTix.SetupWizard
{
    /// <summary>
    /// Main form for setup wizard.
    /// Helper methods.
    /// </summary>
    public partial class MainForm : Form
    {
        #region Software

        /// <summary>
        /// Run in background thread to perform action (like install driver)
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">Event arguments</param>
        protected void SectionSoftwareDoWork(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = sender as BackgroundWorker;
            OsLog.WriteDebugMessage("SoftwareDoWork", 0);
            
            // set language for .NET framework processes
            Wizard.Helper.SetLanguage();

            // warn about unsigned software on windows vista (and above)
            string message;
            if (SectionInstallTypeSectionIsChecked(CustomChoice.SoftwareDrivers) && 
                SectionSoftwareDriverIsChecked(DriverChoice.Wia))
            {
                // Stays empty on other Windows versions, so no warning is shown there.
                message = "";
                
                if (OS.OsCfg.IsWindows7() || OS.OsCfg.IsWindowsVista())
                {
                    message = Strings.Software_Unsigned_Win7;
                }
                else if (OS.OsCfg.IsWindowsXp())
                {
                    message = Strings.Software_Unsigned_WinXP;
                }

                if (message != "")
                {
                    // show the warning
                    Wizard.MessageBox.ShowWarning(this, message, DialogResult.OK, MessageBoxButtons.OK,
                                                MessageBoxDefaultButton.Button1);                    
                }
            }

            // init all sub-sections
            OsLog.WriteDebugMessage("SoftwareDoWork - get total steps", 0);
            // Starting at Main and advancing once means Main itself is never initialized; for Auto
            // the first sub-section initialized is DriverDrvlet, for other types the loop body
            // never runs and totalSteps stays 0.
            _softwareSubSection = SubSection.Main;
            SectionSoftwareSubSectionNext();
            int totalSteps = 0;
            int steps;
            // Two passes over the same sub-section sequence: this first pass only asks each
            // sub-section for its step count so the overall total is known before any progress is
            // reported. Any init error stops the whole run before anything is installed.
            while (_softwareSubSection != SubSection.Done)
            {
                _softwareErrorMessage = SectionSoftwareDoWorkInit(out steps);

                if (_softwareErrorMessage != null)
                {
                    return;
                }

                totalSteps += steps;

                SectionSoftwareSubSectionNext();
            }

            // work each sub-section
            OsLog.WriteDebugMessage("SoftwareDoWork - perform sub-sections", 0);
            // Second pass restarts at Main and runs each sub-section in turn; the first pass left
            // _softwareSubSection at Done, so it must be reset here.
            _softwareSubSection = SubSection.Main;
            int stepsCompleted = 0;
            int stepsTotal = totalSteps;
            bool ranSomething;
            while (_softwareSubSection != SubSection.Done)
            {
                // The ignore list is passed by reference so a sub-section can read the codes the
                // user already chose to ignore on an earlier run.
                _softwareErrorMessage = SectionSoftwareDoWorkStart(ref _softwareErrorCodesToIgnore, _softwareDriverInstall,
                                                                   out ranSomething);
                if (_softwareErrorMessage != null)
                {
                    return;
                }

                if (ranSomething)
                {
                    // init tracking data
                    int itemCurrent = 0;
                    // -1 marks that the worker has not yet reported its item total;
                    // SectionSoftwareDoWorkGetStatus uses this to add the total only once.
                    int itemTotal = -1;
                    bool itRan = false;

                    // work until done
                    while (SectionSoftwareDoWorkRunning())
                    {
                        // notify of new status
                        SectionSoftwareDoWorkGetStatus(worker, ref itemCurrent, ref itemTotal,
                                                       stepsCompleted, ref stepsTotal, ref itRan);

                        // delay before getting updated status
                        System.Threading.Thread.Sleep(100);
                    }

                    // make sure we were notified of last item
                    if (stepsTotal > 0)
                    {
                        // One forced status read after the worker stops, so the final item count
                        // is captured even if it finished between polls.
                        SectionSoftwareDoWorkGetStatus(worker, ref itemCurrent, ref itemTotal,
                                                       stepsCompleted, ref stepsTotal, ref itRan,
                                                       true);
                    }

                    // final delay before checking if done
                    System.Threading.Thread.Sleep(250);

                    // end work
                    _softwareErrorMessage = SectionSoftwareDoWorkEnd();

                    if (_softwareErrorMessage == null)
                    {
                        // confirm that everything ran ok
                        if (!itRan || itemCurrent < itemTotal)
                        {
                            OsLog.WriteMessage("SoftwareDoWork - setup did not complete correctly: " + itRan + "," + itemCurrent + "," + itemTotal, 0);
                            _softwareErrorMessage = new WizardData.WizardError(WizardData.WizardError.Codes.SoftwareGeneral,
                                                                               Strings.Error_SetupGeneral,
                                                                               GetSoftwareStepName(),
                                                                               "-2", "");
                        }
                    }
                        
                    // The sub-section is advanced before returning so a retry starts with the next
                    // sub-section and does not repeat the one that just finished.
                    if (_softwareErrorMessage != null)
                    {
                        // move onto next step (since we don't want to re-try if it was successful)
                        SectionSoftwareSubSectionNext();

                        // if it is a reboot and we installed the app, then we are really 
                        // wanting the reset and install to happen
                        if (_softwareErrorMessage.Code == WizardData.WizardError.Codes.Reboot &&
                            _softwareSubSection != SubSection.Done)
                        {
                            OsLog.WriteMessage("SoftwareDoWork - change to RebootAndReInstall", 0);
                            _softwareErrorMessage.Code = WizardData.WizardError.Codes.RebootAndReInstall;
                            _softwareErrorMessage.Text = Strings.Error_InstallRebootRestart;
                        }

                        // got an error, stop running
                        return;
                    }

                    // reset status for next item
                    stepsCompleted += itemTotal;
                }

                // move on to next step
                SectionSoftwareSubSectionNext();
            }
        }

        /// <summary>
        /// Initialize the setup for the sub-section
        /// </summary>
        /// <param name="numberSteps">Number of steps for sub-section</param>
        /// <returns>Non-null error object if there was an error</returns>
        private WizardData.WizardError SectionSoftwareDoWorkInit(out int numberSteps)
        {
            OsLog.WriteDebugMessage("SectionSoftwareDoWorkInit", 0);

            // default
            numberSteps = 0;

            // Init only has work for the DriverDrvlet sub-section of Auto and GenericApp installs;
            // every other case reports zero steps and no error.
            if (WizardData.Type == WizardData.InstallType.Auto ||
                WizardData.Type == WizardData.InstallType.GenericApp)
            {
                if (_softwareSubSection == SubSection.DriverDrvlet)
                {
                    return SetupDrvletInit(out numberSteps);
                }

                // driver section has no init
                return null;
            }
            if (WizardData.Type == WizardData.InstallType.Drvlet)
            {
                // drvlet section has no init
                return null;
            }

            OsLog.WriteMessage("missing support for InstallType: " + WizardData.Type, 0);
            // An unknown install type is reported as a general software error so the run stops
            // instead of silently doing nothing.
            return new WizardData.WizardError(WizardData.WizardError.Codes.SoftwareGeneral,
                                              Strings.Software_StepName_App,
                                              "", "", "");
        }

        /// <summary>
        /// Starts the sub-section
        /// </summary>
        /// <returns>Error message.  Null if it was successful</returns>
        private WizardData.WizardError SectionSoftwareDoWorkStart(ref List<WizardData.WizardError.Codes> errorCodesToSkip, bool driverInstall, out bool hasWork)
        {
            OsLog.WriteDebugMessage("SectionSoftwareDoWorkStart", 0);

            // always assume there is work to do
            hasWork = true;

            if (WizardData.Type == WizardData.InstallType.Auto ||
                WizardData.Type == WizardData.InstallType.GenericApp)
            {
                if (_softwareSubSection == SubSection.DriverDrvlet)
                {
                    return SetupDrvletStart(ref errorCodesToSkip, out hasWork);
                }
                return SetupDriverStart(ref errorCodesToSkip, driverInstall);
            }
            if (WizardData.Type == WizardData.InstallType.Drvlet)
            {
                return InstallDrvletStart(ref errorCodesToSkip);
            }

            OsLog.WriteMessage("missing support for InstallType: " + WizardData.Type, 0);
            return new WizardData.WizardError(WizardData.WizardError.Codes.SoftwareGeneral,
                                              Strings.Software_StepName_App,
                                              "", "", "");
        }

        /// <summary>
        /// Get status from object doing the work
        /// </summary>
        /// <param name="worker">Background worker to report progress to</param>
        /// <param name="itemCurrent">Current item of the sub-section</param>
        /// <param name="itemTotal">Total items of the sub-section</param>
        /// <param name="itemsCompleted">Items completed by earlier sub-sections</param>
        /// <param name="itemsTotal">Total items of all sub-sections</param>
        /// <param name="itRan">Set when the install reported any status</param>
        /// <param name="force">Force getting the status</param>
        private void SectionSoftwareDoWorkGetStatus(BackgroundWorker worker,
                                                    ref int itemCurrent,
                                                    ref int itemTotal,
                                                    int itemsCompleted,
                                                    ref int itemsTotal,
                                                    ref bool itRan,
                                                    bool force = false)
        {
            // only set the total items to process when first starting
            bool first = _softwareSubSection == SubSection.Main && itemTotal == -1;

            // update object doing the work
            string message;
            if (WizardData.Type == WizardData.InstallType.Auto ||
                WizardData.Type == WizardData.InstallType.GenericApp)
            {
                if (_softwareSubSection == SubSection.DriverDrvlet)
                {
                    message = SetupDrvletStatus(ref itemCurrent, ref itemTotal, force);
                }
                else
                {
                    message = SetupDriverStatus(ref itemCurrent, ref itemTotal, force);
                }
            }
            else if (WizardData.Type == WizardData.InstallType.Drvlet)
            {
                message = InstallDrvletStatus(ref itemCurrent, ref itemTotal, force);
            }
            else
            {
                OsLog.WriteMessage("missing support for InstallType: " + WizardData.Type, 0);
                message = null;
            }

            // check if the install ran at all
            if (message == null)
            {
                // A null status means the worker has not reported yet, so itRan stays false and
                // nothing is sent to the UI.
                return;
            }
            itRan = true;

            // update count
            if (first)
            {
                itemsTotal += itemTotal;
            }

            // update message
            int total = itemCurrent + itemsCompleted;
            if (WizardData.Type == WizardData.InstallType.Auto ||
                WizardData.Type == WizardData.InstallType.GenericApp)
            {
                message = String.Format(Strings.Software_Status, message, total, itemsTotal);
            }
            else if (WizardData.Type == WizardData.InstallType.Drvlet)
            {
                // Drvlet installs show a fixed message without counts.
                message = Strings.Software_Status_Simple;
            }
            else
            {
                OsLog.WriteMessage("missing support for InstallType: " + WizardData.Type, 0);
                message = Strings.Software_Status_Simple;
            }

            // report progress report
            worker.ReportProgress(0, 
                new SoftwareProgress(message, total, itemsTotal));
        }

        /// <summary>
        /// Find out if the object doing the work is still running
        /// </summary>
        /// <returns>true to continue waiting</returns>
        private bool SectionSoftwareDoWorkRunning()
        {
            if (WizardData.Type == WizardData.InstallType.Auto ||
                WizardData.Type == WizardData.InstallType.GenericApp)
            {
                if (_softwareSubSection == SubSection.DriverDrvlet)
                {
                    return SetupDrvletRunning();
                }
                return SetupDriverRunning();
            }
            if (WizardData.Type == WizardData.InstallType.Drvlet)
            {
                return InstallDrvletRunning();
            }

            OsLog.WriteMessage("missing support for InstallType: " + WizardData.Type, 0);
            return false;
        }

        /// <summary>
        /// Wrap up background work
        /// </summary>
        /// <returns>returns null if there was no error</returns>
        private WizardData.WizardError SectionSoftwareDoWorkEnd()
        {
            OsLog.WriteDebugMessage("SectionSoftwareDoWorkEnd", 0);
            if (WizardData.Type == WizardData.InstallType.Auto ||
                WizardData.Type == WizardData.InstallType.GenericApp)
            {
                if (_softwareSubSection == SubSection.DriverDrvlet)
                {
                    return SetupDrvletEnd();
                }
                return SetupDriverEnd();
            }
            if (WizardData.Type == WizardData.InstallType.Drvlet)
            {
                return InstallDrvletEnd();
            }

            OsLog.WriteMessage("missing support for InstallType: " + WizardData.Type, 0);
            return null;
        }

        /// <summary>
        /// Move on to the next step
        /// </summary>
        private void SectionSoftwareSubSectionNext()
        {
            OsLog.WriteDebugMessage("SectionSoftwareSubSectionNext", 0);
            if (WizardData.Type == WizardData.InstallType.Auto)
            {
                if (_softwareSubSection == SubSection.Main)
                {
                    _softwareSubSection = SubSection.DriverDrvlet;
                }
                else
                {
                    _softwareSubSection = SubSection.Done;
                }
            }
            else if (WizardData.Type == WizardData.InstallType.GenericApp)
            {
                _softwareSubSection = SubSection.Done;
            }
            else if (WizardData.Type == WizardData.InstallType.Drvlet)
            {
                _softwareSubSection = SubSection.Done;
            }
            else
            {
                OsLog.WriteMessage("missing support for InstallType: " + WizardData.Type, 0);
                _softwareSubSection = SubSection.Done;
            }
        }

        /// <summary>
        /// Handle progress report event from background worker.
        /// </summary>
        /// <param name="sender">Object sending event</param>
        /// <param name="e">Arguments</param>
        protected void SectionSoftwareProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            OsLog.WriteDebugMessage("SoftwareProgressChanged", 0);
            if (e.UserState != null)
            {
                SoftwareProgress progress = e.UserState as SoftwareProgress;
                string text = progress.Text;
                OsLog.WriteDebugMessage("   next component: " + text + "(" + progress.ItemCurrent + " of " + progress.ItemTotal + ")", 0);

                // ItemCurrent is 1-based and names the item now in progress, so one is subtracted
                // to show only completed items; a zero total is skipped to avoid dividing by zero.
                // For example, item 3 of 10 gives 20%.
                if (progress.ItemCurrent > 0 && progress.ItemTotal != 0)
                {
                    int itemCurrent = progress.ItemCurrent - 1;
                    if (itemCurrent > progress.ItemTotal)
                    {
                        itemCurrent = progress.ItemTotal;
                    }
                    SectionSoftwareUpdateProgress((itemCurrent * 100) / progress.ItemTotal);
                }

                // Every manual step shows the same component name, so the text is correct
                // whichever step graphic is showing.
                for (int i = 0; i < _softwareManualSteps; i++ )
                {
                    _softwareSteps[i].TextName = text;
                }
                DisplayStepGraphical(_softwareSteps[_softwareStepCurrent], null, true);
            }
        }

        /// <summary>
        /// Handle completion of background worker.
        /// </summary>
        /// <param name="sender">object sending event</param>
        /// <param name="e">arguments</param>
        protected CompletedType SectionSoftwareRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            OsLog.WriteDebugMessage("SoftwareRunWorkerCompleted", 0);
            if (_softwareErrorMessage != null)
            {
                bool performAbort = true;

                // set graphical
                _softwareStepCurrent = _softwareManualSteps;
                SectionSoftwareUpdateImageIndicators();

                if (_softwareErrorMessage.IsAbortRetryIgnore)
                {
                    DialogResult result =
                        Wizard.MessageBox.ShowError(
                            this,
                            _softwareErrorMessage.Text,
                            DialogResult.Ignore,
                            MessageBoxButtons.AbortRetryIgnore,
                            MessageBoxDefaultButton.Button2
                            );
                    // Both Retry and Ignore restart the background work; Ignore also records the
                    // error code so the next run skips over it. The dialog defaults to Ignore.
                    if (DialogResult.Abort != result)
                    {
                        // retry
                        if (DialogResult.Ignore == result)
                        {
                            _softwareErrorCodesToIgnore.Add(_softwareErrorMessage.Code);
                        }

                        // Returning Ok after a restart keeps the wizard on this page while the new
                        // run works.
                        SectionSoftwareStartBackground();
                        return CompletedType.Ok;
                    }
                }
                else if (_softwareErrorMessage.IsRetryCancel)
                {
                    if (DialogResult.Cancel !=
                        Wizard.MessageBox.ShowError(
                            this,
                            _softwareErrorMessage.Text,
                            DialogResult.Cancel,
                            MessageBoxButtons.RetryCancel,
                            MessageBoxDefaultButton.Button1
                            ))
                    {
                        // retry
                        SectionSoftwareStartBackground();
                        return CompletedType.Ok;
                    }
                }
                else if (_softwareErrorMessage.IsWarning)
                {
                    // is just a warning, so do not abort
                    performAbort = false;

                    Wizard.MessageBox.ShowWarning(
                        this,
                        _softwareErrorMessage.Text,
                        DialogResult.OK,
                        MessageBoxButtons.OK,
                        MessageBoxDefaultButton.Button1
                        );
                }
                else
                {
                    Wizard.MessageBox.ShowError(
                        this,
                        _softwareErrorMessage.Text,
                        DialogResult.OK,
                        MessageBoxButtons.OK,
                        MessageBoxDefaultButton.Button1
                        );
                }
                
                // Reached after Abort, Cancel or a plain error: progress bar hidden and the error
                // stored for the wizard.
                if (performAbort)
                {
                    SectionSoftwareUpdateProgress(0);
                    WizardData.SetError(_softwareErrorMessage);
                    return CompletedType.Failed;
                }
            }   

            // Success path, also reached after a warning: indicators hidden, final step graphic
            // shown and progress set to full.
            _softwareStepCurrent = _softwareManualSteps;
            SectionSoftwareUpdateImageIndicators();
            DisplayStepGraphical(_softwareSteps[_softwareStepCurrent], null, false);
            SectionSoftwareUpdateProgress(100);

            // go to next page
            ShowButton(wizardButtonNext, Wizard.Helper.ButtonVisibility.Enabled);
            // Set only once the user can move on, marking that no further choice is pending on
            // this page.
            Done = true;

            // if silent mode, automatically go to next page
            if (WizardData.Silent)
            {
                wizardButtonNext.PerformClick();
            }

            return CompletedType.Ok;
        }

        /// <summary>
        /// Get if a driver to install
        /// </summary>
        /// <param name="choice">driver to check</param>
        /// <returns>True if driver to install</returns>
        protected bool SectionSoftwareDriverIsChecked(DriverChoice choice)
        {
            // if not initialized, return default
            if (!_initialized)
            {
                return true;
            }

            bool ret = _softwareDriverWizardChoiceList.IsChecked(choice);
            OsLog.WriteDebugMessage("   SoftwareDriverIsChecked: " + choice.ToString() + "=" + ret.ToString(), 0);
            return ret;
        }

        /// <summary>
        /// Get if a general item to install
        /// </summary>
        /// <param name="choice">choice to check</param>
        /// <returns>True if item to install</returns>
        protected bool SectionSoftwareGeneralIsChecked(GeneralChoice choice)
        {
            // if not initialized, return default
            if (!_initialized)
            {
                return true;
            }

            bool ret = _softwareGeneralWizardChoiceList.IsChecked(choice);
            OsLog.WriteDebugMessage("   SoftwareGeneralIsChecked: " + choice.ToString() + "=" + ret.ToString(), 0);
            return ret;
        }

        /// <summary>
        /// Get if a general item is in the list
        /// </summary>
        /// <param name="choice">choice to check</param>
        /// <returns>True if in the list</returns>
        protected bool SectionSoftwareGeneralInList(GeneralChoice choice)
        {
            // if not initialized, return default
            if (!_initialized)
            {
                return false;
            }

            bool ret = _softwareGeneralWizardChoiceList.InList(choice);
            OsLog.WriteDebugMessage("   SoftwareGeneralInList: " + choice.ToString() + "=" + ret.ToString(), 0);
            return ret;
        }

        /// <summary>
        /// Find if pub is checked
        /// </summary>
        /// <param name="choice">pub of interest</param>
        /// <returns>true if pub should install</returns>
        protected bool SectionSoftwarePubsIsChecked(PubsChoice choice)
        {
            // if not initialized, return default
            if (!_initialized)
            {
                return true;
            }

            bool ret = _softwarePubsWizardChoiceList.IsChecked(choice);
            OsLog.WriteDebugMessage("   InstallTypePubsIsChecked: " + choice.ToString() + "=" + ret.ToString(), 0);
            return ret;
        }

        /// <summary>
        /// Update the selection for pubs that were selected by default
        /// </summary>
        protected void SectionSoftwarePubsUpdateSelections()
        {
            OsLog.WriteDebugMessage("   SectionSoftwarePubsUpdateSelections", 0);

            // if checking for twain and twain driver is selected, check twain guide
            bool perform = SectionInstallTypeSectionIsChecked(CustomChoice.SoftwareDrivers) &&
                           SectionSoftwareDriverIsChecked(DriverChoice.Twain);
            _softwarePubsWizardChoiceList.CheckUsingDefault(PubsChoice.TwainGuide, perform);
            OsLog.WriteDebugMessage("   SectionSoftwarePubsUpdateSelections: Twain guide=" + perform.ToString(), 0);
            
            // if checking for ISIS and ISIS driver is selected, check ISIS guide
            perform = SectionInstallTypeSectionIsChecked(CustomChoice.SoftwareDrivers) &&
                      SectionSoftwareDriverIsChecked(DriverChoice.Isis);
            _softwarePubsWizardChoiceList.CheckUsingDefault(PubsChoice.IsisGuide, perform);
            OsLog.WriteDebugMessage("   SectionSoftwarePubsUpdateSelections: Isis guide=" + perform.ToString(), 0);
        }

        /// <summary>
        /// List of driver choices
        /// </summary>
        protected Wizard.WizardChoiceList SoftwareDriverChoices
        {
            get
            {
                return _softwareDriverWizardChoiceList;
            }
        }

        /// <summary>
        /// List of general choices
        /// </summary>
        protected Wizard.WizardChoiceList SoftwareGeneralChoices
        {
            get
            {
                return _softwareGeneralWizardChoiceList;
            }
        }

        /// <summary>
        /// List of pub choices
        /// </summary>
        protected Wizard.WizardChoiceList SoftwarePubsChoices
        {
            get
            {
                return _softwarePubsWizardChoiceList;
            }
        }

        /// <summary>
        /// Start setup process running in background
        /// </summary>
        private void SectionSoftwareStartBackground()
        {
            // init graphical
            for (int i = 0; i < _softwareManualSteps; i++)
            {
                _softwareSteps[i].TextName = Strings.Software_IntallStarted;
            }
            // -1 so the tick right after steps to index 0 and shows the first graphic.
            _softwareStepCurrent = -1;
            SectionSoftwareUpdateProgress(0);
            SectionSoftwareTimer_Tick(null, null);

            // do the work in background thread
            BackgroundWorkerStart(null);           
        }

        /// <summary>
        /// Create indicators and put them into parent control
        /// Starts ad rotation
        /// </summary>
        private void SectionSoftwareCreateIndicators()
        {
            // With one step or none there is nothing to rotate between, so no timer or panel is
            // created; later calls check _softwarePanel for null.
            if (_softwareManualSteps <= 1)
            {
                OsLog.WriteDebugMessage("   no indicators", 0);
                return;
            }

            // create timer
            _softwareTimer = new Timer();
            _softwareTimer.Enabled = false;
            _softwareTimer.Tick += SectionSoftwareTimer_Tick;
            // Each step graphic stays 8 seconds before rotating.
            _softwareTimer.Interval = 8000;

            // calculate size
            int width = Wizard.WizardData.GetBitmapWizard("graphic_hidden").Width * _softwareManualSteps;
            int height = Wizard.WizardData.GetBitmapWizard("graphic_hidden").Height;
            
            // calculate x position
            int x = (panelImageOnly.Width > width ? ((panelImageOnly.Width - width) / 2) : 0);
            
            // create panel to hold pictures
            _softwarePanel = new TableLayoutPanel();            
            _softwarePanel.AutoSize = false;
            _softwarePanel.Anchor = ((AnchorStyles.Bottom | AnchorStyles.Right));
            _softwarePanel.Location = new Point(x, (panelImageOnly.Height - height) - 4);
            _softwarePanel.Size = new Size(width, height);
            _softwarePanel.BackColor = Color.Transparent;
            _softwarePanel.RowCount = 1;
            _softwarePanel.ColumnCount = 0;
            _softwarePanel.RowStyles.Clear();
            _softwarePanel.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            _softwarePanel.ColumnStyles.Clear();
            _softwarePanel.TabIndex = 1;
            _softwarePanel.Visible = false;
            _softwarePanel.SuspendLayout();

            // create indicators            
            for (int i = 0; i < _softwareManualSteps; i++)
            {
                PictureBox pb = new PictureBox();
                pb.Image = Wizard.WizardData.GetBitmapWizard("graphic_hidden");
                pb.BackColor = Color.Transparent;
                pb.Location = new Point(0, 0);
                pb.Margin = new Padding(0);
                pb.Name = i.ToString();
                pb.Padding = new Padding(0);
                pb.Size = new Size(pb.Image.Width, pb.Image.Height);
                pb.SizeMode = PictureBoxSizeMode.CenterImage;
                pb.TabIndex = i;
                pb.TabStop = false;
                pb.Click += SectionSoftwareIndicator_Click;
                pb.Cursor = Cursors.Hand;

                // Each picture box goes into a new column; the column count before adding its
                // style is the new column index.
                _softwarePanel.Controls.Add(pb, _softwarePanel.ColumnStyles.Count, 0);
                _softwarePanel.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            }

            // add to parent
            _softwarePanel.ResumeLayout(true);
            panelImageOnly.Controls.Add(_softwarePanel);

            OsLog.WriteDebugMessage("   indicators created: " + _softwareManualSteps, 0);
        }

        /// <summary>
        /// User clicked one of the indicators
        /// </summary>
        /// <param name="sender">object sending event</param>
        /// <param name="e">event arguments</param>
        private void SectionSoftwareIndicator_Click(object sender, EventArgs e)
        {
            OsLog.WriteDebugMessage("SoftwareIndictor_Click", 0);
            if (_softwarePanel == null)
            {
                OsLog.WriteDebugMessage("   no indicators", 0);
                return;
            }

            for (int i = 0; i < _softwareManualSteps; i++)
            {
                if (_softwarePanel.Controls[i] as PictureBox == sender)
                {
                    OsLog.WriteDebugMessage("   go to step: " + i, 0);
                    // set to one less than i, so that next will bring to i
                    _softwareStepCurrent = i - 1;

                    // go to next indicator
                    SectionSoftwareTimer_Tick(null, null);                    

                    return;
                }
            }
        }

        /// <summary>
        /// Update percent complete
        /// </summary>
        /// <param name="percent">0% to 100%</param>
        private void SectionSoftwareUpdateProgress(int percent)
        {
            OsLog.WriteDebugMessage("SoftwareIndictor_Click", 0);

            // validate
            if (percent <= 0)
            {
                panelProgress.Visible = false;
                return;
            }
            if (percent > 100)
            {
                percent = 100;
            }

            // update
            panelProgress.Width = (panelDivider.Width * percent) / 100;
            panelProgress.Visible = true;
        }

        /// <summary>
        /// Timer has fired.  Go to next indicator.
        /// </summary>
        /// <param name="sender">object sending event</param>
        /// <param name="e">arguments</param>
        private void SectionSoftwareTimer_Tick(object sender, EventArgs e)
        {
            OsLog.WriteDebugMessage("SoftwareTimer_Tick", 0);
            // stop
            if (_softwareTimer != null)
            {
                _softwareTimer.Stop();
                _softwareTimer.Enabled = false;
                OsLog.WriteDebugMessage("   timer stopped", 0);
            }

            // see if done
            if (_softwareStepCurrent >= _softwareManualSteps)
            {
                OsLog.WriteDebugMessage("   already done", 0);
                return;
            }

            // increment where we are
            _softwareStepCurrent++;
            OsLog.WriteDebugMessage("   go to next ad: " + _softwareStepCurrent + ", " + _softwareManualSteps, 0);

            // see if wrap around
            if (_softwareStepCurrent >= _softwareManualSteps)
            {
                _softwareStepCurrent = 0;
                OsLog.WriteDebugMessage("   go to first ad: 0", 0);
            }

            // update graphical
            DisplayStepGraphical(_softwareSteps[_softwareStepCurrent], null, false);
            SectionSoftwareUpdateImageIndicators();

            // start 
            if (_softwareTimer != null)
            {
                _softwareTimer.Start();
                _softwareTimer.Enabled = true;
                OsLog.WriteDebugMessage("   timer started", 0);
            }
        }

        /// <summary>
        /// Update indicator visuals
        /// </summary>
        private void SectionSoftwareUpdateImageIndicators()
        {
            if (_softwarePanel == null)
            {
                OsLog.WriteDebugMessage("   no indicators to update", 0);
                return;
            }

            for (int i = 0; i < _softwareManualSteps; i++)
            {
                PictureBox pb = _softwarePanel.Controls[i] as PictureBox;
                if (pb != null)
                {
                    if (i == _softwareStepCurrent)
                    {
                        pb.Image = Wizard.WizardData.GetBitmapWizard("graphic_shown");
                        OsLog.WriteDebugMessage("   indicator " + i + ": on", 0);
                    }
                    else
                    {
                        pb.Image = Wizard.WizardData.GetBitmapWizard("graphic_hidden");
                        OsLog.WriteDebugMessage("   indicator " + i + ": off", 0);
                    }
                }
            }

            // make visible
            _softwarePanel.Visible = _softwareStepCurrent < _softwareManualSteps;
            OsLog.WriteDebugMessage("   indicators visible=" + _softwarePanel.Visible, 0);
        }

        #endregion

        #region Hardware

        /// <summary>
        /// Remove this section of the wizard
        /// </summary>
        protected static void SectionHardwareRemove()
        {
            SectionHardwareModelRemove();
            SectionHardwareConnectionTypeRemove();
            SectionHardwareGraphicalStepsRemove();
            // Pairing ID is removed before finding the scanner, mirroring its order in init, and
            // the section is marked removed last.
            SectionHardwarePairingIdRemove();
            SectionHardwareFindScannerRemove();
            WizardData.RemovedSections.Add(WizardData.WizardSection.Hardware);
        }
        /// <summary>
        /// Init hardware section.  Only do this once.
        /// </summary>
        protected void SectionHardwareInit()
        {
            // only do this if not already done
            if (_hardwareInitialized)
            {
                return;
            }
            // Marked done before any check, so the removed or skipped paths are also never run
            // again.
            _hardwareInitialized = true;

            OsLog.WriteDebugMessage("HardwareInit", 0);

            // if section removed, then nothing to do
            if (WizardData.RemovedSections.Contains(WizardData.WizardSection.Hardware))
            {
                OsLog.WriteDebugMessage("section was removed, so do not include any", 0);
                return;
            }

            // check for being told to not perform hardware steps
            if ("1" == _setupHelper.GetItemValue(SetupHelper.Section.Overrides, "skiphardwaresteps", ""))
            {
                OsLog.WriteDebugMessageAlways("told to skip hardware steps", 0, false);
                SectionHardwareRemove();
                return;
            }

            // sub items
            SectionHardwareModelInit();
            SectionHardwareConnectionTypeInit();
            SectionHardwarePairingIdInit();
            SectionHardwareGraphicalStepsInit();
            SectionHardwareFindScannerInit();
        }

        /// <summary>
        /// Is this section needed?  
        /// </summary>
        /// <returns>true if this section is needed</returns>
        protected bool SectionHardwareNeeded()
        {
            return WizardData.Multiple;
        }

        /// <summary>
        /// Start this section 
        /// </summary>
        /// <param name="fromPrevious">if moving to this section going backwards</param>
        /// <param name="checkOnly">just check to see if section is ready to be shown</param>
        /// <returns>true if this section started</returns>
        protected bool SectionHardwareStart(bool fromPrevious, bool checkOnly)
        {
            // Convenience overload that starts the section with an empty SectionInfo.
            SectionInfo fromInfo = new SectionInfo();
            return SectionHardwareStart(fromPrevious, checkOnly, ref fromInfo);
        }

        #endregion
    }
}
