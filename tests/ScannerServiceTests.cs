using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.ServiceProcess;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Velneto.LorsaTix.OS;
using Velneto.LorsaTix.OS.Logging;
using Velneto.LorsaTix.ScannerService;
using Xunit;

namespace Velneto.LorsaTix.Tests
{
    /// <summary>
    /// The scanner service (solrodor) in its run modes, with the device stand-in (out/solrodor/device.dll).
    /// Child processes get their own root and KDS_DEBUG=7, so their log shows the task traffic.
    /// </summary>
    public class ScannerServiceTests
    {
        private static readonly string Exe = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(typeof(ScannerServiceTests).Assembly.Location), "..", "solrodor", "solrodor.exe"));
        private static readonly string Device = Path.Combine(Path.GetDirectoryName(Exe), "device.dll");
        private const int Timeout = 20000;

        #region helpers
        [System.Runtime.InteropServices.DllImport("libc")]
        private static extern int kill(int a_iPid, int a_iSignal);

        private class Child : IDisposable
        {
            public Process Process;
            private readonly StringBuilder m_sb = new StringBuilder();
            public string Output { get { lock (m_sb) return m_sb.ToString(); } }

            public Child(string a_strRoot, string a_strFile, string a_strArgs, params string[] a_aEnv)
            {
                var psi = new ProcessStartInfo(a_strFile, a_strArgs) { UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true };
                psi.EnvironmentVariables[OsCfg.ROOT_VARIABLE] = a_strRoot;
                psi.EnvironmentVariables["KDS_DEBUG"] = "7";
                for (int i = 0; i < a_aEnv.Length; i += 2) psi.EnvironmentVariables[a_aEnv[i]] = a_aEnv[i + 1];
                Process = new Process { StartInfo = psi };
                DataReceivedEventHandler add = (s, e) => { if (e.Data != null) lock (m_sb) m_sb.AppendLine(e.Data); };
                Process.OutputDataReceived += add;
                Process.ErrorDataReceived += add;
                Process.Start();
                Process.BeginOutputReadLine();
                Process.BeginErrorReadLine();
            }

            public int Wait()
            {
                Assert.True(Process.WaitForExit(Timeout), "still running: " + Process.StartInfo.Arguments);
                Process.WaitForExit();
                return Process.ExitCode;
            }

            public void Dispose()
            {
                try { if (!Process.HasExited) Process.Kill(); } catch (InvalidOperationException) { }
                Process.Dispose();
            }
        }

        private static int Run(string a_strRoot, string a_strArgs, out string a_strOutput, params string[] a_aEnv)
        {
            using (var child = new Child(a_strRoot, "mono", "\"" + Exe + "\" " + a_strArgs, a_aEnv))
            {
                int iExit = child.Wait();
                a_strOutput = child.Output;
                return iExit;
            }
        }

        private static bool WaitFor(Func<bool> a_func)
        {
            var stopwatch = Stopwatch.StartNew();
            while (!a_func())
            {
                if (stopwatch.ElapsedMilliseconds > Timeout) return false;
                Thread.Sleep(100);
            }
            return true;
        }

        /// <summary>Runs a_func with the OS root switched to a_strRoot (the root of a child).</summary>
        private static T InRoot<T>(string a_strRoot, Func<T> a_func)
        {
            string strOld = Environment.GetEnvironmentVariable(OsCfg.ROOT_VARIABLE);
            Environment.SetEnvironmentVariable(OsCfg.ROOT_VARIABLE, a_strRoot);
            try { return a_func(); }
            finally { Environment.SetEnvironmentVariable(OsCfg.ROOT_VARIABLE, strOld); }
        }

        private static string Read(string a_strFile)
        {
            if (!File.Exists(a_strFile)) return "";
            using (var fs = new FileStream(a_strFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
            using (var sr = new StreamReader(fs)) return sr.ReadToEnd();
        }

        private static string Log(string a_strRoot) { return Read(InRoot(a_strRoot, () => OsCfg.GetLogFile("solrodor.log"))); }

        private static bool Loaded(string a_strPid) { return Read("/proc/" + a_strPid + "/maps").Contains(Device); }

        private static bool Gone(string a_strPid)
        {
            try { string strStatus = Read("/proc/" + a_strPid + "/status"); return (strStatus == "") || strStatus.Contains("State:\tZ"); }
            catch (IOException) { return true; }
        }

        private static int Count(string a_strText, string a_strPart) { return Regex.Matches(a_strText, Regex.Escape(a_strPart)).Count; }

        /// <summary>Asserts that the parts appear in a_strText in this order.</summary>
        private static void InOrder(string a_strText, params string[] a_aParts)
        {
            int iAt = 0;
            foreach (string strPart in a_aParts)
            {
                int iNext = a_strText.IndexOf(strPart, iAt, StringComparison.Ordinal);
                Assert.True(iNext >= 0, "missing after " + iAt + ": " + strPart + "\n" + a_strText);
                iAt = iNext + strPart.Length;
            }
        }

        /// <summary>
        /// In-process runs: the log as Main opens it (a name of this test), and the Program values
        /// that Main fills in before any mode runs.
        /// </summary>
        private static string StartServices(int a_iLevel)
        {
            Assert.True(Directory.Exists(Env.Root));
            string strName = "solrodortest-" + Guid.NewGuid().ToString("N").Substring(0, 8);
            OsCfg.OsServicesStart("<arguments><uniquename>" + strName + "</uniquename><entity>application</entity><loglevel>" + a_iLevel + "</loglevel></arguments>");
            Type type = typeof(SolroDor).Assembly.GetType("Velneto.LorsaTix.ScannerService.Program");
            type.GetProperty("ProcessFileName").SetValue(null, Exe);
            type.GetProperty("UserName").SetValue(null, Environment.UserName);
            return OsCfg.GetLogFile(strName + ".log");
        }

        private class Service : SolroDor
        {
            public void Start() { OnStart(new string[0]); }
            public void End() { OnStop(); }
            public void Session(SessionChangeReason a_reason, int a_iId)
            {
                OnSessionChange((SessionChangeDescription)Activator.CreateInstance(typeof(SessionChangeDescription), BindingFlags.NonPublic | BindingFlags.Instance, null, new object[] { a_reason, a_iId }, null));
            }
            public void Power(PowerBroadcastStatus a_status) { OnPowerEvent(a_status); }
        }
        #endregion

        [Fact]
        public void ServiceModeUnderMonoServiceOpensTheLibraryAndClosesItOnSigterm()
        {
            string root = Env.NewDir("solrodor-service");
            string lockfile = Path.Combine(root, "solrodor.lock");
            string pid = null;
            try
            {
                using (var child = new Child(root, "mono-service", "-l:" + lockfile + " \"" + Exe + "\""))
                {
                    child.Wait();
                }
                Assert.True(WaitFor(() => Read(lockfile).Trim() != ""));
                pid = Read(lockfile).Trim();
                Assert.True(WaitFor(() => Log(root).Contains("<monitorbegin>") && Loaded(pid)), Log(root));
                Assert.Equal(0, kill(int.Parse(pid), 15)); // SIGTERM
                // the daemon's parent is not this process, so it may stay a zombie until someone reaps it
                Assert.True(WaitFor(() => Gone(pid)), "still running");
                pid = null;
                string log = Log(root);
                InOrder(log, "Service is starting", "<interfaceopen><callername>solrodor</callername><monitor><events><function>", "<monitorbegin>", "status='success'",
                    "Service is stopping", "<monitorend>", "status='success'", "<interfaceclose>", "status='success'", "end of worker", "services stopped");
            }
            finally
            {
                if (pid != null) kill(int.Parse(pid), 9);
            }
        }

        [Fact]
        public void ConsoleModesRunTheWorkerUntilAKeyIsPressed()
        {
            foreach (string args in new[] { "-c", "-t", "-d -c" })
            {
                string root = Env.NewDir("solrodor-console");
                string begin = args.StartsWith("-d") ? "<registerbegin>" : "<monitorbegin>";
                // script gives the program the terminal that a key press needs
                using (var child = new Child(root, "script", "-qfec \"mono '" + Exe + "' " + args + "\" /dev/null"))
                {
                    Assert.True(WaitFor(() => Log(root).Contains(begin) && Regex.IsMatch(child.Output, @"action Start\.\.\.[\s\S]*action complete")), child.Output + Log(root));
                    child.Process.StandardInput.Write("x");
                    child.Process.StandardInput.Flush();
                    Assert.Equal(0, child.Wait());
                    InOrder(child.Output, "NOTE: At any point, press any key to stop the service", "Background started", "action Start...",
                        "console worker being stopped...", "action Stop...", "end of worker", "Background stopped");
                    InOrder(Log(root), begin, "status='success'", "<interfaceclose>", "status='success'", "end of worker");
                }
            }
        }

        [Fact]
        public void DesktopHelperRegistersFlushesItsLogOnLfAndStopsOnIpc()
        {
            string root = Env.NewDir("solrodor-desktop");
            using (var desktop = new Child(root, "mono", "\"" + Exe + "\" -d"))
            {
                string pid = desktop.Process.Id.ToString();
                Assert.True(WaitFor(() => Log(root).Contains("<registerbegin>") && Loaded(pid)), Log(root));
                InOrder(Log(root), "Action: Desktop", "start desktop for: " + Environment.UserName,
                    "<interfaceopen><callername>solrodor</callername><registercallback><events><function>", "status='success'", "<registerbegin>", "status='success'");

                string output;
                Assert.Equal(0, Run(root, "-lf", out output));
                Assert.True(WaitFor(() => Log(root).Contains("action LogFlush...")), Log(root));

                Assert.True(InRoot(root, () => InterProcess.Send(InterProcessMode.Desktop, InterProcessDestination.All, InterProcessAction.Stop)));
                Assert.Equal(0, desktop.Wait());
                InOrder(Log(root), "received request to stop and exit", "<registerend>", "<interfaceclose>", "status='success'", "Desktop mode completed");
            }
        }

        [Fact]
        public void IpcActionsReachTheRunningWorker()
        {
            string log = StartServices(0);
            var completed = new ManualResetEvent(false);
            var backgroundprocess = new BackgroundProcess(() => completed.Set());
            try
            {
                backgroundprocess.Start(InterfaceLoadType.Service);
                Assert.True(WaitFor(() => Loaded("self")));

                // Debug carries its level after the action name; InterProcess.Write sends none, so it is written raw.
                var osipc = new OsIpc();
                Assert.True(osipc.StartWriter(OsFile.PathAppend(OsCfg.GetLegacyRootCommonDirectory(), "solrodor/service.xml")));
                Assert.True(osipc.Write("<service><action>debug2</action></service>"));
                osipc.Stop();
                Assert.True(WaitFor(() => Read(log).Contains("received request to set debug: 2")));
                Assert.True(OsLog.IsDebug());

                // addressed to everyone but us: ignored
                Assert.True(InterProcess.Send(InterProcessMode.Service, InterProcessDestination.AllButUs, InterProcessAction.Stop, Environment.UserName));
                Assert.True(WaitFor(() => Read(log).Contains("Message for everyone by us, so ignore it")));
                Assert.True(backgroundprocess.IsBusy());

                Assert.True(InterProcess.Send(InterProcessMode.Service, InterProcessDestination.SpecificUser, InterProcessAction.Pause, Environment.UserName));
                Assert.True(WaitFor(() => !Loaded("self")));
                Assert.True(InterProcess.Send(InterProcessMode.Service, InterProcessDestination.All, InterProcessAction.Start));
                Assert.True(WaitFor(() => Loaded("self")));
                Assert.True(InterProcess.Send(InterProcessMode.Service, InterProcessDestination.All, InterProcessAction.LogFlush));
                Assert.True(WaitFor(() => Read(log).Contains("action LogFlush...")));
                Assert.True(InterProcess.Send(InterProcessMode.Service, InterProcessDestination.All, InterProcessAction.Stop));
                Assert.True(WaitFor(() => !backgroundprocess.IsBusy() && !Loaded("self")));
                InOrder(Read(log), "received request to pause/unload DLL", "<interfaceclose>", "received request to re-start/load DLL", "<interfaceopen>",
                    "received request to stop and exit", "<monitorend>", "<interfaceclose>", "end of worker");
                // an event that arrives once the worker has ended is dropped
                Assert.True(completed.WaitOne(20000));
                backgroundprocess.PowerChange(true);
            }
            finally
            {
                backgroundprocess.Stop();
                OsCfg.OsServicesStop();
            }
        }

        [Fact]
        public void FiltersUpdatedAndConstIniChangeReloadTheInterface()
        {
            string log = StartServices(1);
            string eventfile = Path.Combine(Env.NewDir("device-events"), "event");
            Environment.SetEnvironmentVariable("DEVICE_STUB_EVENTFILE", eventfile);
            var backgroundprocess = new BackgroundProcess(null);
            try
            {
                backgroundprocess.Start(InterfaceLoadType.Service);
                Assert.True(WaitFor(() => Read(log).Contains("<monitorbegin>")));

                File.WriteAllText(eventfile, "filtersupdated\n");
                Assert.True(WaitFor(() => Count(Read(log), "<monitorbegin>") == 2), Read(log));
                InOrder(Read(log), "received <filtersupdated> from DeviceEvent DLL", "action Pause...", "<monitorend>", "<interfaceclose>", "action Start...", "<interfaceopen>", "<monitorbegin>");

                File.AppendAllText(OsCfg.GetConstIniFile(), "reloadtest=1\n");
                Assert.True(WaitFor(() => Count(Read(log), "<monitorbegin>") == 3), Read(log));
                InOrder(Read(log), "received <filtersupdated>", "const.ini changed", "action Pause...", "<interfaceclose>", "action Start...", "<interfaceopen>", "<monitorbegin>");
            }
            finally
            {
                backgroundprocess.Stop();
                OsCfg.OsServicesStop();
                Environment.SetEnvironmentVariable("DEVICE_STUB_EVENTFILE", null);
            }
        }

        [Fact]
        public void SessionAndPowerEventsReachTheWorkerQueue()
        {
            string log = StartServices(1);
            var service = new Service();
            try
            {
                service.Start();
                Assert.True(WaitFor(() => Read(log).Contains("<monitorbegin>") && Loaded("self")));

                service.Session(SessionChangeReason.SessionLogon, 5);
                service.Session(SessionChangeReason.SessionLock, 5);
                service.Session(SessionChangeReason.RemoteDisconnect, 5);
                service.Session(SessionChangeReason.SessionLogoff, 5);
                Assert.True(WaitFor(() => Read(log).Contains("<sessionid>5</sessionid>")));
                string text = Read(log);
                InOrder(text, "userchanged: action=LogOn dllLoaded=True", "userchanged: action=LogOff dllLoaded=True", "userchanged: action=LogOffForce dllLoaded=True",
                    "<userchanged><loggedin>false</loggedin><sessionid>5</sessionid>");
                Assert.Equal(3, Count(text, "userchanged: action="));

                service.Power(PowerBroadcastStatus.Suspend);
                Assert.True(WaitFor(() => Read(log).Contains("<sessionid>999</sessionid>")));
                service.Power(PowerBroadcastStatus.ResumeSuspend);
                Assert.True(WaitFor(() => Count(Read(log), "<monitorbegin>") == 2 && Loaded("self")));
                InOrder(Read(log), "<sessionid>999</sessionid>", "power change: suspend", "action Pause...", "<interfaceclose>", "power change: resume", "action Start...", "<interfaceopen>");
            }
            finally
            {
                service.End();
                OsCfg.OsServicesStop();
            }
            Assert.False(Loaded("self"));
        }

        [Fact]
        public void UsageForHelpUnknownSwitchAndTwoActions()
        {
            string root = Env.NewDir("solrodor-usage");
            foreach (string args in new[] { "-h", "/?", "-nosuch", "-i -u", "-wf abc" })
            {
                string output;
                Assert.Equal(0, Run(root, args, out output));
                Assert.Contains("Usage: solrodor.exe [opt [flags]] | [-c]", output);
                Assert.DoesNotContain("Linux not supported", Log(root));
            }
            InOrder(Log(root), "unexpected command-line option: -nosuch", "cannot do two actions: Install Uninstall", "Exception: ");
        }

        [Fact]
        public void InstallerSwitchesReachTheLinuxBranchAndFail()
        {
            string root = Env.NewDir("solrodor-install");
            string output;
            foreach (string args in new[] { "-i", "-ind", "-oi", "-oind", "-os", "-ox", "-uxrw -f nosuchfile", "-uw -f nosuchfile", "-uf" })
            {
                int before = Count(Log(root), "Linux not supported");
                Assert.Equal(255, Run(root, args, out output));
                Assert.Equal(before + 1, Count(Log(root), "Linux not supported"));
            }
            // -u uninstalls only when the library says so; while it is still needed nothing happens
            Assert.Equal(0, Run(root, "-u", out output));
            Assert.Equal(255, Run(root, "-u", out output, "DEVICE_STUB_STATE", "uninstall"));
            InOrder(Log(root), "arguments: -u", "see if still needed", "Uninstall completed", "arguments: -u", "<interfaceopen>", "status='uninstall'", "Linux not supported", "Exiting because of exception");
        }
    }
}
