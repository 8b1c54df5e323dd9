using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.Runtime.InteropServices;
using Velneto.LorsaTix.OS.Logging;
using Velneto.LorsaTix.UI.XmlTaskInterface;

using Velneto.LorsaTix.Wizard;
namespace Velneto.LorsaTix.UI.DriverForms
{
  /// <summary>
  /// Group box tied to one driver setting that can follow a child panel or group box (KdsPanel or
  /// KdsGroupbox) and shrink to that child's bottom edge, or hide, when the child is hidden or has
  /// no height.
  /// </summary>
  [System.Runtime.InteropServices.ComVisible(true)]
  public class DriverGroupBox : System.Windows.Forms.GroupBox,
                                IDriverControlLabel,
                                IDriverControl,
                                IDriverRtl
  {
    // This value of this property controls what will be mapped to this control
    private string m_strSettingName = null;
    // The driver reports what capabilities are relevant to this setting
    private string m_strAccess = null;
    // Hide the control if the driver reports it as disabled?
    private bool m_blHideIfDisabled = false;
    // Should we hide this control in protected mode
    private bool m_blHideIfProtectedMode = false;
    // When KdsPanel/KdsGroup is visible with no height, the default is to
    // hide the entire group. This flag is used to force the groupbox to
    // stay visible.
    private bool m_blKdsPanelGroupOverrideHiding = false;
    // This value of this property controls the label this control will get
    private string m_strLabelName = null;
    // Helper for code that moves/resizes this control (and children)
    private bool m_blInVisibleChanged = false;
    // allows the groupbox to scrool using KdsPanel (this is a container control that holds the control(s).
    private Panel m_panel;
    // allow the groupbox to scroll using KdsGroup (this can act as a parent to hold other controls)
    private GroupBox m_groupbox;
    // allows us to know when the event was added and can be removed in dispose
    private bool m_blEventHandler = false;
    // This boolean holds the RTL information for the form.
    private bool m_blRtl = false;

    // Helper for code that moves/resizes this control (and children)
    private bool m_blGotPanelSizeChanged = true;

    /// <summary>
    /// Replaces the caption with the driver's label text. A null item is logged and then rejected
    /// with ArgumentNullException.
    /// </summary>
    public void SetLabel(LabelItem a_labelitem)
    {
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
    [System.ComponentModel.Description("When KdsPanel/KdsGroup is visible with no height, the default is to hide the entire group. Set to true to force the groupbox to stay visible.")]
    public bool KdsPanelGroupOverrideHiding
    {
      get
      {
        return m_blKdsPanelGroupOverrideHiding;
      }
      set
      {
        m_blKdsPanelGroupOverrideHiding = value;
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
          // Enabled and Visible are recomputed only when the access string really changes, so
          // setting the same value again leaves any manual Enabled or Visible change in place.
          Enabled = DriverControlManager.GetEnabled(m_strAccess,
                                                    false);
          // HideIfDisabled and HideIfProtectedMode are read only at this point, so they must be
          // set before Access for them to have any effect.
          Visible = DriverControlManager.GetVisible(m_strAccess,
                                                    m_blHideIfDisabled,
                                                    m_blHideIfProtectedMode);
        }
      }
    }

    //Dispose()
    //because we added an EventHandler to VisibleChanged, remove the event when the dispose happens
    protected override void Dispose(bool disposing)
    {
      //if we're forced from the garbage collection, Dispose() event wont get called, but the event will
      //have been removed by GC, so only remove the event if (disposing = true)
      if (disposing && m_blEventHandler)
      {
        // The flag is cleared first so a second Dispose call does not try to unhook the handlers
        // again.
        m_blEventHandler = false;

        //only one will have an assignment due to prev. setters
        //(e.g. can't be associated with both groupbox/panel so just because statements are if)
        if (m_panel != null)
        {
          m_panel.VisibleChanged -= new System.EventHandler(m_panel_VisibleChanged);
          m_panel.SizeChanged -= new System.EventHandler(m_panel_SizeChanged);
        }
        if (m_groupbox != null)
        {
          m_groupbox.VisibleChanged -= new System.EventHandler(m_panel_VisibleChanged);
          m_groupbox.SizeChanged -= new System.EventHandler(m_panel_SizeChanged);
        }
        // This handler was hooked together with the child handlers, so it is removed under the
        // same flag.
        this.VisibleChanged -= new System.EventHandler(this_VisibleChanged);
      }
      base.Dispose(disposing);
    }

    //set the "glue" between driver group box and the encapsulated panel (e.g. make it KdsPanel)
    //when the panel's visible changes to false, set the groupboxes height to 0
    [System.ComponentModel.Category("Driver")]
    [System.ComponentModel.Description("The groupbox will re-size itself based on the visibility/size of this panel. Can't be set if KdsGroupbox is set.")]
    public Panel KdsPanel
    {
      get
      {
        return m_panel;
      }
      set
      {
        //if KdsGroupbox panel is being set, make sure to set the KdsGroupbox to null - since only one glue control
        // will be used at a time, otherwise, when object is dispose - multiple
        // events will get removed
        if (null != value && null != KdsGroupbox)
        {
          // Going through the KdsGroupbox setter unhooks the old group box's handlers. Clearing
          // only the field would leave them attached, and they would keep resizing this control.
          KdsGroupbox = null;
        }
       
        //if panel already exists and the eventhandler was set, then remove it
        if (m_panel != null && m_blEventHandler)
        {
          m_blEventHandler = false;
          m_panel.VisibleChanged -= new System.EventHandler(m_panel_VisibleChanged);
          m_panel.SizeChanged -= new System.EventHandler(m_panel_SizeChanged);
          // Removing this control's own VisibleChanged handler here keeps it from being added
          // twice when the panel is replaced.
          this.VisibleChanged -= new System.EventHandler(this_VisibleChanged);
        }
        // Assigning null only detaches the panel. UpdateSize then returns early because it has no
        // child to follow.
        m_panel = value;

        // add the eventhandler if m_panel is not null
        if (m_panel != null)
        {
          m_panel.SizeChanged += new System.EventHandler(m_panel_SizeChanged);
          m_panel.VisibleChanged += new System.EventHandler(m_panel_VisibleChanged);
          m_blEventHandler = true;
          this.VisibleChanged += new System.EventHandler(this_VisibleChanged); //added in May 2009 - fixed StandardUI not updating groupbox when hide subwidth is set to false in drivers
        }
      }
    }

    //set the "glue" between driver group box and the encapsulated groupbox (e.g. make it KdsGroup)
    //when the panel's visible changes to false, set the groupboxes height to 0
    [System.ComponentModel.Category("Driver")]
    [System.ComponentModel.Description("The groupbox will re-size itself based on the visibility/size of this groupbox. Can't be set if KdsPanel is set.")]
    public GroupBox KdsGroupbox
    {
      get
      {
        return m_groupbox;
      }
      set
      {
        //if KdsPanel is being set, make sure to set the KdsPanel to null - since only one glue control
        // will be used at a time, otherwise, when object is dispose - multiple
        // events will get removed
        if (null != value && null != KdsPanel)
        {
          // This is the mirror of KdsPanel: only one child is followed at a time, so setting a
          // group box clears any panel first.
          KdsPanel = null;
        }

        // if groupbox already exists and the EventHandler already set, then remove it
        if (m_groupbox != null && m_blEventHandler)
        {
          m_blEventHandler = false;
          m_groupbox.VisibleChanged -= new System.EventHandler(m_panel_VisibleChanged);
          m_groupbox.SizeChanged -= new System.EventHandler(m_panel_SizeChanged);
          // This handler is unhooked for the same reason as in KdsPanel, so it is never added
          // twice.
          this.VisibleChanged -= new System.EventHandler(this_VisibleChanged);
        }
        m_groupbox = value;

        // if new groupbox isn't null, then add the event handler
        if (m_groupbox != null)
        {
          m_groupbox.SizeChanged += new System.EventHandler(m_panel_SizeChanged);
          m_groupbox.VisibleChanged += new System.EventHandler(m_panel_VisibleChanged);
          m_blEventHandler = true;
          this.VisibleChanged += new System.EventHandler(this_VisibleChanged); //added in May 2009 - fixed StandardUI not updating groupbox when hide subwidth is set to false in drivers
        }
      }
    }


    /// <summary>
    /// A panel's height changed (or width) - now see if the groupbox should change
    /// </summary>
    /// <param name="a_object"></param>
    /// <param name="a_eventargs"></param>
    private void m_panel_SizeChanged(object a_object,
                                     System.EventArgs a_eventargs)
    {
      // The flag records that the child really resized. UpdateSize checks it before it forces an
      // empty table layout child down to zero height.
      m_blGotPanelSizeChanged = true;
      UpdateSize(false);
    }

    /// <summary>
    ///  A panel's visibility changed to visible or invisible - now see if the groupbox should change
    /// </summary>
    /// <param name="a_object"></param>
    /// <param name="a_eventargs"></param>
    private void m_panel_VisibleChanged(object a_object,
                                        System.EventArgs a_eventargs)
    {
      UpdateSize(false);
    }

    /// <summary>
    /// Runs when this group box's own visibility changes. The flag handling makes sure only the
    /// outermost call clears and then restores m_blGotPanelSizeChanged, so nested VisibleChanged
    /// events raised by UpdateSize cannot reset it midway.
    /// </summary>
    private void this_VisibleChanged(object a_object,
                                     System.EventArgs a_eventargs)
    {
      bool blInVisibleChangedOld = m_blInVisibleChanged;
      if(!blInVisibleChangedOld)
      {
        m_blInVisibleChanged=true;
        m_blGotPanelSizeChanged = false;
      }
      // The check-only pass never hides this control itself, so this handler cannot switch off the
      // visibility that just triggered it.
      UpdateSize(true);
      if(!blInVisibleChangedOld)
      {
        m_blGotPanelSizeChanged = true;
        m_blInVisibleChanged=false;
      }
    }

    /// <summary>
    /// Fits this control's height to the followed child. If the child is hidden, height becomes the
    /// child's Top. If the child has height 0 and no override is set, the box hides unless in
    /// check-only mode. Otherwise height becomes the child's Bottom plus Margin.Bottom. For
    /// example, a child with Bottom 120 and a bottom margin of 3 gives a height of 123.
    /// </summary>
    private void UpdateSize(bool a_blCheckOnly)
    {
      DriverScrollPanel containerControl = null;
      Control controlChild = null;
      TableLayoutPanel tablelayoutpanelChild = null;
      TableLayoutPanel tablelayoutpanelParent = null;

      if (null != m_panel)
      {
        controlChild = m_panel;
        tablelayoutpanelChild = m_panel as TableLayoutPanel;
      }
      else if (null != m_groupbox)
      {
        controlChild = m_groupbox;
      }
      else
      {
        return;
      }

      //save new scroll panel/table layout panel object
      if(null != Parent && Parent is TableLayoutPanel)
      {
        tablelayoutpanelParent = this.Parent as TableLayoutPanel;
        // A scroll panel is looked up only in the layout TableLayoutPanel inside
        // DriverScrollPanel. With any other parent chain no scrolling is done.
        if(null != Parent.Parent && Parent.Parent is DriverScrollPanel)
        {
          containerControl = Parent.Parent as DriverScrollPanel;
        }
      }

      // if glue control is not visible, set the heigth to the top of the control, then update
      // the scroll panel
      if(!controlChild.Visible)
      {
        this.Height = controlChild.Top;
        //force an update - otherwise scroll panel min height will be out of date
        if(null != tablelayoutpanelParent && null != containerControl)
        {
          {
            if(tablelayoutpanelParent.Visible)
            {

              // The scroll panel is refreshed before its height is read, so the comparison below
              // uses current values.
              containerControl.Update();
              // When the table now ends more than 10 pixels above the scroll panel's bottom edge,
              // the view is moved back to the top.
              if(tablelayoutpanelParent.Bottom<containerControl.Height-10)
              {
                containerControl.ScrollTopIntoView();
              }
            }
          }
        }
        return;
      }
      //update the this groupboxes height to panel height if this groupbox isn't NOT supposed to get hidden
      // and the encapsulated control is size height 0
      if (0 == controlChild.Height && false == m_blKdsPanelGroupOverrideHiding)
      {
        if(!a_blCheckOnly)
        {
          // Hiding is skipped when this is called from this control's own VisibleChanged, which
          // avoids a feedback loop. The height is still set to 0.
          this.Visible = false;
        }
        this.Height = 0;
        return;
      }

      //if the two heights are (already equal) dont change the height because we don't need to
      if (this.Height == controlChild.Bottom + this.Margin.Bottom)
      {
        return;
      }

      //otherwise, update the new height
      this.Height = controlChild.Bottom + this.Margin.Bottom;
      if(a_blCheckOnly)
      {
        // This runs only during this control's own visibility change when the child did not
        // resize. A table layout child with no visible named children is collapsed to 0, which
        // makes the group box hide on the next size event.
        if(null != tablelayoutpanelChild && false == m_blGotPanelSizeChanged && !ChildrenVisible(controlChild))
        {
          m_blGotPanelSizeChanged = true;
          controlChild.Height = 0;
        }
      }
      else if(null != containerControl)
      {
        containerControl.Update();
        if(this.Bottom > containerControl.Height)
        {
          // The group box is scrolled into view only when its bottom falls below the visible
          // height of the scroll panel.
          containerControl.ScrollGroupBoxIntoView(this);
        }
      }
    }

    /// <summary>
    /// Tests whether any child controls are visible
    /// </summary>
    /// <param name="a_controlContainer">Panel or Table layout control whose children are to be tested</param>
    /// <returns>True if Children are visible</returns>
    private static bool ChildrenVisible(Control a_controlContainer)
    {
      // A null or hidden container counts as having visible children, so that case never leads to
      // collapsing.
      if(a_controlContainer==null || !a_controlContainer.Visible)
      {
        return true;
      }
      foreach(Control controlChild in a_controlContainer.Controls)
      {
        // An unnamed child counts as visible, so only named children that are hidden can make the
        // container count as empty.
        if(null == controlChild || String.IsNullOrEmpty(controlChild.Name) || controlChild.Visible)
        {
          return true;
        }
      }
      return false;
    }

    /// <summary>
    /// Each real change flips the whole control and its children. Setting the same value again does
    /// nothing, so the flips stay in step with the flag.
    /// </summary>
    public bool IsRtl
    {
      // Note: this property is not save-able and set-able through the drivers
      // and so PC cleanups are not needed here.
      get { return m_blRtl; }
      set
      {
        // if the value is in fact new and it's different from the previous
        // value. I will do the need changes to the control accordingly.
        if (value != m_blRtl)
        {
          // save the value received for the new Rtl value.
          m_blRtl = value;
          // flip this entire control and all its inner controls; flipping again
          // restores the original layout
          RtlHelper.FlipControl(this, true);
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
  }
}
