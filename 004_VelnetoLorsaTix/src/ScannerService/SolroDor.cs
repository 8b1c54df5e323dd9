/*
 * Runs one executable either as a Windows service or as a command-line tool that installs, starts,
 * stops and uninstalls that service and runs its desktop part. Main records process metadata and
 * calls OsCfg.OsServicesStart. ProcessCommandLine then reduces the arguments to one Action plus
 * option values kept in static fields, and a switch dispatches on that Action. The service class
 * hands its start, stop, session and power events to a single BackgroundProcess, and when that
 * worker finishes its callback stops the service. Install and uninstall can each relaunch this
 * executable. Install waits for the child, while the stop-relaunch-wait uninstall leaves its child
 * running on its own.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Diagnostics;
using System.ServiceProcess;
using System.Threading;
using System.Globalization;
using System.IO;
using System.Text;
using Velneto.LorsaTix.OS;
using Velneto.LorsaTix.OS.Logging;


namespace Velneto.LorsaTix.ScannerService
{
    /// <summary>
    /// Windows service host that owns one BackgroundProcess for its lifetime. Each event handler
    /// checks the field for null because OnStop disposes the worker and clears the field.
    /// </summary>
    public class SolroDor : ServiceBase
    {
        /// <summary>
        /// InitializeComponent runs first, so the Brand-based ServiceName assigned below replaces
        /// the name set inside it. The two capability flags must be true for the service control
        /// manager to deliver OnSessionChange and OnPowerEvent.
        /// </summary>
        public SolroDor()
        {
            InitializeComponent();

            CanHandleSessionChangeEvent = true;
            CanHandlePowerEvent = true;

            ServiceName = Brand.ServiceName;
            // BackgroundComplete is passed as the completion callback, so a worker that finishes
            // on its own ends the whole service.
            _backgroundprocess = new BackgroundProcess(BackgroundComplete);
        }

        protected override void OnStart(string[] args)
        {
            OsLog.WriteDebugMessageAlways("Service is starting");

            // Does nothing if OnStop has already released the worker.
            if (_backgroundprocess != null)
            {
                _backgroundprocess.Start(InterfaceLoadType.Service);
            }
        }

        protected override void OnStop()
        {
            OsLog.WriteDebugMessageAlways("Service is stopping");

            // Read once: the worker's completion runs OnStop again on its own thread and clears the
            // field while Stop waits here.
            BackgroundProcess backgroundprocess = _backgroundprocess;
            if (backgroundprocess != null)
            {
                backgroundprocess.Stop();
                backgroundprocess.Dispose();
                // Clearing the field after Dispose makes the later event handlers and
                // Dispose(bool) skip the worker, so it is not disposed a second time.
                _backgroundprocess = null;
            }
        }

        /// <summary>
        /// Maps the service control manager's reason to one of three SessionChangeType values. For
        /// example, ConsoleConnect, RemoteConnect and SessionLogon become LogOn, RemoteDisconnect
        /// becomes LogOff, and SessionLogoff becomes LogOffForce. Lock, unlock, remote control and
        /// any unlisted reason stay Unknown and are not forwarded.
        /// </summary>
        protected override void OnSessionChange(SessionChangeDescription changeDescription)
        {
            OsLog.WriteDebugMessage("Session changed: " + changeDescription.SessionId.ToString(CultureInfo.InvariantCulture) + " - " + changeDescription.Reason.ToString());

            base.OnSessionChange(changeDescription);

            var type = SessionChangeType.Unknown;
            switch (changeDescription.Reason)
            {
                case SessionChangeReason.ConsoleConnect:
                case SessionChangeReason.RemoteConnect:
                case SessionChangeReason.SessionLogon:
                    type = SessionChangeType.LogOn;
                    break;

                case SessionChangeReason.ConsoleDisconnect:
                case SessionChangeReason.RemoteDisconnect:
                    type = SessionChangeType.LogOff;
                    break;

                case SessionChangeReason.SessionLogoff:
                    type = SessionChangeType.LogOffForce;
                    break;

                case SessionChangeReason.SessionLock:
                case SessionChangeReason.SessionUnlock:
                case SessionChangeReason.SessionRemoteControl:
                    break;
            }

            // Only mapped reasons reach the worker, and only while it still exists.
            if (_backgroundprocess != null && type != SessionChangeType.Unknown)
            {
                _backgroundprocess.SessionChanged(type, changeDescription.SessionId);
            }
        }

        /// <summary>
        /// Suspend is reported to the worker as a forced log-off with a fixed session id, not as a
        /// power change. Resume is sent as PowerChange(false) followed by PowerChange(true) three
        /// seconds later. Other statuses are only logged. The base result is ignored and true is
        /// always returned.
        /// </summary>
        protected override bool OnPowerEvent(PowerBroadcastStatus powerStatus)
        {
            OsLog.WriteDebugMessage("power changed: " + powerStatus.ToString());

            base.OnPowerEvent(powerStatus);

            if (_backgroundprocess != null)
            {
                if (powerStatus == PowerBroadcastStatus.Suspend)
                {
                    _backgroundprocess.SessionChanged(SessionChangeType.LogOffForce, 999);
                }
                else if (powerStatus == PowerBroadcastStatus.ResumeSuspend)
                {
                    _backgroundprocess.PowerChange(false);
                    // Blocks the power-event callback thread for 3000 ms between the two
                    // PowerChange calls.
                    Thread.Sleep(3000); // tiny bit of waiting for things to settle down
                    _backgroundprocess.PowerChange(true);
                }
            }

            return true;
        }

        /// <summary>
        /// Invoked by the worker when it completes. Stop() leads to OnStop, which is the re-entrant
        /// case that OnStop's read-once local handles.
        /// </summary>
        private void BackgroundComplete()
        {
            OsLog.Console.WriteDebugMessageAlways("background completed - issue stop", false);
            Stop();
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Managed resources are released only when disposing is true. After OnStop the worker
            // field is null, so this releases only a worker that was never stopped through OnStop.
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
                if (_backgroundprocess != null)
                {
                    _backgroundprocess.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The ServiceName assigned here is overwritten by the constructor immediately after this
        /// call returns.
        /// </summary>
        private void InitializeComponent()
        {
            ServiceName = "tbdnetworkmonitor";      // NOT USED!
        }

        /// <summary>
        /// Created in the constructor and set to null by OnStop once the worker is stopped and
        /// disposed.
        /// </summary>
        private BackgroundProcess _backgroundprocess;
        private System.ComponentModel.IContainer components;
    }

    /// <summary>
    /// Entry point and command-line front end. Main fills the static process properties before
    /// argument handling, because the usage text and both relaunch paths read ProcessFileName.
    /// </summary>
    internal static class Program
    {
        /// <summary>
        /// Final folder segment of the local and roaming data paths that Main builds for the copy
        /// step.
        /// </summary>
        public const string UniqueName = "solrodor";
        public static string ProcessFileName { get; set; }
        public static string ProcessName { get; set; }
        public static int ProcessId { get; set; }
        public static int ProcessSessionId { get; set; }
        public static string UserName { get; set; }

        /// <summary>
        /// Returns 0 when the chosen action completes and -1 when any exception reaches the outer
        /// catch. On that path the exception is logged first and OsServicesStop is still called.
        /// </summary>
        [STAThread]
        private static int Main(string[] args)
        {
            #region temp debug trace
            // If the environment variable names an existing directory, sets a debug level when
            // none is set and appends a banner with a timestamp and the run mode. Any failure is
            // swallowed. Afterwards debugtrace holds the log file path. If the variable named a
            // missing directory, it still holds that directory, File.Exists returns false for it,
            // and the later catch blocks skip writing.
            var debugtrace = "";
            try
            {
                debugtrace = Environment.GetEnvironmentVariable("KDS_SOLRODORSTARTED");
                if (!string.IsNullOrEmpty(debugtrace) && Directory.Exists(debugtrace))
                {
                    if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("KDS_DEBUG")))
                    {
                        Environment.SetEnvironmentVariable("KDS_DEBUG", "7");
                    }
                    debugtrace = Path.Combine(debugtrace, "solrodorstarted.log");
                    File.AppendAllText(debugtrace, Environment.NewLine + "****************************************************************" +
                            Environment.NewLine + DateTime.Now.ToString("yyyyMMddHHmmssffffff")
                                + ": " + (Environment.UserInteractive ? "deskop" : "service")
                                + Environment.NewLine);
                }
            }
            catch
            {
            }
            #endregion temp debug trace

            int result;
            try
            {
                #region handle elevation issues
                OsCfg.EOSCFGUSELOCALORROAMING runmode;

                // The roaming-to-local copy is skipped on Windows XP.
                if (!OsCfg.IsWindowsXp())
                {
                    // if we are in new mode (installed or not) AND there are files in the roaming folder, copy from there to the Local folder
                    // the Local folder is what gets passed to the Desktop part, so it MUST all be there
                    // this situation can occur after a PC is upgraded to a new version of Windows (old installed did not have local for driver files but new one needs them)
                    OsCfg.UseUsersFolder(false, out runmode);
                    // Runs only when the configuration reports LOCAL as the folder mode.
                    if (runmode == OsCfg.EOSCFGUSELOCALORROAMING.LOCAL)
                    {
                        // The vendor folder name comes from the lower-cased short company name,
                        // with one value remapped to a different folder name.
                        string SlashOurVendor = OsCfg.Brand.CompanyNameShort.ToLowerInvariant();
                        if (SlashOurVendor == "velneto")
                        {
                            SlashOurVendor = "kds_velneto";
                        }

                        // Builds LocalApplicationData\vendor\common\solrodor. The roaming path
                        // below has the same shape under ApplicationData.
                        string pthlocal = OsCfg.GetSpecialFolder(Environment.SpecialFolder.LocalApplicationData);
                        pthlocal = Path.Combine(pthlocal, SlashOurVendor);
                        pthlocal = Path.Combine(pthlocal, "common");
                        pthlocal = Path.Combine(pthlocal, UniqueName);

                        // Copies only when the local folder is entirely absent, so an existing
                        // local folder is never merged with or replaced by roaming content.
                        if (!Directory.Exists(pthlocal))
                        {
                            // local does not exist - see if there are files in roaming
                            string pthroam = OsCfg.GetSpecialFolder(Environment.SpecialFolder.ApplicationData);
                            pthroam = Path.Combine(pthroam, SlashOurVendor);
                            pthroam = Path.Combine(pthroam, "common");
                            pthroam = Path.Combine(pthroam, UniqueName);

                            if (Directory.Exists(pthroam))
                            {
                                // move/copy these files to the new location
                                OsFile.CopyDirectory(pthroam, pthlocal, true, false);
                            }
                        }
                    }
                }
                #endregion handle elevation issues

                #region global meta data
                try
                {
                    // A failure here is noted in the trace file, if one exists, and rethrown to
                    // the outer catch, which makes Main return -1.
                    OsCfg.OsServicesStart("<arguments>\n\t<uniquename>solrodor</uniquename>\n\t<entity>application</entity>\n\t<loglevel>0</loglevel>\n</arguments>");
                }
                catch (Exception ex)
                {
                    #region temp debug trace
                    if (!string.IsNullOrEmpty(debugtrace) && File.Exists(debugtrace))
                    {
                        File.AppendAllText(debugtrace, DateTime.Now.ToString("yyyyMMddHHmmssffffff") + ": OsServicesStartFailed - " + ex.Message
                                           + Environment.NewLine);
                    }
                    #endregion temp debug trace
                    throw;
                }

                // Name, id and session id are captured once into the static properties and logged
                // with the executable path.
                var process = Process.GetCurrentProcess();
                ProcessName = process.ProcessName;
                ProcessId = process.Id;
                ProcessSessionId = process.SessionId;

                try
                {
                    // A failure to read the path is rethrown as well. Continuing is not possible
                    // because HandleInstall and HandleUninstall build their relaunch commands from
                    // ProcessFileName.
                    ProcessFileName = Type.GetType("Mono.Runtime") == null ? process.MainModule.FileName : typeof(Program).Assembly.Location; // under Mono the main module is the runtime
                }
                catch (Exception ex)
                {
                    #region temp debug trace
                    if (!string.IsNullOrEmpty(debugtrace) && File.Exists(debugtrace))
                    {
                        File.AppendAllText(debugtrace, DateTime.Now.ToString("yyyyMMddHHmmssffffff") + ": Unable to get our process path - " + ex.Message
                                           + Environment.NewLine);
                    }
                    #endregion temp debug trace
                    throw;
                }

                OsLog.WriteDebugMessageAlways("our process: " + ProcessName + " (" + ProcessId.ToString(CultureInfo.InvariantCulture) + ", " + ProcessSessionId.ToString(CultureInfo.InvariantCulture) + ") <" + ProcessFileName + ">");

                // Also sent with the LogFlush message later in Main.
                UserName = Environment.UserName;
                OsLog.WriteDebugMessageAlways("our user: " + UserName);
                #endregion global meta data

                // Sets _action and the option fields, and must run after ProcessFileName is set.
                // With no arguments, _action keeps its Normal default and the process runs as the
                // service.
                ProcessCommandLine(args);

                // Every declared Action has a case, so the default branch is reached only by a
                // value outside the enum. The parser never sets Action.None.
                switch (_action)
                {
                    default:
                        throw new NotSupportedException("missing action");

                    //--------------------------------
                    // no action - used to handle deeper scoping
                    //--------------------------------
                    case Action.None:
                        OsLog.WriteDebugMessageAlways("Nothing was done");
                        break;

                    //--------------------------------
                    // just show usage
                    //--------------------------------
                    case Action.Usage:
                        // Built from the executable's file name. It is written to a console that
                        // is started and stopped just for this message.
                        var s = "\n" +
                            "\nUsage: " + Path.GetFileName(ProcessFileName) + " [opt [flags]] | [-c]" + "\n" +
                            "\n   where 'opt' is one of following:" +
                            "\n   --------------------------------" +
                            "\n      -i     install the service (and Desktop) and start them" +
                            "\n                -ws is optional" +
                            "\n      -ind   install the service (no Desktop) and start it" +
                            "\n                -ws is optional" +
                            "\n      -u     if no longer needed, uninstall the service (and Desktop)" +
                            "\n                -nd is optional" +
                            "\n      -uxrw  stop the service (and Desktop), re-launch this program" +
                            "\n             with '-uw', then immediately exit (waiting is done in" +
                            "\n             separate process)" +
                            "\n                -f is required; -wf, -wx, -ws & -nd are optional" +
                            "\n      -uw    wait for given file to be deleted, then uninstall service" +
                            "\n             (and Desktop) if not need or restart service (and Desktop" +
                            "\n             if task exists) if still needed" +
                            "\n                -f is required; -wf, -ws & -nd are optional" +
                            "\n      -uf    uninstall the service (and Desktop), no matter what" +
                            "\n                -nd is optional" +
                            "\n      -oi    only install the service (and Desktop), do not start them" +
                            "\n      -oind  only install the service (no Desktop), do not start it" +
                            "\n      -os    only start the service (and Desktop if task exists), but" +
                            "\n             it must already be installed" +
                            "\n                -ws is optional" +
                            "\n      -ox    only stop the service (and Desktop), if they are running" +
                            "\n                -wx is optional" +
                            "\n      -d     run in desktop mode (for Windows to launch apps)" +
                            "\n                -c is optional" +
                            "\n" +
                            "\n   where 'flag' is one of following:" +
                            "\n   --------------------------------" +
                            "\n      -f     file" +
                            "\n      -wf    override # secs to wait for file to be deleted" +
                            "\n      -ws    override # secs to wait for service to start" +
                            "\n      -wx    override # secs to wait for service to stop" +
                            "\n      -nd    no delete for uninstall" +
                            "\n      -c     run in a console (only valid by itself or with -d)" +
                            "\n";
                        OsLog.Console.Start();
                        OsLog.Console.WriteMessage(s);
                        OsLog.Console.Stop();
                        break;

                    //--------------------------------
                    // normal - install and start
                    //--------------------------------
                    case Action.Normal:
                        // -c runs the service logic inside a console instead of handing control to
                        // the service control manager.
                        if (_doConsole)
                        {
                            OsLog.WriteDebugMessageAlways("Run in service mode, with console");
                            ConsoleMode.Run(InterfaceLoadType.Service);
                        }
                        else
                        {
                            OsLog.WriteDebugMessageAlways("Run in service mode");
                            // ServiceBase.Run blocks until the service has stopped, so the
                            // completion message is logged only after shutdown.
                            ServiceBase.Run(new ServiceBase[]
                            {
                                new SolroDor()
                            });
                        }
                        OsLog.WriteDebugMessageAlways("Service mode completed");
                        break;

                    //--------------------------------
                    // Desktop - 1 instance per Desktop
                    //--------------------------------
                    case Action.Desktop:
                        if (_doConsole)
                        {
                            OsLog.WriteDebugMessageAlways("Run in desktop mode, 1 per PC, with console");
                            ConsoleMode.Run(InterfaceLoadType.Desktop);
                        }
                        else
                        {
                            OsLog.WriteDebugMessageAlways("Run in desktop mode, 1 per PC");
                            DesktopModeForm.Run(InterfaceLoadType.Desktop);
                        }
                        OsLog.WriteDebugMessageAlways("Desktop mode completed");
                        break;

                    //--------------------------------
                    // Desktop - 1 instance per User
                    //--------------------------------
                    case Action.DesktopUser:
                        // Records the current user before the desktop part starts, under the
                        // conditions checked in SaveUsername.
                        SaveUsername();

                        if (_doConsole)
                        {
                            OsLog.WriteDebugMessageAlways("Run in desktop mode, 1 per user, with console");
                            ConsoleMode.Run(InterfaceLoadType.DesktopUser);
                        }
                        else
                        {
                            OsLog.WriteDebugMessageAlways("Run in desktop mode, 1 per user");
                            DesktopModeForm.Run(InterfaceLoadType.DesktopUser);
                        }
                        OsLog.WriteDebugMessageAlways("Desktop mode completed");
                        break;

                    //--------------------------------
                    // just install
                    //--------------------------------
                    case Action.Install:
                    case Action.InstallNoDt:
                    case Action.OnlyInstall:
                    case Action.OnlyInstallNoDt:
                    case Action.OnlyStart:
                        OsLog.WriteDebugMessageAlways("Install/Start begin");
                        // OnlyStart skips HandleInstall and the install call and goes straight to
                        // starting the service.
                        if (_action != Action.OnlyStart)
                        {
                            // A false result means a relaunched copy from the normalized path
                            // already handled the request, so this process does neither install
                            // nor start.
                            if (!HandleInstall())
                            {
                                // 'handled' --> because we (re)launched ourselves as 'may' have needed to change where we are running from
                                OsLog.WriteDebugMessageAlways("Install/Start request completed, actually done in other process");
                                break;
                            }

                            BackgroundProcess.StillNeeded();

                            // The flag is true for -i and -oi and false for -ind and -oind.
                            var incldt = _action == Action.Install || _action == Action.OnlyInstall;
                            OsLog.WriteDebugMessageAlways("install: " + incldt.ToString());

                            if (!ProjectInstaller.Install(incldt))
                            {
                                OsLog.WriteMessage("***Unable to install");
                            }
                        }

                        // Starting is skipped for the two only-install actions. OnlyStart reaches
                        // this point directly.
                        if (_action != Action.OnlyInstall &&
                            _action != Action.OnlyInstallNoDt)
                        {
                            OsLog.WriteDebugMessageAlways("start");
                            if (!ProjectInstaller.Start(_waitInSecondsForStart))
                            {
                                OsLog.WriteMessage("***Unable to start service");
                            }
                        }

                        OsLog.WriteDebugMessageAlways("Install/Start completed");
                        break;

                    //--------------------------------
                    // just uninstall
                    //--------------------------------
                    case Action.Uninstall:
                    // All three variants share HandleUninstall, which branches on _action to
                    // decide whether to relaunch, wait for a file or restart the service.
                    case Action.UninstallStopRelaunchWait:
                    case Action.UninstallWait:
                        OsLog.WriteDebugMessageAlways("Uninstall begin");
                        HandleUninstall();
                        OsLog.WriteDebugMessageAlways("Uninstall completed");
                        break;

                    //--------------------------------
                    // force uninstall - no questions asked!
                    //--------------------------------
                    case Action.UinstallForce:
                        OsLog.WriteDebugMessageAlways("Force uninstall");
                        // Unlike HandleUninstall, this uninstalls without asking whether the
                        // service is still needed.
                        if (!ProjectInstaller.Uninstall(_doDelete))
                        {
                            OsLog.WriteMessage("***Unable to uninstall");
                        }
                        OsLog.WriteDebugMessageAlways("Uninstall completed");
                        break;

                    //--------------------------------
                    // just stop
                    //--------------------------------
                    case Action.OnlyStop:
                        OsLog.WriteDebugMessageAlways("Stop begin");
                        if (!ProjectInstaller.Stop(_waitInSecondsForStop))
                        {
                            OsLog.WriteMessage("***Unable to stop service");
                        }
                        OsLog.WriteDebugMessageAlways("Stop completed");
                        break;

                    //--------------------------------
                    // log flush - flush logs
                    //--------------------------------
                    case Action.LogFlush:
                        OsLog.WriteDebugMessageAlways("Log flush begin");
                        // Sends a log-flush request to all desktop instances, passing the user
                        // name captured earlier in Main.
                        InterProcess.Send(InterProcessMode.Desktop, InterProcessDestination.All, InterProcessAction.LogFlush, UserName);
                        OsLog.WriteDebugMessageAlways("Log flush completed");
                        break;
                }

                // Called on the success path here and also in the catch block, so both exits pair
                // with OsServicesStart.
                OsCfg.OsServicesStop();
                result = 0;
            }
            catch (Exception ex)
            {
                // Logs the message, the stack trace and one level of inner exception. Each part is
                // skipped if it is null.
                if (ex.Message != null)
                {
                    OsLog.WriteMessage(ex.Message);
                }
                if (ex.StackTrace != null)
                {
                    OsLog.WriteMessage("Stack Trace: \r\n" + ex.StackTrace);
                }
                if (ex.InnerException != null)
                {
                    if (ex.InnerException.Message != null)
                    {
                        OsLog.WriteMessage("Inner exception: \r\n" + ex.InnerException.Message);
                    }
                    if (ex.InnerException.StackTrace != null)
                    {
                        OsLog.WriteMessage("Inner stack trace: \r\n" + ex.InnerException.StackTrace);
                    }
                }
                OsLog.WriteMessage("Exiting because of exception");
                OsCfg.OsServicesStop();
                result = -1;
            }
            return result;
        }

        ////////////////////////////////////////////////////////////////////////////
        ////////////////////////////////////////////////////////////////////////////

        public static bool RunInNewMode(bool isService)
        {
            if (isService)
            {
                return (OsCfg.UseUsersFolder(true) & OsCfg.EOSCFGUSEUSERSFOLDER.CONFIGURED) ==
                       OsCfg.EOSCFGUSEUSERSFOLDER.CONFIGURED;
            }
            else
            {
                return OsCfg.UseUsersFolder(false) == OsCfg.EOSCFGUSEUSERSFOLDER.CONFIGURED;
            }
        }

        ////////////////////////////////////////////////////////////////////////////
        ////////////////////////////////////////////////////////////////////////////
        #region Argument Handling
        //============================================================================
        //============================================================================

        private enum Action
        {
            None = 0,
            Normal,
            Usage,
            Install,
            InstallNoDt,
            Uninstall,
            UninstallStopRelaunchWait,
            UninstallWait,
            UinstallForce,
            OnlyInstall,
            OnlyInstallNoDt,
            OnlyStart,
            OnlyStop,
            Desktop,
            DesktopUser,
            LogFlush,
        }

        /// <summary>
        /// Normal serves as the "no action chosen yet" marker that SetAction tests, and it is also
        /// what a run without options performs.
        /// </summary>
        private static Action _action = Action.Normal;
        /// <summary>
        /// Cleared by -nd, forwarded to the relaunched -uw copy, and passed to
        /// ProjectInstaller.Uninstall.
        /// </summary>
        private static bool _doDelete = true;
        /// <summary>
        /// Set by -f. Both the relaunch and the wait steps of HandleUninstall are skipped while it
        /// is empty.
        /// </summary>
        private static string _fileToWaitFor = "";
        /// <summary>
        /// HandleUninstall's wait loop counts this field down in place.
        /// </summary>
        private static int _waitInSecondsForFile = 300;       // default to 300secs (5mins) to wait for file to be deleted
        private static int _waitInSecondsForStart = 20;       // default to 20secs to wait for start
        private static int _waitInSecondsForStop = 20;        // default to 20secs to wait for stop
        private static bool _doConsole = false;

        /// <summary>
        /// Runs only in CONFIGURED folder mode and only on non-server systems. Writes the UTF-8
        /// user name to lastuser.txt with up to three attempts one second apart. If the first write
        /// succeeds the loop breaks with i at 0. If all three attempts fail, the loop ends with i
        /// at 3, which triggers the failure log, and a one-second sleep follows even the last
        /// failed attempt.
        /// </summary>
        private static void SaveUsername()
        {
            if (OsCfg.UseUsersFolder(false) == OsCfg.EOSCFGUSEUSERSFOLDER.CONFIGURED)
            {
                // NOT for server systems

                if (!OsCfg.PcIsServerSystem())
                {
                    bool retw = false;

                    // save name of last user - used by Uninstall to know which Desktop to terminate

                    var pth = Path.Combine(OsCfg.GetLegacyRootCommonDirectory(), "lastuser.txt");
                    var txt = Encoding.UTF8.GetBytes(Environment.UserName);

                    int i = 0;
                    for (; i < 3; i++)
                    {
                        retw = false;
                        try
                        {
                            File.WriteAllBytes(pth, txt);
                        }
                        catch
                        {
                            retw = true;
                        }
                        if (!retw)
                        {
                            break;
                        }
                        Thread.Sleep(1000);
                    }

                    if (i >= 3)
                    {
                        OsLog.WriteMessage("SaveUsername failed on retries..." +
                                           "<" + Environment.UserName + "> " +
                                           "<" + pth + ">");
                    }
                }
            }
        }

        /// <summary>
        /// Each argument is trimmed and upper-cased before matching, so options ignore case.
        /// Options that take a value consume the next argument. If that argument is missing at the
        /// end of the list, the option is silently ignored. An unknown option switches to Usage,
        /// but parsing continues.
        /// </summary>
        private static void ProcessCommandLine(string[] args)
        {
            #region log arguments
            var argmsg = "";
            for (var i = 0; i < args.Length; i++)
            {
                argmsg += @" ";
                argmsg += args[i];
            }
            OsLog.WriteDebugMessageAlways("arguments:" + argmsg);
            #endregion log arguments

            for (var i = 0; i < args.Length; i++)
            {
                switch (args[i].Trim().ToUpperInvariant())
                {
                    default:
                        OsLog.WriteMessage("unexpected command-line option: " + args[i]);
                        _action = Action.Usage;
                        break;

                    case "-H":
                    case @"/H":
                    case "-?":
                    case @"/?":
                    case "-HELP":
                    case @"/HELP":
                    case "--HELP":
                        _action = Action.Usage;
                        break;

                    case "-F":
                        // The pre-increment moves past the value, so the outer loop's i++ resumes
                        // at the argument after it.
                        if (++i < args.Length)
                        {
                            _fileToWaitFor = args[i];
                        }
                        break;

                    case "-ND":
                        _doDelete = false;
                        break;

                    case "-WF":
                        if (++i < args.Length)
                        {
                            // A value that is not a number keeps the current setting and switches
                            // the action to Usage.
                            _waitInSecondsForFile = GetNumber(args[i], _waitInSecondsForFile);
                        }
                        break;

                    case "-WS":
                        if (++i < args.Length)
                        {
                            _waitInSecondsForStart = GetNumber(args[i], _waitInSecondsForStart);
                        }
                        break;

                    case "-WX":
                        if (++i < args.Length)
                        {
                            _waitInSecondsForStop = GetNumber(args[i], _waitInSecondsForStop);
                        }
                        break;

                    // -c and -t are interchangeable.
                    case "-C":
                    case "-T":
                        _doConsole = true;
                        break;

                    case "-I":
                        SetAction(Action.Install);
                        break;

                    case "-IND":
                        SetAction(Action.InstallNoDt);
                        break;

                    case "-U":
                        SetAction(Action.Uninstall);
                        break;

                    case "-UXRW":
                        SetAction(Action.UninstallStopRelaunchWait);
                        break;

                    case "-UW":
                        SetAction(Action.UninstallWait);
                        break;

                    case "-UF":
                        SetAction(Action.UinstallForce);
                        break;

                    case "-OI":
                        SetAction(Action.OnlyInstall);
                        break;

                    case "-OIND":
                        SetAction(Action.OnlyInstallNoDt);
                        break;

                    case "-OS":
                        SetAction(Action.OnlyStart);
                        break;

                    case "-OX":
                        SetAction(Action.OnlyStop);
                        break;

                    case "-LF":
                        SetAction(Action.LogFlush);
                        break;

                    // The desktop variant is decided at parse time. DesktopUser is chosen when
                    // RunInNewMode(false) is true, otherwise Desktop.
                    case "-D":
                        if (RunInNewMode(false))
                        {
                            SetAction(Action.DesktopUser);
                        }
                        else
                        {
                            SetAction(Action.Desktop);
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Accepts only the first action. Any later action, or an action after -h or an unknown
        /// option has already set Usage, logs both names and switches to Usage. For example, "-i
        /// -u" sets Install and then falls back to Usage.
        /// </summary>
        private static bool SetAction(Action action)
        {
            if (_action != Action.Normal)
            {
                OsLog.WriteMessage("cannot do two actions: " + _action.ToString() + " " + action.ToString());
                _action = Action.Usage;
                return false;
            }

            _action = action;
            OsLog.WriteDebugMessageAlways("Action: " + action.ToString());
            return true;
        }

        /// <summary>
        /// Parses with the invariant culture. On a format or overflow error it logs, switches the
        /// action to Usage and returns the default. For example, "-ws abc" keeps 20 and shows
        /// usage. Negative numbers pass through unchanged.
        /// </summary>
        private static int GetNumber(string arg, int defaultValue)
        {
            try
            {
                return Convert.ToInt32(arg, CultureInfo.InvariantCulture);
            }
            catch (FormatException ex)
            {
                OsLog.WriteMessage("Exception: " + ex.Message);
                _action = Action.Usage;
            }
            catch (OverflowException ex)
            {
                OsLog.WriteMessage("Exception: " + ex.Message);
                _action = Action.Usage;
            }
            return defaultValue;
        }

        //============================================================================
        //============================================================================
        #endregion Argument Handling

        ////////////////////////////////////////////////////////////////////////////
        ////////////////////////////////////////////////////////////////////////////
        #region Installing
        //============================================================================
        //============================================================================

        /// <summary>
        /// this exists as a work-around to a problem when installing/upgrading
        /// from a high version to a lower version such that the high verison's
        /// newer features are getting stomped on.  changing file names to be
        /// unique based on MAJOR.MINOR appears to address the issue
        /// </summary>
        /// <returns>true if OK to continue with install here or false</returns>
        private static bool HandleInstall()
        {
            #region maybe relaunch ourselves
            // Only the four install actions reach this method, because Main skips it for
            // OnlyStart. Any other value throws.
            string startmode;
            switch (_action)
            {
                case Action.Install:        startmode = @"-i"; break;
                case Action.InstallNoDt:    startmode = @"-ind"; break;
                case Action.OnlyInstall:    startmode = @"-oi"; break;
                case Action.OnlyInstallNoDt:startmode = @"-oind"; break;
                default: throw new NotSupportedException("unsupported action");
            }
            // If ProcessFileName already equals its normalized full path, installation continues
            // in this process. Otherwise the same install flag plus -ws is passed to a copy
            // started from the normalized path. The -wf and -wx values are not forwarded.
            var cmdline    = ProcessFileName;
            var actualpath = OsFile.PathSet(Path.GetFullPath(cmdline));
            OsLog.WriteDebugMessage("Orig: <" + cmdline + "> " +
                                    "Full: <" + actualpath + ">");
            if (cmdline == actualpath)
            {
                OsLog.WriteDebugMessage("File names match, so just continue on");
            }
            else
            {
                OsLog.WriteDebugMessageAlways("File names do NOT match - re-run with proper name");
                var args = startmode + 
                           @" -ws " + _waitInSecondsForStart.ToString(CultureInfo.InvariantCulture);
                using (var process = new Process())
                {
                    process.StartInfo = new ProcessStartInfo(actualpath, args);
                    OsLog.WriteDebugMessage("run ourselves: " + actualpath + " " + args);
                    try
                    {
                        // After a successful start, false is returned whether or not the child
                        // finished within 180000 ms (three minutes). The caller then skips its own
                        // install and start.
                        if (process.Start())
                        {
                            // unless we detached some how, we MUST wait until the called process is done
                            if (process.WaitForExit(180000))
                            {
                                OsLog.WriteDebugMessage("   the launched process has completed");
                            }
                            else
                            {
                                OsLog.WriteDebugMessage("   the launched process did NOT finish in time");
                            }
                            return false;
                        }
                        OsLog.WriteMessage("   could not re-start ourseleves");
                    }
                    catch (Exception ex)
                    {
                        OsLog.WriteMessage("   exception starting ourselves " + ex.Message);
                        // When the child cannot be started because Start returned false or one of
                        // these three exception types was thrown, the method falls through and
                        // returns true, so this process installs instead. Other exceptions
                        // propagate to Main.
                        if (!(ex is InvalidOperationException) &&
                            !(ex is Win32Exception) &&
                            !(ex is ObjectDisposedException))
                        {
                            throw;
                        }
                    }
                }
            }
            #endregion maybe relaunch ourselves

            return true;
        }

        //============================================================================
        #endregion Installing

        ////////////////////////////////////////////////////////////////////////////
        ////////////////////////////////////////////////////////////////////////////
        #region Uninstalling
        //============================================================================
        //============================================================================

        private static void HandleUninstall()
        {
            #region maybe need to do the process of stop/relaunch
            // Runs only for -uxrw with a file given. It stops the service and starts a detached
            // -uw copy, then returns without waiting. For example, "-uxrw -f a.tmp" with default
            // waits launches "-uw -f "a.tmp" -wf 300 -ws 20". Quotes are stripped from the file
            // name before it is wrapped in quotes.
            if (_action == Action.UninstallStopRelaunchWait && !string.IsNullOrEmpty(_fileToWaitFor))
            {
                OsLog.WriteDebugMessageAlways("Stop prior relaunch");
                if (!ProjectInstaller.Stop(_waitInSecondsForStop))
                {
                    OsLog.WriteMessage("***Unable to stop service");
                }

                OsLog.WriteDebugMessageAlways("Relaunch");
                var path = OsFile.PathSet(ProcessFileName);
                var args = "-uw -f \"" + _fileToWaitFor.Replace("\"", "") + "\" " +
                           "-wf " + _waitInSecondsForFile.ToString(CultureInfo.InvariantCulture) + " " +
                           "-ws " + _waitInSecondsForStart.ToString(CultureInfo.InvariantCulture) +
                           (_doDelete ? "" : " -nd");
                using (var process = new Process())
                {
                    process.StartInfo = new ProcessStartInfo(path, args);
                    OsLog.WriteDebugMessage("run ourselves: " + path + " " + args);
                    try
                    {
                        if (process.Start())
                        {
                            // detached (no wait for exit) so no need to display error message
                            return;
                        }
                        OsLog.WriteMessage("   could not start driver");
                    }
                    catch (Exception ex)
                    {
                        OsLog.WriteMessage("   exception starting ourselves " + ex.Message);
                        // If the child cannot be started, the wait, still-needed check and restart
                        // below run in this process instead. Any other exception propagates to
                        // Main.
                        if (!(ex is InvalidOperationException) &&
                            !(ex is Win32Exception) &&
                            !(ex is ObjectDisposedException))
                        {
                            throw;
                        }
                    }
                }
            }
            #endregion maybe need to do the process of stop/relaunch

            #region maybe need to wait for file to be deleted
            // Checks for the file before each one-second sleep and decrements the wait field after
            // the sleep. With -wf 3 and the file never removed, it checks at 0, 1 and 2 seconds,
            // exits with the counter at 0 and logs. Because this is a do-while, -wf 0 still
            // performs one check and one sleep.
            if ((_action == Action.UninstallStopRelaunchWait || _action == Action.UninstallWait) &&
                !string.IsNullOrEmpty(_fileToWaitFor))
            {
                OsLog.WriteDebugMessageAlways("wait for file to be deleted: " + _fileToWaitFor);

                do
                {
                    if (!File.Exists(_fileToWaitFor))
                    {
                        OsLog.WriteDebugMessageAlways("file is gone");
                        break;
                    }

                    Thread.Sleep(1000);
                    _waitInSecondsForFile--;
                } while (_waitInSecondsForFile > 0);

                if (_waitInSecondsForFile <= 0)
                {
                    OsLog.WriteMessage("file never deleted: " + _fileToWaitFor);
                }
            }
            #endregion maybe need to wait for file to be deleted

            #region determine whether the service is still needed - if not, uninstall it...
            OsLog.WriteDebugMessageAlways("see if still needed");
            // Applies to plain -u as well. When the service is still needed, a plain -u leaves it
            // exactly as it was.
            if (BackgroundProcess.StillNeeded() == false)
            {
                OsLog.WriteDebugMessageAlways("no longer needed so uninstall");
                if (!ProjectInstaller.Uninstall(_doDelete))
                {
                    OsLog.WriteMessage("***Unable to uninstall");
                }
                return;
            }
            #endregion determine whether the service is still needed - if not, uninstall it...

            #region .... otherwise (if still needed) restart it...
            // Only the two wait variants restart the service here. For -uxrw this runs in the
            // relaunched -uw copy after the parent stopped the service, or in this process when
            // that relaunch failed.
            if (_action == Action.UninstallStopRelaunchWait || _action == Action.UninstallWait)
            {
                OsLog.WriteDebugMessageAlways("restart service");
                if (!ProjectInstaller.Start(_waitInSecondsForStart))
                {
                    OsLog.WriteMessage("***Unable to start service");
                }
            }
            #endregion .... otherwise (if still needed) restart it...
        }

        //============================================================================
        //============================================================================
        #endregion Uninstalling
    }

}
