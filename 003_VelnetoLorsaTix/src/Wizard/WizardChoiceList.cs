/*
 * Holds an ordered set of wizard list entries (checkboxes, radio buttons or text and link rows)
 * together with each entry's default checked state, and hands them to a WizardListPanel for
 * display. Entries are added first, with their text, info and description strings taken from
 * WizardData resources, and then FillPanel draws them. Later calls find entries by the string form
 * of their name to read or reset the check state, change visibility or start the entry's command
 * as a process. The list of entries and the list of defaults are kept side by side, so the same
 * index refers to the same entry in both.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;

using System.ComponentModel;
using Velneto.LorsaTix.OS.Logging;

namespace Velneto.LorsaTix.Wizard
{
    // This file is for holding groups of checkboxes or radio button
    // it knows the text of the description and provides a easy method to get one string at a time.

    [ComVisibleAttribute(true)]
    public class WizardChoiceList
    {
        /// <summary>
        /// The stored control item is not used here except to be passed to WizardListPanel.Fill.
        /// </summary>
        public WizardChoiceList(WizardData.ControlItem controlItem = WizardData.ControlItem.Choice)
        {
            _controlItem = controlItem;
        }
        private WizardData.ControlItem _controlItem;
        /// <summary>
        /// Entries in the order they were added; lookups by name return the first entry whose Name
        /// matches, so a duplicate name hides any later entry.
        /// </summary>
        private List<WizardListPanel.WizardListPanelInfo> _list = new List<WizardListPanel.WizardListPanelInfo>();
        /// <summary>
        /// Default checked state for the entry at the same index in _list; every Add method appends
        /// to both lists so their counts stay equal.
        /// </summary>
        private List<bool> _defaultChecked = new List<bool>();

        /// <summary>
        /// Resource overload: the text, info and description all come from resourceName, with the
        /// name itself used as the text if no resource string exists.
        /// </summary>
        public void AddExecute(string resourceName, string command)
        {
            OsLog.WriteDebugMessage("   Execute: resourceName - " + resourceName);
            AddExecute(Text(resourceName), Info(resourceName), command, Description(resourceName));
        }

        public void AddExecute(string text, string info, string command, string description = null)
        {
            // The name is the entry's position at the time it is added, e.g. "3" for the fourth
            // entry; it can clash with an explicit name given to AddChoice or AddOption.
            int count = _list.Count;
            string name = count.ToString();
            OsLog.WriteDebugMessage("   Execute: name=" + name + ", text=" + text + ", command=" + command);
            WizardListPanel.WizardListItemType itemType = WizardListPanel.WizardListItemType.Text;
            // A row with a command is shown as a link, and Execute can later start that command; a
            // row with a null command is plain text.
            if (command != null)
            {
                itemType = WizardListPanel.WizardListItemType.TextLink;
            }
            _list.Add(new WizardListPanel.WizardListPanelInfo(itemType, name, text, info, command, description));
            // Execute rows count as checked by default, so CheckAllDefaults marks them checked.
            _defaultChecked.Add(true);
        }

        /// <summary>
        /// The name is the current count, so the first choice added to an empty list can be found
        /// later by 0 or "0".
        /// </summary>
        public void AddChoice(string resourceName, bool defaultCheck = true, bool enabled = true)
        {
            // it uses the count of items as the name of this item
            AddChoice(_list.Count, resourceName, defaultCheck, enabled);
        }

        public void AddChoice(object name, string resourceName, bool defaultCheck = true, bool enabled = true)
        {
            OsLog.WriteDebugMessage("   Choice: name=" + name.ToString()
                    + ", resourceName=" + resourceName
                    + ", selected=" + defaultCheck.ToString()
                    + ", enabled=" + enabled.ToString());
            // Both flags select the type; for example defaultCheck true and enabled false gives
            // CheckboxCheckedDisabled.
            WizardListPanel.WizardListItemType itemType;
            if (defaultCheck)
            {
                itemType = WizardListPanel.WizardListItemType.CheckboxChecked;
                if (!enabled)
                {
                    itemType = WizardListPanel.WizardListItemType.CheckboxCheckedDisabled;
                }
            }
            else
            {
                itemType = WizardListPanel.WizardListItemType.CheckboxUnchecked;
                if (!enabled)
                {
                    itemType = WizardListPanel.WizardListItemType.CheckboxUncheckedDisabled;
                }
            }
            _list.Add(new WizardListPanel.WizardListPanelInfo(itemType,
                                        name.ToString(),
                                        Text(resourceName),
                                        Info(resourceName),
                                        null,
                                        Description(resourceName)));
            _defaultChecked.Add(defaultCheck);
        }

        /// <summary>
        /// Uses the current count as the name and adds no postfix to the description key.
        /// </summary>
        public void AddOption(string resourceName, bool isDefault)
        {
            AddOption(_list.Count, resourceName, isDefault, "");
        }

        public void AddOption(object name, string resourceName, bool isDefault, string descriptionPostFix = "")
        {
            OsLog.WriteDebugMessage("   Option: name=" + name.ToString()
                    + ", resourceName=" + resourceName
                    + ", descriptionPostFix=" + descriptionPostFix);
            WizardListPanel.WizardListItemType itemType;
            // Only the option added last with isDefault true stays checked, because each new
            // default clears the default and the checked state of every entry added before it,
            // checkboxes and text rows included.
            if (isDefault)
            {
                itemType = WizardListPanel.WizardListItemType.RadiobuttonChecked;
                for (int i = 0; i < _defaultChecked.Count; ++i)
                {
                    _defaultChecked[i] = false;
                    _list[i].Checked = false;
                }
            }
            else
            {
                itemType = WizardListPanel.WizardListItemType.RadiobuttonUnchecked;
            }
            _list.Add(new WizardListPanel.WizardListPanelInfo(itemType,
                                        name.ToString(),
                                        Text(resourceName),
                                        Info(resourceName),
                                        null,
                                        Description(resourceName, descriptionPostFix)));
            _defaultChecked.Add(isDefault);
        }

        /// <summary>
        /// Entries added after this call do not appear on the panel until it is filled again;
        /// showSelected also asks the panel to show the selected item.
        /// </summary>
        public void FillPanel(WizardListPanel wizardListPanel, EventHandler commandEvent = null, bool showSelected = false)
        {
            wizardListPanel.Fill(_controlItem, _list, commandEvent);
            if (showSelected)
            {
                wizardListPanel.ShowSelectedItem();
            }
        }

        /// <summary>
        /// Passing true restores the entry's default rather than forcing it on, so an entry whose
        /// default is unchecked stays unchecked; passing false always unchecks it.
        /// </summary>
        public void CheckUsingDefault(object name, bool check)
        {
            for (int i = 0; i < _list.Count; ++i)
            {
                if (_list[i].Name == name.ToString())
                {
                    if (check)
                    {
                        _list[i].Checked = _defaultChecked[i];
                    }
                    else
                    {
                        _list[i].Checked = false;
                    }
                    OsLog.WriteDebugMessage("   check " + _list[i].Name + "=" + check.ToString());
                    return;
                }
            }
            OsLog.WriteDebugMessage(name.ToString() + " not found");
        }

        /// <summary>
        /// Resets every entry to the state it was given when added, including any change made by a
        /// later default option.
        /// </summary>
        public void CheckAllDefaults()
        {
            OsLog.WriteDebugMessage("   CheckAllDefaults");
            for (int i = 0; i < _list.Count; ++i)
            {
                _list[i].Checked = _defaultChecked[i];
            }
        }

        /// <summary>
        /// Returns false both for an unchecked entry and for a name that is not in the list; use
        /// InList to tell these apart.
        /// </summary>
        public bool IsChecked(object name)
        {
            foreach (WizardListPanel.WizardListPanelInfo o in _list)
            {
                if (o.Name == name.ToString())
                {
                    bool check = o.Checked;
                    OsLog.WriteDebugMessage("   IsChecked: " + o.Name + "=" + check.ToString());
                    return check;
                }
            }
            OsLog.WriteDebugMessage("   IsChecked: " + name.ToString() + " not found");
            return false;
        }

        public bool InList(object name)
        {
            foreach (WizardListPanel.WizardListPanelInfo o in _list)
            {
                if (o.Name == name.ToString())
                {
                    OsLog.WriteDebugMessage("   InList: " + o.Name + "=true");
                    return true;
                }
            }

            OsLog.WriteDebugMessage("   InList: " + name.ToString() + "=false");
            return false;
        }

        /// <summary>
        /// The error argument is a format string where {0} gets the entry's message text and {1}
        /// gets a code: -2 when the name is not found, -3 for a Win32 start failure and -1 for any
        /// other exception. An empty string means the process started or the user cancelled.
        /// </summary>
        public string Execute(object name, string error, bool wait = true)
        {
            int i = 0;
            for (; i < _list.Count; ++i)
            {
                if (_list[i].Name == name.ToString())
                {
                    break;
                }
            }

            // No entry matched, so there is no text for the message and "???" is used.
            if (i >= _list.Count)
            {
                OsLog.WriteMessage("   could not start process: NULL data");
                return string.Format(error, "???", -2);
            }
            OsLog.WriteDebugMessage("Execute item: " + _list[i].Name + "=" + _list[i].Command);

            // is there a program to run?
            Process p = new Process();
            // start info is the name of the process (which might be an IE document with http
            p.StartInfo = new System.Diagnostics.ProcessStartInfo(_list[i].Command, "");
        // The retry below jumps back here with new start info, so the same Process object is
        // started again.
        start:
            try
            {
                // Start returning false means no new process was created, so there is nothing to
                // wait for.
                if (p.Start() == false)
                {
                    OsLog.WriteMessage("   process was re-used: " + _list[i].Command);
                }
                else
                {
                    // When wait is true, the calling thread is blocked until the started process
                    // exits.
                    if (wait)
                    {
                        OsLog.WriteDebugMessage("   waiting for process to finish");
                        p.WaitForExit();
                        OsLog.WriteDebugMessage("   process is finish");
                    }
                }
            }
            catch (Win32Exception we)
            {
                if (we.NativeErrorCode == 1223)     // User Cancelled the dialog
                {
                    OsLog.WriteMessage("    user canceled starting the process: " + _list[i].Command + " " + we.Message);
                    return "";
                }
                // Off Windows no shell opens a document with its program, so the explorer is given it.
                if (!OS.OsCfg.IsWindows() && p.StartInfo.FileName != "explorer.exe")
                {
                    // The command is quoted so that a path with spaces reaches explorer.exe as one
                    // argument; the retry is not repeated because the file name is now
                    // explorer.exe.
                    p.StartInfo = new System.Diagnostics.ProcessStartInfo("explorer.exe", "\"" + _list[i].Command + "\"");
                    goto start;
                }
                OsLog.WriteMessage("    exception starting process: " + _list[i].Command + " (" + we.ErrorCode.ToString() + ") (" + we.NativeErrorCode.ToString() + ") " + we.Message);
                return string.Format(error, _list[i].TextForMessage, -3);
            }
            catch (Exception e)
            {
                OsLog.WriteMessage("    exception starting process: " + _list[i].Command + " " + e.Message + "\n\n" + e.StackTrace);
                return string.Format(error, _list[i].TextForMessage, -1);
            }
            // Only a started process holds a handle; the retry above reuses p, so it is disposed here.
            p.Dispose();
            return "";
        }

        /// <summary>
        /// An index outside 0 to Count - 1 gives an empty string instead of throwing.
        /// </summary>
        public string Name(int index)
        {
            if (index < 0 || index >= _list.Count)
            {
                return "";
            }
            return _list[index].Name;
        }

        /// <summary>
        /// Same bounds rule as Name; this returns the display text after any fallback to the
        /// resource name.
        /// </summary>
        public string Text(int index)
        {
            if (index < 0 || index >= _list.Count)
            {
                return "";
            }
            return _list[index].Text;
        }

        /// <summary>
        /// Only the first entry with a matching name is changed; a name that is not found is logged
        /// and nothing else happens.
        /// </summary>
        public void Visible(object name, bool visible)
        {
            foreach (WizardListPanel.WizardListPanelInfo li in _list)
            {
                if(li.Name == name.ToString())
                {
                    OsLog.WriteDebugMessage("   set Visible for " + li.Name + "=" + visible.ToString());
                    li.Visible = visible;
                    // special case - if this was the visible control and we are turning off visibility
                    // then we have to pick something else as the new selected item
                    if (!visible && li.WizardListItemType == WizardListPanel.WizardListItemType.RadiobuttonChecked)
                    {
                        bool found = false;
                        li.WizardListItemType = WizardListPanel.WizardListItemType.RadiobuttonUnchecked;
                        int i = 0;
                        // First choice is the first visible entry whose default is checked; if
                        // there is none, the first visible entry of any kind is used.
                        for (; i < _list.Count; ++i)
                        {
                            if (_list[i].Visible && _defaultChecked[i])
                            {
                                found = true;
                                break;
                            }
                        }
                        if (!found)
                        {
                            for (i = 0; i < _list.Count; ++i)
                            {
                                if (_list[i].Visible)
                                {
                                    found = true;
                                    break;
                                }
                            }
                        }
                        // If no entry is visible at all, nothing is selected in place of the
                        // hidden radio button.
                        if (found)
                        {
                            _list[i].Checked = true;
                            _list[i].WizardListItemType = WizardListPanel.WizardListItemType.RadiobuttonChecked;
                            OsLog.WriteDebugMessage("   was checked, so found checked: " + _list[i].Name);
                            return;
                        }
                        OsLog.WriteDebugMessage("   was checked, but found nothing else to pick");
                    }
                    return;
                }
            }
            OsLog.WriteDebugMessage("   Visible could not find " + name.ToString());
        }

        /// <summary>
        /// The count of entries added so far, which is also the name the next default-named entry
        /// will get.
        /// </summary>
        public int Count
        {
            get { return _list.Count; }
            set { }
        }

        /// <summary>
        /// If WizardData returns null for the key, the resource name itself is shown as the text.
        /// </summary>
        private string Text(string resourceName)
        {
            string text = WizardData.GetStringApp(resourceName);
            if (text == null)
            {
                text = resourceName;
            }
            return text;
        }

        /// <summary>
        /// The info key is the resource name with "Info" appended, e.g. "Foo" gives "FooInfo"; the
        /// result may be null.
        /// </summary>
        private string Info(string resourceName)
        {
            string text = WizardData.GetStringApp(resourceName + "Info");
            return text;
        }

        /// <summary>
        /// The key is the resource name, then "Desc", then the postfix, e.g. "Foo" with postfix "X"
        /// looks up "FooDescX".
        /// </summary>
        private string Description(string resourceName, string postfix = "")
        {
            string text = WizardData.GetStringApp(resourceName + "Desc" + postfix);
            return text;
        }
    }
}
