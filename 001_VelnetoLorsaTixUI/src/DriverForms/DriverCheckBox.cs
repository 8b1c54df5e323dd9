/*
 * Binds a check box to one driver setting and translates between the driver's string values and
 * the three check states. SetValue maps an incoming value for this control's SettingName onto a
 * CheckState. OnCheckStateChanged maps a state the user picks back to a string and raises
 * SettingChanged. Both paths keep m_checkstateLast equal to the shown state, and that copy stops a
 * value applied by SetValue from being sent back to the driver. Values wrapped in '$' act as
 * wildcards: they match any value that has no exact match and are reported without their '$'
 * signs.
 */
using System;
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
    [ComVisible(true)]
    public class DriverCheckBox : CheckBox, IDriverControlValue, IDriverControl, IDriverControlLabel
    {

        public bool SetValue(ValueItem a_valueitem)
        {
            if (a_valueitem == null)
            {
                OsLog.WriteMessage("Null argument: a_valueitem");
                throw new System.ArgumentNullException();
            }

            // A value whose Id differs from SettingName is left alone and reported with false.
            if (a_valueitem.Id != SettingName)
            {
                OsLog.WriteDebugMessage("Value " + a_valueitem.Id + " is not for control " + Name);
                return false;
            }

            CheckState checkstateNew;
            // Exact matches are tried first, in the order checked, unchecked, indeterminate, and
            // only then do wildcards apply, unchecked before checked. E.g. with ValueForChecked
            // "1" and ValueForUnchecked "$0$", "1" checks the box while "0", "7" or any other
            // value unchecks it.
            if (a_valueitem.Value == ValueForChecked)
            {
                checkstateNew = CheckState.Checked;
            }
            else if (a_valueitem.Value == ValueForUnchecked)
            {
                checkstateNew = CheckState.Unchecked;
            }
            else if (a_valueitem.Value == ValueForIndeterminate)
            {
                checkstateNew = CheckState.Indeterminate;
            }
            else if (IsWildcard(ValueForUnchecked))
            {
                checkstateNew = CheckState.Unchecked;
            }
            else if (IsWildcard(ValueForChecked))
            {
                checkstateNew = CheckState.Checked;
            }
            else
            {
                // If neither the checked nor the unchecked value is set, an unmatched value still
                // counts as handled and returns true; otherwise it is logged and false is
                // returned.
                if (string.IsNullOrEmpty(ValueForChecked) && string.IsNullOrEmpty(ValueForUnchecked))
                {
                    // this is ok...the form's code handles the value for this control
                    OsLog.WriteDebugMessage("Value for " + Name + " has no meaning: " + a_valueitem.Value + " (ok if handled in form's code; e.g. m_drivercheckboxPrinterTime and m_drivercheckboxPrinterDate)");
                    return true;
                }
                else
                {
                    OsLog.WriteDebugMessage("Value for " + Name + " has no meaning: " + a_valueitem.Value);
                }
                return false;
            }
            // m_checkstateLast is written before CheckState, so OnCheckStateChanged sees no
            // difference and raises no SettingChanged for a value that came from the driver.
            if (checkstateNew != m_checkstateLast)
            {
                m_checkstateLast = checkstateNew;
                CheckState = checkstateNew;
            }
            return true;
        }

        [
        Category("Driver"),
        Description("The control will be mapped to this setting in the driver")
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
                if (m_strAccess != value)
                {
                    m_strAccess = value;
                    // Enabled and Visible are recomputed only when the access string actually
                    // changes.
                    Enabled = DriverControlManager.GetEnabled(m_strAccess, false);
                    Visible = DriverControlManager.GetVisible(m_strAccess, m_blHideIfDisabled, m_blHideIfProtectedMode);
                }
            }
        }

        public bool HasSettingChangedEvent
        {
            get
            {
                // True only while SettingChanged has at least one subscriber.
                return (SettingChanged != null);
            }
        }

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

        public DriverCheckBox()
        {
            // Seeds the last-known state with the initial state, so a first driver value that maps
            // to that same state changes nothing.
            m_checkstateLast = CheckState;
        }

        /// <summary>
        /// Raises SettingChanged only when it has subscribers; a null argument is logged and throws
        /// before anything is raised.
        /// </summary>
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

        protected override void OnCheckStateChanged(EventArgs a_eventargs)
        {
            // The base call runs first, so CheckStateChanged subscribers see every change,
            // including ones made by SetValue, before the driver report is decided.
            base.OnCheckStateChanged(a_eventargs);

            // this may trigger if CheckStateChanged is executed twice consecutifely
            CheckState checkstateNew = CheckState;

            if (checkstateNew == m_checkstateLast)
            {
                return;
            }

            m_checkstateLast = checkstateNew;
            string strValue;
            switch (checkstateNew)
            {
                case CheckState.Checked:
                    {
                        // A wildcard such as "$0$" is reported as "0", and a plain value is
                        // reported unchanged.
                        strValue = GetValue(ValueForChecked);
                    } break;
                case CheckState.Unchecked:
                    {
                        strValue = GetValue(ValueForUnchecked);
                    } break;
                case CheckState.Indeterminate:
                    {
                        // The indeterminate value is sent as is, without wildcard stripping.
                        strValue = ValueForIndeterminate;
                    } break;
                default:
                    {
                        OsLog.WriteMessage("Unrecognized CheckState");
                        return;
                    }
            }

            OnSettingChanged(new SettingChangedEventArgs(SettingName, strValue, SettingChangedEventArgs.ChangeType.Settings));
        }

        protected override void OnClick(EventArgs e)
        {
            // Clicks are swallowed while the form's transparent panel is active or the box is
            // visible but disabled; a top-level control that is not a Form becomes null through
            // the as cast.
            if (DriverFormBase.TransparentPanel.IsPanelEnabled(TopLevelControl as Form))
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

        [
        Category("Driver"),
Description("This event will be raised when the value for this setting has changed.")
]
        public event SettingChangedEventHandler SettingChanged;

        [
        Category("Driver"),
        Description("The value for the setting that represents checked")
        ]
        public string ValueForChecked
        {
            get
            {
                return m_strValueForChecked;
            }
            set
            {
                m_strValueForChecked = value;
            }
        }

        [
        Category("Driver"),
        Description("The value for the setting that represents unchecked")
        ]
        public string ValueForUnchecked
        {
            get
            {
                return m_strValueForUnchecked;
            }
            set
            {
                m_strValueForUnchecked = value;
            }
        }


        [
        Category("Driver"),
        Description("The value for the setting that represents neither checked nor unchecked")
        ]
        public string ValueForIndeterminate
        {
            get
            {
                return m_strValueForIndeterminate;
            }
            set
            {
                m_strValueForIndeterminate = value;
            }
        }

        private string m_strSettingName;
        private string m_strAccess;
        private bool m_blHideIfDisabled;
        private bool m_blHideIfProtectedMode;
        private string m_strLabelName;


        /// <summary>
        /// Driver strings for each state. Null or empty values never act as wildcards, though a
        /// null driver value still equals a null field in the exact checks of SetValue.
        /// </summary>
        private string m_strValueForChecked;
        private string m_strValueForUnchecked;
        private string m_strValueForIndeterminate;

        // hold a sync copy...
        // ... can lose events and out of sync...
        private CheckState m_checkstateLast;

        /// <summary>
        /// Strips the first and last character of a wildcard: "$on$" gives "on", while "$" or "$$"
        /// give an empty string. Input that is not a wildcard, including null, is returned
        /// unchanged.
        /// </summary>
        private static string GetValue(string a_strValue)
        {
            if (IsWildcard(a_strValue))
            {
                return a_strValue.Length < 2 ? string.Empty : a_strValue.Substring(1, a_strValue.Length - 2);
            }
            return a_strValue;
        }

        /// <summary>
        /// A wildcard is any non-empty string that starts and ends with '$'; a lone "$" counts,
        /// since it both starts and ends with it.
        /// </summary>
        private static bool IsWildcard(string a_strValue)
        {
            if (string.IsNullOrEmpty(a_strValue))
            {
                return false;
            }
            return (a_strValue.StartsWith("$") && a_strValue.EndsWith("$"));
        }
    }

}
