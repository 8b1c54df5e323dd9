/*
 * Plain label bound to the driver in two ways: SetLabel replaces its Text with the text of a
 * LabelItem, and the Access setter derives Enabled and Visible from the access string the driver
 * reports. The derivation goes through DriverControlManager and honours HideIfDisabled and
 * HideIfProtectedMode. The label sends nothing back, so HasSettingChangedEvent is always false.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.Runtime.InteropServices;
using Velneto.LorsaTix.OS.Logging;
using Velneto.LorsaTix.UI.XmlTaskInterface;

namespace Velneto.LorsaTix.UI.DriverForms
{
	[System.Runtime.InteropServices.ComVisible(true)]
	public class DriverLabel : System.Windows.Forms.Label, IDriverControlLabel, IDriverControl
	{
    // This value of this property controls what will be mapped to this control
    private string m_strSettingName = null;
    // The driver reports what capabilities are relevant to this setting
    private string m_strAccess = null;
    // Hide the control if the driver reports it as disabled?
    private bool m_blHideIfDisabled = false;
    // Should we hide this control in protected mode
    private bool m_blHideIfProtectedMode = false;
    // This value of this property controls the label this control will get
    private string m_strLabelName = null;

    public void SetLabel(LabelItem a_labelitem)
    {
      // A null item is logged verbosely and thrown as ArgumentNullException; any non-null item's
      // Text is applied as is, without being checked against LabelName.
      if(a_labelitem == null)
      {
        OsLog.WriteMessage("Null argument: a_labelitem",
                           OsLog.LOG_VERBOSE);
        throw new System.ArgumentNullException();
      }

      Text = a_labelitem.Text;
    }

    [System.ComponentModel.Category("Driver")]
    [System.ComponentModel.Description("The control will get this label from the driver")]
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

    [System.ComponentModel.Category("Driver")]
    [System.ComponentModel.Description("The control's access will be mapped to this setting in the driver")]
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
        // Only a different access string triggers recomputation, so both hide flags must already
        // be set when Access is assigned; repeating the same value leaves Enabled and Visible as
        // they are.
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
        // A label never reports setting changes and declares no SettingChanged event to subscribe
        // to.
        return false;
      }
    }
	}
}
