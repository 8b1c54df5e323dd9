/*
 * Binds a WinForms radio button to one value of a driver setting: the button is checked exactly
 * when the setting's value equals ValueForChecked. Values arrive through SetValue, labels through
 * SetLabel, the allowed options through Init and the access string through Access. Init and Access
 * together decide visibility. User choices go back out through the SettingChanged event. m_blLast
 * holds the last checked state the control knows of, so that states pushed in by SetValue are not
 * echoed back as user changes.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using Velneto.LorsaTix.OS;
using Velneto.LorsaTix.OS.Logging;
using Velneto.LorsaTix.UI.XmlTaskInterface;
namespace Velneto.LorsaTix.UI.DriverForms
{
    [System.Runtime.InteropServices.ComVisible(true)]
    public class DriverRadioButton : RadioButton, IDriverControlValue, IDriverControl, IDriverControlLabel, IDriverControlEnum
    {
        #region Private Data Members --------------------------
        private string m_strSettingName;
        private string m_strAccess;
        private bool m_blHideIfDisabled;
        private bool m_blHideIfProtectedMode;
        private string m_strLabelName;
        private string m_strValueForChecked;
        /// <summary>
        /// Last checked state seen by SetValue or OnCheckedChanged, starting from Checked in the
        /// constructor. Whichever of the two updates it first decides whether OnCheckedChanged
        /// raises an event.
        /// </summary>
        private bool m_blLast;
        #endregion -----------------------------------------

        #region IDriverControlValue implementation
        // interface IDriverControlValue members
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
            // Example: with ValueForChecked "A", an incoming value of "A" checks the button and
            // any other value unchecks it.
            bool p_blChecked = (ValueForChecked == a_valueitem.Value);
            if (p_blChecked != m_blLast)
            {
                // m_blLast is set before Checked so the OnCheckedChanged fired by the assignment
                // finds them equal and returns early, and a value pushed from the driver is not
                // reported back through SettingChanged.
                m_blLast = p_blChecked;
                Checked = p_blChecked;
            }
            // True means the value was meant for this control even when the checked state did not
            // change; false is returned only for another setting's Id.
            return true;
        }
        [Category("Driver"), Description("The control will be mapped to this setting in the driver")]
        public string SettingName { get { return m_strSettingName; } set { m_strSettingName = value; } }
        [Category("Driver"), Description("Hide the control if the access from the driver is \"disabled\"?")]
        public bool HideIfDisabled { get { return m_blHideIfDisabled; } set { m_blHideIfDisabled = value; } }
        [Category("Driver"), Description("Hide the control when running in \"Protected Mode\"?")]
        public bool HideIfProtectedMode { get { return m_blHideIfProtectedMode; } set { m_blHideIfProtectedMode = value; } }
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
                    // Only a changed access string re-evaluates the control; the visibility answer
                    // is stored in m_blAccess rather than applied directly, because it must be
                    // combined with the result of Init.
                    Enabled = DriverControlManager.GetEnabled(m_strAccess, false);
                    m_blAccess = DriverControlManager.GetVisible(m_strAccess, m_blHideIfDisabled, m_blHideIfProtectedMode);
                    // Shown only while the access allows it and Init found ValueForChecked among
                    // the options; each flag is kept by its own entry point and combined here and
                    // at the end of Init.
                    this.Visible = (m_blAccess && m_blEnumFound);
                }
            }
        }
        [Category("Driver"), Description("This event will be raised when the value for this setting has changed.")]
        public event SettingChangedEventHandler SettingChanged;
        public bool HasSettingChangedEvent { get { return (SettingChanged != null); } }
        /// <summary>
        /// Raise the SettingChanged event.  Any subscribed event handlers will be called.
        /// </summary>
        /// <param name="a_settingchangedeventargs">The SettingChangedEventArgs arguments to the event handlers.</param>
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
        // process the OnCheckedChanged event.
        // raises the SettingChanged event if it has
        // actually changed.
        protected override void OnCheckedChanged(EventArgs a_eventargs)
        {
            base.OnCheckedChanged(a_eventargs);
            bool p_blChecked = Checked;
            if (p_blChecked == m_blLast)
            {
                return;
            }
            m_blLast = p_blChecked;
            // Only a change to checked reports the value; unchecking, as happens when another
            // button in the group is chosen, raises nothing from this button.
            if (p_blChecked)
            {
                OnSettingChanged(new SettingChangedEventArgs(SettingName, ValueForChecked, SettingChangedEventArgs.ChangeType.Settings));
            }
        }
        // assist the Transparent Panel functionality
        protected override void OnClick(EventArgs a_eventargs)
        {
            // While the transparent panel is up on this control's form, the click is swallowed
            // entirely, so the base never checks the button or raises Click.
            if (DriverFormBase.TransparentPanel.IsPanelEnabled(this.TopLevelControl as Form))
            {
                return;
            }
            base.OnClick(a_eventargs);
            // Raised after the base handling on every click that gets through, so clicking a
            // button that is already checked still sends its value.
            OnSettingChanged(new SettingChangedEventArgs(SettingName, ValueForChecked, SettingChangedEventArgs.ChangeType.Settings));
        }
        #endregion -----------------------------------------

        #region IDriverControlLabel implementation
        // set the label to appear.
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

        #region Public Properties --------------------------
        [Category("Driver"), Description("The value for the setting that represents checked")]
        public string ValueForChecked { get { return m_strValueForChecked; } set { m_strValueForChecked = value; } }
        #endregion -----------------------------------------

        public DriverRadioButton() : base()
        {
            m_blLast = this.Checked;
        }
        /// <summary>
        /// Both flags start true so the button stays visible until Access or Init reports
        /// otherwise.
        /// </summary>
        private bool m_blEnumFound = true;
        private bool m_blAccess = true;
        #region IDriverControlEnum implementation
        public void Init(EnumItem a_enumitem)
        {
            if (a_enumitem == null)
            {
                OsLog.WriteMessage("Null argument: a_enumitem");
                throw new System.ArgumentNullException();
            }
            if (a_enumitem.Id != SettingName)
            {
                OsLog.WriteDebugMessage("Value " + a_enumitem.Id + " is not for control " + this.Name);
                return;
            }
            // Reset before the search: an Options list that is null, or that lacks
            // ValueForChecked, leaves the button hidden. Init calls for another setting's Id
            // return earlier and leave the flag as it was.
            m_blEnumFound = false;
            if (a_enumitem.Options != null)
            {
                foreach (ValueItem p_valueitem in a_enumitem.Options)
                {
                    if (p_valueitem.Value == ValueForChecked)
                    {
                        m_blEnumFound = true;
                        break;
                    }
                }
            }
            this.Visible = (m_blAccess && m_blEnumFound);
        }
        #endregion
    }
}
