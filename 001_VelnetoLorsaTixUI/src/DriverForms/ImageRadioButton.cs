using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Velneto.LorsaTix.UI.DriverForms
{
    /// <summary>
    /// A radio button shown as its image, framed and highlighted while checked.
    /// </summary>
    [ComVisible(true)]
    public class ImageRadioButton : RadioButton
    {
        public ImageRadioButton()
        {
            Appearance = Appearance.Button;
            FlatStyle = FlatStyle.Flat;
            ImageAlign = ContentAlignment.MiddleCenter;
            FlatAppearance.CheckedBackColor = SystemColors.Highlight;
        }
    }
}
