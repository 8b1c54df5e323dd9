using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Velneto.LorsaTix.DrvAssitUi;
using Velneto.LorsaTix.UI.DriverForms;
using Xunit;

namespace Velneto.LorsaTix.Tests
{
    /// <summary>
    /// The multifeed dialog with the stand-in driver: in this process (the dialog's window is
    /// worked through its controls) or as the programs the README starts.
    /// </summary>
    public class DrvAssitUiTests
    {
        static readonly string ms_strOut = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(typeof(DrvAssitUiTests).Assembly.Location), ".."));
        static readonly string ms_strSamples = Path.GetFullPath(Path.Combine(ms_strOut, "..", "stubs", "driver", "samples"));

        [Fact]
        public void DialogOpensWithTitleMessageAndBothImages()
        {
            using (var dialog = new Dialog(2))
            {
                dialog.WaitLine("reply showend");
                dialog.Ui(() =>
                {
                    Assert.True(dialog.Form.Visible);
                    Assert.Equal("Stand-in title", dialog.Form.Text);
                    Assert.Equal("More than one sheet was fed at once (multifeed).", dialog.Get<Control>("m_driverlabelMultifeedStatus").Text);
                    Assert.Equal(new Size(170, 220), dialog.Get<PictureBox>("m_pictureboxMultifeedLeft").Image.Size);
                    Assert.Equal(new Size(170, 220), dialog.Get<PictureBox>("m_pictureboxMultifeedRight").Image.Size);
                    // sheet1 (left) has a grey line where sheet2 (right) is white
                    Assert.Equal(120, ((Bitmap)dialog.Get<PictureBox>("m_pictureboxMultifeedLeft").Image).GetPixel(30, 17).R);
                    Assert.Equal(255, ((Bitmap)dialog.Get<PictureBox>("m_pictureboxMultifeedRight").Image).GetPixel(30, 17).R);
                    Assert.Equal("Accept", dialog.Get<Button>("m_driverbuttonMultifeedAccept").Text);
                    Assert.True(dialog.Get<Button>("m_driverbuttonMultifeedAccept").Enabled);
                    Assert.True(dialog.Get<Button>("m_driverbuttonMultifeedRescan").Enabled);
                    Assert.True(dialog.Get<Button>("m_driverbuttonMultifeedStop").Enabled);
                });
            }
        }

        [Fact]
        public void EachAnswerIsSentOnceAndHidesTheWindowClosingIsStop()
        {
            using (var dialog = new Dialog(5))
            {
                foreach (var answer in new[] { Tuple.Create("m_driverbuttonMultifeedAccept", "accept"), Tuple.Create("m_driverbuttonMultifeedRescan", "rescan"), Tuple.Create("m_driverbuttonMultifeedStop", "endofjob"), Tuple.Create((string)null, "endofjob") })
                {
                    dialog.WaitLine("reply showend");
                    dialog.Ui(() =>
                    {
                        if (answer.Item1 == null)
                        {
                            dialog.Form.Close();
                        }
                        else
                        {
                            // a second click (and the other buttons) find the answer given
                            dialog.Get<Button>(answer.Item1).PerformClick();
                            dialog.Get<Button>("m_driverbuttonMultifeedAccept").PerformClick();
                            dialog.Get<Button>("m_driverbuttonMultifeedStop").PerformClick();
                        }
                    });
                    Assert.Equal("userinput " + answer.Item2, dialog.WaitLine("userinput"));
                    Assert.Equal("reply showbegin success", dialog.WaitLine("reply"));
                }
                Assert.False(dialog.Form.IsDisposed);
            }
        }

        [Fact]
        public void HelpShowsTheDriversHelpText()
        {
            using (var dialog = new Dialog(1))
            {
                string strHelp = dialog.WaitLine("label da_m_help: ").Substring("label da_m_help: ".Length);
                dialog.WaitLine("reply showend");
                dialog.Form.BeginInvoke(new Action(() => dialog.Get<Button>("m_pictureboxHelp").PerformClick()));
                Form formBox = null;
                for (int ii = 0; (ii < 100) && (formBox == null); ii++)
                {
                    Thread.Sleep(100);
                    formBox = (Form)dialog.Form.Invoke(new Func<Form>(() => Application.OpenForms.Cast<Form>().FirstOrDefault(f => (f is Velneto.LorsaTix.UI.MessageBoxForm) && f.Visible)));
                }
                Assert.NotNull(formBox);
                dialog.Ui(() =>
                {
                    Assert.Equal("Stand-in title", formBox.Text);
                    Assert.Contains(strHelp, Texts(formBox));
                    formBox.Close();
                });
            }
        }

        [Fact]
        public void DriversOwnUserInputAndExitTaskEndTheProgram()
        {
            string strRoot = Env.NewDir("drvassitui");
            var driver = StartDriver(strRoot, "--useraction", "rescan");
            string strOutput = driver.StandardOutput.ReadToEnd();
            Assert.True(driver.WaitForExit(60000), strOutput);
            Assert.Equal(0, driver.ExitCode);
            Assert.Single(strOutput.Split('\n').Where(l => l.StartsWith("userinput")));
            Assert.Contains("userinput rescan\n", strOutput);
            Assert.Contains("reply uiexit success\n", strOutput);
            Assert.Contains("ui exited 0\n", strOutput);
            string[] astrLog = File.ReadAllLines(Directory.GetFiles(strRoot, "drvassitui.log", SearchOption.AllDirectories).Single());
            Assert.EndsWith("services stopped", astrLog.Last());
        }

        [Fact]
        public void InstallModeStartsWithoutConnectionsAndNoDriverEndsTheProgram()
        {
            // install mode: the window is up and nothing asked for the driver
            string strRoot = Env.NewDir("drvassitui");
            var processInstall = StartUi(strRoot, null, "install");
            try
            {
                string strLog = WaitLog(strRoot, "no driver connections required");
                Assert.DoesNotContain("KDS_UI", strLog);
                Assert.False(processInstall.HasExited);
            }
            finally
            {
                processInstall.Kill();
                processInstall.WaitForExit(10000);
            }

            // a driver that is not there: the program ends instead of waiting
            var tcplistener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            tcplistener.Start();
            string strPort = ((System.Net.IPEndPoint)tcplistener.LocalEndpoint).Port.ToString();
            tcplistener.Stop();
            strRoot = Env.NewDir("drvassitui");
            var processNoDriver = StartUi(strRoot, strPort);
            Assert.True(processNoDriver.WaitForExit(30000));
            Assert.Contains("no connection to the driver", WaitLog(strRoot, "services stopped"));
        }

        static Process StartDriver(string a_strRoot, params string[] a_astrArgs)
        {
            var psi = new ProcessStartInfo("mono", "\"" + Path.Combine(ms_strOut, "StandInDriver", "StandInDriver.exe") + "\" --title \"Stand-in title\" "
                + string.Join(" ", a_astrArgs) + " \"" + Path.Combine(ms_strSamples, "sheet1.png") + "\" \"" + Path.Combine(ms_strSamples, "sheet2.png") + "\"");
            psi.UseShellExecute = false;
            psi.RedirectStandardOutput = true;
            psi.EnvironmentVariables["LORSATIX_ROOT"] = a_strRoot;
            return Process.Start(psi);
        }

        static Process StartUi(string a_strRoot, string a_strPort, string a_strArgs = "")
        {
            var psi = new ProcessStartInfo("mono", "\"" + Path.Combine(ms_strOut, "DrvAssitUi", "DrvAssitUi.exe") + "\" " + a_strArgs);
            psi.UseShellExecute = false;
            psi.EnvironmentVariables["LORSATIX_ROOT"] = a_strRoot;
            psi.EnvironmentVariables.Remove("KDS_UIIP");
            psi.EnvironmentVariables.Remove("KDS_UIPORT");
            if (a_strPort != null)
            {
                psi.EnvironmentVariables["KDS_UIIP"] = "127.0.0.1";
                psi.EnvironmentVariables["KDS_UIPORT"] = a_strPort;
            }
            return Process.Start(psi);
        }

        static string WaitLog(string a_strRoot, string a_strText)
        {
            string strLog = "";
            for (int ii = 0; ii < 300 && !strLog.Contains(a_strText); ii++)
            {
                Thread.Sleep(100);
                string strFile = Directory.GetFiles(a_strRoot, "drvassitui.log", SearchOption.AllDirectories).FirstOrDefault();
                strLog = (strFile == null) ? "" : File.ReadAllText(strFile);
            }
            Assert.Contains(a_strText, strLog);
            return strLog;
        }

        static string Texts(Control a_control)
        {
            return a_control.Text + "\n" + string.Join("\n", a_control.Controls.Cast<Control>().Select(Texts));
        }

        /// <summary>
        /// The stand-in driver (started with --no-ui) and the dialog in this process, on a thread
        /// of its own.  The driver gets one round more than a test uses, so that it never sends
        /// its exit task (which ends the process); the dialog goes first at the end, then the
        /// driver.
        /// </summary>
        sealed class Dialog : IDisposable
        {
            readonly Process m_processDriver;
            readonly BlockingCollection<string> m_lines = new BlockingCollection<string>();
            readonly Thread m_thread;
            public MainForm Form;

            public Dialog(int a_iRounds)
            {
                m_processDriver = StartDriver(Env.Root, "--no-ui", "--rounds", a_iRounds.ToString());
                m_processDriver.OutputDataReceived += (sender, e) => { if (e.Data != null) m_lines.Add(e.Data); };
                m_processDriver.BeginOutputReadLine();
                string strListening = WaitLine("listening 127.0.0.1:");
                Environment.SetEnvironmentVariable("KDS_UIIP", "127.0.0.1");
                Environment.SetEnvironmentVariable("KDS_UIPORT", strListening.Substring("listening 127.0.0.1:".Length));
                var created = new ManualResetEventSlim();
                m_thread = new Thread(() => { Form = new MainForm(false); created.Set(); Application.Run(Form); });
                m_thread.SetApartmentState(ApartmentState.STA);
                m_thread.IsBackground = true;
                m_thread.Start();
                Assert.True(created.Wait(20000));
            }

            public string WaitLine(string a_strStart)
            {
                string strLine;
                while (m_lines.TryTake(out strLine, 20000))
                {
                    if (strLine.StartsWith(a_strStart))
                    {
                        return strLine;
                    }
                }
                throw new TimeoutException("the driver did not say " + a_strStart);
            }

            public void Ui(Action a_action)
            {
                Form.Invoke(a_action);
            }

            public T Get<T>(string a_strField)
            {
                return (T)typeof(MainForm).GetField(a_strField, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Form);
            }

            public void Dispose()
            {
                if (Form != null && Form.IsHandleCreated)
                {
                    Form.Invoke(new Action(() => { Form.Dispose(); Application.ExitThread(); }));
                }
                m_thread.Join(10000);
                Environment.SetEnvironmentVariable("KDS_UIIP", null);
                Environment.SetEnvironmentVariable("KDS_UIPORT", null);
                if (!m_processDriver.WaitForExit(10000))
                {
                    m_processDriver.Kill();
                }
            }
        }
    }
}
