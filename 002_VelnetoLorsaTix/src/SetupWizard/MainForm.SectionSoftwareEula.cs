namespace Velneto.LorsaTix.SetupWizard
{
    using Microsoft.Win32;
    using Velneto.LorsaTix.OS;
    using Velneto.LorsaTix.OS.Logging;
    using Velneto.LorsaTix.Wizard;
    using static Velneto.LorsaTix.Wizard.WizardData;

    partial class MainForm
    {
        #region SoftwareEula

        /// <summary>
        /// Mark that we do not want to show the software eula.
        /// </summary>
        protected static void SectionSoftwareEulaRemove()
        {
            // Removal only adds the section to RemovedSections; the start checks then skip it.
            WizardData.RemovedSections.Add(WizardData.WizardSection.SoftwareEula);
        }
        #endregion
    }
}
