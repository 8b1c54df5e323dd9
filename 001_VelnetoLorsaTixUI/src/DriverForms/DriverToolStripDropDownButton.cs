/*
 * Drop-down button tied to one driver setting through SettingName. Init fills the menu with one
 * item per enum option, storing the option value in the item's Name and the label in Text, and
 * SetValue checks the item whose Name matches the driver's value. When the user clicks an item,
 * OnDropDownItemClicked raises SettingChanged with that item's Name, unless the transparent panel
 * of the top-level form is enabled or the value equals the last one applied. m_strLast is shared
 * by SetValue and the click handler to suppress repeats, and Init resets it.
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
  public class DriverToolStripDropDownButton : ToolStripDropDownButton, IDriverControlEnum, IDriverControlValue, IDriverControlToolTip
  {
    private string m_strSettingName = "";
    private string m_strAccess = "enabled";
    private Boolean m_blHideIfDisabled = false;
    private Boolean m_blHideIfProtectedMode = false;
    /// <summary>
    /// Last value applied by SetValue; null after Init so the next SetValue always applies. The
    /// click handler compares against it but does not change it.
    /// </summary>
    private String m_strLast = null;
    private String m_strToolTipName = "";

    /// <summary>
    /// Optional parent set from outside; when set it takes priority over Parent for finding the
    /// top-level form.
    /// </summary>
    public Control m_controlParent = null;

    #region Init and SetValue

    public void Init(EnumItem a_enumitem)
    {
      if (a_enumitem == null)
      {
        OsLog.WriteMessage("Null argument: a_enumitem", 0);
        throw new ArgumentNullException();
      }

      // Items meant for other settings are logged and ignored, leaving the menu unchanged.
      if (a_enumitem.Id != this.SettingName)
      {
        OsLog.WriteDebugMessage("Value " + a_enumitem.Id + " is not for control " + this.Name, 0);
        return;
      }

      // Rebuilding discards the old items together with their check state.
      this.DropDownItems.Clear();

      if (a_enumitem.Options != null)
      {
        foreach (ValueItem option in a_enumitem.Options)
        {
          ToolStripMenuItem item = new ToolStripMenuItem();
          item.Text = option.Text;
          // The option value is kept in Name; SetValue and the click handler both match on it, so
          // duplicate values would check several items.
          item.Name = option.Value;

          this.DropDownItems.Add(item);
        }
      }

      // Reset so the next SetValue applies its check marks to the new items.
      m_strLast = null;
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

      String strValue = a_valueitem.Value;

      // only update if the value has changed
      if (m_strLast != strValue)
      {
        // set "Checked" attribute
        foreach (ToolStripMenuItem item in this.DropDownItems)
        {
          // Every item is unchecked and only a Name match is rechecked, so a value that matches no
          // item leaves all of them unchecked.
          item.Checked = false;
          if (item.Name == strValue)
            item.Checked = true;
        }

        m_strLast = strValue;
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
        // Enabled and Visible are recomputed only when the access string actually changes.
        if (m_strAccess != value)
        {
          m_strAccess = value;
          Enabled = DriverControlManager.GetEnabled(
            m_strAccess, false);
          Visible = DriverControlManager.GetVisible(
            m_strAccess, m_blHideIfDisabled,
            m_blHideIfProtectedMode);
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
    Description("The control will get this tool tip from the driver")]
    public String ToolTipName
    {
      get { return m_strToolTipName; }
      set { m_strToolTipName = value; }
    }

    protected virtual void OnSettingChanged(
      SettingChangedEventArgs a_settingchangedeventargs)
    {
      if (a_settingchangedeventargs == null)
      {
        OsLog.WriteMessage("Null argument: a_settingchangedeventargs", 0);
        throw new ArgumentNullException();
      }

      // With no subscribers the change is dropped silently.
      if (SettingChanged != null)
      {
        SettingChanged(this, a_settingchangedeventargs);
      }
    }

    #endregion

    protected override void OnDropDownItemClicked(ToolStripItemClickedEventArgs a_toolstripitemclickedeventargs)
    {
      // may be different if this was embedded in an anchor toolstrip
      Control controlParent = m_controlParent;
      // Without an explicit parent the owning toolstrip's Parent is used; if both are null the
      // panel check is skipped.
      if (controlParent == null && this.Parent != null)
      {
        controlParent = this.Parent;
      }

      // do to the implementation of the anchored toolstrip in the driver
      // we may try to send this event and the driver may end up in some
      // bad state, so just discard things if the panel is enabled for now
      if (controlParent != null &&
        DriverFormBase.TransparentPanel.IsPanelEnabled(
        controlParent.TopLevelControl as Form))
        return;

      // The base call comes after the panel check, so ItemClicked subscribers never see clicks
      // discarded while the panel is enabled.
      base.OnDropDownItemClicked(a_toolstripitemclickedeventargs);

      // A null argument yields an empty value.
      String strValue = a_toolstripitemclickedeventargs == null ? "" :
        a_toolstripitemclickedeventargs.ClickedItem.Name;

      // only send a message if the value has changed
      if (m_strLast != strValue)
      {
        // m_strLast is not updated here, so clicking the same item again before the driver echoes
        // it through SetValue raises the event a second time.
        OnSettingChanged(new SettingChangedEventArgs(
          SettingName, strValue, SettingChangedEventArgs.ChangeType.Settings));
      }
    }
  }
}
