/*
 * Extends the standard button with the setting-mapping properties of the driver controls and an
 * optional set of branded images. BrandImage stores the up, down and hover images once in a static
 * template button. Each button built afterwards copies them and swaps its image on mouse enter,
 * leave, down and up. The Access setter turns the access string the driver reports into Enabled
 * and Visible, and OnClick drops clicks while the form's transparent panel is active or while the
 * button is visible but disabled.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Runtime.InteropServices;

using Velneto.LorsaTix.OS;
using Velneto.LorsaTix.OS.Logging;
using Velneto.LorsaTix.UI.XmlTaskInterface;
using Velneto.LorsaTix.UI.DriverForms;
using Velneto.LorsaTix.UI;

namespace Velneto.LorsaTix.UI.DriverForms
{
    [System.Runtime.InteropServices.ComVisible(true)]
    public class DriverButton : Button, IDriverControlLabel, IDriverControl, IDriverControlToolTip
    {

        public void SetLabel(LabelItem a_labelitem)
        {
            if (a_labelitem == null)
            {
                OsLog.WriteMessage("Null argument: a_labelitem");
                throw new System.ArgumentNullException();
            }
            Text = a_labelitem.Text;
        }

        [
        Category("Driver"),
        Description("The control will get this label from the driver")
]
        public string LabelName
        {
            get
            {
                return m_strLabelName;
            }
            set
            {
                m_strLabelName = value;
            }
        }

        [
        Category("Driver"),
        Description("The control's access will be mapped to this setting in the driver")
        ]
        public string SettingName
        {
            get
            {
                return m_strSettingName;
            }
            set
            {
                m_strSettingName = value;
            }
        }

        [
        Category("Driver"),
        Description("Hide the control if the access from the driver is \"disabled\"?")
        ]
        public bool HideIfDisabled
        {
            get
            {
                return m_blHideIfDisabled;
            }
            set
            {
                m_blHideIfDisabled = value;
            }
        }

        [
        Category("Driver"),
        Description("Hide the control when running in \"Protected Mode\"?")
        ]
        public bool HideIfProtectedMode
        {
            get
            {
                return m_blHideIfProtectedMode;
            }
            set
            {
                m_blHideIfProtectedMode = value;
            }
        }

        [
        Category("Driver"),
        Description("This is the access the driver reported for the setting this control is mapped to."),
        Browsable(false)
        ]
        public string Access
        {
            get
            {
                return m_strAccess;
            }
            set
            {
                // Enabled and Visible are recomputed only when the access string changes, so
                // setting HideIfDisabled or HideIfProtectedMode afterwards has no effect until a
                // different access value arrives.
                if (m_strAccess != value)
                {
                    m_strAccess = value;
                    Enabled = DriverControlManager.GetEnabled(m_strAccess, false);
                    Visible = DriverControlManager.GetVisible(m_strAccess, m_blHideIfDisabled, m_blHideIfProtectedMode);
                }
            }
        }

        /// <summary>
        /// Always false, because a button reports no setting changes of its own.
        /// </summary>
        public bool HasSettingChangedEvent
        {
            get
            {
                return false;
            }
        }



        [
        Category("Driver"),
Description("The control will get this tool tip from the driver")
]
        public string ToolTipName
        {
            get
            {
                return m_strToolTipName;
            }
            set
            {
                m_strToolTipName = value;
            }
        }

        private string m_strSettingName;
        private string m_strAccess;
        private bool m_blHideIfDisabled;
        private bool m_blHideIfProtectedMode;
        private string m_strLabelName;
        private string m_strToolTipName;

        // branding...
        private Image m_imageUpBrand;
        private Image m_imageDownBrand;
        private Image m_imageOverBrand;
        /// <summary>
        /// Static template holding the brand images; it stays null until BrandImage gets three
        /// non-null images, and after that it is never replaced.
        /// </summary>
        static DriverButton ms_driverbuttonBrand = null;
        public static void BrandImage(Image a_imageUp, Image a_imageDown, Image a_imageOver)
        {
            if (ms_driverbuttonBrand == null)
            {
                if (a_imageUp != null && a_imageDown != null && a_imageOver != null)
                {
                    // The template is built while the static field is still null, so its own
                    // constructor copies nothing and hooks no mouse handlers.
                    ms_driverbuttonBrand = new DriverButton();
                    ms_driverbuttonBrand.m_imageUpBrand = a_imageUp;
                    ms_driverbuttonBrand.m_imageDownBrand = a_imageDown;
                    ms_driverbuttonBrand.m_imageOverBrand = a_imageOver;
                }
            }
        }

        public DriverButton()
        {
            // Only buttons constructed after a successful BrandImage get brand images and mouse
            // handlers; buttons created earlier keep the plain look.
            if (ms_driverbuttonBrand != null)
            {
                m_imageUpBrand = ms_driverbuttonBrand.m_imageUpBrand;
                m_imageDownBrand = ms_driverbuttonBrand.m_imageDownBrand;
                m_imageOverBrand = ms_driverbuttonBrand.m_imageOverBrand;
                if (m_imageUpBrand != null)
                {
                    Image = m_imageUpBrand;
                }

                MouseEnter += new EventHandler(DriverButton_MouseEnter);
                MouseLeave += new EventHandler(DriverButton_MouseLeave);
                MouseDown += new MouseEventHandler(DriverButton_MouseDown);
                MouseUp += new MouseEventHandler(DriverButton_MouseUp);
            }
            // On Windows the default text alignment is kept, Linux and macOS put the text at the
            // top centre, and any other platform only logs a message.
            if (OsCfg.IsWindows()) return;

            if (OsCfg.IsLinux() || OsCfg.IsMacOsX())
            {
                this.TextAlign = ContentAlignment.TopCenter;
                return;
            }

            OsLog.WriteMessage("Unsupported OS...");
        }

        protected override void OnClick(EventArgs e)
        {
            Form form = null;
            if (TopLevelControl != null)
            {
                // The direct cast requires a non-null top-level control to be a Form; a null form
                // is passed on to IsPanelEnabled as is.
                form = (Form)TopLevelControl;
            }
            if (DriverFormBase.TransparentPanel.IsPanelEnabled(form))
            {
                return;
            }

            // if the control is visible but not enabled...
            // - don't let the user click it...
            if (Visible == true && Enabled == false)
            {
                return;
            }
            base.OnClick(e);
        }

        /// <summary>
        /// Releasing the mouse restores the up image rather than the hover image, even while the
        /// pointer is still over the button, so the hover image returns only on the next
        /// MouseEnter.
        /// </summary>
        private void DriverButton_MouseUp(object sender, MouseEventArgs e)
        {
            Button button = (Button)sender;
            if (m_imageUpBrand != null)
            {
                button.Image = m_imageUpBrand;
            }
        }

        private void DriverButton_MouseDown(object sender, MouseEventArgs e)
        {
            Button button = (Button)sender;
            if (m_imageDownBrand != null)
            {
                button.Image = m_imageDownBrand;
            }
        }

        /// <summary>
        /// Leaving restores the up image, which is also the image the button shows right after
        /// construction.
        /// </summary>
        private void DriverButton_MouseLeave(object sender, EventArgs e)
        {
            Button button = (Button)sender;
            if (m_imageUpBrand != null)
            {
                button.Image = m_imageUpBrand;
            }
        }

        /// <summary>
        /// Each handler changes the image only when the matching brand image is set.
        /// </summary>
        private void DriverButton_MouseEnter(object sender, EventArgs e)
        {
            Button button = (Button)sender;
            if (m_imageOverBrand != null)
            {
                button.Image = m_imageOverBrand;
            }
        }
    }
}
