using System;
using System.Globalization;
using System.Windows.Forms;
using Velneto.LorsaTix.OS;
using Velneto.LorsaTix.OS.Logging;
using Velneto.LorsaTix.Wizard;


namespace Velneto.LorsaTix.SetupUnwizard
{
	internal static class Program
	{
		public static readonly string _xmlFilename = "setupunwizard";

		// legacy uninstaller (-uie), only used when KDS_UNINSTALL_UNWISE is set
		public static string _uninstallExe = "";

		// install log to replay (-uil), and whether it came from a 64-bit product (-64)
		public static string _uninstallLog = "";
		public static bool _is64bitLog = false;

		// temporary copy of ourselves started by InstallLog with -de <pid> <list>
		private static int _deleteOnExitPid = -1;
		private static string _deleteOnExitList = null;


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

				if (!ProcessCommandLine(args))
				{
					rval = (int)WizardData.ErrorCode;
				}
				else if (_deleteOnExitList != null)
				{
					InstallLog.DeleteOnExit(_deleteOnExitPid, _deleteOnExitList);
				}
				else
				{
					Application.EnableVisualStyles();
					Application.SetCompatibleTextRenderingDefault(false);
					Application.Run(new MainForm(true));
					rval = (int)WizardData.ErrorCode;
				}
				OsLog.WriteDebugMessageAlways("return code: " + rval.ToString(), 0, false);
				OsCfg.OsServicesStop();
			}
			catch (Exception ex)
			{
				OsLog.WriteMessage(ex.Message + "\r\nStack Trace: \r\n" + ex.StackTrace, 0);
				OsLog.WriteMessage("Exiting because of exception", 0);
				OsCfg.OsServicesStop();
				throw;
			}
			// to whatever called us...
			return rval;
		}

		private static bool ProcessCommandLine(string[] args)
		{
			OsLog.WriteDebugMessageAlways("arguments: " + string.Join(" ", args), 0, false);
			for (int i = 0; i < args.Length; i++)
			{
				switch (args[i].Trim().ToUpperInvariant())
				{
					default:
					{
						OsLog.WriteMessage("unexpected command-line option: " + args[i], 0);
						WizardData.ErrorCode = WizardData.WizardError.Codes.Unsupported;
						return false;
					}
					case "-S":
					case "/S":
					{
						WizardData.Silent = true;
						WizardData.HideScreen = true;
						break;
					}
					case "-UIL":
					{
						if (++i < args.Length)
						{
							_uninstallLog = args[i];
						}
						break;
					}
					case "-UIE":
					{
						if (++i < args.Length)
						{
							_uninstallExe = args[i];
						}
						break;
					}
					case "-64":
					{
						_is64bitLog = true;
						break;
					}
					case "-DE":
					{
						if (i + 2 >= args.Length || !int.TryParse(args[i + 1], NumberStyles.Integer, CultureInfo.InvariantCulture, out _deleteOnExitPid))
						{
							OsLog.WriteMessage("-de needs a process id and a file list", 0);
							WizardData.ErrorCode = WizardData.WizardError.Codes.Unsupported;
							return false;
						}
						_deleteOnExitList = args[i + 2];
						i += 2;
						break;
					}
				}
			}
			return true;
		}
	}
}
