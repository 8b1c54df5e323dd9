/*
 * Builds a vertical, scrollable list of wizard choices from a caller-supplied list of item
 * descriptions and reports clicks back to the caller. Fill clears the old rows, then calls Add
 * once per visible item. Add builds one row panel, picks the control for the item's type, and
 * stores that control in the item's Control property. The click handlers find the item by the
 * clicked control's Name. They update the item's state and call the handler given to Fill, passing
 * the item Name as sender. The item list is shared state: Clear sets it to null, and Fill replaces
 * it before the handlers read it again.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Velneto.LorsaTix.Wizard.Properties;
using Velneto.LorsaTix.OS.Logging;
using System.Drawing;
using System.Runtime.InteropServices;

namespace Velneto.LorsaTix.Wizard
{
    [ComVisible(true)]
    public class WizardListPanel : TableLayoutPanel
    {
        /// <summary>
        /// Each checkbox kind encodes both the checked state and the enabled state, so one value
        /// sets both when Add builds the control. Add treats any value without a case of its own as
        /// CheckboxUnchecked.
        /// </summary>
        public enum WizardListItemType
        {
            CheckboxUnchecked,
            CheckboxChecked,
            CheckboxIndeterminate,
            CheckboxUncheckedDisabled,
            CheckboxCheckedDisabled,
            TextLink,
            Text,
            RadiobuttonUnchecked,
            RadiobuttonChecked
        };

        /// <summary>
        /// Describes one list row. Name is the key that the click handlers, SetCheckState and
        /// SetEnabled search for, and it is the sender passed to the command handler. Control is
        /// filled in by Add.
        /// </summary>
        public class WizardListPanelInfo
        {
            public WizardListPanelInfo(WizardListItemType wizardListItemType,
                                                string name, string text, string info, string command,
                                                string description = null)
            {
                WizardListItemType = wizardListItemType;
                Name = name;
                Text = text;
                Info = info;
                Command = command;
                Description = description;
                // Control stays null until Add builds a control for the item. Add also sets it
                // back to null when the item is not visible.
                Control = null;
                Visible = true;
            }

            #region Properties
            /// <summary>
            /// Indeterminate and checked-disabled checkboxes count as checked here, as does a
            /// checked radio button. Text and link items always read as false.
            /// </summary>
            public bool Checked
            {
                get
                {
                    switch (WizardListItemType)
                    {
                        case WizardListItemType.CheckboxChecked:
                        case WizardListItemType.CheckboxIndeterminate:
                        case WizardListItemType.CheckboxCheckedDisabled:
                        case WizardListItemType.RadiobuttonChecked:
                            return true;

                        default:
                            return false;
                    }
                }

                // The setter moves between paired kinds, so a radio item stays a radio item. Text
                // and TextLink have no case, so assigning to them changes nothing. This lets
                // radioButton_Click assign to every item in the list without altering text rows.
                set
                {
                    switch (WizardListItemType)
                    {
                        case WizardListItemType.CheckboxUnchecked:
                            if (value)
                                WizardListItemType = WizardListItemType.CheckboxChecked;
                            break;
                        case WizardListItemType.CheckboxChecked:
                            if (!value)
                                WizardListItemType = WizardListItemType.CheckboxUnchecked;
                            break;
                        // An indeterminate checkbox resolves to checked or unchecked on any
                        // assignment, so it never keeps the indeterminate state after being set.
                        case WizardListItemType.CheckboxIndeterminate:
                            if (value)
                                WizardListItemType = WizardListItemType.CheckboxChecked;
                            else
                                WizardListItemType = WizardListItemType.CheckboxUnchecked;
                            break;
                        case WizardListItemType.CheckboxUncheckedDisabled:
                            if (value)
                                WizardListItemType = WizardListItemType.CheckboxCheckedDisabled;
                            break;
                        case WizardListItemType.CheckboxCheckedDisabled:
                            if (!value)
                                WizardListItemType = WizardListItemType.CheckboxUncheckedDisabled;
                            break;
                        case WizardListItemType.RadiobuttonUnchecked:
                            if (value)
                                WizardListItemType = WizardListItemType.RadiobuttonChecked;
                            break;
                        case WizardListItemType.RadiobuttonChecked:
                            if (!value)
                                WizardListItemType = WizardListItemType.RadiobuttonUnchecked;
                            break;
                    }
                }
            }
            public WizardListItemType WizardListItemType { get; set; }
            public string Name { get; set; }
            public string Text { get; set; }
            public string Info { get; set; }
            public string Command { get; set; }
            public string Description { get; set; }
            public Control Control { get; set; }
            public bool Visible { get; set; }
            /// <summary>
            /// Strips single ampersands, which mark mnemonic keys, and turns doubled ones into a
            /// literal ampersand. For example, "Save &amp;&amp; E&amp;xit" becomes "Save keepamp
            /// E&amp;xit", then "Save keepamp Exit", then "Save &amp; Exit".
            /// </summary>
            public string TextForMessage
            {
                get
                {
                    string s = Text.Replace("&&", "keepamp");
                    s = s.Replace("&", "");
                    s = s.Replace("keepamp", "&");
                    return s;
                }
            }
            #endregion
        }

        /// <summary>
        /// Makes the one-time sizing in Fill run only on the first call, so that refilling the list
        /// does not widen the panel again.
        /// </summary>
        private bool _initialized;
        private List<WizardListPanelInfo> _wizardListPanelInfoList = new List<WizardListPanelInfo>();
        /// <summary>
        /// Set by Fill, and called by the click handlers with the item Name as sender and
        /// EventArgs.Empty.
        /// </summary>
        private event EventHandler _eventHandler;

        #region Constructors
        public WizardListPanel()
        {
        }
        #endregion


        #region Methods
        /// <summary>
        /// Rebuilds the whole list from wizardListPanelInfoList. The caller's list is stored by
        /// reference, so the Checked changes that clicks make are visible to the caller through the
        /// same objects. The command handler is replaced only after all rows exist.
        /// </summary>
        public void Fill(WizardData.ControlItem controlItem, List<WizardListPanelInfo> wizardListPanelInfoList, EventHandler commandEvent = null)
        {
            OsLog.WriteDebugMessage("   fill list panel");
            if (!_initialized)
            {
                _initialized = true;
                BackColor = WizardData.GetBackColor(controlItem);
                RowCount = 0;
                // Widens the panel by the scroll bar width plus 2 and pads the right side by the
                // scroll bar width. Add subtracts the same amount again, so each row keeps the
                // panel's original width and the scroll bar has room.
                Width = Width + SystemInformation.VerticalScrollBarWidth + 2;
                Padding = new Padding(0, 0, SystemInformation.VerticalScrollBarWidth, 0);
            }
            // Clear disposes the previous rows and sets the stored list to null. The new list is
            // assigned on the next line, before any handler can run.
            Clear();
            _wizardListPanelInfoList = wizardListPanelInfoList;

            // If the list contains at least one text or link item, anyText makes Add indent
            // checkbox and radio rows by 4 pixels. Text rows themselves are never indented.
            bool anyText = false;
            foreach (WizardListPanelInfo wizardListPanelInfo in _wizardListPanelInfoList)
            {
                if (wizardListPanelInfo.WizardListItemType == WizardListItemType.Text ||
                    wizardListPanelInfo.WizardListItemType == WizardListItemType.TextLink)
                {
                    anyText = true;
                    break;
                }
            }
            string lst = "";
            foreach (WizardListPanelInfo wizardListPanelInfo in _wizardListPanelInfoList)
            {
                // Add returns false for hidden items, so the debug list names only the rows
                // actually shown, each with its type after any change Add made.
                if (Add(controlItem, wizardListPanelInfo, anyText))
                    lst += " " + wizardListPanelInfo.Name + "(" + wizardListPanelInfo.WizardListItemType.ToString() + ")";
            }
            OsLog.WriteDebugMessage(">>>Fill: " + lst);

            // Passing no commandEvent clears the previous handler. Clicks then still update item
            // state but notify no one.
            _eventHandler = null;
            if (commandEvent != null)
                _eventHandler = new EventHandler(commandEvent.Invoke);
        }

        /// <summary>
        /// Scrolls to the first item in list order that is a checked checkbox, a checked-disabled
        /// checkbox or a checked radio button. Indeterminate checkboxes are not considered, and
        /// later checked items are only logged.
        /// </summary>
        public void ShowSelectedItem()
        {
            OsLog.WriteDebugMessage("   scroll selected list panel item into view");
            Control control = null;
            foreach (WizardListPanelInfo wizardListPanelInfo in _wizardListPanelInfoList)
            {
                switch (wizardListPanelInfo.WizardListItemType)
                {
                    case WizardListItemType.CheckboxChecked:
                    case WizardListItemType.CheckboxCheckedDisabled:
                        if (control == null)
                        {
                            control = wizardListPanelInfo.Control;
                            OsLog.WriteDebugMessage("   checkbox selected: " + wizardListPanelInfo.Name);
                        }
                        else
                            OsLog.WriteDebugMessage("   another checkbox selected: " + wizardListPanelInfo.Name);
                        break;

                    case WizardListItemType.RadiobuttonChecked:
                        if (control == null)
                        {
                            control = wizardListPanelInfo.Control;
                            OsLog.WriteDebugMessage("   radiobutton selected: " + wizardListPanelInfo.Name);
                        }
                        else
                            OsLog.WriteDebugMessage("   another radiobutton selected: " + wizardListPanelInfo.Name);
                        break;
                }
            }
            // Nothing is scrolled when no item matched, or when every matching item was hidden and
            // so has a null Control.
            if (control == null)
            {
                OsLog.WriteDebugMessage("   nothing selected, so nothing scrolled");
                return;
            }
            OsLog.WriteDebugMessage("   scroll control");
            this.ScrollControlIntoView(control);
        }

        /// <summary>
        /// Acts on the first item whose Name matches. A hidden item has a null Control, which fails
        /// the type check, so it is logged as unsupported. Only the control changes here; the
        /// item's WizardListItemType is left as it was.
        /// </summary>
        public void SetCheckState(string name, CheckState checkState)
        {
            for (int i = 0; i < _wizardListPanelInfoList.Count; i++)
            {
                if (_wizardListPanelInfoList[i].Name != name)
                    continue;

                if (!(_wizardListPanelInfoList[i].Control is WizardListPanelBaseControl))
                {
                    OsLog.WriteDebugMessage(name + "not a supported control");
                    return;
                }
                (_wizardListPanelInfoList[i].Control as WizardListPanelBaseControl).CheckState = checkState;
                OsLog.WriteDebugMessage(name + ", checkstate=" + checkState.ToString());
                return;
            }
            OsLog.WriteDebugMessage(name.ToString() + " not found");
        }

        /// <summary>
        /// Looks up the item the same way as SetCheckState. It changes only the control's Enabled
        /// state, not the disabled checkbox kinds stored in the item.
        /// </summary>
        public void SetEnabled(string name, bool enabled)
        {
            for (int i = 0; i < _wizardListPanelInfoList.Count; i++)
            {
                if (_wizardListPanelInfoList[i].Name != name)
                    continue;

                if (!(_wizardListPanelInfoList[i].Control is WizardListPanelBaseControl))
                {
                    OsLog.WriteDebugMessage(name + "not a supported control");
                    return;
                }
                (_wizardListPanelInfoList[i].Control as WizardListPanelBaseControl).Enabled = enabled;
                OsLog.WriteDebugMessage(name + ", enabled=" + enabled.ToString());
                return;
            }
            OsLog.WriteDebugMessage(name.ToString() + " not found");
        }

        /// <summary>
        /// Builds one row: an auto-sizing Panel holding the item's control and an optional info
        /// button. The row is appended as a new auto-sized table row. Returns false without adding
        /// anything when the item is hidden.
        /// </summary>
        private bool Add(WizardData.ControlItem controlItem, WizardListPanelInfo wizardListPanelInfo, bool anyText)
        {
            bool isCheckBox = false;
            bool isRadioButton = false;
            bool wizardListPanelInfoChecked = false;
            CheckState checkState = CheckState.Unchecked;
            OsLog.WriteDebugMessage("   add item: name=" + wizardListPanelInfo.Name + " type: " + wizardListPanelInfo.WizardListItemType.ToString());
            if (!wizardListPanelInfo.Visible)
            {
                OsLog.WriteDebugMessage("   not visible, so do not add");
                wizardListPanelInfo.Control = null;
                return false;
            }
            // Layout is suspended while the row is built and is resumed with a layout pass at the
            // end of the method.
            this.SuspendLayout();

            int textIndent = anyText ? 4 : 0;
            Boolean enabled;
            switch (wizardListPanelInfo.WizardListItemType)
            {
                // Any type without its own case is built as an enabled, unchecked checkbox.
                default:
                case WizardListItemType.CheckboxUnchecked:
                    isCheckBox = true;
                    wizardListPanelInfoChecked = false;
                    enabled = true;
                    checkState = CheckState.Unchecked;
                    break;

                case WizardListItemType.CheckboxChecked:
                    isCheckBox = true;
                    wizardListPanelInfoChecked = true;
                    enabled = true;
                    checkState = CheckState.Checked;
                    break;

                case WizardListItemType.CheckboxIndeterminate:
                    isCheckBox = true;
                    wizardListPanelInfoChecked = true;
                    enabled = true;
                    checkState = CheckState.Indeterminate;
                    break;

                case WizardListItemType.CheckboxUncheckedDisabled:
                    isCheckBox = true;
                    wizardListPanelInfoChecked = false;
                    enabled = false;
                    checkState = CheckState.Unchecked;
                    break;

                case WizardListItemType.CheckboxCheckedDisabled:
                    isCheckBox = true;
                    wizardListPanelInfoChecked = true;
                    enabled = false;
                    checkState = CheckState.Checked;
                    break;

                case WizardListItemType.TextLink:
                    isCheckBox = false;
                    isRadioButton = false;
                    enabled = true;
                    // A link without a command is changed to plain Text in the caller's item
                    // object. The TextLink check further down then builds a non-clickable text
                    // row, and the item stays Text on later Fill calls.
                    if (wizardListPanelInfo.Command == null)
                    {
                        wizardListPanelInfo.WizardListItemType = WizardListPanel.WizardListItemType.Text;
                        OsLog.WriteDebugMessage("command was null");
                    }
                    textIndent = 0;
                    break;

                case WizardListItemType.Text:
                    isCheckBox = false;
                    isRadioButton = false;
                    enabled = true;
                    textIndent = 0;
                    break;

                case WizardListItemType.RadiobuttonUnchecked:
                    isRadioButton = true;
                    wizardListPanelInfoChecked = false;
                    enabled = true;
                    checkState = CheckState.Unchecked;
                    break;

                case WizardListItemType.RadiobuttonChecked:
                    isRadioButton = true;
                    wizardListPanelInfoChecked = true;
                    enabled = true;
                    checkState = CheckState.Checked;
                    break;
            }
            // Row width is the panel width minus the space reserved in Fill. For example, with a
            // 300-pixel panel, a 17-pixel scroll bar and a 16-pixel icon, the row is 281 pixels
            // wide. The info button then sits at x = 265 and the text gets 257 pixels.
            int wizardListTextWidth = this.Width - (SystemInformation.VerticalScrollBarWidth + 2);
            int infoImageWidth = 0;
            int infoImageHeight = 0;
            int textWidth = wizardListTextWidth;
            if (!string.IsNullOrEmpty(wizardListPanelInfo.Info))
            {
                // infoImageWidth is really the x position of the info button. The text width
                // leaves an 8-pixel gap before it. infoImageHeight is passed to the item control.
                infoImageHeight = Resources.info.Height;
                infoImageWidth = wizardListTextWidth - Resources.info.Width;
                textWidth = infoImageWidth - 8;
            }

            // Step Panel
            Panel wizardListPanelControl = new Panel();
            wizardListPanelControl.SuspendLayout();
            wizardListPanelControl.AutoSize = true;
            wizardListPanelControl.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            wizardListPanelControl.BackColor = WizardData.GetBackColor(controlItem);
            // The first row gets no top margin. Every later row is separated by the choice gap for
            // this control item, and every row has an 8-pixel bottom margin.
            wizardListPanelControl.Margin = new Padding(0, RowStyles.Count == 0 ? 0 : WizardData.GetChoiceGap(controlItem), 0, 8);
            wizardListPanelControl.Location = new Point(0, 0);
            // Setting the same minimum and maximum width fixes the width. A height of 0 leaves the
            // height unbounded, so AutoSize sizes it to the content.
            wizardListPanelControl.MinimumSize = wizardListPanelControl.MaximumSize = new Size(wizardListTextWidth, 0);
            wizardListPanelControl.Name = wizardListPanelInfo.Name;

            // For the Sections control item, every entry becomes a step control whatever its type.
            // No click handler is attached, so steps never call the command handler.
            if (controlItem == WizardData.ControlItem.Sections)
            {
                WizardListPanelStep wizardListPanelStep = new WizardListPanelStep(textIndent, textWidth, infoImageHeight, wizardListPanelInfo.Name, wizardListPanelInfo.Text);
                wizardListPanelStep.CheckState = checkState;
                wizardListPanelStep.Enabled = enabled;
                wizardListPanelControl.Controls.Add(wizardListPanelStep);
                wizardListPanelInfo.Control = wizardListPanelStep;
            }
            else
            {
                if (isCheckBox)
                {
                    WizardListPanelCheckBox wizardListPanelCheckBox = new WizardListPanelCheckBox(textIndent, textWidth, infoImageHeight, wizardListPanelInfo.Name, wizardListPanelInfo.Text, wizardListPanelInfo.Description);
                    wizardListPanelCheckBox.Checked = wizardListPanelInfoChecked;
                    // The click handler is attached before Enabled is applied, so a disabled
                    // checkbox still has the handler wired.
                    wizardListPanelCheckBox.Click += this.checkBox_Click;
                    wizardListPanelCheckBox.Enabled = enabled;
                    wizardListPanelControl.Controls.Add(wizardListPanelCheckBox);
                    wizardListPanelInfo.Control = wizardListPanelCheckBox;
                }
                else if (isRadioButton)
                {
                    WizardListPanelRadioButton wizardListPanelRadioButton = new WizardListPanelRadioButton(textIndent, textWidth, infoImageHeight, wizardListPanelInfo.Name, wizardListPanelInfo.Text, wizardListPanelInfo.Description);
                    wizardListPanelRadioButton.Checked = wizardListPanelInfoChecked;
                    wizardListPanelRadioButton.Click += this.radioButton_Click;
                    wizardListPanelRadioButton.Enabled = enabled;
                    wizardListPanelInfo.Control = wizardListPanelRadioButton;
                    wizardListPanelControl.Controls.Add(wizardListPanelRadioButton);
                }
                else
                {
                    // This test sees the type after the null-command change above, so only links
                    // that have a command get the clickable text control and control_Click.
                    if (wizardListPanelInfo.WizardListItemType == WizardListItemType.TextLink)
                    {
                        WizardListPanelText wizardListPanelText = new WizardListPanelText(textIndent, textWidth, infoImageHeight, wizardListPanelInfo.Name, wizardListPanelInfo.Text, wizardListPanelInfo.Description, true);
                        wizardListPanelText.Click += this.control_Click;
                        wizardListPanelText.Enabled = enabled;
                        wizardListPanelControl.Controls.Add(wizardListPanelText);
                        wizardListPanelInfo.Control = wizardListPanelText;
                    }
                    else
                    {
                        WizardListPanelText wizardListPanelText = new WizardListPanelText(textIndent, textWidth, infoImageHeight, wizardListPanelInfo.Name, wizardListPanelInfo.Text, wizardListPanelInfo.Description, false);
                        wizardListPanelText.Enabled = enabled;
                        wizardListPanelControl.Controls.Add(wizardListPanelText);
                        wizardListPanelInfo.Control = wizardListPanelText;
                    }
                }
            }
            if (!string.IsNullOrEmpty(wizardListPanelInfo.Info))
            {
                // The info button takes the item Name so that pictureBox_Click can find the item.
                // That means two controls in the row share the same Name.
                Button pictureBox = new Button();
                pictureBox.BackgroundImage = Resources.info;
                pictureBox.Location = new Point(infoImageWidth, 0);
                pictureBox.Margin = new Padding(0);
                pictureBox.Name = wizardListPanelInfo.Name;
                pictureBox.Padding = new Padding(0);
                pictureBox.Size = new Size(pictureBox.BackgroundImage.Width, pictureBox.BackgroundImage.Height);

                // Avoid the white box around the image
                pictureBox.BackColor = System.Drawing.Color.Transparent;
                pictureBox.FlatStyle = FlatStyle.Flat;
                pictureBox.FlatAppearance.BorderColor = System.Drawing.Color.FromArgb(0, 255, 255, 255);
                pictureBox.FlatAppearance.BorderSize = 0;
                pictureBox.FlatAppearance.MouseDownBackColor = System.Drawing.Color.Transparent;
                pictureBox.FlatAppearance.MouseOverBackColor = System.Drawing.Color.Transparent;

                pictureBox.TabIndex = 2;
                pictureBox.TabStop = true;

                pictureBox.Cursor = System.Windows.Forms.Cursors.Hand;
                pictureBox.Click += new System.EventHandler(this.pictureBox_Click);
                wizardListPanelControl.Controls.Add(pictureBox);
            }
            else
            {
                OsLog.WriteDebugMessage("no info");
            }
    
            // In a right-to-left layout, both the row panel and each control inside it are
            // flipped.
            if (RtlHelper.IsRtl())
            {
                RtlHelper.FlipControl(wizardListPanelControl, true);
                RtlHelper.FlipControls(wizardListPanelControl.Controls, true);
            }
            wizardListPanelControl.ResumeLayout(true);


            // WizardListPanel
            this.RowCount++;
            // Each item gets its own auto-sized row at the bottom. The row count is raised first
            // so that RowCount - 1 is the index of the new row.
            RowStyles.Add(new RowStyle(SizeType.AutoSize));
            Controls.Add(wizardListPanelControl, 0, RowCount - 1);

            this.Update();
            this.ResumeLayout(true);
            return true;
        }

        /// <summary>
        /// Removes and disposes every row panel and its children. It leaves the table with no rows
        /// and no stored item list.
        /// </summary>
        private void Clear()
        {
            // Iterating backwards keeps the remaining indices valid while controls are removed.
            // Children are disposed before their parent row.
            for (int i = Controls.Count - 1; i >= 0; i--) {
                for (int j = Controls[i].Controls.Count - 1; j >= 0; j--)
                {
                    Control childControl = Controls[i].Controls[j];
                    Controls[i].Controls.RemoveAt(j);
                    childControl.Dispose();
                }
                Control control = Controls[i];
                Controls.RemoveAt(i);
                control.Dispose();
            }
            _wizardListPanelInfoList = null;
            RowCount = 0;
            RowStyles.Clear();
            Update();
        }
        #endregion


        #region Event handlers
        /// <summary>
        /// Finds the first item whose Name matches the clicked control. It then stores the
        /// control's new Checked value, or the toggled stored value if the sender is not a
        /// WizardListPanelCheckBox, and notifies the handler.
        /// </summary>
        private void checkBox_Click(object sender, EventArgs e)
        {
            for (int i = 0; i < _wizardListPanelInfoList.Count; i++)
            {
                if (_wizardListPanelInfoList[i].Name != (sender as Control).Name)
                    continue;
                bool checkBoxChecked = !_wizardListPanelInfoList[i].Checked;
                if (sender is WizardListPanelCheckBox)
                    checkBoxChecked = (sender as WizardListPanelCheckBox).Checked;
                _wizardListPanelInfoList[i].Checked = checkBoxChecked;
                OsLog.WriteDebugMessage(">>>Choice selected: " + _wizardListPanelInfoList[i].Name + ", checked=" + checkBoxChecked.ToString());
                if (_eventHandler != null)
                {
                    OsLog.WriteDebugMessage("call event handle");
                    _eventHandler(_wizardListPanelInfoList[i].Name, EventArgs.Empty);
                }
                return;
            }
            OsLog.WriteDebugMessage("Choice clicked but not found");
        }

        /// <summary>
        /// Selects the clicked radio item and clears every other item in the list, both in the
        /// stored state and on the control, so only one item stays checked.
        /// </summary>
        private void radioButton_Click(object sender, EventArgs e)
        {
            for (int i = 0; i < _wizardListPanelInfoList.Count; i++)
            {
                if (_wizardListPanelInfoList[i].Name != (sender as Control).Name)
                    continue;
                bool radioButtonChecked = true;
                if (sender is RadioButton)
                    radioButtonChecked = (sender as RadioButton).Checked;
                for (int j = 0; j < _wizardListPanelInfoList.Count; j++)
                {
                    // The Checked setter ignores text kinds, so only checkbox and radio items are
                    // cleared here.
                    _wizardListPanelInfoList[j].Checked = (j == i);
                    if (_wizardListPanelInfoList[j].Control is WizardListPanelRadioButton)
                        ((_wizardListPanelInfoList[j].Control as WizardListPanelRadioButton)).Checked = (j == i);
                }
                OsLog.WriteDebugMessage(">>>Option selected: " + _wizardListPanelInfoList[i].Name + ", checked=" + radioButtonChecked.ToString());
                if (_eventHandler != null)
                {
                    OsLog.WriteDebugMessage("call event handle");
                    _eventHandler(_wizardListPanelInfoList[i].Name, EventArgs.Empty);
                }
                return;
            }
            OsLog.WriteDebugMessage("Option clicked but not found");
        }

        /// <summary>
        /// Handles clicks on link rows. It only notifies the handler; no item state changes.
        /// </summary>
        private void control_Click(object sender, EventArgs e)
        {
            for (int i = 0; i < _wizardListPanelInfoList.Count; i++)
            {
                if (_wizardListPanelInfoList[i].Name != (sender as Control).Name)
                    continue;
                if (_eventHandler != null)
                {
                    OsLog.WriteDebugMessage(">>>Execute item: " + _wizardListPanelInfoList[i].Name);
                    _eventHandler(_wizardListPanelInfoList[i].Name, EventArgs.Empty);
                }
                return;
            }
            OsLog.WriteDebugMessage("Execute item clicked but not found");
        }
        
        /// <summary>
        /// Opens the item's info text in a message box, titled with the item text with its mnemonic
        /// ampersands removed.
        /// </summary>
        private void pictureBox_Click(object sender, EventArgs e)
        {
            for (int i = 0; i < _wizardListPanelInfoList.Count; i++)
            {
                if (_wizardListPanelInfoList[i].Name != (sender as Control).Name)
                    continue;
                OsLog.WriteDebugMessage(">>>Show info: " + _wizardListPanelInfoList[i].Name);
                MessageBox.ShowItemInfo(this, _wizardListPanelInfoList[i].Info, _wizardListPanelInfoList[i].TextForMessage);
                return;
            }
            OsLog.WriteDebugMessage("Show info clicked but not found");
        }
        #endregion
    }
}
