using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using Velneto.LorsaTix.OS;
using Velneto.LorsaTix.OS.Logging;
using Velneto.LorsaTix.SetupWizard.Resources;
using Velneto.LorsaTix.Wizard;

namespace Velneto.LorsaTix.SetupWizard
{
	/// <summary>
	/// Utility class for installing outside of Inno Setup
	/// </summary>
	internal static class Installer
	{
        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Auto)]
        static extern uint GetLongPathName(string shortPath, StringBuilder longPath, int bufferLength);

        #region Private fields

		private static string _pathRunning;	        // running folder name
		private static string _pathDest;            // destination folder name
		private static string _pathDestWizard;		// destination wizard folder name
		private static string _pathDestWizardData = "";		// destination wizard data folder name

		#endregion

		/// <summary>
		/// Installer to set up a scanner
		/// </summary>
		/// <param name="install">True to set up, false to remove it</param>
		/// <returns>True if successful, false if not, for example the scanner could not connect</returns>
		public static bool HardwareInstall(bool install)
		{
			// Program must use this same folder name together with pathSource and the xml name, or
			// the paths will not match.
			var folderName = "SetupScanner";	// this needs to match what Program sets with pathSource+xml
			var textProgramGroup = Strings.CustomStep_Hardware.Replace("&", "");
			const MainForm.InstallSection tabPageID = MainForm.InstallSection.Hardware;

			// initialize
			if (install)
			{
				if (!InitializeInstall(folderName, textProgramGroup))
				{
					return false;
				}

				// check for whether it's already installed, for example using a toplevel installer
				MainForm.SetupForOnlyOneSection(tabPageID);

				// remove old/unused data
				if (!String.IsNullOrEmpty(_pathDestWizardData) && Directory.Exists(_pathDestWizardData))
				{
					// Only empty subfolders are removed, so existing data is kept.
					foreach (var path in Directory.GetDirectories(_pathDestWizardData))
					{
						OsFile.DeleteDirectoryIfEmpty(path);
					}
				}

				// write wire info to the wizard data file
				if (!WizardData.InstallWriteData(OsFile.PathAppend(_pathDestWizardData, Program._xmlFilename + ".xml")))
				{
					return false;
				}
			}
			else
			{
				if (!InitializeUninstall(folderName, textProgramGroup))
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Remove image file(s)
		/// </summary>
		/// <param name="imageFile">image file(s)</param>
		public static void RemoveImageFiles(string imageFile)
		{
			if (!String.IsNullOrEmpty(_pathDestWizardData) && Directory.Exists(_pathDestWizardData))
			{
				// imageFile is a search pattern, so wildcards can match files in every subfolder.
				var paths = Directory.GetFiles(_pathDestWizardData, imageFile, SearchOption.AllDirectories);
				foreach (var path in paths)
				{
					OsFile.Delete(path);
				}
			}
		}

		/// <summary>
		/// Initialize for install
		/// </summary>
		/// <param name="folderName">scanner folder</param>
		/// <param name="textProgramGroup">program group leaf text</param>
		/// <returns>True if continue with install, false if not</returns>
		private static bool InitializeInstall(string folderName, string textProgramGroup)
		{
			var pathProgramGroup = Program._pathProgramGroup;
			var pathSource = Program._pathSource;
			var pathProgramFiles = Program._pathProgramFiles;
			// This must run before PathSplit, which reads _pathRunning.
			SetPathRunning();

			// get the folder source info
			var netFolderName = OsFile.PathSplit(_pathRunning);		// the root folder of the running folder, possibly net4 or net2

			string pathFrom;
			const string helper32 = "helper.exe";
			const string helper64 = "helper64.exe";
			string pathFrom32 = null;
			string pathFrom64 = null;
			string pathFromToUse;
			string nameHelper;
			if (!String.IsNullOrEmpty(pathSource))
			{
				// copy files from source folder
				if (!SetPathDestFromSource(pathSource, folderName, pathProgramFiles))
				{
					return false;
				}
				pathFrom = OsFile.PathAppend(pathSource, "wizard");
				pathFrom32 = OsFile.PathAppend(pathSource, helper32);
				pathFrom64 = OsFile.PathAppend(pathSource, helper64);
				// The 64-bit helper is preferred. The 32-bit one is used only when helper64.exe is
				// missing, and it keeps its own name at the destination.
				if (!File.Exists(pathFrom64))
				{
					OsLog.WriteDebugMessage("no helper64.exe so try helper.exe");
					nameHelper = helper32;
					pathFromToUse = pathFrom32;
				}
				else
				{
					nameHelper = helper64;
					pathFromToUse = pathFrom64;
				}
				if (!Directory.Exists(pathFrom))
				{
					OsLog.WriteMessage("missing folder: " + pathFrom);
					return false;
				}
				if (!File.Exists(pathFromToUse))
				{
					OsLog.WriteMessage("missing file: " + pathFromToUse);
					return false;
				}
				OsFile.CopyDirectory(pathFrom, _pathDestWizard, true);
				OsFile.Copy(pathFromToUse, OsFile.PathAppend(_pathDest, nameHelper), true);
			}
			else
			{
				// data is already at the destination, so figure out which folder and verify the folders
				if (!SetPathDestFromCurrent())
				{
					return false;
				}
			}

			// Both branches above set _pathDestWizard, so this data path is valid whichever branch
			// ran.
			_pathDestWizardData = OsFile.PathAppend(_pathDestWizard, "data");

			// delete the other net#
			string oldNetFolderName;
			// Any folder name other than net4 is treated as net2, so the net4 folder is deleted in
			// that case.
			if (netFolderName == "net4")
			{
				oldNetFolderName = "net2";
			}
			else
			{
				oldNetFolderName = "net4";
			}
			var path = OsFile.PathAppend(_pathDestWizard, oldNetFolderName);
			OsFile.DeleteDirectory(path, true);

			// create the shortcut
			if (!String.IsNullOrEmpty(pathProgramGroup) && !String.IsNullOrEmpty(textProgramGroup))
			{
				var pathIcon = OsFile.PathAppend(_pathDestWizardData, "setupwizard.ico");
				if (!OsFile.Exists(pathIcon))
				{
					pathIcon = null;
				}
				var pathCmd = OsFile.PathSet(OsCfg.GetSpecialFolder(Environment.SpecialFolder.System));
				pathCmd = OsFile.PathAppend(pathCmd, "cmd.exe");
				var pathTarget = _pathDestWizard;
                // expand a short (8.3) path to its long form
                try
                {
                    // 260 is the classic MAX_PATH. A zero result means the call failed, and the
                    // short path is kept.
                    StringBuilder longPath = new StringBuilder(260);
                    if ((GetLongPathName(pathTarget, longPath, longPath.Capacity) > 0))
                    {
                        pathTarget = longPath.ToString();
                    }
                }
                catch
                {
                    //we couldn't get the longname
                }
				// Note: cmd's args won't work if the target has a space in it so we use quotes, which
				//		cmd needs to be wrapped with another quote
				pathTarget = OsFile.PathAppend(pathTarget, netFolderName);
				var nameApp = "set_up_wizard.exe";
				// __compat_layer=RunAsInvoker makes the wizard run without asking for elevation.
				// The ^ escapes the inner quotes inside cmd's own quotes, so START's /D folder can
				// contain spaces.
				var argCmd = "/c \"SET __compat_layer=RunAsInvoker && START /D ^\"" + pathTarget + "^\" " + nameApp + "\"";
				if (pathIcon == null)
				{
					pathIcon = OsFile.PathAppend(pathTarget, nameApp);
				}

				// create the batch file to connect the scanner
				var pathCs = OsFile.PathAppend(OsFile.GetPathProgramGroupRoot(), pathProgramGroup);
				pathCs = OsFile.PathAppend(pathCs, "CS.BAT");
				// Any older batch file is deleted first, so the write produces a fresh file.
				if (OsFile.Exists(pathCs))
				{
					OsFile.Delete(pathCs);
				}
				if (!OsFile.Write(pathCs, "@echo off\r\n" + pathCmd + " " + argCmd))
				{
					OsLog.WriteMessage("unable to create connect scanner batch file: " + pathCs);
					return false;
				}
				if (!OsFile.UpdateAttributes(pathCs, new[] { FileAttributes.Hidden }))
				{
					return false;
				}

				OsFile.AddProgramGroup(pathProgramGroup, textProgramGroup, pathCs, "", pathIcon, 0,
				  true, pathTarget);
			}
			return true;
		}

		/// <summary>
		/// Initialize for uninstall
		/// </summary>
		/// <param name="folderName">scanner folder</param>
		/// <param name="textProgramGroup">program group leaf text</param>
		/// <returns>True if continue with uninstall, false if not</returns>
		private static bool InitializeUninstall(string folderName, string textProgramGroup)
		{
			var pathProgramGroup = Program._pathProgramGroup;
			var deleteFiles = Program._deleteFiles;

			// delete the shortcut that's in the start menu
			if (!String.IsNullOrEmpty(pathProgramGroup) && !String.IsNullOrEmpty(textProgramGroup))
			{
				OsFile.DeleteProgramGroup(pathProgramGroup, textProgramGroup);
			}

			if (!deleteFiles)
			{
				return true;
			}

			// get the path to the exe that's running
			if (!SetPathRunning())
			{
				return false;
			}

			// get the path to the installed folder
			if (!SetPathDestFromCurrent())
			{
				return false;
			}
			// The whole install folder is deleted, including the wizard folder and its data.
			OsFile.DeleteDirectory(_pathDest, true);

			// delete the parent directories, such as wizard
			var pathRoot = OsFile.PathBase(_pathDest);
			string pathRootParent;
			// These empty branches only pick the root that matches _pathDest. The 64-bit roots are
			// checked before the x86 ones, and empty parent folders are removed up to that root
			// but not the root itself.
			if (_pathDest.StartsWith( pathRootParent = OsFile.GetPathProgramFiles()))
			{
			}
			else if (_pathDest.StartsWith(pathRootParent = OsFile.GetPathProgramFilesCommon()))
			{
			}
			else if (_pathDest.StartsWith(pathRootParent = OsFile.GetPathProgramFilesx86Common()))
			{
			}
			else if (_pathDest.StartsWith(pathRootParent = OsFile.GetPathProgramFilesx86()))
			{
			}
			else
			{
				// When no root matches, the parent is left empty and the recursive delete gets no
				// stopping folder.
				pathRootParent = "";
			}
			OsFile.DeleteDirectoryIfEmptyRecursive(pathRoot, pathRootParent);

			return true;
		}

		/// <summary>
		/// Get the running path
		/// </summary>
		private static bool SetPathRunning()
		{
			_pathRunning = OsFile.PathBase(System.Reflection.Assembly.GetEntryAssembly().Location);
			if (String.IsNullOrEmpty(_pathRunning))
			{
				OsLog.WriteMessage("couldn't get current folder");
				return false;
			}
			return true;
		}

		/// <summary>
		/// Get the destination path knowing that the destination already contains the files
		/// </summary>
		private static bool SetPathDestFromCurrent()
		{
			// root should be wizard
			_pathDest = OsFile.PathBase(_pathRunning);
			// The running exe sits in wizard\<net#>, so its parent must be named wizard. That
			// folder's parent is the install folder.
			if (OsFile.PathSplit(_pathDest) != "wizard")
			{
				OsLog.WriteMessage("not within a 'wizard' folder");
				return false;
			}
			_pathDestWizard = _pathDest;
			_pathDest = OsFile.PathBase(_pathDest);
			if (!Directory.Exists(_pathDest))
			{
				OsLog.WriteMessage("missing dest folder: " + _pathDest);
				return false;
			}
			if (!Directory.Exists(_pathDestWizard))
			{
				OsLog.WriteMessage("missing wizard folder: " + _pathDestWizard);
				return false;
			}
			return true;
		}

		/// <summary>
		/// Get the destination path from the source folder using an installer
		/// </summary>
		/// <param name="pathSource">source folder path</param>
		/// <param name="folderName">scanner folder name</param>
		/// <param name="pathProgramFiles">program files folder</param>
		private static bool SetPathDestFromSource(string pathSource, string folderName, string pathProgramFiles)
		{
			// required parameters
			if (String.IsNullOrEmpty(pathSource) || String.IsNullOrEmpty(folderName) || String.IsNullOrEmpty(pathProgramFiles))
			{
				return false;
			}

			// source folder must exist
			if (!Directory.Exists(pathSource))
			{
				OsLog.WriteMessage("missing source folder: " + pathSource);
				return false;
			}

			// can be anywhere, so find the build location
			// note we look in programfilesx86 because we're only supporting the installation of 64-bit scanners
			_pathDest = OsFile.GetPathProgramFilesx86();
			_pathDest = OsFile.PathAppend(_pathDest, pathProgramFiles);
			_pathDest = OsFile.PathAppend(_pathDest, folderName);
			_pathDestWizard = OsFile.PathAppend(_pathDest, "wizard");
			return true;
		}
	}
}
