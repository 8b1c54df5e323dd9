using System.Windows.Forms;

namespace Velneto.LorsaTix.Shared
{
    /// <summary>
    /// The message box form that MainForm creates with no arguments (from the namespace it
    /// imports): the UI one, empty.
    /// </summary>
    public class MessageBoxForm : Velneto.LorsaTix.UI.MessageBoxForm
    {
        public MessageBoxForm()
            : base("", "", MessageBoxButtons.OK, MessageBoxIcon.None, MessageBoxDefaultButton.Button1)
        {
        }
    }
}
