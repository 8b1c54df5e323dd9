using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Velneto.LorsaTix.OS.Logging;
using Velneto.LorsaTix.UI.XmlTaskInterface;

namespace Velneto.LorsaTix.UI.DriverForms
{
    /// <summary>
    /// The base of every driver window.  The window's title is the driver's label LabelName (the
    /// form is itself a label control, so DriverControlManager reaches it), the open driver windows
    /// parent the message boxes, and a TransparentPanel locks user edits while the form is busy.
    /// </summary>
    [ComVisible(true)]
    public class DriverFormBase : Form, IDriverControlLabel
    {
        // The open driver forms, the last activated one last.
        private static readonly List<DriverFormBase> ms_listdriverformbase = new List<DriverFormBase>();
        private string m_strLabelName;

        /// <summary>
        /// True while the UI has its sockets to the driver.
        /// </summary>
        public static bool ConnectedToDriver { get; set; }

        /// <summary>
        /// True while the driver's reports are being applied to the controls, so that the values
        /// they set are not sent back as user changes.
        /// </summary>
        public static bool UpdatingFromDriver { get; set; }

        /// <summary>
        /// The label id of the window title.
        /// </summary>
        [System.ComponentModel.Category("Driver"), System.ComponentModel.Description("The form will get this title from the driver")]
        public string LabelName { get { return m_strLabelName; } set { m_strLabelName = value; } }

        public void SetLabel(LabelItem a_labelitem)
        {
            if (a_labelitem == null)
            {
                OsLog.WriteMessage("Null argument: a_labelitem");
                throw new ArgumentNullException();
            }
            Text = a_labelitem.Text;
        }

        /// <summary>
        /// The window a message box belongs to: the driver form shown and activated last, null
        /// (the desktop) when none is shown.
        /// </summary>
        public static IWin32Window MessageBoxParent()
        {
            lock (ms_listdriverformbase)
            {
                for (int ii = ms_listdriverformbase.Count - 1; ii >= 0; ii--)
                {
                    if (!ms_listdriverformbase[ii].IsDisposed && ms_listdriverformbase[ii].Visible)
                    {
                        return ms_listdriverformbase[ii];
                    }
                }
            }
            return null;
        }

        protected override void OnLoad(EventArgs e)
        {
            DpiAware.UpdateForm(this);
            Remember();
            base.OnLoad(e);
        }

        protected override void OnActivated(EventArgs e)
        {
            Remember();
            base.OnActivated(e);
        }

        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            lock (ms_listdriverformbase)
            {
                ms_listdriverformbase.Remove(this);
            }
            base.OnFormClosed(e);
        }

        protected override void Dispose(bool disposing)
        {
            lock (ms_listdriverformbase)
            {
                ms_listdriverformbase.Remove(this);
            }
            base.Dispose(disposing);
        }

        private void Remember()
        {
            lock (ms_listdriverformbase)
            {
                ms_listdriverformbase.Remove(this);
                ms_listdriverformbase.Add(this);
            }
        }

        /// <summary>
        /// A see-through panel over the whole form.  While it is up it takes the mouse, and the
        /// driver controls, which ask IsPanelEnabled, refuse keys and clicks.
        /// </summary>
        [ComVisible(true)]
        public class TransparentPanel : Panel
        {
            private const int WS_EX_TRANSPARENT = 0x20;

            public TransparentPanel()
            {
                SetStyle(ControlStyles.SupportsTransparentBackColor, true);
                BackColor = Color.Transparent;
                Dock = DockStyle.Fill;
                Visible = false;
            }

            protected override CreateParams CreateParams
            {
                get
                {
                    CreateParams createparams = base.CreateParams;
                    createparams.ExStyle |= WS_EX_TRANSPARENT;
                    return createparams;
                }
            }

            protected override void OnPaintBackground(PaintEventArgs e)
            {
                // nothing: what lies under the panel stays visible
            }

            /// <summary>
            /// True while the form's panel is up.
            /// </summary>
            public static bool IsPanelEnabled(Form a_form)
            {
                TransparentPanel transparentpanel = Find(a_form);
                return (transparentpanel != null) && transparentpanel.m_blEnabled;
            }

            /// <summary>
            /// Puts the panel up over the form (a_blEnable true), or takes it down.
            /// </summary>
            public static void EnablePanel(Form a_form, bool a_blEnable)
            {
                if (a_form == null)
                {
                    OsLog.WriteMessage("Null argument: a_form");
                    throw new ArgumentNullException();
                }
                TransparentPanel transparentpanel = Find(a_form);
                if (transparentpanel == null)
                {
                    transparentpanel = new TransparentPanel();
                    a_form.Controls.Add(transparentpanel);
                }
                transparentpanel.m_blEnabled = a_blEnable;
                transparentpanel.Visible = a_blEnable;
                if (a_blEnable)
                {
                    transparentpanel.BringToFront();
                }
            }

            private static TransparentPanel Find(Form a_form)
            {
                if (a_form == null)
                {
                    return null;
                }
                foreach (Control control in a_form.Controls)
                {
                    if (control is TransparentPanel)
                    {
                        return (TransparentPanel)control;
                    }
                }
                return null;
            }

            private bool m_blEnabled;
        }
    }
}
