using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Velneto.LorsaTix.OS;
using Velneto.LorsaTix.OS.Logging;
using Velneto.LorsaTix.OS.Lexicon;
using Velneto.LorsaTix.OS.Xml;
using Velneto.LorsaTix.SetupWizard.Resources;
using Velneto.LorsaTix.Wizard;

namespace Velneto.LorsaTix.SetupWizard
{
	/// <summary>
	/// Main form
	/// </summary>
	public partial class MainForm : Form
	{
		/// <summary>
		/// Section type before installing
		/// </summary>
		public enum InstallSection
		{
			// don't change the order
			Initial,
			/// <summary>
			/// Later sections have larger values than earlier ones, so code can compare sections by
			/// order; adding one in the middle shifts every value after it.
			/// </summary>
			MediaType,
			InstallType,
			SoftwareEula,
			Software,
			Hardware,
			TestScan,
			Applications,
			Completed,
			Documentation,
			/// <summary>
			/// Last is an alias for Completed, so Documentation lies past Last and falls outside
			/// any range bounded by Last.
			/// </summary>
			Last = Completed
		}

		/// <summary>
		/// Done is -1 so it sorts before Main; DriverDrvlet takes the value 1.
		/// </summary>
		private enum SubSection { Done = -1, Main = 0, DriverDrvlet };

		/// <summary>
		/// Type of form closing
		/// </summary>
		public enum CloseType
		{
			/// <summary>
			/// Deny close
			/// </summary>
			Deny,

			/// <summary>
			/// Prompt before close
			/// </summary>
			Prompt,

			/// <summary>
			/// Ok to close
			/// </summary>
			Ok,
		}

		/// <summary>
		/// Type of form completion
		/// </summary>
		public enum CompletedType
		{
			/// <summary>
			/// Ok to close
			/// </summary>
			Ok,

			/// <summary>
			/// Wants to close
			/// </summary>
			Close,

			/// <summary>
			/// Failed to complete
			/// </summary>
			Failed,

			/// <summary>
			/// Want to repeat last section
			/// </summary>
			Retry,
		}

		/// <summary>
		/// State of a section
		/// </summary>
		protected enum SectionState
		{
			NotStarted,
			InProgress,
			Completed,
		}

		/// <summary>
		/// Section information
		/// </summary>
		protected class SectionInfo
		{
			/// <summary>
			/// Constructor
			/// </summary>
			public SectionInfo()
			{
				Name = null;
				CustomChoice = CustomChoice.Undefined;
				ShowCompletedWhenDone = false;
				State = SectionState.NotStarted;
			}

			/// <summary>
			/// Get and set the section name
			/// </summary>
			public string Name { get; set; }

			/// <summary>
			/// Get and set the name of the custom step, if defined
			/// </summary>
			public CustomChoice CustomChoice { get; set; }

			/// <summary>
			/// Get and set completed flag
			/// </summary>
			public bool ShowCompletedWhenDone { get; set; }

			/// <summary>
			/// Get and set state
			/// </summary>
			public SectionState State { get; set; }
		}

		/// <summary>
		/// Install type sections
		/// </summary>
		private enum InstallTypeSection
		{
			// don't change the order
			InstallType = 1,
			/// <summary>
			/// Values run 1 to 5 so that 0 and 6 are free for the NotStarted markers below.
			/// </summary>
			CustomSteps,
			SoftwareDrivers,
			SoftwareGeneral,
			SoftwarePubs,
			First = InstallType,
			Last = SoftwarePubs,
			/// <summary>
			/// One step before First (0), so moving forward from this marker lands on First.
			/// </summary>
			NotStartedNext = InstallType - 1,
			/// <summary>
			/// One step after Last (6), so moving backward from this marker lands on Last.
			/// </summary>
			NotStartedPrev = Last + 1
		}

		/// <summary>
		/// Custom choices
		/// </summary>
		protected enum CustomChoice
		{
			// don't change the order
			Undefined,
			/// <summary>
			/// Each section has its own block of ten: software choices take 10 to 14, hardware 20,
			/// test scan 30 and applications 40. A new choice must stay inside its block.
			/// </summary>
			Software = 10,
			SoftwareDrivers,
			SoftwareGeneral,
			SoftwareVrs,
			SoftwarePubs,
			Hardware = 20,
			TestScan = 30,
			Applications = 40,
		}

		/// <summary>
		/// Media type choice
		/// </summary>
		protected enum MediaChoice
		{
			// don't change the order
			Website,
			Media,
		}

		/// <summary>
		/// Install type choice
		/// </summary>
		protected enum InstallTypeChoice
		{
			// don't change the order
			Full,
			Custom,
		}

		/// <summary>
		/// General choice
		/// </summary>
		protected enum GeneralChoice
		{
			// don't change the order
			Svt,
			GenApp,
		}

		/// <summary>
		/// Driver choice
		/// </summary>
		protected enum DriverChoice
		{
			// don't change the order
			Twain,
			Isis,
			Wia
		}

		/// <summary>
		/// Pubs choice
		/// </summary>
		protected enum PubsChoice
		{
			// don't change the order
			UsersGuide,
			ReferenceGuide,
			TwainGuide,
			IsisGuide,
			PatchCodeStacking,
			PatchCode,
			VrsGuide,
			ServiceInfo,
		}

		/// <summary>
		/// Connection type choice
		/// </summary>
		protected enum ConnectionTypeChoice
		{
			// don't change the order
			PairingId,
			Usb,
		}

		/// <summary>
		/// Hardware sections
		/// </summary>
		private enum HardwareSection
		{
			// don't change the order
			Model,
			ConnectionType,
			GraphicalSteps,
			PairingId,
			FindScanner,
			/// <summary>
			/// Retry shares the value of PairingId, so a retry sends the user back to entering the
			/// pairing ID.
			/// </summary>
			Retry = PairingId,
			First = Model,
			Last = FindScanner,
			/// <summary>
			/// Model is 0, so this marker is -1 and FindScanner is 4, which makes NotStartedPrev 5.
			/// </summary>
			NotStartedNext = First - 1,
			NotStartedPrev = Last + 1
		}

		/// <summary>
		/// Hardware find scanner progress step
		/// </summary>
		private enum HardwareFindScannerStep
		{
			NotStarted,
			Waiting,
			Done,
		}

		/// <summary>
		/// Hardware find scanner status
		/// </summary>
		private enum HardwareFindScannerStatus
		{
			Success,
			Fail,
			Busy,
			NotOwner,
		}

		/// <summary>
		/// Completion section
		/// </summary>
		protected enum CompletedChoice
		{
			// don't change the order
			Website,
			NoApp
		}

		/// <summary>
		/// Delegate to override language
		/// </summary>
		/// <param name="overrideLanguage"></param>
		private delegate void OverrideLanguageDelegate(string overrideLanguage);

		/// <summary>
		/// Class for callback with the software installation progress
		/// </summary>
		private class SoftwareProgress
		{
			/// <summary>
			/// Constructor
			/// </summary>
			/// <param name="text">progress text</param>
			/// <param name="itemCurrent">item number currently being processed</param>
			/// <param name="itemTotal">total number of items to process</param>
			public SoftwareProgress(string text, int itemCurrent, int itemTotal)
			{
				Text = text;
				ItemCurrent = itemCurrent;
				ItemTotal = itemTotal;
			}

			/// <summary>
			/// Get and set text
			/// </summary>
			public string Text { get; set; }

			/// <summary>
			/// Get and set item current
			/// </summary>
			public int ItemCurrent { get; set; }

			/// <summary>
			/// Get and set item total
			/// </summary>
			public int ItemTotal { get; set; }
		}
	}

	/// <summary>
	/// Device class
	/// </summary>
	public class DeviceEvent
	{
		/// <summary>
		/// Status of operation
		/// </summary>
		public enum Status
		{
			/// <summary>
			/// Success
			/// </summary>
			Success,

			/// <summary>
			/// Dll not found
			/// </summary>
			FailDll,

			/// <summary>
			/// InterfaceOpen command failed
			/// </summary>
			FailInterfaceOpen,

			/// <summary>
			/// ConfigureBegin command failed
			/// </summary>
			FailConfigureBegin,

			/// <summary>
			/// ConfigureSet command failed
			/// </summary>
			FailConfigureSet = 5,

			/// <summary>
			/// ConfigureEnd command failed
			/// </summary>
			FailConfigureEnd,

			/// <summary>
			/// InterfaceClose command failed
			/// </summary>
			FailInterfaceClose,

			/// <summary>
			/// Device was busy so could not open it
			/// </summary>
			Busy,

			/// <summary>
			/// No scanners were found so didn't set any connection info
			/// </summary>
			NotFound,

			/// <summary>
			/// The scanner wasn't owned so we couldn't force a connection wire
			/// </summary>
			NotOwner,
		}

		/// <summary>
		/// The separator is a colon and three spaces; text that splits on it must match it exactly.
		/// </summary>
		private const string _nicNameSeparator = ":   ";                // there are 3 spaces

		// lexicon tags
		private const string _lexiconDevicelistTag = "devicelist";
		private const string _lexiconSerialNumberTag = "serialnumber";
		private const string _lexiconModelTag = "model";
		private const string _lexiconPairingIdTag = "pairingid";
		/// <summary>
		/// These tags are checked in array order, and the first wire that has a serial number is
		/// the one used.
		/// </summary>
		private static readonly string[] _lexiconWireTags = new[] { "wifi", "ether", "usb", "staticip" };

		// OS lexicon entry
		private bool _isOpen;
		/// <summary>
		/// Each task sent on an open connection takes the next id; Open sets it back to 0 after
		/// loading.
		/// </summary>
		private long _taskId;
		private OsLexiconEntry _oslexiconentry = new OsLexiconEntry();

		/// <summary>
		/// Constructor
		/// </summary>
		public DeviceEvent()
		{
		}

		/// <summary>
		/// Reset the connection information so that new connections can be chosen
		/// </summary>
		public void ResetConnectionInfo()
		{
			// The model and serial are cleared so that SetConnection can fill them with the next
			// scanner found.
			WizardData.SettingSerialNumber = "";
			WizardData.SettingModelNumber = "";
		}

		/// <summary>
		/// Open the connection
		/// </summary>
		/// <param name="logLoadErrors">whether to log errors loading the entry point; if not,
		/// then log on debug</param>
		/// <param name="leaveOpen">whether to keep the connection open</param>
		/// <returns>status</returns>
		public Status Open(bool logLoadErrors = true, bool leaveOpen = false)
		{
			// A repeated open is skipped only when the caller asks to leave the connection open.
			// Any other call closes and reopens, which restarts the task ids.
			if (leaveOpen && _isOpen)
			{
				OsLog.WriteDebugMessage("DeviceEvent: already opened");
				return Status.Success;
			}
			// Close always unloads the entry, so each load starts from an unloaded state even
			// after a failed open.
			Close();
			var pathDll = DllName();
			string message;
			if (!File.Exists(pathDll))
			{
				message = "DeviceEvent: no DLL";
				if (logLoadErrors)
				{
					OsLog.WriteMessage(message);
				}
				else
				{
					OsLog.WriteDebugMessage(message);
				}
				return Status.FailDll;
			}

			// load
			if (!_oslexiconentry.Load(pathDll, "DeviceEvent", "WIZ", "DRV"))
			{
				message = "DeviceEvent: unable to load the dll " + pathDll;
				if (logLoadErrors)
				{
					OsLog.WriteMessage(message);
				}
				else
				{
					OsLog.WriteDebugMessage(message);
				}
				return Status.FailDll;
			}
			_taskId = 0;

			// interfaceopen
			var taskArg = new OsXmlTask.Command("interfaceopen");
			taskArg.Arguments.Add(new OsXmlTask.Argument("callername", "setupwizard"));
			taskArg.Arguments.Add(new OsXmlTask.Argument("configure", ""));
			var task = _oslexiconentry.SendTask(new OsXmlTask(_taskId++, taskArg));
			switch (task.ReplyStatus)
			{
				case OsXmlTask.Status.Success:
				// NotConfigured counts as success because the configure steps come next.
				case OsXmlTask.Status.NotConfigured:
					break;
				case OsXmlTask.Status.Fail:
				case OsXmlTask.Status.Cancel:
				default:
					OsLog.WriteMessage("DeviceEvent: <interfaceopen> failed: " + task.ReplyStatus);
					_oslexiconentry.Unload();
					return Status.FailInterfaceOpen;
			}

			// configbegin
			taskArg = new OsXmlTask.Command("configurebegin");
			task = _oslexiconentry.SendTask(new OsXmlTask(_taskId++, taskArg));
			if (task.ReplyStatus != OsXmlTask.Status.Success)
			{
				OsLog.WriteMessage("DeviceEvent: <configurebegin> failed: " + task.ReplyStatus);
				// Interfaceopen succeeded, so the interface is closed before unloading. _isOpen is
				// still false here, so Close would skip that step.
				_oslexiconentry.SendTask(new OsXmlTask(_taskId++, new OsXmlTask.Command("interfaceclose")));
				_oslexiconentry.Unload();
				return Status.FailConfigureBegin;
			}
			OsLog.WriteDebugMessage("DeviceEvent: is now opened");
			// This is set only after configurebegin succeeds, so Close sends configureend and
			// interfaceclose only for a fully opened connection.
			_isOpen = true;
			return Status.Success;
		}

		/// <summary>
		/// Close the connection
		/// </summary>
		/// <returns>status</returns>
		public Status Close()
		{
			var status = Status.Success;

			if (_isOpen)
			{
				// The flag is cleared first, so a failure partway through still leaves the
				// connection marked closed.
				_isOpen = false;

				// configend
				var taskArg = new OsXmlTask.Command("configureend");
				var task = _oslexiconentry.SendTask(new OsXmlTask(_taskId++, taskArg));
				if (task.ReplyStatus != OsXmlTask.Status.Success)
				{
					OsLog.WriteMessage("Close: <configureed> failed: " + task.ReplyStatus);
					// Only the first failure is reported. A configureend failure is kept even if
					// interfaceclose also fails.
					if (status == Status.Success)
					{
						status = Status.FailConfigureEnd;
					}
				}

				// interfaceclose
				task = _oslexiconentry.SendTask(new OsXmlTask(_taskId++, new OsXmlTask.Command("interfaceclose")));
				if (task.ReplyStatus != OsXmlTask.Status.Success)
				{
					OsLog.WriteMessage("Close: <interfaceclose> failed: " + task.ReplyStatus);
					if (status == Status.Success)
					{
						status = Status.FailInterfaceClose;
					}
				}
			}
			// The unload runs even when the connection was never opened.
			_oslexiconentry.Unload();
			return status;
		}

		/// <summary>
		/// Set the connection device id using the current settings
		/// </summary>
		/// <returns>status</returns>
		public Status SetConnection()
		{
			// An empty pairing ID is what a USB connection sends with configureset.
			var pairingId = "";

			switch (WizardData.SettingConnection)
			{
				default:
					OsLog.WriteMessage("Unsupported connection" + WizardData.SettingConnection);
					// An unsupported connection type reports FailDll, because Status has no value
					// of its own for this case.
					return Status.FailDll;
				case WizardData.ConnectionType.PairingId:
					pairingId = WizardData.SettingPairingId;
					break;
				case WizardData.ConnectionType.Usb:
					pairingId = "";
					break;
			}

			// When this method opens the connection itself, it also closes it afterwards; a
			// connection the caller opened is left open.
			var needToClose = false;
			if (!_isOpen)
			{
				var status = Open();
				if (status != Status.Success)
				{
					return status;
				}
				needToClose = true;
			}

			// set the connection
			var taskArg = new OsXmlTask.Command("configureset",
				new OsXmlTask.Argument(_lexiconPairingIdTag, pairingId));
			var task = _oslexiconentry.SendTask(new OsXmlTask(_taskId++, taskArg));
			if (task.ReplyStatus != OsXmlTask.Status.Success)
			{
				Status status;
				if (task.ReplyStatus == OsXmlTask.Status.Busy)
				{
					OsLog.WriteDebugMessage("WriteWireInfo: <configureset> busy");
					status = Status.Busy;
				}
				else if (task.ReplyStatus == OsXmlTask.Status.NotOwner)
				{
					OsLog.WriteMessage("WriteWireInfo: <configureset> not owner (" + OsLog.OsStrRedactIpDns(pairingId) + ")");
					status = Status.NotOwner;
				}
				else
				{
					OsLog.WriteMessage("WriteWireInfo: <configureset> failed (" + OsLog.OsStrRedactIpDns(pairingId) +
					                     "): " + task.ReplyStatus);
					status = Status.FailConfigureSet;
				}
				if (needToClose)
				{
					Close();
				}
				return status;
			}

			// get the device list and use the first entry
			var status1 = Status.Success;
			var taskArgReply = task.FindCommand(_lexiconDevicelistTag);
			// A reply with no devicelist, or an empty one, means NotFound. The earlier model and
			// serial settings stay as they were.
			if (taskArgReply == null || taskArgReply.Arguments == null || taskArgReply.Arguments.Count <= 0)
			{
				OsLog.WriteDebugMessage("SetConnection: no scanners found");
				status1 = Status.NotFound;
			}
			else
			{
				// Only the first device in the list is used.
				taskArgReply = taskArgReply.Arguments[0];
				foreach (var wireTag in _lexiconWireTags)
				{
					OsXmlTask.Argument taskArgWire;
					if ((taskArgWire = taskArgReply.FindArgument(wireTag)) != null)
					{
						var taskArgSerial = taskArgWire.FindArgument(_lexiconSerialNumberTag);
						if (taskArgSerial != null)
						{
							WizardData.SettingSerialNumber = taskArgSerial.Value;
							// The model is read from the device entry, not from the wire entry. If
							// it is missing, the model setting is left unchanged.
							if ((taskArgSerial = taskArgReply.FindArgument(_lexiconModelTag)) != null)
							{
								WizardData.SettingModelNumber = taskArgSerial.Value;
							}
							OsLog.WriteDebugMessage("WriteWireInfo: <configureset>: " +
										  "m=" + WizardData.SettingModelNumber +
										  ",sn=" + WizardData.SettingSerialNumber);
							break;
						}
					}
				}
			}

			if (needToClose)
			{
				var status2 = Close();
				// A NotFound or other earlier failure takes priority over a failure when closing.
				if (status1 == Status.Success)
				{
					status1 = status2;
				}
			}
			return status1;
		}

		/// <summary>
		/// Get the DLL pathname
		/// </summary>
		/// <returns>pathname</returns>
		private static string DllName()
		{
			// The path is built as System32\MfgDir\ModelDir\lib\driver.dll.
			return OsFile.PathAppend(
			  OsFile.PathAppend(OsFile.PathAppend(OsFile.PathAppend(OsFile.PathSet(OsCfg.GetSpecialFolder(Environment.SpecialFolder.System)), WizardData.MfgDir),
				WizardData.ModelDir), "lib"), "driver.dll");
		}
	}
}
