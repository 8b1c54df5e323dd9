namespace Velneto.LorsaTix.SetupWizard
{
    using System;
    using System.ComponentModel;
    using System.Diagnostics;
    using Velneto.LorsaTix.OS;
    using Velneto.LorsaTix.OS.Logging;
    using Velneto.LorsaTix.SetupWizard.Resources;
    using Velneto.LorsaTix.Wizard;
    using static Velneto.LorsaTix.Wizard.Helper;
    using static Velneto.LorsaTix.Wizard.WizardData;

    partial class MainForm
    {
        #region Documentation

        /// <summary>
        /// Mark that we do not want to show the documentation.
        /// </summary>
        protected static void SectionDocumentationRemove()
        {
            WizardData.RemovedSections.Add(WizardData.WizardSection.Documentation);
        }

        /// <summary>
        /// Initialize this section's items.
        /// </summary>
        protected void SectionDocumentationInit()
        {
            // Runs once; later calls from the start checks return at once, so the choice list is
            // never filled twice.
            if (_documentationInitialized)
            {
                return;
            }
            _documentationInitialized = true;
            OsLog.WriteDebugMessage("DocumentationInit", 0);
            // A removed section gets no entries, so the start check later skips it.
            if (WizardData.RemovedSections.Contains(WizardData.WizardSection.Documentation))
            {
                OsLog.WriteDebugMessage("section was removed, so do not include any", 0);
                return;
            }
            string itemFullpath;

            // Each guide is added only if the helper finds it, in this fixed order, which is the
            // order shown in the panel.
            itemFullpath = _setupHelper.FindItem(SetupHelper.Section.Documentation, "UserGuide");
            if (itemFullpath != null)
            {
                _documentationWizardChoiceList.AddExecute("Documentation_UsersGuide", itemFullpath);
            }
            itemFullpath = _setupHelper.FindItem(SetupHelper.Section.Documentation, "ReferenceGuide");
            if (itemFullpath != null)
            {
                _documentationWizardChoiceList.AddExecute("Documentation_ReferenceGuide", itemFullpath);
            }
            itemFullpath = _setupHelper.FindItem(SetupHelper.Section.Documentation, "TwainGuide");
            if (itemFullpath != null)
            {
                _documentationWizardChoiceList.AddExecute("Documentation_TWAINGuide", itemFullpath);
            }
            itemFullpath = _setupHelper.FindItem(SetupHelper.Section.Documentation, "IsisGuide");
            if (itemFullpath != null)
            {
                _documentationWizardChoiceList.AddExecute("Documentation_ISISGuide", itemFullpath);
            }
            itemFullpath = _setupHelper.FindItem(SetupHelper.Section.Documentation, "PatchCodeStacking");
            if (itemFullpath != null)
            {
                _documentationWizardChoiceList.AddExecute("Documentation_PatchCodeStacking", itemFullpath);
            }
            itemFullpath = _setupHelper.FindItem(SetupHelper.Section.Documentation, "PatchCode");
            if (itemFullpath != null)
            {
                _documentationWizardChoiceList.AddExecute("Documentation_PatchCode", itemFullpath);
            }
            itemFullpath = _setupHelper.FindItem(SetupHelper.Section.Documentation, "VrsGuide");
            if (itemFullpath != null)
            {
                _documentationWizardChoiceList.AddExecute("Documentation_VrsGuide", itemFullpath);
            }
            itemFullpath = _setupHelper.FindItem(SetupHelper.Section.Documentation, "ServiceContact");
            if (itemFullpath != null)
            {
                _documentationWizardChoiceList.AddExecute("Documentation_ServiceInfo", itemFullpath);
            }
        }

        /// <summary>
        /// Do common initialization when starting to show step, either normally,
        /// or, to simply check if this section has anything to show.
        /// Since this is not the last section, it will always say
        /// it should be shown, if it has parts needing to be shown.
        /// </summary>
        protected bool SectionDocumentationStart(bool fromPrevious, bool checkOnly)
        {
            SectionInfo sectionInfo = new SectionInfo();
            return SectionDocumentationStart(fromPrevious, checkOnly, ref sectionInfo);
        }

        /// <summary>
        /// Do common initialization when starting to show step, either normally,
        /// or, to simply check if this section has anything to show.
        /// Since this is not the last section, it will always say
        /// it should be shown, if it has parts needing to be shown.
        /// </summary>
        protected bool SectionDocumentationStart(bool fromPrevious, bool checkOnly, ref SectionInfo sectionInfo)
        {
            string prefix = checkOnly ? "   " : "";
            OsLog.WriteDebugMessage(prefix + "DocumentationStart: fromPrevious=" + fromPrevious + " checkOnly=" + checkOnly, 0);

            SectionDocumentationInit();

            // skip if told to

            if (WizardData.RemovedSections.Contains(WizardData.WizardSection.Documentation))
            {
                OsLog.WriteDebugMessage(prefix + "   section was removed, so skip it", 0);
                // Returning true means this section has nothing to show and the wizard moves past
                // it.
                return true;
            }

            // if no choices, skip

            if (0 >= _documentationWizardChoiceList.Count)
            {
                OsLog.WriteDebugMessage(prefix + "   has no choices", 0);
                return true;
            }

            // if running silent, just keep going

            if (WizardData.Silent)
            {
                OsLog.WriteDebugMessage(prefix + "   slient mode so skip", 0);
                return true;
            }

            // if we do not want to execute, just say if we have anything to do

            sectionInfo.Name = null;
            sectionInfo.CustomChoice = CustomChoice.Undefined;
            sectionInfo.ShowCompletedWhenDone = false;

            // False here tells the caller the section has something to show, without touching the
            // screen.
            if (checkOnly)
            {
                return false;
            }

            // initialize screen values

            InitializeSection(
                    panelSelection,
                    ButtonVisibility.Hidden,
                    ButtonVisibility.Enabled,
                    Strings.Documentation_Label,
                    false);
            // A single step, so the section is done as soon as it is shown.
            Done = true;

            _documentationWizardChoiceList.FillPanel(wizardListSelection, SectionDocumentationExecuteCommand, false);

            // all done

            return false;
        }

        /// <summary>
        /// Nothing is done here, since backs up to the beginning of the section.
        /// </summary>
        protected bool SectionDocumentationPrevious()
        {
            OsLog.WriteDebugMessage("DocumentationPrevious: all done, only one step", 0);
            // we are last, so always go
            return true;
        }

        /// <summary>
        /// Nothing is done here, since we have already handled it.
        /// </summary>
        protected bool SectionDocumentationNext()
        {
            OsLog.WriteDebugMessage("DocumentationNext: all done, only one step", 0);
            // we are last, so always go
            return true;
        }

        /// <summary>
        /// Nothing is done here, since we have already handled it.
        /// </summary>
        protected CloseType SectionDocumentationCloseAllowed()
        {
            OsLog.WriteDebugMessage("DocumentationCloseAllowed", 0);

            // handle run installer thread started
            if (_documentationInstalling)
            {
                return CloseType.Deny;
            }

            return CloseType.Ok;
        }

        /// <summary>
        /// Nothing is done here, since we have already handled it.
        /// </summary>
        protected CloseType SectionDocumentationClosePerform()
        {
            OsLog.WriteDebugMessage("DocumentationClosePerform", 0);
            return CloseType.Ok;
        }

        /// <summary>
        /// Start showing graphical step, doing any background work here.
        /// </summary>
        protected void SectionDocumentationDoWork(object sender, DoWorkEventArgs e)
        {
            OsLog.WriteDebugMessage("DocumentationDoWork", 0);
            // Runs on the worker thread; the error text is kept and shown later on the UI thread.
            _documentationErrorMessage = _documentationWizardChoiceList.Execute(e.Argument, Strings.Error_LaunchDocs, false);
        }

        /// <summary>
        /// Not used.
        /// </summary>
        protected void SectionDocumentationProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            OsLog.WriteDebugMessage("DocumentationProgressChanged", 0);
        }

        /// <summary>
        /// Deal with completion.
        /// </summary>
        protected CompletedType SectionDocumentationRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            OsLog.WriteDebugMessage("DocumentationRunWorkerCompleted", 0);

            if (!String.IsNullOrEmpty(_documentationErrorMessage))
            {
                MessageBox.ShowError(this, _documentationErrorMessage);
            }

            // Undoes what ExecuteCommand disabled, and clears the busy flag so closing is allowed
            // again.
            panelSelection.Enabled = true;
            ShowButton(wizardButtonNext, ButtonVisibility.Enabled);
            _documentationInstalling = false;

            return CompletedType.Ok;
        }

        /// <summary>
        /// Process a box clicked.
        /// </summary>
        void SectionDocumentationExecuteCommand(object sender, EventArgs e)
        {
            // The panel and Next stay disabled until RunWorkerCompleted, so only one launch runs
            // at a time.
            panelSelection.Enabled = false;
            ShowButton(wizardButtonNext, ButtonVisibility.Disabled);
            _documentationInstalling = true;
            BackgroundWorkerStart(sender);
        }

        #endregion
    }
}
