/*
 * Image radio button bound to one driver setting: it is checked exactly when the setting's value
 * equals ValueForChecked. Values from the driver come in through SetValue, and the reported access
 * goes through Access, which derives Enabled and Visible via DriverControlManager. User changes go
 * out through the SettingChanged event, carrying SettingName and ValueForChecked. The m_blLast
 * field is shared by SetValue and OnCheckedChanged so that a value pushed in by the driver is not
 * reported back as a user change. Clicks are ignored while the form's transparent panel is
 * enabled.
 */
using System;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.ComponentModel;
using System.Runtime.InteropServices;
using Velneto.LorsaTix.OS.Logging;
using Velneto.LorsaTix.UI.XmlTaskInterface;


namespace Velneto.LorsaTix.UI.DriverForms
{
  [System.Runtime.InteropServices.ComVisible(true)]
  public class DriverImageRadioButton : ImageRadioButton,
                                        IDriverControlValue,
                                        IDriverControl
  {
    // This value of this property controls what will be mapped to this control
    private string m_strSettingName = null;
    // The driver reports what capabilities are relevant to this setting
    private string m_strAccess = null;
    // Hide the control if the driver reports it as disabled?
    private bool m_blHideIfDisabled = false;
    // Should we hide this control in protected mode
    private bool m_blHideIfProtectedMode = false;
    // This is the value for the setting that results in this button being checked
    private string m_strValueForChecked = null;
    // Last time this widget was checked
    private bool m_blLast;

    //////////////////////////////////
    ///MANAGEMENT CONTRACT FUNCTIONS
    //////////////////////////////////
    public bool SetValue(ValueItem a_valueitem)
    {
      // A null item is logged verbosely and thrown as ArgumentNullException rather than treated as
      // a mismatch.
      if(a_valueitem == null)
      {
        OsLog.WriteMessage("Null argument: a_valueitem",
                           OsLog.LOG_VERBOSE);
        throw new System.ArgumentNullException();
      }

      // Ordinal string comparison, so a null SettingName matches only a null Id; a mismatch is
      // logged and returns false with nothing changed.
      if(a_valueitem.Id != SettingName)
      {
        OsLog.WriteDebugMessage("Value " +
                                a_valueitem.Id +
                                " is not for control " +
                                this.Name,
                                OsLog.LOG_VERBOSE);
        return false;
      }

      // Example: with ValueForChecked "2", a Value of "2" gives true and "3" gives false; a null
      // ValueForChecked matches only a null Value.
      bool blChecked = ValueForChecked == a_valueitem.Value;
      if(blChecked != m_blLast)
      {
        // m_blLast is updated before Checked is assigned, so the OnCheckedChanged this triggers
        // finds them equal and returns without raising SettingChanged; swapping these lines would
        // echo the driver's own value back as a change.
        m_blLast = blChecked;
        Checked = blChecked;
      }
      // Returns true for a matching Id even when the checked state was already correct.
      return true;
    }



    //////////////////////////////////
    ///MANAGEMENT CONTRACT PROPERTIES
    //////////////////////////////////
    [System.ComponentModel.Category("Driver")]
    [System.ComponentModel.Description("The control will be mapped to this setting in the driver")]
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

    [System.ComponentModel.Category("Driver")]
    [System.ComponentModel.Description("Hide the control if the access from the driver is \"disabled\"?")]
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

    [System.ComponentModel.Category("Driver")]
    [System.ComponentModel.Description("Hide the control when running in \"Protected Mode\"?")]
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

    [System.ComponentModel.Category("Driver")]
    [System.ComponentModel.Description("This is the access the driver reported for the setting this control is mapped to.")]
    [System.ComponentModel.Browsable(false)]
    public string Access
    {
      get
      {
        return m_strAccess;
      }
      set
      {
        // Enabled and Visible are recomputed only when the access string differs, so
        // HideIfDisabled and HideIfProtectedMode must be set before Access to take effect;
        // assigning the same access again reapplies nothing.
        if(m_strAccess != value)
        {
          m_strAccess = value;
          Enabled = DriverControlManager.GetEnabled(m_strAccess,
                                                    false);
          Visible = DriverControlManager.GetVisible(m_strAccess,
                                                    m_blHideIfDisabled,
                                                    m_blHideIfProtectedMode);
        }
      }
    }

    public bool HasSettingChangedEvent
    {
      get
      {
        // True once any handler has subscribed to SettingChanged.
        return null != SettingChanged;
      }
    }


    //////////////////////////////////
    ///MANAGEMENT CONTRACT EVENTS
    //////////////////////////////////
    [System.ComponentModel.Category("Driver")]
    [System.ComponentModel.Description("This event will be raised when the value for this setting has changed.")]
    public event SettingChangedEventHandler SettingChanged;


    /////////////////////////////////////
    ///SPECIFIC TO THIS CONTROL PROPERTIES
    /////////////////////////////////////
    [System.ComponentModel.Category("Driver")]
    [System.ComponentModel.Description("The value for the setting that represents checked")]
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



    //////////////////////////////////
    ///MANAGEMENT CONTRACT FUNCTIONS
    //////////////////////////////////
    public DriverImageRadioButton() : base()
    {
      // Seeds m_blLast with the initial checked state so the first comparison in SetValue or
      // OnCheckedChanged has a baseline.
      m_blLast = Checked;
    }


    /////////////////////////////////////
    ///SPECIFIC TO THIS CONTROL FUNCTIONS
    /////////////////////////////////////
    protected virtual void OnSettingChanged(SettingChangedEventArgs a_settingchangedeventargs)
    {
      // Null arguments are logged and thrown; with no subscribers the call does nothing.
      if(null == a_settingchangedeventargs)
      {
        OsLog.WriteMessage("Null argument: a_settingchangedeventargs",
                           OsLog.LOG_VERBOSE);
        throw new System.ArgumentNullException();
      }

      if(null != SettingChanged)
      {
        SettingChanged(this,
                       a_settingchangedeventargs);
      }
    }

    protected override void OnCheckedChanged(EventArgs a_eventargs)
    {
      // The base call runs first, so CheckedChanged subscribers are notified even when the state
      // matches m_blLast and no setting change follows.
      base.OnCheckedChanged(a_eventargs);
      bool blChecked = Checked;
      if(blChecked == m_blLast) //if they are the same - don't do the other stuff
      {
        return;
      }
      m_blLast = blChecked;
      // Only a change to checked raises SettingChanged; a change to unchecked just updates
      // m_blLast.
      if(blChecked)
      {
        OnSettingChanged(new SettingChangedEventArgs(SettingName,
                                                     ValueForChecked,
                                                     SettingChangedEventArgs.ChangeType.Settings));
      }
    }

    protected override void OnClick(EventArgs a_eventargs)
    {
      // While the form's transparent panel is enabled the click is swallowed, so neither
      // base.OnClick nor SettingChanged runs.
      if(DriverFormBase.TransparentPanel.IsPanelEnabled(TopLevelControl as Form))
      {
        return;
      }
      base.OnClick(a_eventargs);
      // Raised after every accepted click, including when the button was already checked,
      // regardless of the m_blLast check in OnCheckedChanged.
      OnSettingChanged(new SettingChangedEventArgs(SettingName,
                                                   ValueForChecked,
                                                   SettingChangedEventArgs.ChangeType.Settings));
    }

  }
}
