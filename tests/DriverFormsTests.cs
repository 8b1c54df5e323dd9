using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Velneto.LorsaTix.OS;
using Velneto.LorsaTix.OS.Xml;
using Velneto.LorsaTix.UI.DriverForms;
using Velneto.LorsaTix.UI.XmlTaskInterface;
using Xunit;
using Argument = Velneto.LorsaTix.OS.Xml.OsXmlTask.Argument;

namespace Velneto.LorsaTix.Tests
{
    /// <summary>
    /// Driver windows (under Xvfb): the control manager applying a driver's reports, and the
    /// setting controls reporting a user's pick and refusing it while the form is locked.
    /// </summary>
    public class DriverFormsTests
    {
        /// <summary>
        /// Calls a control's protected event method the way the toolkit does on user input.
        /// </summary>
        internal static void On(object a_object, string a_strMethod, EventArgs a_eventargs)
        {
            for (Type type = a_object.GetType(); type != null; type = type.BaseType)
            {
                MethodInfo methodinfo = type.GetMethod(a_strMethod, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly, null, new[] { a_eventargs.GetType() }, null);
                if (methodinfo != null)
                {
                    methodinfo.Invoke(a_object, new object[] { a_eventargs });
                    return;
                }
            }
            throw new MissingMethodException(a_object.GetType().Name, a_strMethod);
        }

        /// <summary>
        /// A protected property, as a derived driver form reads it.
        /// </summary>
        internal static object Protected(object a_object, string a_strProperty)
        {
            return a_object.GetType().GetProperty(a_strProperty, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(a_object, null);
        }

        internal static readonly MouseEventArgs Mouse = new MouseEventArgs(MouseButtons.Left, 1, 2, 2, 0);

        internal static DriverFormBase Show(params Control[] a_acontrol)
        {
            DriverFormBase driverformbase = new DriverFormBase { ClientSize = new Size(600, 500) };
            driverformbase.Controls.AddRange(a_acontrol);
            driverformbase.Show();
            Application.DoEvents();
            return driverformbase;
        }

        private static List<string> Changes(object a_objectControl)
        {
            List<string> listChanges = new List<string>();
            SettingChangedEventHandler settingchangedeventhandler = (sender, e) => listChanges.Add(e.SettingName + "=" + (e.NewValueList != null ? string.Join(",", e.NewValueList) : e.NewValue));
            a_objectControl.GetType().GetEvent("SettingChanged").AddEventHandler(a_objectControl, settingchangedeventhandler);
            return listChanges;
        }

        private static EnumItem Enum(string a_strId, params string[] a_astrValues)
        {
            List<Argument> listargument = new List<Argument> { new Argument("id", a_strId) };
            foreach (string strValue in a_astrValues)
            {
                listargument.Add(new Argument("value", strValue));
                listargument.Add(new Argument("text", strValue.ToUpperInvariant()));
            }
            return new ReportEnumArgs(listargument).EnumItem;
        }

        [Fact]
        public void ManagerAppliesLabelsEnumsRangesValuesAccessesWindowsAndRtl()
        {
            DriverLabel driverlabel = new DriverLabel { LabelName = "mgr_label", SettingName = "mgr_source" };
            DriverButton driverbutton = new DriverButton { LabelName = "mgr_button", ToolTipName = "mgr_tip", SettingName = "mgr_go", HideIfDisabled = true, Top = 30 };
            DriverDropList driverdroplist = new DriverDropList { SettingName = "mgr_source", Top = 60 };
            DriverDropListRange driverdroplistrange = new DriverDropListRange { SettingName = "mgr_level", LabelName = "level", Top = 90 };
            DriverNumericUpDown drivernumericupdown = new DriverNumericUpDown { SettingName = "mgr_contrast", Top = 120 };
            DriverCheckBox drivercheckbox = new DriverCheckBox { SettingName = "mgr_duplex", ValueForChecked = "on", ValueForUnchecked = "off", HideIfProtectedMode = true, Top = 150 };
            DriverTextBox drivertextbox = new DriverTextBox { SettingName = "mgr_name", Top = 180 };
            DriverPanel driverpanel = new DriverPanel { Top = 210, Width = 150, Height = 40 };
            Label labelInPanel = new Label { Left = 10, Width = 50 };
            driverpanel.Controls.Add(labelInPanel);
            DriverPreviewControl driverpreviewcontrol = new DriverPreviewControl { KdsSettingNameFrameId = "windowtag", Left = 200, Size = new Size(300, 300) };
            DriverFormBase driverformbase = Show(driverlabel, driverbutton, driverdroplist, driverdroplistrange, drivernumericupdown, drivercheckbox, drivertextbox, driverpanel, driverpreviewcontrol);
            try
            {
                driverformbase.LabelName = "mgr_title";
                DriverControlManager drivercontrolmanager = new DriverControlManager { ToolTip = new ToolTip() };
                drivercontrolmanager.DiscoverControls(driverformbase);

                drivercontrolmanager.SetLabels(new ReportLabelsArgs(new List<Argument> {
                    new Argument("label", "mgr_title"), new Argument("text", "Settings"), new Argument("label", "mgr_label"), new Argument("text", "Source"),
                    new Argument("label", "mgr_button"), new Argument("text", "Go"), new Argument("label", "mgr_tip"), new Argument("text", "Start it"),
                    new Argument("label", "level_1"), new Argument("text", "Low"), new Argument("label", "level_2"), new Argument("text", "High") }).LabelItems);
                Assert.Equal(new[] { "Settings", "Source", "Go", "Start it" }, new[] { driverformbase.Text, driverlabel.Text, driverbutton.Text, drivercontrolmanager.ToolTip.GetToolTip(driverbutton) });

                drivercontrolmanager.SetEnums(Enum("mgr_source", "adf", "flatbed"));
                drivercontrolmanager.SetRanges(new RangeItem("mgr_level", 1, 2, 1));
                drivercontrolmanager.SetRanges(new RangeItem("mgr_contrast", -10, 10, 2));
                foreach (ValueItem valueitem in new ReportValuesArgs(new List<Argument> {
                    new Argument("id", "mgr_source"), new Argument("value", "flatbed"), new Argument("id", "mgr_level"), new Argument("value", "2"),
                    new Argument("id", "mgr_contrast"), new Argument("value", "4"), new Argument("id", "mgr_duplex"), new Argument("value", "on"),
                    new Argument("id", "mgr_name"), new Argument("value", "scan") }).ValueItems)
                {
                    Assert.True(drivercontrolmanager.SetValues(valueitem));
                }
                Assert.Equal("flatbed", driverdroplist.SelectedValue);
                Assert.Equal(new[] { "Low", "High" }, driverdroplistrange.Items.Cast<ValueItem>().Select(v => v.Text));
                Assert.Equal("2", driverdroplistrange.SelectedValue);
                Assert.Equal(new decimal[] { -10, 10, 4 }, new[] { drivernumericupdown.Minimum, drivernumericupdown.Maximum, drivernumericupdown.Value });
                Assert.True(drivercheckbox.Checked);
                Assert.Equal("scan", drivertextbox.Text);

                foreach (AccessItem accessitem in new ReportAccessesArgs(new List<Argument> {
                    new Argument("id", "mgr_source"), new Argument("access", "readonly"), new Argument("id", "mgr_go"), new Argument("access", "disabled"),
                    new Argument("id", "mgr_level"), new Argument("access", "hidden"), new Argument("id", "mgr_name"), new Argument("access", "readwrite"),
                    new Argument("id", "mgr_duplex"), new Argument("access", "enabled") }).AccessItems)
                {
                    drivercontrolmanager.SetAccesses(accessitem);
                }
                Application.DoEvents();
                // read-only shows greyed, disabled with HideIfDisabled hides, hidden hides
                Assert.Equal(new[] { true, false, false, false, false }, new[] { driverlabel.Visible, driverlabel.Enabled, driverdroplist.Enabled, driverbutton.Visible, driverdroplistrange.Visible });
                Assert.True(drivertextbox.Enabled && drivertextbox.Visible);
                // protected mode hides only below medium integrity
                Assert.Equal(OsCfg.GetProcessIntegrity() > ProcessIntegrityLevel.MediumRestricted, drivercheckbox.Visible);
                Assert.False(DriverControlManager.GetVisible("readwrite", false, true) && OsCfg.GetProcessIntegrity() <= ProcessIntegrityLevel.MediumRestricted);

                drivercontrolmanager.SetWindows(new ReportWindowsArgs(new List<Argument> {
                    new Argument("windowid", "1"), new Argument("imageoffsetx", "120"), new Argument("imagewidth", "2400"), new Argument("imageheight", "1200"),
                    new Argument("windowid", "2"), new Argument("imagewidth", "600"), new Argument("imageheight", "600") }).Windows);
                Assert.Equal(new[] { "1", "2" }, ((System.Collections.ArrayList)Protected(driverpreviewcontrol, "SelectionFrames")).Cast<UI.SelectionFrame>().Select(f => f.Id));

                // right-to-left mirrors the panels' children, once
                drivercontrolmanager.SetRtl(true);
                drivercontrolmanager.SetRtl(true);
                Assert.True(drivertextbox.IsRtl && driverpanel.IsRtl);
                Assert.Equal(90, labelInPanel.Left);
                Assert.Equal(AnchorStyles.Top | AnchorStyles.Right, labelInPanel.Anchor);

                Assert.Contains("mgr_duplex", drivercontrolmanager.MappedSettings[0]);
                Assert.Contains("level", drivercontrolmanager.MappedLabels);
            }
            finally
            {
                driverformbase.Dispose();
            }
        }

        [Fact]
        public void ChoiceControlsReportThePickAndRefuseItWhileLocked()
        {
            DriverCheckBox drivercheckbox = new DriverCheckBox { SettingName = "c_duplex", ValueForChecked = "on", ValueForUnchecked = "off" };
            DriverRadioButton driverradiobuttonA = new DriverRadioButton { SettingName = "c_color", ValueForChecked = "bw", Top = 30 };
            DriverImageRadioButton driverimageradiobutton = new DriverImageRadioButton { SettingName = "c_color", ValueForChecked = "rgb", Top = 60, Image = new Bitmap(16, 16) };
            DriverDropList driverdroplist = new DriverDropList { SettingName = "c_source", GartedorHideShowControlPrefix = "pnl", Top = 90 };
            Panel panelAdf = new Panel { Name = "pnl_adf", Top = 120, Height = 10 };
            Panel panelFlatbed = new Panel { Name = "pnl_flatbed", Top = 130, Height = 10 };
            DriverListBox driverlistbox = new DriverListBox { SettingName = "c_pages", Top = 150, Height = 60 };
            DriverCheckedListBox drivercheckedlistbox = new DriverCheckedListBox { Top = 220, Height = 60 };
            drivercheckedlistbox.Items.AddRange(new object[] { "a", "b" });
            DriverListView driverlistview = new DriverListView { SettingName = "c_jobs", Top = 290, Height = 80, View = View.Details };
            DriverDropListRange driverdroplistrange = new DriverDropListRange { SettingName = "c_level", Top = 380 };
            DriverListBoxImageFile driverlistboximagefile = new DriverListBoxImageFile { SettingName = "c_stamp", Top = 410, Height = 60, Width = 120 };
            DriverListBox driverlistboxMulti = new DriverListBox { SettingName = "c_sides", SelectionMode = SelectionMode.MultiExtended, Left = 300, Height = 60 };
            DriverTreeView drivertreeview = new DriverTreeView { Left = 300, Top = 70, Height = 60 };
            drivertreeview.Nodes.AddRange(new[] { new TreeNode("a"), new TreeNode("b") });
            DriverFormBase driverformbase = Show(drivercheckbox, driverradiobuttonA, driverimageradiobutton, driverdroplist, panelAdf, panelFlatbed, driverlistbox, drivercheckedlistbox, driverlistview, driverdroplistrange, driverlistboximagefile, driverlistboxMulti, drivertreeview);
            string strDir = Env.NewDir("stamps");
            string[] astrStamps = new[] { "a.png", "b.png" }.Select(s => Path.Combine(strDir, s)).ToArray();
            foreach (string strStamp in astrStamps)
            {
                using (Bitmap bitmap = new Bitmap(30, 20)) bitmap.Save(strStamp);
            }
            try
            {
                DriverControlManager drivercontrolmanager = new DriverControlManager();
                drivercontrolmanager.DiscoverControls(driverformbase);
                List<string> listDropAll = Changes(driverdroplist);
                drivercontrolmanager.SetEnums(Enum("c_source", "adf", "flatbed", "auto"));
                drivercontrolmanager.SetEnums(Enum("c_sides", "front", "back", "both"));
                drivercontrolmanager.SetEnums(Enum("c_pages", "all", "odd", "even"));
                drivercontrolmanager.SetEnums(Enum("c_pages", "all", "odd", "even"));
                drivercontrolmanager.SetEnums(Enum("c_stamp", astrStamps));
                drivercontrolmanager.SetRanges(new RangeItem("c_level", 1, 3, 1));
                foreach (string[] astr in new[] { new[] { "c_duplex", "off" }, new[] { "c_color", "bw" }, new[] { "c_source", "adf" }, new[] { "c_pages", "all" }, new[] { "c_level", "1" }, new[] { "c_stamp", astrStamps[0] } })
                {
                    drivercontrolmanager.SetValues(new ValueItem(astr[0], astr[1]));
                }
                List<string> listCheck = Changes(drivercheckbox), listRadio = Changes(driverradiobuttonA), listImageRadio = Changes(driverimageradiobutton);
                List<string> listDrop = Changes(driverdroplist), listList = Changes(driverlistbox), listRange = Changes(driverdroplistrange), listStamp = Changes(driverlistboximagefile);

                // locked: nothing changes
                DriverFormBase.TransparentPanel.EnablePanel(driverformbase, true);
                On(drivercheckbox, "OnClick", EventArgs.Empty);
                On(driverimageradiobutton, "OnClick", EventArgs.Empty);
                On(driverdroplist, "OnMouseDown", Mouse);
                driverdroplist.SelectedIndex = 1;
                On(driverlistbox, "OnMouseDown", Mouse);
                driverlistbox.SelectedIndex = 2;
                On(drivercheckedlistbox, "OnMouseDown", Mouse);
                ((CheckedListBox)drivercheckedlistbox).SetItemChecked(1, true);
                On(driverdroplistrange, "OnMouseDown", Mouse);
                driverdroplistrange.SelectedIndex = 2;
                On(driverlistboximagefile, "OnMouseDown", Mouse);
                driverlistboximagefile.SelectedIndex = 1;
                On(drivertreeview, "OnMouseDown", Mouse);
                drivertreeview.SelectedNode = drivertreeview.Nodes[1];
                On(drivertreeview, "OnMouseUp", Mouse);
                Assert.NotSame(drivertreeview.Nodes[1], drivertreeview.SelectedNode);
                Assert.Empty(listCheck.Concat(listImageRadio).Concat(listDrop).Concat(listList).Concat(listRange).Concat(listStamp));
                Assert.Equal(new object[] { false, false, "adf", "all", false }, new object[] { drivercheckbox.Checked, driverimageradiobutton.Checked, driverdroplist.SelectedValue, driverlistbox.SelectedValue, drivercheckedlistbox.GetItemChecked(1) });
                On(drivercheckedlistbox, "OnMouseUp", Mouse);

                // unlocked: each pick is reported
                DriverFormBase.TransparentPanel.EnablePanel(driverformbase, false);
                On(drivercheckbox, "OnClick", EventArgs.Empty);
                On(driverimageradiobutton, "OnClick", EventArgs.Empty);
                On(driverradiobuttonA, "OnClick", EventArgs.Empty);
                On(driverdroplist, "OnMouseDown", Mouse);
                driverdroplist.SelectedIndex = 1;
                On(driverlistbox, "OnMouseDown", Mouse);
                driverlistbox.SelectedIndex = 2;
                ((CheckedListBox)drivercheckedlistbox).SetItemChecked(1, true);
                On(driverdroplistrange, "OnMouseDown", Mouse);
                driverdroplistrange.SelectedIndex = 2;
                On(driverlistboximagefile, "OnMouseDown", Mouse);
                driverlistboximagefile.SelectedIndex = 1;
                Assert.Equal(new[] { "c_level=3" }, listRange);
                Assert.Equal(new[] { "c_stamp=" + astrStamps[1] }, listStamp);
                Assert.Equal(new[] { "c_duplex=on" }, listCheck);
                Assert.Equal(new[] { "c_color=rgb" }, listImageRadio.Distinct());
                Assert.Equal(new[] { "c_color=bw" }, listRadio.Distinct());
                Assert.Equal(new[] { "c_source=flatbed" }, listDrop);
                Assert.Equal(new[] { "c_pages=even" }, listList);
                Assert.True(drivercheckedlistbox.GetItemChecked(1));
                drivertreeview.SelectedNode = drivertreeview.Nodes[1];
                Assert.Same(drivertreeview.Nodes[1], drivertreeview.SelectedNode);
                // a multi-select list: the user picks one, the driver sends three, the user drops one
                List<string> listMulti = Changes(driverlistboxMulti);
                driverlistboxMulti.SetSelected(0, true);
                drivercontrolmanager.SetValues(new ValueItem("c_sides", null, null, new List<string> { "front", "back", "both" }));
                driverlistboxMulti.SetSelected(2, false);
                Assert.Equal(new[] { "c_sides=front", "c_sides=front,back" }, listMulti);
                // the drop list reported only its options' values, also while its options were bound
                Assert.All(listDropAll, s => Assert.Matches("^c_source=(adf|flatbed|auto)$", s));
                // the drop list shows the panel of its value and hides the others
                Assert.Equal(new[] { false, true }, new[] { panelAdf.Visible, panelFlatbed.Visible });
                // the driver's own values are not reported back to it
                int iPicks = listCheck.Count + listRadio.Count + listImageRadio.Count + listDrop.Count + listRange.Count;
                foreach (string[] astr in new[] { new[] { "c_duplex", "off" }, new[] { "c_color", "rgb" }, new[] { "c_color", "bw" }, new[] { "c_source", "auto" }, new[] { "c_level", "2" } })
                {
                    drivercontrolmanager.SetValues(new ValueItem(astr[0], astr[1]));
                }
                Assert.Equal(new object[] { false, true, "auto", "2" }, new object[] { drivercheckbox.Checked, driverradiobuttonA.Checked, driverdroplist.SelectedValue, driverdroplistrange.SelectedValue });
                Assert.Equal(iPicks, listCheck.Count + listRadio.Count + listImageRadio.Count + listDrop.Count + listRange.Count);

                // the list view shows the driver's list data and passes it on; a click while locked selects nothing
                UiListData uilistdata = new UiListData(UiListData.ListType.Complete, new List<Argument> { new Argument("selectedindex", "0"),
                    new Argument("group", new List<Argument> { new Argument("text", "Jobs"), new Argument("rows", new List<Argument> { new Argument("text", "job1") }), new Argument("rows", new List<Argument> { new Argument("text", "job2") }) }) });
                List<string> listView = Changes(driverlistview);
                Assert.True(driverlistview.SetValue(new ValueItem("c_jobs", uilistdata.ToString())));
                Assert.Equal(2, driverlistview.Items.Count);
                Assert.Single(listView);
                int iSelected = 0;
                driverlistview.SelectedIndexChanged += (sender, e) => iSelected++;
                DriverFormBase.TransparentPanel.EnablePanel(driverformbase, true);
                On(driverlistview, "OnMouseDown", Mouse);
                driverlistview.SelectedIndex = 1;
                On(driverlistview, "OnMouseUp", Mouse);
                Assert.Equal(0, iSelected);
                DriverFormBase.TransparentPanel.EnablePanel(driverformbase, false);
                driverlistview.SelectedIndex = 0;
                Assert.True(iSelected > 0);
            }
            finally
            {
                driverformbase.Dispose();
            }
            // a list box's setting is free again once its window is gone, however often the driver re-sent the enum
            using (DriverListBox driverlistboxNext = new DriverListBox { SettingName = "c_pages" })
            {
                driverlistboxNext.Init(Enum("c_pages", "all"));
            }
        }

        [Fact]
        public void ValueControlsReportTheEditAndRefuseItWhileLocked()
        {
            DriverTextBox drivertextbox = new DriverTextBox { SettingName = "v_name" };
            DriverNumericUpDown drivernumericupdown = new DriverNumericUpDown { SettingName = "v_contrast", Top = 30 };
            DriverTrackBar drivertrackbar = new DriverTrackBar { SettingName = "v_brightness", Top = 60, NumericUpDown = new NumericUpDown { Top = 100, Minimum = -100 } };
            DriverDateTimePicker driverdatetimepicker = new DriverDateTimePicker { SettingName = "v_date", Top = 130 };
            DriverToolStripDropDownButton drivertoolstripdropdownbutton = new DriverToolStripDropDownButton { SettingName = "v_mode" };
            ToolStrip toolstrip = new ToolStrip { Dock = DockStyle.Bottom };
            toolstrip.Items.Add(drivertoolstripdropdownbutton);
            DriverFormBase driverformbase = Show(drivertextbox, drivernumericupdown, drivertrackbar, drivertrackbar.NumericUpDown, driverdatetimepicker, toolstrip);
            try
            {
                DriverControlManager drivercontrolmanager = new DriverControlManager();
                drivercontrolmanager.DiscoverControls(driverformbase);
                drivercontrolmanager.SetRanges(new RangeItem("v_contrast", 0, 100, 5));
                drivercontrolmanager.SetRanges(new RangeItem("v_brightness", -50, 50, 10));
                drivercontrolmanager.SetEnums(Enum("v_mode", "fast", "best"));
                foreach (string[] astr in new[] { new[] { "v_name", "a" }, new[] { "v_contrast", "50" }, new[] { "v_brightness", "0" }, new[] { "v_date", "2026/12/18 10:30:00.000" }, new[] { "v_mode", "fast" } })
                {
                    Assert.True(drivercontrolmanager.SetValues(new ValueItem(astr[0], astr[1])));
                }
                Assert.Equal(new DateTime(2026, 12, 18, 10, 30, 0), driverdatetimepicker.Value);
                List<string> listText = Changes(drivertextbox), listNumeric = Changes(drivernumericupdown), listTrack = Changes(drivertrackbar);
                List<string> listDate = Changes(driverdatetimepicker), listMode = Changes(drivertoolstripdropdownbutton);

                // locked: keys are swallowed, the values go back, the menu pick is dropped
                DriverFormBase.TransparentPanel.EnablePanel(driverformbase, true);
                KeyEventArgs keyeventargsText = new KeyEventArgs(Keys.B), keyeventargsDate = new KeyEventArgs(Keys.Up);
                On(drivertextbox, "OnKeyDown", keyeventargsText);
                On(driverdatetimepicker, "OnKeyDown", keyeventargsDate);
                Assert.True(keyeventargsText.SuppressKeyPress && keyeventargsDate.Handled);
                drivernumericupdown.Value = 60;
                On(drivertrackbar, "OnMouseDown", Mouse);
                drivertrackbar.Value = 20;
                On(drivertrackbar, "OnMouseUp", Mouse);
                On(drivertoolstripdropdownbutton, "OnDropDownItemClicked", new ToolStripItemClickedEventArgs(drivertoolstripdropdownbutton.DropDownItems[1]));
                Assert.Equal(new decimal[] { 50, 0 }, new decimal[] { drivernumericupdown.Value, drivertrackbar.Value });
                Assert.Empty(listText.Concat(listNumeric).Concat(listTrack).Concat(listMode));

                // unlocked: each edit is reported in the driver's terms
                DriverFormBase.TransparentPanel.EnablePanel(driverformbase, false);
                KeyEventArgs keyeventargs = new KeyEventArgs(Keys.B);
                On(drivertextbox, "OnKeyDown", keyeventargs);
                Assert.False(keyeventargs.SuppressKeyPress);
                drivertextbox.Focus();
                Application.DoEvents();
                drivertextbox.Text = "ab";
                drivernumericupdown.Value = 60;
                On(drivertrackbar, "OnMouseDown", Mouse);
                drivertrackbar.Value = 20;
                On(drivertrackbar, "OnMouseUp", Mouse);
                driverdatetimepicker.Value = new DateTime(2027, 1, 2, 3, 4, 5, 6);
                On(drivertoolstripdropdownbutton, "OnDropDownItemClicked", new ToolStripItemClickedEventArgs(drivertoolstripdropdownbutton.DropDownItems[1]));
                Assert.Equal(new[] { "v_name=ab" }, listText);
                Assert.Equal(new[] { "v_contrast=60" }, listNumeric);
                Assert.Equal(new[] { "v_brightness=20" }, listTrack);
                Assert.Equal(20m, drivertrackbar.NumericUpDown.Value);
                Assert.Equal(new[] { "v_date=2027/01/02 03:04:05.006" }, listDate);
                Assert.Equal(new[] { "v_mode=best" }, listMode);

                // the driver's own values are not reported back to it; a shorter text keeps the caret within it
                drivercontrolmanager.SetValues(new ValueItem("v_name", "abc"));
                drivertextbox.Select(3, 0);
                drivercontrolmanager.SetValues(new ValueItem("v_name", "x"));
                drivercontrolmanager.SetValues(new ValueItem("v_date", "2026/12/18 10:30:00.000"));
                Assert.Equal("x", drivertextbox.Text);
                Assert.Equal(new[] { "v_name=ab" }, listText);
                Assert.Equal(new[] { "v_date=2027/01/02 03:04:05.006" }, listDate);
            }
            finally
            {
                driverformbase.Dispose();
            }
        }
    }
}
