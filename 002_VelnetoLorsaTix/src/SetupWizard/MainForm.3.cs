/*
 * Adds several wizard sections to MainForm: a background install of extra driver installers, a
 * choice between install media and website download, a pairing ID entry step, and a cleanup hook
 * for the find-scanner step. For the drivers, SetupDrvletInit reads numbered installer entries
 * from the setup data and fills three index-aligned lists, and SetupDrvletStart runs them one by
 * one on a BackgroundWorker. While that runs, the UI polls SetupDrvletStatus for progress, and
 * SetupDrvletEnd waits for the worker and returns the error state built up while it ran.
 * InstallHelperWizardErrorCode merges each outcome into a single stored code and error so that a
 * pending reboot is never replaced by a lesser result. InstallHelperRegSetValue writes a string
 * value and logs what it changed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.Diagnostics;
using System.ServiceProcess;
using System.Management;
using Velneto.LorsaTix.OS;
using Velneto.LorsaTix.OS.Logging;
using Microsoft.Win32;
using static Velneto.LorsaTix.Wizard.Helper;
using Velneto.LorsaTix.Wizard;
using Velneto.LorsaTix.SetupWizard.Resources;

namespace Velneto.LorsaTix.SetupWizard
{
    public partial class MainForm : Form
    {
        #region Drvlet

        /// <summary>
        /// helper functions, for registry that we really want to fix up if multiple clients accessing it
        /// </summary>
        Velneto.LorsaTix.Wizard.WizardData.WizardError.Codes InstallHelperRegSetValue(RegistryKey registryKey, string name, string value)
        {
            // Stays null unless the existing value is a string, so a missing value and a
            // non-string value both leave out the "RegDB Old" log line.
            string oldValue = null;

            // dup of helper code
            string[] baseKeyNameArray = new string[]
			{
				"HKEY_CLASSES_ROOT",
				"HKEY_CURRENT_USER",
				"HKEY_LOCAL_MACHINE",
				"HKEY_USERS",
				"UNUSED",
				"HKEY_CURRENT_CONFIG"
			};
            string regKey = registryKey.Name;
            int regRootIndex = -1;
            for (int i = 0; i < baseKeyNameArray.Length; i++)
            {
                // Takes the first root whose name prefixes the key name. None of these names is a
                // prefix of another, so at most one can match.
                if (regKey.StartsWith(baseKeyNameArray[i]))
                {
                    // Drops the root and its backslash. For example
                    // "HKEY_LOCAL_MACHINE\SOFTWARE\X" becomes "SOFTWARE\X" with regRootIndex 2.
                    // The key must therefore lie below a root, because Substring skips one
                    // character past the root name.
                    regKey = regKey.Substring(baseKeyNameArray[i].Length + 1);
                    regRootIndex = i;
                    break;
                }
            }
            // If no root matches, nothing is read or written and the caller gets
            // InstallRegUpdateFail.
            if (regRootIndex == -1)
            {
                InstallHelperLogError("unable to determine base reg key: {0}", registryKey.Name);
                return Velneto.LorsaTix.Wizard.WizardData.WizardError.Codes.InstallRegUpdateFail;
            }

            try
            {
                // The current value is read before SetValue so that the log can record the value
                // being replaced. GetValue returns null when the name does not exist.
                Object oldValueObject = registryKey.GetValue(name);
                if (oldValueObject != null && oldValueObject is String)
                {
                    oldValue = (String)oldValueObject;
                }
            }
            catch (Exception e)
            {
                InstallHelperLogError("unable to get current value: {0}", regKey + "\\" + name);
                OsLog.WriteMessage("exception: " + e.Message);
                return Velneto.LorsaTix.Wizard.WizardData.WizardError.Codes.InstallRegUpdateFail;
            }

            try
            {
                // A string argument is stored as REG_SZ. The key must have been opened writable,
                // or the call throws and the catch below returns InstallRegUpdateFail.
                registryKey.SetValue(name, value);
            }
            catch (Exception e)
            {
                InstallHelperLogError("unable to set current value: {0}", regKey + "\\" + name);
                OsLog.WriteMessage("exception: " + e.Message);
                return Velneto.LorsaTix.Wizard.WizardData.WizardError.Codes.InstallRegUpdateFail;
            }

            // Logging happens only after a successful write. If a log line fails, its code is
            // returned at once and the later lines are skipped, but the registry value has already
            // been set.
            Velneto.LorsaTix.Wizard.WizardData.WizardError.Codes ret;
            ret = InstallHelperLog("RegDB Key: {0}", regKey);
            if (ret != Velneto.LorsaTix.Wizard.WizardData.WizardError.Codes.NoError) return ret;

            ret = InstallHelperLog("RegDB Val: {0}", value);
            if (ret != Velneto.LorsaTix.Wizard.WizardData.WizardError.Codes.NoError) return ret;

            ret = InstallHelperLog("RegDB Name: {0}", name);
            if (ret != Velneto.LorsaTix.Wizard.WizardData.WizardError.Codes.NoError) return ret;

            ret = InstallHelperLog("RegDB Root: {0}", regRootIndex.ToString());
            if (ret != Velneto.LorsaTix.Wizard.WizardData.WizardError.Codes.NoError) return ret;

            if (oldValue != null)
            {
                ret = InstallHelperLog("RegDB Old: {0}", oldValue);
                if (ret != Velneto.LorsaTix.Wizard.WizardData.WizardError.Codes.NoError) return ret;
            }

            return Velneto.LorsaTix.Wizard.WizardData.WizardError.Codes.NoError;
        }

        /// <summary>
        /// for some unknown weird reason, calling InstallHelperLog from here cause an infinit recursion that eventually uses all the
        /// stacj space, so have to jump through hoops to defend about that
        /// </summary>
        Velneto.LorsaTix.Wizard.WizardData.WizardError.Codes InstallHelperWizardErrorCode(Velneto.LorsaTix.Wizard.WizardData.WizardError.Codes code, string msg = null, bool forceReInstallForReboot = false,
            bool returnNoErrorIfReboot = false, bool resetCode = false, bool exitCodeIsOlderIsOk = false)
        {
            // Re-entry guard. While a call is in progress, a nested call returns its code
            // unchanged and neither logs nor touches the stored error state.
            if (_inInstallHelperWizardErrorCode)
            {
                // nothing to do here, as we are in the middle of logging an error
                return code;
            }
            _inInstallHelperWizardErrorCode = true;

            // With resetCode the stored code and error object are cleared first, so this call's
            // code becomes the new baseline for the merge below.
            if (resetCode)
            {
                _installhelperWizardErrorCode = Velneto.LorsaTix.Wizard.WizardData.WizardError.Codes.NoError;
                _installhelperWizardError = null;
            }

            // An empty message is treated like null, so nothing is logged for this call.
            if (String.IsNullOrEmpty(msg)) msg = null;

            // Only the reboot cases set doNotLog, and the only place that reads it is the
            // returnNoErrorIfReboot check near the end.
            bool doNotLog = false;  // do not log twice; e.g. if here once as an error, then called again with noerror?
            bool updateError = false;
            // Chooses InstallHelperLogError over InstallHelperLog when the message is logged.
            bool isError = false;   // include if isError is ever true
            switch (code)
            {
                case Velneto.LorsaTix.Wizard.WizardData.WizardError.Codes.NoError:
                    // just treat as no error - nothing to do here
                    if (msg != null) msg = msg + " - success";
                    break;
                // A plain Reboot never downgrades a stored RebootAndReInstall. With
                // forceReInstallForReboot it is raised to RebootAndReInstall before it is stored.
                case Velneto.LorsaTix.Wizard.WizardData.WizardError.Codes.Reboot:
                    doNotLog = true;    // this is not an error, so no need to log twice
                    if (msg != null) msg = msg + " - but needs reboot";
                    // Example: the stored code is RebootAndReInstall and Reboot arrives. The call
                    // breaks here, the stored code and error object stay as they are, and the
                    // message is still logged with " - but needs reboot".
                    if (_installhelperWizardErrorCode == Velneto.LorsaTix.Wizard.WizardData.WizardError.Codes.RebootAndReInstall)
                        break; // if already have reinstall, do not to set this one
                    if (forceReInstallForReboot)
                    {
                        code = Velneto.LorsaTix.Wizard.WizardData.WizardError.Codes.RebootAndReInstall;
                        if (msg != null) msg = msg + " and force re-install";
                    }
                    _installhelperWizardErrorCode = code;
                    updateError = true;
                    break;
                // RebootAndReInstall is the strongest outcome, so it always replaces the stored
                // code.
                case Velneto.LorsaTix.Wizard.WizardData.WizardError.Codes.RebootAndReInstall:
                    doNotLog = true;    // this is not an error, so no need to log twice
                    if (msg != null) msg = msg + " - but needs reboot and reinstall";
                    _installhelperWizardErrorCode = code;
                    updateError = true;
                    break;
                default:
                    // With exitCodeIsOlderIsOk, WiseSetup2 is logged as a normal message, leaves
                    // the stored state unchanged, and is returned to the caller as is.
                    if (exitCodeIsOlderIsOk && code == Velneto.LorsaTix.Wizard.WizardData.WizardError.Codes.WiseSetup2)
                    {
                        if (msg != null) msg = msg + " - attempt to install older version, but ok: skipped install";
                        break;  // to display error
                    }
                    isError = true;
                    if (msg != null) msg = msg + " had error: " + code.ToString();
                    // reboot and reinstall is a more serious reboot, so do not replace it with mere reboot
                    if (_installhelperWizardErrorCode != Velneto.LorsaTix.Wizard.WizardData.WizardError.Codes.Reboot
                        && _installhelperWizardErrorCode != Velneto.LorsaTix.Wizard.WizardData.WizardError.Codes.RebootAndReInstall)
                    {
                        _installhelperWizardErrorCode = code;
                        updateError = true;
                    }
                    else if (_installhelperWizardErrorCode == Velneto.LorsaTix.Wizard.WizardData.WizardError.Codes.Reboot)
                    {
                        _installhelperWizardErrorCode = Velneto.LorsaTix.Wizard.WizardData.WizardError.Codes.RebootAndReInstall;
                        updateError = true;
                    }
                    else if (String.IsNullOrEmpty(_installhelperWizardError.Text))
                    {
                        updateError = true;
                    }
                    break;
            }

            // If logging fails, the logging code becomes the stored error, unless a reboot outcome
            // is already stored.
            if (msg != null)
            {
                // go ahead and log, unless we were called from within function
                Velneto.LorsaTix.Wizard.WizardData.WizardError.Codes logRet;
                if (isError)
                    logRet = InstallHelperLogError(msg);
                else
                    logRet = InstallHelperLog(msg);

                if (logRet != Velneto.LorsaTix.Wizard.WizardData.WizardError.Codes.NoError)
                {
                    if (_installhelperWizardErrorCode != Velneto.LorsaTix.Wizard.WizardData.WizardError.Codes.Reboot
                        && _installhelperWizardErrorCode != Velneto.LorsaTix.Wizard.WizardData.WizardError.Codes.RebootAndReInstall)
                    {
                        _installhelperWizardErrorCode = logRet; // if logging failed, this is a better error
                        updateError = true;
                    }
                }
            }

            // Rebuilds _installhelperWizardError from the merged stored code. Both reboot codes
            // get restart text, NoError clears the object, and any other code is formatted into
            // the unexpected-error text using its enum name.
            if (updateError)
            {
                // something like: "This product requires that the computer restart, and Setup will resume after you log on. ..."
                string text;
                switch (_installhelperWizardErrorCode)
                {
                    case Velneto.LorsaTix.Wizard.WizardData.WizardError.Codes.Reboot:
                        text = Strings.Error_InstallReboot;
                        break;
                    case Velneto.LorsaTix.Wizard.WizardData.WizardError.Codes.RebootAndReInstall:
                        text = Strings.Error_InstallRebootRestart;
                        break;
                    case Velneto.LorsaTix.Wizard.WizardData.WizardError.Codes.NoError:
                        // not an error - this is like a clean install
                        text = null;
                        break;
                    default:
                        text = String.Format(Strings.Error_InstallUnexpected, _installhelperWizardErrorCode.ToString());
                        break;
                }

                if (text == null)
                {
                    // nothing to log here, as it is all good
                    _installhelperWizardError = null;
                }
                else
                {
                    // The last three WizardError arguments are empty strings; only the code and
                    // the text are set.
                    _installhelperWizardError = new Velneto.LorsaTix.Wizard.WizardData.WizardError(_installhelperWizardErrorCode, text, "", "", "");
                }
            }

            // if user previously asked to restart app, do not tell caller we have an error and to stop installing any more drvlets
            if (returnNoErrorIfReboot && doNotLog)
            {
                // With returnNoErrorIfReboot, a reboot outcome is returned as NoError so the
                // caller keeps going. The stored reboot code and error object set above are kept.
                code = Velneto.LorsaTix.Wizard.WizardData.WizardError.Codes.NoError;
            }

            // Every path after the guard was set reaches this line, so the next top-level call is
            // processed normally.
            _inInstallHelperWizardErrorCode = false;
            return code;
        }

        #endregion

        #region Drvlet

        /// <summary>
        /// set up to run setup from drivers\drvlet curr installers
        /// this is more an additional driver install that does not have an automatic install
        /// in theory we could expand this to be more generic, if needed, e.g. this code could run the software packages as well
        /// </summary>
        protected Velneto.LorsaTix.Wizard.WizardData.WizardError SetupDrvletInit(out int numberSteps)
        {
            // Both out values start at zero so that every early return reports no steps. A null
            // result with zero steps means the install is skipped, not that it failed.
            numberSteps = 0;
            _setupdrvletStep = 0;

            // install the drivers if the user loves us, but wants a few extra tools
            // skip if user is just wants a media, and no drivers
            if (!SectionInstallTypeSectionIsChecked(CustomChoice.SoftwareDrivers))
            {
                // All three checks must pass: the drivers choice is selected, the OS is 64-bit,
                // and it is Windows 10. Each skip returns null.
                OsLog.WriteDebugMessage("SetupDrvletInit - not installing any drivers, so skip");
                return null;
            }

            // only install this one for x64, as it does not work on x86
            if (!OsCfg.IsOs64bit())
            {
                OsLog.WriteDebugMessage("SetupDrvletInit - not a 64-bit OS, so skip");
                return null;
            }

            // must be Windows 10 or newer
            if (!OsCfg.IsWindows10())
            {
                OsLog.WriteDebugMessage("SetupDrvletInit - not Windows 10+, so skip");
                return null;
            }

            // The three lists are index-aligned, so the same index in each describes one
            // installer. They are cleared so that calling Init again does not append duplicates.
            _setupdrvletExe.Clear();
            _setupdrvletTitle.Clear();
            _setupdrvletName.Clear();
            // Reads sections "DrvletInstallers0", "DrvletInstallers1" and so on, stopping at the
            // first one with an empty CdPath. A gap therefore ends the list: with entries 0, 1 and
            // 3, only 0 and 1 are used.
            for (int i = 0; ; i++)
            {
                string section = "DrvletInstallers" + i.ToString();

                string path = _setupHelper.GetItemValue(SetupHelper.Section.DrvletInsts, section, "CdPath");
                if (String.IsNullOrEmpty(path))
                {
                    // found the last one
                    break;
                }

                // A missing name aborts the whole init with an error. Entries already collected
                // stay in the lists, while numberSteps stays 0.
                string name = _setupHelper.GetItemValue(SetupHelper.Section.DrvletInsts, section, "Name");
                if (String.IsNullOrEmpty(name))
                {
                    // this should not hapen - maybe InstallTool could not find setupwizard.xml?
                    OsLog.WriteMessage("   missing name for " + section);
                    // GetErrorSetupDrvlet builds a new error object each time, so appending detail
                    // to its Text does not affect any other error.
                    Velneto.LorsaTix.Wizard.WizardData.WizardError ign = GetErrorSetupDrvlet();
                    ign.Text += "\n\n" + String.Format(Strings.Error_InstallFile, "name");
                    return ign;
                }

                // file we run
                string exe = "set_up.exe";
                // The installer run for each entry is set_up.exe directly under that entry's
                // CdPath.
                string exeFull = OsFile.PathAppend(OsFile.PathSet(path), exe);
                if (!OsFile.Exists(exeFull))
                {
                    OsLog.WriteMessage("   missing drvlet file " + exeFull);
                    Velneto.LorsaTix.Wizard.WizardData.WizardError ign = GetErrorSetupDrvlet();
                    ign.Text += "\n\n" + String.Format(Strings.Error_InstallFile, exe);
                    return ign;
                }

                // drivers are named after the name attribute
                string title = "setupwizard.xml";
                // The wizard file is expected at <CdPath>\drivers\drvlet\<name>\setupwizard.xml.
                // The variable title holds this file name for the error messages until it is
                // replaced by the parsed display title.
                string titleFull = OsFile.PathAppend(OsFile.PathSet(OsFile.PathAppend(OsFile.PathAppend(OsFile.PathAppend(OsFile.PathSet(path), "drivers"), "drvlet"), name)), title);
                if (!OsFile.Exists(titleFull))
                {
                    OsLog.WriteMessage("   missing drvlet wizard " + titleFull);
                    Velneto.LorsaTix.Wizard.WizardData.WizardError ign = GetErrorSetupDrvlet();
                    ign.Text += "\n\n" + String.Format(Strings.Error_InstallFile, title);
                    return ign;
                }

                string asText = OsFile.Read(titleFull);
                if (asText == null)
                {
                    // somehow file was there, but now it is not?  file being deleted afer exists check?
                    Velneto.LorsaTix.Wizard.WizardData.WizardError ign = GetErrorSetupDrvlet();
                    ign.Text += "\n\n" + String.Format(Strings.Error_InstallFile, title);
                    return ign;
                }
                // After narrowing to the "info" content, the text must contain exactly one `
                // title="`. None, or more than one, gives the file error below.
                asText = OsCfg.XmlGetContent(asText, "info");
                string[] items = asText.Split(new string[] { " title=\"" }, StringSplitOptions.None);
                if (items.Length != 2)
                {
                    // weird, quit now
                    OsLog.WriteMessage("   missing drvlet title " + titleFull);
                    Velneto.LorsaTix.Wizard.WizardData.WizardError ign = GetErrorSetupDrvlet();
                    ign.Text += "\n\n" + String.Format(Strings.Error_InstallFile, title);
                    return ign;
                }
                // Example: items[1] of `Scanner Tools" v="2">` is split at the first quote only,
                // which gives the title "Scanner Tools".
                items = items[1].Split(new char[] { '"' }, 2);
                title = items[0];
                // WizardData.ReadTranslation gets the file, the "title" key and the parsed title,
                // and its result is the text that progress shows for this installer.
                title = WizardData.ReadTranslation(titleFull, "title", title);  // no cust versions

                _setupdrvletExe.Add(exeFull);
                _setupdrvletTitle.Add(title);
                _setupdrvletName.Add(name);
            }
            // One step per installer. For example, three valid entries give numberSteps 3.
            numberSteps = _setupdrvletExe.Count;

            return null;
        }

        /// <summary>
        /// start the background thread that runs the installers that we just set up
        /// </summary>
        protected Velneto.LorsaTix.Wizard.WizardData.WizardError SetupDrvletStart(ref List<Velneto.LorsaTix.Wizard.WizardData.WizardError.Codes> errorCodesToSkip, out bool hasWork)
        {
            OsLog.WriteDebugMessage("SetupDrvletStart");

            // When there are no installers, no worker is started and hasWork tells the caller
            // there is nothing to wait for.
            if (_setupdrvletExe.Count <= 0)
            {
                OsLog.WriteDebugMessage("SetupDrvletStart - no drvlets to install");
                hasWork = false;
                return null;
            }

            hasWork = true;
            // The worker and its handlers are created once and reused, so later starts do not add
            // the handlers twice. RunWorkerAsync throws if the worker is still busy, so Start must
            // not be called again before it finishes.
            if (_setupdrvletWorker == null)
            {
                _setupdrvletWorker = new BackgroundWorker();
                _setupdrvletWorker.DoWork += new DoWorkEventHandler(SetupDrvletWorkerDoWork);
                _setupdrvletWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(SetupDrvletWorkerCompleted);
            }
            // -1 never equals a step, so the first SetupDrvletStatus call always reports. Setting
            // step 1 here lets status show the first installer even before DoWork begins.
            _setupdrvletItem = -1;
            _setupdrvletStep = 1;
            _setupdrvletWorker.RunWorkerAsync();

            // Always null. Install errors are collected while the worker runs and are returned by
            // SetupDrvletEnd.
            return null;    // tell whoever does not want to know anything bad has happened
        }

        /// <summary>
        /// return the name of the current driver being installed
        /// </summary>
        protected string SetupDrvletStatus(ref int itemCurrent, ref int itemTotal, bool force = false)
        {
            // skip if same step
            if (!force && _setupdrvletItem == _setupdrvletStep)
            {
                // Returns null when the step has not changed since the last report and force is
                // false, so the caller can skip updating the UI. The ref values are then left as
                // passed in.
                return null;
            }
            _setupdrvletItem = _setupdrvletStep;

            itemTotal = _setupdrvletExe.Count;
            // Worked example with three installers: step 2 gives item 1, itemCurrent 2 and the
            // second title. Step 4, which the worker reaches after all three succeed, takes the
            // completed branch with itemCurrent 3 and the last title. Step 0 takes the first
            // branch.
            int item = _setupdrvletStep - 1;
            if (item < 0)
            {
                OsLog.WriteMessage("SetupDrvletStatus - programmer error");
                // Reports item 1 when there are any installers, otherwise 0, with an empty title.
                itemCurrent = _setupdrvletExe.Count > 0 ? 1 : 0;
                return "";   // keep progress we power 1
            }
            else if (item >= _setupdrvletTitle.Count)
            {
                OsLog.WriteDebugMessage("SetupDrvletStatus - completed");
                itemCurrent = _setupdrvletExe.Count;
                if (_setupdrvletExe.Count < 0)
                    return "";
                // Once all installers are done, the last installer's title stays on display.
                return _setupdrvletTitle[_setupdrvletExe.Count - 1];
            }
            else
            {
                itemCurrent = _setupdrvletStep;
                return _setupdrvletTitle[item];
            }
        }

        /// <summary>
        /// determine if the background process to install drivers is still workin or waiting
        /// </summary>
        protected bool SetupDrvletRunning()
        {
            // Null until the first SetupDrvletStart that had work, so nothing is reported as
            // running before then.
            if (_setupdrvletWorker == null)
                return false;
            return _setupdrvletWorker.IsBusy;
        }

        /// <summary>
        /// done, so check error codes and return to caller
        /// </summary>
        protected Velneto.LorsaTix.Wizard.WizardData.WizardError SetupDrvletEnd()
        {
            // Spins on SetupDrvletRunning with an empty body, blocking the calling thread until
            // the worker is no longer busy. Whatever InstallHelperWizardErrorGet then reports is
            // the result of the whole driver install.
            do
            {
                // wait until all done before we move on to non-software activites so user can see what we are doing
            } while (SetupDrvletRunning()) ;
            return InstallHelperWizardErrorGet();
        }

        /// <summary>
        /// Base error for a bad installer entry: SoftwareGeneral with the generic silent-start text
        /// and the current software step name. Callers append the detail to Text.
        /// </summary>
        Velneto.LorsaTix.Wizard.WizardData.WizardError GetErrorSetupDrvlet()
        {
            return new Velneto.LorsaTix.Wizard.WizardData.WizardError(Velneto.LorsaTix.Wizard.WizardData.WizardError.Codes.SoftwareGeneral, Strings.Error_SilentStart, GetSoftwareStepName(), "", "");
        }

        /// <summary>
        /// entry point when installing drivers using 2014+ style drivers drvlet installers
        /// </summary>
        void SetupDrvletWorkerDoWork(object sender, DoWorkEventArgs e)
        {
            OsLog.WriteDebugMessage("SetupDrvletWorkerDoWork");
            // InstallDrvletCfgMgrStop runs before the first installer, and each installer is
            // passed -nostartcfgmgr. The loop always falls through to InstallDrvletCfgMgrRestart
            // at the end, even after a break.
            InstallDrvletCfgMgrStop(true);
            InstallHelperInitNoInstallLog();
            // Steps run from 1 to Count, and item = step - 1 indexes the three lists.
            _setupdrvletStep = 1;    // skip step 0 as this is all 'silent' stuff
            while (_setupdrvletStep <= _setupdrvletExe.Count)
            {
                OsLog.WriteDebugMessage("SetupDrvletWorkerDoWork - " + _setupdrvletStep.ToString());
                int item = _setupdrvletStep - 1;

                // add the name and args
                string args = "/s /o -nostartcfgmgr";
                // Looks up this installer's name among the command-line drvlet names without
                // regard to case. The first match appends " -<name> <args>". For example, name
                // "Tools" with args "x=1" gives "/s /o -nostartcfgmgr -Tools x=1".
                // Program._cmdLineDrvletName and _cmdLineDrvletArgs must be index-aligned.
                for (int i = 0; i < Program._cmdLineDrvletName.Count; i++)
                {
                    if (Program._cmdLineDrvletName[i].ToUpperInvariant() == _setupdrvletName[item].ToUpperInvariant())
                    {
                        args = args + " -" + _setupdrvletName[item] + " " + Program._cmdLineDrvletArgs[i];
                        break;
                    }
                }

                // do the work
                string currentDir = _setupdrvletExe[item];
                int exitCode;
                // The fourth argument is true for every installer except the last. currentDir
                // holds the full path of set_up.exe, not a directory.
                Velneto.LorsaTix.Wizard.WizardData.WizardError.Codes exitCodeIs = InstallHelperRunExe(currentDir, args, _setupdrvletTitle[item],
                    _setupdrvletStep != _setupdrvletExe.Count,     // log err if not last one
                    true,   // any reboot is big deal and needs user to restart, so we fail for now regardless of log err
                    out exitCode);
                // WiseSetup2 moves on to the next installer. Any other error stops the loop, so
                // later installers do not run and the step stays on the failed one, whose title
                // status keeps showing.
                if (exitCodeIs == Velneto.LorsaTix.Wizard.WizardData.WizardError.Codes.WiseSetup2) // "WiseSetup2error_ProductAlreadyInstalled"
                {
                    OsLog.WriteDebugMessageAlways("ignore exe return error, it is ok that CD has older version; we are ignoring it");
                }
                else if (exitCodeIs != Velneto.LorsaTix.Wizard.WizardData.WizardError.Codes.NoError)
                {
                    break;  // stop processing, reason already logged
                }
                // After every installer succeeds, the step is Count + 1, which SetupDrvletStatus
                // reports as completed.
                _setupdrvletStep++;
            }

            InstallDrvletCfgMgrRestart();
        }

        /// <summary>
        /// back in the UI thread, so tell user and then update the UI
        /// </summary>
        void SetupDrvletWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            OsLog.WriteDebugMessage("SetupDrvletWorkerCompleted");
            // error checking done in UI on our behalf
        }

        #endregion

        #region Media Type

        /// <summary>
        /// Marks the media type section as removed; both SectionMediaTypeInit and
        /// SectionMediaTypeStart check for this and skip the section.
        /// </summary>
        protected static void SectionMediaTypeRemove()
        {
            WizardData.RemovedSections.Add(WizardData.WizardSection.MediaType);
        }

        /// <summary>
        /// set up media type STEP
        /// </summary>
        protected void SectionMediaTypeInit()
        {
            // The options are built only once, so returning to this step does not add the choices
            // twice.
            if (_mediatypeInitialized)
                return;
            _mediatypeInitialized = true;

            OsLog.WriteDebugMessage("MediaTypeInit");

            if (WizardData.RemovedSections.Contains(WizardData.WizardSection.MediaType))
            {
                OsLog.WriteDebugMessage("section was removed, so do not include any");
                return;
            }

            // if web address exists and it not using a driver then network is an option
            if (WizardData.IsCd && !String.IsNullOrEmpty(WizardData.SoftwareWebsite))
            {
                // The Website option is offered only when running from CD, a website is set, and
                // the skipdownloaddriver override is not "1". Media is always added, so there are
                // one or two choices.
                if ("1" == _setupHelper.GetItemValue(SetupHelper.Section.Overrides, "skipdownloaddriver", ""))
                {
                    OsLog.WriteDebugMessageAlways("told to skip download driver");
                }
                else
                {
                    _mediatypeChoices.AddOption(MediaChoice.Website, "MediaType_Website", false);
                }
            }

            // media only available in full setup_type in full mode
            _mediatypeChoices.AddOption(MediaChoice.Media, "MediaType_Cd", false);
        }

        /// <summary>
        /// switch UI to media type option
        /// </summary>
        protected bool SectionMediaTypeStart(bool fromPrevious, bool checkOnly)
        {
            // Overload that passes a new, empty SectionInfo.
            SectionInfo sectionInfo = new SectionInfo();
            return SectionMediaTypeStart(fromPrevious, checkOnly, ref sectionInfo);
        }

        protected bool SectionMediaTypeStart(bool fromPrevious, bool checkOnly, ref SectionInfo sectionInfo)
        {
            // Returns true when the section should be skipped and false when it would be shown.
            // With checkOnly, it only answers that question and builds no UI.
            string tabs = checkOnly ? "   " : "";
            OsLog.WriteDebugMessage(tabs + "MediaTypeStart: fromPrevious=" + fromPrevious.ToString() + " checkOnly=" + checkOnly.ToString());

            SectionMediaTypeInit();

            if (WizardData.RemovedSections.Contains(WizardData.WizardSection.MediaType))
            {
                OsLog.WriteDebugMessage(tabs + "   section was removed, so skip it");
                return true;
            }

            // media type only matter when have a choice
            if (_mediatypeChoices.Count <= 1)
            {
                // With one choice, which can only be Media, there is nothing to ask, so the step
                // is skipped.
                OsLog.WriteDebugMessage(tabs + "   has no steps");
                return true;
            }

            if (WizardData.Silent)
            {
                OsLog.WriteDebugMessage(tabs + "   slient mode so skip");
                return true;
            }

            if (checkOnly)
            {
                return false;
            }

            // if user is going back in the UI, then keep the old selection
            if (!fromPrevious)
            {
                // On a fresh entry the choices are reset to their defaults. Coming back with
                // Previous keeps what the user picked.
                _mediatypeChoices.CheckAllDefaults();
            }

            InitializeSection(panelSelection, ButtonVisibility.Enabled, ButtonVisibility.Disabled, Strings.MediaType_Label, false);
            Done = false;
            // gets the xml info from above
            _mediatypeChoices.FillPanel(wizardListSelection, new EventHandler(SectionMediaTypeEventHandler), false);
            // Cleared so that closing the form during this step prompts, until Next launches the
            // website.
            _mediatypeAllowClose = false;
            // Called directly so that the Next button matches the choices that are already
            // checked.
            SectionMediaTypeEventHandler(null, null);

            return false;
        }

        /// <summary>
        /// what to do when user clicks previous - most do nothing!
        /// </summary>
        protected bool SectionMediaTypePrevious()
        {
            OsLog.WriteDebugMessage("MediaTypePrevious: all done, only one step");
            return true;    // use default action
        }

        /// <summary>
        /// what to do when user clicks next - most do nothing!
        /// </summary>
        protected bool SectionMediaTypeNext()
        {
            OsLog.WriteDebugMessage("MediaTypeNext: all done, only one step");
            // Media continues the wizard. Otherwise Website was chosen, so the site is opened and
            // the form closes.
            if (_mediatypeChoices.IsChecked(MediaChoice.Media))
                return true;   // want local installation

            OsLog.WriteDebugMessage("Want website, so close the form");
            try
            {
                Process p = new Process();
                p.StartInfo.UseShellExecute = true;
                p.StartInfo.WindowStyle = ProcessWindowStyle.Maximized;
                // Builds the explorer.exe path from the system folder through OsFile.PathBase and
                // passes the website as its argument.
                string exe = OsFile.PathAppend(OsFile.PathBase(Environment.GetFolderPath(Environment.SpecialFolder.System), true), "explorer.exe");
                p.StartInfo.FileName = exe;
                p.StartInfo.Arguments = WizardData.SoftwareWebsite;
                p.Start();
            }
            catch
            {
                // Any launch failure shows an error and returns false, so the user stays on this
                // step and the form stays open.
                OsLog.WriteMessage("Unable to launch website: " + WizardData.SoftwareWebsite);
                String text = String.Format(Strings.Error_LaunchWebsite, WizardData.SoftwareWebsite);
                Velneto.LorsaTix.Wizard.MessageBox.ShowError(this, text,
                    DialogResult.OK, MessageBoxButtons.OK, MessageBoxDefaultButton.Button1);
                return false;
            }
            // Set before Close so that SectionMediaTypeCloseAllowed answers Ok and the close goes
            // ahead without a prompt.
            _mediatypeAllowClose = true;
            Close();

            return false;
        }

        /// <summary>
        /// if close type is Prompt, then this is not called
        /// </summary>
        protected MainForm.CloseType SectionMediaTypeCloseAllowed()
        {
            OsLog.WriteDebugMessage("MediaTypeCloseAllowed");
            // True only after SectionMediaTypeNext has launched the website.
            if (_mediatypeAllowClose)
            {
                return MainForm.CloseType.Ok;
            }
            return MainForm.CloseType.Prompt;
        }

        /// <summary>
        /// clean up and release resource
        /// </summary>
        protected MainForm.CloseType SectionMediaTypeClosePerform()
        {
            OsLog.WriteDebugMessage("MediaTypeClosePerform");
            // This section holds nothing that needs releasing, so it always allows the close.
            return MainForm.CloseType.Ok;
        }

        /// <summary>
        /// handle item selected changed event from UI
        /// </summary>
        void SectionMediaTypeEventHandler(Object sender, EventArgs e)
        {
            // turn on next only if one item is selected
            foreach (MediaChoice choice in Enum.GetValues(typeof(MediaChoice)))
            {
                // Enables Next as soon as any MediaChoice is checked. With none checked, the
                // button is left as it is.
                if (_mediatypeChoices.IsChecked(choice))
                {
                    ShowButton(wizardButtonNext, ButtonVisibility.Enabled);
                    return;
                }
            }
        }

        #endregion

        #region Hardware Pairing Id

        /// <summary>
        /// Adds nothing to WizardData.RemovedSections, so whether this step shows depends only on
        /// the checks in SectionHardwarePairingIdStart.
        /// </summary>
        protected static void SectionHardwarePairingIdRemove()
        {
            // nothing to do
        }

        /// <summary>
        /// set up to scan hardware device
        /// </summary>
        protected void SectionHardwarePairingIdInit()
        {
            OsLog.WriteDebugMessage("HardwarePairingIdInit");
        }

        /// <summary>
        /// do the actual work of scanning for hardware to setup the device
        /// </summary>
        protected bool SectionHardwarePairingIdStart(bool fromPrevious, bool checkOnly)
        {
            string tabs = checkOnly ? "   " : "";
            OsLog.WriteDebugMessage(tabs + "HardwarePairingIdStart: fromPrevious=" + fromPrevious.ToString() + " checkOnly=" + checkOnly.ToString());

            // only matters of doing network
            if (WizardData.SettingConnection != WizardData.ConnectionType.PairingId)
            {
                // The step applies only when the connection type is PairingId.
                OsLog.WriteDebugMessage(tabs + "   not doing network");
                return true;
            }

            if (WizardData.Silent)
            {
                OsLog.WriteDebugMessage(tabs + "   slient mode so skip");
                return true;
            }

            // Same contract as the media type step: with checkOnly, false means the step would be
            // shown, and no UI is built.
            if (checkOnly)
            {
                return false;
            }

            if (!fromPrevious)
            {
                // On a fresh entry the stored ID is loaded. Coming back with Previous keeps
                // whatever text the user typed.
                textBoxPairingId.Text = WizardData.SettingPairingId;
            }

            // The default labels come first. PairingIdHomeButton replaces the info text, and
            // PairingIdOld replaces both labels after that, so it takes precedence over the home
            // button.
            labelPairingIdBefore.Text = String.Format(Strings.HardwarePairingId_Info, Strings.Scanner_Ocp_PairingId);
            labelPairingId.Text = String.Format(Strings.HardwarePairingId_Value, Strings.Scanner_Ocp_PairingId);
            labelPairingIdAfter.Text = "";
            if (WizardData.PairingIdHomeButton)
            {
                labelPairingIdBefore.Text = String.Format(Strings.HardwarePairingId_Info_Home, Strings.Scanner_Ocp_PairingId);
            }
            if (WizardData.PairingIdOld)    // e.g. 3700 and 5500
            {
                labelPairingIdBefore.Text = String.Format(Strings.HardwareDeviceSetupScannerNetwork_Info2, Strings.Scanner_Ocp_Wifi, Strings.Scanner_Ocp_Wired);
                labelPairingId.Text = String.Format(Strings.HardwareDeviceSetupScannerNetwork_Address2, Strings.Scanner_Ocp_Wifi, Strings.Scanner_Ocp_Wired);
                // Wifi only or wired only narrows the text to that one connection. Both or neither
                // keep the text that names both connections.
                if (WizardData.Wifi && !WizardData.Ether)
                {
                    labelPairingIdBefore.Text = String.Format(Strings.HardwareDeviceSetupScannerNetwork_Info, Strings.Scanner_Ocp_Wifi);
                    labelPairingId.Text = String.Format(Strings.HardwareDeviceSetupScannerNetwork_Address, Strings.Scanner_Ocp_Wifi);
                }
                else if (!WizardData.Wifi && WizardData.Ether)
                {
                    labelPairingIdBefore.Text = String.Format(Strings.HardwareDeviceSetupScannerNetwork_Info, Strings.Scanner_Ocp_Wired);
                    labelPairingId.Text = String.Format(Strings.HardwareDeviceSetupScannerNetwork_Address, Strings.Scanner_Ocp_Wired);
                }
                labelPairingIdAfter.Text = "";
            }
            InitializeSection(panelPairingId, ButtonVisibility.Enabled, ButtonVisibility.Enabled, String.Format(Strings.HardwarePairingId_Label, Strings.ButtonNext));
            Done = false;
            textBoxPairingId.Focus();
            // Called directly so that the Next button matches the text that is already in the box.
            textBoxPairingId_TextChanged(null, null);
            return false;

        }

        /// <summary>
        /// what to do when user clicks previous - most do nothing!
        /// </summary>
        protected bool SectionHardwarePairingIdPrevious()
        {
            OsLog.WriteDebugMessage("HardwarePairingIdPrevious: all done, only one step");
            return true;    // use default action
        }

        /// <summary>
        /// what to do when user clicks next - most do nothing!
        /// </summary>
        protected bool SectionHardwarePairingIdNext()
        {
            OsLog.WriteDebugMessage("HardwarePairingIdNext: all done, only one step");
            // The ID is stored only on Next; leaving with Previous does not save the typed text.
            WizardData.SettingPairingId = textBoxPairingId.Text;
            return true;
        }

        /// <summary>
        /// is user allowed to close this
        /// </summary>
        protected MainForm.CloseType SectionHardwarePairingIdCloseAllowed()
        {
            OsLog.WriteDebugMessage("HardwarePairingIdCloseAllowed");
            // Always prompts, because this section has no point at which closing without asking is
            // allowed.
            return MainForm.CloseType.Prompt;
        }

        /// <summary>
        /// perform the close operation for this section
        /// </summary>
        protected MainForm.CloseType SectionHardwarePairingIdClosePerform()
        {
            OsLog.WriteDebugMessage("HardwarePairingIdClosePerform");
            return MainForm.CloseType.Ok;
        }

        void textBoxPairingId_TextChanged(object sender, EventArgs e)
        {
            // Next is enabled for any non-empty text, including whitespace only.
            if (String.IsNullOrEmpty(textBoxPairingId.Text))
            {
                ShowButton(wizardButtonNext, ButtonVisibility.Disabled);
            }
            else
            {
                ShowButton(wizardButtonNext, ButtonVisibility.Enabled);
            }
        }

        #endregion

        #region Hardware Find Scanner

        /// <summary>
        /// Unlike SectionMediaTypeRemove, this adds nothing to RemovedSections; it only deletes the
        /// temp image files.
        /// </summary>
        protected static void SectionHardwareFindScannerRemove()
        {
            // this is the only section that could possibly have used hardware images - so we should cleanup them out of
            // the temp directory if we can
            Installer.RemoveImageFiles("hardware*.png");
        }

        #endregion
    }
}
