/*
 * Keeps a NumericUpDown in step with one integer driver setting, which is shown multiplied by
 * DisplayFactor. Init takes the setting's range and SetValue pushes driver values into the
 * control. User edits pass through OnValueChanged to SendCurrentValue, which raises SettingChanged
 * with the value converted back to driver units. m_decLast and m_lLast hold the last agreed
 * display and driver values: they are used to undo edits while the transparent panel covers the
 * form or the control is visible but disabled, and to skip reports that repeat the last value.
 * m_blDoingSetValue marks changes made by code so they are not sent back to the driver.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.ComponentModel;

using Velneto.LorsaTix.OS.Logging;
using Velneto.LorsaTix.UI.XmlTaskInterface;

namespace Velneto.LorsaTix.UI.DriverForms
{
    [ComVisible(true)]
    public class DriverNumericUpDown : NumericUpDown, IDriverControlRange
    {
        #region Fields (15) 

        /// <summary>
        /// Until Init supplies the setting's range, this spans the whole long range with step 1;
        /// the constructor overwrites its bounds and step with the designer's Minimum, Maximum and
        /// Increment.
        /// </summary>
        private RangeItem m_rangeitem = new RangeItem(null, long.MinValue, long.MaxValue, 1);

        /// <summary>
        /// MaxValue here and in m_lLast means no value is known yet. OnValueChanged undoes nothing
        /// while m_decLast holds it, and the next UpdateValue or SendCurrentValue always sees a
        /// difference.
        /// </summary>
        private decimal m_decLast = decimal.MaxValue;
        private long m_lLast = long.MaxValue;

        private string m_strSettingName;
        private string m_strAccess;

        private bool m_blHideIfDisabled;
        private bool m_blHideIfProtectedMode;

        private double m_dMax;
        private double m_dMin;
        private double m_dStep;
        private double m_dDisplayFactor = 1;
        private bool m_blUseDriverIncrement = true;

        /// <summary>
        /// m_blReseting guards the re-entry caused when OnValueChanged writes Value to undo an
        /// edit. m_blDoingSetValue marks code-driven changes, which are never reported.
        /// </summary>
        private bool m_blReseting;
        private bool m_blDoingSetValue;
        private bool m_blSkipSettingChanged = false;

        #endregion Fields 

        #region Constructors (1) 

        /// <summary>
        /// UpdateRange runs with factor 1 here, so the designer's range and increment come back
        /// unchanged apart from the round trip through long, and m_lLast starts as the current
        /// Value.
        /// </summary>
        public DriverNumericUpDown()
        {
            // Save start value, start can't be set when running.
            m_decLast = this.Value;
            m_rangeitem.Min = Convert.ToInt64(this.Minimum);
            m_rangeitem.Max = Convert.ToInt64(this.Maximum);
            m_rangeitem.Step = Convert.ToInt64(this.Increment);
            UpdateRange();
            m_lLast = ConvertDisplayToDriver();
        }

        #endregion Constructors 

        #region Events (1) 

        [Category("Driver"),Description("This event will be raised when the value for this setting has changed.")]
        public event SettingChangedEventHandler SettingChanged;

        #endregion Events 

        #region Properties (8) 

        [Category("Driver"), Description("This is the access the driver reported for the setting this control is mapped to.")]
        [Browsable(false)]
        public string Access
        {
            get { return m_strAccess; }
            set
            {
                if (m_strAccess != value)
                {
                    m_strAccess = value;
                    // Enabled and Visible are only recalculated when Access changes, so changing
                    // HideIfDisabled or HideIfProtectedMode afterwards has no effect until a
                    // different access string arrives.
                    this.Enabled = DriverControlManager.GetEnabled(m_strAccess, false);
                    this.Visible = DriverControlManager.GetVisible(m_strAccess, m_blHideIfDisabled, m_blHideIfProtectedMode);
                }
            }
        }

        [Category("Driver"), Description("This DisplayFactor will be multipled with the driver value to determine the display value.")]
        public double DisplayFactor
        {
            get { return m_dDisplayFactor; }
            set 
            {
                if (m_dDisplayFactor != value)
                {
                    m_dDisplayFactor = value;
                    m_blDoingSetValue = true;
                    // The driver value is captured before UpdateRange, because the new Minimum and
                    // Maximum may clamp Value. UpdateValue then shows the same driver value at the
                    // new scale: driver 50 shows as 50 with factor 1 and as 5.0 with factor 0.1.
                    long lLast = m_lLast;
                    UpdateRange();
                    UpdateValue(lLast);
                    m_blDoingSetValue = false;
                }
            }
        }

        [Category("Driver"), Description("Hide the control if the access from the driver is \"disabled\"?")]
        public bool HideIfDisabled
        {
            get { return m_blHideIfDisabled; }
            set { m_blHideIfDisabled = value; }
        }

        [Category("Driver"), Description("Hide the control when running in \"Protected Mode\"?")]
        public bool HideIfProtectedMode
        {
            get { return m_blHideIfProtectedMode; }
            set { m_blHideIfProtectedMode = value; }
        }

        [Category("Driver"), Description("When this is True the step for the setting will be used instead of the Increment property.  When this is False the Increment property will be used if it falls on the step.")]
        public bool UseDriverIncrement
        {
            get { return m_blUseDriverIncrement; }
            set 
            {
                if (m_blUseDriverIncrement != value)
                {
                    m_blUseDriverIncrement = value;
                    // Only Minimum, Maximum and Increment are recalculated; Value is left as it
                    // is.
                    UpdateRange();
                }
            }
        }

        public bool HasSettingChangedEvent
        {
            get { return this.SettingChanged != null; }
        }

        [Category("Driver"), Description("The control will be mapped to this setting in the driver")]
        public string SettingName
        {
            get { return m_strSettingName; }
            set { m_strSettingName = value; }
        }

        [Browsable(false)]
        public bool SkipSettingChanged
        {
            get { return m_blSkipSettingChanged; }
            set { m_blSkipSettingChanged = value; }
        }

        #endregion Properties 

        #region Methods (13) 

        // Public Methods (6) 

        public long ConvertDisplayToDriver()
        {
            return ConvertDisplayToDriver(this.Value);
        }

        public long ConvertDisplayToDriver(decimal decValue)
        {
            long lValue;

            // A factor of 1, zero or below means no scaling; Convert.ToInt64 rounds a decimal to
            // the nearest integer, with ties going to even. Otherwise the value is divided by the
            // factor, rounded away from zero, then truncated toward zero to a multiple of the
            // step. Factor 0.5 and display 3.5 give 7, and step 2 gives 7 - 1 = 6; -3.5 gives -7
            // and then -6.
            if ((m_dDisplayFactor <= 0) || (m_dDisplayFactor == 1))
            {
                lValue = Convert.ToInt64(decValue);
            }
            else
            {
                lValue = (long)Math.Round(Convert.ToDouble(decValue) / m_dDisplayFactor, MidpointRounding.AwayFromZero);
                if (m_rangeitem.Step != 0)
                {
                    lValue -= lValue % m_rangeitem.Step;
                }
            }

            return lValue;
        }

        public decimal ConvertDriverToDisplay(long lValue)
        {
            // No snapping to the step happens in this direction. The product is computed in double
            // and then converted to decimal.
            return Convert.ToDecimal(Convert.ToDouble(lValue) * m_dDisplayFactor);
        }

        /// <summary>
        /// A range for another setting is logged and ignored without an exception. Clearing both
        /// last values makes the next SetValue apply even when the number equals what is shown. The
        /// flag keeps clamping by the new bounds from being reported.
        /// </summary>
        public void Init(RangeItem a_rangeitem)
        {
            if (a_rangeitem == null)
            {
                OsLog.WriteMessage("Null argument: a_rangeitem", 0);
                throw new ArgumentNullException();
            }

            if (a_rangeitem.Id != this.SettingName)
            {
                OsLog.WriteDebugMessage("Value " + a_rangeitem.Id + " is not for control " + this.Name, 0);
                return;
            }
            m_rangeitem = a_rangeitem;
            m_decLast = decimal.MaxValue;
            m_lLast = long.MaxValue;

            m_blDoingSetValue = true;
            UpdateRange();
            m_blDoingSetValue = false;
        }

        /// <summary>
        /// Value rejects numbers outside Minimum to Maximum, so the caller must stay in range.
        /// m_lLast is not updated, so a later SendCurrentValue, for example on losing focus,
        /// reports this value if it differs.
        /// </summary>
        public void SetValueFromTrackBar(decimal decValue)
        {
            m_blDoingSetValue = true;
            this.Value = decValue;
            m_decLast = this.Value;
            m_blDoingSetValue = false;
        }


        /// <summary>
        /// The string must parse as a long; a parse failure throws before the flag is set. The
        /// method returns false for another setting's value or when UpdateValue rejects the value.
        /// </summary>
        public bool SetValue(ValueItem a_valueitem)
        {
            if (a_valueitem == null)
            {
                OsLog.WriteMessage("Null argument: a_valueitem", 0);
                throw new ArgumentNullException();
            }

            if (a_valueitem.Id != this.SettingName)
            {
                OsLog.WriteDebugMessage("Value " + a_valueitem.Id + " is not for control " + this.Name, 0);
                return false;
            }

            long lNew = Int64.Parse(a_valueitem.Value);
            m_blDoingSetValue = true;
            if (!UpdateValue(lNew))
            {
                m_blDoingSetValue = false;
                OsLog.WriteMessage("Error: SetValue, Id=" + a_valueitem.Id + " Name=" + this.Name + " Value=" + a_valueitem.Value, 0);
                return false;
            }
            m_blDoingSetValue = false;
            return true;
        }

        // Protected Methods (4) 

        protected virtual void OnSettingChanged(SettingChangedEventArgs a_settingchangedeventargs)
        {
            if (a_settingchangedeventargs == null)
            {
                OsLog.WriteMessage("Null argument: a_settingchangedeventargs", 0);
                throw new ArgumentNullException();
            }

            // The event is raised only when there are subscribers and SkipSettingChanged is false.
            if ((SettingChanged != null) && (!m_blSkipSettingChanged))
            {
                SettingChanged(this, a_settingchangedeventargs);
            }
        }

        protected override void OnGotFocus(EventArgs a_eventargs)
        {
            base.OnGotFocus(a_eventargs);
            this.BringToFront();
        }

        protected override void OnLostFocus(EventArgs a_eventargs)
        {
            base.OnLostFocus(a_eventargs);
            // A null argument makes OnValueChanged skip the base ValueChanged event and the
            // unmapped bookkeeping. The undo or report steps still run, so a typed value is sent,
            // or undone, when focus leaves.
            OnValueChanged(null);
        }

        protected override void OnValueChanged(EventArgs a_eventargs)
        {
            // We are resetting the value ourselves, skip.
            if (m_blReseting)
            {
                return;
            }

            // We didn't change it, so check
            if (!m_blDoingSetValue)
            {
                // Reset it, we aren't allowed to change, the panel is over the form
                if ((DriverFormBase.TransparentPanel.IsPanelEnabled(this.TopLevelControl as Form)) ||
                    ((this.Visible) && (!this.Enabled)))
                {
                    // An edit can only be undone when a last value is known; otherwise the new
                    // value stays but is not reported.
                    if (m_decLast != decimal.MaxValue)
                    {
                        m_blReseting = true;
                        Value = m_decLast;
                        if (a_eventargs != null)
                        {
                            base.OnValueChanged(a_eventargs);
                        }
                        m_blReseting = false;
                    }
                    return;
                }
            }

            // Only set the last if it's not mapped to a driver value
            if (a_eventargs != null)
            {
                // A named control with no SettingName records its own last value here, so the undo
                // has something to restore. Mapped controls get it from UpdateValue and
                // SendCurrentValue instead.
                if ((String.IsNullOrEmpty(SettingName)) && (!String.IsNullOrEmpty(Name)))
                {
                    m_decLast = this.Value;
                    m_lLast = ConvertDisplayToDriver();
                }
                base.OnValueChanged(a_eventargs);
            }

            // Driver control, don't report changes OR
            // The panel is there, we aren't allowed to change
            if ((!m_blDoingSetValue) &&
                (!DriverFormBase.TransparentPanel.IsPanelEnabled(this.TopLevelControl as Form)))
            {
                // If we are visible but not enabled, this was originated by the driver.
                if ((!this.Visible) || (this.Enabled))
                {
                    // SendCurrentValue reports only when the driver value differs from m_lLast, so
                    // repeated events for the same value are sent once.
                    SendCurrentValue();
                }
            }
        }

        // Private Methods (3) 

        private void UpdateRange()
        {
            // Rounding to 5 places removes double noise: min 3 with factor 0.1 gives
            // 0.30000000000000004, which becomes 0.3.
            m_dMin = Math.Round(Convert.ToDouble(m_rangeitem.Min) * m_dDisplayFactor, 5);
            m_dMax = Math.Round(Convert.ToDouble(m_rangeitem.Max) * m_dDisplayFactor, 5);
            m_dStep = Math.Round(Convert.ToDouble(m_rangeitem.Step) * m_dDisplayFactor, 5);

            // These assignments can clamp Value and raise ValueChanged. Init and DisplayFactor set
            // m_blDoingSetValue first so the clamp is not reported.
            Minimum = Convert.ToDecimal(m_dMin);
            Maximum = Convert.ToDecimal(m_dMax);
            if (m_blUseDriverIncrement)
            {
                // In driver-increment mode each arrow click moves exactly one scaled driver step.
                Increment = Convert.ToDecimal(m_dStep);
            }
            else
            {
                // With a zero step, Increment is kept as it is.
                if (Convert.ToDecimal(m_dStep) != Decimal.Zero)
                {
                    // With the driver step in charge, Increment is truncated down to a multiple of
                    // the scaled step. Increment 5 with step 2 becomes 4, and an Increment smaller
                    // than the step becomes the step.
                    if (Increment < Convert.ToDecimal(m_dStep))
                    {
                        Increment = Convert.ToDecimal(m_dStep);
                    }
                    else
                    {
                        Increment = Increment - (Increment % Convert.ToDecimal(m_dStep)); ;
                    }
                }
            }
        }

        /// <summary>
        /// m_lLast is set first so that it holds the new driver value on success. If the scaled
        /// value already equals m_decLast, Value is not assigned and no change event fires.
        /// </summary>
        private bool UpdateValue(long lNew)
        {
            m_lLast = lNew;
            try
            {
                decimal decNew = ConvertDriverToDisplay(lNew);
                if (decNew != m_decLast)
                {
                    // Values outside the scaled range are rejected rather than clamped, so the
                    // control keeps its old value. m_lLast is taken back from the shown value, so
                    // the rejected value is not kept.
                    if ((decNew < Minimum) || (decNew > Maximum))
                    {
                        OsLog.WriteMessage("Value " + decNew.ToString() + " is out of range " + Minimum.ToString() + " to " + Maximum.ToString() + " for control " + this.Name, 0);
                        m_lLast = ConvertDisplayToDriver();
                        return false;
                    }
                    m_decLast = decNew;
                    this.Value = m_decLast;
                }
            }
            catch
            {
                // Any failure in converting or assigning restores both last values from what the
                // control currently shows, so the pair stays consistent.
                OsLog.WriteMessage("Not a valid value for this control: UpdateValue, " + lNew.ToString() + " " + m_dDisplayFactor.ToString(), 0);
                m_decLast = this.Value;
                m_lLast = ConvertDisplayToDriver();
                return false;
            }

            return true;
        }

        // Report the value the control has
        private void SendCurrentValue()
        {
            // m_decLast is updated together with m_lLast so that a later undo restores this
            // reported value rather than an older one.
            long lNew = ConvertDisplayToDriver();
            if (lNew != m_lLast)
            {
                m_lLast = lNew;
                m_decLast = this.Value;
                OnSettingChanged(new SettingChangedEventArgs(SettingName, m_lLast.ToString(), SettingChangedEventArgs.ChangeType.Settings));
            }
        }

        #endregion Methods 
    }
}
