/*
 * Runs a setup wizard as a command-line entry point that starts OS services and logging, parses
 * the arguments into static settings, and then carries out exactly one action. The action may be
 * the interactive wizard form, a hardware-only install or uninstall, a check of whether hardware
 * setup is needed, or a usage printout. ProcessCommandLine must run before the action switch,
 * because it fills the static fields and WizardData flags that the rest of the wizard reads. Every
 * action path ends at one shared exit, which logs the return code and stops OS services.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Forms;
using Velneto.LorsaTix.OS;
using Velneto.LorsaTix.OS.Logging;
using Velneto.LorsaTix.Wizard;
using Velneto.LorsaTix.SetupWizard.Resources;


namespace Velneto.LorsaTix.SetupWizard
{
	internal static class Program
	{
		/// <summary>
		/// Passed as the uniquename element in the XML string that starts OS services.
		/// </summary>
		public static readonly string _xmlFilename = "setupwizard";

		/// <summary>
		/// Set only by the Normal and HardwareNeeded actions, so it stays null for the other
		/// actions.
		/// </summary>
		public static MainForm _mainForm = null;

		public static bool _isVrs = false;

		/// <summary>
		/// Starts at Normal, so running with no arguments launches the interactive wizard;
		/// SetAction and error paths change it.
		/// </summary>
		private static Action _action = Action.Normal;
		private enum Action { None, Normal, Usage, HardwareInstall, HardwareUninstall, HardwareNeeded }

		public static string _pathProgramGroup = "";
		public static string _pathSource = "";
		public static string _pathProgramFiles = "";

		public static string _pathOverrideZip = "";

		public static bool _deleteFiles = false;

		public static bool _skipStartCfgMgr = false;

		/// <summary>
		/// Parallel lists that share an index, so _cmdLineDrvletArgs[n] holds the space-joined or
		/// base64-decoded arguments for _cmdLineDrvletName[n].
		/// </summary>
		public static List<string> _cmdLineDrvletName = new List<string>();
		public static List<string> _cmdLineDrvletArgs = new List<string>();


		[STAThread]
		private static int Main(string[] args)
		{
			int rval = 0;	// assume normal
			try
			{
				OsCfg.OsServicesStart(
					"<arguments>\n" +
						"\t<uniquename>" + _xmlFilename + "</uniquename>\n" +
						"\t<entity>application</entity>\n" +
						"\t<loglevel>1</loglevel>\n" +
					"</arguments>");
				WizardData.Init(Resources.Strings.ResourceManager);

				ProcessCommandLine(args);

				// Each case ends by jumping to Action.None, so logging the return code and
				// stopping services happen in one place.
				switch (_action)
				{
					case Action.Usage:
					{
						OsLog.WriteDebugMessageAlways(
							"\n" +
								"\nUsage: set_up_wizard [action [action parameters]]" +
								"\n" +
								"\n    NOTES: - unless otherwise noted, run the exe from its installed location" +
								"\n           - install options will delete any unnecessary files" +
								"\n" +
								"\n   actions (can only have one of these):" +
								"\n   --------" +
								"\n   -hi    install for Hardware steps only" +
								"\n            -pg will create a program group entry" +
								"\n            -pf and -src are optional, but must be supplied together. include" +
								"\n               them if exe is not being run from installed location and you" +
								"\n               want this exe to do the copying for you" +
								"\n   -hu    uninstall for Hardware steps only" +
								"\n            -pg will remove the program group entry" +
								"\n            -del is optional" +
								"\n   -hn    is hardware only (aka 'Setup and Connect Scanner') needed? (return code is 88, if needed)" +
								"\n   -s     run silently (just install: no prompts, no ads, no test scan, etc.)" +
								"\n   -srv   force installing on a Server OS (skips hardware connections and test scan)" +
								"\n   -nosrv force NOT installing on a Server OS (does normal install)" +
								"\n" +
								"\n   action parameters, requiring a path:" +
								"\n   ------------------------------------" +
								"\n   NOTE: each of these must be followed by a path surrounded by double-quotes" +
								"\n         for example: -pg \"Velneto\\LorsaTix\\i1234\"" +
								"\n" +
								"\n   -pg    path to use within Programs group (Velneto\\LorsaTix\\i1234)" +
								"\n   -pf    path to use within Program Files (Velneto\\LorsaTix\\kds_i1234)" +
								"\n   -src   path to copy files from (D:\\)" +
								"\n" +
								"\n   action parameters:" +
								"\n   ------------------" +
								"\n   -del   will remove as many files as possible. obviously the exe itself" +
								"\n            will still be left because it is in use" +
								"\n" +
								"\n   examples:" +
								"\n   ---------" +
								"\n   set_up_wizard -hi -pg \"Velneto\\LorsaTix\\i1234\"" +
								"\n   set_up_wizard -hu -pg \"Velneto\\LorsaTix\\i1234\" -del" +
								"\n", 0, false);
						// Usage output returns -4 whether the user asked for it or an argument
						// error forced it.
						rval = -4;
						goto case Action.None;
					}
					case Action.Normal:
					{
						Application.EnableVisualStyles();
						Application.SetCompatibleTextRenderingDefault(false);
						Application.Run(_mainForm = new MainForm(true));
						// The exit code comes from the wizard's error state after the form closes.
						rval = (int)WizardData.ErrorCode;
						goto case Action.None;
					}
					// Install shares the uninstall branch, and the bool passed to
					// Installer.HardwareInstall tells the two apart; a false result gives -2.
					case Action.HardwareInstall:
						goto case Action.HardwareUninstall;
					case Action.HardwareUninstall:
					{
						if (!Installer.HardwareInstall(_action == Action.HardwareInstall))
						{
							rval = -2;
						}
						goto case Action.None;
					}
					case Action.HardwareNeeded:
					{
						// The form is built with false and never shown; it is used only to
						// evaluate SetupNeededForSection. Leaving the using block by goto still
						// disposes it.
						using (_mainForm = new MainForm(false))
						{
							if (_mainForm.SetupNeededForSection(MainForm.InstallSection.Hardware))
							{
								rval = 88;
							}
							goto case Action.None;
						}
					}
					case Action.None:
					{
						OsLog.WriteDebugMessageAlways("return code: " + rval.ToString(), 0, false);
						OsCfg.OsServicesStop();
						break;
					}
					default:
					{
						throw new NotSupportedException("missing action");
					}
				}
			}
			catch (Exception ex)
			{
				// Logs whatever exception details exist, stops services as on the normal path,
				// then rethrows, so no return code is produced in that case.
				if (ex.Message != null)
				{
					OsLog.WriteMessage(ex.Message, 0);
				}
				if (ex.StackTrace != null)
				{
					OsLog.WriteMessage("Stack Trace: " + "\r\n" + ex.StackTrace, 0);
				}
				if (ex.InnerException != null)
				{
					if (ex.InnerException.Message != null)
					{
						OsLog.WriteMessage("Inner exception: " + "\r\n" + ex.InnerException.Message, 0);
					}
					if (ex.InnerException.StackTrace != null)
					{
						OsLog.WriteMessage("Inner stack trace: " + "\r\n" + ex.InnerException.StackTrace, 0);
					}
				}
				OsLog.WriteMessage("Exiting because of exception", 0);
				OsCfg.OsServicesStop();
				throw;
			}
			// to whatever called us...
			return rval;
		}

		private static void ProcessCommandLine(string[] args)
		{
			// Joins all raw arguments with single spaces so they appear in one log line before
			// parsing.
			string arg = "";
			for (int i = 0; i < args.Length; i++)
			{
				if (i != 0)
				{
					arg += " ";
				}
				arg += args[i];
			}
			OsLog.WriteDebugMessageAlways("arguments: " + arg, 0, false);
			// keep track of a driverlet that we're collecting command line args from....
			int currentDrvletArgIndex = -1;
			// now we can go thru them
			for (int i = 0; i < args.Length; i++)
			{
				arg = args[i].Trim();
				string argUpper = arg.ToUpperInvariant();
				// Tokens starting with -DRVLET or -CFGMGR are checked first, so they are
				// recognized even while arguments are being collected for another driverlet.
				if (argUpper.StartsWith("-DRVLET") || argUpper.StartsWith("-CFGMGR"))
				{
					if (argUpper == "-DRVLETEND")
					{
						// -DRVLETEND stops collection, and later tokens are parsed as normal
						// options again.
						currentDrvletArgIndex = -1;
					}
					else if (argUpper.EndsWith("64"))
					{
						// save off this particular driverlet with it's args base64 encoded
						if (++i < args.Length)
						{
							// Drops the leading '-' and the trailing "64", keeping the original
							// casing, so "-drvletFoo64" becomes "drvletFoo". The next argument is
							// decoded as its parameters. If no argument follows, nothing is added.
							_cmdLineDrvletName.Add(arg.Substring(1, arg.Length - 3));
							_cmdLineDrvletArgs.Add(OsConvert.StringFromBase64(args[i], ""));
						}
					}
					else
					{
						// Any other such token opens a new entry with empty arguments, and
						// following tokens are appended to it until another driverlet token or
						// -DRVLETEND.
						_cmdLineDrvletName.Add(arg.Substring(1));
						// strip off the '-'
						_cmdLineDrvletArgs.Add("");
						currentDrvletArgIndex = _cmdLineDrvletArgs.Count - 1;
					}
				}
				else if (currentDrvletArgIndex != -1)
				{
					// While collecting, every token, including ones like -S, is joined with spaces
					// into the current driverlet's arguments and is not treated as an option.
					if (_cmdLineDrvletArgs[currentDrvletArgIndex] != "")
					{
						_cmdLineDrvletArgs[currentDrvletArgIndex] += " ";
					}
					_cmdLineDrvletArgs[currentDrvletArgIndex] += arg;
				}
				else
				{
					switch (argUpper)
					{
						default:
						{
							// An unknown option switches to usage output, and any later -HI, -HU
							// or -HN then fails in SetAction as a second action.
							OsLog.WriteMessage("unexpected command-line option: " + args[i], 0);
							_action = Action.Usage;
							WizardData.ErrorCode = WizardData.WizardError.Codes.Unsupported;
							break;
						}
						case "-S":
						case "/S":
						{
							WizardData.Silent = true;
							WizardData.HideScreen = true;
							break;
						}
						case "-OVR":
						{
							// Path options take the next argument as their value; if none follows,
							// the field keeps its previous value.
							if (++i < args.Length)
							{
								_pathOverrideZip = args[i];
							}
							break;
						}
						case "-NOSTARTCFGMGR":
						{
							_skipStartCfgMgr = true;
							break;
						}
						case "-VRS":
						{
							_isVrs = true;
							break;
						}
						case "-PG":
						{
							if (++i < args.Length)
							{
								_pathProgramGroup = args[i];
							}
							break;
						}
						case "-PF":
						{
							if (++i < args.Length)
							{
								_pathProgramFiles = args[i];
							}
							break;
						}
						case "-SRC":
						{
							if (++i < args.Length)
							{
								_pathSource = args[i];
							}
							break;
						}
						case "-SRV":
						{
							// Once a hardware action or usage is chosen, the server flags are
							// ignored; continue skips to the next argument.
							if (_action != Action.Normal)
							{
								continue;
							}
							// -SRV and -NOSRV clear each other, so the last one given wins.
							WizardData.ForceServerInstall = true;
							WizardData.ForceNoServerInstall = false;
							break;
						}
						case "-NOSRV":
						{
							if (_action != Action.Normal)
							{
								continue;
							}
							WizardData.ForceNoServerInstall = true;
							WizardData.ForceServerInstall = false;
							break;
						}
						case "-DEL":
						{
							_deleteFiles = true;
							break;
						}
						case "-HI":
						{
							SetAction(Action.HardwareInstall);
							break;
						}
						case "-HU":
						{
							SetAction(Action.HardwareUninstall);
							break;
						}
						case "-HN":
						{
							SetAction(Action.HardwareNeeded);
							break;
						}
					}
				}
			}
		}

		private static bool SetAction(Action action)
		{
			// Any hardware action clears both server flags, so "-srv -hi" ends up with neither
			// flag forced.
			if (action != Action.Normal)
			{
				// any install action, user needs to choose it, no matter what.
				WizardData.ForceServerInstall = false;
				WizardData.ForceNoServerInstall = false;
			}
			// Only one action is allowed; a second one, or any action after an unknown option,
			// turns the run into usage output with an Unsupported error.
			if (_action != Action.Normal)
			{
				OsLog.WriteMessage("cannot do two actions: " + _action + " " + action, 0);
				_action = Action.Usage;
				WizardData.ErrorCode = WizardData.WizardError.Codes.Unsupported;
				return false;
			}
			_action = action;
			return true;
		}

		/// <summary>
		/// Parses arg as a decimal integer with invariant culture. On bad format or overflow it
		/// logs the error, switches to usage output with an Unexpected error, and returns
		/// defaultValue.
		/// </summary>
		private static int GetNumber(string arg, int defaultValue)
		{
			try
			{
				return Convert.ToInt32(arg, CultureInfo.InvariantCulture);
			}
			catch (FormatException ex)
			{
				OsLog.WriteMessage("Exception: " + ex.Message, 0);
				_action = Action.Usage;
				WizardData.ErrorCode = WizardData.WizardError.Codes.Unexpected;
			}
			catch (OverflowException ex)
			{
				OsLog.WriteMessage("Exception: " + ex.Message, 0);
				_action = Action.Usage;
				WizardData.ErrorCode = WizardData.WizardError.Codes.Unexpected;
			}
			return defaultValue;
		}

	}
}
