namespace Velneto.LorsaTix.SetupWizard
{
    using System;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.IO;
    using Velneto.LorsaTix.OS;
    using Velneto.LorsaTix.OS.Logging;
    using Velneto.LorsaTix.SetupWizard.Resources;
    using Velneto.LorsaTix.Wizard;
    using static Velneto.LorsaTix.Wizard.Helper;
    using static Velneto.LorsaTix.Wizard.WizardData;

    partial class MainForm
    {
        #region Applications

        /// <summary>
        /// Mark that we do not want to show the applications.
        /// </summary>
        protected static void SectionApplicationsRemove()
        {
            WizardData.RemovedSections.Add(WizardData.WizardSection.Applications);
        }

        /// <summary>
        /// Initialize this section's items.
        /// </summary>
        protected void SectionApplicationsInit()
        {
            if (_applicationsInitialized)
            {
                return;
            }
            _applicationsInitialized = true;
            OsLog.WriteDebugMessage("ApplicationsInit", 0);
            if (WizardData.RemovedSections.Contains(WizardData.WizardSection.Applications))
            {
                OsLog.WriteDebugMessage("section was removed, so do not include any", 0);
                return;
            }
            string itemFullpath;

            itemFullpath = _setupHelper.FindItem(SetupHelper.Section.Applications, "SmartTouch");
            if (itemFullpath != null)
            {
                // The label is read from buttonapp.ini next to the installer, falling back to the
                // built-in name.
                string name = SectionApplicationsGetNameFromIni(itemFullpath, "buttonapp.ini", "BUTTONAPP", "NAME", "VELNETO &Smart Touch");
                _applicationWizardChoiceList.AddExecute(name, Strings.Applications_SmartTouchInfo, itemFullpath, null);
            }
            itemFullpath = _setupHelper.FindItem(SetupHelper.Section.Applications, "Capture");
            if (itemFullpath != null)
            {
                // Unlike the Smart Touch entry, these names are fixed and are never read from an
                // ini file.
                _applicationWizardChoiceList.AddExecute(
                    "VELNETO &Capture Pro Limited Edition " + Strings.Applications_CaptureProTrial,
                    Strings.Applications_CaptureProInfo,
                    itemFullpath,
                    null);
            }
            itemFullpath = _setupHelper.FindItem(SetupHelper.Section.Applications, "CaptureTrial");
            if (itemFullpath != null)
            {
                _applicationWizardChoiceList.AddExecute("VELNETO &Capture Pro Trial", Strings.Applications_CaptureProInfo, itemFullpath, null);
            }
            itemFullpath = _setupHelper.FindItem(SetupHelper.Section.Applications, "EMCCloud");
            if (itemFullpath != null)
            {
                _applicationWizardChoiceList.AddExecute("&EMC Captiva Cloud Capture", Strings.Applications_EmcCloudInfo, itemFullpath, null);
            }
        }

        /// <summary>
        /// Do common initialization when starting to show step, either normally,
        /// or, to simply check if this section has anything to show.
        /// Since this is not the last section, it will always say
        /// it should be shown, if it has parts needing to be shown.
        /// </summary>
        protected bool SectionApplicationsStart(bool fromPrevious, bool checkOnly)
        {
            SectionInfo sectionInfo = new SectionInfo();
            return SectionApplicationsStart(fromPrevious, checkOnly, ref sectionInfo);
        }

        /// <summary>
        /// Do common initialization when starting to show step, either normally,
        /// or, to simply check if this section has anything to show.
        /// Since this is not the last section, it will always say
        /// it should be shown, if it has parts needing to be shown.
        /// </summary>
        protected bool SectionApplicationsStart(bool fromPrevious, bool checkOnly, ref SectionInfo sectionInfo)
        {
            string prefix = checkOnly ? "   " : "";
            OsLog.WriteDebugMessage(prefix + "ApplicationsStart: fromPrevious=" + fromPrevious + " checkOnly=" + checkOnly, 0);

            SectionApplicationsInit();

            // skip if told to

            if (WizardData.RemovedSections.Contains(WizardData.WizardSection.Applications))
            {
                OsLog.WriteDebugMessage(prefix + "   section was removed, so skip it", 0);
                return true;
            }

            // if no choices, skip

            if (!SectionInstallTypeSectionIsChecked(CustomChoice.Applications))
            {
                OsLog.WriteDebugMessage(prefix + "   not selected so skip section", 0);
                return true;
            }
            if (0 >= _applicationWizardChoiceList.Count)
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

            sectionInfo.Name = _applicationsSectionName;
            sectionInfo.CustomChoice = CustomChoice.Applications;
            sectionInfo.ShowCompletedWhenDone = false;

            if (checkOnly)
            {
                return false;
            }

            // initialize screen values

            _applicationsVisibilityPrevious = fromPrevious ?
                        ButtonVisibility.Disabled :
                        ButtonVisibility.Enabled;
            InitializeSection(
                    panelSelection,
                    _applicationsVisibilityPrevious,
                    ButtonVisibility.Enabled,
                    Strings.Applications_Label,
                    false);
            Done = true;

            _applicationWizardChoiceList.FillPanel(wizardListSelection, SectionApplicationsExecuteCommand, false);

            // all done

            return false;
        }

        /// <summary>
        /// Nothing is done here, since backs up to the beginning of the section.
        /// </summary>
        protected bool SectionApplicationsPrevious()
        {
            OsLog.WriteDebugMessage("ApplicationsPrevious: all done, only one step", 0);
            // we are last, so always go
            return true;
        }

        /// <summary>
        /// Nothing is done here, since we have already handled it.
        /// </summary>
        protected bool SectionApplicationsNext()
        {
            OsLog.WriteDebugMessage("ApplicationsNext: all done, only one step", 0);
            // we are last, so always go
            return true;
        }

        /// <summary>
        /// Nothing is done here, since we have already handled it.
        /// </summary>
        protected CloseType SectionApplicationsCloseAllowed()
        {
            OsLog.WriteDebugMessage("ApplicationsCloseAllowed", 0);

            // handle run installer thread started
            if (_applicationsInstalling)
            {
                return CloseType.Deny;
            }

            return CloseType.Prompt;
        }

        /// <summary>
        /// Nothing is done here, since we have already handled it.
        /// </summary>
        protected CloseType SectionApplicationsClosePerform()
        {
            OsLog.WriteDebugMessage("ApplicationsClosePerform", 0);
            return CloseType.Ok;
        }

        /// <summary>
        /// Start showing graphical step, doing any background work here.
        /// </summary>
        protected void SectionApplicationsDoWork(object sender, DoWorkEventArgs e)
        {
            OsLog.WriteDebugMessage("ApplicationsDoWork", 0);
            // The last argument differs from the documentation section's call, which passes false.
            _appilcationsErrorMessage = _applicationWizardChoiceList.Execute(e.Argument, Strings.Error_LaunchApps, true);
        }

        /// <summary>
        /// Not used.
        /// </summary>
        protected void SectionApplicationsProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            OsLog.WriteDebugMessage("ApplicationsProgressChanged", 0);
        }

        /// <summary>
        /// Deal with completion.
        /// </summary>
        protected CompletedType SectionApplicationsRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            OsLog.WriteDebugMessage("ApplicationsRunWorkerCompleted", 0);

            if (!String.IsNullOrEmpty(_appilcationsErrorMessage))
            {
                MessageBox.ShowError(this, _appilcationsErrorMessage);
            }

            panelSelection.Enabled = true;
            // Restores the Previous state saved when the section started, not simply Enabled.
            ShowButton(wizardButtonPrev, _applicationsVisibilityPrevious);
            ShowButton(wizardButtonNext, ButtonVisibility.Enabled);
            _applicationsInstalling = false;

            return CompletedType.Ok;
        }

        /// <summary>
        /// Process a box clicked.
        /// </summary>
        void SectionApplicationsExecuteCommand(object sender, EventArgs e)
        {
            // Previous is also disabled so the user cannot leave while the installer runs.
            panelSelection.Enabled = false;
            ShowButton(wizardButtonPrev, ButtonVisibility.Disabled);
            ShowButton(wizardButtonNext, ButtonVisibility.Disabled);
            _applicationsInstalling = true;
            BackgroundWorkerStart(sender);
        }


        /// <summary>
        /// Returns the value of key from [section] in file, found in the folder of app; any miss or
        /// error returns name. The match ignores case and skips blank and ';' lines.
        /// </summary>
        string SectionApplicationsGetNameFromIni(string app, string file, string section, string key, string name)
        {
            try
            {
                string fullpath = OsFile.PathSet(app);
                fullpath = OsFile.PathBase(fullpath, true);
                fullpath = OsFile.PathAppend(fullpath, file);
                if (!File.Exists(fullpath))
                {
                    OsLog.WriteDebugMessage("   no app ini file to read: " + fullpath, 0);
                    return name;
                }
                OsLog.WriteDebugMessage("   processing ini file: " + fullpath, 0);
                string[] lines = File.ReadAllLines(fullpath);
                bool found = false;
                for (int i = 0; i < lines.Length; i++)
                {
                    // Lines are trimmed, so an indented section header still matches.
                    string line = lines[i].Trim();
                    if (!found)
                    {
                        if (!String.IsNullOrEmpty(line) && line[0] == '[')
                        {
                            if (line.ToUpperInvariant() == "[" + section.ToUpperInvariant() + "]")
                            {
                                OsLog.WriteDebugMessage("   found section : " + section, 0);
                                found = true;
                            }
                        }
                    }
                    else
                    {
                        if (!String.IsNullOrEmpty(line) && line[0] != ';')
                        {
                            // Only the target section is searched; a later header stops the
                            // search.
                            if (line[0] == '[')
                            {
                                OsLog.WriteDebugMessage("   hit next section without finding: " + key, 0);
                                return name;
                            }
                            // A value holding '=' splits into more than two parts and does not
                            // match, so the default is used. The key is compared without trimming,
                            // so "NAME = x" does not match.
                            string[] temp = line.Split('=');
                            if (temp.Length == 2 && temp[0].ToUpperInvariant() == key.ToUpperInvariant())
                            {
                                OsLog.WriteDebugMessage("   found " + key + "=" + temp[1], 0);
                                return temp[1];
                            }
                        }
                    }
                }
                OsLog.WriteDebugMessage("   section <" + section + "> or key <" + key + "> not found", 0);
            }
            catch (Exception e)
            {
                // Read errors are logged and the default name is returned; nothing is thrown.
                OsLog.WriteMessage("   unable to process ini file <" + file + "> : " + e.Message, 0);
            }
            return name;
        }


        #endregion
    }
}
