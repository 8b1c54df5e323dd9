/*
 * Runs a driver setup.exe silently as a child process, reports its progress and outcome, and
 * drives the wizard's final completed page. SetupDriverStart writes a variables file that points
 * to an ini file, writes that ini file with the chosen options and a status-file path, and
 * launches setup.exe, either directly or through a shim. SetupDriverStatus polls the status file
 * for progress. SetupDriverEnd waits for the process, reads result keys back from the same ini
 * file, copies install.log and dumps directory listings. The _setupdriver* fields carry paths and
 * the process between these calls, so SetupDriverStart must run first. The completed section
 * builds its graphics and choices once, and on Next can open the application website through
 * explorer.exe and then close the form.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using System.Windows.Forms;
using Velneto.LorsaTix.OS;
using Velneto.LorsaTix.OS.Logging;
using Velneto.LorsaTix.Wizard;
using WizardError = Velneto.LorsaTix.Wizard.WizardData.WizardError;
using Velneto.LorsaTix.SetupWizard.Resources;

namespace Velneto.LorsaTix.SetupWizard
{
	public partial class MainForm : Form
	{
		//
		// Run the driver setup.exe utility.
		//
		protected WizardData.WizardError SetupDriverStart (ref List<WizardData.WizardError.Codes> errorCodesToSkip, bool driverInstall)
		{
			// Single buffer reused by every GetShortPathName call below; its Capacity is passed as
			// the buffer size, and each call overwrites the previous contents.
			StringBuilder shortFile = new StringBuilder(255);

			OsLog.WriteDebugMessage (
				"SetupDriverStart", 0);

			// Stored here so that GetSoftwareStepName, which builds the text of later errors, can
			// tell a driver install from an application install.
			_setupdriverDriverInstall = driverInstall;

			//
			// Tell setupdriver not to display anything. Get status from the setupdriver status file.
			//
			string setupdriverPath = OsFile.PathBase(Helper.RootDirectory, true);
			setupdriverPath = OsFile.PathAppend(setupdriverPath, "drivers");
			setupdriverPath = OsFile.PathAppend(setupdriverPath, "setup.exe");
			// A missing setup.exe returns the generic silent-start error, with an added paragraph
			// naming the file, before any work files are created.
			if (!File.Exists(setupdriverPath))
			{
				OsLog.WriteMessage("   missing " + setupdriverPath, 0);
				WizardError err = GetErrorSilentStart();
				err.Text += "\n\n" + string.Format(Strings.Error_InstallFile, "driver\\setup.exe");
				return err;
			}

			try
			{
				//
				// Get the variables, ini and status filenames.
				//
				_setupdriverVariablesFile = OsCfg.GetLogFile ("var.txt", true);
				// The variables, ini and status paths all come from the log location and are
				// created before any short names are derived from them or any content is written.
				OsFile.Create (_setupdriverVariablesFile, true, true, 500);
				_setupdriverIniFile = OsCfg.GetLogFile ("ini.txt", true);
				OsFile.Create (_setupdriverIniFile, true, true, 500);
				_setupdriverStatusFile = OsCfg.GetLogFile ("stat.txt", true);
				OsFile.Create (_setupdriverStatusFile, true, true, 500);

				OsLog.WriteDebugMessage (
					"   variables: " + _setupdriverVariablesFile +
					" setup ini: " + _setupdriverIniFile +
					" setup status: " + _setupdriverStatusFile, 0);

				//
				// Convert temporary directory to a short path.
				//
				_setupdriverTempDirShort = OsFile.GetTempPath();
				// On Windows the short form replaces the long path only when GetShortPathName
				// returns nonzero; otherwise, and on other platforms, the long path already
				// assigned stays in use.
				if (OsCfg.IsWindows() && GetShortPathName(OsFile.GetTempPath(), shortFile, shortFile.Capacity) != 0)
				{
					_setupdriverTempDirShort = shortFile.ToString();
				}

				//
				// Convert the variables, ini and status filenames to short path.
				//
				_setupdriverVariablesFileShort = _setupdriverVariablesFile;
				// The same pattern repeats for each file. The short variables path goes on the
				// command line, the short ini path into the variables file, and the short status
				// path into the ini file.
				if (OsCfg.IsWindows() && GetShortPathName(_setupdriverVariablesFile, shortFile, shortFile.Capacity) != 0)
				{
					_setupdriverVariablesFileShort = shortFile.ToString();
				}
				_setupdriverIniFileShort = _setupdriverIniFile;
				if (OsCfg.IsWindows() && GetShortPathName(_setupdriverIniFile, shortFile, shortFile.Capacity) != 0)
				{
					_setupdriverIniFileShort = shortFile.ToString();
				}
				_setupdriverStatusFileShort = _setupdriverStatusFile;
				if (OsCfg.IsWindows() && GetShortPathName(_setupdriverStatusFile, shortFile, shortFile.Capacity) != 0)
				{
					_setupdriverStatusFileShort = shortFile.ToString();
				}

				OsLog.WriteDebugMessage (
					"   variables: " + _setupdriverVariablesFileShort +
					" setup ini: " + _setupdriverIniFileShort +
					" setup status: " + _setupdriverStatusFileShort +
					" temp dir: " + _setupdriverTempDirShort, 0);
			}
			catch (System.Exception ex)
			{
				// Any failure while creating the files or converting the paths is logged and
				// reported as the generic silent-start error, and no process is launched.
				OsLog.WriteMessage ("   " + ex.Message, 0);
				return GetErrorSilentStart();
			}

			//
			// Create the variables ini file.
			//
			WizardData.WizardError writeError;
			// The variables file is written only after the short ini path is known, because its
			// single entry is that path.
			writeError = WriteVariablesFile();
			if (writeError != null)
			{
				return writeError;
			}

			//
			// Create setup.ini file before running setup.exe.
			//
			writeError = WriteSetupIniFile(errorCodesToSkip);
			if (writeError != null)
			{
				return writeError;
			}

			//
			// Dump dir structures
			//
			SetupDriverDumpDirs("before");

			//
			// Convert the setup.exe path to a short path.
			//
			if (OsCfg.IsWindows())
			{
				GetShortPathName(setupdriverPath, shortFile, shortFile.Capacity);
				setupdriverPath = shortFile.ToString();
			}

			//
			// Set up the arguments to launch setup.exe /S /M="variables.ini"
			//
			string args = "/S /M=\"" + _setupdriverVariablesFileShort + "\"";

			//
			// Check for setup shim in driver folder. If shim exists, setup.exe is run by the shim.
			//
			string shim = OsFile.PathBase (Helper.RootDirectory, true);
			shim = OsFile.PathAppend (shim, "drivers");
			shim = OsFile.PathAppend (shim, "set up.exe");
			// The shim file name contains a space. When the shim exists it becomes the executable,
			// and the real setup.exe path is quoted and placed before the original arguments,
			// giving for example "<setup path>" /S /M="<variables path>".
			if (File.Exists (shim))
			{
				OsLog.WriteDebugMessage (
					"   use shim: " + shim, 0);
				args = "\"" + setupdriverPath + "\" " + args;
				setupdriverPath = shim;
			}

			//
			// Launch setup.exe
			//
			_setupdriverProcess = new System.Diagnostics.Process();
			// The process is kept in a field so that SetupDriverRunning and SetupDriverEnd can
			// watch it.
			_setupdriverProcess.StartInfo = new System.Diagnostics.ProcessStartInfo(setupdriverPath, args);
			OsLog.WriteDebugMessage (
				"   execute: " + setupdriverPath + " " + args, 0);

			try
			{
				// Whether Start returns false or throws, the field is cleared, so
				// SetupDriverRunning reports false and the caller gets the silent-start error.
				if (!_setupdriverProcess.Start())
				{
					OsLog.WriteMessage ("   ***could not start setup", 0);
					_setupdriverProcess = null;
					return GetErrorSilentStart();
				}
			}
			catch (System.Exception ex)
			{
				OsLog.WriteMessage ("   ***exception starting setup " + ex.Message, 0);
				_setupdriverProcess = null;
				return GetErrorSilentStart();
			}

			// Resets change detection in SetupDriverStatus. A status file with no ITEM yet also
			// reads as empty, so it produces no update until ITEM first appears.
			_setupdriverItem = "";
			return null;
		}

		//
		// Update the web page based on setup status.
		//
		// The function returns the display string or null. Parameters itemCurrent and itemTotal are filled in for the driver specific progress indicator.
		//
		protected string SetupDriverStatus (ref int itemCurrent, ref int itemTotal, bool force = false)
		{
			// The path is null until a SetupDriverStart call has assigned it; until then there is
			// nothing to poll.
			if (_setupdriverStatusFile == null)
				return null;

			//
			// Read the ini file. If it's not there yet, leave.
			//
			string content;
			try
			{
				// The whole status file is read on every poll. Any read error is logged and null
				// is returned, so the caller simply skips this update.
				using (System.IO.StreamReader file = new System.IO.StreamReader(_setupdriverStatusFile))
				{
					content = file.ReadToEnd();
					file.Close();
				}
			}
			catch (Exception ex)
			{
				OsLog.WriteMessage("   exception reading results from setup status file " + ex.Message, 0);
				return null;
			}

			//
			// Compare the current item to the last one we used for status. If the same, we don't need to update the UI.
			//
			string item = InstallHelperGetIniValueString(content, "ITEM", "");
			// Change detection looks only at ITEM. If ITEM=3 is read twice, the second call
			// returns null even when TEXT changed, unless force is set.
			if (!force && item == _setupdriverItem) {
				return null;
			}
			_setupdriverItem = item;

			//
			// Return the progress items. The caller will update to their approciate progress indicater.
			//
			try
			{
				// An empty or non-numeric ITEM makes FormatException-style parsing fail and gives
				// 0. A missing or bad NUMITEMS gives -1, which keeps it apart from any real count.
				itemCurrent = Convert.ToInt32 (item);
			}
			catch
			{
				itemCurrent = 0;
			}
			string numItems = InstallHelperGetIniValueString(content, "NUMITEMS", "");
			try
			{
				itemTotal = Convert.ToInt32 (numItems);
			}
			catch
			{
				itemTotal = -1;
			}

			//
			// Return the status text to display.
			//
			string id = InstallHelperGetIniValueString(content, "ID", "");
			string text = InstallHelperGetIniValueString(content, "TEXT", "");
			// Known IDs replace TEXT with a localized string, with the mnemonic marker such as
			// "(&T)" stripped from checkbox labels. DOTNET, GENAPP, VRS, RUNSETUP and SMARTTOUCH
			// keep TEXT from the file. Unknown IDs are logged and still return TEXT.
			switch (id)
			{
				case "DOCUMENTATION": text = Strings.Software_InstallDocumentation; break;
				case "TWAIN": text = Strings.SoftwareChoice_Twain.Replace("(&T)", ""); break;
				case "WIA": text = Strings.SoftwareChoice_Wia.Replace("(&W)", ""); break;
				case "ISIS": text = Strings.SoftwareChoice_Isis.Replace("(&I)", ""); break;
				case "SVT": text = Strings.SoftwareChoice_Svt; break;
				case "CUSTOM": text = Strings.Software_InstallCustom; break;
				case "DOTNET": break;
				case "GENAPP": break;
				case "VRS": break;
				case "RUNSETUP": break;
				case "SMARTTOUCH": break;
				default: OsLog.WriteMessage ("***Missing driver status id: " + id, 0); break;
			}
			return text;
		}

		//
		// Check to see if setup.exe is done running.
		//
		protected bool SetupDriverRunning()
		{
			// Reports false when no process was started, when the start failed, or after
			// SetupDriverEnd has cleared the field.
			return ((_setupdriverProcess != null) && (!_setupdriverProcess.HasExited));
		}

		//
		// The setup.exe program is done, but must look at results to decide what to do.
		//
		protected WizardData.WizardError SetupDriverEnd()
		{
			while (SetupDriverRunning());

			//
			// Check for errors by reading the return ini file.
			//
			WizardData.WizardError err = SetupDriverCheckForError();

			//
			// Setup will dump its log file, so we need to copy it. We copy to single place for
			// application side or copy per driver path.
			//
			try
			{
				string pathToCopy = "";
				// A generic app looks for Program Files\<AppPrgFile>\install\install.log. When
				// AppPrgFile is empty the path stays empty, File.Exists fails and nothing is
				// copied. Other install types build the path from the System folder through
				// PathBase, then twain_32\<MfgDir>\<ModelDir>\install\install.log.
				if (WizardData.Type == WizardData.InstallType.GenericApp)
				{
					if (!String.IsNullOrEmpty(WizardData.AppPrgFile))
					{
						pathToCopy = OsFile.PathSet(OsCfg.GetSpecialFolder(System.Environment.SpecialFolder.ProgramFiles));
						pathToCopy = OsFile.PathAppend(pathToCopy, WizardData.AppPrgFile);
						pathToCopy = OsFile.PathAppend(pathToCopy, "install");
						pathToCopy = OsFile.PathAppend(pathToCopy, "install.log");
					}
					else
					{
						OsLog.WriteDebugMessage (
							"do not know where to get install.log from for generic app", 0);
					}
				}
				else
				{
					pathToCopy = OsFile.PathSet(OsCfg.GetSpecialFolder(System.Environment.SpecialFolder.System));
					pathToCopy = OsFile.PathBase(pathToCopy, true);
					pathToCopy = OsFile.PathAppend(pathToCopy, "twain_32");
					pathToCopy = OsFile.PathAppend(pathToCopy, WizardData.MfgDir);
					pathToCopy = OsFile.PathAppend(pathToCopy, WizardData.ModelDir);
					pathToCopy = OsFile.PathAppend(pathToCopy, "install");
					pathToCopy = OsFile.PathAppend(pathToCopy, "install.log");
				}
				if (File.Exists (pathToCopy))
				{
					string dest = OsCfg.GetLogFile("install.log", true);
					OsLog.WriteDebugMessage("Copy install.log: <" + pathToCopy + "> <" + dest + ">", 0);
					OsFile.Copy(pathToCopy, dest, true, false);
				}
			}
			catch {
				// Errors while building the path or copying are only logged; the result from
				// SetupDriverCheckForError is still returned unchanged.
				OsLog.WriteMessage("unable to copy install.log", 0);
			}

			//
			// Dump dir structures
			//
			SetupDriverDumpDirs("after");

			// Cleared after the dump, so SetupDriverRunning turns false and a later
			// SetupDriverStart creates a fresh process object.
			_setupdriverProcess = null;

			return err;
		}

		/// <summary>
		/// Reads result keys from the ini file after setup.exe has run. Reading stops at the first
		/// section header that follows [SILENT], and key lines before that point are parsed
		/// whatever section they sit in. Defaults mean that a file without these keys counts as
		/// success with no reboot.
		/// </summary>
		private WizardData.WizardError SetupDriverCheckForError()
		{
			bool setupIni = false;
			string errorCode = "0";
			string error1 = "?";
			string error2 = "?";
			bool reboot = false;

			try
			{
				using (System.IO.StreamReader file = new System.IO.StreamReader(_setupdriverIniFile))
				{
					string line;
					while ((line = file.ReadLine()) != null)
					{
						line = line.Trim();
						if (line == "")
							continue;

						if (line.ToUpper() == "[SILENT]")
						{
							setupIni = true;
							continue;
						}

						if (line.StartsWith("[") && line.EndsWith("]"))
						{
							if (setupIni)
								break;
							continue;
						}

						// Splitting at the first '=' only lets values contain '='. A line with no
						// '=' yields one token, which the length checks ignore. Keys match in any
						// case, but REBOOT counts only for exactly "1".
						string[] tokens = line.Split(new[]{'='}, 2);

						switch (tokens[0].ToUpper())
						{
							case "ERRORCODE":
								if (tokens.Length > 1) 
									errorCode = tokens[1];
								break;
							case "ERROR1":
								if (tokens.Length > 1) 
									error1 = tokens[1];
								break;
							case "ERROR2":
								if (tokens.Length > 1) 
									error2 = tokens[1];
								break;
							case "REBOOT":
								if (tokens.Length > 1) 
									reboot = (tokens[1] == "1");
								break;
						}
					}

					file.Close();
				}
			}
			catch(Exception ex)
			{
				OsLog.WriteMessage ("   exception reading results from setup ini file " + ex.Message, 0);
				// An unreadable ini file becomes a general software error, with "-1" as its code
				// parameter.
				return new WizardData.WizardError(
					WizardError.Codes.SoftwareGeneral,
					Strings.Error_SetupGeneral,
					GetSoftwareStepName(),
					"-1", "");
			}

            //
            // Reboot request.
            //
            int code = 0;
            try
            {
                // A non-numeric ERRORCODE falls back to the SoftwareGeneral code; this numeric
                // value is used only for the reboot case and the final cast below.
                code = Convert.ToInt32(errorCode);
            }
            catch
            {
                code = (int)WizardError.Codes.SoftwareGeneral;
            }
            // A reboot request takes precedence over any error text. REBOOT=1 with ERRORCODE=0
            // gives DriversReboot. REBOOT=1 with ERRORCODE=7 gives code 7 with the reboot message,
            // and "7" as the first parameter.
            if (reboot)
                return new WizardData.WizardError (
                    (errorCode == "0") ? WizardError.Codes.DriversReboot : (WizardError.Codes)code,
					Strings.Error_SetupReboot,
					errorCode,
					"",
					"");

            //
			// If not successful, get the error text and parameters based on error code.
			// Note that error code "0" means there was no error.
			//


			if (errorCode != "0")
			{
            
				// The message comes from a resource named after the code, so ERRORCODE=5 looks up
				// "Error_Setup5". With no such resource, "-1" becomes Canceled and anything else
				// SoftwareGeneral, and both use the general text with the step name and the raw
				// code.
				string msg = Strings.ResourceManager.GetString("Error_Setup" + errorCode);

				if (msg == null)
				{
                    if (errorCode == "-1")
                    {
                        return new WizardData.WizardError(
                            WizardError.Codes.Canceled,
                            Strings.Error_SetupGeneral,
                            GetSoftwareStepName(),
                            errorCode,
                            "");
                    }

					return new WizardData.WizardError(
						WizardError.Codes.SoftwareGeneral,
						Strings.Error_SetupGeneral,
						GetSoftwareStepName(),
						errorCode,
						"");
				}

				// For code 5 the first format parameter is replaced by the brand's SVT title, or
				// by a fixed name when the brand supplies none.
				if (errorCode == "5")
				{
					error1 = OsCfg.Brand.SvtTitle;
					if (string.IsNullOrEmpty(error1))
					{
						error1 = "SVT Diagnostics";
					}
				}

				// The numeric code is cast straight to the enum, so this relies on setup.exe
				// reporting codes that match the Codes numbering.
				return new WizardData.WizardError(
					(WizardData.WizardError.Codes)code,
					msg, 
					error1,
					error2,
					"");
			}

		     

			// Reached only for ERRORCODE "0" with no reboot request; null means success to
			// SetupDriverEnd's caller.
			return null;
		}

		//
		// Dump directories that potentially could cause installation issues.
		//
		private bool SetupDriverDumpDirs (string tag)
		{
			if (!OsCfg.IsWindows())
			{
				// Outside Windows nothing is listed, and success is reported.
				OsLog.WriteDebugMessageAlways ("Skip, not running on Windows", 0, false);
				return true;
			}

			// Each tag gets its own directory, such as dump_before and dump_after, so the two
			// snapshots do not overwrite each other.
			string dirLog = OsCfg.GetLogFile("dump_" + tag, true);

			try 
			{
				OsFile.CreateDirectory(dirLog);
				
				// sysDir is the parent of the System folder, for example C:\Windows when System is
				// C:\Windows\system32.
				string sysDir = Directory.GetParent(OsCfg.GetSpecialFolder(System.Environment.SpecialFolder.System)).FullName;

				// Relative subpaths: dirModel is <MfgDir>\<ModelDir>, and dirService is
				// <MfgDir>\solrodor.
				string dirModel = WizardData.MfgDir + @"\" + WizardData.ModelDir;
				string dirService = WizardData.MfgDir + @"\solrodor";

                //
                // List both the legacy common directory (programdata) and the
                // users common directory.
                //
                InstallHelperDumpDir(true, OsCfg.GetLegacyRootCommonDirectory(), "*", dirLog, "dir_programdata_common.txt");
                InstallHelperDumpDir(true, OsCfg.GetRootCommonDirectory(), "*", dirLog, "dir_users_common.txt");

				//
				// List the roaming version of \users\common, for good measure
				//
				if (OsCfg.GetRootCommonDirectory().Contains("Local"))
				{
					// The roaming variant is produced by text replacement, which changes every
					// occurrence of "Local", and only when the path contains it.
					string rootRoamingCommon = OsCfg.GetRootCommonDirectory().Replace("Local", "Roaming");
					InstallHelperDumpDir(true, rootRoamingCommon, "*", dirLog, "dir_users_roaming_common.txt");
				}

				//
				// On 32-bit OS, twain_32 only exists in system directory.
				// On 64-bit OS, twain_32 and twain_64 only exists in syswow64 directory.
				//
				InstallHelperDumpDir(false, sysDir, "sys*", dirLog, "dir_windows_sys..txt");
				// Each listing goes to its own file under dirLog. An exception in any of them
				// skips the rest and returns false, and the callers here ignore that value.
				InstallHelperDumpDir(false, sysDir, "twain*", dirLog, "dir_windows_twain..txt");
				InstallHelperDumpDir(false, sysDir + @"\system32", "twain*", dirLog, "dir_windows_system32_twain..txt");
				InstallHelperDumpDir(false, sysDir + @"\syswow64", "twain*", dirLog, "dir_windows_syswow64_twain..txt");
				InstallHelperDumpDir(true, sysDir + @"\system32\" + dirModel, "*", dirLog, "dir_windows_system32_model.txt");
				InstallHelperDumpDir(true, sysDir + @"\syswow64\" + dirModel, "*", dirLog, "dir_windows_syswow64_model.txt");
				InstallHelperDumpDir(true, sysDir + @"\system32\" + dirService, "*", dirLog, "dir_windows_system32_service.txt");
				InstallHelperDumpDir(true, sysDir + @"\syswow64\" + dirService, "*", dirLog, "dir_windows_syswow64_service.txt");
				InstallHelperDumpDir(true, sysDir + @"\twain_32\" + dirModel, "*", dirLog, "dir_windows_twain_32_model.txt");
				InstallHelperDumpDir(true, sysDir + @"\twain_64\" + dirModel, "*", dirLog, "dir_windows_twain_64_model.txt");

				return true;
			}
			catch (Exception ex)
			{
				OsLog.WriteMessage ("Unable to dump directory info: " + ex.Message, 0);
				return false;
			}
		}

		// Generic error message to be used in several places.
		private WizardError GetErrorSilentStart()
		{
			// The step name fills the first format parameter of the silent-start text; the
			// remaining parameters are empty.
			return new WizardError (
				WizardError.Codes.SoftwareGeneral,
				Strings.Error_SilentStart,
				GetSoftwareStepName(),
				"",
				"");
		}

		//
		// Get software setup step name for use in Error_Setup* formats.
		//
		private string GetSoftwareStepName()
		{
			// The full step name is used only for a driver install of type Auto; otherwise the
			// app name, or the no-docs name when publications are not chosen.
			if (!_setupdriverDriverInstall)
				return Strings.Software_StepName_App;

			// Any type other than Auto uses the application step name even for a driver install;
			// with Auto, the choice depends on whether publications were selected.
			if (WizardData.Type != WizardData.InstallType.Auto)
				return Strings.Software_StepName_App;

			if (!SectionInstallTypeSectionIsChecked (CustomChoice.SoftwarePubs))
				return Strings.Software_StepName_NoDocs;

			return Strings.Software_StepName;
		}

		//
		// Create the setup.ini file.
		//
		protected WizardError WriteSetupIniFile(List<WizardData.WizardError.Codes> errorCodesToSkip)
		{
			try
			{
				// [SILENT] is written first because SetupDriverCheckForError later reads results
				// from that section and stops at the [Install] header. Line endings are written
				// explicitly as CRLF, and the file is overwritten rather than appended.
				using (System.IO.StreamWriter file = new System.IO.StreamWriter(_setupdriverIniFile, false, System.Text.Encoding.Default))
				{
					file.Write ("[SILENT]\r\n");
					file.Write ("WELCOME=1\r\n");
					file.Write ("UPDATE=1\r\n");
					file.Write ("PLEASEWAIT=1\r\n");
					file.Write ("FINISH=1\r\n");
					file.Write ("SKIPTWAINIFNODOTNET=2\r\n");
					file.Write ("REPORTERROR=1\r\n");
					file.Write ("TEMPDIR=" + _setupdriverTempDirShort + "\r\n");
					file.Write ("REPORTSTATUS=" + _setupdriverStatusFileShort + "\r\n");
					// Codes are written as integers, each followed by a space. For codes 3 and 12
					// the line is "ERRORSTOSKIP=3 12 ". The key is left out when the list is null
					// or empty.
					if (errorCodesToSkip != null && errorCodesToSkip.Count > 0) {
						string codeList = "";
						foreach (WizardError.Codes code in errorCodesToSkip) {
							codeList = codeList + ((int)code).ToString() + " ";
						}
						file.Write ("ERRORSTOSKIP=" + codeList + "\r\n");
					}
					file.Write ("\r\n");
					file.Write ("[Install]\r\n");
					// Publication keys are "2" only when the publications section and that
					// specific guide are both checked, otherwise "0". The driver, SVT, GENAPP and
					// VRS keys below use "1" or "0".
					file.Write ("USERGUIDE=" + (SectionInstallTypeSectionIsChecked (CustomChoice.SoftwarePubs) && SectionSoftwarePubsIsChecked (PubsChoice.UsersGuide) ? "2" : "0") + "\r\n");
					file.Write ("REFERENCEGUIDE=" + (SectionInstallTypeSectionIsChecked (CustomChoice.SoftwarePubs) && SectionSoftwarePubsIsChecked (PubsChoice.ReferenceGuide) ? "2" : "0") + "\r\n");
					file.Write ("TWAINGUIDE=" + (SectionInstallTypeSectionIsChecked (CustomChoice.SoftwarePubs) && SectionSoftwarePubsIsChecked (PubsChoice.TwainGuide) ? "2" : "0") + "\r\n");
					file.Write ("ISISGUIDE=" + (SectionInstallTypeSectionIsChecked (CustomChoice.SoftwarePubs) && SectionSoftwarePubsIsChecked (PubsChoice.IsisGuide) ? "2" : "0") + "\r\n");
					file.Write ("SERVICECONTACT=" + (SectionInstallTypeSectionIsChecked (CustomChoice.SoftwarePubs) && SectionSoftwarePubsIsChecked (PubsChoice.ServiceInfo) ? "2" : "0") + "\r\n");
					file.Write ("PATCHCODESTACKING=" + (SectionInstallTypeSectionIsChecked (CustomChoice.SoftwarePubs) && SectionSoftwarePubsIsChecked (PubsChoice.PatchCodeStacking) ? "2" : "0") + "\r\n");
					file.Write ("PATCHCODE=" + (SectionInstallTypeSectionIsChecked (CustomChoice.SoftwarePubs) && SectionSoftwarePubsIsChecked (PubsChoice.PatchCode) ? "2" : "0") + "\r\n");
					file.Write ("VRSGUIIDE=" + (SectionInstallTypeSectionIsChecked (CustomChoice.SoftwarePubs) && SectionSoftwarePubsIsChecked (PubsChoice.VrsGuide) ? "2" : "0") + "\r\n");
					file.Write ("TWAIN=" + (SectionInstallTypeSectionIsChecked (CustomChoice.SoftwareDrivers) && SectionSoftwareDriverIsChecked (DriverChoice.Twain) ? "1" : "0") + "\r\n");
					file.Write ("ISIS=" + (SectionInstallTypeSectionIsChecked (CustomChoice.SoftwareDrivers) && SectionSoftwareDriverIsChecked (DriverChoice.Isis) ? "1" : "0") + "\r\n");
					file.Write ("WIA=" + (SectionInstallTypeSectionIsChecked (CustomChoice.SoftwareDrivers) && SectionSoftwareDriverIsChecked (DriverChoice.Wia) ? "1" : "0") + "\r\n");
					// SVT and GENAPP are written only when the option is in the general list at
					// all; otherwise the key is absent rather than "0".
					if (SectionSoftwareGeneralInList (GeneralChoice.Svt)) {
						file.Write ("SVT=" + (SectionInstallTypeSectionIsChecked (CustomChoice.SoftwareGeneral) && SectionSoftwareGeneralIsChecked (GeneralChoice.Svt) ? "1" : "0") + "\r\n");
					}
					if (SectionSoftwareGeneralInList (GeneralChoice.GenApp)) {
						file.Write ("GENAPP=" + (SectionInstallTypeSectionIsChecked (CustomChoice.SoftwareGeneral) && SectionSoftwareGeneralIsChecked (GeneralChoice.GenApp) ? "1" : "0") + "\r\n");
					}
					file.Write ("VRS=" + (SectionInstallTypeSectionIsChecked (CustomChoice.SoftwareVrs) ? "1" : "0") + "\r\n");
					file.Write ("\r\n");

					// Command line args in base64 format as "[Args]:KEY=Base64Value".
					file.Write ("[Args]\r\n");
					// Only the first drvlet named CFGMGR (any case) is written, base64-encoded,
					// taking its arguments from the same index of the parallel args list.
					for (int i = 0; i < Program._cmdLineDrvletName.Count; i++) {
						if (Program._cmdLineDrvletName[i].ToUpperInvariant () == "CFGMGR") {
							file.Write ("CFGMGR64=" + OsConvert.StringToBase64 (Program._cmdLineDrvletArgs[i]) + "\r\n");
							break;
						}
					}
					// Written only when an override zip path was given; OVRCUSTZIP is then emitted
					// with an empty value.
					if (!string.IsNullOrEmpty (Program._pathOverrideZip)) {
						file.Write ("OVRZIP64=" + OsConvert.StringToBase64 (Program._pathOverrideZip) + "\r\n");
						file.Write ("OVRCUSTZIP=" + "\r\n");
					} 

					file.Close();
				}
			}
			catch(Exception ex)
			{
				OsLog.WriteMessage ("   exception writing to setup ini file " + ex.Message, 0);
				return GetErrorSilentStart();
			}

			return null;
		}

		//
		// Create the variables.ini file.
		//
		protected WizardError WriteVariablesFile()
		{
			try
			{
				// The variables file holds a single entry that points setup.exe at the ini file
				// through its short path.
				using (System.IO.StreamWriter file = new System.IO.StreamWriter(_setupdriverVariablesFile, false, System.Text.Encoding.Default))
				{
					file.Write ("SETUPINIPATH=" + _setupdriverIniFileShort + "\r\n");
				}
			}
			catch(Exception ex)
			{
				OsLog.WriteMessage ("   exception writing to variables file " + ex.Message, 0);
				return GetErrorSilentStart();
			}

			return null;
		}

		//
		// Last page.
		//
		// Note that the Strings.Completed_XYX are used only in Program.cs for command line information
		// on complete and well past the point when it's possible to have the contents of this wizard
		// page be modified by the user.
		//
		protected void SectionCompletedInit()
		{
			// Runs once; every later call returns here, so the options are not added twice.
			if (_completedIniitalized)
				return;
			_completedIniitalized = true;

			OsLog.WriteDebugMessage ("CompletedInit", 0);

			_completedGraphicSuccess = new SectionStepGraphical (
				_setupHelper.FindImage ("completed.png", false), Strings.Completed_LabelSuccess, false);
			_completedGraphicFailed = new SectionStepGraphical (
				_setupHelper.FindImage ("failed.png", false), Strings.Completed_LabelFailed, false);

			_completedChoices.AddOption (CompletedChoice.Website, "Completed_Website", true, "");
			_completedChoices.AddOption (CompletedChoice.NoApp, "Completed_NoApp", false, "");

			int i;
			// Models are added until ModelNameByIndex returns null or empty. If names exist at 0
			// and 1 and index 2 is empty, two options are added, each keyed by the model number at
			// the same index.
			for (i = 0; true; i++) {
				string name = WizardData.ModelNameByIndex(i);
				if (string.IsNullOrEmpty (name))
					break;
				_completedModelChoices.AddOption(
					WizardData.ModelNumberByIndex(i),
					name,
					false, "");
			}
		}
		
		protected bool SectionCompletedStart (bool fromPrevious, bool checkOnly)
		{
			SectionInfo sectionInfo = new SectionInfo();
			// Convenience overload: the filled-in SectionInfo is discarded.
			return SectionCompletedStart(fromPrevious, checkOnly, ref sectionInfo);
		}

		protected bool SectionCompletedStart (bool fromPrevious, bool checkOnly, ref SectionInfo sectionInfo)
		{
			string padding = checkOnly ? "   " : "";
			OsLog.WriteDebugMessage (padding + "CompletedStart: fromPrevious=" + fromPrevious.ToString() + " checkOnly=" + checkOnly.ToString(), 0);
			SectionCompletedInit();

			// These fields are reset before the checkOnly return, so a check reports no name, an
			// undefined choice and no completed page, and returns false.
			sectionInfo.Name = null;
			sectionInfo.CustomChoice = CustomChoice.Undefined;
			sectionInfo.ShowCompletedWhenDone = false;
			if (checkOnly) {
				return false;
			}

			// Shows step 0 and marks the wizard finished. In silent mode Next is clicked
			// programmatically. Every path returns false.
			SectionCompleteShowStep (0, fromPrevious);

			// Set this to "finished"
			_completedIsCompleted = true;

			// In silent mode, move on automatically.
			if ( WizardData.Silent )
            {
                wizardButtonNext.PerformClick();
                return false;
            }

			return false;
		}

		protected bool SectionCompletedPrevious()
		{
			// Only step 1 can step back, to step 0 within this section; from step 0 the method
			// returns true.
			if (_completedStep == 1) {
				OsLog.WriteDebugMessage ("CompletedPrevious: go back to first screen", 0);
				SectionCompleteShowStep (0, true);
				return false;
			}
			OsLog.WriteDebugMessage ("CompletedPrevious: all done, only one step", 0);
			return true;
		}

		protected bool SectionCompletedNext()
		{
			// At step 0, a checked NoApp allows the close and returns true; otherwise the flow
			// moves to step 1 when models are to be shown. Falling through, or leaving step 1
			// after saving the chosen model, opens the website.
			OsLog.WriteDebugMessage ("CompletedNext: all done, only one step", 0);

			// Nothing to do if no application was installed (probably only installed drivers).
			if (!SectionCompletedShowApp()) {
				return true;
			}

			// Step 0 has apology or "no thanks" for website.
			if (_completedStep == 0) {
				if( _completedChoices.IsChecked(CompletedChoice.NoApp) ) {
					_completedAllowClose = true;
					return true;
				}
				if (SectionCompletedShowModels()) {
					SectionCompleteShowStep(1, false);
					return false;
				}
			}
			// Step 1 has model information.
			else if (_completedStep == 1) {
				WizardData.SettingModelNumber = _completedModel;
			}

			//
			// Get URL for launch.
			//
			string launchString = WizardData.ApplicationWebsite;

			OsLog.WriteDebugMessage ("Want website, so close the form: " + launchString, 0);

			//
			// Launch URL on the desktop 
			//
			try
			{
				// The website is opened by passing the URL as the argument to explorer.exe, in the
				// folder that PathBase derives from the System folder. On failure an error box is
				// shown and false is returned, so the form stays open.
				System.Diagnostics.Process p = new System.Diagnostics.Process();
				p.StartInfo.UseShellExecute = true;
				p.StartInfo.WindowStyle = System.Diagnostics.ProcessWindowStyle.Maximized;
				string explorerPath = OsFile.PathAppend (
					OsFile.PathBase(Environment.GetFolderPath(System.Environment.SpecialFolder.System), true),
					"explorer.exe");
				p.StartInfo.FileName = explorerPath;
				p.StartInfo.Arguments = launchString;
				p.Start();
			}
			catch
			{
				OsLog.WriteMessage ("Unable to launch website: " + launchString, 0);
				string msg = string.Format (Strings.Error_LaunchWebsite, launchString);
				Velneto.LorsaTix.Wizard.MessageBox.ShowError (this, msg, DialogResult.OK, MessageBoxButtons.OK, MessageBoxDefaultButton.Button1);
				return false;
			}

			//
			// Close the form.
			//
			_completedAllowClose = true;
			// The flag is set before Close so that SectionCompletedCloseAllowed returns Ok instead
			// of Prompt during the close.
			Close();

			// Return value: "don't close the window yet", so we can complete cleanly
			return false; 
		}

		protected CloseType SectionCompletedCloseAllowed()
		{
			OsLog.WriteDebugMessage ("CompletedCloseAllowed", 0);
			// Prompt is returned until the NoApp choice or the website launch in
			// SectionCompletedNext has set the flag.
			if (_completedAllowClose) {
				return CloseType.Ok;
			} else {
				return CloseType.Prompt;
			}
		}

		protected CloseType SectionCompletedClosePerform()
		{
			OsLog.WriteDebugMessage ("CompletedClosePerform", 0);
			return CloseType.Ok;
		}

		protected void SectionCompletedSetStatus(bool success)
		{
			OsLog.WriteDebugMessage ("   CompletedSetStatus: " + success.ToString(), 0);
			_completedSuccess = success;
		}

		protected void SectionCompletedSetOneStep (string text = null)
		{
			// Save a copy of the name, so we don't have to rebuild it later.
			if (string.IsNullOrEmpty (text)) {
				// Empty or null text restores the generic labels. Otherwise the text is formatted
				// into the one-step labels, so "TWAIN" fills the {0} of
				// Completed_LabelSuccessOneStep and Completed_LabelFailedOneStep.
				_completedGraphicSuccess.TextName = Strings.Completed_LabelSuccess;
				_completedGraphicFailed.TextName = Strings.Completed_LabelFailed;
			} else {
				_completedGraphicSuccess.TextName = string.Format (Strings.Completed_LabelSuccessOneStep, text);
				_completedGraphicFailed.TextName = string.Format (Strings.Completed_LabelFailedOneStep, text);
			}
		}
	}
}
