using System;
using System.ComponentModel;
using System.Windows.Forms;
using Velneto.LorsaTix.OS.Logging;
using Velneto.LorsaTix.UI.XmlTaskInterface;

namespace Velneto.LorsaTix.UI.DriverForms
{
    /// <summary>
    /// Driver aware ContextMenuStrip Item.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    public class DriverContextMenuStripItem : ToolStripMenuItem, IDriverControlLabel, IDriverControl
    {
        private string m_strSettingName;
        private string m_strAccess;
        private bool m_blHideIfDisabled;
        private bool m_blHideIfProtectedMode;
        private string m_strLabelName;

        /// <summary>
        /// Used to set all the settings of a IDriverControlLabel. If you are writing
        /// a custom control that implements IDriverControlLabel, this should be inherited.
        /// </summary>
        /// <param name="a_labelitem">A LabelItem object with all the settings for this control.</param>
        public void SetLabel(LabelItem a_labelitem)
        {
            // A null label is logged before the throw so the failure still shows in the log if a
            // caller swallows the exception.
            if (a_labelitem == null)
            {
                OsLog.WriteMessage("Null argument: a_labelitem");
                throw new ArgumentNullException();
            }

            this.Text = a_labelitem.Text;
        }

        /// <summary>
        /// Specify the LabelItem.id that will be assigned to this control.
        /// </summary>
        [Category("Driver"), Description("The control will get this label from the driver")]
        public string LabelName
        {
            get { return m_strLabelName; }
            set { m_strLabelName = value; }
        }

        /// <summary>
        /// Specify the ValueItem.id that this control will get its control access from.
        /// </summary>
        [Category("Driver"), Description("The control's access will be mapped to this setting in the driver")]
        public string SettingName
        {
            get { return m_strSettingName; }
            set { m_strSettingName = value; }
        }

        /// <summary>
        /// When this is true, the control will hide itself if it's access is set to "disabled".
        /// </summary>
        [Category("Driver"), Description("Hide the control if the access from the driver is \"disabled\"?")]
        public bool HideIfDisabled
        {
            get { return m_blHideIfDisabled; }
            set { m_blHideIfDisabled = value; }
        }

        /// <summary>
        /// When this is true, the control will hide itself when running in "Protected Mode".
        /// </summary>
        [Category("Driver"), Description("Hide the control when running in \"Protected Mode\"?")]
        public bool HideIfProtectedMode
        {
            get { return m_blHideIfProtectedMode; }
            set { m_blHideIfProtectedMode = value; }
        }

        /// <summary>
        /// The access for the setting this control is mapped to.
        /// </summary>
        [Category("Driver"), Description("This is the access the driver reported for the setting this control is mapped to."),
        Browsable(false)]
        public string Access
        {
            get { return m_strAccess; }
            set
            {
                if (m_strAccess != value)
                {
                    m_strAccess = value;
                    // Setting the same access string again is ignored, so Enabled and Visible are
                    // only recomputed when the access actually changes.
                    Enabled = DriverControlManager.GetEnabled(m_strAccess, false);
                    // HideIfDisabled and HideIfProtectedMode are read here rather than in their
                    // own setters, so changing either of them has no effect until the next
                    // different access value arrives.
                    Visible = DriverControlManager.GetVisible(m_strAccess, m_blHideIfDisabled, m_blHideIfProtectedMode);
                }
            }
        }

        /// <summary>
        /// Will always return false for this control.
        /// </summary>
        /// <remarks>This control does not support setting events.</remarks>
        public bool HasSettingChangedEvent { get { return false; } }
    }
}
