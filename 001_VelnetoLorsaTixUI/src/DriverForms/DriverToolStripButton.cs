/*
 * A toolbar button whose text, access and tool tip name are driven by the driver. Clicks are
 * blocked while the transparent panel covers its form. The Access setter derives Enabled and
 * Visible from the access string. OnClick picks the control used to locate the form, preferring
 * m_controlParent and falling back to Parent.
 */
using System;
using Velneto.LorsaTix.UI.XmlTaskInterface;
using System.Windows.Forms;
using Velneto.LorsaTix.OS.Logging;
using System.ComponentModel;

namespace Velneto.LorsaTix.UI.DriverForms
{
	[System.Runtime.InteropServices.ComVisible(true)]
	public class DriverToolStripButton : ToolStripButton, IDriverControlLabel, IDriverControl, IDriverControlToolTip 
	{
		#region Private Data Members --------------------------
        private string m_strSettingName;  // the name of the setting in the driver
        private string m_strAccess;
        private bool m_blHideIfDisabled;
        private bool m_blHideIfProtectedMode;
        private string m_strLabelName;
        /// <summary>
        /// Null whenever no tool tip name is set, since the ToolTipName setter turns an empty
        /// string into null.
        /// </summary>
        private string m_strToolTipName;
		#endregion -----------------------------------------

        #region IDriverControlLabel implementation
        // interface IDriverControlLabel members.

        // set the value to appear.
        public void SetLabel(LabelItem a_labelitem)
        {
            if (a_labelitem == null)
            {
                OsLog.WriteMessage("Null argument: a_labelitem");
                throw new System.ArgumentNullException();
            }
            // SetLabel does not compare the item against LabelName; whatever label item is passed
            // is shown.
            Text = a_labelitem.Text;
       }
        [Category("Driver"), Description("The control will get this label from the driver")]
        public string LabelName { get { return m_strLabelName; } set { m_strLabelName = value; } }
        #endregion -----------------------------------------

        #region IDriverControl implementation
        // interface IDriverControl members

        // Name of the setting in the driver

        [Category("Driver"), Description("The control's access will be mapped to this setting in the driver")]
       public string SettingName { get { return m_strSettingName; } set { m_strSettingName = value; } }
        [Category("Driver"), Description("Hide the control if the access from the driver is \"disabled\"?")]
        public bool HideIfDisabled { get { return m_blHideIfDisabled; } set { m_blHideIfDisabled = value; } }
        [Category("Driver"), Description("Hide the control when running in \"Protected Mode\"?")]
        public bool HideIfProtectedMode { get { return m_blHideIfProtectedMode; } set { m_blHideIfProtectedMode = value; } }
        // the Access property should be set before calling SetValue or GetValue.

        [Category("Driver"), Description("This is the access the driver reported for the setting this control is mapped to."), Browsable(false)]
        public string Access
        {
            get
            {
                return m_strAccess;
            }
            set
            {
                if (m_strAccess != value)
                {
                    m_strAccess = value;
                    // Recomputed only when the access string changes, so assigning the same access
                    // again leaves Enabled and Visible as they are, even if something else has
                    // changed them.
                    Enabled = DriverControlManager.GetEnabled(m_strAccess, false);
                    Visible = DriverControlManager.GetVisible(m_strAccess, m_blHideIfDisabled, m_blHideIfProtectedMode);
                }
            }
        }
        // this control raises no SettingChanged event.
        public bool HasSettingChangedEvent { get { return false; } }
        #endregion ---------------------------------------------------------
        [Category("Driver"), Description("The control will get this tool tip from the driver")]
        public string ToolTipName { get { return m_strToolTipName; } set { if (String.IsNullOrEmpty(value)){m_strToolTipName = null;} else m_strToolTipName = value; } }
        // TransparentPanel support.
        public Control m_controlParent = null;
        protected override void OnClick(EventArgs e)
        {
            // m_controlParent, when assigned, takes precedence over Parent for finding the
            // top-level form; for a ToolStripButton, Parent is the ToolStrip that hosts it.
            Control p_controlParent = m_controlParent;
            if (p_controlParent == null && Parent != null)
            {
                p_controlParent = Parent;
            }
            // dispatch the Click if the transparent panel is not up.
            if (p_controlParent == null || !DriverFormBase.TransparentPanel.IsPanelEnabled(p_controlParent.TopLevelControl as Form))
            {
                // Skipping base.OnClick means Click subscribers are not called while the panel is
                // up. When neither an assigned control nor a Parent exists, the form cannot be
                // found and the click goes through.
                base.OnClick(e);
            }
        }        
	}
}
