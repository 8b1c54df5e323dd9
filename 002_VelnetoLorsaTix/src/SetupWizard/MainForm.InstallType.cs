/*
 * Builds and runs the install type section: a Full or Custom choice, then for Custom an area list
 * and pages for drivers, general software and documentation. Init probes other sections with
 * checkOnly calls to fill _installtypeCustomChoices, and those sections later ask IsSupported and
 * IsChecked whether to run. Start enters forward or backward. Next and Previous move
 * _installtypeSection through InstallTypeSection values by way of SectionInstallTypeStartSection,
 * which shows one page or reports it has none. A true result means the section is finished in that
 * direction.
 */
using Velneto.LorsaTix.OS.Logging;
using Velneto.LorsaTix.Wizard;
using System;
using System.ComponentModel;

namespace Velneto.LorsaTix.SetupWizard
{
    public partial class MainForm
    {
        /// <summary>
        /// Marks the section removed; Init still builds the area list for other sections, but no
        /// Full/Custom options are added.
        /// </summary>
        protected static void SectionInstallTypeChoiceRemove()
        {
            WizardData.RemovedSections.Add(WizardData.WizardSection.InstallType);
        }

        protected void SectionInstallTypeInit()
        {
            // The flag is set before any probing, so a call that reaches Init again while the
            // section probes below are running returns at once instead of repeating the work.
            if (_installtypeIniitalized)
            {
                return;
            }
            _installtypeIniitalized = true;
            OsLog.WriteDebugMessage("InstallTypeInit", 0);

            // list of things to install
            string noSteps = "";
            // Each probe returns true when its section would show nothing; if hardware, test scan
            // and applications all would, the suffix _NoSteps is passed with both options at the
            // end.
            if (SectionHardwareStart(false, true) && SectionTestScanStart(false, true) && SectionApplicationsStart(false, true))
            {
                noSteps = "_NoSteps";
            }

            // start first so we get all items and defaults set
            SectionSoftwareStart(false, true);

            // sub-sections
            _installtypeHaveSubChoices = false;
            // Sub-choices mark that Custom has pages beyond the area list: drivers and
            // documentation need at least one item, general software needs at least two, matching
            // the tests in SectionInstallTypeStartSection.
            if (SoftwareDriverChoices.Count > 0)
            {
                _installtypeCustomChoices.AddChoice(CustomChoice.SoftwareDrivers, "CustomStep_Software", InstallTypeSectionDefault(WizardData.WizardSection.Software), true);
                _installtypeHaveSubChoices = true;
            }
            if (SoftwareGeneralChoices.Count > 0)
            {
                _installtypeCustomChoices.AddChoice(CustomChoice.SoftwareGeneral, "CustomStep_General", InstallTypeSectionDefault(WizardData.WizardSection.Software), true);
                if (SoftwareGeneralChoices.Count > 1)
                {
                    _installtypeHaveSubChoices = true;
                }
            }
            // Vrs is offered only when DriverApps lists a Vrs item and the install is interactive;
            // it has no page of its own, so it never sets _installtypeHaveSubChoices.
            if (_setupHelper.FindItem(SetupHelper.Section.DriverApps, "Vrs") != null)
            {
                if (!WizardData.Silent)
                {
                    _installtypeCustomChoices.AddChoice(CustomChoice.SoftwareVrs, "CustomStep_Vrs", InstallTypeSectionDefault(WizardData.WizardSection.Software), true);
                }
            }
            if (SoftwarePubsChoices.Count > 0)
            {
                _installtypeCustomChoices.AddChoice(CustomChoice.SoftwarePubs, "CustomStep_Documentation", InstallTypeSectionDefault(WizardData.WizardSection.Software), true);
                _installtypeHaveSubChoices = true;
            }
            // An area is listed only when its section would show something, and each is added with
            // the value from InstallTypeSectionDefault, which is false for a removed section or a
            // section excluded on servers.
            if (!SectionHardwareStart(false, true))
            {
                _installtypeCustomChoices.AddChoice(CustomChoice.Hardware, "CustomStep_Hardware", InstallTypeSectionDefault(WizardData.WizardSection.Hardware), true);
            }
            if (!SectionTestScanStart(false, true))
            {
                _installtypeCustomChoices.AddChoice(CustomChoice.TestScan, "CustomStep_TestScan", InstallTypeSectionDefault(WizardData.WizardSection.TestScan), true);
            }
            if (!SectionApplicationsStart(false, true))
            {
                _installtypeCustomChoices.AddChoice(CustomChoice.Applications, "CustomStep_Apps", InstallTypeSectionDefault(WizardData.WizardSection.Applications), true);
            }

            // This removed check comes after the area list is built, so other sections can still
            // query the list even when the Full/Custom page itself is gone.
            if (WizardData.RemovedSections.Contains(WizardData.WizardSection.InstallType))
            {
                OsLog.WriteDebugMessage("section was removed, so do not include any", 0);
                return;
            }

            // initial options for all install
            _installtypeWizardChoiceList.AddOption(InstallTypeChoice.Full, "InstallType_Typical", true, noSteps);
            _installtypeWizardChoiceList.AddOption(InstallTypeChoice.Custom, "InstallType_Advanced", false, noSteps);
        }
        protected bool SectionInstallTypeStart(bool fromPrevious, bool checkOnly)
        {
            SectionInfo sectionInfo = new SectionInfo();
            return SectionInstallTypeStart(fromPrevious, checkOnly, ref sectionInfo);
        }
        /// <summary>
        /// Returns true to skip when the section is removed, when there is at most one area and no
        /// sub-pages, or in silent mode. With checkOnly, it returns false after naming the section
        /// and leaves the form unchanged.
        /// </summary>
        protected bool SectionInstallTypeStart(bool fromPrevious, bool checkOnly, ref SectionInfo sectionInfo)
        {
            string s = checkOnly ? "   " : "";
            OsLog.WriteDebugMessage(s + "InstallTypeStart: fromPrevious=" + fromPrevious.ToString() + " checkOnly=" + checkOnly.ToString(), 0);

            // make sure init step is done
            SectionInstallTypeInit();

            // not in the list
            if (WizardData.RemovedSections.Contains(WizardData.WizardSection.InstallType))
            {
                OsLog.WriteDebugMessage(s + "   section was removed, so skip it", 0);
                return true;
            }

            // only one thing to do so no need for install type step
            if (_installtypeCustomChoices.Count <= 1 && !_installtypeHaveSubChoices)
            {
                // no installation steps
                OsLog.WriteDebugMessage(s + "   no custom steps, so no install type to pick", 0);
                return true;
            }

            // silent install
            if (WizardData.Silent)
            {
                OsLog.WriteDebugMessage(s + "   slient mode so skip", 0);
                return true;
            }

            // go to the section
            sectionInfo.Name = _installtypeSectionName;
            sectionInfo.CustomChoice = CustomChoice.Undefined;
            sectionInfo.ShowCompletedWhenDone = false;
            if (checkOnly)
            {
                return false;
            }
            // A backward entry starts from NotStartedPrev, so Previous walks down to the last page
            // that has something to show.
            if (fromPrevious)
            {
                OsLog.WriteDebugMessage(s + "   go to the last step", 0);
                _installtypeSection = InstallTypeSection.NotStartedPrev;
                return SectionInstallTypePrevious();
            }

            // first step, so reset it again for 'Full' choice
            OsLog.WriteDebugMessage(s + "   fresh start, so set to 'Full'", 0);
            // A forward entry resets every list to its defaults before the first page, dropping
            // earlier custom picks.
            SectionInstallTypeResetFull();
            _installtypeSection = InstallTypeSection.NotStartedNext;
            return SectionInstallTypeNext();
        }
        /// <summary>
        /// Each pass starts the section one value below the current one. StartSection stores that
        /// value even when its page is skipped, so the loop keeps stepping down until a page shows
        /// (false) or the install type page has been tried. If that page has nothing to show, the
        /// result is true and the wizard leaves the section backwards.
        /// </summary>
        protected bool SectionInstallTypePrevious()
        {
            // special case if the user selected full install, so just start at beginning
            if (_installtypeSection == InstallTypeSection.NotStartedPrev && SectionInstallTypeIsChecked(InstallTypeChoice.Full))
            {
                OsLog.WriteDebugMessage("   full install, so start at beginning", 0);
                _installtypeSection = InstallTypeSection.CustomSteps;
            }
            bool ended = true;
            while (ended && _installtypeSection != InstallTypeSection.InstallType)
            {
                ended = SectionInstallTypeStartSection(_installtypeSection - 1, true);
            }
            return ended;
        }
        /// <summary>
        /// Leaving the install type page with Full checked resets all lists to defaults and
        /// finishes the section. Otherwise the value is stepped up through StartSection until a
        /// page shows (false) or SoftwarePubs has been tried; a final true means the section is
        /// done.
        /// </summary>
        protected bool SectionInstallTypeNext()
        {
            if (_installtypeSection == InstallTypeSection.InstallType && SectionInstallTypeIsChecked(InstallTypeChoice.Full))
            {
                // choose all items
                OsLog.WriteDebugMessage("   full install, so check everything", 0);
                SectionInstallTypeResetFull();
                return true;
            }
            // go to next section, skipping missing sections
            bool started = true;
            while (started && _installtypeSection < InstallTypeSection.SoftwarePubs)
            {
                started = SectionInstallTypeStartSection(_installtypeSection + 1);
            }
            if (started)
            {
                OsLog.WriteDebugMessage("InstallTypeNext: at end", 0);
            }
            return started;
        }
        /// <summary>
        /// Closing on this section asks first; ClosePerform then confirms with Ok.
        /// </summary>
        protected CloseType SectionInstallTypeCloseAllowed()
        {
            OsLog.WriteDebugMessage("InitialTypeCloseAllowed", 0);
            return CloseType.Prompt;
        }
        protected CloseType SectionInstallTypeClosePerform()
        {
            OsLog.WriteDebugMessage("InitialInstallTypeClosePerform", 0);
            return CloseType.Ok;
        }

        /// <summary>
        /// Before _initialized is set, Full reads as checked and Custom as unchecked, so earlier
        /// callers see a full install; any other value reads as false.
        /// </summary>
        protected bool SectionInstallTypeIsChecked(InstallTypeChoice choice)
        {
            bool isChecked;
            switch (choice)
            {
                case InstallTypeChoice.Full:
                    if (!_initialized)
                    {
                        // default for silent install is 'full'
                        return true;
                    }
                    isChecked = _installtypeWizardChoiceList.IsChecked(InstallTypeChoice.Full);
                    break;
                case InstallTypeChoice.Custom:
                    if (!_initialized)
                    {
                        return false;
                    }
                    isChecked = _installtypeWizardChoiceList.IsChecked(InstallTypeChoice.Custom);
                    break;
                default:
                    isChecked = false;
                    break;
            }
            OsLog.WriteDebugMessage("   InstallTypeIsChecked: " + choice.ToString() + "=" + isChecked.ToString(), 0);
            return isChecked;
        }

        /// <summary>
        /// Before _initialized every area counts as chosen. Software stands for its four
        /// sub-choices and counts as chosen when any one of them is checked.
        /// </summary>
        protected bool SectionInstallTypeSectionIsChecked(CustomChoice choice)
        {
            if (!_initialized)
            {
                return true;
            }
            bool isChecked;
            if (choice == CustomChoice.Software)
            {
                isChecked = _installtypeCustomChoices.IsChecked(CustomChoice.SoftwareDrivers)
                            || _installtypeCustomChoices.IsChecked(CustomChoice.SoftwareGeneral)
                            || _installtypeCustomChoices.IsChecked(CustomChoice.SoftwareVrs)
                            || _installtypeCustomChoices.IsChecked(CustomChoice.SoftwarePubs);
            }
            else
            {
                isChecked = _installtypeCustomChoices.IsChecked(choice);
            }
            OsLog.WriteDebugMessage("   InstallTypeCustomIsChecked: " + choice.ToString() + "=" + isChecked.ToString(), 0);
            return isChecked;
        }

        /// <summary>
        /// Runs Init first so the area list exists; Software is supported when any of its four
        /// sub-choices is in the list, and other areas by their own entry.
        /// </summary>
        protected bool SectionInstallTypeSectionIsSupported(CustomChoice choice)
        {
            SectionInstallTypeInit();

            bool isSupported;
            if (choice == CustomChoice.Software)
            {
                isSupported = _installtypeCustomChoices.InList(CustomChoice.SoftwareDrivers)
                            || _installtypeCustomChoices.InList(CustomChoice.SoftwareGeneral)
                            || _installtypeCustomChoices.InList(CustomChoice.SoftwareVrs)
                            || _installtypeCustomChoices.InList(CustomChoice.SoftwarePubs);
            }
            else
            {
                isSupported = _installtypeCustomChoices.InList(choice);
            }
            OsLog.WriteDebugMessage("   InstallTypeCustomIsChecked: " + choice.ToString() + "=" + isSupported.ToString(), 0);
            return isSupported;
        }

        /// <summary>
        /// Returns false for a removed section, or for a section in _installSectionsNotServer when
        /// installing on a server, and true otherwise.
        /// </summary>
        private bool InstallTypeSectionDefault(WizardData.WizardSection installSection)
        {
            if (WizardData.RemovedSections.Contains(installSection))
            {
                return false;
            }
            if (WizardData.IsServer() && _installSectionsNotServer.Contains(installSection))
            {
                OsLog.WriteDebugMessage("installing on server, uncheck section: " + installSection.ToString(), 0);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Shows the page for one section value and returns false, or returns true when there is
        /// nothing to show; either way the value is stored in _installtypeSection, which is what
        /// lets the Next and Previous loops advance.
        /// </summary>
        private bool SectionInstallTypeStartSection(InstallTypeSection section, bool fromPrevious = false)
        {
            bool ended;
            switch (section)
            {
                case InstallTypeSection.NotStartedNext:
                case InstallTypeSection.NotStartedPrev:
                    ended = true;
                    break;
                case InstallTypeSection.InstallType:
                    // The Full/Custom page needs two or more areas, or a single area that has a
                    // sub-page.
                    if (_installtypeCustomChoices.Count < 1)
                    {
                        ended = true;
                    }
                    else if (_installtypeCustomChoices.Count == 1 && !_installtypeHaveSubChoices)
                    {
                        ended = true;
                    }
                    else
                    {
                        InitializeSection(panelSelection, Wizard.Helper.ButtonVisibility.Enabled, Wizard.Helper.ButtonVisibility.Enabled, Resources.Strings.InstallType_Label, false);
                        Done = false;
                        _installtypeWizardChoiceList.FillPanel(wizardListSelection, null, false);
                        ended = false;
                    }
                    break;
                case InstallTypeSection.CustomSteps:
                    // With one area or none there is nothing to pick, so defaults are applied and
                    // the first area's text is recorded as the single completed step.
                    if (_installtypeCustomChoices.Count <= 1)
                    {
                        OsLog.WriteDebugMessage("   InstallTypeStartSection: custom has no choices or only one", 0);
                        SectionInstallTypeResetFull();
                        SectionCompletedSetOneStep(_installtypeCustomChoices.Text(0));
                        ended = true;
                    }
                    else
                    {
                        InitializeSection(panelSelection, Wizard.Helper.ButtonVisibility.Enabled, Wizard.Helper.ButtonVisibility.Enabled, Resources.Strings.CustomStep_Label, false);
                        // The handler resyncs enabled sections whenever an area is checked or
                        // unchecked in the list.
                        _installtypeCustomChoices.FillPanel(wizardListSelection, SectionInstallTypeEventHandler, false);
                        ended = false;
                    }
                    break;
                case InstallTypeSection.SoftwareDrivers:
                    // Enabled sections are synced from the area list only on a forward move, not
                    // when stepping back.
                    if (!fromPrevious)
                    {
                        SectionsSyncEnabled();
                    }
                    if (!SectionInstallTypeSectionIsChecked(CustomChoice.SoftwareDrivers) || SoftwareDriverChoices.Count <= 0)
                    {
                        OsLog.WriteDebugMessage("   InstallTypeStartSection: skipping OR no drivers", 0);
                        ended = true;
                    }
                    else
                    {
                        InitializeSection(panelSelection, Wizard.Helper.ButtonVisibility.Enabled, Wizard.Helper.ButtonVisibility.Enabled, Resources.Strings.SoftwareChoice_Label, false);
                        SoftwareDriverChoices.FillPanel(wizardListSelection, null, false);
                        ended = false;
                    }
                    break;
                case InstallTypeSection.SoftwareGeneral:
                    // A single general item gets no page and stays at its default.
                    if (!SectionInstallTypeSectionIsChecked(CustomChoice.SoftwareGeneral) || SoftwareGeneralChoices.Count <= 1)
                    {
                        OsLog.WriteDebugMessage("   InstallTypeStartSection: skipping OR 1 or no general items", 0);
                        ended = true;
                    }
                    else
                    {
                        InitializeSection(panelSelection, Wizard.Helper.ButtonVisibility.Enabled, Wizard.Helper.ButtonVisibility.Enabled, Resources.Strings.SoftwareGeneral_Label, false);
                        SoftwareGeneralChoices.FillPanel(wizardListSelection, null, false);
                        ended = false;
                    }
                    break;
                case InstallTypeSection.SoftwarePubs:
                    if (!SectionInstallTypeSectionIsChecked(CustomChoice.SoftwarePubs) || SoftwarePubsChoices.Count <= 0)
                    {
                        OsLog.WriteDebugMessage("   InstallTypeStartSection: skipping OR no pubs", 0);
                        ended = true;
                    }
                    else
                    {
                        // Documentation selections are refreshed only on a forward entry and are
                        // left as they are when stepping back.
                        if (!fromPrevious)
                        {
                            SectionSoftwarePubsUpdateSelections();
                        }
                        InitializeSection(panelSelection, Wizard.Helper.ButtonVisibility.Enabled, Wizard.Helper.ButtonVisibility.Enabled, Resources.Strings.SoftwarePubs_Label, false);
                        SoftwarePubsChoices.FillPanel(wizardListSelection, null, false);
                        ended = false;
                    }
                    break;
                default:
                    // A value with no case here stops with an exception rather than being treated
                    // as a skipped page.
                    throw new InvalidEnumArgumentException("InstallTypeStartSection: missing case statement");
            }
            _installtypeSection = section;
            return ended;
        }

        /// <summary>
        /// Sets the area list and the three software lists to their defaults, then resyncs enabled
        /// sections from the result.
        /// </summary>
        private void SectionInstallTypeResetFull()
        {
            _installtypeCustomChoices.CheckAllDefaults();
            SoftwareDriverChoices.CheckAllDefaults();
            SoftwareGeneralChoices.CheckAllDefaults();
            SoftwarePubsChoices.CheckAllDefaults();
            SectionsSyncEnabled();
        }

        private void SectionInstallTypeEventHandler(object sender, EventArgs e)
        {
            SectionsSyncEnabled();
        }
    }
}
