/*
 * Runs one background worker thread that owns the loaded device-event library, while every other
 * thread only asks it for work. The service host, the inter-process reader, session-switch events,
 * the settings-file monitor and library callbacks append Action items to a locked list and set a
 * manual-reset event; the worker drains the list and loads, unloads, flushes the log or reports
 * user changes in queue order. Start clears stale requests, queues one starting action, restarts
 * the IPC reader and hooks session switching before running the worker, and Stop queues Stop and
 * waits for it to end. Loading opens the library with an interfaceopen task, reports the current
 * console user and begins monitoring, and unloading undoes these steps in reverse. When the worker
 * completes, the event, worker, session hook and IPC reader are torn down before the completion
 * delegate runs.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Management;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using Velneto.LorsaTix.OS;
using Velneto.LorsaTix.OS.Lexicon;
using Velneto.LorsaTix.OS.Logging;
using Velneto.LorsaTix.OS.Xml;
using Microsoft.Win32;

namespace Velneto.LorsaTix.ScannerService {
	public class BackgroundProcess : IDisposable {
		#region members
		/// <summary>
		/// Created by Start and disposed and nulled in _bw_RunWorkerCompleted; while it is null,
		/// IsBusy returns false and the next Start builds a new worker.
		/// </summary>
		private BackgroundWorker _bw;
		/// <summary>
		/// Guards _actions and the worker's Reset of _event. Because adding, setting and resetting
		/// all happen under this lock, an action queued right after the worker drains the list sets
		/// the event again and is not lost.
		/// </summary>
		private object _lock = new object();
		/// <summary>
		/// Starts signalled, so the worker's first wait passes at once. It is closed and nulled
		/// when the worker completes, which is why Start recreates it.
		/// </summary>
		private ManualResetEvent _event = new ManualResetEvent(true);
		/// <summary>
		/// Pending requests shared by the producer threads and the worker; it is only read or
		/// changed under _lock.
		/// </summary>
		private List<Action> _actions = new List<Action>();

		/// <summary>
		/// Invoked last in _bw_RunWorkerCompleted; may be null, as StillNeeded passes null.
		/// </summary>
		private BackgroundComplete _backgroundcompleteDelegate;
		private InterProcess _interProcess;
		/// <summary>
		/// Unknown means SessionSwitch is not hooked. Otherwise it holds the desktop load type that
		/// hooked it, and DesktopUser changes how a console disconnect is handled.
		/// </summary>
		private InterfaceLoadType _sessionEventType;
		/// <summary>
		/// WMI power-event watcher. While it is non-null, PowerEventsStart does nothing, so
		/// repeated loads don't subscribe twice.
		/// </summary>
		private ManagementEventWatcher m_managementeventwatcher;
		/// <summary>
		/// The loaded library. Non-null means the interface is open: InterfaceLoad then returns
		/// Success at once, and UserChanged and the monitor commands need it set.
		/// </summary>
		private OsLexiconEntry _oslexiconentry;
		/// <summary>
		/// True only between a successful "&lt;name&gt;begin" task and the next
		/// InterfaceMonitorStop, which keeps begin and end tasks paired.
		/// </summary>
		private bool _isMonitorStarted;
		/// <summary>
		/// Prefix of the monitor begin and end commands, chosen by load type in InterfaceLoad. For
		/// example, "monitor" yields "monitorbegin" and "monitorend"; an empty name means no
		/// monitor tasks are sent at all.
		/// </summary>
		private string _monitorName = "";

		/// <summary>
		/// Id for the next task sent to the library. It is post-incremented for each task and reset
		/// to 1 on every unload, so each loaded instance sees ids starting at 1.
		/// </summary>
		private long _taskId = 1;
		#endregion


		#region class functions
		/// <summary>
		/// Returns the id of the session attached to the physical console, compared against the
		/// process session and the enumerated sessions.
		/// </summary>
		[DllImport("kernel32.dll", SetLastError = true)]
		private static extern uint WTSGetActiveConsoleSessionId();

		/// <summary>
		/// Returns 0 on failure. On success ppSessionInfo points to pCount WtsSessionInfoW records,
		/// which must be released with WTSFreeMemory.
		/// </summary>
		[DllImport("wtsapi32.dll", SetLastError = true)]
		private static extern int WTSEnumerateSessionsW(IntPtr hServer, [MarshalAs(UnmanagedType.U4)] int Reserved, [MarshalAs(UnmanagedType.U4)] int Version, ref IntPtr ppSessionInfo, [MarshalAs(UnmanagedType.U4)] ref int pCount);

		//Use this function to determine which session is the console session and whether the user is logged on to this session.
		//WinStationQueryInformation with WinStationInformation can be used to retrieve the same information and is much faster,
		//but requires the reverse engineered WinStation API prototypes.
		[DllImport("wtsapi32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
		static extern bool WTSQuerySessionInformationW(IntPtr hServer, int sessionId, WtsInfo wtsInfoClass, out IntPtr ppBuffer, out uint pBytesReturned);

		/// <summary>
		/// Releases the buffers returned by WTSEnumerateSessionsW and WTSQuerySessionInformationW.
		/// </summary>
		[DllImport("wtsapi32.dll")]
		private static extern void WTSFreeMemory(IntPtr pointer);
		/// <summary>
		/// Managed mirror of the native session record. Its marshalled size is the stride used to
		/// walk the enumerated array, so the field order and types must match the native layout.
		/// </summary>
		private struct WtsSessionInfoW {
			[MarshalAs(UnmanagedType.U4)]
			public Int32 SessionId;

			[MarshalAs(UnmanagedType.LPWStr)]
			public String pWinStationName;

			public WtsConnectState State;
		}

		/// <summary>
		/// Passed as the native info class, so each member's position is its number, for example
		/// UserName is 5 and ConnectState is 8; reordering would query the wrong information.
		/// </summary>
		private enum WtsInfo {
			InitialProgram,
			ApplicationName,
			WorkingDirectory,
			OEMId,
			SessionId,
			UserName,
			WinStationName,
			DomainName,
			ConnectState,
			ClientBuildNumber,
			ClientName,
			ClientDirectory,
			ClientProductId,
			ClientHardwareId,
			ClientAddress,
			ClientDisplay,
			ClientProtocolType,
			IdleTime,
			LogonTime,
			IncomingBytes,
			OutgoingBytes,
			IncomingFrames,
			OutgoingFrames,
			ClientInfo,
			xSessionInfo,
			SessionInfoEx,
			ConfigInfo,
			ValidationInfo,
			SessionAddressV4,
			IsRemoteSession
		}

		/// <summary>
		/// Positions match the native connect states; Active is 0, the only state
		/// UserFromSessionIdWindows treats as active.
		/// </summary>
		private enum WtsConnectState {
			Active,
			Connected,
			ConnectQuery,
			Shadow,
			Disconnected,
			Idle,
			Listen,
			Reset,
			Down,
			Init
		}

		/// <summary>
		/// A request queued for the worker; SessionId is used only by the logon and logoff types
		/// and defaults to -1.
		/// </summary>
		private class Action {
			public enum ActionType {
				Pause,
				Start,
				Stop,
				LogFlush,
				LogOn,
				LogOff,
				LogOffForce
			}
			public Action(ActionType type, int sessionId = -1) {
				Type = type;
				SessionId = sessionId;
			}
			public ActionType Type { get; set; }
			public int SessionId { get; set; }
		}

		/// <summary>
		/// Session details read from WTS. Name stays empty and State stays -1 until the queries
		/// fill them.
		/// </summary>
		private class User {
			public User(int sessionId = -1, string name = "", bool active = false) {
				SessionId = sessionId;
				Name = name;
				Active = active;
				State = -1;
			}
			public int SessionId { get; set; }
			public string Name { get; set; }
			public bool Active { get; set; }
			public int State { get; set; }
			/// <summary>
			/// Comma-separated text used only in log lines, for example session 2 with name user1,
			/// active and state 0 prints "2,user1,True,0".
			/// </summary>
			public override String ToString() {
				return new StringBuilder(SessionId.ToString(CultureInfo.InvariantCulture))
					.Append(",").Append(Name)
					.Append(",").Append(Active)
					.Append(",").Append(State.ToString(CultureInfo.InvariantCulture))
					.ToString();
			}
		}

		/// <summary>
		/// Result of InterfaceLoad, which DoInterfaceLoad turns into a keep-running flag.
		/// </summary>
		public enum InterfaceStatus {
			Success,
			Fail,
			NotNeeded,
			Uninstall
		}
		#endregion


		#region constructor
		public BackgroundProcess(BackgroundComplete backgroundCompleteDelegate) {
			_backgroundcompleteDelegate = backgroundCompleteDelegate;
		}
		#endregion


		#region class functions
		/// <summary>
		/// Returns whether this session is the active user's session.  
		/// This can be useful when the service runs in user mode.  For instance, if a user logs on then logs off and back on, this same service is reused. 
		/// 
		/// Note the active user does not always equal the logged on user.  If the user disconnects from the machine, which is commonly done via a remote connection, 
		/// then the user is logged on, but this session is not the active one.  When the user reconnects, this session would again become the active session. 
		/// </summary>
		/// <param name="useUserName">Use the user name to determine if active, otherwise the session id</param>
		/// <returns></returns>
		public static bool IsActiveUser(bool useUserName) {
			// By name, the user counts as active if any active session belongs to
			// Program.UserName. By id, the process's session must equal the console session. Linux
			// and Mac always report active.
			OsLog.WriteDebugMessage("Enter method");

			bool active;
			if (OsCfg.IsWindows()) {
				if (useUserName) {
					// Walks all sessions and needs an active one whose name exactly equals
					// Program.UserName; the session id plays no part here.
					active = GetActiveUserWindows("", Program.UserName) != null;
				} else {
					uint activeSessionId = WTSGetActiveConsoleSessionId();//this is the session id of the logged on users session (shows a user is logged on)  - could use WTSQuerySessionInformation() and look at WTSUserName and WTSState
					active = Program.ProcessSessionId == activeSessionId;
					OsLog.WriteDebugMessage("session id: " + Program.ProcessSessionId.ToString(CultureInfo.InvariantCulture) + "," + activeSessionId.ToString(CultureInfo.InvariantCulture));
				}
			} else if (OsCfg.IsLinux() || OsCfg.IsMacOsX()) {
				OsLog.WriteMessage("***Linux and Mac not figured out yet***");
				active = true;
			} else {
				throw new NotSupportedException("operating system is not supported");
			}

			OsLog.WriteDebugMessage("Exit method: " + active);
			return active;
		}
		#endregion


		#region methods

		/// <summary>
		/// When Capture Pro switches to another named local user and there are multiple local users logged in,
		/// the session id is always set to 1, thus does not notice the switch.
		/// 
		/// This method walks all user sessions and returns the first user that is active (i.e. in console session and connected).
		/// Could use WTSQuerySessionInformation() with WTSUserName and WTSState passing in each session id (SessionId in WTS_SESSION_INFO).
		/// </summary>
		/// <returns></returns>
		private static User GetActiveUserWindows(string logPrefix, string checkUserActive = null) {
			// Enumerates all sessions, reads each one with UserFromSessionIdWindows and keeps only
			// active ones. With checkUserActive set, it returns the first active session with that
			// name, or null if none. Without it, it returns the first active session and only logs
			// any later ones. It also returns null when enumeration fails.
			User retuser = null;

			IntPtr ppSessionInfo = IntPtr.Zero;
			int pCount = 0;
			// Byte stride between consecutive records in the returned array.
			Int64 WtsSessionInfoSize = Marshal.SizeOf(typeof(WtsSessionInfoW));

			try {
				//get active console session id for comparison later
				uint activeSessionId = WTSGetActiveConsoleSessionId();
				OsLog.WriteDebugMessage(logPrefix + "enter GetActiveUserWindows - WTSGetActiveConsoleSessionId: " + activeSessionId.ToString(CultureInfo.InvariantCulture));

				// A zero server handle selects the local machine.
				if (WTSEnumerateSessionsW(IntPtr.Zero, 0, 1, ref ppSessionInfo, ref pCount) == 0) {
					OsLog.WriteMessage(logPrefix + "exit GetActiveUserWindows - No session info: " + Marshal.GetLastWin32Error());
					return null;
				}
				// Steps through the unmanaged array by address. For example, with 24-byte records
				// in a 64-bit process, the third record starts at the base address plus 48.
				Int64 offset = ppSessionInfo.ToInt64();
				for (int i = 0; i < pCount; i++) {
					WtsSessionInfoW sessionInfo = (WtsSessionInfoW)Marshal.PtrToStructure(new IntPtr(offset), typeof(WtsSessionInfoW)); 
					offset += WtsSessionInfoSize;
					// Ids of 65536 and above are skipped without being queried.
					if (sessionInfo.SessionId >= 65536) {
						OsLog.WriteDebugMessage(logPrefix + "Skip user: " + sessionInfo.SessionId.ToString(CultureInfo.InvariantCulture));
						continue;
					}
					User user2 = UserFromSessionIdWindows(logPrefix, sessionInfo.SessionId);
					if ((user2 != null) && user2.Active) {
						OsLog.WriteDebugMessage(logPrefix + "Active user: " + user2.ToString());
						// With a name filter, an active session with a different name is passed
						// over and the first match ends the search.
						if (!string.IsNullOrEmpty(checkUserActive)) {
							if (user2.Name == checkUserActive){
								retuser = user2;
								break;
							}
							continue;
						}
						if (retuser != null) {
							OsLog.WriteMessage(logPrefix + "Found more than one active users " + retuser.ToString());
						} else {
							retuser = user2;
						}
					}
				}
				WTSFreeMemory(ppSessionInfo);
			} catch {
				OsLog.WriteMessage(logPrefix + "Unable to parse all session info " + retuser.SessionId.ToString(CultureInfo.InvariantCulture));
			}
			OsLog.WriteDebugMessage(logPrefix + "exit GetActiveUserWindows");
			return retuser;
		}

		/// <summary>
		/// WTS session ids can be reused by the OS. In Windows, the session ids are sequentially assigned to new sessions. 
		/// After reaching some range max, the ids can start to be reused depending on what sessions exist at the time.  
		/// So over time, it is possible session ids will clash. 
		/// Note There is a limit on the session id size imposed.  We have seen a number of 65537+ id's but they always end up being 65539.  
		/// The symptom of this is those user sessions do not exist (as far we can tell).
		/// 
		/// http://forums.msdn.microsoft.com/en-US/netfxbcl/thread/978e0ebb-1a29-4f49-8b1c-ee508cc30798
		/// says you can't use a session id, only a pointer.  They show WTSFreeMemory being pascal
		/// </summary>
		/// <param name="sessionId"></param>
		/// <returns></returns>
		private static User UserFromSessionId(int sessionId) {
			// Dispatches by platform. On Linux or Mac it returns null, so queued logon and logoff
			// actions send nothing except the blank-name report for a forced logoff.
			OsLog.WriteDebugMessage("userchanged: enter UserFromSessionId");

			User user = null;
			if (OsCfg.IsWindows()) {
				user = UserFromSessionIdWindows("userchanged: ", sessionId);
			} else if (OsCfg.IsLinux() || OsCfg.IsMacOsX()) {
				OsLog.WriteMessage("userchanged: ***Linux and Mac not figured out yet***");
			} else {
				throw new NotSupportedException("operating system is not supported");
			}

			OsLog.WriteDebugMessage("userchanged: exit UserFromSessionId");
			return user;
		}

		/// <summary>
		/// When Capture Pro switches to another named local user and there are multiple local users logged in,
		/// the session id is always set to 1, thus does not notice the switch.
		/// </summary>
		/// <param name="logPrefix"></param>
		/// <param name="sessionId"></param>
		/// <returns></returns>
		private static User UserFromSessionIdWindows(string logPrefix, int sessionId) {
			// Queries the session's user name, then its connect state. It returns null when the
			// name query fails, when either step throws outside its inner catch, or when the name
			// comes back empty. A failed state read still returns the user, with Active false and
			// State -1.
			IntPtr ppBuffer = IntPtr.Zero;
			uint pBytesReturned = 0;
			User user = new User(sessionId);

			OsLog.WriteDebugMessage(logPrefix + "enter UserFromSessionIdWindows");

			try {
				//get username for sessionId
				if (WTSQuerySessionInformationW(IntPtr.Zero, user.SessionId, WtsInfo.UserName, out ppBuffer, out pBytesReturned)) {
					try {
						if (pBytesReturned > 0) {
							user.Name = Marshal.PtrToStringUni(ppBuffer);
						}
					} catch {
						OsLog.WriteMessage(logPrefix + "Error reading user name for " + user.ToString() + ": " + pBytesReturned.ToString(CultureInfo.InvariantCulture));
					}
					WTSFreeMemory(ppBuffer);
				} else {
					OsLog.WriteDebugMessage(logPrefix + "session not found (" + Marshal.GetLastWin32Error() + "): " + user.ToString());
					return null;//session id not valid
				}

				//get state of sessionId
				if (WTSQuerySessionInformationW(IntPtr.Zero, user.SessionId, WtsInfo.ConnectState, out ppBuffer, out pBytesReturned)) {
					try {
						if (pBytesReturned > 0) {
							// The buffer holds one int connect state. Only 0 (Active) sets Active,
							// so a disconnected session with a user still counts as inactive.
							user.State = (int)Marshal.PtrToStructure(ppBuffer, typeof(int));
							user.Active = user.State == (int)WtsConnectState.Active;
						}
					} catch {
						OsLog.WriteMessage(logPrefix + "error reading state " + user.ToString() + ": " + pBytesReturned.ToString(CultureInfo.InvariantCulture));
					}
					WTSFreeMemory(ppBuffer);
				}
			} catch {
				OsLog.WriteMessage(logPrefix + "error reading session info " + user.ToString());
				return null;
			}
			if (string.IsNullOrEmpty(user.Name)) {
				OsLog.WriteDebugMessage(logPrefix + "user name not valid: " + user.ToString());
				return null;
			}
			OsLog.WriteDebugMessage(logPrefix + "exit UserFromSessionIdWindows - user: " + user.ToString());
			return user;
		}

		#endregion


		#region interface
		#region methods
		/// <summary>
		/// Start background worker.
		/// This call is async and returns immediately, even if the dll needs to be loaded.
		/// </summary>
		public void Start(InterfaceLoadType interfaceLoadType) {
			// Recreates the event if a previous run closed it, then resets the queue and IPC. It
			// creates the worker if none exists and hooks session switching for desktop types.
			// Finally it runs the worker with the load type, which DoWork reuses for every Start
			// action.
			OsLog.Console.WriteDebugMessageAlways("Background starting...", false);  // the console is being used by "consolle" mode

			if (_event == null) {
				_event = new ManualResetEvent(true);
			}

			SetStartingActionAndIpc(interfaceLoadType);

			if (_bw == null) { //there intentionally isn't a _bw.Stop() - need to start
				_bw = new BackgroundWorker();
				_bw.WorkerSupportsCancellation = true;
				_bw.DoWork += new DoWorkEventHandler(_bw_DoWork);
				_bw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(_bw_RunWorkerCompleted);

				// Registered only when a new worker is made; the callback queues a Pause followed
				// by a Start.
				OsCfg.ConstIniMonitor(ConstIniChanged);
			}

			if (interfaceLoadType == InterfaceLoadType.Desktop || interfaceLoadType == InterfaceLoadType.DesktopUser) {
				//this needs to be started before the event loop.  The BackgroundWorker has an event loop.  This is the only way to get the event from the framework on the main thread.  Could alternatively hook the message pump, but this is more involved then setting a registry key.
				if (OsCfg.IsWindows()) {
					// JalsanorCap2012 added the ability to run a machine configuration with per user agents
					if (_sessionEventType == InterfaceLoadType.Unknown) { //event handler could already have been added in previous call to Start()
						OsLog.WriteDebugMessage("Watch for user switch events");
						SystemEvents.SessionSwitch += new SessionSwitchEventHandler(SystemEvents_SessionSwitch);
					}
					_sessionEventType = interfaceLoadType;
				}
			}

			// BackgroundWorker throws if it is already running, so Start must only be called while
			// IsBusy is false.
			_bw.RunWorkerAsync(interfaceLoadType);	// starts thread
			OsLog.Console.WriteDebugMessageAlways("Background started", false);  // the console is being used by "consolle" mode
		}

		/// <summary>
		/// Synchronously stop background worker, which includes unloading the dll if necessary
		/// Dispose() must be called manually at the end.
		/// </summary>
		public void Stop() {
			// Queues Stop and then polls IsBusy until the worker has ended; the worker unloads the
			// library itself before it returns.
			if (IsBusy()) {
				OsLog.Console.WriteDebugMessageAlways("Background stopping...", false);  // the console is being used by "consolle" mode

				// The worker answers Stop with CancelAsync, then leaves its loop after the current
				// batch and unloads if the library is loaded.
				ActionAdd(new Action(Action.ActionType.Stop), true); //will unload the dll

				do {
				} while (IsBusy());

				OsLog.Console.WriteDebugMessageAlways("Background stopped", false);  // the console is being used by "consolle" mode
			} else {
				OsLog.Console.WriteDebugMessage("Background already stopped", false);  // the console is being used by "consolle" mode
			}
		}

		public bool IsBusy() {
			BackgroundWorker bw = _bw; // read once: the completion nulls _bw on another thread while Stop polls here
			return (bw != null && bw.IsBusy);
		}

		/// <summary>
		/// Determine if this is required.  This checks to see if the scanner is configured.  
		/// If this is being called from a service, a return value of true indicates the DeviceEvents.dll is available and responding.
		/// A return value of false could indicate the service is not needed (i.e. no scanner configured, service was left over from an upgrade)
		/// or the DLL didn't work.
		/// If it does not work, then display a message and a return value of false will result in the service exiting.
		/// That prevents all kinds of weird cyclic problems longterm.
		/// </summary>
		/// <returns>True if already loaded into JalsanorAdmin, false if must do a validity check</returns>
		public static bool StillNeeded() {
			// Uses a short-lived instance with no worker: it loads with GetStatus, which sends no
			// monitor task and no current user, then unloads at once. Fail still returns true for
			// GetStatus, and NotConfigured counts as Success because only new-mode Service maps it
			// to NotNeeded. Uninstall returns false after trying to remove the service.
			bool res = false;
			OsLog.WriteDebugMessage("Enter method");
			//create a new BackgroundProcess instance, not using the WPF framework or JalsanorAdmin
			//could have done this without creating a new class structure, but this existing structure came in handy in the end
			using (BackgroundProcess bp = new BackgroundProcess(null)) {
				res = bp.DoInterfaceLoad(InterfaceLoadType.GetStatus, false);
				bp.InterfaceUnload(); //must unload dll because JalsanorAdmin C++ code is installed and registered as before this call ever occurred
			}
			OsLog.WriteDebugMessage("Exit method: " + res);
			return res;
		}

		/// <summary>
		/// Turns a session change into a logon or logoff action carrying the session id. The worker
		/// acts on it only while the library is loaded and drops it otherwise.
		/// </summary>
		public void SessionChanged(SessionChangeType sessionChangeType, int sessionId) {
			Action.ActionType type;
			switch (sessionChangeType) {
				default:
					OsLog.Console.WriteMessage("Unsupported SessionChangeType: " + sessionChangeType.ToString(), false);
					return;
				case SessionChangeType.Unknown:
					OsLog.WriteDebugMessage("Unknown change type");
					return;
				case SessionChangeType.LogOn:
					type = Action.ActionType.LogOn;
					break;
				case SessionChangeType.LogOff:
					type = Action.ActionType.LogOff;
					break;
				case SessionChangeType.LogOffForce:
					type = Action.ActionType.LogOffForce;
					break;
			}
			ActionAdd(new Action(type, sessionId));
		}

		/// <summary>
		/// 
		/// </summary>
		/// <param name="resume"></param>
		public void PowerChange(bool resume) {
			//doing this way, there is a chance that if the computer is powered off or otherwise shutdown on command by windows update while the scanner is 
			//probing the power settings may not be restored.  However, the reset before query should put the settings back in the state that the scanner expects
			OsLog.Console.WriteDebugMessageAlways("power change: " + (resume ? "resume" : "suspend"), false);
			// Resume queues a Start (reload) and suspend queues a Pause, which unloads and also
			// stops the power watcher.
			if (resume) {
				ActionAdd(new Action(Action.ActionType.Start));
			} else {
				ActionAdd(new Action(Action.ActionType.Pause));
			}
		}
		#endregion


		#region private methods
		/// <summary>
		/// Passing false lets a caller queue several actions and wake the worker once, after the
		/// last. For example, ConstIniChanged queues Pause silently, then a signalled Start, so the
		/// worker takes both in one batch and in order.
		/// </summary>
		private void ActionAdd(Action action, bool signal = true) {
			lock (_lock) {
				_actions.Add(action);
				if (signal && _event != null) { // null once the worker has completed; the next Start clears the queue
					_event.Set();
				}
			}
		}

		/// <summary>
		/// Collapses pending requests into one starting action. Of the Pause, Start, Stop and
		/// LogFlush actions queued while the IPC reader restarted, the last one wins; logon and
		/// logoff actions are dropped, and with none the default is Start. For example, a queue of
		/// Start, LogOn, Pause becomes a single Pause.
		/// </summary>
		private void SetStartingActionAndIpc(InterfaceLoadType interfaceLoadType) {
			Action.ActionType type = Action.ActionType.Start;
			lock (_lock) {
				_actions.Clear(); //default is to start, so any previous actions will dangle until we get started
			}

			InterProcessMode ipcMode;
			switch (interfaceLoadType) {
				default:
					// Any load type not listed throws before the IPC reader or the queue are
					// touched.
					throw new NotSupportedException("missing case statement");
				case InterfaceLoadType.Unknown:
				case InterfaceLoadType.GetStatus: //GetStatus very short lived, so don't worry about it
					ipcMode = InterProcessMode.Unknown;
					break;
				case InterfaceLoadType.Desktop:
				case InterfaceLoadType.DesktopUser:
					ipcMode = InterProcessMode.Desktop;
					break;
				case InterfaceLoadType.Service:
					ipcMode = InterProcessMode.Service;
					break;
			}

			if (ipcMode != InterProcessMode.Unknown) {
				if (_interProcess != null) {//this scenario has never occurred, this is just a safegaurd.  When exiting the scanner, the IPC writer is stopped
					_interProcess.Stop();
				}
				if (_interProcess == null) {
					_interProcess = new InterProcess();
				}
				// The reader calls InterProcessCommandDelegate on its own thread. A failed start
				// is only logged, and the worker still runs without IPC commands.
				if (!_interProcess.StartReader(ipcMode, InterProcessCommandDelegate)) {
					OsLog.WriteMessage("***Unable to watch for inter process messages***");
				}
			}

			lock (_lock) {
				for (int i = 0; i < _actions.Count; i++) {
					switch (_actions[i].Type) {
						default:
							OsLog.WriteDebugMessageAlways("ignoring action: " + _actions[i].Type.ToString());
							break;
						case Action.ActionType.Pause:
						case Action.ActionType.Start:
						case Action.ActionType.Stop:
						case Action.ActionType.LogFlush:
							type = _actions[i].Type;
							break;
					}
				}
				// Cleared so that only the chosen starting action remains in the queue.
				_actions.Clear();
			}
			// Signalled so the worker handles it on its first pass.
			ActionAdd(new Action(type));
		}

		/// <summary>
		/// Loops: it waits for the event, moves all queued actions to a local list under the lock,
		/// then handles them outside the lock in queue order. A failed Start ends the worker at
		/// once, skipping the rest of the batch and the final unload. Otherwise it exits after a
		/// Stop and unloads if the library is still loaded.
		/// </summary>
		private void _bw_DoWork(object sender, DoWorkEventArgs e) {
			BackgroundWorker worker = sender as BackgroundWorker;
			bool dllloaded = false;
			List<Action> actions = new List<Action>();

			// The load type given to RunWorkerAsync, reused by every Start action, including
			// reloads after a Pause.
			InterfaceLoadType interfaceloadtype = (InterfaceLoadType)e.Argument;

			// A Stop's CancelAsync is only seen here, so actions queued after a Stop in the same
			// batch still run.
			while (!worker.CancellationPending) {
				OsLog.Console.WriteDebugMessage("waiting for action(s)...", false);  // the console is being used by "consolle" mode
				// Blocks until a signalled action is queued; the event starts set, so the first
				// pass runs the starting action.
				_event.WaitOne();

				//copy any existing actions, while locking
				OsLog.Console.WriteDebugMessage("got action(s)", false);  // the console is being used by "consolle" mode
				lock (_lock) {
					while (_actions.Count > 0) {
						actions.Add(_actions[0]);
						_actions.RemoveAt(0);
					}
					// The reset happens inside the lock, so any action added after this point sets
					// the event again before the next wait.
					_event.Reset();
				}

				//process actions outside of the lock
				foreach (Action action in actions) {
					OsLog.Console.WriteDebugMessage("action " + action.Type.ToString() + "...", false);  // the console is being used by "consolle" mode

					switch (action.Type) {
						case Action.ActionType.Start:
							// A repeated Start while loaded does no harm, because InterfaceLoad
							// returns Success when the library is already open.
							if (!DoInterfaceLoad(interfaceloadtype, true)) {
								return;
							}
							dllloaded = true;
							break;
						case Action.ActionType.Stop:
							worker.CancelAsync();
							break;
						case Action.ActionType.Pause:
							// Unloads with the default argument, so the power watcher stops too
							// until the next load restarts it.
							InterfaceUnload();
							dllloaded = false;
							break;
						case Action.ActionType.LogFlush:
							OsLog.Flush();
							break;
						case Action.ActionType.LogOn:
						case Action.ActionType.LogOff:
						case Action.ActionType.LogOffForce:
							OsLog.Console.WriteDebugMessage("userchanged: action=" + action.Type.ToString() + " dllLoaded=" + dllloaded.ToString(), false);
							// Logon and logoff actions are ignored while no library is loaded.
							if (dllloaded) {
								User user = UserFromSessionId(action.SessionId);
								if (user != null) {
									UserChanged(action.Type == Action.ActionType.LogOn, user);
								} else if (action.Type == Action.ActionType.LogOffForce) {
									UserChanged(false, new User(action.SessionId)); //send user logged out with a blank user name
								}
							}
							break;
					}
					OsLog.Console.WriteDebugMessage("action complete", false);  // the console is being used by "consolle" mode
				}
				actions.Clear();
			}
			if (dllloaded) {
				InterfaceUnload();
			}
			OsLog.Console.WriteDebugMessageAlways("end of worker", false);  // the console is being used by "consolle" mode
		}

		/// <summary>
		/// Tears down in order: event, worker, session hook, IPC reader, then the completion
		/// delegate, so the owner only sees a fully stopped instance. Nulling the worker lets a
		/// later Start build a new one.
		/// </summary>
		private void _bw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e) {
			OsLog.Console.WriteDebugMessageAlways("background completed", false);  // the console is being used by "consolle" mode

			lock (_lock) { // ActionAdd sets the event under this lock
				if (_event != null) {
					_event.Close();  //You must call the Close method to release all resources. The system automatically releases these resources when the garbage collector frees the ManualResetEvent object. However, garbage collection can occur at an indeterminate time. To force the release of resources, call the Close method.
					_event = null;
				}
			}

			if (_bw != null) {
				_bw.DoWork -= new DoWorkEventHandler(_bw_DoWork);
				_bw.RunWorkerCompleted -= new RunWorkerCompletedEventHandler(_bw_RunWorkerCompleted);
				_bw.Dispose();
				_bw = null;
			}

			// Unhooks only if Start hooked it, matching Start's Unknown check.
			// SystemEvents.SessionSwitch is static, so a handler left attached would keep this
			// instance reachable.
			if (_sessionEventType != InterfaceLoadType.Unknown) {
				OsLog.WriteDebugMessage("Stop watching for user switch events");
				_sessionEventType = InterfaceLoadType.Unknown;
				SystemEvents.SessionSwitch -= new SessionSwitchEventHandler(SystemEvents_SessionSwitch);
			}

			if (_interProcess != null) {
				_interProcess.Stop();
				_interProcess = null;
			}

			if (_backgroundcompleteDelegate != null) {
				_backgroundcompleteDelegate();
			}
		}

		/// <summary>
		/// Maps the load result to a keep-running flag. Success gives true; Fail gives true only
		/// for GetStatus; NotNeeded gives false; Uninstall tries to remove the service and gives
		/// false. Any other value also gives false.
		/// </summary>
		private bool DoInterfaceLoad(InterfaceLoadType interfaceloadtype, bool sendCurrentUser) {
			switch (InterfaceLoad(interfaceloadtype, sendCurrentUser)) {
				case InterfaceStatus.Success:
					return true;
				case InterfaceStatus.Fail:
					OsLog.Console.WriteMessage("***Load failed***", false);  // the console is being used by "consolle" mode
					// Even though something failed, we still have lots of stuff setup and running - return true so they go through cleanup
					if (interfaceloadtype == InterfaceLoadType.GetStatus) {
						return true;
					} else {
						return false;
					}
				case InterfaceStatus.NotNeeded:
					return false;
				case InterfaceStatus.Uninstall:
					OsLog.Console.WriteMessage("***service no longer needed***", false);  // the console is being used by "consolle" mode
					// A failed uninstall is only logged; the result is still false.
					if (!ProjectInstaller.UninstallWithin()) {
						OsLog.Console.WriteMessage("***Unable to remove service", false);  // the console is being used by "consolle" mode
					}
					return false;
			}
			return false;
		}

		/// <summary>
		/// Runs on the IPC reader's thread. Debug is applied right here, and data that
		/// Convert.ToInt32 rejects is logged and ignored. Start, Pause, Stop and LogFlush are
		/// queued for the worker, and any unlisted action throws on the reader thread.
		/// </summary>
		private void InterProcessCommandDelegate(InterProcessAction interProcessAction, string data) {
			Action.ActionType type;
			switch (interProcessAction) {
				default:
					throw new NotSupportedException("missing case statement");
				case InterProcessAction.Unknown:
					OsLog.WriteDebugMessageAlways("received unsupported request");
					return;
				case InterProcessAction.Debug:
					try {
						OsLog.WriteDebugMessageAlways("received request to set debug: " + data);
						OsLog.UpdateDebugSettings(Convert.ToInt32(data, CultureInfo.InvariantCulture));
					} catch {
						OsLog.WriteMessage("invalid debug value");
					}
					return;
				case InterProcessAction.Start:
					OsLog.WriteDebugMessageAlways("received request to re-start/load DLL");
					type = Action.ActionType.Start;
					break;
				case InterProcessAction.Pause:
					OsLog.WriteDebugMessageAlways("received request to pause/unload DLL");
					type = Action.ActionType.Pause;
					break;
				case InterProcessAction.Stop:
					OsLog.WriteDebugMessageAlways("received request to stop and exit");
					type = Action.ActionType.Stop;
					break;
				case InterProcessAction.LogFlush:
					OsLog.WriteDebugMessageAlways("received request to flush the log to disk");
					type = Action.ActionType.LogFlush;
					break;
			}
			ActionAdd(new Action(type));
		}

		/// <summary>
		/// ConsoleConnect queues a Start. ConsoleDisconnect queues a Stop, which ends the worker,
		/// unless the load type is DesktopUser and Program.UserName still has an active session.
		/// All other reasons are ignored.
		/// </summary>
		private void SystemEvents_SessionSwitch(object sender, SessionSwitchEventArgs e) {
			OsLog.WriteDebugMessage("SessionSwitch: " + e.Reason);
			switch (e.Reason) {
				case SessionSwitchReason.ConsoleConnect:
					ActionAdd(new Action(Action.ActionType.Start));
					break;
				case SessionSwitchReason.ConsoleDisconnect:
					if ((_sessionEventType == InterfaceLoadType.DesktopUser) && IsActiveUser(true)) {
						OsLog.WriteDebugMessage("SessionSwitch: do not stop, running as 1 per user and we are still active");
					} else {
						OsLog.WriteDebugMessageAlways("SessionSwitch: received request to stop");
						ActionAdd(new Action(Action.ActionType.Stop));
					}
					break;
			}
		}

		/// <summary>
		/// The Pause is queued silently and the Start with a signal, so the reload runs as one
		/// batch and the library is never left unloaded between batches.
		/// </summary>
		private void ConstIniChanged(string message) {
			OsLog.Console.WriteDebugMessageAlways("const.ini changed", false);  // the console is being used by "consolle" mode
			ActionAdd(new Action(Action.ActionType.Pause), false);
			ActionAdd(new Action(Action.ActionType.Start));
		}


		/// <summary>
		/// If a program loads the dll, it needs to report the user info for license file to kick in properly.  
		/// This allows services, etc. to inform the license.dll about user sessions, which may not correspond with reality.
		/// </summary>
		private void SendCurrentUser() {
			// Reports the first active session found as logged on. If none is active, the lookup
			// throws, or the platform isn't Windows, nothing is sent.
			User user = null;
			OsLog.WriteDebugMessage("userchanged: Enter method");

			if (OsCfg.IsWindows()) {
				try {
					user = GetActiveUserWindows("userchanged: ", null);
				} catch (Exception exp) {
					OsLog.WriteMessage("userchanged: Unable to get current user: " + exp.Message);
				}
			} else if (OsCfg.IsLinux() || OsCfg.IsMacOsX()) {
				OsLog.WriteMessage("userchanged: ***Linux and Mac not figured out yet***");
			} else {
				throw new NotSupportedException("operating system is not supported");
			}

			if (user != null) {
				UserChanged(true, user);
			}
			OsLog.WriteDebugMessage("userchanged: Exit method");
		}
		#endregion


		#region private loading methods
		#region IDisposable Members
		public void Dispose() {
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Releases only the worker and the event. The library is unloaded through Stop or
		/// InterfaceUnload, which StillNeeded calls before disposing.
		/// </summary>
		protected virtual void Dispose(bool disposing) {
			if (disposing) {
				if (_bw != null) {
					_bw.Dispose();
					_bw = null;
				}
				lock (_lock) { // ActionAdd sets the event under this lock
					if (_event != null) {
						_event.Close(); //You must call the Close method to release all resources. The system automatically releases these resources when the garbage collector frees the ManualResetEvent object. However, garbage collection can occur at an indeterminate time. To force the release of resources, call the Close method.
						_event = null;
					}
				}
			}
		}
		#endregion


		/// <summary>
		/// Subscribes to WMI Win32_PowerManagementEvent only on Windows versions that none of the
		/// XP and Windows 10 checks match. It is called by every InterfaceLoad, and an existing
		/// watcher makes it return early.
		/// </summary>
		public void PowerEventsStart() {
			if (OsCfg.IsWindows() && !OsCfg.IsWindowsXp() && !OsCfg.IsWindows10() && !OsCfg.IsWindows10ForReal()) {
				OsLog.WriteDebugMessageAlways("power: using PowerEventsStart (pre-Win10 style)...");
				if (m_managementeventwatcher != null) {
					return;
				}
				WqlEventQuery eventquery = new WqlEventQuery();
				ManagementScope scope = new ManagementScope(@"root\CIMV2");
				eventquery.EventClassName = "Win32_PowerManagementEvent";
				m_managementeventwatcher = new ManagementEventWatcher(scope, eventquery);
				m_managementeventwatcher.EventArrived += new EventArrivedEventHandler(PowerEventsNotification);
				m_managementeventwatcher.Start();
			}
		}
		/// <summary>
		/// Runs on a WMI thread, not the worker, and checks every property value of the event as a
		/// string. "4" unloads directly but keeps the watcher, so the "7" notification still
		/// arrives. "7" queues a Start for the worker. Every other value is ignored.
		/// </summary>
		private void PowerEventsNotification(object a_objectSender, EventArrivedEventArgs a_eventarrivedeventargs) {
			foreach (PropertyData propertydata in a_eventarrivedeventargs.NewEvent.Properties) {
				if (propertydata != null && propertydata.Value != null) {
					switch (propertydata.Value.ToString()) {
						#region power events
						case "10":
							break;
						case "11":
							// should not consider low power mode a sleep time event
							break;
						case "18":
							// should not consider low power mode a sleep time event
							break;
						case "4":
							OsLog.WriteDebugMessageAlways("power: suspending");  // logging as debug messageto avoid clutter
							InterfaceUnload(false);
							break;
						case "7":
							OsLog.WriteDebugMessageAlways("power: resuming");  // logging as debug messageto avoid clutter
							// Queued, so the worker loads with the type it was started with.
							ActionAdd(new Action(Action.ActionType.Start));
							break;
						default:
							break;
						#endregion
					}
				}
			}
		}

		/// <summary>
		/// Dropping the watcher lets the next PowerEventsStart create a new one.
		/// </summary>
		public void PowerEventsStop() {
			if (m_managementeventwatcher != null) {
				m_managementeventwatcher.Stop();
				m_managementeventwatcher = null;
			}
		}


		/// <summary>
		/// If already loaded, it returns Success at once. Otherwise it clears leftover state,
		/// starts power events and loads device.dll from the executable's folder through the
		/// DeviceEvent entry. It then sends interfaceopen with a monitor argument chosen by load
		/// type and turns the reply into a status, unloading on every failure after the open is
		/// sent.
		/// </summary>
		public InterfaceStatus InterfaceLoad(InterfaceLoadType interfaceloadtype, bool sendCurrentUser) {
			bool runningAsService = false;
			OsLog.WriteDebugMessage("Enter method");

			if (_oslexiconentry != null) {
				OsLog.WriteMessage("InterfaceLoad() was already called");
				return InterfaceStatus.Success;
			}

			// The library is null at this point, so this only stops the power watcher, clears a
			// stale monitor flag and resets _taskId to 1; the watcher is then started again.
			InterfaceUnload();
			PowerEventsStart();

			string path = OsFile.PathSet(Path.GetDirectoryName(Program.ProcessFileName));
			path = OsFile.PathAppend(path, "device.dll");
			_oslexiconentry = new OsLexiconEntry();
			// On a failed load the entry is dropped and Fail is returned; the power watcher stays
			// running.
			if (!_oslexiconentry.Load(path, "DeviceEvent", "JALSANOR", "DEV")) {
				OsLog.WriteMessage("unable to load the dll: " + path);
				_oslexiconentry = null;
				return InterfaceStatus.Fail;
			}

			OsXmlTask.Command command = new OsXmlTask.Command("interfaceopen");
			command.Arguments.Add(new OsXmlTask.Argument("callername", "solrodor"));

			// Desktop uses "register" with a registered callback. DesktopUser and old-mode Service
			// use "monitor" with a callback. GetStatus and new-mode Service send an empty monitor
			// argument and leave the name empty, so no begin task is sent.
			switch (interfaceloadtype) {
				default:
					throw new NotSupportedException("missing case statement");
				case InterfaceLoadType.Desktop: //JALSANORAdmin now only uses the registration model (as there is no need for GDI from session 0).
					_monitorName = "register";
					command.Arguments.Add(_oslexiconentry.SetEventCallback(new OsLexiconEntry.LexiconEventDelegate(InterfaceLexiconEventMethod), true, "registercallback", "events"));
					break;
				case InterfaceLoadType.DesktopUser://service running as user
					_monitorName = "monitor";
					command.Arguments.Add(_oslexiconentry.SetEventCallback(new OsLexiconEntry.LexiconEventDelegate(InterfaceLexiconEventMethod), false, "monitor", "events"));
					break;
				case InterfaceLoadType.GetStatus: //GetStatus is called by solrodor on start up to see if the service should keep going.
					_monitorName = "";
					command.Arguments.Add(new OsXmlTask.Argument("monitor", ""));
					break;
				case InterfaceLoadType.Service:
					if (Program.RunInNewMode(true)) {
						_monitorName = "";
						command.Arguments.Add(new OsXmlTask.Argument("monitor", ""));
						runningAsService = true;
					} else {
						_monitorName = "monitor";
						command.Arguments.Add(_oslexiconentry.SetEventCallback(new OsLexiconEntry.LexiconEventDelegate(InterfaceLexiconEventMethod), false, "monitor", "events"));
					}
					break;
			}
			// Post-increment, so the first task after an unload carries id 1.
			OsXmlTask task = new OsXmlTask(_taskId++, command);
			OsXmlTask replytask = _oslexiconentry.SendTask(task);
			switch (replytask.ReplyStatus) {
				case OsXmlTask.Status.Uninstall:
					OsLog.WriteDebugMessage("no longer needed");
					InterfaceUnload();
					return InterfaceStatus.Uninstall;
				// Only new-mode Service turns an unconfigured scanner into NotNeeded; every other
				// type carries on as if the open succeeded.
				case OsXmlTask.Status.NotConfigured:
					OsLog.WriteDebugMessage("no scanner is configured at this time");
					if (runningAsService) {
						OsLog.WriteDebugMessageAlways("Service is not needed, so unload DLL");
						InterfaceUnload();
						return InterfaceStatus.NotNeeded;
					}
					goto case OsXmlTask.Status.Success;
				case OsXmlTask.Status.Success:
					if (sendCurrentUser) {
						SendCurrentUser();
					}
					// If begin fails, the library is unloaded and Fail returned, even though the
					// open succeeded.
					if (!InterfaceMonitorStart()) { //want power events before monitor starts in case it crashes while
						OsLog.Console.WriteMessage("Monitor Start failed", false);  // the console is being used by "consolle" mode
						InterfaceUnload();
						return InterfaceStatus.Fail;
					}

					OsLog.WriteDebugMessage("Exit method");
					return InterfaceStatus.Success;
			}
			// Any other reply status is logged, the library unloaded and Fail returned.
			OsLog.WriteMessage("<interfaceopen> failed: " + replytask.ReplyStatus.ToString());
			InterfaceUnload();
			return InterfaceStatus.Fail;
		}

		/// <summary>
		/// Stops power events unless told not to, sends the monitor end while the library is still
		/// loaded, then closes the interface and unloads. With nothing loaded it only stops the
		/// watcher, clears the monitor flag and resets the task id.
		/// </summary>
		public void InterfaceUnload(bool a_blPowerEventsStop = true) {
			if (a_blPowerEventsStop) {
				PowerEventsStop();
			}
			InterfaceMonitorStop();
			if (_oslexiconentry != null) {
				OsXmlTask task = new OsXmlTask(_taskId++, new OsXmlTask.Command("interfaceclose"));
				OsXmlTask replytask = _oslexiconentry.SendTask(task);
				if (replytask.ReplyStatus != OsXmlTask.Status.Success) {
					OsLog.WriteMessage("<interfaceclose> failed: " + replytask.ReplyStatus.ToString());
				}
				_oslexiconentry.Unload();
				// Also resets the id so the next load starts its tasks at 1.
				_oslexiconentry = null; //this needs to be removed so the interface can load again
			}
			_taskId = 1;
		}
		#endregion


		#region lexicon methods
		/// <summary>
		/// Sends userchanged with the logged-in flag, session id and user name. Nothing is sent
		/// when no user is given or the library isn't loaded, and an unconfigured scanner is not
		/// counted as a failure.
		/// </summary>
		private void UserChanged(bool loggedOn, User user) {
			OsLog.WriteDebugMessage("userchanged: enter UserChanged (user:" + (user != null).ToString() + " _oslexiconentry:" + (_oslexiconentry != null).ToString() + ")");

			if (user == null) {
				OsLog.WriteDebugMessage("userchanged: exit UserChanged - No user info supplied");
			} else {
				if (_oslexiconentry != null) {
					OsXmlTask.Command command = new OsXmlTask.Command("userchanged");
					command.Arguments.Add(new OsXmlTask.Argument("loggedin", OsXmlTask.Argument.ToTrueFalse(loggedOn)));
					command.Arguments.Add(new OsXmlTask.Argument("sessionid", user.SessionId.ToString(CultureInfo.InvariantCulture)));
					command.Arguments.Add(new OsXmlTask.Argument("username", user.Name, true));
					OsXmlTask task = new OsXmlTask(_taskId++, command);
					OsXmlTask replytask = _oslexiconentry.SendTask(task);
					if ((replytask.ReplyStatus != OsXmlTask.Status.Success)
						&& (replytask.ReplyStatus != OsXmlTask.Status.NotConfigured)) { //if no scanner configured, ignore failure
						OsLog.WriteMessage("userchanged: <userchanged> failed: " + replytask.ReplyStatus.ToString());
					}
				}
			}

			OsLog.WriteDebugMessage("userchanged: exit UserChanged");
		}

		/// <summary>
		/// An empty monitor name counts as success with no task sent. It returns false if the
		/// library isn't loaded, and true without resending if monitoring has already begun.
		/// </summary>
		private bool InterfaceMonitorStart() {
			OsLog.WriteDebugMessage("Enter method");

			if (String.IsNullOrEmpty(_monitorName)) {
				OsLog.WriteDebugMessage("nothing to monitor");
				return true;
			}

			if (_oslexiconentry == null) {
				OsLog.WriteMessage("InterfaceLoad() was not called");
				return false;
			}
			if (_isMonitorStarted) {
				OsLog.WriteMessage("InterfaceMonitorStart() was already called, so not doing it again");
				return true;
			}

			OsXmlTask task = new OsXmlTask(_taskId++, new OsXmlTask.Command(_monitorName + "begin"));
			OsXmlTask replytask = _oslexiconentry.SendTask(task);
			if (replytask.ReplyStatus != OsXmlTask.Status.Success) {
				OsLog.WriteMessage("<" + _monitorName + "begin> failed: " + replytask.ReplyStatus.ToString());
				return false;
			}
			_isMonitorStarted = true;
			OsLog.WriteDebugMessage("Exit method");
			return true;
		}

		/// <summary>
		/// The flag is cleared even if the library is already gone, so a later start is not blocked
		/// by a stale flag.
		/// </summary>
		private void InterfaceMonitorStop() {
			if (_isMonitorStarted && !String.IsNullOrEmpty(_monitorName)) {
				if (_oslexiconentry != null) {
					OsXmlTask task = new OsXmlTask(_taskId++, new OsXmlTask.Command(_monitorName + "end"));
					OsXmlTask replytask = _oslexiconentry.SendTask(task);
					if (replytask.ReplyStatus != OsXmlTask.Status.Success) {
						OsLog.WriteMessage("<" + _monitorName + "end> failed: " + replytask.ReplyStatus.ToString());
					}
				}
				_isMonitorStarted = false;
			}
		}

		/// <summary>
		/// Called by the library for each event. It reads the event element inside the callback
		/// element and reacts only to "filtersupdated", queuing a silent Pause and a signalled
		/// Start so the worker reloads in one batch. It always returns 0, including for blank or
		/// unreadable xml.
		/// </summary>
		private int InterfaceLexiconEventMethod(string xml, int userArg) {
			if (String.IsNullOrEmpty(xml)) {
				OsLog.Console.WriteMessage("xml data is missing or blank", false);
				return 0;
			}
			string attr = OsCfg.XmlGetContent(OsCfg.XmlGetContent(xml, "callback"), "event");
			if (String.IsNullOrEmpty(attr)) {
				OsLog.Console.WriteMessage("xml data is missing event info\r\n" + xml, false);
				return 0;
			}
			OsLog.Console.WriteDebugMessage("received event: " + attr, false);
			switch (attr) {
				case "filtersupdated":
					OsLog.WriteDebugMessageAlways("received <filtersupdated> from DeviceEvent DLL");
					ActionAdd(new Action(Action.ActionType.Pause), false);
					ActionAdd(new Action(Action.ActionType.Start));
					break;
				default:
					OsLog.Console.WriteDebugMessage("event ignored", false);
					break;
			}
			return 0;
		}
		#endregion
		#endregion
	}
}
