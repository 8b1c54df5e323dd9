using System;
using Velneto.LorsaTix.UI.XmlTaskInterface;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;
using Velneto.LorsaTix.OS;
using Velneto.LorsaTix.OS.Logging;
using System.Runtime.InteropServices;
using Velneto.LorsaTix.Wizard;
namespace Velneto.LorsaTix.UI.DriverForms
{
    [System.Runtime.InteropServices.ComVisible(true)]
    public class DriverTextBox : TextBox, IDriverControlValue, IDriverControl, IDriverRtl
    {
        #region Private Data Members --------------------------
        private string m_strSettingName;  // the name of the setting in the driver
        private string m_strAccess;
        private bool m_blHideIfDisabled;
        private bool m_blHideIfProtectedMode;
        private string m_strLast;
        private bool m_blRtl;
        private bool m_blIgnoreRtl = false;
        #endregion -----------------------------------------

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
                    m_blRtl = value;
                    UpdateRtl();
                }
            }
        }

        public void SetIgnoreRtl(bool a_blIgnoreRtl)
        {
            if (a_blIgnoreRtl != m_blIgnoreRtl)
            {
                m_blIgnoreRtl = a_blIgnoreRtl;
                UpdateRtl();
            }
        }

        private void UpdateRtl()
        {
            // RightToLeft is forced to No only when RTL is on and ignoring is requested; otherwise
            // it inherits from the parent.
            if (m_blRtl && m_blIgnoreRtl)
            {
                RightToLeft = RightToLeft.No;
            }
            else
            {
                RightToLeft = RightToLeft.Inherit;
            }
        }

        public override Font Font
        {
            get
            {
                // apply the Locale font for this control.
                return OsCfg.OverrideFont(base.Font);
            }
            set
            {
                base.Font = value;
            }
        }

        #region IDriverControlValue implementation
        // interface IDriverControlValue members

        // set the value to appear.
        public bool SetValue(ValueItem a_valueitem)
        {
            if (a_valueitem == null)
            {
                OsLog.WriteMessage("Null argument: a_valueitem");
                throw new System.ArgumentNullException();
            }
            if (a_valueitem.Id != SettingName)
            {
                OsLog.WriteDebugMessage("Value " + a_valueitem.Id + " is not for control " + this.Name);
                return false;
            }
            string p_strValue = a_valueitem.Value;
            // m_strLast is compared first so an unchanged value does not touch the text or the
            // caret.
            if (p_strValue != m_strLast)
            {
                // m_strLast is updated before SetText; the TextChanged it triggers then sees a
                // matching value, and raises no event.
                m_strLast = p_strValue;
                DriverTextBox.SetText(this, p_strValue);
            }
            return true;
        }
        [Category("Driver"), Description("The control will be mapped to this setting in the driver")]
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
                    Enabled = DriverControlManager.GetEnabled(m_strAccess, false);
                    Visible = DriverControlManager.GetVisible(m_strAccess, m_blHideIfDisabled, m_blHideIfProtectedMode);
                }
            }
        }
        [Category("Driver"), Description("This event will be raised when the value for this setting has changed.")]
        public event SettingChangedEventHandler SettingChanged;
        public bool HasSettingChangedEvent { get { return (SettingChanged != null); } }
        #endregion ---------------------------------------------------------
        #region Public functions
        // set the text explicitly and retain the user's current spot after that
        public static void SetText(TextBox a_textBox, string a_strText)
        {
            if (a_textBox == null)
            {
                OsLog.WriteMessage("Null argument: a_textBox");
                throw new System.ArgumentNullException();
            }
            // does this already have the correct value
            if (a_strText != a_textBox.Text)
            {
                // record the user's current spot
                int p_iStart = a_textBox.SelectionStart;
                int p_iLength = a_textBox.SelectionLength;
                a_textBox.Text = a_strText;
                // A null text skips the selection restore.
                if (a_strText != null)
                {
                    // Restores the selection where it was, so a caret at 5
                    // stays at 5.
                    if (p_iStart > 0)
                    {
                        // the new text may be shorter than the old one, for example when
                        // a committed value changes the length of the string, so keep the
                        // selection from running past the end of the new text.
                        if (p_iStart > a_strText.Length)
                        {
                            p_iStart = a_strText.Length;
                        }
                        if (p_iStart + p_iLength > a_strText.Length)
                        {
                            p_iLength = a_strText.Length - p_iStart;
                        }
                        // must be inside the bounds of the text
                        a_textBox.Select(p_iStart, p_iLength);
                    }
                    else
                    {
                        // With the caret at 0 it moves to the end of the new text.
                        a_textBox.Select(a_strText.Length, 0);
                    }
                }
            }
        }
        #endregion
        //initialize the private data members
        public DriverTextBox()
            : base()
        {
            m_strLast = this.Text;
        }


        protected override void OnKeyDown(KeyEventArgs a_keyeventargs)
        {
            // Keys are dropped while the transparent panel is up or while the box is shown but
            // disabled; the base handler still runs.
            if (
                DriverFormBase.TransparentPanel.IsPanelEnabled(this.TopLevelControl as Form)
                ||
                (Visible && !Enabled)
                )
            {
                // don't allow key input if this control is disabled or the panel is up
                if (a_keyeventargs != null)
                {
                    a_keyeventargs.Handled = true;
                    a_keyeventargs.SuppressKeyPress = true;
                }
            }
            base.OnKeyDown(a_keyeventargs);
        }

        // raise the SettingChanged event
        protected virtual void OnSettingChanged(SettingChangedEventArgs a_settingchangedeventargs)
        {
            if (a_settingchangedeventargs == null)
            {
                OsLog.WriteMessage("Null argument: a_settingchangedeventargs");
                throw new System.ArgumentNullException();
            }
            if (SettingChanged != null)
            {
                SettingChanged(this, a_settingchangedeventargs);
            }
        }

        // raise the SettingChanged event if we have "really" changed
        protected override void OnTextChanged(EventArgs a_eventargs)
        {
            base.OnTextChanged(a_eventargs);
            // this is also called when SetValue is called.
            string p_strText = this.Text;
            // Text set by SetValue already matches m_strLast, so it returns here without raising
            // an event.
            if (p_strText == m_strLast)
            {
                return;
            }
            m_strLast = p_strText;
            // Only focused changes are reported, which excludes programmatic updates.
            if (Focused)
            {
                OnSettingChanged(new SettingChangedEventArgs(SettingName, p_strText, SettingChangedEventArgs.ChangeType.Settings));
            }
        }
    }
}
