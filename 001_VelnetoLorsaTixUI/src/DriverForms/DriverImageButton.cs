using System;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Drawing2D;
using System.ComponentModel;
using System.Runtime.InteropServices;
using Velneto.LorsaTix.OS.Logging;
using Velneto.LorsaTix.UI.XmlTaskInterface;


namespace Velneto.LorsaTix.UI.DriverForms
{
  [System.Runtime.InteropServices.ComVisible(true)]
  public class DriverImageButton : ImageButton,
                                   IDriverControl,
                                   IDriverControlToolTip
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
    private string m_strToolTipName = null;
    // This property holds the DriverImageButton that is being copied from (for the parent update control)
    private DriverImageButton m_driverimagebuttonBase;
    // This property is set when the DPI has been setup (otherwise don't compute Dpi)
    private bool m_blDpiInit = false;
    // This property is TO keep track of the Velneto unique name for this control
    private string m_strKdsUniqueName = null;
    
    public DriverImageButton()
    {
    }

    /// <summary>
    /// Builds a copy of the button placed inside controlParent. A null source leaves a default
    /// button. The location is the sum of Location values along the source's parent chain minus the
    /// same sum along the new parent's chain. For example, a source at (10,5) in a group at
    /// (100,50) gives (110,55); placed under a panel at (100,40) this becomes (10,15).
    /// </summary>
    public DriverImageButton(DriverImageButton driverimagebutton,
                             Control controlParent)
    {
      if(null == driverimagebutton)
        return;
      
      //get the new button location
      Point point = driverimagebutton.Location;

      if(null != controlParent)
      {
        int iScreenX=0;
        int iScreenY=0;
        Control control = driverimagebutton;
        for(;null != control;control=control.Parent)
        {
          iScreenX+=control.Location.X;
          iScreenY+=control.Location.Y;
        }
        control = controlParent;
        for(;null != control;control=control.Parent)
        {
          iScreenX-=control.Location.X;
          iScreenY-=control.Location.Y;
        }
        point = new Point(iScreenX,
                          iScreenY);
      }

      //update the DpiInit to true to avoid doing dpi calculations while in the OnLayout call
      m_blDpiInit = true;

      Anchor = driverimagebutton.Anchor;
      Image = driverimagebutton.Image;
      ImageDisabled = driverimagebutton.ImageDisabled;
      ImageDown = driverimagebutton.ImageDown;
      ImageOver = driverimagebutton.ImageOver;
      ImageUp = driverimagebutton.ImageUp;
      KdsImageName = driverimagebutton.KdsImageName;
      Location = point;
      Name = driverimagebutton.Name;
      Size = driverimagebutton.Size;
      TabIndex = driverimagebutton.TabIndex;
      UseVisualStyleBackColor = driverimagebutton.UseVisualStyleBackColor;
      m_driverimagebuttonBase = driverimagebutton;
      // The click handler is hooked before Access is copied, and every click on the copy is passed
      // on to the source button.
      this.Click += new EventHandler(DriverImageButton_Click);
      // HideIfDisabled and HideIfProtectedMode are copied before Access, so Access uses the
      // source's values.
      HideIfDisabled = driverimagebutton.HideIfDisabled;
      HideIfProtectedMode = driverimagebutton.HideIfProtectedMode;
      Access = driverimagebutton.Access;
      SettingName = driverimagebutton.SettingName;
      ToolTipName = driverimagebutton.ToolTipName;
    }

    protected override void OnClick(EventArgs e)
    {
      //ignore clicks while the transparent panel is up
      if(DriverFormBase.TransparentPanel.IsPanelEnabled(TopLevelControl as Form))
      {
        return;
      }
      // A click on a disabled but visible button is dropped.
      if (!Enabled && Visible) { return; } // bug 1125221
      base.OnClick(e);
    }

    //sets the images dpi this instance of the control is running on the first
    //call without Design Mode (IDE/Visual Studio)
    protected override void OnLayout(LayoutEventArgs e)
    {
      // Scaling for DPI is done once, on the first layout outside the designer. Layout passes that
      // DpiAware says to skip do not use up that one-time pass.
      if(m_blDpiInit || DesignMode || DpiAware.SkipOnLayout(e))
      {
        base.OnLayout(e);
        return;
      }
      m_blDpiInit = true;
      Image = DpiAware.ConvertImage(Image,
                                    this, // needed for dpi calc
                                    KdsImageName);
      // Every state image is made from its own earlier value, so each state keeps its own graphic.
      ImageDisabled = DpiAware.ConvertImage(ImageDisabled,
                                            this, // needed for dpi calc
                                            KdsImageName);
      ImageDown = DpiAware.ConvertImage(ImageDown,
                                        this, // needed for dpi calc
                                        KdsImageName);
      ImageOver = DpiAware.ConvertImage(ImageOver,
                                        this, // needed for dpi calc
                                        KdsImageName);
      ImageUp = DpiAware.ConvertImage(ImageUp,
                                      this, // needed for dpi calc
                                      KdsImageName);
      base.OnLayout(e);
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
        return false;
      }
    }

    [System.ComponentModel.Category("Driver")]
    [System.ComponentModel.Description("The control will get this tool tip from the driver")]
    public string ToolTipName
    {
      get
      {
        return m_strToolTipName;
      }
      set
      {
        m_strToolTipName = value;
      }
    }

    [System.ComponentModel.Category("Driver")]
    [System.ComponentModel.Description("Unique name for the graphic used (e.g. About or Help). Set to null if ImageDisabled/Down/Over/Up are set and any of them do not match Image.")]
    public string KdsImageName
    {
      get
      {
        return m_strKdsUniqueName;
      }
      set
      {
        m_strKdsUniqueName = value;
      }
    }

    //This function is so that the object pointer gets called to make sure all events
    //are duplicated to this instance of the control identically on the other platform
    //We want the event to fire on the other control (e.g. base class - making the controls act as one)
    private void DriverImageButton_Click(object a_objectSender,
                                         EventArgs a_eventargs)
    {
      // Runs the source button's OnClick, which fires its Click handlers. If this copy had no
      // source, this would throw NullReferenceException.
      m_driverimagebuttonBase.OnClick(a_eventargs);
    }
  }
}
