using System;
using System.Collections.Generic;
using System.Collections;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using Velneto.LorsaTix.OS.Logging;
using Velneto.LorsaTix.OS;

using Velneto.LorsaTix.Wizard;
namespace Velneto.LorsaTix.UI.DriverForms
{
    /// <summary>
   /// Managed the DriverControl objects
   /// </summary>
   [ComVisible(true)]  // To allow use through ASP or any other non-CLR enabled app 
   public class DriverControlManager
   {
      /// <summary>
      /// list of setting names
      /// </summary>
      private List<string> m_listSettingNameValue = new List<string>();
      /// <summary>
      /// list of lists of driver controls
      /// </summary>
      private List<List<IDriverControlValue> > m_listListDriverControlValue = new List<List<IDriverControlValue>>();

      /// <summary>
      /// list of label names
      /// </summary>
      private List<string> m_listLabelName = new List<string>();
      /// <summary>
      /// list of lists of driver controls
      /// </summary>
      private List<List<IDriverControlLabel> > m_listListDriverControlLabel = new List<List<IDriverControlLabel>>();

      /// <summary>
      /// list of label names
      /// </summary>
      /// <remarks>
      /// In this case, it's "roots" since the actual names are e.g. "pvbuttontext_xxx"
      /// </remarks>
      private List<string> m_listLabelNameRange = new List<string>();
      /// <summary>
      /// list of lists of driver controls
      /// </summary>
      private List<List<IDriverControlLabelRange> > m_listListDriverControlLabelRange = new List<List<IDriverControlLabelRange>>();

      /// <summary>
      /// list of tooltip names
      /// </summary>
      private List<string> m_listLabelNameToolTip = new List<string>();
      /// <summary>
      /// list of lists of driver controls
      /// </summary>
      private List<List<IDriverControlToolTip> > m_listListDriverControlToolTipCtrl = new List<List<IDriverControlToolTip>>();
      /// <summary>
      /// list of lists of driver control ToolTips
      /// </summary>
      private List<List<IDriverControlToolTip> > m_listListDriverControlToolTipItem = new List<List<IDriverControlToolTip>>();

      /// <summary>
      /// arraylist of Driver Controls that implement IDriverControl
      /// </summary>
      private System.Collections.ArrayList m_arraylistControls;
      /// <summary>
      /// arraylist of Driver Controls that implement IDriverControlMultiple
      /// </summary>
      private System.Collections.ArrayList m_arraylistMultipleControls;
      /// <summary>
      /// arraylist of Driver Controls that implement IDriverControlEnum
      /// </summary>
      private System.Collections.ArrayList m_arraylistEnumControls;
      /// <summary>
      /// arraylist of Driver Controls that implement IDriverControlMultipleEnum
      /// </summary>
      private System.Collections.ArrayList m_arraylistMultipleEnumControls;
      /// <summary>
      /// arraylist of Driver Controls that implement IDriverControlRange
      /// </summary>
      private System.Collections.ArrayList m_arraylistRangeControls;
      /// <summary>
      /// arraylist of Driver Controls that implement IDriverControlMultipleRange
      /// </summary>
      private System.Collections.ArrayList m_arraylistMultipleRangeControls;
      /// <summary>
      /// arraylist of Driver Controls that implement IDriverControlMultipleValue
      /// </summary>
      private System.Collections.ArrayList m_arraylistMultipleValueControls;
      /// <summary>
      /// arraylist of Driver Controls that implement IDriverControlMultipleLabel
      /// </summary>
      private System.Collections.ArrayList m_arraylistMultipleLabelControls;
      /// <summary>
      /// arraylist of Driver Controls that implement IDriverControlWindows
      /// </summary>
      private System.Collections.ArrayList m_arraylistWindowsControls;
      /// <summary>
      /// arraylist of Driver Controls that implement IDriverRtl
      /// </summary>
      private System.Collections.ArrayList m_arraylistRtlControls;

      /// <summary>
      /// our ToolTip object
      /// </summary>
      private ToolTip m_tooltip;

      /// <summary>
      /// default constructor
      /// </summary>
      public DriverControlManager()
      {
         m_arraylistControls = new System.Collections.ArrayList();
         m_arraylistMultipleControls = new System.Collections.ArrayList();
         m_arraylistEnumControls = new System.Collections.ArrayList();
         m_arraylistMultipleEnumControls = new System.Collections.ArrayList();
         m_arraylistRangeControls = new System.Collections.ArrayList();
         m_arraylistMultipleRangeControls = new System.Collections.ArrayList();
         m_arraylistMultipleValueControls = new System.Collections.ArrayList();
         m_arraylistMultipleLabelControls = new System.Collections.ArrayList();
         m_arraylistWindowsControls = new System.Collections.ArrayList();
         m_arraylistRtlControls = new System.Collections.ArrayList();
      }

      /// <summary>
      /// Find all the IDriverControl (and IDriverControlMultiple) objects in the recieving form
      /// </summary>
      /// <param name="a_form">the form</param>
      public void DiscoverControls(Form a_form)
      {
         // DiscoverControls must run before any Set* call, because the Set* methods only reach
         // controls already sorted into the lists here. Each call adds to the lists without
         // clearing them, so running it twice on the same form registers every control twice.
         if (a_form == null)
         {
            OsLog.WriteMessage("Null argument: a_form", LogCategoriesInternal.UI);
            throw new ArgumentNullException();
         }
         // The form is walked recursively. One object can implement several driver interfaces, so
         // it can land in several lists at once.
         AddDriverControls(a_form);
      }

      /// <summary>
      /// Pass on the ranges to the contained IDriverControlRanges
      /// </summary>
      /// <param name="a_accessitem">the AccessItem</param>
      public void SetAccesses(Velneto.LorsaTix.UI.XmlTaskInterface.AccessItem a_accessitem)
      {
         if (a_accessitem == null)
         {
            OsLog.WriteMessage("Null argument: a_accessitem", LogCategoriesInternal.UI);
            throw new ArgumentNullException();
         }
         // Every control whose SettingName matches gets the access, so several controls can share
         // one setting. The match is ordinal and case-sensitive.
         foreach (IDriverControl driverControl in m_arraylistControls)
         {
            if (driverControl.SettingName == a_accessitem.Id)
            {
               driverControl.Access = a_accessitem.Access;
            }
         }
         // check the multiples...
         foreach (IDriverControlMultiple driverControl in m_arraylistMultipleControls)
         {
            // A multiple-setting control gets the whole AccessItem so it can tell which of its
            // settings the access is for.
            if (driverControl.SettingNames.Contains(a_accessitem.Id))
            {
               driverControl.SetAccess(a_accessitem);
            }
         }
      }

      /// <summary>
      /// Pass on the options to the contained IDriverControlEnums
      /// </summary>
      /// <param name="a_enumitem">the enum item</param>
      public void SetEnums(Velneto.LorsaTix.UI.XmlTaskInterface.EnumItem a_enumitem)
      {
         if (a_enumitem == null)
         {
            OsLog.WriteMessage("Null argument: a_enumitem", LogCategoriesInternal.UI);
            throw new ArgumentNullException();
         }
         // This is a linear scan on every call. Only controls with a non-empty SettingName are in
         // this list, so an item with an empty Id never reaches a single-setting control.
         foreach (IDriverControlEnum driverControlEnum in m_arraylistEnumControls)
         {
            if (driverControlEnum.SettingName == a_enumitem.Id)
            {
               driverControlEnum.Init(a_enumitem);
            }
         }
         // check the multiples...
         foreach (IDriverControlMultipleEnum driverControl in m_arraylistMultipleEnumControls)
         {
            if (driverControl.SettingNames.Contains(a_enumitem.Id))
            {
               driverControl.Init(a_enumitem);
            }
         }
      }


      /// <summary>
      /// Pass on the labels to the contained IDriverControlLabels
      /// </summary>
      /// <param name="a_listLabelItems">a collection of LabelItems</param>
      public void SetLabels(List<Velneto.LorsaTix.UI.XmlTaskInterface.LabelItem> a_listLabelItems)
      {
         if (a_listLabelItems == null)
         {
            OsLog.WriteMessage("Null argument: a_labelitem", LogCategoriesInternal.UI);
            throw new ArgumentNullException();
         }

         // Each label item can reach plain labels and tooltips in the same pass. Range labels are
         // tried only when neither of those matched.
         foreach (Velneto.LorsaTix.UI.XmlTaskInterface.LabelItem labelItem in a_listLabelItems)
         {
            bool blLabelSet = false;

            int nIndex = m_listLabelName.IndexOf(labelItem.Id);
            if (nIndex >= 0)
            {
               // m_listLabelName and m_listListDriverControlLabel are parallel lists. An index in
               // one names the group in the other, so both must always grow together.
               foreach (IDriverControlLabel control in m_listListDriverControlLabel[nIndex])
               {
                  control.SetLabel(labelItem);
               }
               blLabelSet = true;
            }

            nIndex = m_listLabelNameToolTip.IndexOf(labelItem.Id);
            if (nIndex >= 0)
            {
               // Tooltips on Controls need the shared ToolTip object. If it was never assigned,
               // they are silently skipped, while ToolStripItems still get their text, since they
               // carry their own ToolTipText.
               if (m_tooltip != null)
               {
                  foreach (IDriverControlToolTip control in m_listListDriverControlToolTipCtrl[nIndex])
                  {
                     // The cast holds because AddDriverControls files only Control instances into
                     // the Ctrl list.
                     m_tooltip.SetToolTip((Control)control, labelItem.Text);
                  }
               }
               foreach (IDriverControlToolTip control in m_listListDriverControlToolTipItem[nIndex])
               {
                  ((ToolStripItem)control).ToolTipText = labelItem.Text;
               }
               blLabelSet = true;
            }

            // A range label is matched by root, so "pvbuttontext_5" reaches controls registered
            // under "pvbuttontext". Every root that is a prefix gets the label, and an Id without
            // an underscore never matches.
            if (!blLabelSet && (labelItem.Id.Contains("_")))
            {
               for (nIndex = 0; nIndex < m_listLabelNameRange.Count; ++nIndex)
               {
                  if (labelItem.Id.StartsWith(m_listLabelNameRange[nIndex] + "_"))
                  {
                     foreach (IDriverControlLabelRange control in m_listListDriverControlLabelRange[nIndex])
                     {
                        control.SetLabel(labelItem);
                     }
                  }
               }
            }
         }
      }

      /// <summary>
      /// Pass on the range to the contained IDriverControlRanges
      /// </summary>
      /// <param name="a_rangeitem">the range item</param>
      public void SetRanges(Velneto.LorsaTix.UI.XmlTaskInterface.RangeItem a_rangeitem)
      {
         // Unlike the other Set* methods, a null range item is only logged and ignored; nothing is
         // thrown.
         if (a_rangeitem == null)
         {
            OsLog.WriteMessage("Null argument: a_rangeitem", LogCategoriesInternal.UI);
            return;
         }
         foreach (IDriverControlRange driverControl in m_arraylistRangeControls)
         {
            if (driverControl.SettingName == a_rangeitem.Id)
            {
               driverControl.Init(a_rangeitem);
            }
         }
         // check the multiples...
         foreach (IDriverControlMultipleRange driverControl in m_arraylistMultipleRangeControls)
         {
            if (driverControl.SettingNames.Contains(a_rangeitem.Id))
            {
               driverControl.Init(a_rangeitem);
            }
         }
      }

      /// <summary>
      /// Pass on the RTL settings to the contained IDriverRtl
      /// </summary>
      /// <param name="a_blRtl">Whether the form is RTL or not</param>
      public void SetRtl(bool a_blRtl)
      {
         foreach (IDriverRtl driverControl in m_arraylistRtlControls)
         {
            driverControl.IsRtl = a_blRtl;
         }
      }

      /// <summary>
      /// Passes on the values to the contained IDriverControlValues
      /// </summary>
      /// <param name="a_valueitem">the value item</param>
      /// <returns>true, if all forms returned successfully, otherwise false</returns>
      public bool SetValues(Velneto.LorsaTix.UI.XmlTaskInterface.ValueItem a_valueitem)
      {
         // The result is the AND of all single-setting controls, so it is false if any of them
         // refused the value. Multiple-value controls do not affect it.
         bool blRetVal = true;
         if (a_valueitem == null)
         {
            OsLog.WriteMessage("Null argument: a_valueitem", LogCategoriesInternal.UI);
            throw new ArgumentNullException();
         }
         // Value controls are grouped by setting name during discovery, so this is one index
         // lookup rather than a scan of every control.
         int nIndex = m_listSettingNameValue.IndexOf(a_valueitem.Id);
         if (nIndex >= 0)
         {
            foreach (IDriverControlValue driverControl in m_listListDriverControlValue[nIndex])
            {
               blRetVal &= driverControl.SetValue(a_valueitem);
            }
         }

         foreach (IDriverControlMultipleValue driverControl in m_arraylistMultipleValueControls)
         {
            if (driverControl.SettingNames.Contains(a_valueitem.Id))
            {
               // The return value is discarded, so a failure here is never reported to the caller.
               driverControl.SetValue(a_valueitem);
            }
         }
         return blRetVal;
      }

      /// <summary>
      /// Passes on the options to the contained IDriverControlWindows
      /// </summary>
      /// <param name="a_listWindows">the options</param>
      /// <param name="a_strSettingName">name of the setting, defaults to "windowtag"</param>
      public void SetWindows(List<Velneto.LorsaTix.UI.XmlTaskInterface.Window> a_listWindows, string a_strSettingName = "windowtag")
      {
         if (a_listWindows == null)
         {
            OsLog.WriteMessage("Null argument: a_arraylistWindows", LogCategoriesInternal.UI);
            throw new ArgumentNullException();
         }
         // Every windows control gets the same list and setting name; there is no filtering by
         // setting.
         foreach (IDriverControlWindows driverControl in m_arraylistWindowsControls)
         {
            driverControl.Init(a_strSettingName, a_listWindows);
         }
      }

      /// <summary>
      /// Recursively discovers the IDriverControl, IDriverControlMultiple, 
      ///   .. and IDriverRtl controls and adds them to their arraylist
      /// </summary>
      /// <param name="a_object">the object that may itself contain other objects</param>
      private void AddDriverControls(object a_object)
      {
         if (a_object == null)
         {
            OsLog.WriteMessage("Null argument: a_object", LogCategoriesInternal.UI);
            throw new ArgumentNullException();
         }

         Control control = a_object as Control;
         if (control != null)
         {
            if (control.Controls != null)
            {
               // Children are visited before the control itself, so nested driver controls are
               // registered before their containers.
               foreach (Control obj in control.Controls)
               {
                  AddDriverControls(obj);
               }
            }

            ContextMenuStrip contextmenustrip = control.ContextMenuStrip;
            if (contextmenustrip != null)
            {
               // A ContextMenuStrip is not in the Controls collection, so it has to be reached
               // through this property, or its items would never be found.
               AddDriverControls(contextmenustrip);
            }
         }

         ToolStrip toolStrip = a_object as ToolStrip;
         if (toolStrip != null && !(a_object is ContextMenuStrip))
         {
            // ToolStripItems are not Controls, so menu and toolbar items are walked through Items
            // instead.
            foreach (ToolStripItem item in toolStrip.Items)
            {
               AddDriverControls(item);
            }
         }
         // A ContextMenuStrip is also a ToolStrip, but the branch above skips it, so its items
         // are walked here only once.
         if (a_object is ContextMenuStrip)
         {
            ContextMenuStrip contextmenustrip = a_object as ContextMenuStrip;
            foreach (object obj in contextmenustrip.Items)
            {
               AddDriverControls(obj);
            }
         }

         // Controls with no setting name are left out, so unmapped controls on the form never
         // receive driver data.
         if ((a_object is IDriverControl) && !String.IsNullOrEmpty((a_object as IDriverControl).SettingName))
         {
            m_arraylistControls.Add(a_object);
         }
         if ((a_object is IDriverControlMultiple) && (a_object as IDriverControlMultiple).SettingNames != null)
         {
            m_arraylistMultipleControls.Add(a_object);
         }
         if ((a_object is IDriverControlEnum) && !String.IsNullOrEmpty((a_object as IDriverControlEnum).SettingName))
         {
            m_arraylistEnumControls.Add(a_object);
         }
         if ((a_object is IDriverControlMultipleEnum) && (a_object as IDriverControlMultipleEnum).SettingNames != null)
         {
            m_arraylistMultipleEnumControls.Add(a_object);
         }
         if ((a_object is IDriverControlRange) && !String.IsNullOrEmpty((a_object as IDriverControlRange).SettingName))
         {
            m_arraylistRangeControls.Add(a_object);
         }
         if ((a_object is IDriverControlMultipleRange) && (a_object as IDriverControlMultipleRange).SettingNames != null)
         {
            m_arraylistMultipleRangeControls.Add(a_object);
         }
         if ((a_object is IDriverControlValue))
         {
            IDriverControlValue controlvalue = (a_object as IDriverControlValue);
            if (!String.IsNullOrEmpty(controlvalue.SettingName))
            {
               // Find or create the group for this setting. A new name appends to both parallel
               // lists in step, which keeps their indices aligned.
               int nIndex = m_listSettingNameValue.IndexOf(controlvalue.SettingName);
               if (nIndex >= 0)
               {
                  m_listListDriverControlValue[nIndex].Add(controlvalue);
               }
               else
               {
                  m_listSettingNameValue.Add(controlvalue.SettingName);
                  List<IDriverControlValue> listValues = new List<IDriverControlValue>();
                  listValues.Add(controlvalue);
                  m_listListDriverControlValue.Add(listValues);
               }
            }
         }
         if ((a_object is IDriverControlMultipleValue) && (a_object as IDriverControlMultipleValue).SettingNames != null)
         {
            m_arraylistMultipleValueControls.Add(a_object);
         }
         if ((a_object is IDriverControlLabel))
         {
            IDriverControlLabel controlvalue = (a_object as IDriverControlLabel);
            if (!String.IsNullOrEmpty(controlvalue.LabelName))
            {
               int nIndex = m_listLabelName.IndexOf(controlvalue.LabelName);
               if (nIndex >= 0)
               {
                  m_listListDriverControlLabel[nIndex].Add(controlvalue);
               }
               else
               {
                  m_listLabelName.Add(controlvalue.LabelName);
                  List<IDriverControlLabel> listValues = new List<IDriverControlLabel>();
                  listValues.Add(controlvalue);
                  m_listListDriverControlLabel.Add(listValues);
               }
            }
         }
         if ((a_object is IDriverControlLabelRange))
         {
            IDriverControlLabelRange controlvalue = (a_object as IDriverControlLabelRange);
            if (!String.IsNullOrEmpty(controlvalue.LabelName))
            {
               int nIndex = m_listLabelNameRange.IndexOf(controlvalue.LabelName);
               if (nIndex >= 0)
               {
                  m_listListDriverControlLabelRange[nIndex].Add(controlvalue);
               }
               else
               {
                  m_listLabelNameRange.Add(controlvalue.LabelName);
                  List<IDriverControlLabelRange> listValues = new List<IDriverControlLabelRange>();
                  listValues.Add(controlvalue);
                  m_listListDriverControlLabelRange.Add(listValues);
               }
            }
         }
         if ((a_object is IDriverControlWindows))
         {
            m_arraylistWindowsControls.Add(a_object);
         }
         if ((a_object is IDriverControlToolTip))
         {
            IDriverControlToolTip controlvalue = (a_object as IDriverControlToolTip);
            if (!String.IsNullOrEmpty(controlvalue.ToolTipName))
            {
               // Tooltip names keep two parallel groups, one for Controls and one for
               // ToolStripItems. A new name always appends to both, even when one stays empty, so
               // an index is valid in both lists.
               int nIndex = m_listLabelNameToolTip.IndexOf(controlvalue.ToolTipName);
               if (nIndex >= 0)
               {
                  if (controlvalue is Control)
                  {
                     m_listListDriverControlToolTipCtrl[nIndex].Add(controlvalue);
                  }
                  else if (controlvalue is ToolStripItem)
                  {
                     m_listListDriverControlToolTipItem[nIndex].Add(controlvalue);
                  }
               }
               else
               {
                  m_listLabelNameToolTip.Add(controlvalue.ToolTipName);
                  List<IDriverControlToolTip> listValues = new List<IDriverControlToolTip>();
                  if (controlvalue is Control)
                  {
                     listValues.Add(controlvalue);
                  }
                  m_listListDriverControlToolTipCtrl.Add(listValues);
                  listValues = new List<IDriverControlToolTip>();
                  if (controlvalue is ToolStripItem)
                  {
                     listValues.Add(controlvalue);
                  }
                  m_listListDriverControlToolTipItem.Add(listValues);
               }
            }
         }
         if ((a_object is IDriverRtl))
         {
            m_arraylistRtlControls.Add(a_object);
         }
      }

      /// <summary>
      /// Checks whether an access value can be considered to be enabled
      /// </summary>
      /// <param name="a_strAccess">the access string</param>
      /// <param name="a_blUseEnabledIfDisabled">Show enabled if access is disabled? Used for the HideIfDisabled property.</param>
      /// <returns>true, if "enabled" or "readwrite"</returns>
      public static bool GetEnabled(string a_strAccess, bool a_blUseEnabledIfDisabled = false)
      {
         // Access strings are compared exactly and case-sensitively. For example, "ReadWrite" is
         // treated as unrecognized and gives false.
         bool blRetVal = false;

         // "enabled" or "readwrite" map to true
         if (a_strAccess == "enabled" || a_strAccess == "readwrite")
         {
            blRetVal = true;
         }
         // "disabled" maps to a_blUseEnabledIfDisabled
         else if (a_strAccess == "disabled")
         {
            // A "disabled" setting stays enabled only when the caller asks for it, which lets a
            // HideIfDisabled control remain usable while shown.
            blRetVal = (a_blUseEnabledIfDisabled) ? true : false;
         }
         // "undefined," "readonly" and "hidden" map to false
         else if (a_strAccess == "undefined" || a_strAccess == "hidden" || a_strAccess == "readonly")
         {
            blRetVal = false;
         }
         // any unrecognized values map to false
         else
         {
            // blank or null values in a case where the driver has a blank access value, i.e. not applicable
            if (String.IsNullOrEmpty(a_strAccess))
            {
               OsLog.WriteDebugMessage("Unrecognized Access: " + ((a_strAccess == null) ? "null" : a_strAccess), LogCategoriesInternal.UI);
            }
               //not blank or null, so log it
            else
            {
               OsLog.WriteMessage("Unrecognized Access: " + a_strAccess, LogCategoriesInternal.UI);
            }
            blRetVal = false;
         }

         return blRetVal;
      }

      /// <summary>
      /// Checks whether an access value can be considered to be visible
      /// </summary>
      /// <param name="a_strAccess">the access string</param>
      /// <param name="a_blHideIfDisabled">whether to hide the control when the access is "disabled"</param>
      /// <param name="a_blHideIfProtectedMode">whether to hide the control when we're running in protected mode</param>
      /// <returns>true, if enabled or readwrite</returns>
      public static bool GetVisible(string a_strAccess, bool a_blHideIfDisabled, bool a_blHideIfProtectedMode)
      {
         bool blRetVal = false;

         // In protected mode (integrity at MediumRestricted or lower) the control is hidden
         // whatever the access says. This is checked first, so it overrides every access value.
         if (a_blHideIfProtectedMode && OsCfg.GetProcessIntegrity() <= ProcessIntegrityLevel.MediumRestricted)
         {
            return false;
         }

         // "readonly" is visible but, through GetEnabled, not enabled, so read-only settings show
         // as greyed out.
         if (a_strAccess == "disabled")
         {
            blRetVal = ((a_blHideIfDisabled) ? false : true);
         }
         else if (a_strAccess == "enabled" || a_strAccess == "readwrite" || a_strAccess == "readonly")
         {
            blRetVal = true;
         }
         else if (a_strAccess == "undefined" || a_strAccess == "hidden")
         {
            blRetVal = false;
         }
         else
         {
            // A null access gives false with no log entry at all, and an empty one only goes to
            // the debug log.
            if (a_strAccess == "")
            {
               OsLog.WriteDebugMessage("Unrecognized Access: " + a_strAccess, LogCategoriesInternal.UI);
            }
            else if (a_strAccess != null)
            {
               OsLog.WriteMessage("Unrecognized Access: " + a_strAccess, LogCategoriesInternal.UI);
            }
            blRetVal = false;
         }

         return blRetVal;
      }

      /// <summary>
      /// Returns a list of labels that are currently mapped to controls
      /// </summary>
      public List<string> MappedLabels
      {
         get
         {
            List<string> retval = new List<string>();

            // Names are appended from three lists, so a name used by a plain label and a tooltip
            // appears twice.
            retval.AddRange(m_listLabelName);
            retval.AddRange(m_listLabelNameRange);
            retval.AddRange(m_listLabelNameToolTip);

            return retval;
         }
      }

      /// <summary>
      /// Returns a list of settings currently mapped in the controls
      /// </summary>
      public List<List<string>> MappedSettings
      {
         get
         {
            List<string> retvalx = new List<string>();
            List<string> retvalui = new List<string>();
            // Settings are split by the "ui_" prefix into driver settings (index 0) and UI-only
            // settings (index 1), each without duplicates.
            foreach (IDriverControl control in m_arraylistControls)
            {
               if (!control.SettingName.StartsWith("ui_"))
               {
                  if (!retvalx.Contains(control.SettingName))
                  {
                     retvalx.Add(control.SettingName);
                  }
               }
               else
               {
                  if (!retvalui.Contains(control.SettingName))
                  {
                     retvalui.Add(control.SettingName);
                  }
               }
            }
            foreach (IDriverControlMultiple control in m_arraylistMultipleControls)
            {
               foreach (string strSetting in control.SettingNames)
               {
                  if (string.IsNullOrEmpty(strSetting))
                  {
                     OsLog.WriteDebugMessage("DriverControl not mapped to setting: " + control.ToString(), LogCategoriesInternal.UI);
                  }
                  else if (!strSetting.StartsWith("ui_"))
                  {
                     if (!retvalx.Contains(strSetting))
                     {
                        retvalx.Add(strSetting);
                     }
                  }
                  else
                  {
                     if (!retvalui.Contains(strSetting))
                     {
                        retvalui.Add(strSetting);
                     }
                  }
               }
            }
            List < List<string> >retval = new List<List<string>>();
            retval.Add(retvalx);
            retval.Add(retvalui);
            return retval;
         }
      }

      /// <summary>
      /// Our ToolTip object
      /// </summary>
      public ToolTip ToolTip
      {
         get
         {
            return m_tooltip;
         }
         set
         {
            m_tooltip = value; 
         }
      }
   }
}
