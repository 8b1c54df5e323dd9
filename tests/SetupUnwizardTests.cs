using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace Velneto.LorsaTix.Tests
{
    /// <summary>
    /// The uninstaller set_up_unwizard, started by the README's command (apps/set_up_unwizard/run.sh)
    /// on an install folder laid out here as the setup wizard lays it out: the program in
    /// unwizard/net4, its data unwizard/data/setupunwizard.xml, the helper, and an install.log in the
    /// setup wizard's format that lists them after the lines a test gives. Each install has its own
    /// LORSATIX_ROOT (Program Files, System and the log folder lie under it).
    /// </summary>
    public class SetupUnwizardTests
    {
        private static readonly string Top = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(typeof(SetupUnwizardTests).Assembly.Location), "..", ".."));
        private const int MissingFile = 14;
        private const int Canceled = 104;

        private class Install
        {
            public string Dir, Root, Log, Net;
            public string Pc(string a_strPath) { return Path.Combine(Root, a_strPath); }
            public string UnLog { get { string f = Pc("CommonApplicationData/velneto/common/log/setupunwizard.log"); return File.Exists(f) ? File.ReadAllText(f) : ""; } }
        }

        /// <summary>
        /// An install folder with the wizard data (settings XML), the program and the helper, and an
        /// install.log of the lines for the uninstaller's own files followed by the given lines (the
        /// setup wizard ends it with the uninstall entry's RegDB lines); {pc} stands for the install's root.
        /// </summary>
        private static Install NewInstall(string a_strSettings, params string[] a_astrLog)
        {
            Install install = new Install { Dir = Env.NewDir("unwiz-install"), Root = Env.NewDir("unwiz-root") };
            install.Log = Path.Combine(install.Dir, "install.log");
            install.Net = Path.Combine(install.Dir, "unwizard", "net4");
            string data = Path.Combine(install.Dir, "unwizard", "data");
            Directory.CreateDirectory(install.Net);
            Directory.CreateDirectory(data);
            List<string> lines = new[] { install.Dir + "/unwizard", install.Net, data }.Select(d => "Made Dir: " + d).ToList();
            File.WriteAllText(Path.Combine(data, "setupunwizard.xml"), "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<setupunwizard><settings>" + a_strSettings + "</settings></setupunwizard>\n");
            lines.Add("File Copy: " + Path.Combine(data, "setupunwizard.xml"));
            foreach (string file in Directory.GetFiles(Path.Combine(Top, "out/set_up_unwizard")).Concat(new[] { Path.Combine(Top, "out/helper/helper64.exe") }))
            {
                string copy = Path.Combine(Path.GetFileName(file) == "helper64.exe" ? install.Dir : install.Net, Path.GetFileName(file));
                File.Copy(file, copy);
                lines.Add("File Copy: " + copy);
            }
            lines.AddRange(a_astrLog.Select(l => l.Replace("{pc}", install.Root)));
            File.WriteAllText(install.Log, string.Join("", lines.Select(l => l + "\r\n")));
            return install;
        }

        /// <summary>
        /// A program the log or the data names: a shell script (named .exe) that records its
        /// arguments and KDS_UNINSTALL_WIZARD in a_strRecord, then exits with a_iExit.
        /// </summary>
        private static void NewProgram(string a_strPath, string a_strRecord, int a_iExit)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(a_strPath));
            File.WriteAllText(a_strPath, "#!/bin/sh\necho \"$* $KDS_UNINSTALL_WIZARD\" >> '" + a_strRecord + "'\nexit " + a_iExit + "\n");
            Process.Start("chmod", "+x '" + a_strPath + "'").WaitForExit();
        }

        /// <summary>
        /// Starts the README's command on the install folder and waits for the uninstaller's exit code.
        /// </summary>
        private static int Run(Install a_install, Dictionary<string, string> a_env, params string[] a_astrArgs)
        {
            ProcessStartInfo psi = new ProcessStartInfo("bash", string.Join(" ", new[] { Path.Combine(Top, "apps/set_up_unwizard/run.sh"), a_install.Dir }.Concat(a_astrArgs).Select(a => "'" + a + "'")));
            psi.UseShellExecute = false;
            psi.EnvironmentVariables["LORSATIX_ROOT"] = a_install.Root;
            foreach (KeyValuePair<string, string> kv in a_env ?? new Dictionary<string, string>())
            {
                psi.EnvironmentVariables[kv.Key] = kv.Value;
            }
            using (Process process = Process.Start(psi))
            {
                if (!process.WaitForExit(90000))
                {
                    process.Kill();
                    throw new TimeoutException("set_up_unwizard did not end");
                }
                return process.ExitCode;
            }
        }

        private static readonly string[] ScannerLog =
        {
            "Made Dir: {pc}/ProgramFiles/Velneto",
            "Made Dir: {pc}/ProgramFiles/Velneto/Scanner",
            "File Copy: {pc}/ProgramFiles/Velneto/Scanner/scanner.dll",
            "File Copy: {pc}/ProgramFiles/Velneto/Scanner/drvlet.exe",
            "File Copy: {pc}/System/velneto.sys",
            "InUse Check: \"{pc}/ProgramFiles/Velneto/Scanner\" \"Velneto Scanner\"",
            "Execute Program: {pc}/ProgramFiles/Velneto/Scanner/drvlet.exe --mode=uninstall --silent",
            "RegDB Key: Software\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\kadrvlet Velneto Scanner",
            "RegDB Val: \"{pc}/unwizard/net4/set_up_unwizard.exe\" -uil \"{pc}/install.log\" -64",
            "RegDB Name: UninstallString",
            "RegDB Root: 2",
        };

        private static Install NewScannerInstall(string a_strSettings = "<title>Velneto Scanner</title><type>Drivers</type>")
        {
            Install install = NewInstall(a_strSettings, ScannerLog);
            NewProgram(install.Pc("ProgramFiles/Velneto/Scanner/drvlet.exe"), install.Pc("drvlet.txt"), 0);
            File.WriteAllText(install.Pc("ProgramFiles/Velneto/Scanner/scanner.dll"), "dll");
            Directory.CreateDirectory(install.Pc("System"));
            File.WriteAllText(install.Pc("System/velneto.sys"), "sys");
            return install;
        }

        [Fact]
        public void Initial_RunsFromUnwizardNet_ElsewhereReportsItsError()
        {
            // a bare folder: the README's command lays out program, data and log, the wizard moves on
            Install install = new Install { Dir = Env.NewDir("unwiz-install"), Root = Env.NewDir("unwiz-root") };
            Assert.Equal(0, Run(install, null, "-s"));
            Assert.Contains("root directory: " + install.Dir + "/unwizard", install.UnLog);
            Assert.Contains("found item: tag= value=Velneto Scanner", install.UnLog);
            Assert.Contains("StartSection: Confirmation", install.UnLog);
            Assert.Empty(Directory.GetFileSystemEntries(install.Dir));

            // the same program one folder off: <install>/other/net4
            Install other = NewInstall("<title>Velneto Scanner</title>");
            Directory.Move(Path.Combine(other.Dir, "unwizard"), Path.Combine(other.Dir, "other"));
            ProcessStartInfo psi = new ProcessStartInfo("mono", "'" + Path.Combine(other.Dir, "other/net4/set_up_unwizard.exe") + "' -uil '" + other.Log + "' -s") { UseShellExecute = false };
            psi.EnvironmentVariables["LORSATIX_ROOT"] = other.Root;
            using (Process process = Process.Start(psi))
            {
                Assert.True(process.WaitForExit(60000));
                Assert.Equal(MissingFile, process.ExitCode);
            }
            Assert.Contains("not within a 'wizard' folder: " + other.Dir + "/other", other.UnLog);
            Assert.DoesNotContain("StartSection: Confirmation", other.UnLog);
            Assert.True(File.Exists(other.Log));
        }

        [Fact]
        public void Confirmation_ShowsTheTextsOfTheTitleAndTheUserDataBox_NoEndsCanceled()
        {
            Install install = NewInstall("<title>Velneto Scanner</title><type>GenericApp</type><appprgname>Velneto Capture</appprgname><appprgfile>Velneto/Capture</appprgfile><appprglnkto>capture.exe</appprglnkto><appuninstallflags>01</appuninstallflags>");
            NewProgram(install.Pc("ProgramFiles/Velneto/Capture/capture.exe"), install.Pc("capture.txt"), 0);
            List<string> shown;
            Assert.Equal(Canceled, UnwizardDomain.Run(install.Net, install.Root, new[] { "-uil", install.Log, "-64" }, out shown, "No"));
            Assert.Equal("Velneto Scanner", shown[0].Split('\n')[0]);
            Assert.Contains("This removes Velneto Capture and the files it installed from this computer.", shown[0]);
            Assert.Contains("Also remove the user data", shown[0]);
            Assert.Contains("Do you want to remove Velneto Capture?", shown[0]);
            Assert.True(File.Exists(install.Log));
            Assert.False(File.Exists(install.Pc("capture.txt")));

            // no title and no user data flag: the unknown texts, no check box
            install = NewInstall("<type>Drivers</type><appprgfile>Velneto/Capture</appprgfile><appprglnkto>capture.exe</appprglnkto><appuninstallflags>0</appuninstallflags>");
            Assert.Equal(Canceled, UnwizardDomain.Run(install.Net, install.Root, new[] { "-uil", install.Log, "-64" }, out shown, "No"));
            Assert.Equal("Uninstall", shown[0].Split('\n')[0]);
            Assert.Contains("This removes the software from this computer.", shown[0]);
            Assert.Contains("Do you want to go on?", shown[0]);
            Assert.DoesNotContain("Also remove the user data", shown[0]);
        }

        [Fact]
        public void Yes_ReplaysTheInstallLogBackwards()
        {
            Install install = NewScannerInstall();
            // the data the setup wizard installs for a driverlet, which names the running configuration manager
            File.Copy(Path.Combine(Top, "apps/set_up_wizard/media/unwizard/data/setupunwizard.xml"), Path.Combine(install.Dir, "unwizard/data/setupunwizard.xml"), true);
            string cfgmgr = install.Pc("System/velneto/kacfgmgr/kacfgmgr.exe");
            Directory.CreateDirectory(Path.GetDirectoryName(cfgmgr));
            File.Copy(Path.Combine(Top, "out/stubs/cfgmgr/kacfgmgr.exe"), cfgmgr);
            File.WriteAllText(install.Pc("System/velneto/kacfgmgr/kacfgmgr.state"), "running");
            Assert.Equal(0, Run(install, null, "-s"));
            Assert.Equal("--mode=uninstall --silent \n", File.ReadAllText(install.Pc("drvlet.txt")));
            Assert.False(Directory.Exists(install.Pc("ProgramFiles/Velneto")));
            Assert.True(File.Exists(install.Pc("System/velneto.sys")));
            Assert.Empty(Directory.GetFileSystemEntries(install.Dir));
            string log = install.UnLog;
            Assert.Contains("found nothing in-use", log);
            Assert.Contains("keep reg in list (del): 2\\Software\\Microsoft\\Windows\\CurrentVersion\\Uninstall\\kadrvlet Velneto Scanner\\UninstallString", log);
            Assert.Contains("Key does not exist: 2\\Software", log);    // OsReg is Windows only
            Assert.Contains("status: 9 9", log);
            // stopped before the replay, started again after it
            int stop = log.IndexOf("execute: " + cfgmgr + " -ox"), replay = log.IndexOf("Execute Program: "), start = log.IndexOf("execute: " + cfgmgr + " -os");
            Assert.True(0 <= stop && stop < replay && replay < start, log);
            Assert.Equal("running", File.ReadAllText(install.Pc("System/velneto/kacfgmgr/kacfgmgr.state")).Trim());
        }

        [Fact]
        public void Yes_FileHeldOpenByARunningProgramGivesTheInUseAbortRetryIgnore()
        {
            Install install = NewScannerInstall();
            using (Process holder = Process.Start(new ProcessStartInfo("bash", "-c 'exec 3<\"$0\"; exec sleep 60' '" + install.Pc("ProgramFiles/Velneto/Scanner/scanner.dll") + "'") { UseShellExecute = false }))
            {
                try
                {
                    Thread.Sleep(300);
                    List<string> shown;
                    UnwizardDomain.Run(install.Net, install.Root, new[] { "-uil", install.Log, "-64" }, out shown, "Yes", "Retry", "Abort");
                    Assert.Equal(3, shown.Count);
                    foreach (string dialog in shown.Skip(1))
                    {
                        Assert.Contains("'Velneto Scanner' is in use by 'sleep'", dialog);
                        Assert.Contains("Abort", dialog);
                        Assert.Contains("Retry", dialog);
                        Assert.Contains("Ignore", dialog);
                    }
                    Assert.True(File.Exists(install.Pc("ProgramFiles/Velneto/Scanner/scanner.dll")));
                    Assert.True(File.Exists(install.Log));

                    // silent: the answer is Ignore, which goes on without the in-use check
                    Assert.Equal(0, Run(install, null, "-s"));
                    Assert.False(Directory.Exists(install.Pc("ProgramFiles/Velneto")));
                }
                finally
                {
                    holder.Kill();
                }
            }
        }

        [Fact]
        public void LogOnly_OnlyLogsWhatItWouldDo()
        {
            Install install = NewScannerInstall();
            Assert.Equal(0, Run(install, new Dictionary<string, string> { { "KDS_UNINSTALL_LOGONLY", "0" } }, "-s"));
            Assert.False(File.Exists(install.Pc("drvlet.txt")));
            Assert.True(File.Exists(install.Pc("ProgramFiles/Velneto/Scanner/scanner.dll")));
            Assert.True(File.Exists(install.Log));
            Assert.True(File.Exists(Path.Combine(install.Net, "set_up_unwizard.exe")));
            string log = install.UnLog;
            Assert.Contains("UN: program: '" + install.Pc("ProgramFiles/Velneto/Scanner/drvlet.exe") + "' --mode=uninstall --silent", log);
            Assert.Contains("UN: delete file: " + install.Pc("ProgramFiles/Velneto/Scanner/scanner.dll"), log);
            Assert.Contains("UN: delete dir: " + install.Pc("ProgramFiles/Velneto"), log);
            Assert.Contains("UN: delete dir: " + install.Net, log);
        }

        [Fact]
        public void UserData_RunsTheApplicationWithUi1First_ItsFailureIsReported()
        {
            const string settings = "<title>Velneto Scanner</title><appprgfile>Velneto/Capture</appprgfile><appprglnkto>capture.exe</appprglnkto><appuninstallflags>1</appuninstallflags>";
            Install install = NewScannerInstall(settings);
            NewProgram(install.Pc("ProgramFiles/Velneto/Capture/capture.exe"), install.Pc("capture.txt"), 0);
            Assert.Equal(0, Run(install, null, "-s"));
            Assert.Equal("-ui 1 true\n", File.ReadAllText(install.Pc("capture.txt")));
            Assert.False(File.Exists(install.Log));

            install = NewScannerInstall(settings);
            NewProgram(install.Pc("ProgramFiles/Velneto/Capture/capture.exe"), install.Pc("capture.txt"), 3);
            Run(install, null, "-s");
            Assert.Contains("***app failed 3", install.UnLog);
            Assert.True(File.Exists(install.Log));
            Assert.True(File.Exists(install.Pc("ProgramFiles/Velneto/Scanner/scanner.dll")));
        }

        [Fact]
        public void Unwise_WithNoneEmbeddedReportsItsError()
        {
            Install install = NewScannerInstall();
            Assert.Equal(MissingFile, Run(install, new Dictionary<string, string> { { "KDS_UNINSTALL_UNWISE", "1" } }, "-s", "-uie", Path.Combine(install.Dir, "UNWISE.EXE")));
            Assert.Contains("Uninstall exe - missing and resource 'UNWISE' missing", install.UnLog);
            Assert.True(File.Exists(install.Pc("ProgramFiles/Velneto/Scanner/scanner.dll")));
            Assert.False(File.Exists(install.Pc("drvlet.txt")));
        }

        [Fact]
        public void DeleteOnExit_WaitsForTheProcessThenDeletesTheListedFiles()
        {
            Install install = NewInstall("<title>Velneto Scanner</title>");
            string folder = Env.NewDir("unwiz-exit");
            File.WriteAllText(Path.Combine(folder, "a.txt"), "a");
            Directory.CreateDirectory(Path.Combine(folder, "sub"));
            string list = Path.Combine(Env.NewDir("unwiz-list"), "list.txt");
            File.WriteAllLines(list, new[] { Path.Combine(folder, "a.txt"), "", Path.Combine(folder, "sub") });
            using (Process sleeper = Process.Start(new ProcessStartInfo("sleep", "2") { UseShellExecute = false }))
            {
                Assert.Equal(0, Run(install, null, "-de", sleeper.Id.ToString(), list));
                Assert.True(sleeper.HasExited);
            }
            Assert.Empty(Directory.GetFileSystemEntries(folder));
            Assert.False(File.Exists(list));
            Assert.False(File.Exists(Path.Combine(install.Net, "set_up_unwizard.exe")));
        }
    }

    /// <summary>
    /// Runs the installed program's Main in an application domain of its own whose base folder is
    /// unwizard/net4 (as when started from there) and clicks the buttons with the given texts one by
    /// one as they show; returns the exit code and what each window showed when its button was clicked
    /// (its title, then the texts of its visible controls).
    /// </summary>
    public class UnwizardDomain : MarshalByRefObject
    {
        public static int Run(string a_strNet, string a_strRoot, string[] a_astrArgs, out List<string> a_listShown, params string[] a_astrClicks)
        {
            AppDomain domain = AppDomain.CreateDomain("set_up_unwizard", null, new AppDomainSetup { ApplicationBase = a_strNet + "/" });
            string root = Environment.GetEnvironmentVariable("LORSATIX_ROOT");
            Environment.SetEnvironmentVariable("LORSATIX_ROOT", a_strRoot);
            try
            {
                UnwizardDomain unwizard = (UnwizardDomain)domain.CreateInstanceFromAndUnwrap(typeof(UnwizardDomain).Assembly.Location, typeof(UnwizardDomain).FullName);
                string[] shown;
                int exit = unwizard.RunHere(a_astrArgs, a_astrClicks, out shown);
                a_listShown = shown.ToList();
                return exit;
            }
            finally
            {
                Environment.SetEnvironmentVariable("LORSATIX_ROOT", root);
            }
        }

        public int RunHere(string[] a_astrArgs, string[] a_astrClicks, out string[] a_astrShown)
        {
            MethodInfo main = Assembly.Load("set_up_unwizard").GetType("Velneto.LorsaTix.SetupUnwizard.Program").GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static);
            int exit = -1;
            List<string> shown = new List<string>();
            Thread ui = new Thread(() => exit = (int)main.Invoke(null, new object[] { a_astrArgs }));
            ui.SetApartmentState(ApartmentState.STA);
            ui.Start();
            for (DateTime end = DateTime.Now.AddSeconds(60); shown.Count < a_astrClicks.Length && ui.IsAlive && DateTime.Now < end; Thread.Sleep(200))
            {
                foreach (Form form in Application.OpenForms.Cast<Form>().ToArray())
                {
                    try
                    {
                        form.Invoke((MethodInvoker)(() =>
                        {
                            Button button = shown.Count < a_astrClicks.Length ? All(form).OfType<Button>().FirstOrDefault(b => b.Visible && b.Enabled && b.Text == a_astrClicks[shown.Count]) : null;
                            if (button != null && form.Visible && form.Enabled)
                            {
                                shown.Add(form.Text + "\n" + string.Join("\n", All(form).Where(c => c.Visible && !string.IsNullOrEmpty(c.Text)).Select(c => c.Text)));
                                button.PerformClick();
                            }
                        }));
                    }
                    catch (Exception)
                    {
                        // the form closed meanwhile
                    }
                }
            }
            ui.Join(60000);
            a_astrShown = shown.ToArray();
            return exit;
        }

        private static IEnumerable<Control> All(Control a_control)
        {
            foreach (Control control in a_control.Controls)
            {
                yield return control;
                foreach (Control child in All(control))
                {
                    yield return child;
                }
            }
        }
    }
}
