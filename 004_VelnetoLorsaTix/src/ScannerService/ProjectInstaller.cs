/*
 * Drives installing, removing, starting and stopping the scanner service and its per-user desktop
 * helper through static entry points that pick an implementation by operating system. On Windows
 * the service is installed by running an AssemblyInstaller over the program's own assembly. That
 * creates a ProjectInstaller, whose AfterInstall handler writes the autostart flag and
 * delayed-start values into the service's registry key. The helper is a scheduled task named after
 * the service, built from generated XML and managed only through schtasks, with each call judged
 * by its exit code. Order matters throughout: helpers are stopped and the task removed before the
 * service is stopped or uninstalled, the task is run before the service starts, and files are
 * deleted only after the service is no longer reported as installed.
 */
using System;
using System.Collections;
using System.Configuration.Install;
using System.IO;
using System.Diagnostics;
using System.Globalization;
using System.Reflection;
using System.Windows.Forms;
using System.ComponentModel;
using System.ServiceProcess;
using System.Security.Principal;
using System.Collections.Generic;
using Microsoft.Win32;
using Velneto.LorsaTix.OS;
using Velneto.LorsaTix.OS.Logging;

/*
This logic only works for Windows.

The program must be running in order to install the service.
*/

namespace Velneto.LorsaTix.ScannerService
{
    /// <summary>
    /// Marked with RunInstaller(true) so that the AssemblyInstaller built over the program's own
    /// assembly in InstallServiceWindows and UninstallServiceWindows finds and creates this class.
    /// The instance carries the service settings and the AfterInstall hook, while the static
    /// methods drive the whole process from outside.
    /// </summary>
    [RunInstaller(true)]
    public class ProjectInstaller : Installer
    {
        /// <summary>
        /// Disposed in Dispose only when it is not null.
        /// </summary>
        private IContainer components;
        /// <summary>
        /// Chooses the service account: NetworkService by default from InitializeComponent,
        /// switched to LocalSystem by the constructor on Windows versions below 6.
        /// </summary>
        private ServiceProcessInstaller m_serviceprocessinstaller;
        /// <summary>
        /// Holds the service name, display name, description and start mode. The constructor
        /// replaces the placeholder name set in InitializeComponent with Brand.ServiceName, and
        /// ProjectInstaller_AfterInstall reads the name back from here.
        /// </summary>
        private ServiceInstaller m_serviceinstaller;

        /// <summary>
        /// Installs the service, or repairs an existing install, and then optionally registers the
        /// desktop task. If the service already exists nothing is reinstalled: on XP the account is
        /// corrected first, and a false from that check ends the method before the registry step.
        /// Otherwise the assembly installer runs Install and then Commit, which raises AfterInstall
        /// and so reaches WindowsAfterInstall that way. Install failures are logged and rethrown
        /// rather than returned, so false comes only from the XP check or a failed task creation.
        /// </summary>
        private static bool InstallServiceWindows(string serviceName, bool wantDesktop)
        {
            bool result = true;
            OsLog.WriteDebugMessage("Enter method", 0);
            if (OsService.IsInstalled(serviceName))
            {
                OsLog.WriteDebugMessage("already installed", 0);
                if (WindowsXpAlreadyInstalled(serviceName) == false)
                {
                    // error was already reported
                    return false;
                }
                // Runs the same registry step that AfterInstall runs on a fresh install, so a
                // reinstall over an existing service also gets the autostart values; its return
                // value is not folded into result.
                WindowsAfterInstall(serviceName);
            }
            else
            {
                OsLog.WriteDebugMessage("do install", 0);
                // The null command line passes no installer options. The same state dictionary
                // must go to Install, Commit and any Rollback, because the installers record in it
                // what they did.
                using (AssemblyInstaller installer = new AssemblyInstaller(typeof(Program).Assembly, null))
                {
                    IDictionary state = new Hashtable();
                    // Makes the assembly installer create a fresh InstallContext for this
                    // assembly's installation.
                    installer.UseNewContext = true;
                    try
                    {
                        installer.Install(state);
                        // Commit runs only after Install has returned without an exception.
                        installer.Commit(state);
                    }
                    catch (Exception e)
                    {
                        // The rethrow below always follows, so callers see the exception rather
                        // than false.
                        result = false;
                        OsLog.WriteMessage(e.Message, 0);
                        if (e.StackTrace != null)
                        {
                            OsLog.WriteMessage("Stack Trace: \r\n" + e.StackTrace, 0);
                        }
                        if (e.InnerException != null)
                        {
                            if (e.InnerException.Message != null)
                            {
                                OsLog.WriteMessage("Inner exception: \r\n" + e.InnerException.Message, 0);
                            }
                            if (e.InnerException.StackTrace != null)
                            {
                                OsLog.WriteMessage("Inner stack trace: \r\n" + e.InnerException.StackTrace, 0);
                            }
                        }
                        // Only an InstallException triggers Rollback with the shared state; any
                        // other exception is rethrown without undoing partial work. If Rollback
                        // itself throws, that rollback exception propagates instead of the
                        // original one.
                        if (e is InstallException)
                        {
                            try
                            {
                                installer.Rollback(state);
                            }
                            catch (Exception ex)
                            {
                                OsLog.WriteMessage(ex.Message, 0);
                                throw;
                            }
                        }
                        throw;
                    }
                }
            }
            // The task is created only on Windows 6 or later and only when asked for; with
            // wantDesktop false on Windows 10, for example, any existing task is left as it is.
            if (WindowsDesktopSupported() == true && wantDesktop == true)
            {
                // A failure here makes the whole install return false even though the service
                // itself is installed.
                if (!(WindowsDesktopAdd() == true))
                {
                    result = false;
                }
            }
            OsLog.WriteDebugMessage("Exit method: " + result.ToString(), 0);
            return result;
        }

        /// <summary>
        /// Called from the AfterInstall event, so the registry changes happen inside the assembly
        /// install, right after the service key has been created.
        /// </summary>
        private static bool InstallServiceAfterWindows(string serviceName)
        {
            OsLog.WriteDebugMessage("Enter method", 0);
            return WindowsAfterInstall(serviceName);
        }

        /// <summary>
        /// Removes the desktop task and stops its helpers, then uninstalls the service through the
        /// same kind of assembly installer used to install it. A missing service is not an error;
        /// in that case only the desktop step can make the result false. Uninstall exceptions are
        /// logged and rethrown, with Rollback attempted only for InstallException.
        /// </summary>
        private static bool UninstallServiceWindows()
        {
            bool result = true;
            OsLog.WriteDebugMessage("Enter method", 0);
            // have to stop desktop-login before we stop or remove the service
            if (WindowsDesktopStop(true) == false)
            {
                result = false;
            }
            // Checked after the desktop step, so a half-removed install still has its task and
            // helpers cleaned up.
            if (OsService.IsInstalled(Brand.ServiceName) == false)
            {
                OsLog.WriteDebugMessage("Exit method - already uninstalled", 0);
            }
            else
            {
                using (AssemblyInstaller installer = new AssemblyInstaller(typeof(Program).Assembly, null))
                {
                    // A fresh dictionary: no saved state from the install is passed in.
                    IDictionary state = new Hashtable();
                    installer.UseNewContext = true;
                    try
                    {
                        installer.Uninstall(state);
                    }
                    catch (Exception e)
                    {
                        result = false;
                        OsLog.WriteMessage(e.Message, 0);
                        if (e.StackTrace != null)
                        {
                            OsLog.WriteMessage("Stack Trace: \r\n" + e.StackTrace, 0);
                        }
                        if (e.InnerException != null)
                        {
                            if (e.InnerException.Message != null)
                            {
                                OsLog.WriteMessage("Inner exception: \r\n" + e.InnerException.Message, 0);
                            }
                            if (e.InnerException.StackTrace != null)
                            {
                                OsLog.WriteMessage("Inner stack trace: \r\n" + e.InnerException.StackTrace, 0);
                            }
                        }
                        if (e is InstallException)
                        {
                            try
                            {
                                installer.Rollback(state);
                            }
                            catch (Exception ex)
                            {
                                // Logged only, so the original uninstall error is the one rethrown.
                                OsLog.WriteMessage(ex.Message, 0);
                            }
                        }
                        throw;
                    }
                }
            }
            OsLog.WriteDebugMessage("Exit method", 0);
            return result;
        }

        /// <summary>
        /// Only deletes the desktop task and stops the helpers, leaving the service registration
        /// and all files in place.
        /// </summary>
        private static bool UninstallWithinServiceWindows()
        {
            bool result = true;
            OsLog.WriteDebugMessage("Enter method", 0);
            if (WindowsDesktopStop(true) == false)
            {
                result = false;
            }
            OsLog.WriteDebugMessage("Exit method: " + result.ToString(), 0);
            return result;
        }

        /// <summary>
        /// Triggers the desktop task on demand with schtasks /Run. It is skipped on XP and when the
        /// task does not exist, and both cases leave result true. Start calls this before starting
        /// the service itself.
        /// </summary>
        private static bool StartServiceWindows()
        {
            bool result = true;
            OsLog.WriteDebugMessage("Enter method", 0);
            if ((WindowsDesktopSupported() == true) && (WindowsDesktopExists() == true))
            {
                // Any exit code other than 0, or schtasks failing to start, counts as failure.
                if (WindowsDesktopExecute("/Run", 0) == false)
                {
                    // although it returns false if the user is not logged in, I'm not sure that's always a problem
                    result = false;
                    OsLog.WriteMessage("Unable to start desktop task", 0);
                }
            }
            OsLog.WriteDebugMessage("Exit method: " + result.ToString(), 0);
            return result;
        }

        /// <summary>
        /// Stops the desktop helpers but keeps the task registered, so its logon and
        /// console-connect triggers can start them again; Stop then stops the service.
        /// </summary>
        private static bool StopServiceWindows(int wait = 10)
        {
            bool result = true;
            OsLog.WriteDebugMessage("Enter method", 0);
            if (WindowsDesktopStop(false, wait) == false)
            {
                result = false;
            }
            OsLog.WriteDebugMessage("Exit method", 0);
            return result;
        }

        // This is a static method to allow the installer program to call it.
        private static bool WindowsAfterInstall(string serviceName)
        {
            // the first run of the service after being installed:
            // detect user accounts that support the "log in at startup" feature
            // Automatic starts those services before Windows logs you in which it doesn't like because
            // then the scanner doesn't have user privileges to use it until login happens.
            // Manual waits until the user logs in or another program starts it.
            bool result = true;

            // The flag's value name is matched case-insensitively against the existing names, so a
            // value stored as "kainstallercansetautostart" counts as the same flag.
            string apifield = "KaInstallerCanSetAutostart";
            string apifieldLower = apifield.ToLowerInvariant();

            // Opened writable. A failed open returns false before any value changes, and every
            // path after a successful open reaches Close below.
            RegistryKey serviceRegKey;
            try
            {
                // The path is the service's key under HKLM, so opening it for writing needs
                // administrator rights.
                serviceRegKey = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\" + serviceName, true);
                if (serviceRegKey == null)
                {
                    OsLog.WriteMessage("Could not open service key for: " + serviceName, 0);
                    return false;
                }
            }
            catch (Exception e)
            {
                OsLog.WriteMessage("Exception opening " + serviceName + " service key: " + e.Message, 0);
                return false;
            }

            try
            {
                // Flag missing: it is added as DWord 1 and the delayed-start values are written.
                // Flag present but not a DWord: it is deleted and then handled as missing. Flag a
                // DWord 0: the start values are left alone. Any other DWord, such as 1 or 5: the
                // start values are written again.
                string[] names = serviceRegKey.GetValueNames();
                bool editdw = false;
                bool setauto = true;
                foreach (string name in names)
                {
                    // this is a case insensitive search
                    if (name.ToLowerInvariant() == apifieldLower)
                    {
                        // Asked with the flag's canonical spelling, which finds the value whatever
                        // its stored case, because registry value names are case-insensitive.
                        if (serviceRegKey.GetValueKind(apifield) != RegistryValueKind.DWord)
                        {
                            OsLog.WriteMessage(apifield + " is not the proper type, we will replace it", 0);
                            serviceRegKey.DeleteValue(apifield, false);
                            break;
                        }
                        // The default of 1 applies only if the value vanished between listing and
                        // reading, and then it counts as permission to set autostart.
                        if (Convert.ToInt32(serviceRegKey.GetValue(apifield, 1), System.Globalization.CultureInfo.InvariantCulture) == 0)
                        {
                            OsLog.WriteDebugMessageAlways(apifield + " says to not change Auto Start", 0, false);
                            setauto = false;
                        }
                        editdw = true;
                        OsLog.WriteDebugMessage(apifield + " already in registry", 0);
                        break;
                    }
                }
                // editdw stays false both when the flag was absent and when a wrongly typed one
                // was just deleted, so both cases end with a fresh DWord 1.
                if (!editdw)
                {
                    // "this service can work under user accounts, and scanning is available without any login"
                    OsLog.WriteDebugMessage(apifield + " being added to registry", 0);
                    serviceRegKey.SetValue(apifield, 1, RegistryValueKind.DWord);
                    setauto = true;
                }
                // With the flag at 0, any delayed-start values already in the key are kept
                // unchanged.
                if (setauto)
                {
                    // set Delayed Auto Start since they usually require services for a network or hardware to start
                    serviceRegKey.SetValue("DelayedAutostart", 1, RegistryValueKind.DWord);
                    serviceRegKey.SetValue("AutoStartDelay", 3, RegistryValueKind.DWord);
                }
            }
            catch (Exception e)
            {
                // An editing failure marks the result false but still lets the XP step and the
                // close run.
                OsLog.WriteMessage("Exception editing " + serviceName + " service key: " + e.Message, 0);
                result = false;
            }

            // Major version below 6 is the XP family. Type is ORed rather than replaced: 0x10
            // becomes 0x110, a missing Type is read as 0x10 and also becomes 0x110, and a value
            // that already has 0x100 stays the same.
            if (Environment.OSVersion.Version.Major < 6)
            {
                OsLog.WriteDebugMessage("is XP, so update 'allow service to interact with desktop' flag", 0);
                // for XP only, create the "allowDesktopInteraction" flag in the registry
                // 0x10: this service runs in its own process.
                // 0x100:allow the service to interact with the desktop.  (ok = 0x110)
                try
                {
                    int t = Convert.ToInt32(serviceRegKey.GetValue("Type", 0x10), System.Globalization.CultureInfo.InvariantCulture);
                    serviceRegKey.SetValue("Type", t | 0x100, RegistryValueKind.DWord);
                }
                catch (Exception e)
                {
                    // Only logged; result is not changed.
                    OsLog.WriteMessage("Exception setting 'allow service to interact with desktop' flag: " + e.Message, 0);
                }
            }

            try
            {
                // A failure to close returns false even when every edit succeeded.
                serviceRegKey.Close();
            }
            catch (Exception e)
            {
                OsLog.WriteMessage("Exception closing " + serviceName + " service key: " + e.Message, 0);
                return false;
            }

            OsLog.WriteDebugMessage("Exit method: " + result.ToString(), 0);
            return result;
        }

        // creates a desktop-login task for any user
        private static bool WindowsDesktopAdd()
        {
            // Tries one principal after another and stops at the first one schtasks accepts, so
            // the task is registered once. It returns false only when all six attempts fail.
            OsLog.WriteDebugMessage("Enter method", 0);
            // Deletes any task of the same name first, so each creation attempt starts with no
            // task; the result of the delete is ignored.
            WindowsDesktopRemove();
            // the Sid for users is S-1-5-32-545
            if (WindowsDesktopCreateTask("<GroupId>S-1-5-32-545</GroupId>") == true)
            {
                return true;
            }
            if (WindowsDesktopCreateTask("<GroupId>Users</GroupId>") == true)
            {
                return true;
            }
            // be careful with the "DOMAIN" keyword - it never shows in "Administrator" group in "Local Users And Groups"
            if (WindowsDesktopCreateTask("<GroupId>Domain Users</GroupId>") == true)
            {
                return true;
            }
            // this is the "DOMAIN" keyword - but it's the DNS domain which has had ambiguous meanings with "DOMAIN" which confuses everybody
            if (WindowsDesktopCreateTask("<GroupId>" + Environment.UserDomainName + "\\Domain Users</GroupId>") == true)
            {
                return true;
            }
            // the domain SID is the prefix for local domain-user accounts (as opposed to groups)
            // the "Domain Users" is suffix "-513", which should show up as the second lowest number in "Local Users And Groups" and
            // it's the "DOMAIN" column
            using (WindowsIdentity identity = WindowsIdentity.GetCurrent())
            if (identity.User.AccountDomainSid != null)
            {
                if (WindowsDesktopCreateTask("<GroupId>" + identity.User.AccountDomainSid.ToString() + "-513</GroupId>") == true)
                {
                    return true;
                }
            }
            // The last fallback names no user or group, only the logon type.
            if (WindowsDesktopCreateTask("<LogonType>InteractiveToken</LogonType>") == true)
            {
                return true;
            }
            OsLog.WriteMessage("***unable to create any task***", 0);
            return false;
        }

        // removes the desktop-login task if it is there
        private static bool WindowsDesktopRemove()
        {
            OsLog.WriteDebugMessage("Enter method", 0);
            // Counts the task as gone in three cases: the query reports it missing, the delete
            // succeeds, or a follow-up query no longer exits with 0.
            if (WindowsDesktopExists() == false)
            {
                OsLog.WriteDebugMessage("task was previously removed", 0);
                return true;
            }
            // /f suppresses schtasks' confirmation prompt, which nobody could answer in this
            // hidden window.
            if (WindowsDesktopExecute("/Delete /f", 0) == true)
            {
                OsLog.WriteDebugMessage("task was removed", 0);
                return true;
            }
            // Any nonzero query exit code, or schtasks failing to run, counts as removed here;
            // only a query that still exits with 0 reports failure.
            if (WindowsDesktopExecute("/Query", 0) == false)
            {
                OsLog.WriteDebugMessage("task was really was removed", 0);
                return true;
            }
            OsLog.WriteMessage("could not remove task", 0);
            return false;
        }

        /// <summary>
        /// With remove true the task is deleted before the helpers are stopped. Both steps run even
        /// when the first fails, and either failure makes the result false. On XP nothing is done
        /// and true is returned.
        /// </summary>
        private static bool WindowsDesktopStop(bool remove, int wait = 10)
        {
            bool result = true;
            if (!WindowsDesktopSupported())
            {
                return true;
            }
            if (remove == true)
            {
                if (WindowsDesktopRemove() == false)
                {
                    result = false;
                }
            }
            if (DesktopModeForm.Stop(true, wait) == false) // stop all desktop now
            {
                OsLog.WriteMessage("Unable to stop all desktops", 0);
                result = false;
            }
            return result;
        }

        // check if the desktop-login task is there
        private static bool WindowsDesktopExists()
        {
            // exit code if task doesn't exist is 1
            if (WindowsDesktopExecute("/Query", 1) == true)
            {
                OsLog.WriteDebugMessage("desktop task not there", 0);
                return false;
            }
            OsLog.WriteDebugMessage("desktop task there or not sure", 0);
            return true;
        }

        // trys to create the desktop task for the user account
        // only adds one "user" per task since older versions of Windows don't support lists
        private static bool WindowsDesktopCreateTask(string user)
        {
            // ".xml" is appended to the temp name, and that exact path is written, passed to
            // schtasks, and deleted on every way out of the try block, including before a rethrow.
            string tmpBase = Path.GetTempFileName();
            string tmp = tmpBase + ".xml";
            OsFile.Delete(tmpBase);
            OsLog.WriteDebugMessage("Enter method: " + user, 0);
            try
            {
                string x = WindowsDesktopCreateXml(user);
                // Written with the system's default ANSI encoding, overwriting any file already at
                // that path.
                using (StreamWriter sw = new StreamWriter(tmp, false, System.Text.Encoding.Default))
                {
                    sw.Write(x);
                }
                // A nonzero exit code only means this principal was rejected, and the caller moves
                // on to the next one.
                if (WindowsDesktopExecute("/Create /XML \"" + tmp + "\"", 0) == true)
                {
                    OsLog.WriteDebugMessage("Task added for: " + user, 0);
                    OsFile.Delete(tmp);
                    return true;
                }
                OsLog.WriteDebugMessageAlways("Task NOT added for: " + user, 0, false);
                OsFile.Delete(tmp);
                return false;
            }
            catch (Exception e)
            {
                OsLog.WriteMessage("exception writing task info file " + e.Message, 0);
                OsFile.Delete(tmp);
                // These exceptions make this one attempt fail, so WindowsDesktopAdd can try the
                // next principal; anything else propagates.
                if (e is UnauthorizedAccessException ||
                    e is ArgumentException ||
                    e is ArgumentNullException ||
                    e is DirectoryNotFoundException ||
                    e is IOException ||
                    e is PathTooLongException ||
                    e is System.Security.SecurityException)
                {
                    return false;
                }
                throw;
            }
        }

        /// <summary>
        /// Runs schtasks hidden with the given arguments and the task name appended, and blocks
        /// until it exits. It returns true only when the exit code equals success, so callers
        /// choose what counts as success: 0 for most commands, and 1 when WindowsDesktopExists asks
        /// whether the task is absent. A process that fails to start, or a caught exception, also
        /// returns false, which callers cannot tell apart from a mismatched exit code.
        /// </summary>
        private static bool WindowsDesktopExecute(string parameters, int success = 0)
        {
            // success is the exit code counted as OK
            OsLog.WriteDebugMessage("WindowsDesktopExecute: <" + parameters + "> success=" + success.ToString(CultureInfo.InvariantCulture) + ")", 0);
            using (Process process = new Process())
            {
                // The task name is always the service name, so every command acts on the one task
                // created by WindowsDesktopCreateTask. The debug line above was written before
                // this append, so it shows the arguments without /tn.
                parameters = parameters + " /tn " + Brand.ServiceName; // "/TN" is case insensitive
                process.StartInfo = new ProcessStartInfo(@"schtasks", parameters);
                process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                OsLog.WriteDebugMessage("   run: schtasks " + parameters, 0);
                try
                {
                    if (process.Start() == true)
                    {
                        OsLog.WriteDebugMessage("   process started, wait for it to finish", 0);
                        // With no timeout this waits as long as schtasks runs.
                        process.WaitForExit(); // XP does NOT support timeout parameter
                        int code = process.ExitCode;
                        OsLog.WriteDebugMessage("   completed with exit code: " + code.ToString(CultureInfo.InvariantCulture), 0);
                        // For example, when WindowsDesktopExists queries an absent task, schtasks
                        // exits with 1, which equals success=1, so this returns true.
                        return code == success;
                    }
                    OsLog.WriteMessage("unable to start schtasks " + parameters, 0);
                    return false;
                }
                catch(Exception e)
                {
                    OsLog.WriteMessage("exception starting schtasks " + e.Message, 0);
                    // Every listed type derives from SystemException, so any SystemException
                    // returns false; only exceptions outside that hierarchy propagate.
                    if (e is InvalidOperationException ||
                        e is System.ComponentModel.Win32Exception ||
                        e is ObjectDisposedException ||
                        e is SystemException ||
                        e is NotSupportedException)
                    {
                        return false;
                    }
                    throw;
                }
            }
        }

        /// <summary>
        /// Builds Task Scheduler XML, schema version 1.2, for one principal. The user string is
        /// pasted into Principal verbatim, so the caller passes a complete element such as GroupId
        /// or LogonType. The task runs the program with -d from the program's folder at logon, on
        /// console connect and right after registration. It runs at the highest available level,
        /// allows parallel instances, has no time limit, and ignores battery, idle and network
        /// conditions.
        /// </summary>
        private static string WindowsDesktopCreateXml(string user)
        {
            // The same path feeds Command and, through OsFile.PathBase, WorkingDirectory.
            string path = OsFile.PathSet(Program.ProcessFileName);
            return "" +
                "<Task version=\"1.2\" xmlns=\"http://schemas.microsoft.com/windows/2004/02/mit/task\">\r\n" +
                "	<RegistrationInfo>\r\n" +
                "		<Author>" + Brand.CompanyName + "</Author>\r\n" +
                "		<Description>Supports button presses for your scanner.</Description>\r\n" +
                "	</RegistrationInfo>\r\n" +
                "	<Triggers>\r\n" +
                "		<SessionStateChangeTrigger>\r\n" +
                "			<Enabled>true</Enabled>\r\n" +
                "			<StateChange>ConsoleConnect</StateChange>\r\n" +
                "		</SessionStateChangeTrigger>\r\n" +
                "		<RegistrationTrigger>\r\n" +
                "			<Enabled>true</Enabled>\r\n" +
                "		</RegistrationTrigger>\r\n" +
                "		<LogonTrigger>\r\n" +
                "			<Enabled>true</Enabled>\r\n" +
                "		</LogonTrigger>\r\n" +
                "	</Triggers>\r\n" +
                "	<Principals>\r\n" +
                "		<Principal id=\"Author\">\r\n" +
                "			<RunLevel>HighestAvailable</RunLevel>\r\n" +
                "			" + user + "\r\n" +
                "		</Principal>\r\n" +
                "	</Principals>\r\n" +
                "	<Settings>\r\n" +
                "		<MultipleInstancesPolicy>Parallel</MultipleInstancesPolicy>\r\n" +
                "		<DisallowStartIfOnBatteries>false</DisallowStartIfOnBatteries>\r\n" +
                "		<StopIfGoingOnBatteries>false</StopIfGoingOnBatteries>\r\n" +
                "		<AllowHardTerminate>false</AllowHardTerminate>\r\n" +
                "		<StartWhenAvailable>true</StartWhenAvailable>\r\n" +
                "		<RunOnlyIfNetworkAvailable>false</RunOnlyIfNetworkAvailable>\r\n" +
                "		<IdleSettings>\r\n" +
                "			<StopOnIdleEnd>false</StopOnIdleEnd>\r\n" +
                "			<RestartOnIdle>false</RestartOnIdle>\r\n" +
                "		</IdleSettings>\r\n" +
                "		<AllowStartOnDemand>true</AllowStartOnDemand>\r\n" +
                "		<Enabled>true</Enabled>\r\n" +
                "		<Hidden>false</Hidden>\r\n" +
                "		<RunOnlyIfIdle>false</RunOnlyIfIdle>\r\n" +
                "		<WakeToRun>false</WakeToRun>\r\n" +
                "		<ExecutionTimeLimit>PT0S</ExecutionTimeLimit>\r\n" +
                "		<Priority>7</Priority>\r\n" +
                "	</Settings>\r\n" +
                "	<Actions Context=\"Author\">\r\n" +
                "		<Exec>\r\n" +
                "			<Command>" + path + "</Command>\r\n" +
                "			<Arguments>-d</Arguments>\r\n" +
                "			<WorkingDirectory>" + OsFile.PathBase(path, true) + "</WorkingDirectory>\r\n" +
                "		</Exec>\r\n" +
                "	</Actions>\r\n" +
                "</Task>\r\n";
        }

        /// <summary>
        /// Major version 6 and above is Vista or later. On XP, callers skip every task step and
        /// treat it as not applicable rather than as failed.
        /// </summary>
        private static bool WindowsDesktopSupported()
        {
            if (Environment.OSVersion.Version.Major < 6) // support Vista Windows 7, 8, 8.1, 10, 11 ... but NOT Windows 2003
            {
                OsLog.WriteDebugMessage("Exit method: no desktop app for XP", 0);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns true at once on Vista or later. On XP it reads the service's ObjectName and,
        /// unless it is exactly "LocalSystem", runs sc config to switch the account to LocalSystem
        /// with an empty password. A failure to read the value or close the key returns false
        /// without running sc.exe.
        /// </summary>
        private static bool WindowsXpAlreadyInstalled(string serviceName)
        {
            if (Environment.OSVersion.Version.Major >= 6) // support Vista Windows 7, 8, 8.1 ... 10 ... 11 but NOT Windows 2003
            {
                return true;
            }
            OsLog.WriteDebugMessage("is XP and already installed, so check account type", 0);
            bool result = true;
            bool isSystem = false;
            RegistryKey serviceRegKey;
            try
            {
                serviceRegKey = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\" + serviceName, true);
                if (serviceRegKey == null)
                {
                    OsLog.WriteMessage("Could not open service key for: " + serviceName, 0);
                    return false;
                }
            }
            catch (Exception e)
            {
                OsLog.WriteMessage("Exception opening " + serviceName + " service key: " + e.Message, 0);
                return false;
            }
            try
            {
                // The comparison is exact and case-sensitive, so a value differing only in case is
                // not taken as LocalSystem and leads to the sc.exe call.
                isSystem = Convert.ToString(serviceRegKey.GetValue("ObjectName", ""), System.Globalization.CultureInfo.InvariantCulture) == "LocalSystem";
            }
            catch (Exception e)
            {
                OsLog.WriteMessage("Exception getting ObjectName flag: " + e.Message, 0);
                // isSystem is set to true so that no account change is attempted after a read
                // error; result false also makes the method return before that point.
                isSystem = true;
                result = false;
            }
            try
            {
                serviceRegKey.Close();
            }
            catch (Exception e)
            {
                OsLog.WriteMessage("Exception closing " + serviceName + " service key: " + e.Message, 0);
                result = false;
            }
            if (result == false)
            {
                OsLog.WriteMessage("Exit method: with error", 0);
                return false;
            }
            if (isSystem)
            {
                OsLog.WriteDebugMessage("service's account is correct", 0);
                return true;
            }
            using (Process process = new Process())
            {
                // The space after each "obj=" and "password=" is part of sc.exe's argument syntax.
                string options = string.Format(CultureInfo.InvariantCulture, "config {0} obj= localsystem password= \"\"", serviceName);
                process.StartInfo = new ProcessStartInfo(@"sc.exe", options);
                OsLog.WriteDebugMessage("run sc.exe to change account type", 0);
                try
                {
                    if (process.Start() == false)
                    {
                        OsLog.WriteMessage("   could not run sc.exe", 0);
                        return false;
                    }
                    // True is reported once sc.exe exits with code 0 within 180000 ms; a timeout
                    // returns false while sc.exe may still be running.
                    if (process.WaitForExit(180000) == false) // 3 minutes
                    {
                        OsLog.WriteDebugMessage("   sc.exe did NOT finish in time", 0);
                        return false;
                    }
                    if (process.ExitCode != 0)
                    {
                        OsLog.WriteMessage("   sc.exe failed with exit code: " + process.ExitCode.ToString(CultureInfo.InvariantCulture), 0);
                        return false;
                    }
                    OsLog.WriteDebugMessage("   sc.exe has completed", 0);
                }
                catch (Exception e)
                {
                    OsLog.WriteMessage("   exception starting sc.exe " + e.Message, 0);
                    return false;
                }
            }
            OsLog.WriteMessage("Exit method: account changed", 0);
            return true;
        }

        private static bool InstallServiceMac(string serviceName)
        {
            OsLog.WriteDebugMessage("Enter method", 0);
            throw new NotSupportedException("Mac not supported");
        }

        private static bool InstallServiceAfterMac(string serviceName)
        {
            OsLog.WriteDebugMessage("Enter method", 0);
            throw new NotSupportedException("Mac not supported");
        }

        private static bool UninstallServiceMac()
        {
            OsLog.WriteDebugMessage("Enter method", 0);
            throw new NotSupportedException("Mac not supported");
        }

        private static bool UninstallWithinServiceMac()
        {
            OsLog.WriteDebugMessage("Enter method", 0);
            throw new NotSupportedException("Mac not supported");
        }

        private static bool StartServiceMac()
        {
            OsLog.WriteDebugMessage("Enter method", 0);
            throw new NotSupportedException("Mac not supported");
        }

        private static bool StopServiceMac(int wait)
        {
            OsLog.WriteDebugMessage("Enter method", 0);
            throw new NotSupportedException("Mac not supported");
        }

        private static bool InstallServiceLinux(string serviceName)
        {
            OsLog.WriteDebugMessage("Enter method", 0);
            throw new NotSupportedException("Linux not supported");
        }

        private static bool InstallServiceAfterLinux(string serviceName)
        {
            OsLog.WriteDebugMessage("Enter method", 0);
            throw new NotSupportedException("Linux not supported");
        }

        private static bool UninstallServiceLinux()
        {
            OsLog.WriteDebugMessage("Enter method", 0);
            throw new NotSupportedException("Linux not supported");
        }

        private static bool UninstallWithinServiceLinux()
        {
            OsLog.WriteDebugMessage("Enter method", 0);
            throw new NotSupportedException("Linux not supported");
        }

        private static bool StartServiceLinux()
        {
            OsLog.WriteDebugMessage("Enter method", 0);
            throw new NotSupportedException("Linux not supported");
        }

        private static bool StopServiceLinux(int wait)
        {
            OsLog.WriteDebugMessage("Enter method", 0);
            throw new NotSupportedException("Linux not supported");
        }

        /// <summary>
        /// Applies the Brand values over the defaults from InitializeComponent, so the placeholder
        /// name there is never the one installed. The start mode is Automatic, and
        /// WindowsAfterInstall later adds the delayed-start values. On XP the account becomes
        /// LocalSystem, which matches what WindowsXpAlreadyInstalled enforces for an existing
        /// service.
        /// </summary>
        public ProjectInstaller()
        {
            InitializeComponent();
            this.m_serviceinstaller.Description = Brand.ServiceDescription;
            this.m_serviceinstaller.DisplayName = Brand.ServiceDisplayName;
            this.m_serviceinstaller.ServiceName = Brand.ServiceName;
            this.m_serviceinstaller.StartType = ServiceStartMode.Automatic;
            if (OsCfg.IsWindows() && Environment.OSVersion.Version.Major < 6)
            {
                // override these for XP
                // if INTERACTIVE then Setup blueballs "Windows could not start the service" if it is not our user
                this.m_serviceprocessinstaller.Account = ServiceAccount.LocalSystem;
            }
            // The handler runs after this class's installers have finished their install step, and
            // on Windows it reaches the registry step through InstallServiceAfterWindows.
            this.AfterInstall += new InstallEventHandler(ProjectInstaller_AfterInstall);
        }

        /// <summary>
        /// Public entry point: dispatches on the running operating system and throws
        /// NotSupportedException for any it does not recognise; wantDesktop is used only on
        /// Windows.
        /// </summary>
        public static bool Install(bool wantDesktop)
        {
            OsLog.WriteDebugMessage("Enter method", 0);
            bool result;
            if (OsCfg.IsWindows())
            {
                result = InstallServiceWindows(Brand.ServiceName, wantDesktop);
            }
            else if (OsCfg.IsLinux())
            {
                result = InstallServiceLinux(Brand.ServiceName);
            }
            else if (OsCfg.IsMacOsX())
            {
                result = InstallServiceMac(Brand.ServiceName);
            }
            else
            {
                throw new NotSupportedException("operating system is not supported");
            }
            OsLog.WriteDebugMessage("Exit method: " + result.ToString(), 0);
            return result;
        }

        /// <summary>
        /// Uninstalls the service for the current operating system, then polls until it is no
        /// longer reported as installed, giving up with false after about 20 seconds. Only then, if
        /// remove is true, it deletes the program's files. File removal runs even when the
        /// uninstall or the wait failed.
        /// </summary>
        public static bool Uninstall(bool remove)
        {
            OsLog.WriteDebugMessage("Enter method", 0);
            bool result;
            if (OsCfg.IsWindows())
            {
                result = UninstallServiceWindows();
            }
            else if (OsCfg.IsLinux())
            {
                result = UninstallServiceLinux();
            }
            else if (OsCfg.IsMacOsX())
            {
                result = UninstallServiceMac();
            }
            else
            {
                throw new NotSupportedException("operating system is not supported");
            }
            // wait for the service to actually be gone
            DateTime t = DateTime.Now;
            // wb holds the last whole second that was logged. Starting at -1 makes the first pass
            // log at second 0, and then at most one "waiting" line appears per new second.
            // Convert.ToInt32 rounds to the nearest whole number, with halves going to the even
            // one: 20.5 seconds gives 20 and 20.6 gives 21, which ends the wait.
            int wb = -1; // a little hack to not report the waiting at first but repeat the period of waiting up to the maxwait length of time
            while (OsService.IsInstalled(Brand.ServiceName))
            {
                TimeSpan len = DateTime.Now - t;
                int s = Convert.ToInt32(len.TotalSeconds);
                if (s > 20)
                {
                    OsLog.WriteMessage("waited too long, so give up", 0);
                    result = false;
                    break;
                }
                if (s > wb)
                {
                    OsLog.WriteDebugMessage("waiting", 0);
                    wb = s;
                }
            }
            // Files are deleted only after the wait, so the service is no longer registered when
            // its files go.
            if (remove)
            {
                OsLog.WriteDebugMessage("remove files", 0);
                RemoveFiles();
            }
            OsLog.WriteDebugMessage("Exit method: " + result.ToString(), 0);
            return result;
        }

        /// <summary>
        /// Stops the helpers and deletes the desktop task but leaves the service registered. Unlike
        /// Uninstall, it neither waits nor removes files.
        /// </summary>
        public static bool UninstallWithin()
        {
            OsLog.WriteDebugMessage("Enter method", 0);
            bool result;
            if (OsCfg.IsWindows())
            {
                result = UninstallWithinServiceWindows(); // DOES NOT REMOVE FILES (removal is delayed until _Install can be started again)
            }
            else if (OsCfg.IsLinux())
            {
                result = UninstallWithinServiceLinux();
            }
            else if (OsCfg.IsMacOsX())
            {
                result = UninstallWithinServiceMac();
            }
            else
            {
                throw new NotSupportedException("operating system is not supported");
            }
            OsLog.WriteDebugMessage("Exit method: " + result.ToString(), 0);
            return result;
        }

        /// <summary>
        /// The desktop task is run before the service is started. Both are always attempted, and
        /// either failure gives false; wait is passed only to OsService.Start.
        /// </summary>
        public static bool Start(int wait)
        {
            OsLog.WriteDebugMessage("Enter method", 0);
            bool result;
            if (OsCfg.IsWindows())
            {
                result = StartServiceWindows();
            }
            else if (OsCfg.IsLinux())
            {
                result = StartServiceLinux();
            }
            else if (OsCfg.IsMacOsX())
            {
                result = StartServiceMac();
            }
            else
            {
                throw new NotSupportedException("operating system is not supported");
            }
            if (OsService.Start(Brand.ServiceName, true, wait) == false)
            {
                result = false;
            }
            OsLog.WriteDebugMessage("Exit method: " + result.ToString(), 0);
            return result;
        }

        /// <summary>
        /// Desktop helpers are stopped before the service, both with the same wait, and the task
        /// stays registered. Either failure gives false.
        /// </summary>
        public static bool Stop(int wait)
        {
            OsLog.WriteDebugMessage("Enter method", 0);
            bool result;
            if (OsCfg.IsWindows())
            {
                result = StopServiceWindows(wait);
            }
            else if (OsCfg.IsLinux())
            {
                result = StopServiceLinux(wait);
            }
            else if (OsCfg.IsMacOsX())
            {
                result = StopServiceMac(wait);
            }
            else
            {
                throw new NotSupportedException("operating system is not supported");
            }
            if (OsService.Stop(Brand.ServiceName, true, wait) == false)
            {
                result = false;
            }
            OsLog.WriteDebugMessage("Exit method: " + result.ToString(), 0);
            return result;
        }

        /// <summary>
        /// Raised by the base Installer after install. The boolean result is only logged, so a
        /// failed registry step does not fail the install.
        /// </summary>
        private void ProjectInstaller_AfterInstall(object sender, InstallEventArgs e)
        {
            OsLog.WriteDebugMessage("Enter method", 0);
            // in Windows only, you can't launch the app/service back within install if you are the one _using_ it, so we use a task for that later
            bool result;
            if (OsCfg.IsWindows())
            {
                result = InstallServiceAfterWindows(this.m_serviceinstaller.ServiceName);
            }
            else if (OsCfg.IsLinux())
            {
                result = InstallServiceAfterLinux(this.m_serviceinstaller.ServiceName);
            }
            else if (OsCfg.IsMacOsX())
            {
                result = InstallServiceAfterMac(this.m_serviceinstaller.ServiceName);
            }
            else
            {
                throw new NotSupportedException("operating system is not supported");
            }
            OsLog.WriteDebugMessage("Exit method: " + result.ToString(), 0);
        }

        /// <summary>
        /// Lists only the folder's top level, because GetFiles is called without a recursive
        /// option. Every kept file, including those whose first delete failed, is finally handed to
        /// OsFile.DeleteInUse.
        /// </summary>
        private static void RemoveFiles()
        {
            // remove all files from the program's folder immediately except:
            // the program itself 
            // any files loaded into the program
            // any files in use
            OsLog.WriteDebugMessage("Enter method", 0);
            List<string> keepers = new List<string>();
            string program = OsFile.PathSet(Path.GetFullPath(Program.ProcessFileName));
            string folder = OsFile.PathSet(Path.GetDirectoryName(program));
            keepers.Add(program);
            OsLog.WriteDebugMessageAlways("us:        " + program, 0, false);
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                string loaded = OsFile.PathSet(assembly.Location);
                // string.StartsWith here compares with the current culture and exact case, on
                // paths that have both gone through OsFile.PathSet.
                if (loaded.StartsWith(folder))
                {
                    keepers.Add(loaded);
                    OsLog.WriteDebugMessageAlways("   loaded: " + loaded, 0, false);
                }
            }
            foreach (string all in Directory.GetFiles(folder, "*"))
            {
                // delete every other file (case insensitive on Windows, Mac, and Linux)
                if (!keepers.Contains(all))
                {
                    if (OsFile.Delete(all) == false)
                    {
                        OsLog.WriteDebugMessageAlways("   in-use: " + all, 0, false);
                        // Adding a file that failed to delete lets DeleteInUse try it again in the
                        // loop below.
                        keepers.Add(all);
                    }
                }
            }
            foreach (string file in keepers)
            {
                OsFile.DeleteInUse(file);
            }
            OsLog.WriteDebugMessage("Exit method", 0);
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary>
        /// Sets defaults that the constructor partly overrides: the NetworkService account with no
        /// credentials, a placeholder service name and Automatic start. It then adds both
        /// installers to Installers so they take part in Install, Commit, Rollback and Uninstall.
        /// The constructor must call this first, because it writes into the two objects created
        /// here.
        /// </summary>
        private void InitializeComponent()
        {
            this.m_serviceprocessinstaller = new ServiceProcessInstaller();
            this.m_serviceinstaller = new ServiceInstaller();
            // 
            // m_serviceprocessinstaller
            // 
            this.m_serviceprocessinstaller.Account = ServiceAccount.NetworkService;
            this.m_serviceprocessinstaller.Password = null;
            this.m_serviceprocessinstaller.Username = null;
            // 
            // m_serviceinstaller
            //
            // (This default service name is not Brand.ServiceName because it it is easy to process during AssemblyInfo.cs)
            this.m_serviceinstaller.ServiceName = "tbdnetworkservice";
            this.m_serviceinstaller.StartType = ServiceStartMode.Automatic;
            // 
            // ProjectInstaller
            // 
            this.Installers.AddRange(new Installer[] {
            this.m_serviceprocessinstaller,
            this.m_serviceinstaller});
        }

        #endregion
    }
}
