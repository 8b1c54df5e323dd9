namespace Velneto.LorsaTix.SetupWizard
{
    using System.Resources;
    using System.Security.Principal;
    using System.ServiceProcess;
    using System.Web;
    using System.Windows.Forms;
    using Velneto.LorsaTix.OS;
    using Velneto.LorsaTix.OS.Logging;
    using Velneto.LorsaTix.SetupWizard.Resources;
    using Velneto.LorsaTix.Wizard;
    using Velneto.LorsaTix.Wizard.Helper;
    using Velneto.LorsaTix.Wizard.WizardData;

    public partial class MainForm : Form
    {
    }
}
