/*
 * Loads the software licence text and shows it as a one-page wizard section. Init picks the text
 * once, preferring an override resource matched to the current UI culture. Start calls Init before
 * deciding whether the page appears. Start uses the section convention seen across these files:
 * true means the section has nothing to show and the wizard moves on, and false means the page is
 * up, or would be when checkOnly only asks. Among its checks, the licence appears only while some
 * Software sub-choice is both offered and counted as checked by the install type section.
 */
using Velneto.LorsaTix.OS;
using Velneto.LorsaTix.OS.Logging;
using Velneto.LorsaTix.Wizard;

namespace Velneto.LorsaTix.SetupWizard
{
    public partial class MainForm
    {
        protected void SectionSoftwareEulaInit()
        {
            // The flag is set before any early return, so if the section was removed the text
            // stays unset and later calls still return here at once.
            if (_softwareeulaInitialized)
            {
                return;
            }
            _softwareeulaInitialized = true;
            OsLog.WriteDebugMessage("SoftwareEulaInit", 0);
            if (WizardData.RemovedSections.Contains(WizardData.WizardSection.SoftwareEula))
            {
                OsLog.WriteDebugMessage("section was removed, so do not include any", 0);
                return;
            }
            const string eulaName = "Eula";
            // Without a base Eula resource, no culture override is looked up and the built-in
            // licence string is used.
            if (!OsResource.Exists(eulaName))
            {
                _softwareeulaText = Resources.StringsEula.Eula;
                return;
            }
            OsLog.WriteDebugMessage("   checking override EULA", 0);
            // Lookup falls from the full culture name to the two-letter language name to the base
            // resource; with UI culture fr-CA it tries Eula_fr-CA, then Eula_fr, then Eula.
            string name = eulaName + "_" + System.Threading.Thread.CurrentThread.CurrentUICulture.Name;
            if (OsResource.Exists(name))
            {
                OsLog.WriteDebugMessage("   found override EULA for: " + name, 0);
            }
            else
            {
                name = eulaName + "_" + System.Threading.Thread.CurrentThread.CurrentUICulture.TwoLetterISOLanguageName;
                if (OsResource.Exists(name))
                {
                    OsLog.WriteDebugMessage("   found override EULA for: " + name, 0);
                }
                else
                {
                    name = eulaName;
                    OsLog.WriteDebugMessage("   use base override EULA: " + name, 0);
                }
            }
            _softwareeulaText = OsResource.GetString(name);
        }
        protected bool SectionSoftwareEulaStart(bool fromPrevious, bool checkOnly)
        {
            SectionInfo sectionInfo = new SectionInfo();
            return SectionSoftwareEulaStart(fromPrevious, checkOnly, ref sectionInfo);
        }
        /// <summary>
        /// Checks run in the order removed, not offered, not chosen, silent, and any of them
        /// returns true so the caller skips the licence. The sectionInfo fields are filled before
        /// the checkOnly return, so a probing caller learns the section name and choice without the
        /// panel being touched.
        /// </summary>
        protected bool SectionSoftwareEulaStart(bool fromPrevious, bool checkOnly, ref SectionInfo sectionInfo)
        {
            string s = checkOnly ? "   " : "";
            OsLog.WriteDebugMessage(s + "SoftwareEulaStart: fromPrevious=" + fromPrevious.ToString() + " checkOnly=" + checkOnly.ToString(), 0);

            // make sure init step is done
            SectionSoftwareEulaInit();

            // not in the list
            if (WizardData.RemovedSections.Contains(WizardData.WizardSection.SoftwareEula))
            {
                OsLog.WriteDebugMessage(s + "   section was removed, so skip it", 0);
                return true;
            }

            // do we have anything to do?
            if (!SectionInstallTypeSectionIsSupported(CustomChoice.Software))
            {
                OsLog.WriteDebugMessage(s + "   has no steps", 0);
                return true;
            }

            // user selected not to install it?
            if (!SectionInstallTypeSectionIsChecked(CustomChoice.Software))
            {
                OsLog.WriteDebugMessage(s + "   not selected so skip section", 0);
                return true;
            }

            // silent install?
            if (WizardData.Silent)
            {
                OsLog.WriteDebugMessage(s + "   slient mode so skip", 0);
                return true;
            }

            // go to the section
            sectionInfo.Name = _softwareeulaSectionName;
            sectionInfo.CustomChoice = CustomChoice.Software;
            sectionInfo.ShowCompletedWhenDone = false;
            if (checkOnly)
            {
                return false;
            }
            // Coming back from a later section passes over the licence instead of showing it
            // again.
            if (fromPrevious)
            {
                OsLog.WriteDebugMessage(s + "   from previous so skip section", 0);
                return true;
            }

            // setup the section
            labelInstructions.Text = _softwareeulaText;
            // Padding is switched on here and back off in Previous and Next, so it applies only
            // while the licence page is showing.
            labelInstructions.PadForVerticalScrollbar = true;
            // The prompt is built by inserting the Next button caption into the Eula_Prompt format
            // string.
            InitializeSection(panelInstructions, Wizard.Helper.ButtonVisibility.Enabled, Wizard.Helper.ButtonVisibility.Enabled, string.Format(Resources.Strings.Eula_Prompt, Resources.Strings.ButtonNext), false);
            return false;
        }
        /// <summary>
        /// The licence is a single page, so moving in either direction finishes the section after
        /// the scrollbar padding is undone.
        /// </summary>
        protected bool SectionSoftwareEulaPrevious()
        {
            OsLog.WriteDebugMessage("SoftwareEula: all done, only one step", 0);
            labelInstructions.PadForVerticalScrollbar = false;
            return true;
        }
        protected bool SectionSoftwareEulaNext()
        {
            OsLog.WriteDebugMessage("SoftwareEula: all done, only one step", 0);
            labelInstructions.PadForVerticalScrollbar = false;
            return true;
        }
        /// <summary>
        /// Closing from this page asks first; ClosePerform then reports Ok with no further work.
        /// </summary>
        protected CloseType SectionSoftwareEulaCloseAllowed()
        {
            OsLog.WriteDebugMessage("SoftwareEulaCloseAllowed", 0);
            return CloseType.Prompt;
        }
        protected CloseType SectionSoftwareEulaClosePerform()
        {
            OsLog.WriteDebugMessage("SoftwareEulaClosePerform", 0);
            return CloseType.Ok;
        }
    }
}
