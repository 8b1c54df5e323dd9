using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Velneto.LorsaTix.UI.DriverForms
{
    /// <summary>
    /// A button drawn as an image, one per state: up, mouse over, pressed and disabled.  A state
    /// without its image is drawn as a plain button.
    /// </summary>
    [ComVisible(true)]
    public class ImageButton : Button
    {
        private bool m_blOver;
        private bool m_blDown;

        public Image ImageDisabled { get; set; }
        public Image ImageDown { get; set; }
        public Image ImageOver { get; set; }
        public Image ImageUp { get; set; }

        protected override void OnMouseEnter(EventArgs e) { m_blOver = true; Invalidate(); base.OnMouseEnter(e); }
        protected override void OnMouseLeave(EventArgs e) { m_blOver = false; Invalidate(); base.OnMouseLeave(e); }
        protected override void OnMouseDown(MouseEventArgs e) { m_blDown = true; Invalidate(); base.OnMouseDown(e); }
        protected override void OnMouseUp(MouseEventArgs e) { m_blDown = false; Invalidate(); base.OnMouseUp(e); }

        protected override void OnPaint(PaintEventArgs e)
        {
            Image image = !Enabled ? ImageDisabled : m_blDown ? ImageDown : m_blOver ? ImageOver : ImageUp;
            if (image == null)
            {
                base.OnPaint(e);
                return;
            }
            e.Graphics.Clear((Parent != null) ? Parent.BackColor : BackColor);
            e.Graphics.DrawImage(image, (Width - image.Width) / 2, (Height - image.Height) / 2, image.Width, image.Height);
            if (!String.IsNullOrEmpty(Text))
            {
                TextRenderer.DrawText(e.Graphics, Text, Font, ClientRectangle, Enabled ? ForeColor : SystemColors.GrayText);
            }
        }
    }
}
