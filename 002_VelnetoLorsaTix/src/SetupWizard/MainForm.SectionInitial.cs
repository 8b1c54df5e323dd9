namespace Velneto.LorsaTix.SetupWizard
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.IO;
    using Velneto.LorsaTix.OS;
    using Velneto.LorsaTix.OS.Logging;
    using Velneto.LorsaTix.Wizard;
    using static Velneto.LorsaTix.Wizard.Helper;
    using static Velneto.LorsaTix.Wizard.WizardData;

    partial class MainForm
    {
        #region Initial

        /// <summary>
        /// Do common initialization when starting to show step, either normally,
        /// or, to simply check if this section has anything to show.
        /// </summary>
        protected void SectionInitialInit()
        {
            OsLog.WriteDebugMessage("InitialInit", 0);
        }
 
        /// <summary>
        /// Do common initialization when starting to show step, either normally,
        /// or, to simply check if this section has anything to show.
        /// Since this is the first section, it always says it should be shown.
        /// </summary>
        protected bool SectionInitialStart(bool fromPrevious, bool checkOnly)
        {
            SectionInfo sectionInfo = new SectionInfo();
            return SectionInitialStart(fromPrevious, checkOnly, ref sectionInfo);
        }

        /// <summary>
        /// Do common initialization when starting to show step, either normally,
        /// or, to simply check if this section has anything to show.
        /// Since this is the first section, it always says it should be shown.
        /// </summary>
        protected bool SectionInitialStart(bool fromPrevious, bool checkOnly, ref SectionInfo sectionInfo)
        {
            string prefix = checkOnly ? "   " : "";
            OsLog.WriteDebugMessage(prefix + "InitialStart: fromPrevious=" + fromPrevious + " checkOnly=" + checkOnly, 0);

            // return values for others

            sectionInfo.Name = null;
            sectionInfo.CustomChoice = CustomChoice.Undefined;
            sectionInfo.ShowCompletedWhenDone = false;

            // if we only want to know if this section has anything to show, quit here
            // since we now lazy initialize, we always have anything to show

            if (checkOnly)
            {
                // Always false: this section always has something to show.
                OsLog.WriteDebugMessage(prefix + "   we have steps", 0);
                return false;
            }

            bool completedIshCompleted = SectionCompletedIsCompleted();
            // Next is enabled only after the first initialization and when no earlier run
            // completed; Previous only when one did.
            _visibilityNext = ((_initialized) && (!completedIshCompleted)) ? ButtonVisibility.Enabled : ButtonVisibility.Disabled;
            _visibilityPrev = (completedIshCompleted) ? ButtonVisibility.Enabled : ButtonVisibility.Disabled;
            InitializeSection(null, _visibilityPrev, _visibilityNext, "", true);

            if (_initialized)
            {
                ShowButton(wizardButtonExit, ButtonVisibility.Enabled);
                // SectionDocumentationStart with checkOnly true returns false when documentation
                // exists, so false shows the button.
                if (!SectionDocumentationStart(false, true))
                {
                    ShowButton(wizardButtonDocs, ButtonVisibility.Enabled);
                }
                else
                {
                    ShowButton(wizardButtonDocs, ButtonVisibility.Hidden);
                }
            }
            else
            {
                ShowButton(wizardButtonExit, ButtonVisibility.Disabled);
                ShowButton(wizardButtonDocs, ButtonVisibility.Hidden);
            }

            // The first visit starts the worker and returns; RunWorkerCompleted enables the
            // buttons later.
            if (!_initialized)
            {
                OsLog.WriteDebugMessage(prefix + "   do first time initialization", 0);
                _errorMessage = null;
                BackgroundWorkerStart(null);
                return false;
            }

            if (WizardData.Silent)
            {
                // In silent mode this clicks Next for the user, so no input is needed.
                wizardButtonNext.PerformClick();
            }

            return false;
        }

        /// <summary>
        /// Nothing is done here, since backs up to the beginning of the section.
        /// </summary>
        protected bool SectionInitialPrevious()
        {
            OsLog.WriteDebugMessage("InitialPrevious: all done, only one step", 0);
            return true;
        }

        /// <summary>
        /// Nothing is done here, since we have already handled it.
        /// </summary>
        protected bool SectionInitialNext()
        {
            OsLog.WriteDebugMessage("InitialNext: done=" + _initialized, 0);
            return _initialized;
        }

        /// <summary>
        /// Nothing is done here, since we have already handled it.
        /// </summary>
        protected CloseType SectionInitialCloseAllowed()
        {
            OsLog.WriteDebugMessage("InitialCloseAllowed", 0);
            return CloseType.Ok;
        }

        /// <summary>
        /// Nothing is done here, since we have already handled it.
        /// </summary>
        protected CloseType SectionInitialClosePerform()
        {
            OsLog.WriteDebugMessage("InitialClosePerform", 0);
            return CloseType.Ok;
        }

        /// <summary>
        /// Start showing graphical step, doing any background work here.
        /// When silent this only returns if there is an error, otherwise it closes everything
        /// and is done.
        /// </summary>
        protected void SectionInitialDoWork(object sender, DoWorkEventArgs e)
        {
            // set where format data comes from, so we know which language to use

            Helper.SetLanguage();

            OsLog.WriteDebugMessage("InitalDoWork", 0);

            // determine where we are running from
            // must be .\wizard\Setup.dll file
            // this should never happen

            if (String.IsNullOrEmpty(Helper.RootDirectory))
            {
                OsLog.WriteMessage("   could not determine where we were running from", 0);
                _errorMessage = new WizardData.WizardError(
                        WizardData.WizardError.Codes.MissingFile,
                        Resources.Strings.Error_InstallFile,
                        "root",
                        "",
                         "");
                return;
            }
            // The root folder must be named wizard; if not, the run stops with a missing file
            // error.
            if (!String.Equals(OsFile.PathSplit(Helper.RootDirectory), "wizard", StringComparison.OrdinalIgnoreCase))
            {
                OsLog.WriteMessage("   not within a 'wizard' folder: " + Helper.RootDirectory, 0);
                _errorMessage = new WizardData.WizardError(
                        WizardData.WizardError.Codes.MissingFile,
                        Resources.Strings.Error_InstallFile,
                        "wizard",
                        "",
                        "");
                return;
            }

            List<string> tempArgs = null;
            // The override zip path is passed to the helper base64 encoded, with a flag marking it
            // as custom.
            if (!String.IsNullOrEmpty(Program._pathOverrideZip))
            {
                tempArgs = new List<string>{
                    "<ovrzip64>" + OsConvert.StringToBase64(Program._pathOverrideZip) + "</ovrzip64>",
                    "<ovrcustzip>1</ovrcustzip>"
                };
            }

            // normal start, so run the helper and wait for it

            if ((_errorMessage = _setupHelper.Run(!WizardData.InstalledCopy, null, tempArgs)) != null)
            {
                return;
            }

            string first;

            // check to see if we NOT should start showing steps in a different language
            // this is found in wizard.ini where we already looked (in 'where we are' section)
            // but processed here for convenience sake of just semaphoring up the UI thread

            first = _setupHelper.GetItemValue(SetupHelper.Section.Overrides, "forcelanguage", "");
            if (!String.IsNullOrEmpty(first))
            {
                OsLog.WriteDebugMessageAlways("told to force language: " + first, 0, false);

                // set the new language to render step graphics

                Helper.OverrideLanguage(first);

                // change the property of the first screen(s), so they are done in the new language

                this.Invoke(new OverrideLanguageDelegate(OverrideLanguage), new object[] { first });
            }

            // are we on a CD

            WizardData.IsCd = File.Exists(OsFile.PathAppend(OsFile.PathBase(Helper.RootDirectory, true), "autorun.inf"));

            // read in what shows up where and include pictures

            WizardData.ReadXml(Helper.WizardXml, false);

            // do first time initialization
            // do all sections all at once to make code easier, order does not matter here

            SectionMediaTypeInit();
            SectionSoftwareEulaInit();
            SectionSoftwareInit();
            SectionHardwareInit();
            SectionTestScanInit();
            SectionApplicationsInit();
            SectionCompletedInit();
            SectionDocumentationInit();
            SectionInstallTypeInit();

            // initialize sections list

            _errorMessage = Wizard.WizardXml.GetError(true); // include media folder checks
            SectionsInit();
        }

        /// <summary>
        /// Not used.
        /// </summary>
        protected void SectionInitialProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            OsLog.WriteDebugMessage("InitialProgressChanged", 0);
        }

        /// <summary>
        /// Deal with completion.  Either close due to error, or if silent, simulate button
        /// press to start the rest of the sections.
        /// </summary>
        protected CompletedType SectionInitialRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            OsLog.WriteDebugMessage("InitalRunWorkerCompleted", 0);

            // Set before the error check, so a failed run also counts as initialized.
            _initialized = true;

            if (_errorMessage != null)
            {
                MessageBox.ShowError(this, _errorMessage.Text);
                WizardData.SetError(_errorMessage);
                // On error the error is recorded in WizardData and the wizard closes.
                return CompletedType.Close;
            }

            ShowButton(wizardButtonExit, ButtonVisibility.Enabled);
            ShowButton(wizardButtonNext, ButtonVisibility.Enabled);
            if (!SectionDocumentationStart(false, true))
            {
                ShowButton(wizardButtonDocs, ButtonVisibility.Enabled);
            }
            else
            {
                ShowButton(wizardButtonDocs, ButtonVisibility.Hidden);
            }

            if (WizardData.Silent)
            {
                wizardButtonNext.PerformClick();
            }

            return CompletedType.Ok;
        }

        /// <summary>
        /// Called from another thread to show how UI looks with new language.
        /// It reruns the initialization for the UI.
        /// </summary>
        private void OverrideLanguage(string overrideLanguage)
        {
            // reinitialize language and UI

            Helper.SetLanguage();
            // Rebuilds the UI in the new language and keeps the saved button states.
            HelperInit();

            // go and refresh the right UI elements

            InitializeSection(null, _visibilityPrev, _visibilityNext, "", true);
        }

        #endregion
    }
}
