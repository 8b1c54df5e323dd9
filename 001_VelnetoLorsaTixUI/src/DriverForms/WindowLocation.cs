using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Velneto.LorsaTix.UI.DriverForms
{
    /// <summary>
    /// Where a window is shown: centred on its screen the first time, and where the user left it
    /// every time after.
    /// </summary>
    [ComVisible(true)]
    public class WindowLocation
    {
        private Form m_form;
        private Point? m_pointLocation;

        public WindowLocation(Form a_form)
        {
            m_form = a_form;
        }

        /// <summary>
        /// Remembers where the window is now (called before it hides).
        /// </summary>
        public void Remember()
        {
            if (m_form.Visible)
            {
                m_pointLocation = m_form.Location;
            }
        }

        /// <summary>
        /// Places the window before it shows.
        /// </summary>
        public void Restore()
        {
            m_form.StartPosition = FormStartPosition.Manual;
            if (m_pointLocation != null)
            {
                m_form.Location = m_pointLocation.Value;
                return;
            }
            Rectangle rectangle = Screen.FromControl(m_form).WorkingArea;
            m_form.Location = new Point(rectangle.Left + (rectangle.Width - m_form.Width) / 2, rectangle.Top + (rectangle.Height - m_form.Height) / 2);
        }
    }
}
