/*
 * A tab page whose label and access come from the driver. It shows or hides itself by asking its
 * parent DriverTabControl to add or remove it, rather than by setting Visible. The parent tab
 * control is found and cached the first time Access changes while the page sits in a
 * DriverTabControl. When the page becomes visible, it copies the right-to-left setting of the
 * nearest DriverTabControl above it. It flips its own layout only when that setting differs from
 * its current one.
 */
using System;
using Velneto.LorsaTix.OS;
using Velneto.LorsaTix.OS.Logging;
using Velneto.LorsaTix.UI.XmlTaskInterface;
using System.ComponentModel;
using System.Windows.Forms;
using Velneto.LorsaTix.Wizard;
namespace Velneto.LorsaTix.UI.DriverForms
{
    [System.Runtime.InteropServices.ComVisible(true)]
    public class DriverTabPage : TabPage, IDriverControlLabel, IDriverControl
    {
        #region Private Data Members --------------------------
        private string m_strSettingName;  // the name of the setting in the driver
        private string m_strAccess;
        private bool m_blHideIfDisabled;
        private bool m_blHideIfProtectedMode;
        private string m_strLabelName;
        private string m_strHelpContext;
        private bool m_blRtl;
        #endregion -----------------------------------------
        #region Members added for this particular control
        /// <summary>
        /// Cached owner, set once in the Access setter and reused afterwards. While null, access
        /// changes only affect Enabled.
        /// </summary>
        private DriverTabControl m_drivertabcontrolParent = null;
        /// <summary>
        /// Position of this page in the tab control's TabPages at the moment the parent was cached;
        /// IndexOf gives -1 if the page is not among them.
        /// </summary>
        private int m_iTabControlIndex;
        #endregion -------------------------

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
                    // The lookup happens only while no parent is cached; once cached, that tab
                    // control is reused even if Parent later changes.
                    if (m_drivertabcontrolParent == null && Parent != null && Parent as DriverTabControl != null)
                    {
                        // this must be initialized when the control is loaded.
                       
                        // now that we've set this, make a state change in the TabControl.
                        // We know we have a valid parent object by this point.
                        m_drivertabcontrolParent = Parent as DriverTabControl;
                        m_iTabControlIndex = m_drivertabcontrolParent.TabPages.IndexOf(this);
                    }
                    m_strAccess = value;
                    Enabled = DriverControlManager.GetEnabled(m_strAccess, false);
                    // Visibility is expressed through PageAdd or PageRemove on the cached parent.
                    // With no cached parent, neither is called and the page stays where it is.
                    if (DriverControlManager.GetVisible(m_strAccess, m_blHideIfDisabled, m_blHideIfProtectedMode))
                    {
                        if (m_drivertabcontrolParent != null)
                        {
                            m_drivertabcontrolParent.PageAdd(this);
                        }
                    }
                    else
                    {
                        if (m_drivertabcontrolParent != null)
                        {
                            m_drivertabcontrolParent.PageRemove(this);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Tab pages carry no value, so there is no SettingChanged event and this is always false.
        /// </summary>
        public bool HasSettingChangedEvent { get { return false; } }
        #endregion ---------------------------------------------------------

        // implement the IDriverRtl interface

        public bool IsRtl
        {
            get
            {
                return m_blRtl;
            }
            set
            {
                // don't call RtlHelper unless we really should.
                if (value != m_blRtl)
                {
                    // Showing the page again under the same tab control sets the same value, so
                    // the flip is skipped.
                    m_blRtl = value;
                    RtlHelper.FlipControl(this, true);
                }
            }
        }

        protected override void OnVisibleChanged(EventArgs e)
        {
            base.OnVisibleChanged(e);
            // Only the change to visible matters; hiding the page leaves IsRtl untouched.
            if (Visible)
            {
                // Walks up from the direct parent and stops at the first DriverTabControl found;
                // if there is none, IsRtl keeps its current value.
                for (Control p_control = this.Parent; p_control != null; p_control = p_control.Parent)
                {
                    if (p_control as DriverTabControl != null)
                    {
                        // the DriverTabControl will take care of flipping all the children
                        // of this control.
                        IsRtl = (p_control as DriverTabControl).IsRtl;
                        return;
                    }
                }
            }
        }

        #region Public Properties --------------------------

        [Category("Driver"), Description("This is the help page to display when help is brought up on this tab.  This should be the name of the html file inside the chm file.")]
        public string HelpContext { get { return m_strHelpContext; } set { m_strHelpContext = value; } }

        #endregion -----------------------------------------

        // constructor
        public DriverTabPage()
            : base()
        {
        }
    }
}
