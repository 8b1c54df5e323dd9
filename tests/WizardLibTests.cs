using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Velneto.LorsaTix.OS;
using Velneto.LorsaTix.UI;
using Velneto.LorsaTix.Wizard;
using Xunit;
using WizardMessageBox = Velneto.LorsaTix.Wizard.MessageBox;

namespace Velneto.LorsaTix.Tests
{
    public class WizardLibTests
    {
        static IEnumerable<Control> AllControls(Control parent)
        {
            foreach (Control control in parent.Controls)
            {
                yield return control;
                foreach (Control child in AllControls(control))
                    yield return child;
            }
        }

        static void Click(Control control)
        {
            typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { EventArgs.Empty });
        }

        static string Script(string dir, string name, string body)
        {
            string file = Path.Combine(dir, name);
            File.WriteAllText(file, "#!/bin/sh\n" + body + "\n");
            Process.Start("chmod", "+x \"" + file + "\"").WaitForExit();
            return file;
        }

        /// <summary>
        /// Shows a message box; a timer looks at the open MessageBoxForm, records what it shows and
        /// presses the button with the given text (after 5 s it closes the form instead).
        /// </summary>
        class Shown
        {
            public Form Form;
            public string[] Buttons;
            public bool ButtonsInside;
        }

        static DialogResult Answer(Func<DialogResult> show, string button, List<Shown> seen)
        {
            int ticks = 0;
            var timer = new System.Windows.Forms.Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                MessageBoxForm form = Application.OpenForms.OfType<MessageBoxForm>().FirstOrDefault();
                // the form is sized once shown (it then stops sizing itself)
                if ((form == null || form.AutoSize) && ++ticks < 100)
                    return;
                timer.Stop();
                if (form == null)
                    return;
                var visible = AllControls(form).OfType<Button>().Where(b => b.Visible).ToList();
                seen.Add(new Shown
                {
                    Form = form,
                    Buttons = visible.Select(b => b.Text).ToArray(),
                    ButtonsInside = visible.All(b => form.ClientRectangle.Contains(form.RectangleToClient(b.RectangleToScreen(b.ClientRectangle)))),
                });
                Button press = AllControls(form).OfType<Button>().FirstOrDefault(b => b.Visible && b.Text == button);
                if (press != null && ticks < 100)
                    press.PerformClick();
                else
                    form.Close();
            };
            timer.Start();
            try { return show(); }
            finally { timer.Stop(); timer.Dispose(); }
        }

        [Fact]
        public void MessageBoxShowsTheThemedFormAndReturnsThePressedButton()
        {
            WizardEnv.Init();
            var seen = new List<Shown>();

            Assert.Equal(DialogResult.No, Answer(() => WizardMessageBox.ShowError(null, "Disk full", DialogResult.OK, MessageBoxButtons.YesNo), "Nope", seen));
            Form form = seen.Last().Form;
            Assert.Equal(new[] { "Sure", "Nope" }, seen.Last().Buttons);
            Assert.True(seen.Last().ButtonsInside, "the buttons lie inside the box");
            Assert.All(AllControls(form).OfType<Button>(), b => Assert.IsType<WizardButton>(b));
            LinkLabel label = AllControls(form).OfType<LinkLabel>().Single();
            Assert.Equal("Disk full", label.Text);
            Assert.Equal(WizardData.GetBackColor(WizardData.ControlItem.Instructions).ToArgb(), form.BackColor.ToArgb());
            Assert.Equal(WizardData.GetForeColor(WizardData.ControlItem.Instructions).ToArgb(), label.ForeColor.ToArgb());

            Assert.Equal(DialogResult.Ignore, Answer(() => WizardMessageBox.ShowWarning(null, "Files in use", DialogResult.OK, MessageBoxButtons.AbortRetryIgnore), "Skip", seen));
            Assert.Equal(new[] { "Again", "Skip", "Quit" }, seen.Last().Buttons);
            Assert.True(seen.Last().ButtonsInside, "the buttons lie inside the box");

            Assert.Equal(DialogResult.OK, Answer(() => WizardMessageBox.ShowItemInfo(null, "About this item", "Item"), "Okay", seen));
            Assert.Equal("Item", seen.Last().Form.Text);

            Assert.Equal(DialogResult.OK, Answer(() => WizardMessageBox.ShowErrorLink(null, "See the help page for more", "help page", "http://help.example/"), "Okay", seen));
            label = AllControls(seen.Last().Form).OfType<LinkLabel>().Single();
            Assert.Equal(1, label.Links.Count);
            Assert.Equal("http://help.example/", label.Links[0].LinkData);
            Assert.Equal("See the help page for more".IndexOf("help page"), label.Links[0].Start);

            int count = seen.Count;
            WizardData.Silent = true;
            try
            {
                Assert.Equal(DialogResult.Retry, Answer(() => WizardMessageBox.ShowError(null, "quiet", DialogResult.Retry, MessageBoxButtons.RetryCancel), "Again", seen));
            }
            finally { WizardData.Silent = false; }
            Assert.Equal(count, seen.Count);
        }

        class ProbeButton : WizardButton
        {
            public void Over(bool on) { if (on) OnMouseEnter(EventArgs.Empty); else OnMouseLeave(EventArgs.Empty); }
            public void Down(bool on) { var e = new MouseEventArgs(MouseButtons.Left, 1, 5, 5, 0); if (on) OnMouseDown(e); else OnMouseUp(e); }
        }

        static Bitmap Draw(Control control)
        {
            var bitmap = new Bitmap(control.Width, control.Height);
            control.DrawToBitmap(bitmap, new Rectangle(0, 0, control.Width, control.Height));
            return bitmap;
        }

        [Fact]
        public void WizardButtonDrawsEachStateInTheWizardColours()
        {
            WizardEnv.Init();
            using (var form = new Form { Width = 300, Height = 200 })
            {
                var button = new ProbeButton { Text = "Next", Left = 10, Top = 10 };
                form.Controls.Add(button);
                form.Show();
                Application.DoEvents();
                int y = button.Height / 2;

                using (Bitmap normal = Draw(button))
                    Assert.Equal(WizardData.ColorButtonBack.ToArgb(), normal.GetPixel(5, y).ToArgb());
                Assert.Equal(WizardData.ColorButtonText, button.ForeColor);
                Assert.Equal(WizardData.ColorButtonBorder, button.FlatAppearance.BorderColor);

                button.Over(true);
                using (Bitmap over = Draw(button))
                    Assert.Equal(WizardData.ColorButtonBackOver.ToArgb(), over.GetPixel(5, y).ToArgb());
                Assert.Equal(WizardData.ColorButtonBorderOver, button.FlatAppearance.BorderColor);

                button.Down(true);
                using (Bitmap down = Draw(button))
                    Assert.Equal(WizardData.ColorButtonBackDown.ToArgb(), down.GetPixel(5, y).ToArgb());
                Assert.Equal(WizardData.ColorButtonTextDown, button.ForeColor);
                button.Down(false);
                button.Over(false);
                Assert.Equal(WizardData.ColorButtonBack, button.BackColor);

                button.Enabled = false;
                using (Bitmap disabled = Draw(button))
                {
                    Assert.Equal(WizardData.ColorButtonBackDisabled.ToArgb(), disabled.GetPixel(5, y).ToArgb());
                    Color text = WizardData.ColorButtonTextDisabled;
                    bool textDrawn = false;
                    for (int x = 0; x < disabled.Width && !textDrawn; x++)
                        for (int yy = 0; yy < disabled.Height && !textDrawn; yy++)
                        {
                            Color c = disabled.GetPixel(x, yy);
                            textDrawn = Math.Abs(c.R - text.R) < 24 && Math.Abs(c.G - text.G) < 24 && Math.Abs(c.B - text.B) < 24;
                        }
                    Assert.True(textDrawn, "disabled text in the disabled colour");
                }
                Assert.Equal(WizardData.ColorButtonBorderDisabled, button.FlatAppearance.BorderColor);
            }
        }

        [Fact]
        public void ChoiceListFillsTheListPanelAndReportsClicks()
        {
            WizardEnv.Init();
            string dir = Env.NewDir("choices");
            using (var form = new Form { Width = 500, Height = 500 })
            {
                var panelOptions = new WizardListPanel { Width = 400, Height = 200 };
                var panelRows = new WizardListPanel { Width = 400, Height = 200, Top = 220 };
                form.Controls.Add(panelOptions);
                form.Controls.Add(panelRows);
                form.Show();

                var options = new WizardChoiceList();
                options.AddOption("a", "Choice_A", false);
                options.AddOption("b", "Choice_B", true);
                options.AddOption("c", "Choice_C", false, "2");
                var clicked = new List<string>();
                options.FillPanel(panelOptions, (s, e) => clicked.Add((string)s), true);
                Application.DoEvents();

                Assert.Equal(new[] { "a", "b", "c" }, panelOptions.Controls.Cast<Control>().Select(c => c.Name).ToArray());
                var radios = AllControls(panelOptions).OfType<WizardListPanelRadioButton>().ToList();
                Assert.Equal(new[] { "Alpha", "Beta", "Gamma" }, radios.Select(r => AllControls(r).OfType<Label>().First().Text).ToArray());
                Assert.Equal(new[] { false, true, false }, radios.Select(r => r.Checked).ToArray());
                Assert.Contains(AllControls(radios[0]).OfType<Label>(), l => l.Text == "first letter");
                Assert.Contains(AllControls(radios[2]).OfType<Label>(), l => l.Text == "third, second text");
                Assert.Single(AllControls(panelOptions).OfType<Button>());

                Click(radios[2]);
                Assert.Equal(new[] { "c" }, clicked.ToArray());
                Assert.True(options.IsChecked("c"));
                Assert.False(options.IsChecked("b"));
                Assert.False(radios[1].Checked);

                options.Visible("c", false);
                options.FillPanel(panelOptions, (s, e) => clicked.Add((string)s));
                Assert.Equal(new[] { "a", "b" }, panelOptions.Controls.Cast<Control>().Select(c => c.Name).ToArray());
                Assert.True(options.IsChecked("b"));

                string marker = Path.Combine(dir, "marker");
                string command = Script(dir, "run.sh", "echo ran > \"" + marker + "\"");
                var rows = new WizardChoiceList();
                rows.AddChoice("x", "Choice_A", true);
                rows.AddChoice("y", "Choice_B", false, false);
                rows.AddExecute("Run me", null, command);
                rows.AddExecute("Just text", null, null);
                rows.FillPanel(panelRows, (s, e) => clicked.Add((string)s));
                Application.DoEvents();

                var boxes = AllControls(panelRows).OfType<WizardListPanelCheckBox>().ToList();
                var texts = AllControls(panelRows).OfType<WizardListPanelText>().ToList();
                Assert.Equal(2, boxes.Count);
                Assert.True(boxes[0].Checked);
                Assert.False(boxes[1].Enabled);
                Assert.Equal(new[] { "Run me", "Just text" }, texts.Select(t => AllControls(t).OfType<Label>().First().Text).ToArray());
                Label link = AllControls(texts[0]).OfType<Label>().First();
                Assert.Equal(WizardData.GetLinkColor(WizardData.ControlItem.Choice), link.ForeColor);
                Assert.True(link.Font.Underline);
                Assert.False(AllControls(texts[1]).OfType<Label>().First().Font.Underline);

                clicked.Clear();
                Click(boxes[0]);
                Click(boxes[1]);
                Click(texts[0]);
                Click(texts[1]);
                Assert.Equal(new[] { "x", "2" }, clicked.ToArray());
                Assert.False(rows.IsChecked("x"));
                Assert.False(rows.IsChecked("y"));

                Assert.Equal("", rows.Execute("2", "cannot start {0}: {1}", true));
                Assert.True(File.Exists(marker));
                Assert.Equal("cannot start ???: -2", rows.Execute("9", "cannot start {0}: {1}"));
            }
        }

        [Fact]
        public void ChoiceListPanelFlipsRowsWhenTheStringsSayRightToLeft()
        {
            WizardEnv.Init();
            var lefts = new Dictionary<string, int[]>();
            foreach (string rtl in new[] { "0", "1" })
            {
                WizardTestStrings.Values["IsRtl"] = rtl;
                try
                {
                    using (var form = new Form { Width = 500, Height = 300 })
                    {
                        var panel = new WizardListPanel { Width = 400, Height = 200 };
                        form.Controls.Add(panel);
                        form.Show();
                        var list = new WizardChoiceList();
                        list.AddChoice("r", "Choice_B", true);
                        list.FillPanel(panel);
                        Application.DoEvents();
                        Control row = panel.Controls[0];
                        Control box = AllControls(row).OfType<WizardListPanelCheckBox>().Single();
                        Control info = AllControls(row).OfType<Button>().Single();
                        lefts[rtl] = new[] { box.Left, info.Left, row.Width, (int)info.Anchor };
                    }
                }
                finally { WizardTestStrings.Values["IsRtl"] = "0"; }
            }
            int width = lefts["0"][2];
            Assert.True(lefts["0"][1] > width / 2, "info button on the right");
            Assert.True(lefts["1"][1] < width / 2, "info button moved to the left");
            Assert.Equal(width - (lefts["0"][1] + AllInfoWidth()), lefts["1"][1]);
            Assert.True(lefts["1"][0] > lefts["0"][0]);
            Assert.Equal((int)(AnchorStyles.Top | AnchorStyles.Right), lefts["1"][3]);
        }

        static int AllInfoWidth()
        {
            return WizardData.GetBitmapWizard("info").Width;
        }

        [Fact]
        public void WizardXmlReadsEachLayoutWritesSectionsAndCollectsFileErrors()
        {
            WizardEnv.Init();
            string dir = Env.NewDir("wizardxml");
            string file = Path.Combine(dir, "wiz.xml");
            File.WriteAllText(file,
                "<wiz>\r\n" +
                "  <software><image num=\"1\"/><other/><image num=\"2\"/></software>\r\n" +
                "  <hardware><image num=\"1\" label=\"AttachUSB\"/><image num=\"2\"/></hardware>\r\n" +
                "  <models><model num=\"i10\" label=\"Ten\" usb=\"1\"/><model num=\"x\"/></models>\r\n" +
                "  <drivers><twain Path=\"drivers\\twain.exe\" Install=\"1\" Name=\"TWAIN\"/><Cfgmgr CdPath=\"c\" IsOnPc=\"1\" PcFile=\"p\"/></drivers>\r\n" +
                "  <settings><title>Setup</title><empty></empty><cdata><![CDATA[a<b]]></cdata></settings>\r\n" +
                "  <inuse><InUse0 File=\"/f\" App=\"/a\" Pid=\"12\" Title=\"t\"/></inuse>\r\n" +
                "  <general><WinAtLeast1GB Value=\"1\"/></general>\r\n" +
                "  <info><app name=\"n\" version=\"2\"/></info>\r\n" +
                "  <list><ids><id>one</id><id>two</id></ids></list>\r\n" +
                "</wiz>\r\n");

            Func<List<List<string>>, string> flat = l => string.Join("|", l.Select(i => string.Join(",", i)));
            Assert.Equal("1|2", flat(WizardXml.ReadSection(file, "software", WizardXml.WizardXmlType.ImageOnly)));
            Assert.Equal("1,AttachUSB", flat(WizardXml.ReadSection(file, "hardware", WizardXml.WizardXmlType.ImageNumAndLabel)));
            Assert.Equal("i10,Ten,,,,1,", flat(WizardXml.ReadSection(file, "models", WizardXml.WizardXmlType.Model)));
            var drivers = WizardXml.ReadSection(file, "drivers", WizardXml.WizardXmlType.PathAndInstall);
            Assert.Equal("twain,drivers\\twain.exe,1,TWAIN,,,0|cfgmgr,c,0,,p,,1", flat(drivers));
            Assert.Equal("p", WizardXml.GetSectionAttribute(WizardXml.WizardXmlType.PathAndInstall, drivers[1], "PcFile"));
            Assert.Equal("c", WizardXml.GetSectionAttribute(WizardXml.WizardXmlType.PathAndInstall, drivers[1], "path"));
            Assert.Null(WizardXml.GetSectionAttribute(WizardXml.WizardXmlType.PathAndInstall, drivers[1], "nothing"));
            var settings = WizardXml.ReadSection(file, "settings", WizardXml.WizardXmlType.Normal);
            Assert.Equal("title,Setup|empty,|cdata,a<b", flat(settings));
            Assert.Equal("Setup", WizardXml.GetSectionTagValue(WizardXml.WizardXmlType.Normal, settings[0]));
            var inuse = WizardXml.ReadSection(file, "inuse", WizardXml.WizardXmlType.InUse);
            Assert.Equal("inuse0,/f,/a,12,t", flat(inuse));
            Assert.Equal("t", WizardXml.GetSectionAttribute(WizardXml.WizardXmlType.InUse, inuse[0], "Title"));
            var general = WizardXml.ReadSection(file, "general", WizardXml.WizardXmlType.Value);
            Assert.Equal("1", WizardXml.GetSectionAttribute(WizardXml.WizardXmlType.Value, general[0], "Value"));
            Assert.Equal(new[] { "n", "2", null }, WizardXml.ReadAttributes(file, "app", new[] { "name", "version", "missing" }).ToArray());
            Assert.Equal(new[] { "one", "two" }, WizardXml.ReadValues(file, "ids", "list").ToArray());
            Assert.Equal("title,Setup|cdata,a<b", flat(WizardXml.ReadTagsAll(file, "settings")));
            Assert.True(WizardXml.SectionExist(file, "drivers"));
            Assert.False(WizardXml.SectionExist(file, "nothing"));

            Assert.True(WizardXml.WriteSection(file, "settings", "  <settings><title>New</title></settings>\r\n"));
            Assert.True(WizardXml.WriteSection(file, "added", "  <added><one>1</one></added>\r\n"));
            Assert.Equal("title,New", flat(WizardXml.ReadSection(file, "settings", WizardXml.WizardXmlType.Normal)));
            Assert.Equal("one,1", flat(WizardXml.ReadSection(file, "added", WizardXml.WizardXmlType.Normal)));
            Assert.Equal("1|2", flat(WizardXml.ReadSection(file, "software", WizardXml.WizardXmlType.ImageOnly)));
            Assert.False(WizardXml.WriteSection(Path.Combine(dir, "none.xml"), "x", "<x/>"));

            WizardXml.GetError(true);
            string other = Path.Combine(dir, "other.xml");
            File.Copy(file, other);
            Assert.Empty(WizardXml.ReadSection(Path.Combine(dir, "missing.xml"), "settings", WizardXml.WizardXmlType.Normal));
            Assert.Empty(WizardXml.ReadSection(Path.Combine(dir, "quiet.xml"), "settings", WizardXml.WizardXmlType.Normal, true));
            Assert.Empty(WizardXml.ReadSection(other, "settings", WizardXml.WizardXmlType.Normal));
            WizardData.WizardError error = WizardXml.GetError(false);
            Assert.Equal(WizardData.WizardError.Codes.MissingFile, error.Code);
            Assert.Equal("Missing file: missing.xml\nMissing file: other.xml", error.Text);
            Assert.Equal(error.Text, WizardXml.GetError(true).Text);
            Assert.Null(WizardXml.GetError(true));
        }

        [Fact]
        public void WizardDataReadsTheDataXmlAndWritesTheConnectionBack()
        {
            WizardEnv.Init();
            string file = Path.Combine(Env.NewDir("wizarddata"), "setupwizard.xml");
            File.WriteAllText(file,
                "<setupwizard>\r\n" +
                "  <settings><title>Scanner Setup</title><titleregistry>Scanner 10</titleregistry><appuninstallflags>01</appuninstallflags>" +
                "<type>GenericApp</type><hardwaretimeout>45</hardwaretimeout><mfgdir>velneto</mfgdir></settings>\r\n" +
                "  <connection><usb>1</usb><pairingid>0</pairingid><connectionmix>true</connectionmix></connection>\r\n" +
                "  <models><model num=\"10\" label=\"Scanner 10\" usb=\"1\"/><model num=\"20\" numreal=\"S20\" pairingid=\"1\"/></models>\r\n" +
                "  <removedsections><section>TestScan</section><section>nothing</section></removedsections>\r\n" +
                "  <colors><back_testscan>#102030</back_testscan></colors>\r\n" +
                "</setupwizard>\r\n");
            WizardData.ReadXml(file, false);
            Assert.Equal("Scanner Setup", WizardData.Title);
            Assert.Equal("Scanner 10", WizardData.TitleRegistry);
            Assert.EndsWith("1", WizardData.AppUninstallFlags);
            Assert.Equal(WizardData.InstallType.GenericApp, WizardData.Type);
            Assert.Equal(45, WizardData.HardwareTimeout);
            Assert.True(WizardData.Usb && WizardData.ConnectionMix && !WizardData.PairingId);
            Assert.Equal(2, WizardData.ModelCount());
            Assert.Equal("S20", WizardData.ModelNameByIndex(1));
            Assert.Equal("20", WizardData.ModelNumberByIndex(1));
            Assert.True(WizardData.ModelGetUsb("10") && !WizardData.ModelGetPairingId("10") && WizardData.ModelGetPairingId("S20"));
            Assert.Contains(WizardData.WizardSection.TestScan, WizardData.RemovedSections);
            Assert.Equal(Color.FromArgb(0x10, 0x20, 0x30).ToArgb(), WizardData.GetBackColor(WizardData.ControlItem.TestScan).ToArgb());
            Assert.False(WizardData.InstalledCopy);

            WizardData.SettingConnection = WizardData.ConnectionType.PairingId;
            WizardData.SettingModelNumber = "20";
            WizardData.SettingPairingId = "<192.168.1.5>";
            WizardData.SettingSerialNumber = "SN1";
            Assert.True(WizardData.InstallWriteData(file));
            WizardData.SettingConnection = WizardData.ConnectionType.Usb;
            WizardData.SettingModelNumber = WizardData.SettingPairingId = WizardData.SettingSerialNumber = "";
            WizardData.ReadXml(file, false);
            Assert.True(WizardData.InstalledCopy);
            Assert.Equal(WizardData.ConnectionType.PairingId, WizardData.SettingConnection);
            Assert.Equal("20", WizardData.SettingModelNumber);
            Assert.Equal("<192.168.1.5>", WizardData.SettingPairingId);
            Assert.Equal("SN1", WizardData.SettingSerialNumber);
            Assert.True(WizardData.InstallWriteData(file));
            Assert.Single(WizardXml.ReadSection(file, "install", WizardXml.WizardXmlType.Normal).Where(i => i[0] == "installedcopy"));
            Assert.False(WizardData.InstallWriteData(Path.Combine(Path.GetDirectoryName(file), "none.xml")));
            WizardData.InstalledCopy = false;
        }

        // --- Helper (run in an application domain based in <media>/wizard/net4, as the programs) ---

        static void HelperInitCall()
        {
            AppDomain domain = AppDomain.CurrentDomain;
            CultureInfo culture = Thread.CurrentThread.CurrentUICulture;
            try
            {
                Thread.CurrentThread.CurrentUICulture = new CultureInfo("en-US");
                WizardData.Init(new WizardTestStrings());
                Helper.Init(null, "setupwizard", true);
                domain.SetData("root", Helper.RootDirectory);
                domain.SetData("data", Helper.DataDirectory);
                domain.SetData("unwizard", Helper.UninstallerDirectory);
                domain.SetData("xml", Helper.WizardXml);
                domain.SetData("net", Helper.NetDirectory);
                domain.SetData("title", WizardData.Title);
                domain.SetData("type", WizardData.Type.ToString());
                domain.SetData("language", Thread.CurrentThread.CurrentUICulture.Name);
                Helper.OverrideLanguage("fr-FR");
                domain.SetData("language2", Thread.CurrentThread.CurrentUICulture.Name);
            }
            finally { Thread.CurrentThread.CurrentUICulture = culture; }
        }

        [Fact]
        public void HelperFindsTheWizardFoldersAndChoosesTheLanguage()
        {
            WizardEnv.Init();
            string media = Env.NewDir("media");
            AppDomain domain = WizardEnv.NewWizardDomain(media);
            File.WriteAllText(Path.Combine(media, "wizard", "data", "setupwizard.xml"),
                "<setupwizard><settings><title>Scanner Setup</title><type>Drvlet</type></settings></setupwizard>");
            File.WriteAllText(Path.Combine(media, "wizard", "setupwizard.ini"), "[Wizard]\r\nForceLanguage=de-DE\r\n");
            try
            {
                domain.DoCallBack(HelperInitCall);
                string wizard = Path.Combine(media, "wizard");
                Assert.Equal(wizard, domain.GetData("root"));
                Assert.Equal(Path.Combine(wizard, "data"), domain.GetData("data"));
                Assert.Equal(Path.Combine(media, "unwizard"), domain.GetData("unwizard"));
                Assert.Equal(Path.Combine(wizard, "data", "setupwizard.xml"), domain.GetData("xml"));
                Assert.Equal("net4", domain.GetData("net"));
                Assert.Equal("Scanner Setup", domain.GetData("title"));
                Assert.Equal("Drvlet", domain.GetData("type"));
                Assert.Equal("de-DE", domain.GetData("language"));
                Assert.Equal("de-DE", domain.GetData("language2"));
            }
            finally { AppDomain.Unload(domain); }

            string media2 = Env.NewDir("media");
            domain = WizardEnv.NewWizardDomain(media2);
            try
            {
                domain.DoCallBack(HelperInitCall);
                Assert.Equal("en-US", domain.GetData("language"));
                Assert.Equal("fr-FR", domain.GetData("language2"));
                Assert.Equal("", domain.GetData("title"));
            }
            finally { AppDomain.Unload(domain); }
        }

        [Fact]
        public void HelperRunExeMapsTheExitCode()
        {
            WizardEnv.Init();
            string dir = Env.NewDir("runexe");
            int exitCode;
            Assert.Equal(WizardData.WizardError.Codes.WiseSetup2, Helper.RunExe(Script(dir, "two.sh", "exit 2"), null, out exitCode));
            Assert.Equal(2, exitCode);
            Assert.Equal(WizardData.WizardError.Codes.NoError, Helper.RunExe(Script(dir, "zero.sh", "exit 0"), "", out exitCode));
            Assert.Equal(WizardData.WizardError.Codes.InUse, Helper.RunExe(Script(dir, "inuse.sh", "exit " + (int)WizardData.WizardError.Codes.InUse), "", out exitCode));
            Assert.Equal(WizardData.WizardError.Codes.Unexpected, Helper.RunExe(Script(dir, "seven.sh", "exit 7"), "", out exitCode));
            Assert.Equal(7, exitCode);
            Assert.Equal(WizardData.WizardError.Codes.NoError, Helper.RunExe(Script(dir, "five.sh", "exit 5"), "", out exitCode, new List<int> { 5 }));
            Assert.Equal(0, exitCode);
            Assert.Equal(WizardData.WizardError.Codes.Unexpected, Helper.RunExe(Path.Combine(dir, "none.sh"), "", out exitCode));
            Assert.Equal(-2, exitCode);
        }

        [Fact]
        public void HelperLoadImageShowsTheImageOrDrawsTheText()
        {
            WizardEnv.Init();
            string dir = Env.NewDir("images");
            string file = Path.Combine(dir, "red.png");
            using (var image = new Bitmap(50, 40))
            {
                using (Graphics g = Graphics.FromImage(image))
                    g.Clear(Color.Red);
                image.Save(file, ImageFormat.Png);
            }
            using (var panel = new Panel { Width = 200, Height = 100 })
            using (var panelText = new Panel { Width = 200, Height = 100 })
            {
                Assert.Equal(Color.Red.ToArgb(), Helper.LoadImage(file, false, panel, true).ToArgb());
                Assert.Equal(new Size(50, 40), panel.BackgroundImage.Size);
                Assert.Equal(Color.Red.ToArgb(), panel.BackColor.ToArgb());
                Assert.Equal(Color.Empty, Helper.LoadImage(file, false, panel, true));
                Assert.Equal(Color.Blue, Helper.LoadImage(null, false, panel, true, Color.Blue));
                Assert.Null(panel.BackgroundImage);

                var text = new WizardDrawText("Hello", new Font(FontFamily.GenericSansSerif, 20), Color.Black, 10, 10);
                Color back = Helper.LoadImage(Path.Combine(dir, "none.png"), false, panelText, true, null, text);
                Assert.Equal(WizardData.ColorBackground.ToArgb(), back.ToArgb());
                var bitmap = (Bitmap)panelText.BackgroundImage;
                Assert.Equal(new Size(WizardData.MainScreenImageSize.OffsetRight, WizardData.MainScreenImageSize.OffsetBottom), bitmap.Size);
                Assert.Equal(back.ToArgb(), bitmap.GetPixel(bitmap.Width - 1, bitmap.Height - 1).ToArgb());
                Assert.True(text.DrawnSize.Width > 0 && text.DrawnSize.Height > 0);
                bool dark = false;
                for (int x = 10; x < 10 + text.DrawnSize.Width && !dark; x++)
                    for (int y = 10; y < 10 + text.DrawnSize.Height && !dark; y++)
                        dark = bitmap.GetPixel(x, y).GetBrightness() < 0.3f;
                Assert.True(dark, "text drawn");
            }
        }

        // --- SetupHelper with the stand-in helper (stubs/helper) ---

        static void SetupHelperCall()
        {
            AppDomain domain = AppDomain.CurrentDomain;
            string media = (string)domain.GetData("media");
            WizardData.Init(new WizardTestStrings());
            Helper.Init(null, "setupwizard", true);
            var setupHelper = new SetupHelper();
            WizardData.WizardError error = setupHelper.Run(true);
            domain.SetData("run", error == null ? "ok" : error.Code + " " + error.Text);
            bool recommended = false;
            domain.SetData("twain", setupHelper.FindItem(SetupHelper.Section.Drivers, "twain"));
            domain.SetData("isis", setupHelper.FindItem(SetupHelper.Section.Drivers, "isis") ?? "null");
            domain.SetData("guide", setupHelper.FindItem(SetupHelper.Section.Documentation, "UserGuide", ref recommended));
            domain.SetData("recommended", recommended.ToString());
            domain.SetData("drvletname", setupHelper.GetItemValue(SetupHelper.Section.Drvlets, "Drvlet0", "Name"));
            domain.SetData("drvletcd", setupHelper.GetItemValue(SetupHelper.Section.Drvlets, "Drvlet0", "CdPath"));
            domain.SetData("drvlet1", setupHelper.GetItemValue(SetupHelper.Section.Drvlets, "Drvlet1", "Name") ?? "null");
            domain.SetData("cfgmgronpc", setupHelper.GetItemValue(SetupHelper.Section.Drivers, "Cfgmgr", "IsOnPc"));
            domain.SetData("cfgmgrfile", setupHelper.GetItemValue(SetupHelper.Section.Drivers, "Cfgmgr", "PcFile"));
            domain.SetData("language", setupHelper.GetItemValue(SetupHelper.Section.Overrides, "forcelanguage", ""));
            domain.SetData("free", setupHelper.GetItemValue(SetupHelper.Section.General, "WinFreeSpaceBytes", "Value"));
            domain.SetData("net6missing", setupHelper.GetItemValue(SetupHelper.Section.General, "Net6NeededButMissing", "Value"));
            domain.SetData("image", setupHelper.FindImage("software1.png", true));
            domain.SetData("noimage", setupHelper.FindImage("nothing.png", false) ?? "null");
            WizardData.WizardError missing = WizardXml.GetError(true);
            domain.SetData("noimageerror", missing == null ? "null" : missing.Text);

            string held = Path.Combine(media, "locked", "held.dat");
            using (var stream = new FileStream(held, FileMode.Create, FileAccess.ReadWrite, FileShare.None))
            {
                error = setupHelper.Run(false, "__DOIT__ checkinuse \"$HELPERXML$\"",
                    new List<string> { "<path0><![CDATA[" + Path.Combine(media, "locked") + "]]></path0>" });
                domain.SetData("runinuse", error == null ? "ok" : error.Code + " " + error.Text);
                domain.SetData("inusefile", setupHelper.GetItemValue(SetupHelper.Section.InUse, "InUse0", "File"));
                domain.SetData("inusepid", setupHelper.GetItemValue(SetupHelper.Section.InUse, "InUse0", "Pid"));
                domain.SetData("inuse1", setupHelper.GetItemValue(SetupHelper.Section.InUse, "InUse1", "File") ?? "null");
            }
        }

        [Fact]
        public void SetupHelperRunsTheHelperAndAnswersFromItsReport()
        {
            WizardEnv.Init();
            string media = Env.NewDir("media");
            AppDomain domain = WizardEnv.NewWizardDomain(media);
            File.Copy(Path.Combine(WizardEnv.OutDir, "helper", "helper64.exe"), Path.Combine(media, "helper64.exe"));
            File.WriteAllText(Path.Combine(media, "wizard", "data", "setupwizard.xml"),
                "<setupwizard>\r\n" +
                "  <drivers><twain Path=\"drivers\\twain\\setup.exe\" Install=\"1\"/><isis Path=\"drivers\\isis\\setup.exe\"/>" +
                "<Cfgmgr PcFile=\"%ProgramFiles%\\velneto\\cfgmgr.exe\"/></drivers>\r\n" +
                "  <documentation><UserGuide Path=\"docs\\guide.pdf\" Install=\"1\"/></documentation>\r\n" +
                "  <drvlets><Drvlet0 CdPath=\"drvlets\\a\" Name=\"A\" PcPath=\"%ProgramFiles%\\velneto\\a\" PcFile=\"%ProgramFiles%\\velneto\\a\\a.exe\"/></drvlets>\r\n" +
                "</setupwizard>\r\n");
            Directory.CreateDirectory(Path.Combine(media, "drivers", "twain"));
            File.WriteAllText(Path.Combine(media, "drivers", "twain", "setup.exe"), "");
            Directory.CreateDirectory(Path.Combine(media, "docs"));
            File.WriteAllText(Path.Combine(media, "docs", "guide.pdf"), "");
            Directory.CreateDirectory(Path.Combine(media, "drvlets", "a"));
            Directory.CreateDirectory(Path.Combine(media, "locked"));
            File.WriteAllText(Path.Combine(media, "locked", "free.dat"), "");
            File.WriteAllText(Path.Combine(media, "override.ini"), "forcelanguage=de\r\n");
            File.WriteAllText(Path.Combine(media, "wizard", "data", "software1.png"), "");
            string cfgmgr = Path.Combine(OsFile.GetPathProgramFiles(), "velneto", "cfgmgr.exe");
            Directory.CreateDirectory(Path.GetDirectoryName(cfgmgr));
            File.WriteAllText(cfgmgr, "");
            try
            {
                domain.DoCallBack(SetupHelperCall);
                Assert.Equal("ok", domain.GetData("run"));
                Assert.Equal(Path.Combine(media, "drivers", "twain", "setup.exe"), domain.GetData("twain"));
                Assert.Equal("null", domain.GetData("isis"));
                Assert.Equal(Path.Combine(media, "docs", "guide.pdf"), domain.GetData("guide"));
                Assert.Equal("True", domain.GetData("recommended"));
                Assert.Equal("A", domain.GetData("drvletname"));
                Assert.Equal(Path.Combine(media, "drvlets", "a"), domain.GetData("drvletcd"));
                Assert.Equal("null", domain.GetData("drvlet1"));
                Assert.Equal("1", domain.GetData("cfgmgronpc"));
                Assert.Equal(cfgmgr, domain.GetData("cfgmgrfile"));
                Assert.Equal("de", domain.GetData("language"));
                Assert.True(long.Parse((string)domain.GetData("free")) > 0);
                Assert.Equal("6.0", domain.GetData("net6missing"));
                Assert.Equal(Path.Combine(media, "wizard", "data", "software1.png"), domain.GetData("image"));
                Assert.Equal("null", domain.GetData("noimage"));
                Assert.Equal("Missing file: nothing.png", domain.GetData("noimageerror"));
                Assert.Equal("ok", domain.GetData("runinuse"));
                Assert.Equal(Path.Combine(media, "locked", "held.dat"), domain.GetData("inusefile"));
                Assert.Equal(Process.GetCurrentProcess().Id.ToString(), domain.GetData("inusepid"));
                Assert.Equal("null", domain.GetData("inuse1"));
            }
            finally { AppDomain.Unload(domain); }
        }
    }
}
