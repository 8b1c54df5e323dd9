using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace Velneto.LorsaTix.Tests
{
    /// <summary>
    /// The setup wizard (set_up_wizard) started as its README command lays it out, one test per job.
    /// </summary>
    public class SetupWizardTests
    {
        private const int Canceled = 104;

        [Fact]
        public void InitialRunsTheHelperReadsTheDataAndListsTheSections()
        {
            using (var run = new SetupWizardRun())
            {
                run.Start();
                string state = run.WaitFor("Initial", s => s.Contains("|Next:Begin True True"));
                Assert.Contains("|Previous:False False|", state);
                Assert.Equal("Velneto LorsaTix Scanner Setup", run.Driver.Text(""));
                run.Driver.Click("wizardButtonNext");
                run.WaitFor("MediaType");
                Assert.Equal("Section_InstallType,Section_Eula,Section_Software,Section_Hardware,Section_TestScan,Section_Applications",
                    run.Driver.Rows("wizardListPanelSections").Replace("*", ""));
                Assert.Contains("<drivers>", File.ReadAllText(Path.Combine(run.Root, "CommonApplicationData", "velneto", "common", "log", "setuphelper.xml")));
                run.Driver.CloseWindow();
                Assert.Contains("|buttons:Yes,No", run.WaitForDialog());
                run.Driver.Answer(DialogResult.Yes);
                Assert.Equal(Canceled, run.Exit(20000));
            }
        }

        [Fact]
        public void InitialWithoutItsHelperOrWizardFolderGivesItsError()
        {
            using (var run = new SetupWizardRun(prepare: r => File.Delete(Path.Combine(r.Media, "helper64.exe"))))
            {
                run.Start();
                Assert.StartsWith("A file needed by the setup is missing: helper.exe", run.WaitForDialog());
                run.Driver.Answer(DialogResult.OK);
                Assert.NotEqual(0, run.Exit(20000));
            }
            using (var run = new SetupWizardRun(prepare: r => Directory.Move(Path.Combine(r.Media, "wizard"), Path.Combine(r.Media, "setup"))))
            {
                run.Start();
                Assert.StartsWith("A file needed by the setup is missing: wizard", run.WaitForDialog());
                run.Driver.Answer(DialogResult.OK);
                Assert.NotEqual(0, run.Exit(20000));
            }
        }

        /// <summary>
        /// What the address opener was given (it runs on its own, so give it a moment).
        /// </summary>
        private static string Explorer(SetupWizardRun run)
        {
            string log = Path.Combine(run.Root, "explorer.log");
            for (int i = 0; i < 100 && !File.Exists(log); i++) System.Threading.Thread.Sleep(50);
            System.Threading.Thread.Sleep(100);
            return File.Exists(log) ? File.ReadAllText(log) : "";
        }

        private static void ToLicence(SetupWizardRun run)
        {
            run.Start();
            run.WaitFor("Initial", s => s.Contains("|Next:Begin True True"));
            run.Driver.Click("wizardButtonNext");
            run.WaitFor("MediaType");
            run.Driver.ClickRow("wizardListSelection", "Media");
            run.WaitFor("MediaType", s => s.Contains("|Next:Next True True"));
            run.Driver.Click("wizardButtonNext");
            run.WaitFor("InstallType");
            run.Driver.Click("wizardButtonNext");
            run.WaitFor("SoftwareEula");
        }

        [Fact]
        public void MediaTypeOffersTheWebsiteOrTheMedia()
        {
            using (var run = new SetupWizardRun())
            {
                run.Start();
                run.WaitFor("Initial", s => s.Contains("|Next:Begin True True"));
                run.Driver.Click("wizardButtonNext");
                string state = run.WaitFor("MediaType");
                Assert.EndsWith("|Where do you want to get the software from?|Website,Media", state);
                Assert.Contains("|Next:Next False True|", state);
                run.Driver.ClickRow("wizardListSelection", "Website");
                run.WaitFor("MediaType", s => s.Contains("|Next:Next True True") && s.EndsWith("Website*,Media"));
                run.Driver.Click("wizardButtonNext");
                Assert.Equal(Canceled, run.Exit(20000));
                Assert.Equal("https://www.velneto.example/drivers" + Environment.NewLine, Explorer(run));
            }
            // off the media (no autorun.inf) there is nothing to choose
            using (var run = new SetupWizardRun(prepare: r => File.Delete(Path.Combine(r.Media, "autorun.inf"))))
            {
                run.Start();
                run.WaitFor("Initial", s => s.Contains("|Next:Begin True True"));
                run.Driver.Click("wizardButtonNext");
                run.WaitFor("InstallType");
            }
        }

        [Fact]
        public void InstallTypeTypicalOrAdvancedWithItsCustomPages()
        {
            using (var run = new SetupWizardRun())
            {
                run.Start();
                run.WaitFor("Initial", s => s.Contains("|Next:Begin True True"));
                run.Driver.Click("wizardButtonNext");
                run.WaitFor("MediaType");
                run.Driver.ClickRow("wizardListSelection", "Media");
                run.WaitFor("MediaType", s => s.Contains("|Next:Next True True"));
                run.Driver.Click("wizardButtonNext");
                Assert.EndsWith("|Choose the type of setup, then click Next.|Full*,Custom", run.WaitFor("InstallType"));
                run.Driver.ClickRow("wizardListSelection", "Custom");
                run.WaitFor("InstallType", s => s.EndsWith("Full,Custom*"));
                run.Driver.Click("wizardButtonNext");
                Assert.EndsWith("|SoftwareDrivers*,SoftwarePubs*,Hardware*,TestScan*,Applications*",
                    run.WaitFor("InstallType", s => s.Contains("Choose the steps")));
                // no test scan; the sections list follows
                run.Driver.ClickRow("wizardListSelection", "TestScan");
                run.WaitFor("InstallType", s => s.Contains("TestScan,"));
                run.Driver.Click("wizardButtonNext");
                Assert.EndsWith("|Twain*,Isis*,Wia*", run.WaitFor("InstallType", s => s.Contains("Choose the drivers")));
                run.Driver.ClickRow("wizardListSelection", "Isis");
                run.WaitFor("InstallType", s => s.EndsWith("Twain*,Isis,Wia*"));
                run.Driver.Click("wizardButtonNext");
                Assert.EndsWith("|UsersGuide*,ReferenceGuide,TwainGuide", run.WaitFor("InstallType", s => s.Contains("Choose the guides")));
                run.Driver.Click("wizardButtonNext");
                run.WaitFor("SoftwareEula");
                // Previous walks back through the custom pages
                run.Driver.Click("wizardButtonPrevious".Replace("Previous", "Prev"));
                run.WaitFor("InstallType", s => s.Contains("Choose the guides"));
                run.Driver.Click("wizardButtonPrev");
                run.WaitFor("InstallType", s => s.EndsWith("Twain*,Isis,Wia*"));
            }
        }

        [Fact]
        public void LicenceShowsAndNextAcceptsIt()
        {
            using (var run = new SetupWizardRun())
            {
                ToLicence(run);
                Assert.Contains("|Read the licence agreement. Click &Next to accept it.|", run.WaitFor("SoftwareEula"));
                Assert.StartsWith("LICENCE AGREEMENT", run.Driver.Text("labelInstructions"));
                run.Driver.Click("wizardButtonNext");
                run.WaitFor("Software", s => s.Contains("|Next:Next True True"), 60000);
            }
        }

        [Fact]
        public void SoftwareRunsTheDriverInstallerWithItsProgressResultAndDialogs()
        {
            using (var run = new SetupWizardRun())
            {
                ToLicence(run);
                run.Driver.Click("wizardButtonNext");
                string state = run.WaitFor("Software", s => s.Contains("|Next:Next True True"), 60000);
                Assert.Contains("|The software and the guides are installed. Click Next.|", state);
                string pc = Path.Combine(run.Root, "twain_32", "velneto", "lorsatix");
                foreach (string item in new[] { "twain/twain.txt", "isis/isis.txt", "wia/wia.txt", "userguide/userguide.txt" })
                {
                    Assert.True(File.Exists(Path.Combine(pc, item)), item);
                }
                string log = File.ReadAllText(run.Log);
                Assert.Contains("next component: Installing the guides (1 of 4)", log);
                Assert.Contains("next component: TWAIN driver (2 of 4)", log);
                Assert.Contains("File Copy: " + Path.Combine(pc, "wia", "wia.txt"),
                    File.ReadAllText(Path.Combine(run.Root, "CommonApplicationData", "velneto", "common", "log", "install.log")));
                run.Driver.Click("wizardButtonNext");
                run.WaitFor("Hardware");
            }
            // a newer version on the PC: a warning, then on
            using (var run = new SetupWizardRun(prepare: r =>
            {
                string install = Path.Combine(r.Root, "twain_32", "velneto", "lorsatix", "install");
                Directory.CreateDirectory(install);
                File.WriteAllText(Path.Combine(install, "version.txt"), "9.0.0.0");
            }))
            {
                ToLicence(run);
                run.Driver.Click("wizardButtonNext");
                Assert.Equal("A newer version (9.0.0.0) is already installed than the one on this media (1.0.0.0).|buttons:OK", run.WaitForDialog(60000));
                run.Driver.Answer(DialogResult.OK);
                run.WaitFor("Software", s => s.Contains("|Next:Next True True"));
            }
            // a driver file held by a running program: Abort, Retry or Ignore; Ignore runs the installer again, which
            // leaves that file and installs the rest
            string held = null;
            using (var run = new SetupWizardRun(prepare: r =>
            {
                held = Path.Combine(r.Root, "twain_32", "velneto", "lorsatix", "twain", "twain.txt");
                Directory.CreateDirectory(Path.GetDirectoryName(held));
                File.WriteAllText(held, "an older driver");
            }))
            using (var hold = new FileStream(held, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                ToLicence(run);
                run.Driver.Click("wizardButtonNext");
                string box = run.WaitForDialog(60000);
                Assert.StartsWith("A file is in use: " + held + " ", box);
                Assert.Equal("Abort,Ignore,Retry", string.Join(",", box.Split(':').Last().Split(',').OrderBy(b => b)));
                run.Driver.Answer(DialogResult.Ignore);
                run.WaitFor("Software", s => s.Contains("|Next:Next True True"), 60000);
                Assert.Equal("an older driver", File.ReadAllText(held));
                Assert.True(File.Exists(Path.Combine(run.Root, "twain_32", "velneto", "lorsatix", "wia", "wia.txt")));
            }
            // a guide missing from the driver installer's folder: Retry or Cancel; Cancel ends the setup failed with the installer's code
            using (var run = new SetupWizardRun(prepare: r => Directory.Delete(Path.Combine(r.Media, "drivers", "userguide"), true)))
            {
                ToLicence(run);
                run.Driver.Click("wizardButtonNext");
                string box = run.WaitForDialog(60000);
                Assert.StartsWith("The installer could not find a file: USERGUIDE " + Path.Combine(run.Media, "drivers", "userguide"), box);
                Assert.EndsWith("|buttons:Retry,Cancel", box);
                run.Driver.Answer(DialogResult.Cancel);
                Assert.Contains("|The setup did not complete.|", run.WaitFor("Completed"));
                run.Driver.Click("wizardButtonNext");
                Assert.Equal(14, run.Exit(20000));
            }
        }

        private const string UninstallKey = @"Software\Microsoft\Windows\CurrentVersion\Uninstall\kadrvlet LorsaTix Scanner";

        [Fact]
        public void SoftwareInstallsTheDriverletWithItsLogUninstallerAndUninstallEntry()
        {
            Microsoft.Win32.Registry.LocalMachine.DeleteSubKeyTree(UninstallKey, false);
            try
            {
                using (var run = new SetupWizardRun("Drvlet", r => File.WriteAllText(Path.Combine(r.Media, "unwizard", "net4", "set_up_unwizard.exe"), "uninstaller")))
                {
                    ToLicence(run);
                    run.Driver.Click("wizardButtonNext");
                    run.WaitFor("Software", s => s.Contains("|Next:Next True True"), 60000);
                    string pc = Path.Combine(run.Root, "ProgramFiles", "velneto", "drvlets", "lorsatix");
                    Assert.True(File.Exists(Path.Combine(pc, "drvlet.txt")));
                    Assert.StartsWith("arguments: --mode=install", File.ReadAllText(Path.Combine(pc, "installed.txt")));
                    Assert.True(File.Exists(Path.Combine(pc, "install", "unwizard", "net4", "set_up_unwizard.exe")));
                    Assert.True(File.Exists(Path.Combine(pc, "install", "unwizard", "data", "setupunwizard.xml")));
                    string log = File.ReadAllText(Path.Combine(pc, "install", "install.log"));
                    Assert.Contains("File Copy: ", log);
                    Assert.Contains("Execute Program: " + Path.Combine(pc, "drvletinstall.exe") + " --mode=uninstall", log);
                    Assert.Contains("RegDB Key: ", log);
                    using (var key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(UninstallKey))
                    {
                        Assert.Equal("Velneto LorsaTix Scanner Setup", key.GetValue("DisplayName"));
                        Assert.Contains("set_up_unwizard.exe\" -uil \"" + Path.Combine(pc, "install", "install.log") + "\" -64", (string)key.GetValue("UninstallString"));
                    }
                    Assert.Equal("running", File.ReadAllText(Path.Combine(run.Root, "System", "velneto", "kacfgmgr", "kacfgmgr.state")).Trim());
                }
                // a driverlet file held by a running program: Abort, Retry or Ignore; Retry checks again, Abort ends failed
                string held = null;
                using (var run = new SetupWizardRun("Drvlet", r =>
                {
                    held = Path.Combine(r.Root, "ProgramFiles", "velneto", "drvlets", "lorsatix", "drvlet.txt");
                    Directory.CreateDirectory(Path.GetDirectoryName(held));
                    File.WriteAllText(held, "an older driverlet");
                }))
                using (var hold = new FileStream(held, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    ToLicence(run);
                    run.Driver.Click("wizardButtonNext");
                    Assert.StartsWith("Velneto LorsaTix Scanner Setup cannot be updated while ", run.WaitForDialog(60000));
                    Assert.Equal("Abort,Ignore,Retry", string.Join(",", run.Driver.Dialog().Split(':').Last().Split(',').OrderBy(b => b)));
                    run.Driver.Answer(DialogResult.Retry);
                    Assert.StartsWith("Velneto LorsaTix Scanner Setup cannot be updated while ", run.WaitForDialog(60000));
                    run.Driver.Answer(DialogResult.Abort);
                    Assert.Contains("|The setup did not complete.|", run.WaitFor("Completed"));
                    run.Driver.Click("wizardButtonNext");
                    Assert.Equal(17, run.Exit(20000));
                    Assert.Equal("an older driverlet", File.ReadAllText(held));
                }
                // a driverlet on the PC newer than the media's, by a part over 99, is not replaced
                using (var run = new SetupWizardRun("Drvlet", r =>
                {
                    string pc = Path.Combine(r.Root, "ProgramFiles", "velneto", "drvlets", "lorsatix");
                    Directory.CreateDirectory(pc);
                    File.WriteAllText(Path.Combine(pc, "setupwizard.xml"), "<setupwizard><info><data version=\"2.0.0.0\" /></info></setupwizard>");
                    File.WriteAllText(Path.Combine(r.Media, "drvlets", "lorsatix", "setupwizard.xml"), "<setupwizard><info><data version=\"1.100.0.0\" /></info></setupwizard>");
                }))
                {
                    ToLicence(run);
                    run.Driver.Click("wizardButtonNext");
                    Assert.StartsWith("A newer version (2.0.0.0) is already installed than the one on this media (1.100.0.0).", run.WaitForDialog(60000));
                }
                // a configuration manager that will not stop: Retry or Cancel
                string state = null;
                using (var run = new SetupWizardRun("Drvlet", r => File.WriteAllText(state = Path.Combine(r.Root, "System", "velneto", "kacfgmgr", "kacfgmgr.state"), "busy")))
                {
                    ToLicence(run);
                    run.Driver.Click("wizardButtonNext");
                    Assert.Equal("Configuration Manager could not be stopped.|buttons:Retry,Cancel", run.WaitForDialog(60000));
                    File.WriteAllText(state, "running");
                    run.Driver.Answer(DialogResult.Retry);
                    run.WaitFor("Software", s => s.Contains("|Next:Next True True"), 60000);
                    Assert.Equal("running", File.ReadAllText(state).Trim());
                }
            }
            finally
            {
                Microsoft.Win32.Registry.LocalMachine.DeleteSubKeyTree(UninstallKey, false);
            }
        }

        private static void ToHardware(SetupWizardRun run)
        {
            ToLicence(run);
            run.Driver.Click("wizardButtonNext");
            run.WaitFor("Software", s => s.Contains("|Next:Next True True"), 60000);
            run.Driver.Click("wizardButtonNext");
        }

        [Fact]
        public void HardwareModelConnectionPicturesPairingIdAndFindScanner()
        {
            using (var run = new SetupWizardRun())
            {
                ToHardware(run);
                Assert.EndsWith("|Choose your scanner model.|1150,2150", run.WaitFor("Hardware", s => s.Contains("|Next:Next False")));
                run.Driver.ClickRow("wizardListSelection", "2150");
                run.WaitFor("Hardware", s => s.Contains("|Next:Next True True"));
                run.Driver.Click("wizardButtonNext");
                Assert.EndsWith("|How will the scanner connect to this computer?|PairingId,Usb*", run.WaitFor("Hardware", s => s.Contains("How will")));
                run.Driver.Click("wizardButtonNext");
                run.WaitFor("Hardware", s => s.Contains("|Connect the power supply to the scanner.|"));
                run.Driver.Click("wizardButtonNext");
                run.WaitFor("Hardware", s => s.Contains("|Connect the USB cable to the scanner and to this computer.|"));
                run.Driver.Click("wizardButtonNext");
                run.WaitFor("Hardware", s => s.Contains("|The scanner is connected. Run Hardware again to connect another scanner.|") && s.Contains("|Next:Next True True"));
                run.Driver.Click("wizardButtonNext");
                run.WaitFor("TestScan");
            }
            // over the network: the pairing ID; a scanner owned elsewhere offers a retry
            using (var run = new SetupWizardRun())
            {
                ToHardware(run);
                run.WaitFor("Hardware", s => s.Contains("|Next:Next False"));
                run.Driver.ClickRow("wizardListSelection", "2150");
                run.WaitFor("Hardware", s => s.Contains("|Next:Next True True"));
                run.Driver.Click("wizardButtonNext");
                run.WaitFor("Hardware", s => s.Contains("How will"));
                run.Driver.ClickRow("wizardListSelection", "PairingId");
                run.WaitFor("Hardware", s => s.EndsWith("PairingId*,Usb"));
                run.Driver.Click("wizardButtonNext");
                run.WaitFor("Hardware", s => s.Contains("|Connect the power supply to the scanner.|"));
                run.Driver.Click("wizardButtonNext");
                run.WaitFor("Hardware", s => s.Contains("|Connect the network cable to the scanner.|"));
                run.Driver.Click("wizardButtonNext");
                run.WaitFor("Hardware", s => s.Contains("|Enter the scanner's pairing ID, then click &Next.|"));
                Assert.Equal("Find the Pairing ID on the scanner's control panel and enter it below.", run.Driver.Text("labelPairingIdBefore"));
                run.Driver.Type("textBoxPairingId", "LX-2150-77");
                Environment.SetEnvironmentVariable("DEVICE_STUB_STATE", "notowner");
                try
                {
                    run.Driver.Click("wizardButtonNext");
                    Assert.Equal("The scanner is in use by another computer. Click here for help.\n\nDo you want to try again?|buttons:Yes,No", run.WaitForDialog());
                }
                finally
                {
                    Environment.SetEnvironmentVariable("DEVICE_STUB_STATE", null);
                }
                run.Driver.Answer(DialogResult.Yes);
                run.WaitFor("Hardware", s => s.Contains("|Enter the scanner's pairing ID"));
                Assert.Equal("LX-2150-77", run.Driver.Text("textBoxPairingId"));
                run.Driver.Click("wizardButtonNext");
                run.WaitFor("Hardware", s => s.Contains("|The scanner is connected.") && s.Contains("|Next:Next True True"));
            }
        }

        /// <summary>
        /// Takes sections out through the data (removedsections).
        /// </summary>
        private static Action<SetupWizardRun> Without(params string[] sections)
        {
            return r => File.WriteAllText(r.DataXml, File.ReadAllText(r.DataXml).Replace("</setupwizard>",
                "  <removedsections>" + string.Concat(sections.Select(x => "<section>" + x + "</section>")) + "</removedsections>\n</setupwizard>"));
        }

        [Fact]
        public void TestScanShowsItsStepsThenScansWithFrontAndBackAndOffersRetry()
        {
            using (var run = new SetupWizardRun(prepare: Without("Hardware")))
            {
                ToHardware(run);
                run.WaitFor("TestScan", s => s.Contains("|Adjust the side guides to the width of the page.|"));
                run.Driver.Click("wizardButtonNext");
                run.WaitFor("TestScan", s => s.Contains("|Place the page face down, top edge first.|"));
                Environment.SetEnvironmentVariable("DEVICE_STUB_BUSY", "1");
                try
                {
                    run.Driver.Click("wizardButtonNext");
                    Assert.Equal("The scanner is busy. Close any application using it.\n\nDo you want to try again?|buttons:Yes,No", run.WaitForDialog());
                }
                finally
                {
                    Environment.SetEnvironmentVariable("DEVICE_STUB_BUSY", null);
                }
                run.Driver.Answer(DialogResult.Yes);
                run.WaitFor("TestScan", s => s.Contains("|Place the page face down, top edge first.|"));
                run.Driver.Click("wizardButtonNext");
                run.WaitFor("TestScan", s => s.Contains("|The test scan worked.|") && s.Contains("|Next:Next True True"));
                Assert.NotEqual("", run.Driver.Picture("wizardPanelTestScanImage"));
                Assert.Equal("Front", run.Driver.Text("wizardLabelTestScanFront"));
                Assert.Equal("Back", run.Driver.Text("wizardLabelTestScanBack"));
                run.Driver.Click("wizardButtonNext");
                run.WaitFor("Applications");
            }
        }

        [Fact]
        public void ApplicationsListRunsTheInstallerThenCompletedOffersTheWebsiteAndModel()
        {
            using (var run = new SetupWizardRun(prepare: Without("Hardware", "TestScan")))
            {
                ToHardware(run);
                string state = run.WaitFor("Applications");
                Assert.EndsWith("|Choose an application to install. Click Next when you are done.|0,1", state);
                run.Driver.ClickRow("wizardListSelection", "0");
                run.WaitFor("Applications", s => File.Exists(Path.Combine(run.Root, "ProgramFiles", "SmartTouch", "install.log")));
                Assert.True(File.Exists(Path.Combine(run.Root, "ProgramFiles", "SmartTouch", "smarttouch.txt")));
                Assert.False(Directory.Exists(Path.Combine(run.Root, "ProgramFiles", "Capture")));
                run.Driver.Click("wizardButtonNext");
                Assert.EndsWith("|Would you like to visit the website to get more applications?|Website*,NoApp", run.WaitFor("Completed"));
                run.Driver.Click("wizardButtonNext");
                Assert.EndsWith("|Choose your scanner model.|1150,2150", run.WaitFor("Completed", s => s.Contains("|Next:Done False True")));
                run.Driver.ClickRow("wizardListSelection", "2150");
                run.WaitFor("Completed", s => s.Contains("|Next:Done True True"));
                run.Driver.Click("wizardButtonNext");
                Assert.Equal(0, run.Exit(20000));
                Assert.Equal("https://www.velneto.example/apps" + Environment.NewLine, Explorer(run));
            }
            // told not to offer the website: the success picture, and Done ends the setup
            using (var run = new SetupWizardRun(prepare: r =>
            {
                Without("Hardware", "TestScan", "Applications")(r);
                File.WriteAllText(Path.Combine(r.Media, "override.ini"), "skipdownloadapps=1\n");
            }))
            {
                ToHardware(run);
                Assert.Contains("|The setup is complete.|", run.WaitFor("Completed", s => s.Contains("|Next:Done True True")));
                run.Driver.Click("wizardButtonNext");
                Assert.Equal(0, run.Exit(20000));
            }
        }

        [Fact]
        public void DocumentationListsTheGuidesAndAClickOpensOne()
        {
            using (var run = new SetupWizardRun())
            {
                run.Start();
                run.WaitFor("Initial", s => s.Contains("|Next:Begin True True"));
                // the Documents button is kept hidden (MainForm.5.cs ShowButton); its handler opens the section
                run.Driver.Handler("wizardButtonDocs_Click");
                string state = run.WaitFor("Documentation");
                Assert.EndsWith("|Click a guide to open it.|0,1,2", state);
                run.Driver.ClickRow("wizardListSelection", "0");
                Assert.Equal(Path.Combine(run.Media, "docs", "UserGuide.pdf") + Environment.NewLine, Explorer(run));
                run.WaitFor("Documentation", s => s.Contains("|Next:Done True True"));
            }
        }

        [Fact]
        public void ExitEscapeAndTheWindowsXPromptAndEndCanceled()
        {
            using (var run = new SetupWizardRun())
            {
                run.Start();
                run.WaitFor("Initial", s => s.Contains("|Next:Begin True True"));
                run.Driver.Click("wizardButtonNext");
                run.WaitFor("MediaType");
                run.Driver.Escape();
                Assert.Equal("The setup is not finished. Do you want to exit anyway?|buttons:Yes,No", run.WaitForDialog());
                run.Driver.Answer(DialogResult.No);
                run.WaitFor("MediaType");
                run.Driver.Handler("wizardButtonExit_Click");
                run.WaitForDialog();
                run.Driver.Answer(DialogResult.No);
                run.WaitFor("MediaType");
                run.Driver.CloseWindow();
                run.WaitForDialog();
                run.Driver.Answer(DialogResult.Yes);
                Assert.Equal(Canceled, run.Exit(20000));
            }
        }

        [Fact]
        public void SilentInstallsWithoutAScreen()
        {
            using (var run = new SetupWizardRun())
            {
                Assert.Equal(0, run.Run(60000, "-s"));
                Assert.True(File.Exists(Path.Combine(run.Root, "twain_32", "velneto", "lorsatix", "twain", "twain.txt")));
                Assert.Contains("StartSection: Completed", File.ReadAllText(run.Log));
            }
        }

        [Fact]
        public void HardwareNeededUsageAndTwoActionsGiveTheirCodes()
        {
            using (var run = new SetupWizardRun())
            {
                Assert.Equal(88, run.Run(30000, "-hn"));
            }
            using (var run = new SetupWizardRun(prepare: r => File.WriteAllText(r.DataXml, File.ReadAllText(r.DataXml).Replace("<multiple>1</multiple>", "<multiple>0</multiple>"))))
            {
                Assert.Equal(0, run.Run(30000, "-hn"));
            }
            using (var run = new SetupWizardRun())
            {
                Assert.Equal(-4, run.Run(30000, "-x"));
                Assert.Contains("unexpected command-line option: -x", File.ReadAllText(run.Log));
                Assert.Contains("Usage: set_up_wizard [action [action parameters]]", File.ReadAllText(run.Log));
            }
            using (var run = new SetupWizardRun())
            {
                Assert.Equal(-4, run.Run(30000, "-hi", "-hn"));
                Assert.Contains("cannot do two actions: HardwareInstall HardwareNeeded", File.ReadAllText(run.Log));
            }
        }

        [Fact]
        public void HardwareOnlyCopyInstallsAndUninstalls()
        {
            // the program group folder is made by the copy when it is not there yet
            using (var run = new SetupWizardRun())
            {
                Assert.False(Directory.Exists(Path.Combine(run.Root, "CommonPrograms", "Velneto")));
                Assert.Equal(0, run.Run(30000, "-hi", "-pg", "Velneto\\LorsaTix", "-pf", "Velneto\\LorsaTix\\i1150", "-src", run.Media));
                string dest = Path.Combine(run.Root, "ProgramFilesX86", "Velneto", "LorsaTix", "i1150", "SetupScanner");
                Assert.True(File.Exists(Path.Combine(dest, "helper64.exe")));
                string data = File.ReadAllText(Path.Combine(dest, "wizard", "data", "setupwizard.xml"));
                Assert.Contains("<installedcopy>1</installedcopy>", data);
                Assert.False(File.Exists(Path.Combine(dest, "wizard", "data", "software1.png")));
                Assert.True(File.Exists(Path.Combine(dest, "wizard", "data", "hardware1.png")));
                Assert.Contains("set_up_wizard.exe", File.ReadAllText(Path.Combine(run.Root, "CommonPrograms", "Velneto", "LorsaTix", "CS.BAT")));

                Assert.Equal(0, run.RunAt(Path.Combine(dest, "wizard", "net4"), 30000, "-hu", "-pg", "Velneto\\LorsaTix", "-del"));
                Assert.False(Directory.Exists(dest));
                Assert.False(Directory.Exists(Path.Combine(run.Root, "ProgramFilesX86", "Velneto")));
            }
        }

        [Fact]
        public void ServerOverrideVrsCfgMgrAndDriverletArgumentsReachTheirCode()
        {
            // -srv: the hardware and the test scan are not chosen on a server
            using (var run = new SetupWizardRun())
            {
                run.Start("-srv");
                run.WaitFor("Initial", s => s.Contains("|Next:Begin True True"));
                run.Driver.Click("wizardButtonNext");
                run.WaitFor("MediaType");
                run.Driver.ClickRow("wizardListSelection", "Media");
                run.WaitFor("MediaType", s => s.Contains("|Next:Next True True"));
                run.Driver.Click("wizardButtonNext");
                run.WaitFor("InstallType");
                run.Driver.ClickRow("wizardListSelection", "Custom");
                run.WaitFor("InstallType", s => s.EndsWith("Full,Custom*"));
                run.Driver.Click("wizardButtonNext");
                Assert.EndsWith("|SoftwareDrivers*,SoftwarePubs*,Hardware,TestScan,Applications*", run.WaitFor("InstallType", s => s.Contains("Choose the steps")));
            }
            // -ovr: the overrides of the zip (no test scan); -vrs: the VRS title
            using (var run = new SetupWizardRun(prepare: r =>
            {
                using (var zip = new ZipArchive(File.Create(Path.Combine(r.Media, "ovr.zip")), ZipArchiveMode.Create))
                using (var writer = new StreamWriter(zip.CreateEntry("override.ini").Open()))
                {
                    writer.Write("skiptestscansteps=1\n");
                }
            }))
            {
                run.Start("-ovr", Path.Combine(run.Media, "ovr.zip"), "-vrs");
                run.WaitFor("Initial", s => s.Contains("|Next:Begin True True"));
                Assert.Equal("Velneto LorsaTix VRS Setup", run.Driver.Text(""));
                run.Driver.Click("wizardButtonNext");
                run.WaitFor("MediaType");
                Assert.Equal("Section_InstallType,Section_Eula,Section_Software,Section_Hardware,Section_Applications",
                    run.Driver.Rows("wizardListPanelSections").Replace("*", ""));
            }
            // -nostartcfgmgr leaves a busy configuration manager alone; -drvlet<name> ... -drvletend reach its installer
            string state = null;
            using (var run = new SetupWizardRun("Drvlet", r => File.WriteAllText(state = Path.Combine(r.Root, "System", "velneto", "kacfgmgr", "kacfgmgr.state"), "busy")))
            {
                Assert.Equal(0, run.Run(60000, "-s", "-nostartcfgmgr", "-drvletlorsatix", "--usb=1", "--log", "-drvletend"));
                string pc = Path.Combine(run.Root, "ProgramFiles", "velneto", "drvlets", "lorsatix");
                Assert.StartsWith("arguments: --mode=install --silent --usb=1 --log", File.ReadAllText(Path.Combine(pc, "installed.txt")));
                Assert.Contains("skip restart of cfgmgr", File.ReadAllText(Path.Combine(pc, "install", "install.log")));
                Assert.Equal("busy", File.ReadAllText(state));
            }
            Microsoft.Win32.Registry.LocalMachine.DeleteSubKeyTree(UninstallKey, false);
        }
    }
}
