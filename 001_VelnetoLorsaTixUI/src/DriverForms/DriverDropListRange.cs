/*
 * Shows a driver setting whose allowed values form a numeric range as a drop-down list that
 * accepts no typing. SetLabel collects optional display texts keyed by value, Init expands the
 * range into options and applies those texts, and SetValue selects the driver's value.
 * OnSelectedValueChanged reports user picks through SettingChanged. m_strLast, m_blDeny,
 * m_blKeyIsDown and m_blReseting let the control undo a selection the user was not allowed to make
 * and keep driver-set values from being echoed back.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;
using System.Runtime.InteropServices;

using Velneto.LorsaTix.UI.DriverForms;
using Velneto.LorsaTix.UI.XmlTaskInterface;
using Velneto.LorsaTix.OS;
using Velneto.LorsaTix.OS.Logging;

namespace Velneto.LorsaTix.UI.DriverForms
{
    [ComVisible(true)]
    public class DriverDropListRange : ComboBox, IDriverControlRange, IDriverControlValue, IDriverControl, IDriverControlLabelRange
    {
        public DriverDropListRange()
        {
            // DropDownList style allows picking only listed options, so every selection is one of
            // the range values.
            DropDownStyle = ComboBoxStyle.DropDownList;
        }

        /// <summary>
        /// Parallel lists filled by SetLabel: the label at each index belongs to the value string
        /// at the same index.
        /// </summary>
        private ArrayList m_arraylistValue = new ArrayList();
        private ArrayList m_arraylistLabel = new ArrayList();

        private string m_strSettingName;
        private string m_strAccess;
        private bool m_blHideIfDisabled;
        private bool m_blHideIfProtectedMode;
        /// <summary>
        /// Last value known to match the driver; a denied selection is reverted to it, and Init
        /// sets it to null so the next SetValue always applies.
        /// </summary>
        private string m_strLast;
        private EnumItem m_enumitem;
        private string m_strLabelName;
        private bool m_blDeny;
        private bool m_blKeyIsDown;
        private bool m_blReseting;

        #region IDriverControlRange Members
        public void Init(RangeItem a_rangeitem)
        {
            if (a_rangeitem == null)
            {
                OsLog.WriteMessage("Null argument: a_rangeitem");
                throw new System.ArgumentNullException();
            }

            if (a_rangeitem.Id != SettingName)
            {
                OsLog.WriteDebugMessage("Value " + a_rangeitem.Id + " is not for control " + Name);
                // A range for another setting clears the options, which also makes later SetValue
                // calls return false.
                DataSource = null;
                return;
            }

            m_enumitem = new EnumItem(a_rangeitem.Id, null);

            // Options run from Min to Max inclusive in steps of Step; e.g. Min 1, Max 5 and Step 2
            // give the values 1, 3 and 5, and a Min above Max gives none.
            for (long l = a_rangeitem.Min; l <= a_rangeitem.Max; l += a_rangeitem.Step)
            {
                string strValue = l.ToString();
                string strLabel = l.ToString();

                // see if there is an optional label to use...
                for (int iIndex = 0; iIndex < m_arraylistValue.Count; ++iIndex)
                {
                    // Labels are matched by the value's decimal text, so SetLabel must run before
                    // Init for them to appear; a value without a label shows its own number.
                    if (l.ToString() == (m_arraylistValue[iIndex]).ToString())
                    {
                        strLabel = (m_arraylistLabel[iIndex]).ToString();
                        break;
                    }
                }

                if (m_enumitem.Options == null)
                {
                    m_enumitem.Options = new System.Collections.Generic.List<ValueItem>();
                }
                m_enumitem.Options.Add(new ValueItem(m_enumitem.Id, strValue, strLabel));
            }


            if (m_enumitem.Options == null || m_enumitem.Options.Count == 0)
            {
                OsLog.WriteDebugMessage("No options reported for " + SettingName);
                DataSource = null;
            }
            else
            {
                DataSource = m_enumitem.Options;  // this will create the DropDownList, only when something is attached to the DataSource
                DisplayMember = "Text";
                ValueMember = "Value";
                // Every option is shown without scrolling, up to the list's limit of 100 items.
                MaxDropDownItems = Math.Min(m_enumitem.Options.Count, 100);
            }

            m_strLast = null;
        }
        #endregion

        #region IDriverControlValue Members
        public bool SetValue(ValueItem a_valueitem)
        {
            if (a_valueitem == null)
            {
                OsLog.WriteMessage("Null argument: a_valueitem");
                throw new System.ArgumentNullException();
            }

            if (a_valueitem.Id != SettingName)
            {
                OsLog.WriteDebugMessage("Value " + a_valueitem.Id + " is not for control " + Name);
                return false;
            }

            // DataSource is null until Init has produced at least one option.
            if (DataSource == null)
            {
                OsLog.WriteDebugMessage("Unable to set value for " + SettingName + " because there are no options");
                return false;
            }

            // A driver value clears any pending denial left by an earlier mouse press on a locked
            // control.
            m_blDeny = false;

            string strValue = a_valueitem.Value;

            if (m_strLast != strValue)
            {
                // m_strLast already holds the new value while SelectedValue changes, so
                // OnSelectedValueChanged does not report this driver value back as a change.
                m_strLast = strValue;
                SelectedValue = strValue;
            }

            return true;
        }
        #endregion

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
                    // Enabled and Visible are recomputed only when the access string changes.
                    Enabled = DriverControlManager.GetEnabled(m_strAccess, false);
                    Visible = DriverControlManager.GetVisible(m_strAccess, m_blHideIfDisabled, m_blHideIfProtectedMode);
                }
            }
        }

        public bool HasSettingChangedEvent
        {
            get
            {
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

            // The value key is the text after the last '_' in the label Id; e.g. the Id "range_5"
            // labels the value 5, and an Id without '_' is ignored. A repeated key replaces the
            // earlier text.
            string[] astr = a_labelitem.Id.Split('_');
            if (astr.Length >= 2)
            {
                int iValue = m_arraylistValue.IndexOf(astr[astr.Length - 1]);
                if (iValue >= 0)
                {
                    m_arraylistLabel[iValue] = a_labelitem.Text;
                }
                else
                {
                    m_arraylistValue.Add(astr[astr.Length - 1]);
                    m_arraylistLabel.Add(a_labelitem.Text);
                }
            }
        }

        [
        Category("Driver"),
        Description("The control will use this label to get the text from the driver. You must start the anem with \"range_\"")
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

        /// <summary>
        /// Raises SettingChanged only when it has subscribers; a null argument is logged and
        /// throws.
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

        protected override void OnSelectedIndexChanged(EventArgs e)
        {
            // A change is undone after a denied mouse press, or while a key is down and the
            // transparent panel is active. SelectedValue goes back to m_strLast, and the base
            // handler, which raises SelectedIndexChanged, is skipped.
            if (m_blDeny ||
                (m_blKeyIsDown && DriverFormBase.TransparentPanel.IsPanelEnabled(TopLevelControl as Form)))
            {
                // Assigning SelectedValue raises this handler again, and m_blReseting makes that
                // nested call return at once.
                if (m_blReseting)
                {
                    return;
                }
                m_blReseting = true;
                SelectedValue = m_strLast;
                m_blReseting = false;
                // Only this handler clears m_blDeny after a revert; the value handler below leaves
                // it set.
                if (m_blDeny)
                {
                    m_blDeny = false;
                }
                return;
            }
            base.OnSelectedIndexChanged(e);
        }

        protected override void OnSelectedValueChanged(EventArgs a_eventargs)
        {
            if (m_blDeny ||
                (m_blKeyIsDown && DriverFormBase.TransparentPanel.IsPanelEnabled(TopLevelControl as Form)))
            {
                if (m_blReseting)
                {
                    return;
                }
                m_blReseting = true;
                SelectedValue = m_strLast;
                m_blReseting = false;
                return;
            }

            base.OnSelectedValueChanged(a_eventargs);

            // When no item is selected there is nothing to report.
            if (SelectedValue == null)
            {
                return;
            }

            string strValue = SelectedValue.ToString();
            // A value equal to m_strLast is one the driver already has, so nothing is sent.
            if (m_strLast == strValue)
            {
                return;
            }

            m_strLast = strValue;

            OnSettingChanged(new SettingChangedEventArgs(SettingName, strValue, SettingChangedEventArgs.ChangeType.Settings));
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            // the keyboard could be opening the drop list...
            m_blKeyIsDown = true;

            base.OnKeyDown(e);
        }

        protected override void OnKeyUp(KeyEventArgs e)
        {
            // done with the drop list...
            m_blKeyIsDown = false;

            base.OnKeyUp(e);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            // A press is marked for denial while the transparent panel is active or while the list
            // is visible but disabled, and the selection change that follows is then reverted.
            if (DriverFormBase.TransparentPanel.IsPanelEnabled(TopLevelControl as Form)
                        || (Visible && Enabled == false))
            {
                m_blDeny = true;
            }

            base.OnMouseDown(e);
        }

        [
        Category("Driver"),
Description("This event will be raised when the value for this setting has changed.")
]
        public event SettingChangedEventHandler SettingChanged;
    }
}
