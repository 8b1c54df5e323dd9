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
    /// on an install folder made here: unwizard/data/setupunwizard.xml and an install.log in the
    /// setup wizard's format; the script adds the program under unwizard/net4 and its files to the log.
    /// Each run has its own LORSATIX_ROOT (Program Files, System, the log folder).
    /// </summary>
    public class SetupUnwizardTests
    {
        private static readonly string Top = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(typeof(SetupUnwizardTests).Assembly.Location), "..", ".."));
        private const int Canceled = 104, MissingFile = 102;

        private class Install
        {
            public string Dir, Root, Log;
            public string Pc(string a_strPath) { return Path.Combine(Root, a_strPath); }
            public string UnLog { get { string f = Path.Combine(Root, "CommonApplicationData/velneto/common/log/setupunwizard.log"); return File.Exists(f) ? File.ReadAllText(f) : ""; } }
        }

        /// <summary>
        /// An install folder with the wizard data (settings XML) and install.log lines; {pc} in a
        /// line stands for this run's root, {install} for the install folder.
        /// </summary>
        private static Install NewInstall(string a_strSettings, params string[] a_astrLog)
        {
            Install install = new Install { Dir = Env.NewDir("unwiz-install"), Root = Env.NewDir("unwiz-root") };
            install.Log = Path.Combine(install.Dir, "install.log");
            string data = Path.Combine(install.Dir, "unwizard", "data");
            Directory.CreateDirectory(data);
            File.WriteAllText(Path.Combine(data, "setupunwizard.xml"), "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<setupunwizard><settings>" + a_strSettings + "</settings></setupunwizard>\n");
            List<string> lines = new List<string> { "Made Dir: {install}/unwizard", "Made Dir: {install}/unwizard/data", "File Copy: {install}/unwizard/data/setupunwizard.xml" };
            lines.AddRange(a_astrLog);
            File.WriteAllText(install.Log, string.Join("", lines.Select(l => l.Replace("{pc}", install.Root).Replace("{install}", install.Dir) + "\r\n")));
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

        [Fact]
        public void Initial_RunsFromUnwizardNet_ElsewhereReportsItsError()
        {
            Install install = NewInstall("<title>Velneto Scanner</title>");
            Assert.Equal(0, Run(install, null, "-s"));
            Assert.Contains("root directory: " + install.Dir + "/unwizard", install.UnLog);
            Assert.Contains("found item: tag= value=Velneto Scanner", install.UnLog);
            Assert.Contains("StartSection: Confirmation", install.UnLog);

            // the same program and data one folder off: <x>/other/net4
            Install other = NewInstall("<title>Velneto Scanner</title>");
            string net = Path.Combine(other.Dir, "other", "net4");
            Directory.CreateDirectory(net);
            foreach (string file in Directory.GetFiles(Path.Combine(Top, "out/set_up_unwizard")))
            {
                File.Copy(file, Path.Combine(net, Path.GetFileName(file)));
            }
            ProcessStartInfo psi = new ProcessStartInfo("mono", "'" + Path.Combine(net, "set_up_unwizard.exe") + "' -uil '" + other.Log + "' -s") { UseShellExecute = false };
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
        public void Confirmation_ShowsTheTextsForTheTitle_NoEndsTheWizard()
        {
            Install install = NewInstall("<title>Velneto Scanner</title><type>GenericApp</type><appprgname>Velneto Capture</appprgname><appprgfile>Velneto/Capture</appprgfile><appprglnkto>capture.exe</appprglnkto><appuninstallflags>01</appuninstallflags>");
            NewProgram(install.Pc("ProgramFiles/Velneto/Capture/capture.exe"), install.Pc("capture.txt"), 0);
            string net = Path.Combine(install.Dir, "unwizard", "net4");
            Directory.CreateDirectory(net);
            foreach (string file in Directory.GetFiles(Path.Combine(Top, "out/set_up_unwizard")))
            {
                File.Copy(file, Path.Combine(net, Path.GetFileName(file)));
            }
            string shown;
            int exit = UnwizardDomain.Run(net, install.Root, new[] { "-uil", install.Log, "-64" }, "No", out shown);
            Assert.Contains("This removes Velneto Capture and the files it installed from this computer.", shown);
            Assert.Contains("Also remove the user data", shown);
            Assert.Contains("Do you want to remove Velneto Capture?", shown);
            Assert.Equal(0, exit);
            Assert.True(File.Exists(install.Log));
            Assert.False(File.Exists(install.Pc("capture.txt")));
        }
    }

    /// <summary>
    /// Runs the installed program's Main in an application domain of its own whose base folder is
    /// unwizard/net4 (as when started from there), and clicks the button with the given text once it
    /// shows; returns the exit code and the texts the window showed then.
    /// </summary>
    public class UnwizardDomain : MarshalByRefObject
    {
        public static int Run(string a_strNet, string a_strRoot, string[] a_astrArgs, string a_strClick, out string a_strShown)
        {
            AppDomain domain = AppDomain.CreateDomain("set_up_unwizard", null, new AppDomainSetup { ApplicationBase = a_strNet + "/" });
            string root = Environment.GetEnvironmentVariable("LORSATIX_ROOT");
            Environment.SetEnvironmentVariable("LORSATIX_ROOT", a_strRoot);
            try
            {
                UnwizardDomain unwizard = (UnwizardDomain)domain.CreateInstanceFromAndUnwrap(typeof(UnwizardDomain).Assembly.Location, typeof(UnwizardDomain).FullName);
                return unwizard.RunHere(a_astrArgs, a_strClick, out a_strShown);
            }
            finally
            {
                Environment.SetEnvironmentVariable("LORSATIX_ROOT", root);
            }
        }

        public int RunHere(string[] a_astrArgs, string a_strClick, out string a_strShown)
        {
            MethodInfo main = Assembly.Load("set_up_unwizard").GetType("Velneto.LorsaTix.SetupUnwizard.Program").GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static);
            int exit = -1;
            string shown = null;
            Thread ui = new Thread(() => exit = (int)main.Invoke(null, new object[] { a_astrArgs }));
            ui.SetApartmentState(ApartmentState.STA);
            ui.Start();
            for (DateTime end = DateTime.Now.AddSeconds(60); shown == null && ui.IsAlive && DateTime.Now < end; Thread.Sleep(200))
            {
                foreach (Form form in Application.OpenForms.Cast<Form>().ToArray())
                {
                    try
                    {
                        form.Invoke((MethodInvoker)(() =>
                        {
                            Button button = All(form).OfType<Button>().FirstOrDefault(b => b.Visible && b.Enabled && b.Text == a_strClick);
                            if (button != null && shown == null)
                            {
                                shown = form.Text + "\n" + string.Join("\n", All(form).Where(c => c.Visible && !string.IsNullOrEmpty(c.Text)).Select(c => c.Text));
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
            a_strShown = shown;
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
