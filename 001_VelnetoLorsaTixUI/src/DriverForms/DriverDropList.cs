using System;
using System.ComponentModel;
using System.Collections;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using Velneto.LorsaTix.OS.Logging;
using Velneto.LorsaTix.OS;
using Velneto.LorsaTix.UI.XmlTaskInterface;

namespace Velneto.LorsaTix.UI.DriverForms
{
   /// <summary>
   /// A dropdown list that uses DriverControlValue items for it's options
   /// </summary>
   [ComVisible(true)]  // To allow use through ASP or any other non-CLR enabled app 
   public class DriverDropList : System.Windows.Forms.ComboBox, IDriverControlEnum, IDriverControlValue, IDriverControl
   {
      /// <summary>
      /// The name of the setting we are hooked onto in the driver
      /// </summary>
      private string m_strSettingName;
      /// <summary>
      /// Value of m_strAccess
      /// </summary>
      private string m_strAccess;
      /// <summary>
      /// Set if the control should be hidden if is not enabled in this driver
      /// </summary>
      private bool m_blHideIfDisabled;
      /// <summary>
      /// whether to hide the control when we're running in protected mode
      /// </summary>
      private bool m_blHideIfProtectedMode;
      /// <summary>
      /// prefix of the names of the controls to hide/show
      /// </summary>
      private string m_strHideShowControlPrefix;
      /// <summary>
      /// the controls that should be shown/hidden base on the values of this list
      /// </summary>
      private ArrayList m_arraylistHideShowControls;
      /// <summary>
      /// The current selection in the listbox
      /// </summary>
      private string m_strLast;
      /// <summary>
      /// set when the next selection change must be undone
      /// </summary>
      private bool m_blDeny;
      /// <summary>
      /// set while a key is held down
      /// </summary>
      private bool m_blKeyIsDown;
      /// <summary>
      /// set while the selection is being restored
      /// </summary>
      private bool m_blReseting;

      /// <summary>
      /// Initializes the dropdown list
      /// </summary>
      /// <remarks>
      /// This method initializes the list with the available enums.
      /// The enums available in the list are <b>only</b> the enums that are in the driver!
      /// This could lead to a discongruity between the values in your dropdown xml file and the actual
      /// driver. For instance, you copy and paste someone elses dropdown xml file to the driver you are
      ///  targeting to in hopes of getting what they are getting. It should be noted that you will only get
      ///  a few of the options they have:
      ///  i.e. If the xml file contains the items "Purple","Blue","Gree", and the driver supports
      /// only "Blue" and "Green" your combo box will have "Blue" and "Green" but not "Purle", and 
      ///  the first item automatically selected will be "Blue"...
      /// </remarks>
      /// <param name="a_enumitem">The enum item</param>
      public void Init(Velneto.LorsaTix.UI.XmlTaskInterface.EnumItem a_enumitem)
      {
         if (a_enumitem == null)
         {
            OsLog.WriteMessage("Null argument: a_enumitem", LogCategoriesInternal.UI);
            throw new ArgumentNullException();
         }
         // SettingName is compared to the Id here as a guard, because the manager may also pass
         // items that belong to other controls.
         if (a_enumitem.Id != SettingName)
         {
            OsLog.WriteDebugMessage("Value " + a_enumitem.Id + " is not for control " + Name, LogCategoriesInternal.UI);
            return;
         }
         if (a_enumitem.Options == null || a_enumitem.Options.Count == 0)
         {
            OsLog.WriteDebugMessage("No options reported for " + SettingName, LogCategoriesInternal.UI);
            // With no options the list is emptied. SetValue then refuses values while DataSource
            // is null.
            DataSource = null;
         }
         else
         {
            // DisplayMember and ValueMember are set before DataSource, so each option shows its
            // Text and SelectedValue returns its Value from the first selection on.
            this.DisplayMember = "Text";
            this.ValueMember = "Value";
            DataSource = a_enumitem.Options;
            MaxDropDownItems = Math.Min(a_enumitem.Options.Count, 100);
         }
         // Clearing the last value makes the next SetValue apply its selection even if the value
         // matches the one before the reload.
         m_strLast = null;

         if (String.IsNullOrEmpty(m_strHideShowControlPrefix))
         {
            return;
         }

         // Hide/show controls are siblings found through Parent, so a list not yet placed on a
         // form keeps its old hide/show list unchanged.
         if (Parent == null)
         {
            return;
         }

         if (m_arraylistHideShowControls != null)
         {
            m_arraylistHideShowControls.Clear();
         }
         else
         {
            m_arraylistHideShowControls = new ArrayList();
         }
         
         FindHideAndShowCotrols(Parent);
      }

      /// <summary>
      /// It will display the value selected if it exists in the list
      /// </summary>
      /// <param name="a_valueitem">the value item</param>
      /// <returns>true, if the value was applied</returns>
      public bool SetValue(Velneto.LorsaTix.UI.XmlTaskInterface.ValueItem a_valueitem)
      {
         if (a_valueitem == null)
         {
            OsLog.WriteMessage("Null argument: a_valueitem", LogCategoriesInternal.UI);
            throw new ArgumentNullException();
         }
         if (a_valueitem.Id != SettingName)
         {
            OsLog.WriteDebugMessage("Value " + a_valueitem.Id + " is not for control " + Name, LogCategoriesInternal.UI);
            return false;
         }
         if (DataSource == null)
         {
            OsLog.WriteDebugMessage("Unable to set value for " + SettingName + " because there are no options", LogCategoriesInternal.UI);
            return false;
         }

         // A denial left over from a mouse press must not cancel a selection coming from the
         // driver.
         m_blDeny = false;
         // Visibility is updated before the selection, using the driver's value, even when the
         // selection itself does not change.
         UpdateHideShowControls(a_valueitem.Value);

         string strSelect = a_valueitem.Value;
         if (m_strLast != strSelect)
         {
            // m_strLast is set before SelectedValue, so OnSelectedValueChanged sees no change and
            // raises no SettingChanged. A value missing from the options leaves the selection as
            // it is, but it is still recorded as last.
            m_strLast = strSelect;
            SelectedValue = strSelect;
         }
         return true;
      }

      /// <summary>
      /// The name of the setting we are hooked onto in the driver
      /// </summary>
      [Category("Driver")]
      [Description("The control will be mapped to this setting in the driver")]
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

      /// <summary>
      /// Set if the control should be hidden if is not enabled in this driver
      /// </summary>
      [Category("Driver")]
      [Description("Hide the control if the access from the driver is \"disabled\"?")]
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
      /// <summary>
      /// whether to hide the control when we're running in protected mode
      /// </summary>
      [Category("Driver")]
      [Description("Hide the control when running in \"Protected Mode\"?")]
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
      /// <summary>
      /// A comma delimited string when in the format of "prefix,specifichideshowvaluesforprefix" 
      ///  and when the dropdown selection changes, controls with names that begin with the prefix
      ///  will have their visibility determined based on the value for that control in the 
      ///  specifichideshowvaluesforprefix string.
      ///  For instance if we have label1_Lang1_1, label1_Lang2_2, label1_Lang3_3, and then 
      ///  set this property to "label1,Lang1,Lang2" then on and EnumChanged event for this dropdown,
      ///  label1_Lang1_1 and label1_Lang2_2 will be displayed and label1_Lang3_3 will not.
      /// </summary>
      [Category("Driver")]
      [Description("Name prefix for controls to hide/show when the selection in this dropdown is changed. See this property in DriverDropList.cs for info on how to name the controls.")]
      public string GartedorHideShowControlPrefix
      {
         get
         {
            return m_strHideShowControlPrefix;
         }
         set
         {
            // Invalid values that are set from the property grid will be
            // passed in as an empty string, change these to null for clarity
            if (value == "")
            {
               value = null;
            }
            m_strHideShowControlPrefix = value;
         }
      }

      /// <summary>
      /// This is the access the driver reported for the setting this control is mapped to.
      /// </summary>
      /// <remarks>
      /// Prior to setting this value, the SettingName must be defined.
      /// </remarks>
      [Category("Driver")]
      [Description("This is the access the driver reported for the setting this control is mapped to.")]
      [Browsable(false)]
      public string Access
      {
         get
         {
            return m_strAccess;
         }
         set
         {
            // Enabled and Visible are recomputed only when the access string actually changes.
            // HideIfDisabled and HideIfProtectedMode must therefore be set before Access to take
            // effect.
            if (m_strAccess != value)
            {
               m_strAccess = value;
               Enabled = DriverControlManager.GetEnabled(m_strAccess);
               Visible = DriverControlManager.GetVisible(m_strAccess, m_blHideIfDisabled, m_blHideIfProtectedMode);
            }
         }
      }
      /// <summary>
      /// Determines if anyone is listening for the event
      /// </summary>
      public bool HasSettingChangedEvent
      {
         get
         {
            return SettingChanged != null;
         }
      }

      /// <summary>
      /// constructor
      /// </summary>
      public DriverDropList()
      {
         // DropDownList allows picking only, so the user cannot type a value that is not among the
         // driver's options.
         DropDownStyle = ComboBoxStyle.DropDownList;
      }

      /// <summary>
      /// raises the SettingChanged event
      /// also fires the hideshow logic if it's switched on
      /// </summary>
      /// <param name="a_settingchangedeventargs">the args</param>
      protected virtual void OnSettingChanged(SettingChangedEventArgs a_settingchangedeventargs)
      {
         if (a_settingchangedeventargs == null)
         {
            OsLog.WriteMessage("Null argument: a_settingchangedeventargs", LogCategoriesInternal.UI);
            throw new ArgumentNullException();
         }
         if (SettingChanged != null)
         {
            // Listeners are notified before the visibility of hide/show controls is updated.
            SettingChanged(this, a_settingchangedeventargs);
         }
         UpdateHideShowControls(a_settingchangedeventargs.NewValue);
      }

      /// <summary>
      /// Overrides the base selectedindexchanged to make sure the index changes after the
      ///  selection has passed muster
      /// </summary>
      /// <param name="e">the event args</param>
      protected override void OnSelectedIndexChanged(System.EventArgs e)
      {
         // If a key is down and someone is trying to change the selected index
         //   we need to cancel the change
         if (m_blDeny || (m_blKeyIsDown && DriverFormBase.TransparentPanel.IsPanelEnabled(TopLevelControl as Form)))
         {
            // Restoring SelectedValue re-enters this handler. The flag stops that nested call from
            // restoring again, and the base event is never raised for a denied change.
            if (m_blReseting)
            {
               return;
            }
            m_blReseting = true;
            SelectedValue = m_strLast;
            m_blReseting = false;
            // The deny applies to one change only, so it is cleared after the first undo.
            if (m_blDeny)
            {
               m_blDeny = false;
            }
         }
         else
         {
            base.OnSelectedIndexChanged(e);
         }
      }

      /// <summary>
      /// Overrides the base selectedvaluechanged to make sure the selection changes after the
      ///  selection has passed muster
      /// </summary>
      /// <param name="a_eventargs">the event args</param>
      protected override void OnSelectedValueChanged(EventArgs a_eventargs)
      {
         // If a key is down and someone is trying to change the selected value
         //   we need to cancel the change
         if (m_blDeny || (m_blKeyIsDown && DriverFormBase.TransparentPanel.IsPanelEnabled(TopLevelControl as Form)))
         {
            if (m_blReseting)
            {
               return;
            }
            m_blReseting = true;
            SelectedValue = m_strLast;
            m_blReseting = false;
            // A denied change returns early, so it never reaches m_strLast or SettingChanged.
            return;
         }

         base.OnSelectedValueChanged(a_eventargs);
         if (SelectedValue == null)
         {
            return;
         }

         string strEnum = SelectedValue.ToString();
         // SettingChanged is raised only for a real change; reselecting the same value, or a
         // SetValue already recorded, raises nothing.
         if (m_strLast == strEnum)
         {
            return;
         }
         m_strLast = strEnum;
         OnSettingChanged(new SettingChangedEventArgs(SettingName, strEnum, SettingChangedEventArgs.ChangeType.Settings));
      }

      /// <summary>
      /// base override
      /// </summary>
      /// <param name="e">the event args</param>
      protected override void OnKeyDown(KeyEventArgs e)
      {
         m_blKeyIsDown = true;
         base.OnKeyDown(e);
      }

      /// <summary>
      /// base override
      /// </summary>
      /// <param name="e">the event args</param>
      protected override void OnKeyUp(KeyEventArgs e)
      {
         m_blKeyIsDown = false;
         base.OnKeyUp(e);
      }

      /// <summary>
      /// Overrides base. Denies the selection change if the control is disabled.
      /// </summary>
      /// <param name="e">the args</param>
      protected override void OnMouseDown(MouseEventArgs e)
      {
         // A click is denied while the transparent panel covers the form, or when the control is
         // visible but disabled. The next selection change is then undone.
         if (DriverFormBase.TransparentPanel.IsPanelEnabled(TopLevelControl as Form) || (Visible == true && Enabled == false))
         {
            m_blDeny = true;
         }
         base.OnMouseDown(e);
      }

      /// <summary>
      /// event that clients can register for in order to know when a setting in the associated
      ///   driver has changed.
      /// </summary>
      [Category("Driver")]
      [Description("This event will be raised when the value for this setting has changed.")]
      public event SettingChangedEventHandler SettingChanged;

      /// <summary>
      /// Iterates all as-yet-undiscovered controls in a control and stores the ones that should be shown/hidden
      /// </summary>
      /// <param name="a_controlcollection">the control list</param>
      private void FindHideAndShowCotrols(Control a_controlcollection)
      {
         if (a_controlcollection == null)
         {
            return;
         }

         foreach (Control control in a_controlcollection.Controls)
         {
            // Only direct children and those inside Panel, TableLayoutPanel or GroupBox are
            // searched. Controls nested in other container types are never found.
            if (IsHideShowControl(control.Name))
            {
               if (!m_arraylistHideShowControls.Contains(control))
               {
                  m_arraylistHideShowControls.Add(control);
               }
            }

            // Also search inside Panel, TableLayoutPanel and GroupBox containers
            if (control is Panel || control is TableLayoutPanel || control is GroupBox)
            {
               FindHideAndShowCotrols(control);
            }
         }
      }

      /// <summary>
      /// Checks to see if the control is one of the controls we should look at for showing/hiding.
      /// </summary>
      /// <param name="a_strControlName">The control being checked</param>
      /// <returns>True if we should be checking it</returns>
      private bool IsHideShowControl(string a_strControlName)
      {
         // Without a leading "*", a control matches when its name starts with prefix + "_". For
         // example, prefix "label1" matches "label1_Lang1_1".
         if (!GartedorHideShowControlPrefix.StartsWith("*"))
         {
            return a_strControlName.StartsWith(GartedorHideShowControlPrefix + "_");
         }
         // Check to see if the name before the EnumValue ends with what we have
         string[] strarray = a_strControlName.Split('_');
         // With "*", the name segment before the enum value must end with the rest of the prefix.
         // A leading "m_" shifts that segment one place, so "*Lbl" matches "m_resLbl_Blue".
         int ncheck = 1;
         if (a_strControlName.StartsWith("m_"))
         {
            ncheck = 2;
         }
         return strarray.Length > ncheck && strarray[ncheck - 1].EndsWith(GartedorHideShowControlPrefix.Substring(1));
      }

      /// <summary>
      /// Goes through the list of controls to hide/show, setting visibility depending on  the new enum
      /// </summary>
      /// <param name="a_strEnumValue">the new enum value</param>
      private void UpdateHideShowControls(string a_strEnumValue)
      {
         if (m_arraylistHideShowControls == null)
         {
            return;
         }

         // Every collected control is set visible or hidden on each change; none keeps its own
         // visibility.
         foreach (Control control in m_arraylistHideShowControls)
         {
            control.Visible = VisibleCheck(control.Name, a_strEnumValue);
         }
      }

      /// <summary>
      /// Checks the name of the control to see if it it should be visible, if the a_strEnumValue is selected
      /// </summary>
      /// <param name="a_strControlName">the name of the control, checks for the control's link to this dropdown</param>
      /// <param name="a_strEnumValue">the selected value for this dropdown</param>
      /// <returns>true, if the control should be visible</returns>
      private bool VisibleCheck(string a_strControlName, string a_strEnumValue)
      {
         if (!GartedorHideShowControlPrefix.StartsWith("*"))
         {
            // Without "*", the name must equal prefix_value exactly. For example, "label1_Lang1_1"
            // never equals "label1_Lang1", so this form suits names with no suffix.
            return a_strControlName == GartedorHideShowControlPrefix + "_" + a_strEnumValue;
         }
         // Check to see if any part of the name matches what we are looking for.
         string[] strarray = a_strControlName.Split('_');
         int i = 1;
         if (a_strControlName.StartsWith("m_"))
         {
            i = 2;
         }
         // With "*", any segment after the matched one can equal the value. For example,
         // "m_resLbl_Blue_Green" is shown for both "Blue" and "Green".
         for (; i < strarray.Length; i++)
         {
            if (strarray[i] == a_strEnumValue)
            {
               return true;
            }
         }
         return false;
      }
   }
}
