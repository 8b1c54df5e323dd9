/*
 * Track bar tied to one driver setting, with optional companion TextBox, NumericUpDown and min/max
 * labels. Init takes a RangeItem that sets the range, step, tick spacing and label text; SetValue
 * moves the thumb to a driver value. During user input, OnValueChanged keeps the companions in
 * step, but the value is sent to the driver through SettingChanged only on mouse-up or key-up,
 * snapped down to a multiple of the step. While the top-level form's transparent panel is enabled,
 * the deny and key checks roll the thumb back to m_iLast. m_iLast holds the last value sent or
 * received; m_blWaitForUpdate is set when the event fires, and until the next SetValue it blocks
 * moves driven by the NumericUpDown.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using Velneto.LorsaTix.UI.XmlTaskInterface;
using Velneto.LorsaTix.OS.Logging;
using Velneto.LorsaTix.OS;
using System.Runtime.InteropServices;

namespace Velneto.LorsaTix.UI.DriverForms
{
  [ComVisible(true)]
  public class DriverTrackBar : TrackBar, IDriverControlRange, IDriverControlValue
  {
    private String m_strSettingName = "";
    private String m_strAccess = "enabled";
    private Boolean m_blHideIfDisabled = false;
    private Boolean m_blHideIfProtectedMode = false;

    /// <summary>
    /// Int32.MinValue means no known value, so the next SetValue always applies.
    /// </summary>
    private int m_iLast = Int32.MinValue;

    /// <summary>
    /// Multiplies only the label text; thumb and driver values stay unscaled.
    /// </summary>
    private double m_dDisplayFactor = 1.0;
    private Label m_labelMin = null;
    private Label m_labelMax = null;

    /// <summary>
    /// Never null: the constructor builds one from the default range and Init replaces it.
    /// </summary>
    private RangeItem m_rangeitem = null;

    private TextBox m_textbox = null;
    private NumericUpDown m_numericupdown = null;
    /// <summary>
    /// True while this control writes to the NumericUpDown, so that control's ValueChanged handler
    /// does not feed the value back.
    /// </summary>
    private Boolean m_blSkipNumericUpDown = false;

    private Boolean m_blMouseIsDown = false;
    private Boolean m_blKeyIsDown = false;
    /// <summary>
    /// Cleared only by SetValue, so until the driver replies the NumericUpDown cannot move the
    /// thumb.
    /// </summary>
    private Boolean m_blWaitForUpdate = false;  // set when an update is pending
    /// <summary>
    /// Set on a mouse press while the panel is locked; cleared on mouse-up, or in OnValueChanged
    /// once the mouse is no longer down.
    /// </summary>
    private Boolean m_blDeny = false;           // set if we should deny the change

    public DriverTrackBar()
      : base()
    {
      // At this point SettingName is still empty and the range is the base TrackBar default.
      m_iLast = Value;
      m_rangeitem = new RangeItem(SettingName,
        Minimum, Maximum, SmallChange);
      UpdateFromRangeItem();
    }

    #region Init and SetValue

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
      // Reset so the next SetValue applies even when the number is unchanged.
      m_iLast = int.MinValue;
      UpdateFromRangeItem();
    }

    public Boolean SetValue(ValueItem a_valueitem)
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

      // A reply from the driver ends any pending wait or deny.
      m_blWaitForUpdate = false;
      m_blDeny = false;

      try
      {
        // Null, non-numeric or overflowing text throws and lands in the catch, as does a number
        // outside Minimum..Maximum when assigned to Value; the method then returns false.
        Int32 iValue = Int32.Parse(a_valueitem.Value);

        // only update if the value has changed
        if (iValue != m_iLast)
        {
          m_iLast = iValue;
          // m_iLast is set first, so the OnValueChanged raised here returns early and the
          // companion controls are not refreshed by this path.
          Value = iValue;
        }
      }
      catch
      {
        OsLog.WriteMessage(
          "Not a valid value for this control: " +
          "SetValue, Id=" + a_valueitem.Id +
          " Value=" + a_valueitem.Value +
          " Name=" + this.Name, 0);
        return false;
      }

      return true;
    }
    #endregion

    #region Driver API

    [Category("Driver"),
    Description("The control will be mapped to this setting in the driver")]
    public String SettingName
    {
      get { return m_strSettingName; }
      set { m_strSettingName = value; }
    }

    [Category("Driver"),
    Description("Hide the control if the access from the driver is \"disabled\"?")]
    public Boolean HideIfDisabled
    {
      get { return m_blHideIfDisabled; }
      set { m_blHideIfDisabled = value; }
    }

    [Category("Driver"),
    Description("Hide the control when running in \"Protected Mode\"?")]
    public Boolean HideIfProtectedMode
    {
      get { return m_blHideIfProtectedMode; }
      set { m_blHideIfProtectedMode = value; }
    }

    [Category("Driver"),
    Description("This is the access the driver reported for the setting"
      + " this control is mapped to."),
    Browsable(false)]
    public String Access
    {
      get { return m_strAccess; }
      set
      {
        if (m_strAccess != value)
        {
          m_strAccess = value;
          Enabled = DriverControlManager.GetEnabled(
            m_strAccess, false);
          Visible = DriverControlManager.GetVisible(
            m_strAccess, m_blHideIfDisabled,
            m_blHideIfProtectedMode);

          if (m_labelMin != null)
            m_labelMin.Enabled = Enabled;
          if (m_labelMax != null)
            m_labelMax.Enabled = Enabled;
        }
      }
    }

    [Category("Driver"),
    Description("This event will be raised when the"
      + " value for this setting has changed.")]
    public event SettingChangedEventHandler SettingChanged;

    public Boolean HasSettingChangedEvent
    {
      get { return SettingChanged != null; }
    }

    [Category("Driver"),
    Description("This DisplayFactor will be multipled with the driver value to determine the display value.")]
    public double DisplayFactor
    {
      set
      {
        // There is no getter; zero or negative factors fall back to 1.0, e.g. setting 0 stores
        // 1.0.
        if (m_dDisplayFactor != value)
        {
          m_dDisplayFactor = value;

          if (m_dDisplayFactor <= 0)
            m_dDisplayFactor = 1.0;

          UpdateLabels();
        }
      }
    }

    [Category("Driver"),
    Description("This TextBox will be updated with the current track position")]
    public TextBox TextBox
    {
      get { return m_textbox; }
      set { m_textbox = value; }
    }

    [Category("Driver"),
    Description("This Label will diplay the minimum value for the TrackBar")]
    public Label MinLabel
    {
      get { return m_labelMin; }
      set { m_labelMin = value; }
    }

    [Category("Driver"),
    Description("This Label will diplay the maximum value for the TrackBar")]
    public Label MaxLabel
    {
      get { return m_labelMax; }
      set { m_labelMax = value; }
    }

    [Category("Driver"),
    Description("This NumericUpDown will be updated with the current track position")]
    public NumericUpDown NumericUpDown
    {
      get { return m_numericupdown; }
      set
      {
        // The old control is unhooked so a replaced NumericUpDown stops driving this track bar.
        if (m_numericupdown != null)
        {
          m_numericupdown.ValueChanged -=
              new System.EventHandler(m_numericupdown_ValueChanged);
        }

        m_numericupdown = value;

        if (m_numericupdown != null)
        {
          m_numericupdown.ValueChanged +=
              new System.EventHandler(m_numericupdown_ValueChanged);
        }
      }
    }

    protected virtual void OnSettingChanged(
      SettingChangedEventArgs a_settingchangedeventargs)
    {
      if (a_settingchangedeventargs == null)
      {
        OsLog.WriteMessage("Null argument: a_settingchangedeventargs", 0);
        throw new ArgumentNullException();
      }

      if (SettingChanged != null)
      {
        // The wait flag is set only when there is a subscriber to receive the value.
        m_blWaitForUpdate = true;
        SettingChanged(this, a_settingchangedeventargs);
      }
    }

    #endregion

    #region Events

    // bring the track bar back to the front after you tab to it
    protected override void OnGotFocus(System.EventArgs a_eventargs)
    {
      base.OnGotFocus(a_eventargs);
      BringToFront();
    }

    /// <summary>
    /// Deny is decided at press time; a lock that appears after the press does not block that drag.
    /// </summary>
    protected override void OnMouseDown(MouseEventArgs e)
    {
      // if the transparent panel is locked then deny the change
      if (DriverFormBase.TransparentPanel.IsPanelEnabled(
        this.TopLevelControl as Form))
        m_blDeny = true;

      m_blMouseIsDown = true;
      base.OnMouseDown(e);
    }

    // our action will come here when the mouse is released
    protected override void OnMouseUp(MouseEventArgs a_mouseeventargs)
    {
      base.OnMouseUp(a_mouseeventargs);
      m_blMouseIsDown = false;

      if (m_blDeny)
      {
        // The thumb and the companions are restored to the last confirmed value.
        Value = m_iLast;
        UpdateSupportingControls(m_iLast);
        m_blDeny = false;
        return;
      }

      SendCurrentValue();
    }

    // send the current track bar value back to the driver
    private void SendCurrentValue()
    {
      int iValueCurrent = Value;

      // Snapping subtracts the remainder, counted from zero rather than from Minimum: 37 with step
      // 5 sends 35, and -7 sends -5, because C# % keeps the sign of the dividend.
      if (m_rangeitem.Step != 0)
      {
        iValueCurrent -= iValueCurrent % (int)m_rangeitem.Step;
      }

      // only send a message if the value has changed
      if (iValueCurrent != m_iLast)
      {
        // m_iLast is updated before the event so that an echoed SetValue of the same value is
        // treated as no change.
        m_iLast = iValueCurrent;
        UpdateSupportingControls(m_iLast);

        OnSettingChanged(new SettingChangedEventArgs(
          SettingName, iValueCurrent.ToString(),
          SettingChangedEventArgs.ChangeType.Settings));
      }
    }

    protected override void OnKeyDown(KeyEventArgs a_keyeventargs)
    {
      m_blKeyIsDown = true;
      base.OnKeyDown(a_keyeventargs);
    }

    // our action will come here with the keyboard is pressed
    protected override void OnKeyUp(KeyEventArgs a_keyeventargs)
    {
      base.OnKeyUp(a_keyeventargs);
      m_blKeyIsDown = false;

      // do not send the new value if the panel is locked
      if (!DriverFormBase.TransparentPanel.IsPanelEnabled(
        this.TopLevelControl as Form))
        SendCurrentValue();
    }

    // our action will come here when the value has changed
    protected override void OnValueChanged(EventArgs a_eventargs)
    {
      // The rollback assigns Value again, which re-enters this method with the same value, so no
      // further change follows.
      if (m_blDeny || (m_blKeyIsDown &&
        DriverFormBase.TransparentPanel.IsPanelEnabled(this.TopLevelControl as Form)))
      {
        Value = m_iLast;
        UpdateSupportingControls(m_iLast);

        // special case for mouse down - turn off deny flag here/
        if (!m_blMouseIsDown)
          m_blDeny = false;
        
        return;
      }

      // OnScroll passes null, so on that path the base ValueChanged event is not raised from here.
      if (a_eventargs != null)
        base.OnValueChanged(a_eventargs);

      int iValueCurrent = Value;

      // A value equal to the last one already matches what the companions show.
      if (iValueCurrent == m_iLast)
        return;

      // Companions follow the thumb live while dragging, but the driver receives the value only on
      // release.
      UpdateSupportingControls(iValueCurrent);
    }

    // this event will catch changes from the scroll wheel
    protected override void OnScroll(EventArgs e)
    {
      base.OnScroll(e);
      OnValueChanged(null);
    }

    // update the TextBox and NumericUpDown if set
    private void UpdateSupportingControls(int a_iValue)
    {
      // display the value in the TextBox
      if (m_textbox != null)
      {
        DriverTextBox.SetText(m_textbox, a_iValue.ToString());
      }

      // set the value of the NumericUpDown
      if (m_numericupdown != null)
      {
        // prevent the NumericUpDown event from firing
        m_blSkipNumericUpDown = true;

        // deal with the presence of a DriverNumericUpDown
        DriverNumericUpDown driverupdown =
          m_numericupdown as DriverNumericUpDown;
        // A plain NumericUpDown gets the raw driver value; a DriverNumericUpDown first converts it
        // to display units.
        if (driverupdown == null)
        {
          m_numericupdown.Value = a_iValue;
        }
        else
        {
          Decimal dDisplayValue =
            driverupdown.ConvertDriverToDisplay(a_iValue);
          driverupdown.SetValueFromTrackBar(dDisplayValue);
        }

        m_blSkipNumericUpDown = false;
      }
    }

    // update some labels visible
    protected override void OnVisibleChanged(EventArgs a_eventargs)
    {
      base.OnVisibleChanged(a_eventargs);

      // The labels mirror the track bar's visibility and enabled state.
      if (m_labelMin != null)
      {
        m_labelMin.Visible = Visible;
        m_labelMin.Enabled = Enabled;
      }

      if (m_labelMax != null)
      {
        m_labelMax.Visible = Visible;
        m_labelMax.Enabled = Enabled;
      }
    }

    #endregion

    #region Helper functions

    // set the values based upon the RangeItem (if set)
    private void UpdateFromRangeItem()
    {
      double dStep = 0.0;

      // RangeItem values are cast to int, so any fractions are truncated.
      SetRange((int)m_rangeitem.Min, (int)m_rangeitem.Max);
      SmallChange = (int)m_rangeitem.Step;

      if (m_rangeitem.Step != 0)
      {
        // Counts positions including both ends, e.g. Min 0, Max 100, Step 1 gives 101, more than
        // 10, so ticks fall every 10; with Step 25 the count is about 4, so ticks follow the step.
        dStep = (m_rangeitem.Max - m_rangeitem.Min + 1) / m_rangeitem.Step;
      }

      if (dStep > 10)
      {
        TickFrequency = LargeChange = (int)((m_rangeitem.Max - m_rangeitem.Min + 1) / 10);
      }
      else
      {
        TickFrequency = LargeChange = (int)m_rangeitem.Step;
      }

      // see if the labels are set
      UpdateLabels();
    }

    // need this separate because we need to update it
    // when one of the labels has been set after we are initialized
    private void UpdateLabels()
    {
      // set the value on the labels
      if (MinLabel != null)
        MinLabel.Text = Math.Round(Convert.ToDouble(m_rangeitem.Min) * m_dDisplayFactor, 2).ToString();

      // Labels are rounded to two decimals, e.g. Max 255 with factor 0.5 shows 127.5.
      if (MaxLabel != null)
        MaxLabel.Text = Math.Round(Convert.ToDouble(m_rangeitem.Max) * m_dDisplayFactor, 2).ToString();
    }
    #endregion

    #region NumericUpDown helpers
    // make the track bar follow the numeric up down
    private void m_numericupdown_ValueChanged(object a_objectSender,
      EventArgs a_eventargs)
    {
      // Changes are ignored while this control is writing the NumericUpDown or waiting for the
      // driver.
      if (m_blSkipNumericUpDown || m_blWaitForUpdate)
        return;

      // deal with the presence of a DriverNumericUpDown
      DriverNumericUpDown driverupdown =
        m_numericupdown as DriverNumericUpDown;

      Int32 iValue;
      if (driverupdown == null)
      {
        iValue = Convert.ToInt32(m_numericupdown.Value);
      }
      else
      {
        iValue = Convert.ToInt32(driverupdown.ConvertDisplayToDriver());
      }

      // set the value as long as it's in range
      if (iValue >= Minimum && iValue <= Maximum && iValue != m_iLast)
      {
        Value = iValue;
        m_iLast = iValue;
      }
    }
    #endregion
  }
}
