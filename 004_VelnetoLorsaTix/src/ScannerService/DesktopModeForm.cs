namespace Velneto.LorsaTix.ScannerService
{
	using System;
	using System.Diagnostics;
	using System.Diagnostics.CodeAnalysis;
	using System.Drawing;
	using System.Globalization;
	using System.IO;
	using System.Runtime.InteropServices;
	using System.ServiceProcess;
	using System.Text;
	using System.Threading;
	using System.Windows.Forms;

	using Velneto.LorsaTix.OS;
	using Velneto.LorsaTix.OS.Logging;

	/// <summary>
	/// this is our Desktop UI (when needed)
	/// </summary>
	public class DesktopModeForm : Form
	{
		#region locals

		private const int WM_POWERBROADCAST = 536;
		private const int PBT_APMQUERYSUSPEND = 0;
		private const int PBT_APMQUERYSTANDBY = 1;
		private const int PBT_APMQUERYSUSPENDFAILED = 2;
		private const int PBT_APMQUERYSTANDBYFAILED = 3;   // PBT_APMQUERYSTANDBYFAILED
		private const int PBT_APMSUSPEND = 4;   // PBT_APMSUSPEND
		private const int PBT_APMSTANDBY = 5;   // PBT_APMSTANDBY
		private const int PBT_APMRESUMECRITICAL = 6;
		private const int PBT_APMRESUMESUSPEND = 7;
		private const int PBT_APMRESUMESTANDBY = 8;
		private const int PBTF_APMRESUMEFROMFAILURE = 1;   // PBT_APMRESUMEFROMFAILURE
		private const int PBT_APMBATTERYLOW = 9;
		private const int PBT_APMPOWERSTATUSCHANGE = 10;
		private const int PBT_APMOEMEVENT = 11;   // PBT_APMOEMEVENT
		private const int PBT_APMRESUMEAUTOMATIC = 18;   // PBT_APMRESUMEAUTOMATIC
		private const int PBT_POWERSETTINGCHANGE = 32787;   //  32787 -> PBT_POWERSETTINGCHANGE

		public const uint DEVICE_NOTIFY_CALLBACK = 0x00000002;   // Apparently not defined in WinAPI yet.

		[DllImport("Powrprof.dll", CharSet = CharSet.Auto)]
		public static extern uint PowerRegisterSuspendResumeNotification(uint dwFlags, ref DEVICE_NOTIFY_SUBSCRIBE_PARAMETERS Recipient, out IntPtr Handle);

		[DllImport("Powrprof.dll", CharSet = CharSet.Auto)]
		public static extern uint PowerUnregisterSuspendResumeNotification(IntPtr Handle);

		[DllImport("kernel32", EntryPoint = "GetShortPathNameW", CharSet = CharSet.Unicode)]
		private static extern uint GetShortPathName(string lpszLongPath, StringBuilder lpszShortPath, int bufSize);

		private BackgroundProcess _backgroundprocess;

        private static IntPtr registrationHandle = IntPtr.Zero;
		private static DEVICE_NOTIFY_SUBSCRIBE_PARAMETERS recipient = new DEVICE_NOTIFY_SUBSCRIBE_PARAMETERS();

		   // This is the struct the Win32 function expects and what must be passed to 
		   // PowerRegisterSuspendResumeNotification 
		public struct DEVICE_NOTIFY_SUBSCRIBE_PARAMETERS
		{
			public DeviceNotifyCallbackRoutine Callback;
			public IntPtr Context;
		}

		public delegate Int32 DeviceNotifyCallbackRoutine(IntPtr context, int type, IntPtr setting);

		private static DateTime s_datetimeSuspendTime = new DateTime();
		private static DateTime s_datetimeHiberfilSys = new DateTime();

		#endregion locals

		/// <summary>
		/// constructor
		/// </summary>
		public DesktopModeForm(InterfaceLoadType interfaceLoadType)
		{
			this.InitializeComponent();
			// Pump messages before the single-instance setup.
			Application.DoEvents();   // pump any messages so we don't get a mutex thru task bar messages

			Application.ApplicationExit += this.Application_ApplicationExit;
			this.Text = Brand.ServiceName + " desktop";

			_backgroundprocess = new BackgroundProcess(BackgroundComplete);
			_backgroundprocess.Start(interfaceLoadType);
		}

		private static EventWaitHandle _eventForSingleInstance = null;

		/// <summary>
		/// the process's mainline for the desktop
		/// </summary>
		public static void Run(InterfaceLoadType interfaceLoadType)
		{
			// add check here for original single instance check done by application.run
			// This exists here because we should be the only layer which knows whether desktop is being
			// launched from startup or via context menu.
			//
			if (Environment.GetEnvironmentVariable("KDS_DISABLEDESKTOPCHECK") == null)
			{
				if (BackgroundProcess.IsActiveUser(interfaceLoadType == InterfaceLoadType.DesktopUser) == false)
				{
                    OsLog.WriteDebugMessageAlways("Cannot run desktop mode for: " + Program.UserName + " " + Program.ProcessSessionId, 0, false);
					return;
				}
			}

			// The Local\ prefix scopes the event to this session, and the user name makes it per
			// user.
			String uniqueEventName = "Local\\" + Brand.ServiceName + "#singleinstance" + Program.UserName;
			bool eventCreated;
			
			try
			{
				_eventForSingleInstance = new EventWaitHandle(false, EventResetMode.ManualReset, uniqueEventName, out eventCreated);
				// An existing event means another instance in this session already owns it, so
				// this one exits.
				if (eventCreated == false)
				{
					_eventForSingleInstance.Close();
					_eventForSingleInstance = null;
                    OsLog.WriteDebugMessageAlways("Desktop mode already running for: " + Program.UserName, 0, false);
					return;
				}
			}
			catch (Exception ex)
			{
				OsLog.WriteMessage("exception testing for single instance " + ex.Message, 0);

				// Catch any we can ignore, rethrow those we cannot.
				if (ex is UnauthorizedAccessException ||
					ex is ArgumentException ||
					ex is IOException ||
					ex is WaitHandleCannotBeOpenedException)
				{
					// ignore, no loggin necessary
				}
				else
				{
					throw;
				}
			}

			// stop any desktop already running
			if (interfaceLoadType == InterfaceLoadType.Desktop)
			{
				// Stop(false) sends AllButUs, so this process is not asked to stop itself.
				if (!Stop(false))
				{
					OsLog.WriteMessage("***Unable to stop other Desktops");
				}
			}

			OsLog.WriteDebugMessageAlways("start desktop for: " + Program.UserName, 0, false);

			Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

			DesktopModeForm desktopmodeform = new DesktopModeForm(interfaceLoadType);

			// Native suspend/resume registration is done only on Windows 10; on other systems no
			// power events reach DeviceNotifyCallback.
			if (OsCfg.IsWindows10() || OsCfg.IsWindows10ForReal())
			{
				// NOTE: see http://msdn.microsoft.com/en-us/library/aa372721.aspx
				OsLog.WriteDebugMessageAlways("power: using DeviceNotifyCallback (Win10+ style)...", 0, false);
				// The delegate is stored in the static recipient field so the garbage collector
				// cannot collect it while Windows still holds the callback pointer.
				recipient.Callback = DeviceNotifyCallback;
				// The GCHandle keeps the form reachable for the native callback; it is never freed
				// here, so the form stays alive for the process lifetime and the callback can
				// always resolve Target.
				recipient.Context = GCHandle.ToIntPtr(GCHandle.Alloc(desktopmodeform));

				UInt32 result = PowerRegisterSuspendResumeNotification(DEVICE_NOTIFY_CALLBACK, ref recipient, out registrationHandle);
				if (result != 0)
				{
					OsLog.WriteDebugMessageAlways("power: PowerRegisterSuspendResumeNotification failed..." + result, 0, false);
				}
			}

			Application.Run(desktopmodeform);
		}

		// This is the callback function that Windows calls when a suspend/resume event occurs
		static Int32 DeviceNotifyCallback(IntPtr context, int type, IntPtr setting)
		{
			// This runs on a thread chosen by the power manager, not on the UI thread, so work
			// here blocks that notification until it returns.
			GCHandle gchWatchForIncident = GCHandle.FromIntPtr(context);
			DesktopModeForm dmf = gchWatchForIncident.Target as DesktopModeForm;

			switch ((int)type)
			{
			case PBT_APMQUERYSUSPEND:
				OsLog.WriteDebugMessageAlways("power: PBT_APMQUERYSUSPEND", 0, true);
				break;
			case PBT_APMQUERYSTANDBY:
				OsLog.WriteDebugMessageAlways("power: PBT_APMQUERYSTANDBY", 0, true);
				break;

			case PBT_APMSTANDBY:
				OsLog.WriteDebugMessageAlways("power: PBT_APMSTANDBY", 0, true);
				break;

			case PBT_APMSUSPEND:
				OsLog.WriteDebugMessageAlways("power: PBT_APMSUSPEND", 0, true);

				s_datetimeSuspendTime = DateTime.UtcNow;
				break;

			case PBT_APMRESUMEAUTOMATIC:
				OsLog.WriteDebugMessageAlways("power: PBT_APMRESUMEAUTOMATIC", 0, true);
				break;

			case PBT_APMRESUMESTANDBY:
				OsLog.WriteDebugMessageAlways("power: PBT_APMRESUMESTANDBY", 0, true);
				break;

			case PBT_APMRESUMESUSPEND:
				OsLog.WriteDebugMessageAlways("power: PBT_APMRESUMESUSPEND", 0, true);

				// Determine whether the device, driver, or application support is compatible with Windows Fast Startup and is missing therefore a
				// shutdown for some reason.  The heuristic is whether hiberfile was written after the StandBy message was issued and we should
				// also need to check we are failing to acquire the device.
				//
				Process[] velnetoScanner64 = Process.GetProcessesByName("twaingui");
				// hiberfil.sys lives at the root of the drive that holds the system folder, for
				// example C:\ for C:\Windows\System32.
				String strSysRoot = System.IO.Path.GetPathRoot(Environment.GetFolderPath(Environment.SpecialFolder.System));
				String strHiberfilSys = Path.Combine(strSysRoot, "hiberfil.sys");
				if (File.Exists(strHiberfilSys))
				{
					FileInfo finfoHiberFile = new FileInfo(strHiberfilSys);
					s_datetimeHiberfilSys = finfoHiberFile.LastWriteTimeUtc;
				}
				// If no PBT_APMSUSPEND was seen, s_datetimeSuspendTime is still DateTime.MinValue.
				// If hiberfil.sys is missing, the hibernation time keeps its last value, which may
				// also be MinValue. Two MinValue times compare equal and force a bounce.
				System.TimeSpan diffTimeBetweenSusspendAndHiberfil = s_datetimeSuspendTime - s_datetimeHiberfilSys;

				OsLog.WriteDebugMessageAlways("power: file........" + strHiberfilSys, 0, true);
				OsLog.WriteDebugMessageAlways("power: suspend....." + s_datetimeSuspendTime.ToString(), 0, true);
				OsLog.WriteDebugMessageAlways("power: hiber......." + s_datetimeHiberfilSys.ToString(), 0, true);
				OsLog.WriteDebugMessageAlways("power: span........" + diffTimeBetweenSusspendAndHiberfil.Duration().TotalSeconds.ToString(), 0, true);
				OsLog.WriteDebugMessageAlways("power: twaingui...." + ((velnetoScanner64.Length > 0) ? "running" : "not-running"), 0, true);

				// If scanner Driver application is not running: kill and start desktop to have driver release and to retrieve driver again: IF the hiberfile.sys is not older than
				// the suspend/standby message, or for any reason we're within 10 seconds we might loose the race condition to set datetime variables.
				//
				if (velnetoScanner64.Length == 0 || s_datetimeHiberfilSys >= s_datetimeSuspendTime || diffTimeBetweenSusspendAndHiberfil.Duration().TotalSeconds < 10d)
				{
					if (dmf._backgroundprocess != null)
					{
						OsLog.WriteDebugMessageAlways("power: PBT_APMRESUMESUSPEND bouncing the interface", 0, true);
						 dmf._backgroundprocess.InterfaceUnload(false);
						 // Give the unload time to release the driver before the interface is
						 // loaded again.
						 Thread.Sleep(500);
						 dmf._backgroundprocess.InterfaceLoad(InterfaceLoadType.DesktopUser, true);
					}
				}

				break;

			case PBT_APMBATTERYLOW:
			case PBT_APMOEMEVENT:
			case PBT_APMPOWERSTATUSCHANGE:
			case PBT_APMQUERYSUSPENDFAILED:
			case PBT_APMRESUMECRITICAL:
			case PBT_POWERSETTINGCHANGE:
			default:
				OsLog.WriteDebugMessageAlways("power: 0x" + type.ToString("x"), 0, true);
				break;
			}

			// Every event returns 0. Query events are only logged, never vetoed.
			return 0; // all ok
		}

		/// <summary>
		/// requests that another desktop be stopped
		/// </summary>
		/// <returns></returns>
		public static bool Stop(bool stopAll = true, int wait = 10)
		{
			OsLog.WriteDebugMessage("Enter method");

			// The first scan logs details and gives the baseline id used to report a different
			// instance later.
			int recheck = DesktopRunning(true);
			if (recheck == 0)
			{
				OsLog.WriteDebugMessage("nothing is running");
				return true;
			}

			InterProcessDestination sendTo;

			if (stopAll)
			{
				OsLog.WriteDebugMessageAlways("stop all desktops", 0, false);
				sendTo = InterProcessDestination.All;
			}
			else
			{
				OsLog.WriteDebugMessageAlways("stop all other desktops, but not us", 0, false);
				sendTo = InterProcessDestination.AllButUs;
			}

			if (!InterProcess.Send(InterProcessMode.Desktop, sendTo, InterProcessAction.Stop, Program.UserName))
			{
				OsLog.WriteMessage("unable to issue stop command to dekstops");
				return false;
			}

			DateTime start = DateTime.Now;
			int logging = -1;
			// 10 is minumum seconds it will couver us from total deagreation in interface when service restars on session switch, Etc. Done for port 3311 
			if (wait < 10)
			{
				wait = 10;
			}

			int found;
			// This loop polls without sleeping until no other desktop remains or the wait is
			// exceeded.
			while ((found = DesktopRunning(false)) != 0)
			{
				if (found != recheck)
				{
					recheck = found;
					OsLog.WriteDebugMessageAlways("Found another one running: " + recheck.ToString(CultureInfo.InvariantCulture), 0, false);
				}

				TimeSpan span = DateTime.Now - start;
				// Convert.ToInt32 rounds, so the kill starts once the elapsed time rounds to more
				// than wait. With wait 10, that happens after about 10.5 s.
				int diff = Convert.ToInt32(span.TotalSeconds);
				if (diff > wait)
				{
					OsLog.WriteDebugMessageAlways("waited too long, so kill any remaining", 0, false);
					if (!StopViaKill())
					{
						OsLog.WriteMessage("waited too long, so give up");
						return false;
					}

					break;
				}

				// Log "waiting" at most once per elapsed second.
				if (diff > logging)
				{
					OsLog.WriteDebugMessage("waiting");
					logging = diff;
				}
			}

			OsLog.WriteDebugMessageAlways("all others are stopped", 0, false);
			return true;
		}

		#region overrides

		/// <summary>
		/// from the base class
		/// </summary>
		/// <param name="e"></param>
		protected virtual void OnApplicationExit(EventArgs e)
		{
			OsLog.WriteDebugMessage("Enter Method");

			if (_backgroundprocess != null)
			{
				_backgroundprocess.Stop();
			}
		}

		/// <summary>
		/// from base class
		/// </summary>
		/// <param name="e"></param>
		protected override void OnVisibleChanged(EventArgs e)
		{
			base.OnVisibleChanged(e);

			// simple solution for the flashing window on startup
			this.Visible = false;
		}

		#endregion overrides

		#region statics

		/// <summary>
		/// Determines whether the current user has a desktop process running
		/// </summary>
		private static int DesktopRunning(bool logDetails = false)
		{
			// see if we are actually running after making that adjustment
			// if we are running shortened, also check for the longer version of the executable
			//
			string processName = Program.ProcessName;
			string processLongName = null;
			string processFileName = Path.GetFullPath(Program.ProcessFileName);
			// A name with '~' is an 8.3 short name. The long file name is looked up too, so an
			// instance started under either name is found.
			if (processName.Contains("~"))
			{
				processLongName = processName;
				processName = OsFile.PathSplit(processFileName).Split(new char[] { '.' })[0];
				if (logDetails)
				{
					OsLog.WriteDebugMessageAlways("process name should be: " + processName + " <" + processFileName + ">", 0, false);
				}
			}
			else
			{
				if (OsCfg.IsWindows())
				{
					// if we are short-running but the long-command-line was possible, let's allow for the short name, too
					//
					StringBuilder shortPath = new StringBuilder(255);
					// A result of 0 means the call failed. In that case only the long name is
					// checked.
					if (GetShortPathName(processFileName, shortPath, shortPath.Capacity) != 0)
					{
						processLongName = OsFile.PathSplit(shortPath.ToString());
						if (logDetails)
						{
							OsLog.WriteDebugMessageAlways("process name to also check: " + processLongName, 0, false);
						}
					}
				}
			}

			int foundIt = ProcessNameRunning(processName, logDetails);
			if (foundIt != 0)
			{
				if (logDetails)
				{
					OsLog.WriteDebugMessage("found at least one");
				}
				return foundIt;
			}

			if (!String.IsNullOrEmpty(processLongName))
			{
				foundIt = ProcessNameRunning(processLongName, logDetails);
				if (foundIt != 0)
				{
					if (logDetails)
					{
						OsLog.WriteDebugMessage("found at least one");
					}
					return foundIt;
				}
			}

			if (logDetails)
			{
				OsLog.WriteDebugMessage("no process found");
			}
			return (0);
		}

		/// <summary>
		/// returns the id of another desktop process of ours with this name, or 0
		/// </summary>
		private static int ProcessNameRunning(String processName, bool logDetails)
		{
			if (logDetails)
			{
				OsLog.WriteDebugMessageAlways("Looking for: " + processName, 0, false);
			}

			Process[] processes = Process.GetProcessesByName(processName);
			foreach (Process process in processes)
			{
				// Don't kill us.
				if (process.Id == Program.ProcessId)
				{
					if (logDetails)
					{
						OsLog.WriteDebugMessage("Leave process running (is us): " + process.Id.ToString(CultureInfo.InvariantCulture) + "," + process.SessionId.ToString(CultureInfo.InvariantCulture));
					}
					continue;
				}

				// Don't kill ones that are running the service.
				if (process.SessionId == 0)
				{
					if (logDetails)
					{
						OsLog.WriteDebugMessage("Leave process running (is the service): " + process.Id.ToString(CultureInfo.InvariantCulture) + "," + process.SessionId.ToString(CultureInfo.InvariantCulture));
					}
					continue;
				}

				// we are looking for desktop OUR service instance (so we don't kill a friends ;)
				if (!OurService(process, logDetails))
				{
					if (logDetails)
					{
						OsLog.WriteDebugMessage("Leave process running (is NOT our brand): " + process.Id.ToString(CultureInfo.InvariantCulture) + "," + process.SessionId.ToString(CultureInfo.InvariantCulture));
					}
					continue;
				}

				if (logDetails)
				{
					OsLog.WriteDebugMessageAlways("Found another one running: " + process.Id.ToString(CultureInfo.InvariantCulture), 0, false);
				}
				return process.Id;
			}

			return (0);
		}

		/// <summary>
		/// attempt to kill any other processes
		/// </summary>
		private static bool StopViaKill()
		{
			bool slain = true;

			int lastid = 0;
			OsLog.WriteDebugMessage("Enter method");

			int id;
			while ((id = DesktopRunning(false)) != 0)
			{
				// Kill is asynchronous. If the same id is still found after up to a 5 s wait, stop
				// instead of looping forever.
				if (id == lastid)
				{
					OsLog.WriteMessage("Process did not go away: " + id.ToString(CultureInfo.InvariantCulture));
					return false;
				}

				lastid = id;

				try
				{
					Process process = Process.GetProcessById(id);
					if (process != null)
					{
						OsLog.WriteDebugMessageAlways("Killing process: " + id.ToString(CultureInfo.InvariantCulture), 0, false);
						process.Kill();
						process.WaitForExit(5000);
					}
				}
				catch (Exception e)
				{
					OsLog.WriteMessage("Couldn't kill process " + id.ToString(CultureInfo.InvariantCulture) + ": " + e.Message);
					// A failed kill keeps the loop going. The next pass either finds a different
					// id or returns false on the same id.
					slain = false;
				}
			}

			OsLog.WriteDebugMessage("all desktop processes killed: " + slain.ToString());
			return slain;
		}

		/// <summary>
		/// is the process instance the same as ours
		/// </summary>
		private static bool OurService(Process process, bool logDetails)
		{
			string myApplicationDir = Brand.MfgDir;
			string processDir;
			try
			{
				processDir = Path.GetDirectoryName(process.MainModule.FileName).Replace("/", "\\");
			}
			catch
			{
				if (logDetails)
				{
					OsLog.WriteDebugMessage("Unable to get process path, assume it is ours: " + process.Id);
				}
				return true;
			}

			if (logDetails)
			{
				OsLog.WriteDebugMessage("Process path: " + processDir + ", check for: " + myApplicationDir);
			}

			// win7\pf7\ifwin64
			string[] paths = processDir.ToUpperInvariant().Split(new string[] { @"\" }, StringSplitOptions.RemoveEmptyEntries);
			myApplicationDir = myApplicationDir.ToUpperInvariant();
			foreach (string p in paths)
			{
				if (p == myApplicationDir)
				{
					if (logDetails)
					{
						OsLog.WriteDebugMessage("Process is ours");
					}
					return true;
				}
			}

			if (logDetails)
			{
				OsLog.WriteDebugMessage("Process is NOT ours");
			}
			return false;
		}

		#endregion statics

		#region events

		/// <summary>
		/// from Application class
		/// </summary>
		private void Application_ApplicationExit(object sender, EventArgs e)
		{
			OsLog.WriteDebugMessage("Enter Method");
			this.OnApplicationExit(e);
		}

		/// <summary>
		/// background process is complete
		/// </summary>
		private void BackgroundComplete()
		{
			OsLog.Console.WriteDebugMessageAlways("background completed - close app", false);
			// Application.Exit raises ApplicationExit, which calls OnApplicationExit and stops the
			// background process.
			Application.Exit();
		}

		#endregion events

		#region component designer generated code

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (this.components != null))
			{
				this.components.Dispose();
				// _backgroundprocess is disposed only when components is non-null.
				if (_backgroundprocess != null)
				{
					_backgroundprocess.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.SuspendLayout();
			//
			// DesktopModeForm
			//
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(480, 12);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Name = "DesktopModeForm";
			this.Text = this.Name;
			this.WindowState = System.Windows.Forms.FormWindowState.Minimized;
			this.ResumeLayout(false);
		}

		#endregion component designer generated code
	}
}
