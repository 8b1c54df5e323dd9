/*
 * Undoes an installation by reading its install log and reversing what it recorded. ProcessLog
 * parses the log into a static list of Action records, asks a helper process whether any checked
 * path is in use, runs logged programs, lowers shared-DLL reference counts, restores or deletes
 * registry values, and then deletes copied files and made directories. Anything that cannot be
 * removed now goes into lists for removal after this process exits or at the next reboot. Removal
 * after exit uses a temporary copy of the running executable started with a file list, and the
 * static DeleteOnExit(int, string) takes the same process id and list form. Each stage reports
 * progress to a BackgroundWorker, and when KDS_UNINSTALL_LOGONLY holds an integer the stages only
 * log what they would do.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;
using Velneto.LorsaTix.OS;
using Velneto.LorsaTix.OS.Logging;
using Velneto.LorsaTix.SetupUnwizard.Resources;
using Velneto.LorsaTix.Wizard;

namespace Velneto.LorsaTix.SetupUnwizard
{
    /// <summary>
    /// Per-run state sits in instance fields, while the parsed actions and the 64-bit flag are
    /// static and shared by every instance. Each per-run list is cleared by the stage that fills
    /// it.
    /// </summary>
    public class InstallLog
    {
        #region Public
        /// <summary>
        /// Progress payload passed as user state with each ReportProgress call. Step is the 1-based
        /// stage now running, or the total once all stages are done, and Percent repeats the
        /// percentage given to ReportProgress.
        /// </summary>
        public class Status
        {
            #region Public Methods
            public Status(int step, int stepTotal, int percent)
            {
                Step = step;
                StepTotal = stepTotal;
                Percent = percent;
            }

            public int Step { get; set; }
            public int StepTotal { get; set; }
            public int Percent { get; set; }
            #endregion
        }

        /// <summary>
        /// Runs nine stages in a fixed order and calls UpdateStep after each one, so the count
        /// matches the 9 given to UpdateStepInit. Only Parse and CheckInUse can stop the run by
        /// returning an error. Later stages log their failures instead, so once RunPrograms starts
        /// the method returns null. needReboot is set by RunPrograms when a program asks for a
        /// reboot, and by DeleteOnReboot when anything is queued.
        /// </summary>
        public WizardData.WizardError ProcessLog(string filename, BackgroundWorker worker, bool is64bitLog, bool skipInUse, out bool needReboot)
        {
            WizardData.WizardError wex = null;
            needReboot = false;
            _installLog = filename;
            // _worker may be null, and UpdateProgress then reports nothing.
            _worker = worker;

            // if any of this goes wrong, we are likely leaving things in an unknown state at this point
            // we could be mid-parsing or mid-executing the log file

            _ourApp = OsCfg.GetApp("");

            // Must be set before Parse: every Action constructor calls FixPath, which reads this
            // flag to derive PathPc.
            _is64bitLog = is64bitLog;

            // if set, we just log what we will do instead of doing it
            _isLogOnly = false;
            int sleepMs;
            // _isLogOnly was just reset to false, so only a value that parses as an integer turns
            // on log-only mode. That number becomes the sleep in milliseconds after each progress
            // report; 250, for example, adds a quarter second per report. A missing or non-numeric
            // value keeps normal mode.
            if (int.TryParse(OsCfg.GetEnv("KDS_UNINSTALL_LOGONLY"), out sleepMs))
            {
                _isLogOnly = true;
                _logDelay = sleepMs;
            }

            // Nine equals the UpdateStep calls below, so the final report is 100 * 9 / 9 = 100
            // percent.
            UpdateStepInit(9);

            // parse out the install log lines for actions we should take
            wex = Parse();
            if (wex != null)
            {
                return wex;
            }
            UpdateStep();

            // check for files needing deleted that are in use
            if (!skipInUse)
            {
                // With skipInUse set, no helper check runs. Files still held open then fail to
                // delete and land in the exit or reboot lists instead.
                wex = CheckInUse();
                if (wex != null)
                {
                    return wex;
                }
            }
            // Programs run before anything is removed, so the executables named in the log are
            // still on disk when started.
            UpdateStep();

            // the first step from the end of the install log to the beginning
            RunPrograms(ref needReboot);
            // SharedFilesProcess must come before ProcessFilesToDelete. It hides shared FileCopy
            // actions by setting them to None, and it turns back into FileCopy those whose
            // reference count reaches zero.
            UpdateStep();

            // the second step from the end of the install log to the beginning
            SharedFilesProcess();
            UpdateStep();

            // the third step from the end of the install log to the beggining
            ProcessRegistry();
            UpdateStep();

            // the fourth step from the end of the install log to the beginning
            ProcessFilesToDelete();
            // Directories follow files because ProcessDirsToDelete deletes only empty folders and
            // reads _filesReboot and _filesExit, which ProcessFilesToDelete fills.
            UpdateStep();

            // the fifth step from the end of the install log to the beginning
            ProcessDirsToDelete();
            // DeleteOnExit runs before DeleteOnReboot because, if it cannot start the cleanup
            // copy, it appends its files and directories to the reboot lists for DeleteOnReboot to
            // register.
            UpdateStep();

            // on normal exit, we make temp copy of uninstall.exe and file list and execute it to
            // wait for this process to exit, then finish the deletion.
            DeleteOnExit();
            UpdateStep();

            // files and folders that are still in use are deleted after the system restarts
            DeleteOnReboot(ref needReboot);
            UpdateStep();

            OsLog.WriteDebugMessage("finsihed processing log", 0);
            return null;
        }

        /// <summary>
        /// Takes the process id and list file that DeleteOnExitStart passes, after -de, to its
        /// temporary copy. It polls until that process is gone, then deletes listed files, then
        /// listed directories, then the list file, and finally the executable returned by
        /// OsCfg.GetApp("") through OsFile.DeleteInUse.
        /// </summary>
        public static void DeleteOnExit(int processId, string deleteListFile)
        {
            // wait for our parent to exit
            try
            {
                // GetProcessById throws when no process has that id, and the catch then goes
                // straight to deleting. The same happens if the process ends between the lookup
                // and the poll.
                Process process = Process.GetProcessById(processId);
                // polled: Mono's WaitForExit returns at once for a process that is not our child
                while (!process.HasExited) Thread.Sleep(100);
            }
            catch
            {
                // process may not exist or we may be trying it after it already exited,
                // try to delete the files we are told to delete
            }

            // A null result skips the entries but still removes the list file, if present, and the
            // executable.
            string[] lines = OsFile.ReadLines(deleteListFile, Encoding.UTF8, true, false, 500);

            if (lines != null)
            {
                // first delete the files, then directories
                bool deleteFiles = true;

                foreach (string line in lines)
                {
                    // The first empty line switches to directory mode for the rest of the list,
                    // and later empty lines leave it there. Files come first so the directories
                    // are empty by the time their turn comes.
                    if (line == "")
                    {
                        deleteFiles = false;
                    }
                    else if (deleteFiles)
                    {
                        OsLog.WriteDebugMessage("delete file: " + line);
                        OsFile.Delete(line, null);
                    }
                    else
                    {
                        OsLog.WriteDebugMessage("delete dir: " + line);
                        OsFile.DeleteDirectory(line, false);
                    }
                }
            }

            // delete the file list
            if (OsFile.Exists(deleteListFile))
            {
                OsLog.WriteDebugMessage("delete list file: " + deleteListFile);
                OsFile.Delete(deleteListFile, null);
            }

            // finally delete ourself
            OsLog.WriteDebugMessage("delete ourselves: " + OsCfg.GetApp(""));
            // OsCfg.GetApp("") is the same call ProcessLog uses for the executable that
            // DeleteOnExitStart copies. Here it is handed to DeleteInUse only after every listed
            // item has been tried.
            OsFile.DeleteInUse(OsCfg.GetApp(""), 3);
        }
        #endregion
        #region Private

        /// <summary>
        /// Fills _actions from the install log one line at a time. Each line is offered to the
        /// matchers in the order below, and the first one that accepts it ends the chain; a line no
        /// matcher takes is logged and ignored. RegDb and SharedIgnored may consume following lines
        /// by advancing idx. On success they leave idx on the last line they used, so the loop's
        /// idx++ moves to the next record. An absent or unreadable log gives a MissingFile error.
        /// </summary>
        private WizardData.WizardError Parse()
		{
            UpdateProgress(1, 1);

            // open the install log file
            if (!OsFile.Exists(_installLog))
            {
                OsLog.WriteMessage("missing install log: " + _installLog);
                return new WizardData.WizardError(WizardData.WizardError.Codes.MissingFile,
                    Strings.Error_InstallFile, "install.log", "", "");
            }

            // read all of the lines
            string[] lines = OsFile.ReadLines(_installLog);
            if (lines == null)
            {
                return new WizardData.WizardError(WizardData.WizardError.Codes.MissingFile,
                    Strings.Error_InstallFile, "install.log", "", "");
            }
            // _actions is static, so actions from any earlier ProcessLog call are dropped here.
            _actions.Clear();

            // parse the lines
            for (int idx = 0; idx < lines.Length; idx++)
            {
                // Shell Link and File Copy lines both become FileCopy, so links are deleted along
                // with copied files. Execute path and Execute Program both become ExecutePath.
                // InUse Check lines go through PathDescAction because they carry a description
                // after the path. A File Copy line right after a Shared DLL counter ignored line
                // is consumed by SharedIgnored when it handles that header, so the loop never
                // offers it here.
                if (PathAction(lines[idx], "mdir", "Made Dir: ", ActionType.MadeDir)
                    || PathAction(lines[idx], "copy", "File Copy: ", ActionType.FileCopy)
                    || PathAction(lines[idx], "over", "File Overwrite: ", ActionType.FileOver)
                    || PathAction(lines[idx], "shel", "Shell Link: ", ActionType.FileCopy)
                    || PathAction(lines[idx], "exep", "Execute path: ", ActionType.ExecutePath)
                    || PathAction(lines[idx], "exeP", "Execute Program: ", ActionType.ExecutePath)
                    || PathDescAction(lines[idx], "inuC", "InUse Check: ", ActionType.InUseCheck)
                    || PathAction(lines[idx], "iIgA", "InUse Ignore App: ", ActionType.InUseIgnoreApp)
                    || PathAction(lines[idx], "iIgF", "InUse Ignore File: ", ActionType.InUseIgnoreFile)
                    || PathAction(lines[idx], "iIDA", "InUse Ignore Dir Apps: ", ActionType.InUseIgnoreDirApps)
                    || PathAction(lines[idx], "iIDF", "InUse Ignore Dir Files: ", ActionType.InUseIgnoreDirFiles)
                    || RegDb(ref idx, lines)
                    || SharedIgnored(ref idx, lines)
                    )
                {
                }
                else
                {
                    OsLog.WriteDebugMessage("skip: " + lines[idx]);
                }
            }

            return null;
        }

        // based on the file actions in the log 
        private void ProcessFilesToDelete()
        {
            List<string> paths = new List<string>();
            _filesReboot.Clear();
            _filesExit.Clear();
            _filesDeleted.Clear();

            // look for non-duplicate files to delete
            string system32 = OsFile.PathSet(OsCfg.GetSpecialFolder(Environment.SpecialFolder.System)).ToUpperInvariant();
            string sysWow64 = system32.Replace("SYSTEM32", "SYSWOW64");
            foreach (Action action in InstallLog._actions)
            {
                if (action.Type == ActionType.FileCopy)
                {
                    // PathPc is the logged path after FixPath has mapped it for this machine's
                    // bitness and the log's bitness.
                    string file = action.PathPc;
                    string path = OsFile.PathBase(file, true).ToUpperInvariant();

                    // never delete files in the system folders
                    if (path == system32 || path == sysWow64)
                    {
                        OsLog.WriteDebugMessage("skip system32 file: " + file);
                    }
                    else if (IsInList(file, paths) < 0)
                    {
                        OsLog.WriteDebugMessage("keep file in list: " + file);
                        paths.Add(file);
                    }
                    else
                    {
                        OsLog.WriteDebugMessage("skip duplicate file: " + file);
                    }
                }
            }

            // keep the install log for deletion later
            paths.Add(_installLog);

            // make a list of loaded assemblies so we can check that list later
            List<string> loaded = new List<string>();
            // Paths of the assemblies loaded in this process, including its own, mark files that
            // cannot go while it runs. A failed delete of one of these is deferred to _filesExit
            // rather than to reboot.
            loaded.Add(Assembly.GetExecutingAssembly().Location);
            OsLog.WriteDebugMessage("us:        " + Assembly.GetExecutingAssembly().Location);
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                loaded.Add(assembly.Location);
                OsLog.WriteDebugMessage("   loaded: " + assembly.Location);
            }

            // delete the files, it will work for some and take longer for others
            int cnt = 1;
            // The install log, appended last, is tried after every logged file. cnt runs from 1 to
            // paths.Count and gives the within-stage progress.
            foreach (string path in paths)
            {
                UpdateProgress(cnt++, paths.Count);
                if (!OsFile.Exists(path))
                {
                    OsLog.WriteDebugMessage("file already deleted: " + path);
                    continue;
                }

                string logMsg = "delete file: " + path;
                if(_isLogOnly)
                {
                    // only check that the file could be deleted
                    OsLog.WriteDebugMessageAlways(_logLabel + logMsg, 0, false);
                    try
                    {
                        // FileShare.None makes the open fail while any other handle is open, which
                        // serves as the test of whether a real delete would succeed.
                        using (FileStream file = File.Open(path, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                        {
                            file.Close();
                        }
                        _filesDeleted.Add(path);
                        continue;
                    }
                    catch
                    {
                        // file is in use, fall through
                    }
                }
                else
                {
                    OsLog.WriteDebugMessage(logMsg);
                    // A false result from OsFile.Delete is treated as "in use", and the path falls
                    // through to the exit-or-reboot sorting below.
                    if (OsFile.Delete(path, null))
                    {
                        continue;
                    }
                    // fall through to add to items to delete on reboot or exit
                }

                // unwiz.exe is currently running, delete it last
                if (IsInList(path, loaded) >= 0)
                {
                    // The match is by full path, ignoring case, against the Assembly.Location
                    // values collected above.
                    OsLog.WriteDebugMessage("file in use by us: " + path);
                    _filesExit.Add(path);
                }
                else
                {
                    OsLog.WriteDebugMessage("file in use, not by us: " + path);
                    _filesReboot.Add(path);
                }
            }
        }

        /// <summary>
        /// Deletes the directories from MadeDir actions, visiting them in reverse log order so a
        /// folder made after its parent is handled first and the parent sees the outcome. An empty
        /// folder is deleted now, or queued for reboot if the delete fails. A non-empty folder is
        /// queued only when every file in it is already in _filesReboot or _filesExit and every
        /// subfolder in _dirsReboot or _dirsExit. It goes to reboot if any child does, and to exit
        /// otherwise; anything else stays in place.
        /// </summary>
        private void ProcessDirsToDelete()
        {
            List<string> paths = new List<string>();
            _dirsReboot.Clear();
            _dirsExit.Clear();

            // look for non-duplicate files to delete
            foreach (Action action in InstallLog._actions)
            {
                if (action.Type == ActionType.MadeDir)
                {
                    string dir = action.PathPc;
                    if (IsInList(dir, paths) < 0)
                    {
                        OsLog.WriteDebugMessage("keep file in list: " + dir);
                        paths.Add(dir);
                    }
                    else
                    {
                        OsLog.WriteDebugMessage("skip duplicate dir: " + dir);
                    }
                }
            }

            // delete the folders, it will work after some files are deleted
            List<string> deleted = new List<string>();
            // deleted collects the folders treated as removed in log-only mode, so a parent
            // visited later can leave them out of its children.
            int cnt = 1;
            // For a log that has Made Dir C:\A and then Made Dir C:\A\B, B is visited first. By
            // the time A is checked, B has been deleted, queued or left, and A's subfolder check
            // below sees that result.
            for (int idx = paths.Count - 1; idx >= 0; idx--)
            {
                UpdateProgress(cnt++, paths.Count);
                string dir = paths[idx];

                // check if it already exists
                if (!OsFile.DirectoryExists(dir))
                {
                    OsLog.WriteDebugMessage("direcory file already deleted: " + dir);
                    continue;
                }

                // all empty folders should be deleted already, if not then they
                // need to wait until the end
                List<string> files;
                List<string> dirs;
                try
                {
                    // GetFiles and GetDirectories return paths built from dir, so they can be
                    // compared with the full paths held in the reboot and exit lists.
                    files = new List<string>(Directory.GetFiles(dir));
                    dirs = new List<string>(Directory.GetDirectories(dir));
                }
                catch (Exception ex)
                {
                    // A folder that cannot be listed is skipped and never queued.
                    OsLog.WriteMessage("unable to get list of files and dir for: " + dir + "\r\nException: " + ex.Message);
                    continue;
                }

                // Nothing was really removed in log-only mode, so files recorded in _filesDeleted
                // and folders in deleted are taken out of the listings. That shows what the folder
                // would hold after a real run.
                if (_isLogOnly)
                {
                    // ignore the files and folders that would have been deleted
                    for (int i = 0; i < _filesDeleted.Count; i++)
                    {
                        int ignore = IsInList(_filesDeleted[i], files);
                        if (ignore >= 0)
                        {
                            files.RemoveAt(ignore);
                        }
                    }

                    for (int i = 0; i < deleted.Count; i++)
                    {
                        int ignore = IsInList(deleted[i], dirs);
                        if (ignore >= 0)
                        {
                            dirs.RemoveAt(ignore);
                        }
                    }
                }

                // Reached when the folder is empty, or would be empty in log-only mode.
                if (files.Count <= 0 && dirs.Count <= 0)
                {
                    // folder is/will be empty, try to delete it
                    string logMsg = "delete dir: " + dir;
                    if (_isLogOnly)
                    {
                        OsLog.WriteDebugMessageAlways(_logLabel + logMsg, 0, false);
                        deleted.Add(dir);
                    }
                    else
                    {
                        OsLog.WriteDebugMessage(logMsg);
                        // An empty folder whose delete fails is queued for reboot, not for exit.
                        if (OsFile.DeleteDirectory(dir, false))
                        {
                            continue;
                        }

                        OsLog.WriteDebugMessage("dir in use: " + dir);
                        _dirsReboot.Add(dir);
                    }
                    // In log-only mode an empty folder is only logged and added to deleted; it is
                    // never queued.
                    continue;
                }

                // folder not empty, but maybe it will be empty soon
                // count how many children are being deleted with a reboot or at exit
                int countReboot = 0;
                // These counters carry on from the file loop into the subfolder loop, so the
                // second check compares their sum with all children. Example: 2 files, one in
                // _filesReboot and one in _filesExit, plus 1 subfolder in _dirsExit give 1 + 2 = 3
                // = 2 + 1. Since countReboot is 1, the folder goes to _dirsReboot.
                int countExit = 0;

                // count the number of files that will be deleted at reboot or at exit
                foreach (string file in files)
                {
                    if (IsInList(file, _filesReboot) >= 0)
                    {
                        countReboot++;
                    }
                    else if (IsInList(file, _filesExit) >= 0)
                    {
                        countExit++;
                    }
                    else
                    {
                        OsLog.WriteDebugMessage("dir will never be empty: '" + dir + "' because of file: " + file);
                    }
                }
                // Any file that is not pending in either list keeps the folder non-empty, so the
                // folder is left without looking at its subfolders.
                if (countReboot + countExit != files.Count)
                {
                    OsLog.WriteDebugMessage("dir won't be deleted: " + dir);
                    continue;
                }

                // the 'files' might be deleted, check if the folders will be deleted too
                foreach (string sub in dirs)
                {
                    if (IsInList(sub, _dirsReboot) >= 0)
                    {
                        countReboot++;
                    }
                    else if (IsInList(sub, _dirsExit) >= 0)
                    {
                        countExit++;
                    }
                    else
                    {
                        OsLog.WriteDebugMessage("dir will not be empty later: '" + sub + "' because of dir: " + sub);
                    }
                }
                if(countReboot + countExit != files.Count + dirs.Count)
                {
                    OsLog.WriteDebugMessage("dir won't be deleted: " + dir);
                    continue;
                }

                // assume it is all or none
                if (countReboot > 0)
                {
                    // One child waiting for reboot means the folder cannot be empty before then.
                    // Only when every pending child waits for exit is the folder added to
                    // _dirsExit.
                    OsLog.WriteDebugMessage("dir deleted on reboot: " + dir);
                    _dirsReboot.Add(dir);
                }
                else
                {
                    OsLog.WriteDebugMessage("dir deleted when we exit: " + dir);
                    _dirsExit.Add(dir);
                }
            }
        }

        /// <summary>
        /// Puts the registry values recorded by RegDb actions back to their state before
        /// installation. Actions are scanned newest first and merged by root\key\name, ignoring
        /// case. Each older record for the same value overwrites the pending result, so the oldest
        /// record's Old value wins, and an empty Old means delete. The pending writes and deletes
        /// are then applied, and finally the touched keys under the Uninstall path are deleted if
        /// they are empty.
        /// </summary>
        private void ProcessRegistry()
        {
            // paths, keys, subKeys, names and values are parallel lists sharing one index;
            // emptySubKeys, emptyKeys and emptyRegKeys form a second parallel set.
            List<string> paths = new List<string>();
            List<int> keys = new List<int>();
            List<string> subKeys = new List<string>();
            List<string> names = new List<string>();
            List<string> values = new List<string>();
            List<string> emptySubKeys = new List<string>();
            List<int> emptyKeys = new List<int>();
            List<string> emptyRegKeys = new List<string>();

            // for each register action (in reverse order) which is what we want
            for (int idx = _actions.Count - 1; idx >= 0; idx--)
            {
                Action action = _actions[idx];
                if (action.Type != ActionType.RegDb)
                {
                    continue;
                }

                string strKey = action.RegRoot + "\\" + action.RegKey + "\\" + action.RegName;
                int iRoot;

                // see if key root is valid
                if (!int.TryParse(action.RegRoot, out iRoot) || iRoot < 0 || iRoot > 3)
                {
                    // Only roots that parse to 0 through 3 are accepted, since the number is cast
                    // to OsReg.Key below. Any other record is logged and dropped.
                    OsLog.WriteMessage("invalid reg root: " + strKey);
                    continue;
                }

                // if we deleted something, even to add something, we need to verify it is empty afterwards
                if (action.RegKey.ToUpperInvariant().Contains("Microsoft\\Windows\\CurrentVersion\\Uninstall".ToUpperInvariant()))
                {
                    // Only keys whose path contains the Uninstall path, compared without case, are
                    // queued for delete-if-empty, once each. Other keys stay even if they end up
                    // empty.
                    string strKeyEmpty = action.RegRoot + "\\" + action.RegKey;

                    if (IsInList(strKeyEmpty, emptySubKeys) < 0)
                    {
                        OsLog.WriteDebugMessage("key to delete if empty: " + strKeyEmpty);
                        emptySubKeys.Add(strKeyEmpty);
                        emptyKeys.Add(iRoot);
                        emptyRegKeys.Add(action.RegKey);
                    }
                }

                // see if we need to write or delete this value
                int found = IsInList(strKey, paths);
                // Example: the log records value V first with Old 1 and later with Old 2. Scanning
                // backward, the later record adds V with 2, then the earlier one replaces it with
                // 1, which is what gets written back. Had the earlier Old been empty, V would be
                // deleted instead.
                if (found >= 0)
                {
                    if (!string.IsNullOrEmpty(action.RegOld))
                    {
                        values[found] = action.RegOld;
                        OsLog.WriteDebugMessage("chng reg in list (upd): " + strKey);
                    }
                    else
                    {
                        values[found] = null;
                        OsLog.WriteDebugMessage("chng reg in list (del): " + strKey);
                    }
                }
                else
                {
                    paths.Add(strKey);
                    keys.Add(iRoot);
                    subKeys.Add(action.RegKey);
                    names.Add(action.RegName);

                    if (!string.IsNullOrEmpty(action.RegOld))
                    {
                        values.Add(action.RegOld);
                        OsLog.WriteDebugMessage("keep reg in list (upd): " + strKey);
                    }
                    else
                    {
                        values.Add(null);
                        OsLog.WriteDebugMessage("keep reg in list (del): " + strKey);
                    }
                }
            }

            OsReg reg = new OsReg();
            int cnt = 1;
            for (int idx = 0; idx < paths.Count; idx++)
            {
                UpdateProgress(cnt++, paths.Count);
                // The last argument is !_is64bitLog, the same flag this class passes to OsReg
                // elsewhere. When the key cannot be opened the value is skipped, so nothing is
                // written for it.
                if (!reg.Open((OsReg.Key)keys[idx], subKeys[idx], true, !_is64bitLog))
                {
                    OsLog.WriteDebugMessage("Key does not exist: " + paths[idx]);
                    continue;
                }

                string logMsg;
                // null marks a delete; an empty Old was turned into null above, so no empty string
                // is stored.
                if (values[idx] == null)
                {
                    logMsg = "delete registry: " + paths[idx];
                    if (_isLogOnly)
                    {
                        OsLog.WriteDebugMessageAlways(_logLabel + logMsg, 0, false);
                    }
                    else
                    {
                        OsLog.WriteDebugMessage(logMsg);
                        reg.DeleteValue(names[idx]);
                    }
                    reg.Close();
                    continue;
                }

                logMsg = "update registry: " + paths[idx] + " - " + values[idx];
                if(_isLogOnly)
                {
                    OsLog.WriteDebugMessageAlways(_logLabel + logMsg, 0, false);
                }
                else
                {
                    OsLog.WriteDebugMessage(logMsg);
                    // need to always write for typeless registry keys
                    reg.UpdateValue(names[idx], values[idx]);
                }
                reg.Close();
            }

            // after actions to restore old state, try to delete the emptied registry keys
            for (int idx = 0; idx < emptySubKeys.Count; idx++)
            {
                // Keys are handled only after every value has been restored or deleted, so
                // DeleteKeyIfEmpty sees their final contents.
                string strKey = "delete registry key: " + emptySubKeys[idx];
                if(_isLogOnly)
                {
                    OsLog.WriteDebugMessageAlways(_logLabel + strKey, 0, false);
                }
                else
                {
                    OsLog.WriteDebugMessage(strKey);
                    OsReg.DeleteKeyIfEmpty((OsReg.Key)emptyKeys[idx], emptyRegKeys[idx], !_is64bitLog);
                }
            }
        }

        /// <summary>
        /// Gathers InUseCheck paths and four ignore lists from the actions, upper-cased and without
        /// duplicates, and has a SetupHelper check the paths. It then reads the helper's results
        /// InUse0, InUse1 and so on until one has no File value. The first result not excused by an
        /// ignore list or by an app ending in \EXPLORER.EXE returns an InUse error with the check's
        /// description and, when present, the Title value. If no result remains, it returns null.
        /// </summary>
        private WizardData.WizardError CheckInUse()
        {
            SetupHelper helper = new SetupHelper();

            // get the list of paths we should check
            List<string> paths = new List<string>();
            List<string> pathsDesc = new List<string>();

            // get the list of ignore apps
            List<string> ignoreApp = new List<string>();
            List<string> ignoreFile = new List<string>();
            List<string> ignoreStartApp = new List<string>();
            List<string> ignoreStartFile = new List<string>();

            int pathsCnt = 0;
            List<string> pathsXml = new List<string>();

            foreach (Action action in _actions)
            {
                // Normalizing and upper-casing make the Contains checks here, and the comparisons
                // below, ignore case. The helper gets the normalized path in its original case.
                string pathLog = OsFile.PathNormalize(action.PathLog);
                string path = pathLog.ToUpperInvariant();

                if (action.Type == ActionType.InUseIgnoreApp)
                {
                    if (!ignoreApp.Contains(path))
                    {
                        ignoreApp.Add(path);
                    }
                }
                else if (action.Type == ActionType.InUseIgnoreFile)
                {
                    if (!ignoreFile.Contains(path))
                    {
                        ignoreFile.Add(path);
                    }
                }
                else if (action.Type == ActionType.InUseIgnoreDirApps)
                {
                    if (!ignoreStartApp.Contains(path))
                    {
                        ignoreStartApp.Add(path);
                    }
                }
                else if (action.Type == ActionType.InUseIgnoreDirFiles)
                {
                    if (!ignoreStartFile.Contains(path))
                    {
                        ignoreStartFile.Add(path);
                    }
                }
                else if (action.Type == ActionType.InUseCheck)
                {
                    if (!paths.Contains(path))
                    {
                        paths.Add(path);
                        pathsDesc.Add(action.Description);
                        // Each element is named by its index, so the second check path becomes a
                        // path1 element wrapping the path in CDATA.
                        pathsXml.Add(string.Format("<path{0}><![CDATA[{1}]]></path{0}>", pathsCnt, pathLog));
                        pathsCnt++;
                    }
                }
            }

            if (paths.Count < 1)
            {
                OsLog.WriteDebugMessage("no in-use checks to do");
                return null;
            }

            // check the list if files are currently in use
            WizardData.WizardError wizex = helper.Run(false, "__DOIT__ checkinuse \"$HELPERXML$\"", pathsXml);
            // A helper failure is returned unchanged and stops the uninstall just as a file in use
            // would.
            if (wizex != null)
            {
                OsLog.WriteMessage("no helper info: " + wizex.Code.ToString());
                return wizex;
            }

            // parse the results
            int idx = 0;
            // Results are read by consecutive keys starting at InUse0, and the first key without a
            // File value ends the loop.
            for (; ; idx++)
            {
                string key = "InUse" + idx.ToString();
                string pathInUse = helper.GetItemValue(SetupHelper.Section.InUse, key, "File");
                if (pathInUse == null)
                {
                    break;
                }
                string pathInUseUpper = pathInUse.ToUpperInvariant();

                // Ignore-file entries must equal the upper-cased in-use path; ignore-dir entries
                // only need to be a prefix. An entry C:\PROD\LOGS therefore excuses
                // C:\PROD\LOGS\A.TXT.
                if (CheckInUseMatch(pathInUseUpper, ignoreFile) || CheckInUseStartsWith(pathInUseUpper, ignoreStartFile))
                {
                    OsLog.WriteDebugMessage("skipping file: " + pathInUse);
                    continue;
                }

                string app = helper.GetItemValue(SetupHelper.Section.InUse, key, "App");
                string appUpper;

                // app should never be empty, but if it is, it is reported as in-use
                if (string.IsNullOrEmpty(app))
                {
                    // With no App value the app ignore lists cannot apply, so the path is reported
                    // as in use.
                    OsLog.WriteMessage("no app given for: " + pathInUse);
                }
                else
                {
                    appUpper = app.ToUpperInvariant();

                    // if explorer is in use, always allow us to continue
                    if (appUpper.EndsWith("\\EXPLORER.EXE"))
                    {
                        OsLog.WriteDebugMessage("skipping explorer: " + app);
                        continue;
                    }

                    // see if the app is on the ignore list
                    if (CheckInUseMatch(appUpper, ignoreApp) || CheckInUseStartsWith(appUpper, ignoreStartApp))
                    {
                        OsLog.WriteDebugMessage("skipping app: " + app);
                        continue;
                    }
                }

                // find description of path that was checked
                int irow = 0;
                // irow takes the first check path that prefixes the in-use path, so a file found
                // inside a checked directory is reported under that directory's description. With
                // no match it stays 0, the first check path.
                for (int ptho = 0; ptho < paths.Count; ptho++)
                {
                    // for paths that end in directories we need to also check base paths
                    if (pathInUseUpper.StartsWith(paths[ptho]))
                    {
                        irow = ptho;
                        break;
                    }
                }

                // output
                string title = helper.GetItemValue(SetupHelper.Section.InUse, key, "Title");
                // Only the first reportable result is used, since both branches below return.
                OsLog.WriteDebugMessageAlways("'" + pathsDesc[irow] + "' is in-use by '" + title + "': " + paths[irow], 0, false);
                if (string.IsNullOrEmpty(title))
                {
                    return new WizardData.WizardError(WizardData.WizardError.Codes.InUse, Strings.Error_UninstallInUseRetryNoApp, pathsDesc[irow], "", "");
                }

                // modify the dialog to tell them we should stop the app
                return new WizardData.WizardError(WizardData.WizardError.Codes.InUse,
                    Strings.Error_UninstallInUseRetry, pathsDesc[irow], title, "");
            }

            OsLog.WriteDebugMessage("found nothing in-use, or anythign we care about");
            return null;
        }

        /// <summary>
        /// Plain string equality; the callers pass upper-cased text on both sides, so case plays no
        /// part.
        /// </summary>
        private bool CheckInUseMatch(string fileOrPath, List<string> list)
        {
            foreach(string p in list)
            {
                if (fileOrPath == p)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Prefix test on the text alone, so an entry C:\APP also matches C:\APPDATA\X.
        /// </summary>
        private bool CheckInUseStartsWith(string fileOrPath, List<string> list)
        {
            foreach (string p in list)
            {
                if (fileOrPath.StartsWith(p))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Runs each distinct ExecutePath command from the log, in log order, and waits for each
        /// one to exit. Duplicates are dropped by exact, case-sensitive text. The text up to and
        /// including the first .exe, found ignoring case, is the program path after FixPath, and
        /// what follows one separating character becomes the arguments. Exit codes RebootRequired
        /// and ModifyNeeded set needReboot. Every other outcome, including a failed start, is
        /// logged and the loop goes on. In log-only mode the commands are only logged.
        /// </summary>
        private void RunPrograms(ref bool needReboot)
        {
            List<string> programs = new List<string>();

            // check the programs we might want to execute
            foreach (Action action in _actions)
            {
                if (action.Type == ActionType.ExecutePath)
                {
                    if (programs.Contains(action.PathLog))
                    {
                        OsLog.WriteDebugMessage("skipping program: " + action.PathLog);
                    }
                    else
                    {
                        programs.Add(action.PathLog);
                    }
                }
            }

            int cnt = 1;
            foreach (string program in programs)
            {
                UpdateProgress(cnt++, programs.Count);

                // look for a program
                int extension = program.ToUpperInvariant().IndexOf(".EXE");
                if (extension < 0)
                {
                    OsLog.WriteMessage("invalid exe: " + program);
                    continue;
                }
                extension += 4; // include ".exe"

                string path = FixPath(program.Substring(0, extension));
                // A command that ends right at .exe gets empty arguments.
                string arguments = program.Length > extension ? program.Substring(extension + 1) : "";

                string logMsg = "program: '" + path + "' " + arguments;
                if(_isLogOnly)
                {
                    OsLog.WriteDebugMessageAlways(_logLabel + logMsg, 0, false);
                    continue;
                }
                OsLog.WriteDebugMessage(logMsg);

                // execute it
                Process pexec = new Process();
                pexec.StartInfo = new ProcessStartInfo(path, arguments);

                try
                {
                    if (pexec.Start() == false)
                    {
                        OsLog.WriteMessage("   ***could not start app");
                        continue;
                    }
                    pexec.WaitForExit();
                    int exitCode = pexec.ExitCode;

                    // unknown return codes are unexpected errors which means we should continue
                    WizardData.WizardError.Codes exitCodeEnum;
                    // Enum.IsDefined guards the cast, so any exit code not declared in Codes is
                    // handled as Unexpected.
                    if (!Enum.IsDefined(typeof(WizardData.WizardError.Codes), exitCode))
                    {
                        exitCodeEnum = WizardData.WizardError.Codes.Unexpected;
                        OsLog.WriteDebugMessage("   exe exit code not known: " + exitCode.ToString());
                    }
                    else
                    {
                        exitCodeEnum = (WizardData.WizardError.Codes)exitCode;
                    }

                    // determine what to do based on the error code
                    switch (exitCodeEnum)
                    {
                        // success
                        case WizardData.WizardError.Codes.Success:
                            OsLog.WriteDebugMessage("   exe completed");
                            break;

                        // reboot required
                        case WizardData.WizardError.Codes.RebootRequired:
                        case WizardData.WizardError.Codes.ModifyNeeded:
                            OsLog.WriteMessage("   exe needs a reboot: " + exitCode.ToString());
                            needReboot = true;
                            break;

                        // other errors (should continue in every case at this point)
                        case WizardData.WizardError.Codes.Unexpected:
                        default:
                            OsLog.WriteMessage("   exe return error: " + exitCode.ToString());
                            break;
                    }
                }
                catch (Exception ex)
                {
                    OsLog.WriteMessage("   ***exception starting exe " + ex.Message);
                    continue;
                }
            }
        }

        /// <summary>
        /// A registry record is four lines in the order Key, Val, Name and Root, followed by an
        /// optional Old line. If a required line is missing, idx is moved back one line and the
        /// method fails, and the caller then logs the line as skipped. A line past the end of the
        /// log counts as missing.
        /// </summary>
        private bool RegDb(ref int idx, string[] lines)
        {
            string kexpect = "RegDB Key: ";
            if (!lines[idx].StartsWith(kexpect))
            {
                return false;
            }
            // Each field is the text after its tag, neither trimmed nor unquoted.
            string regK = lines[idx].Substring(kexpect.Length);

            string logMsg = "regK: " + lines[idx];
            if(_isLogOnly)
            {
                OsLog.WriteDebugMessageAlways(_logLabel + logMsg, 0, false);
            }
            else
            {
                OsLog.WriteDebugMessage(logMsg);
            }

            idx++; // next line

            string vexpect = "RegDB Val: ";
            if (idx >= lines.Length || !lines[idx].StartsWith(vexpect))
            {
                OsLog.WriteMessage("missing '" + vexpect + "' at line: " + idx.ToString());
                idx--; // wrong area
                return false;
            }
            string regV = lines[idx].Substring(vexpect.Length);

            logMsg = "regV: " + lines[idx];
            if(_isLogOnly)
            {
                OsLog.WriteDebugMessageAlways(_logLabel + logMsg, 0, false);
            }
            else
            {
                OsLog.WriteDebugMessage(logMsg);
            }

            idx++; // next line

            string nexpect = "RegDB Name: ";
            if (idx >= lines.Length || !lines[idx].StartsWith(nexpect))
            {
                OsLog.WriteMessage("missing '" + nexpect + "' at line: " + idx.ToString());
                idx--; // wrong area
                return false;
            }
            string regN = lines[idx].Substring(nexpect.Length);

            logMsg = "regN: " + lines[idx];
            if(_isLogOnly)
            {
                OsLog.WriteDebugMessageAlways(_logLabel + logMsg, 0, false);
            }
            else
            {
                OsLog.WriteDebugMessage(logMsg);
            }

            idx++; // next line

            string root = "RegDB Root: ";
            if (idx >= lines.Length || !lines[idx].StartsWith(root))
            {
                OsLog.WriteMessage("missing '" + root + "' at line: " + idx.ToString());
                idx--; // wrong area
                return false;
            }
            string regR = lines[idx].Substring(root.Length);

            logMsg = "regR: " + lines[idx];
            if(_isLogOnly)
            {
                OsLog.WriteDebugMessageAlways(_logLabel + logMsg, 0, false);
            }
            else
            {
                OsLog.WriteDebugMessage(logMsg);
            }

            idx++; // next line

            string oexpect = "RegDB Old: ";
            string regO;
            if (idx >= lines.Length || !lines[idx].StartsWith(oexpect))
            {
                // old value is optional
                regO = "";
                // Without an Old line, idx steps back onto the Root line, so the caller's idx++
                // lands on the line that was not Old and parses it normally.
                idx--; // wrong area
            }
            else
            {
                regO = lines[idx].Substring(oexpect.Length);

                logMsg = "regO: " + lines[idx];
                if(_isLogOnly)
                {
                    OsLog.WriteDebugMessageAlways(_logLabel + logMsg, 0, false);
                }
                else
                {
                    OsLog.WriteDebugMessage(logMsg);
                }
            }

            // An empty RegOld, from a missing Old line, makes ProcessRegistry delete the value
            // when this is the oldest record for it.
            _actions.Add(new Action(ActionType.RegDb, regR, regK, regN, regV, regO));
            return true;
        }

        /// <summary>
        /// Reconciles the SharedDLLs reference counts with the log. Each FileCopy or FileOver
        /// action whose PathLog names a shared file adds one to that file's log count and is set to
        /// None, so it is not deleted directly. Non-shared FileOver actions are set to None as
        /// well. SharedFilesUpdate then lowers each count, and where the log count reaches the
        /// registry count it removes the value and turns the matching action back into FileCopy.
        /// Nothing changes when the key is missing or holds no DWORD values.
        /// </summary>
        private void SharedFilesProcess()
        {
            OsReg osreg = SharedFilesGet();

            // shared dll counter
#region // sharedDLLs reference count stuff
            if (osreg == null || _filesShared.Count < 1)
            {
                if (osreg != null)
                {
                    osreg.Close();
                }
                return;
            }
            // count up the number of logged files that are shared
            foreach (Action action in _actions)
            {
                if (action.Type != ActionType.FileCopy && action.Type != ActionType.FileOver)
                {
                    continue;
                }

                // SharedDLLs names are compared with the unmapped log path, ignoring case.
                int idx = IsInList(action.PathLog, _filesShared);
                if (idx >= 0)
                {
                    _countLog[idx]++;
                    action.Type = ActionType.None;
                }
                else if (action.Type == ActionType.FileOver)
                {
                    // remove the later counted overwrite items since we never backup these files
                    action.Type = ActionType.None;
                }
            }

            // write out the registry changes
            SharedFilesUpdate(ref osreg);
#endregion
        }

        /// <summary>
        /// Hands the exit lists to a temporary copy of this program. If that copy cannot be
        /// started, the same entries are appended to the reboot lists that DeleteOnReboot processes
        /// next.
        /// </summary>
        private void DeleteOnExit()
        {
            if (_filesExit.Count <= 0 && _dirsExit.Count <= 0)
            {
                OsLog.WriteDebugMessage("nothing to delete on exit");
                return;
            }
            UpdateProgress(1, 1);

            // if starting our deletion app failed, then delete on reboot
            if (!DeleteOnExitStart())
            {
                _filesReboot.AddRange(_filesExit);
                _dirsReboot.AddRange(_dirsExit);
            }
        }

        /// <summary>
        /// Writes the exit files, a blank line and the exit directories to a UTF-8 list. It then
        /// copies the running executable to a temp name ending in .exe and starts it, without
        /// waiting, with -de, this process id and the quoted list path. Both temp names come from
        /// one GetTempFileName result, so X.tmp gives X.tmp.exe and X.tmp.txt. Any failure removes
        /// what was created and returns false. In log-only mode the entries are only logged, and
        /// true is returned without writing, copying or starting anything.
        /// </summary>
        private bool DeleteOnExitStart()
        {
            int processId;
            string appExit;
            string appList;

            if (string.IsNullOrEmpty(_ourApp))
            {
                OsLog.WriteMessage("do not know who we are");
                return false;
            }

            try
            {
                processId = Process.GetCurrentProcess().Id;
                string tempFile = Path.GetTempFileName();
                appExit = tempFile + ".exe";
                appList = tempFile + ".txt";
                // GetTempFileName creates an empty file to reserve the name. Only the name is
                // needed, so that file is deleted and the two derived names are used instead.
                OsFile.Delete(tempFile, null);
            }
            catch (Exception ex)
            {
                OsLog.WriteMessage("unable to get temp path or file or process id: " + ex.Message);
                return false;
            }

            // there could be files, then a blank line, then directories
            string[] lines = new string[_filesExit.Count + _dirsExit.Count + 1];

            // create the list of files and directories, files first
            int idx = 0;
            // The array holds both counts plus one for the separator. The blank line marks where
            // the files end, the same rule DeleteOnExit(int, string) applies when reading the
            // list.
            for (int i = 0; i < _filesExit.Count; i++)
            {
                string logMsg = "delete file on exit: " + _filesExit[i];
                if(_isLogOnly)
                {
                    OsLog.WriteDebugMessageAlways(_logLabel + logMsg, 0, false);
                }
                else
                {
                    OsLog.WriteDebugMessage(logMsg);
                    lines[idx] = _filesExit[i];
                }
                idx++;
            }

            // blank line to separate files and directories
            lines[idx++] = "";

            // directories
            for (int i = 0; i < _dirsExit.Count; i++)
            {
                string logMsg = "delete directory on exit: " + _dirsExit[i];
                if(_isLogOnly)
                {
                    OsLog.WriteDebugMessageAlways(_logLabel + logMsg, 0, false);
                }
                else
                {
                    OsLog.WriteDebugMessage(logMsg);
                    lines[idx] = _dirsExit[i];
                }
                idx++;
            }

            if (_isLogOnly)
            {
                return true;
            }

            if (!OsFile.WriteLines(appList, lines, Encoding.UTF8, true, true, 500))
            {
                OsLog.WriteMessage("unable to create xml file");
                return false;
            }

            // The list is written before the copy, so a failed copy also removes the list.
            if (!OsFile.Copy(_ourApp, appExit, true, false))
            {
                OsLog.WriteMessage("unable to copy ourselves");
                OsFile.Delete(appList, null);
                return false;
            }

            // Example: for process 1234 and list X.tmp.txt the arguments are -de 1234 "X.tmp.txt".
            string logStr = "-de " + processId.ToString() + " \"" + appList + "\"";

            // execute it
            Process pexec = new Process();
            pexec.StartInfo = new ProcessStartInfo(appExit, logStr);
            OsLog.WriteDebugMessage("   execute: " + appExit + " " + logStr);

            try
            {
                if (pexec.Start() == false)
                {
                    OsLog.WriteMessage("   ***could not start app");
                    OsFile.Delete(appExit, null);
                    OsFile.Delete(appList, null);
                    return false;
                }
            }
            catch (Exception ex)
            {
                OsLog.WriteMessage("   ***exception starting app " + ex.Message);
                OsFile.Delete(appExit, null);
                OsFile.Delete(appList, null);
                return false;
            }
            // true only means the copy started; its deletions happen after this process exits.
            return true;
        }

        /// <summary>
        /// Registers every reboot file and then every reboot directory with OsFile.DeleteOnReboot,
        /// so directories come after their contents. needReboot is set whenever either list is
        /// non-empty, even in log-only mode, where nothing is registered.
        /// </summary>
        private void DeleteOnReboot(ref bool needReboot)
        {
            if (_filesReboot.Count <= 0 && _dirsReboot.Count <= 0)
            {
                OsLog.WriteDebugMessage("nothing to delete on reboot");
                return;
            }
            needReboot = true;

            // need to delete the folders after deleting files
            List<string> reboot = new List<string>(_filesReboot);
            reboot.AddRange(_dirsReboot);
            int cnt = 1;
            foreach (string path in reboot)
            {
                UpdateProgress(cnt++, reboot.Count);
                // cnt has already been incremented, so for the item at zero-based position p it
                // equals p + 2, and p + 2 <= files + 1 holds exactly for the file entries. With 2
                // files and 1 dir, positions 0 and 1 give cnt 2 and 3 (both "file"), and position
                // 2 gives 4 ("dir").
                string desc = ((cnt <= _filesReboot.Count + 1) ? "file" : "dir");
                string logMsg = "delete " + desc + " on reboot: " + path;
                if(_isLogOnly)
                {
                    OsLog.WriteDebugMessageAlways(_logLabel + logMsg, 0, false);
                }
                else
                {
                    OsLog.WriteDebugMessage(logMsg);
                    OsFile.DeleteOnReboot(path);
                }
            }
        }
        #endregion
        #region Helpers
        /// <summary>
        /// Static, so the static FixPath and the nested Action class can read them. ProcessLog sets
        /// the flag and Parse clears the list on each run, and all instances share both.
        /// </summary>
        private static bool _is64bitLog = false;
        private static List<Action> _actions = new List<Action>();

        /// <summary>
        /// Maps a logged path for this machine. The path changes only on a 64-bit OS with a log
        /// from a 32-bit product: system32 becomes SysWOW64, then sysnative becomes system32. The
        /// order matters, since mapping sysnative first would turn its new system32 into SysWOW64.
        /// Only the two casings shown are replaced, so C:\Windows\System32\a.dll becomes
        /// C:\Windows\SysWOW64\a.dll, but C:\WINDOWS\SYSTEM32\a.dll is unchanged.
        /// </summary>
        private static string FixPath(string path)
        {
            if (!OsCfg.IsOs64bit())
            {
                return path; // 32-bit windows
            }

            if (_is64bitLog)
            {
                return path; // 64-bit windows but log is from 64-bit product
            }

            // otherwise 64-bit windows and log is from 32-bit product

            // replace application, program files, and system paths
            path = path.Replace("system32", "SysWOW64");
            path = path.Replace("System32", "SysWOW64");
            path = path.Replace("sysnative", "system32");
            path = path.Replace("Sysnative", "System32");
            return path;
        }

        /// <summary>
        /// Splits the first argument off commandLine and returns the rest. Leading spaces are
        /// trimmed. An opening double or single quote makes the argument run to the matching
        /// closing quote, which is dropped; otherwise it runs to the next space. Example: "C:\My
        /// App\a.exe" Main program gives C:\My App\a.exe and returns " Main program", and a second
        /// call gives Main and returns " program". Null or empty input gives an empty argument and
        /// returns the input.
        /// </summary>
        private string GetArgument(string commandLine, out string argument)
        {
            bool inQuote = false;
            bool inSingle = false;

            if (string.IsNullOrEmpty(commandLine))
            {
                argument = "";
                OsLog.WriteDebugMessage("GetArgument: <" + argument + ">");
                return commandLine;
            }

            // remove leading white space
            commandLine = commandLine.TrimStart();

            // check if the first character is a "
            if (commandLine.Length > 0 && commandLine[0] == '"')
            {
                inQuote = true;
                commandLine = commandLine.Substring(1);
            }

            // check if the first character is a '
            if (commandLine.Length > 0 && commandLine[0] == '\'')
            {
                inSingle = true;
                commandLine = commandLine.Substring(1);
            }

            if (commandLine.Length <= 0)
            {
                // argument was some empty unquoted area
                argument = "";
                OsLog.WriteDebugMessage("GetArgument: <" + argument + ">");
                return commandLine;
            }

            // from the beginning, find all non-space, non-", non' characters
            int iEnd = 1;
            for (; iEnd < commandLine.Length; iEnd++)
            {
                if (!inQuote && !inSingle)
                {
                    // find the first space
                    if (commandLine[iEnd] == ' ')
                    {
                        break;
                    }
                }
                else if ((inQuote && commandLine[iEnd] == '"') ||
                    (inSingle && commandLine[iEnd] == '\''))
                {
                    // find the last " or '
                    break;
                }
            }

            // get the argument
            argument = commandLine.Substring(0, iEnd);

            // remove single or double quote for next parsing
            if (inQuote && commandLine[iEnd] == '"')
            {
                iEnd++;
            }
            else if (inSingle && commandLine[iEnd] == '\'')
            {
                iEnd++;
            }

            // remove blanks to set stage for next removeal
            commandLine = commandLine.Substring(iEnd);

            OsLog.WriteDebugMessage("GetArgument: <" + argument + ">");
            return commandLine;
        }

        /// <summary>
        /// determines if the value is in the list ignore upper/lower case
        /// </summary>
        /// <param name="value">value to find</param>
        /// <param name="list">list to search in</param>
        /// <returns>index of value, -1 is not found</returns>
        private static int IsInList(string value, List<string> list)
        {
            // String.Compare with ignoreCase true compares by the current culture; the first
            // matching index is returned.
            for (int i = 0; i < list.Count; i++)
            {
                if (String.Compare(value, list[i], true) == 0)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Accepts a line that starts with tag and takes the rest as a path. The path is trimmed,
        /// one pair of enclosing double quotes is stripped, then one pair of single quotes, and an
        /// Action of the given type is appended. debug only prefixes the log line. Example: File
        /// Copy: "C:\a b\x.dll" yields C:\a b\x.dll.
        /// </summary>
        private bool PathAction(string line, string debug, string tag, ActionType type)
        {
            
            if (!line.StartsWith(tag))
            {
                return false;
            }

            // path
            string path = line.Substring(tag.Length);
            path = path.Trim();
            if (path.StartsWith("\"") && path.EndsWith("\""))
            {
                path = path.Substring(1, path.Length - 2);
            }
            if (path.StartsWith("'") && path.EndsWith("'"))
            {
                path = path.Substring(1, path.Length - 2);
            }

            _actions.Add(new Action(type, path));

            string logMsg = debug + ": " + line;
            if(_isLogOnly)
            {
                OsLog.WriteDebugMessageAlways(_logLabel + logMsg, 0, false);
            }
            else
            {
                OsLog.WriteDebugMessage(logMsg);
            }
            return true;
        }

        /// <summary>
        /// Like PathAction, but reads two GetArgument values: the path and a description. An
        /// unquoted description stops at its first space, so a trailing "My App" in quotes gives My
        /// App, while My App without quotes gives My. A line missing either part is logged and
        /// refused, and Parse then logs it as skipped.
        /// </summary>
        private bool PathDescAction(string line, string debug, string tag, ActionType type)
        {
            // check for the type
            if (!line.StartsWith(tag))
            {
                return false;
            }
            string work = line.Substring(tag.Length);

            // get path and description
            string path;
            work = GetArgument(work, out path);
            string desc;
            work = GetArgument(work, out desc);

            if (string.IsNullOrEmpty(path) || string.IsNullOrEmpty(desc))
            {
                OsLog.WriteMessage("missing Path or Description: " + line);
                return false;
            }

            _actions.Add(new Action(type, path, desc));

            string logMsg = debug + ": " + line;
            if(_isLogOnly)
            {
                OsLog.WriteDebugMessageAlways(_logLabel + logMsg, 0, false);
            }
            else
            {
                OsLog.WriteDebugMessage(logMsg);
            }
            return true;
        }

        /// <summary>
        /// Opens SharedDLLs under LocalMachine and loads every DWORD value into three parallel
        /// lists: the name into _filesShared, its count into _countReg and 0 into _countLog. Values
        /// of other kinds are ignored. Returns the open key for SharedFilesUpdate. Returns null,
        /// with the key closed, when the key cannot be opened or holds no DWORD values.
        /// </summary>
        private OsReg SharedFilesGet()
        {
            _filesShared.Clear();
            _countReg.Clear();
            _countLog.Clear();

            OsReg osreg = new OsReg();
            const string sharedDLLs = @"SOFTWARE\Microsoft\Windows\CurrentVersion\SharedDLLs";
            if (!osreg.Open(OsReg.Key.LocalMachine, sharedDLLs, true, !_is64bitLog))
            {
                OsLog.WriteDebugMessage("Key does not exist: " + sharedDLLs);
                return null;
            }

            // check all the values under the key
            foreach (string name in osreg.GetValueNames())
            {
                if (osreg.GetValueKind(name) == OsReg.ValueKind.DWord)
                {
                    int count = osreg.GetValueInt(name, 0, true);

                    _filesShared.Add(name);
                    _countReg.Add(count);
                    _countLog.Add(0);
                }
            }

            // no shared files reference count info
            if (_filesShared.Count < 1)
            {
                osreg.Close();
                return null;
            }
            return osreg;
        }

        /// <summary>
        /// Subtracts each referenced file's log count from its registry count. Example: registry 3
        /// and log 1 writes 2. Registry 2 and log 2, or a log count above the registry count,
        /// deletes the value and sets the first action whose PathLog equals the name, ignoring
        /// case, back to FileCopy, so ProcessFilesToDelete removes that file. In log-only mode both
        /// cases are only logged. The key is closed at the end and the caller's reference set to
        /// null.
        /// </summary>
        private void SharedFilesUpdate(ref OsReg osreg)
        {
            if (osreg == null)
            {
                return;
            }

            // count is the number of shared files to change and serves as the progress total.
            int count = 0;
            for (int i = 0; i < _filesShared.Count; i++)
            {
                if (_countLog[i] != 0)
                {
                    count++;
                }
            }

            int cnt = 1;
            for (int i = 0; i < _filesShared.Count; i++)
            {
                if (_countLog[i] == 0)
                {
                    continue;
                }

                UpdateProgress(cnt++, count);

                try
                {
                    // The try covers registry errors per file, so one failure is logged and the
                    // rest go on. The value is removed when the log holds at least as many
                    // references as the registry.
                    bool remove = _countLog[i] >= _countReg[i];
                    string logMsg = (remove ? "removed" : "change") + " registry for " + _filesShared[i] + " - count went from " + _countReg[i] + " to " + (_countReg[i] - _countLog[i]);

                    if(_isLogOnly)
                    {
                        OsLog.WriteDebugMessageAlways(_logLabel + logMsg, 0, false);
                    }
                    else
                    {
                        OsLog.WriteDebugMessage(logMsg);

                        // write the registry action
                        if (!remove)
                        {
                            osreg.SetValue(_filesShared[i], _countReg[i] - _countLog[i], OsReg.ValueKind.DWord);
                            continue;
                        }

                        // remove
                        osreg.DeleteValue(_filesShared[i]);

                        // since a file is no longer shared, we need to put it back in the update list to get uninstalled
                        foreach (Action action in InstallLog._actions)
                        {
                            if (String.Compare(_filesShared[i], action.PathLog, true) == 0)
                            {
                                OsLog.WriteDebugMessage("put file back so it gets deleted: " + action.PathLog);
                                action.Type = ActionType.FileCopy;
                                break;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    OsLog.WriteMessage("Exception reading value type: " + _filesShared[i] + "\r\n" + ex.Message);
                }
            }
            osreg.Close();
            osreg = null;
        }

        /// <summary>
        /// Handles a Shared DLL counter ignored line, which must be followed by a File Copy or File
        /// Overwrite line. That line is recorded as SharedIgnoredCopy or SharedIgnoredOver, so
        /// ProcessFilesToDelete and SharedFilesProcess do not pick it by type. On success idx stays
        /// on the file line so Parse continues after it. Otherwise idx moves back and false is
        /// returned.
        /// </summary>
        private bool SharedIgnored(ref int idx, string[] lines)
        {
            string expectIgnored = "Shared DLL counter ignored:";

            if (!lines[idx].StartsWith(expectIgnored))
            {
                return false;
            }

            string logMsg = "skip: " + lines[idx];
            if(_isLogOnly)
            {
                OsLog.WriteDebugMessageAlways(_logLabel + logMsg, 0, false);
            }
            else
            {
                OsLog.WriteDebugMessage(logMsg);
            }

            idx++; // next line

            // && binds tighter than ||, so the check fails when the header is the last line or
            // when the next line matches neither tag. A matching PathAction has already added its
            // action.
            if (idx >= lines.Length || !PathAction(lines[idx], "sicp", "File Copy: ", ActionType.SharedIgnoredCopy)
                && !PathAction(lines[idx], "siov", "File Overwrite: ", ActionType.SharedIgnoredOver))
            {
                OsLog.WriteMessage("missing 'File *:' at line: " + idx.ToString());
                idx--; // wrong area
                return false;
            }

            // The second log message is the header message with the file line appended.
            logMsg += lines[idx];
            if(_isLogOnly)
            {
                OsLog.WriteDebugMessageAlways(_logLabel + logMsg, 0, false);
            }
            else
            {
                OsLog.WriteDebugMessage(logMsg);
            }

            return true;
        }

        /// <summary>
        /// Resets the completed count and reports 0 percent before the first stage.
        /// </summary>
        private void UpdateStepInit(int stepsTotal)
        {
            _stepsCompleted = 0;
            _stepsTotal = stepsTotal;
            UpdateProgress();
        }

        /// <summary>
        /// Called once per finished stage; later UpdateProgress calls from inside the next stage
        /// add that stage's partial share on top.
        /// </summary>
        private void UpdateStep()
        {
            _stepsCompleted++;
            UpdateProgress();

            // slow it down so the progress can be seen
            Thread.Sleep(100);
        }

        /// <summary>
        /// Percent is the finished steps plus a share of one step for item of total within the
        /// current stage, all in integer math. Example with 9 steps, 3 done and item 2 of 4: 100 *
        /// 3 / 9 = 33, then (100 / 9 = 11) * (2 - 1) / 4 = 2, giving 35. Item 1 adds nothing, and
        /// with no total only the step part counts. Without a worker nothing is reported.
        /// </summary>
        private void UpdateProgress(int item = 0, int total = 0)
        {
            if (_stepsTotal <= 0)
            {
                return;
            }
            int percent = 100 * _stepsCompleted / _stepsTotal;
            if (total > 0)
            {
                percent += (100 / _stepsTotal) * (item - 1) / (total);
            }

            if (_worker != null)
            {
                // Reports the 1-based stage in progress, so 4 while 3 are complete, and stays at
                // the total once all are done.
                Status status = new Status((_stepsCompleted < _stepsTotal ? _stepsCompleted + 1 : _stepsCompleted), _stepsTotal, percent);
                _worker.ReportProgress(percent, status); // can't pass percent as state, need all of status
                if (_isLogOnly)
                {
                    Thread.Sleep(_logDelay);
                }
            }
        }

        private string _installLog = "";
        private string _ourApp = "";
        /// <summary>
        /// May be null, in which case UpdateProgress sends no reports.
        /// </summary>
        private BackgroundWorker _worker;
        private int _stepsCompleted;
        private int _stepsTotal = 1;

        /// <summary>
        /// Starts true, but ProcessLog sets it from the environment before any stage runs.
        /// </summary>
        private bool _isLogOnly = true;
        /// <summary>
        /// Milliseconds to sleep after each progress report in log-only mode.
        /// </summary>
        private int _logDelay;
        /// <summary>
        /// Prefix on the messages that log-only mode writes through WriteDebugMessageAlways.
        /// </summary>
        private const string _logLabel = "UN: ";

        /// <summary>
        /// Paths to register for deletion at reboot, filled by ProcessFilesToDelete,
        /// ProcessDirsToDelete and the DeleteOnExit fallback, and consumed by DeleteOnReboot.
        /// </summary>
        private List<string> _filesReboot = new List<string>();
        private List<string> _dirsReboot = new List<string>();

        /// <summary>
        /// Paths left for the temporary copy to delete after this process exits; DeleteOnExitStart
        /// writes them to its list.
        /// </summary>
        private List<string> _filesExit = new List<string>();
        private List<string> _dirsExit = new List<string>();

        /// <summary>
        /// Parallel lists sharing one index: the SharedDLLs value name, its registry count, and how
        /// many logged copy or overwrite actions name it.
        /// </summary>
        private List<string> _filesShared = new List<string>();
        private List<int> _countReg = new List<int>();
        private List<int> _countLog = new List<int>();

        /// <summary>
        /// Files judged deletable in log-only mode, so ProcessDirsToDelete can treat them as gone.
        /// </summary>
        private List<string> _filesDeleted = new List<string>();

        /// <summary>
        /// None takes an action out of type-based processing; SharedFilesUpdate may turn it back
        /// into FileCopy.
        /// </summary>
        private enum ActionType
        {
            None,
            MadeDir,
            FileCopy,
            FileOver,
            SharedIgnoredCopy,
            SharedIgnoredOver,
            ExecutePath,
            RegDb,
            InUseCheck,
            InUseIgnoreApp,
            InUseIgnoreFile,
            InUseIgnoreDirApps,
            InUseIgnoreDirFiles
        }

        /// <summary>
        /// One parsed log entry. Path actions fill PathLog, PathPc and Description, and RegDb
        /// actions fill the Reg fields. Type is settable because shared-file handling changes it
        /// after parsing.
        /// </summary>
        private class Action
        {
            #region Public Properties
            public Action(ActionType type, string pathLog)
            {
                Type = type;
                PathLog = pathLog;
                PathPc = FixPath(PathLog);

                Description = "";

                RegRoot = "";
                RegKey = "";
                RegName = "";
                RegVal = "";
                RegOld = "";
            }

            public Action(ActionType type, string pathLog, string description)
            {
                Type = type;
                PathLog = pathLog;
                PathPc = FixPath(PathLog);

                Description = description;

                RegRoot = "";
                RegKey = "";
                RegName = "";
                RegVal = "";
                RegOld = "";
            }

            /// <summary>
            /// Used for RegDb records; the path fields are set to empty strings rather than left
            /// null.
            /// </summary>
            public Action(ActionType type, string root, string key, string name, string value, string valueOld)
            {
                Type = type;
                PathLog = "";
                PathPc = "";

                Description = "";

                RegRoot = root;
                RegKey = key;
                RegName = name;
                RegVal = value;
                RegOld = valueOld;
            }

            public ActionType Type { get; set; }
            public string PathLog { get; set; }
            public string PathPc { get; set; }
            public string Description { get; set; }
            public string RegRoot { get; set; }
            public string RegKey { get; set; }
            public string RegName { get; set; }
            public string RegVal { get; set; }
            public string RegOld { get; set; }
            #endregion
        }
        #endregion
    }
}
