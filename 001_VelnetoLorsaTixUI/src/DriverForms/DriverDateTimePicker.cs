/*
 * Binds a date-and-time picker to one driver setting, whose value travels as text shaped like
 * "yyyy/MM/dd HH:mm:ss.fff". SetValue parses the driver text with DateTimeFromDriverDateTime and
 * assigns it while m_blSettingValue is set. OnValueChanged formats user changes back into the same
 * shape and raises SettingChanged. IsRtl mirrors the control for right-to-left layouts, and key
 * presses are marked handled while the form's transparent panel is active.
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

using Velneto.LorsaTix.Wizard;
namespace Velneto.LorsaTix.UI.DriverForms
{
    [ComVisible(true)]
    public class DriverDateTimePicker : DateTimePicker, IDriverControlValue, IDriverControl, IDriverRtl
    {
        #region IDriverControlValue Members

        public bool SetValue(ValueItem a_valueitem)
        {
            if (a_valueitem == null)
            {
                OsLog.WriteMessage("Null argument: a_valueitem");
                throw new System.ArgumentNullException();
            }

            // A value for another setting is ignored and false is returned.
            if (a_valueitem.Id != SettingName)
            {
                OsLog.WriteDebugMessage("Value " + a_valueitem.Id + " is not for control " + Name);
                return false;
            }

            // SetValue always assigns Value; OnValueChanged does not report a value set here
            // back to the driver as a change.
            m_datetime = DateTimeFromDriverDateTime(a_valueitem.Value);
            m_blSettingValue = true;
            // The finally clears the flag even when assigning Value throws, which DateTimePicker
            // does for dates outside MinDate and MaxDate; without it every later user change would
            // go unreported.
            try
            {
                Value = m_datetime;
            }
            finally
            {
                m_blSettingValue = false;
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
                return (SettingChanged != null);
            }
        }

        #region IDriverRtl Members

        public bool IsRtl
        {
            get
            {
                return m_blRtl;
            }
            set
            {
                // Both properties are set together because RightToLeftLayout mirrors the control
                // only while RightToLeft is Yes.
                if (value != m_blRtl)
                {
                    m_blRtl = value;
                    RightToLeftLayout = value;
                    this.RightToLeft = value ? RightToLeft.Yes : RightToLeft.No;
                }
            }
        }

        #endregion

        public DriverDateTimePicker()
        {
            // Starts from the picker's initial Value; SetValue and OnValueChanged keep this copy
            // current.
            m_datetime = Value;
        }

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

        protected override void OnValueChanged(EventArgs a_eventargs)
        {
            base.OnValueChanged(a_eventargs);

            // The copy is updated on every change, whether it was set by the driver or not, before
            // the early return.
            m_datetime = Value;
            if (m_blSettingValue)
            {
                return;
            }
            // Fixed-width fields give the shape the parser expects; e.g. hour 9, minute 5, second
            // 3 and millisecond 7 become "09:05:03.007".
            string strValue = Value.Year.ToString("D4") + "/" + Value.Month.ToString("D2") + "/" + Value.Day.ToString("D2") + " "
                + Value.Hour.ToString("D2") + ":" + Value.Minute.ToString("D2") + ":" + Value.Second.ToString("D2") + "." +
                Value.Millisecond.ToString("D3");

            OnSettingChanged(new SettingChangedEventArgs(SettingName, strValue, SettingChangedEventArgs.ChangeType.Settings));
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            // e.Handled is set before the base call, so KeyDown subscribers reached through it see
            // the key as already handled while the panel is active; a null e is passed through
            // untouched.
            if (e != null && DriverFormBase.TransparentPanel.IsPanelEnabled(TopLevelControl as Form))
            {
                e.Handled = true;
            }
            base.OnKeyDown(e);
        }

        [
        Category("Driver"),
        Description("This event will be raised when the value for this setting has changed.")
        ]
        public event SettingChangedEventHandler SettingChanged;

        /// <summary>
        /// Parses "date time" text in which the date has three '/'-separated parts and the time has
        /// two to four ':'-separated parts. Null or empty text, or a year of 0, gives a fixed
        /// default value. Any other shape mismatch gives the current local time, and milliseconds
        /// are never carried into the result.
        /// </summary>
        public static DateTime DateTimeFromDriverDateTime(string a_strDriverDateTime)
        {
            string[] astrDateTime = null;
            string[] astrDate = null;
            string[] astrTime = null;
            string[] astrSecondsAndMilliSeconds = null;
            int iSeconds = 0;

            if (string.IsNullOrEmpty(a_strDriverDateTime))
            {
                return new DateTime(1970, 1, 1, 0, 0, 0);
            }

            astrDateTime = a_strDriverDateTime.Split(' ');
            // Exactly one space must separate date and time; text with a second space falls back
            // to the current time.
            if (astrDateTime == null || astrDateTime.Length != 2)
            {
                return System.DateTime.Now;
            }

            astrDate = astrDateTime[0].Split('/');
            if (astrDate == null || astrDate.Length != 3)
            {
                return System.DateTime.Now;
            }

            astrTime = astrDateTime[1].Split(':');
            if (astrTime == null || astrTime.Length < 2)
            {
                return System.DateTime.Now;
            }

            // we accept a value with or without seconds and/or milliseconds
            if (astrTime.Length > 2)
            {
                if (astrTime.Length == 4)
                {
                    // With four time parts, the third is taken as whole seconds and the fourth is
                    // ignored.
                    iSeconds = System.Convert.ToInt32(astrTime[2]);
                }
                else
                {
                    // with seconds and maybe milliseconds
                    astrSecondsAndMilliSeconds = astrTime[2].Split('.');
                    // E.g. "09.250" splits into "09" and "250", giving 9 seconds, while a part
                    // without '.', such as "09", is converted directly.
                    if (astrSecondsAndMilliSeconds == null || astrSecondsAndMilliSeconds.Length == 1)
                    {
                        iSeconds = System.Convert.ToInt32(astrTime[2]);
                    }
                    else
                    {
                        iSeconds = System.Convert.ToInt32(astrSecondsAndMilliSeconds[0]);
                    }
                }
            }

            // .Net doesn't accept dates less than 1-1-1753
            if (System.Convert.ToInt32(astrDate[0]) == 0)
            {
                // The DateTime constructor rejects year 0, so that year is mapped to the fixed
                // default instead of throwing.
                return new DateTime(1970, 1, 1, 0, 0, 0);
            }

            // Non-numeric parts make Convert.ToInt32 throw FormatException, and out-of-range
            // numbers such as month 13 make the constructor throw, so the exception reaches the
            // caller.
            return new DateTime(System.Convert.ToInt32(astrDate[0]),
                System.Convert.ToInt32(astrDate[1]),
                System.Convert.ToInt32(astrDate[2]),
                System.Convert.ToInt32(astrTime[0]),
                System.Convert.ToInt32(astrTime[1]),
                iSeconds);
        }

        private string m_strSettingName;
        private string m_strAccess;
        private bool m_blHideIfDisabled;
        private bool m_blHideIfProtectedMode;
        private DateTime m_datetime;

        bool m_blRtl;
        bool m_blSettingValue;
    }
}
