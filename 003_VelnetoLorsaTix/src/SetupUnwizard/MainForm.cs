/*
 * Runs a two-step uninstall wizard in which every button press, close attempt and
 * background-worker event is routed by _installSection to the matching Section* method. The
 * Initial section checks the root folder and reads the wizard XML on the worker, then presses Next
 * itself to reach Confirmation. Confirmation builds a choice list; on Yes it checks the app is not
 * running and hands the work to the worker. The worker optionally runs the app's own user-data
 * uninstall, then either makes sure the legacy uninstaller exists or stops cfgmgr, processes the
 * install log and restarts cfgmgr. Results pass back through fields that the completion handler
 * reads on the UI thread, where it launches the legacy uninstaller or reports errors, in-use
 * retries and reboots.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Threading;
using Velneto.LorsaTix.OS;
using Velneto.LorsaTix.OS.Logging;
using Velneto.LorsaTix.Wizard;
using MessageBox = Velneto.LorsaTix.Wizard.MessageBox;

namespace Velneto.LorsaTix.SetupUnwizard
{
    public partial class MainForm : Form
    {
        #region Local defines...

        /// <summary>
        /// Key for the single optional checkbox in the confirmation choice list;
        /// SectionConfirmationUninstallApp reads its checked state to build the "-ui" mask.
        /// </summary>
        protected enum ConfirmationChoice { User }

        #endregion

        #region Global defines...

        /// <summary>
        /// Navigation steps through these values with +1 and -1, and loops run up to Last, so Last
        /// must alias the final section and the values must stay consecutive.
        /// </summary>
        public enum InstallSection { Initial, Confirmation, Last = Confirmation }

        /// <summary>
        /// Mapped in _backgroundWorker_RunWorkerCompleted: Ok leaves the form open, Close marks the
        /// end and closes, Failed closes without marking the end (so a Canceled error is recorded),
        /// Retry restarts the section, RetryAndYes restarts it and presses Yes again.
        /// </summary>
        public enum CompletedType { Ok, Close, Failed, Retry, RetryAndYes }

        /// <summary>
        /// FormClosing cancels the close only for Deny; Prompt and Ok both let it continue to the
        /// ClosePerform step.
        /// </summary>
        public enum CloseType { Deny, Prompt, Ok }

        /// <summary>
        /// Filled by the section Start methods through a ref parameter, including on check-only
        /// probes.
        /// </summary>
        protected class SectionInfo
        {
            public SectionInfo() { Name = null; ShowCompletedWhenDone = false; }
            public string Name { get; set; }
            public bool ShowCompletedWhenDone { get; set; }
        }

        #endregion

        #region Local data...

        /// <summary>
        /// Whether _setupHelper.Run has already been called in the current cfgmgr stop/restart
        /// cycle; a call with callHelper true clears it so the helper runs again.
        /// </summary>
        private bool _setupHelperRun = false;

        /// <summary>
        /// Set only after a successful cfgmgr stop; the later restart call does nothing while this
        /// is false.
        /// </summary>
        private bool _cfgmgrStopped = false;

        /// <summary>
        /// Set on the first SectionConfirmationInit call so the choice list is built only once,
        /// even though every Start call (probes included) runs Init.
        /// </summary>
        private bool _confirmationInitialized = false;
        private const string _confirmationSectionName = "Section_Confirmation";
        /// <summary>
        /// True while the uninstall work runs; SectionConfirmationCloseAllowed then returns Deny so
        /// the window cannot be closed mid-uninstall.
        /// </summary>
        private bool _confirmationBusy = false;
        /// <summary>
        /// Both flags are written by SectionConfirmationDoWork and read by the completion handler:
        /// a false app flag produces the user-data error message, and a false Wse flag produces the
        /// legacy-uninstaller error.
        /// </summary>
        private bool _confirmationUninstallApp = false;
        private bool _confirmationUninstallWse = false;
        /// <summary>
        /// Decided once in SectionConfirmationInit; it picks between launching the legacy
        /// uninstaller and processing the log in this process.
        /// </summary>
        private bool _useUnwise = false;
        /// <summary>
        /// Result of InstallLog.ProcessLog; null means the log was processed without error.
        /// </summary>
        private WizardData.WizardError _uninstallWizardError = null;
        private bool _needReboot = false;
        /// <summary>
        /// Set when the user picks Ignore on an in-use error; passed to the next ProcessLog call
        /// and then cleared, so it covers exactly one retry.
        /// </summary>
        private bool _skipInUseCheck = false;

        /// <summary>
        /// Set when the Initial worker completes, even on error; SectionInitialNext returns it, so
        /// Next is refused until then.
        /// </summary>
        private bool _initialized = false;
        private WizardData.WizardError _initialErrorMessage = null;

        /// <summary>
        /// _showingDone tracks whether the Next button currently reads Done; _atLastSection is
        /// computed by StartSection and gates that text.
        /// </summary>
        private bool _showingDone = false;
        private bool _sectionDone = false;
        private bool _atLastSection = false;

        /// <summary>
        /// Stays null when the form is built with doApp false; BackgroundWorkerStart then runs the
        /// work synchronously.
        /// </summary>
        private BackgroundWorker _backgroundWorker = null;
        /// <summary>
        /// Set before every Close that ends the wizard normally; when it is false, FormClosing
        /// records a Canceled error.
        /// </summary>
        private bool _isEndOfWizard = false;

        /// <summary>
        /// Built in SectionConfirmationInit and drawn into wizardListSelection by
        /// SectionConfirmationStart.
        /// </summary>
        private WizardChoiceList _confirmationWizardChoiceList = new WizardChoiceList(WizardData.ControlItem.Choice);

        private SetupHelper _setupHelper = new SetupHelper();

        /// <summary>
        /// Current section; every dispatcher switches on it. The constructor moves it to Initial
        /// straight away through StartSection.
        /// </summary>
        private InstallSection _installSection = InstallSection.Confirmation;

        #endregion

        #region Startup, Initialize, and Close...

        // construction
        //
        public MainForm(bool doApp = true)
        {
            // initialize
            //
            Helper.Init(this, Program._xmlFilename);
            InitializeComponent();
            DoubleBuffered = true;

            // if hidden, set up for it
            //
            if (WizardData.HideScreen)
            {
                // Hidden mode shrinks and minimizes the window and removes its border, icon and
                // title; the wizard flow itself stays the same.
                ShowInTaskbar = false;
                WindowState = FormWindowState.Minimized;
                FormBorderStyle = FormBorderStyle.None;
                ShowIcon = false;
                Size = new Size(0, 0);
                Text = "";
            }
            WizardData.MainForm = this;

            // catch window close events
            //
            this.FormClosing += new FormClosingEventHandler(MainForm_FormClosing);
            // KeyPreview lets the form see key presses before the focused control does, so
            // MainForm_KeyDown catches Escape whichever control has focus.
            this.KeyPreview = true;
            this.KeyDown += new KeyEventHandler(MainForm_KeyDown);

            // if app has work, create background worker
            //
            if (doApp)
            {
                // The ProgressChanged and RunWorkerCompleted handlers are raised through the
                // creating thread's WinForms context, so they run on the UI thread and may touch
                // controls.
                _backgroundWorker = new BackgroundWorker();
                _backgroundWorker.DoWork += new DoWorkEventHandler(_backgroundWorker_DoWork);
                _backgroundWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(_backgroundWorker_RunWorkerCompleted);
                _backgroundWorker.ProgressChanged += new ProgressChangedEventHandler(_backgroundWorker_ProgressChanged);
                // Must be true because SectionConfirmationDoWork passes this worker to ProcessLog
                // to report progress; ReportProgress throws when it is false.
                _backgroundWorker.WorkerReportsProgress = true;
            }

            // stuff for helper in general
            //
            HelperInit();

            // start things off...
            //
            StartSection(InstallSection.Initial);
        }

        // check the sections when only one is to be kept
        //
        public static void SetupForOnlyOneSection(InstallSection sectionKeep)
        {
            // Walks the section values below Last and throws when one lacks a case, so a new enum
            // value without a case here fails at run time.
            for (InstallSection section = InstallSection.Initial; section < InstallSection.Last; ++section)
            {
                switch (section)
                {
                    case InstallSection.Initial: break;
                    case InstallSection.Confirmation: break;
                    default: throw new InvalidEnumArgumentException("SetupForOnlyOneSection: missing case statement");
                }
            }
        }

        // check if a section needs setting up
        //
        public bool SetupNeededForSection(InstallSection section)
        {
            // Never set to true, so this returns false for both defined sections; a value outside
            // the enum throws.
            bool needed = false;
            switch (section)
            {
                case InstallSection.Initial: break;
                case InstallSection.Confirmation: break;
                default: throw new InvalidEnumArgumentException("SetupForOnlyOneSection: missing case statement");
            }
            return needed;
        }

        // remove this section
        //
        protected static void SectionConfirmationRemove()
        {
            // Once added, SectionConfirmationInit builds nothing and SectionConfirmationStart
            // returns true, so navigation passes through the section.
            WizardData.RemovedSections.Add(WizardData.WizardSection.Confirmation);
        }

        // work on first, large section of controls
        //
        protected void SectionConfirmationInit()
        {
            // if already setup, nothing to do
            //
            if (_confirmationInitialized)
            {
                return;
            }
            // The flag is set before the removal check, so a removed section is also only examined
            // once.
            _confirmationInitialized = true;
            OsLog.WriteDebugMessage("ConfirmationInit", 0);

            // if this section is not to be included, return
            //
            if (WizardData.RemovedSections.Contains(WizardData.WizardSection.Confirmation))
            {
                OsLog.WriteDebugMessage("section was removed, so do not include any", 0);
                return;
            }

            // set up as needed
            //
            _useUnwise = false;
            // Any non-empty value of KDS_UNINSTALL_UNWISE asks for the legacy uninstaller, but it
            // is only used when Program._uninstallExe is set; otherwise the log is processed here.
            if (!string.IsNullOrEmpty(OsCfg.GetEnv("KDS_UNINSTALL_UNWISE")))
            {
                if (string.IsNullOrEmpty(Program._uninstallExe))
                {
                    OsLog.WriteDebugMessageAlways("*** want to use, but no unwise given; do it ourselves ***");
                }
                else
                {
                    OsLog.WriteDebugMessageAlways("*** run unwise ***");
                    _useUnwise = true;
                }
            }

            // figure out app name
            //
            bool isDrvlet = false;
            // GenericApp and Drvlet both take the "App" variants of the prompt texts, which are
            // formatted with the app name.
            if (WizardData.Type == WizardData.InstallType.GenericApp || WizardData.Type == WizardData.InstallType.Drvlet)
            {
                isDrvlet = true;
            }
            // With an empty Title the name stays empty. With a Title, GenericApp uses AppPrgName
            // and falls back to Title if that is empty; other types use Title. For example,
            // GenericApp with an empty AppPrgName and Title "T" gives "T".
            string appName = WizardData.Title;
            if (!string.IsNullOrEmpty(WizardData.Title))
            {
                appName = "";
                if (WizardData.Type == WizardData.InstallType.GenericApp)
                {
                    appName = WizardData.AppPrgName;
                }
                if (string.IsNullOrEmpty(appName))
                {
                    appName = WizardData.Title;
                }
            }

            // fill selection area
            //
            string wiz0;
            // A known title formats the name into the text; with no title the "Unknown" texts are
            // used, and they take no argument.
            if (!string.IsNullOrEmpty(WizardData.Title))
            {
                wiz0 = string.Format((isDrvlet ? Resources.Strings.Uninstall_TextApp : Resources.Strings.Uninstall_Text), appName);
            }
            else
            {
                wiz0 = (isDrvlet ? Resources.Strings.Uninstall_TextUnknownApp : Resources.Strings.Uninstall_TextUnknown);
            }

            string wiz1;
            // The closing text differs by mode: the "1" variants go with the in-process uninstall
            // and the plain ones with the legacy uninstaller.
            if (_useUnwise)
            {
                wiz1 = Resources.Strings.Uninstall_TextContinue;
                if (isDrvlet)
                {
                    wiz1 = string.Format(Resources.Strings.Uninstall_TextContinueApp, appName);
                }
            }
            else
            {
                wiz1 = Resources.Strings.Uninstall_TextContinue1;
                if (isDrvlet)
                {
                    wiz1 = string.Format(Resources.Strings.Uninstall_TextContinueApp1, appName);
                }
            }

            // Entries are added in this order: the intro text, the optional user-data checkbox,
            // then the closing text.
            _confirmationWizardChoiceList.AddExecute(wiz0, null, null);

            // The checkbox appears only when AppUninstallFlags ends in "1" and an app exe path can
            // be formed, because SectionConfirmationUninstallApp needs that exe to act on the
            // choice.
            if (WizardData.AppUninstallFlags.EndsWith("1") && !string.IsNullOrEmpty(SectionConfirmationAppExe()))
            {
                _confirmationWizardChoiceList.AddChoice(ConfirmationChoice.User, "Uninstall_UserData", true, true);
            }

            _confirmationWizardChoiceList.AddExecute(wiz1, null, null);
        }

        // called when the section is about to run
        //
        protected bool SectionConfirmationStart(bool fromPrevious, bool checkOnly, ref SectionInfo sectionInfo)
        {
            // Indents the log lines of check-only probes so they can be told apart from real
            // starts.
            string prefix = (checkOnly ? "   " : "");
            // Returns true to mean "done here, move on" and false to mean "stay on this section";
            // during a check-only probe, false means the section has content.
            OsLog.WriteDebugMessage(prefix + "SoftwareEulaStart: fromPrevious=" + fromPrevious.ToString() + " checkOnly=" + checkOnly.ToString(), 0);

            // initialize as needed
            //
            SectionConfirmationInit();

            // check if not needed
            //
            if (WizardData.RemovedSections.Contains(WizardData.WizardSection.Confirmation))
            {
                OsLog.WriteDebugMessage(prefix + "   section was removed, so skip it", 0);
                return true;
            }

            // set up
            //
            sectionInfo.Name = _confirmationSectionName;
            sectionInfo.ShowCompletedWhenDone = false;

            // just want to know if we have any entries
            //
            if (checkOnly)
            {
                // Reports that this section has content, which makes StartSection treat an earlier
                // section as not last.
                return false;
            }

            // if coming from a following section, just say we've been initialized
            //
            if (fromPrevious)
            {
                OsLog.WriteDebugMessage(prefix + "   from previous so skip section", 0);
                return true;
            }

            // set up panel for section
            //
            InitializeSection(panelSelection, false, Helper.ButtonVisibility.Enabled, Helper.ButtonVisibility.Enabled, null);
            _confirmationWizardChoiceList.FillPanel(wizardListSelection);

            // for silent mode, click 'yes' in case no buttons are displayed
            //
            if (WizardData.Silent)
            {
                // In silent mode the uninstall starts without waiting for user input.
                OsLog.WriteDebugMessage(prefix + "   slient mode so press Yes", 0);
                wizardButtonYes.PerformClick();
            }

            return false;
        }

        // check if allowed to go to previous...
        //
        protected bool SectionConfirmationPrevious()
        {
            // There is only one step, so leaving the section is always allowed.
            OsLog.WriteDebugMessage("Confirmation: all done, only one step", 0);
            return true;
        }

        // check if allowed to go to next...
        //
        protected bool SectionConfirmationNext()
        {
            OsLog.WriteDebugMessage("Confirmation: all done, only one step", 0);
            return true;
        }

        // check if allowed to install...
        //
        protected bool SectionConfirmationYes()
        {
            OsLog.WriteDebugMessage("Confirmation: user wants to uninstall", 0);
            // Clears any error code left from an earlier attempt, for example before a retry.
            WizardData.ErrorCode = WizardData.WizardError.Codes.NoError;

            // if app exe given, make sure its not running
            //
            string appExe = SectionConfirmationAppExe();
            // Matches running processes by the exe name without extension, and then requires their
            // main module to sit under the app's folder, compared case-insensitively. For example,
            // "C:\P\A\b.exe" matches processes named "b" whose path starts with "C:\P\A".
            if (!string.IsNullOrEmpty(appExe))
            {
                string appFolder = Path.GetDirectoryName(appExe);
                foreach (Process proc in Process.GetProcessesByName(Path.GetFileNameWithoutExtension(appExe).ToLowerInvariant()))
                {
                    if (proc.MainModule.FileName.StartsWith(appFolder, StringComparison.InvariantCultureIgnoreCase))
                    {
                        WizardData.ErrorCode = WizardData.WizardError.Codes.InUse;
                        MessageBox.ShowError(this, Resources.Strings.Error_UninstallInUse, DialogResult.OK);
                        // In silent mode true lets the Yes handler close the wizard with the InUse
                        // code; otherwise false keeps the confirmation panel up for another try.
                        if (WizardData.Silent)
                        {
                            OsLog.WriteDebugMessage("silent mode, so exit", 0);
                            return true;
                        }
                        return false;
                    }
                }
            }

            // if we don't use unwise, do it ourselves...
            //
            if (!_useUnwise)
            {
                OsLog.WriteDebugMessage("Confirmation: do uninstall", 0);
                SectionConfirmationUpdateProgress(0);
                InitializeSection(panelInstructions, false, Helper.ButtonVisibility.Disabled, Helper.ButtonVisibility.Disabled,
                    Resources.Strings.PleaseWait_Preparing);
                labelInstructions.Text = "";
            }

            // display busy and allow work to be done
            //
            SectionConfirmationShowBusy(true);
            BackgroundWorkerStart();

            return false;
        }

        // check if they're sure...
        //
        protected bool SectionConfirmationNo()
        {
            // Returning true makes the No handler close the form; the refusal ends with Canceled.
            OsLog.WriteDebugMessage("Confirmation: doesn't want to uninstall", 0);
            WizardData.SetError(new WizardData.WizardError(WizardData.WizardError.Codes.Canceled, "", "", "", ""));
            return true;
        }

        // see if closing is okay
        //
        protected CloseType SectionConfirmationCloseAllowed()
        {
            OsLog.WriteDebugMessage("ConfirmationCloseAllowed", 0);
            // Closing is refused while the uninstall work is running.
            if (_confirmationBusy)
            {
                return CloseType.Deny;
            }
            return CloseType.Ok;
        }

        // do clean up
        //
        protected CloseType SectionConfirmationClosePerform()
        {
            OsLog.WriteDebugMessage("ConfirmationClosePerform", 0);
            return CloseType.Ok;
        }

        // do task...
        //		
        protected void SectionConfirmationDoWork(object sender, DoWorkEventArgs e)
        {
            // The sender is null when no worker exists and BackgroundWorkerStart runs this
            // synchronously, so worker may be null.
            BackgroundWorker worker = sender as BackgroundWorker;
            OsLog.WriteDebugMessage("ConfirmationDoWork", 0);

            // Both flags start as success and are cleared on failure; the completion handler turns
            // each false flag into its own error message.
            _confirmationUninstallApp = true;
            _confirmationUninstallWse = true;

            // perform app uninstall as needed
            //
            if (!SectionConfirmationUninstallApp())
            {
                _confirmationUninstallApp = false;
                _confirmationUninstallWse = false;
                return;
            }

            // make sure we have log file
            //
            if (!File.Exists(Program._uninstallLog))
            {
                OsLog.WriteMessage("   ***could not find log file: " + Program._uninstallLog, 0);
                _confirmationUninstallWse = false;
                return;
            }

            // do work of uninstalling...
            //
            if (_useUnwise)
            {
                if (!SectionConfirmationVerifyUninstallExe())
                {
                    _confirmationUninstallWse = false;
                }
                return;
            }

            // process log file
            //
            bool cfgmgrStart = SectionConfirmationCfgMgr(true, true);
            InstallLog installLog = new InstallLog();
            // ProcessLog uses the worker to report InstallLog.Status progress. _skipInUseCheck is
            // passed once and cleared, so an Ignore answer does not carry over into a later retry.
            _uninstallWizardError = installLog.ProcessLog(Program._uninstallLog, worker, Program._is64bitLog, _skipInUseCheck, out _needReboot);
            _skipInUseCheck = false;

            // make sure reboot is needed if cfg mgr didn't start
            //
            _needReboot |= !cfgmgrStart;
            // The restart only acts if the earlier stop succeeded and set _cfgmgrStopped.
            _needReboot |= !SectionConfirmationCfgMgr(false);

            // update progress as needed
            //
            if (_uninstallWizardError == null)
            {
                // The bar is filled only when the log processed without error.
                if (worker != null)
                {
                    worker.ReportProgress(100);
                }
                else
                {
                    SectionConfirmationUpdateProgress(100);
                }
            }
            // Delays completion by 250 ms, so the final progress state stays on screen at least
            // that long.
            System.Threading.Thread.Sleep(250);
        }

        // handle progress changes...
        //
        protected void SectionConfirmationProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            OsLog.WriteDebugMessage("ConfirmationProgressChanged", 0);
            // Sizes the bar from the reported percentage, then shows the step counts from
            // InstallLog.Status in the prompt label, for example step 3 of 10.
            SectionConfirmationUpdateProgress(e.ProgressPercentage);

            // see if there is status info...
            //
            if (e.UserState != null && e.UserState is InstallLog.Status)
            {
                InstallLog.Status info = (InstallLog.Status)e.UserState;
                OsLog.WriteDebugMessage("   status: " + info.Step.ToString() + " " + info.StepTotal.ToString(), 0);
                labelPrompt.Text = string.Format(Resources.Strings.Uninstall_Status, info.Step, info.StepTotal);
            }
        }

        // handle completion...
        //
        protected CompletedType SectionConfirmationRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            OsLog.WriteDebugMessage("ConfirmationRunWorkerCompleted", 0);
            // Every path ends the wizard unless the user asks for a retry on an in-use error.
            CompletedType completed = CompletedType.Close;

            // if 'app' uninstall needed and didn't work, say so
            //
            if (!_confirmationUninstallApp)
            {
                // Busy is dropped while each message box is open, which clears the wait cursor,
                // and is restored afterwards until the final reset below.
                SectionConfirmationShowBusy(false);
                MessageBox.ShowError(this, Resources.Strings.Error_UninstallerUser, DialogResult.OK);
                SectionConfirmationShowBusy(true);
            }

            // do work of uninstalling...
            //
            if (_useUnwise)
            {
                // Short-circuit: the launch is only attempted when the exe check succeeded. The
                // launched uninstaller is not waited for, and success means only that it started.
                if (!_confirmationUninstallWse || !SectionConfirmationUninstallWise())
                {
                    SectionConfirmationShowBusy(false);
                    WizardData.ErrorCode = WizardData.WizardError.Codes.MissingFile;
                    MessageBox.ShowError(this, Resources.Strings.Error_UninstallerUnwise, DialogResult.OK);
                    SectionConfirmationShowBusy(true);
                }
            }
            else if (_uninstallWizardError != null)
            {
                // give message about error, with retry option as appropriate...
                //
                if (_needReboot)
                {
                    // WizardError is a reference type (it is assigned null), so info aliases
                    // _uninstallWizardError and the note is appended to the shared error text.
                    WizardData.WizardError info = _uninstallWizardError;
                    info.Text += "\r\n" + Resources.Strings.Uninstall_RebootRequiredNote;
                }
                SectionConfirmationShowBusy(false);
                // In-use errors offer Abort, Retry and Ignore, with Retry as the default. Ignore
                // retries with the in-use check skipped, Retry retries with the check, and
                // anything else closes. This branch does not set ErrorCode.
                if (_uninstallWizardError.Code == WizardData.WizardError.Codes.InUse)
                {
                    DialogResult result = MessageBox.ShowError(this, _uninstallWizardError.Text,
                        DialogResult.Ignore,
                        MessageBoxButtons.AbortRetryIgnore,
                        MessageBoxDefaultButton.Button2);
                    if (result == DialogResult.Ignore)
                    {
                        completed = CompletedType.RetryAndYes;
                        _skipInUseCheck = true;
                    }
                    else if (result == DialogResult.Retry)
                    {
                        completed = CompletedType.RetryAndYes;
                    }
                    else
                    {
                        completed = CompletedType.Close;
                    }
                }
                else
                {
                    // Other errors are shown once and their code is stored as the wizard's result.
                    MessageBox.ShowError(this, _uninstallWizardError.Text);
                    WizardData.ErrorCode = _uninstallWizardError.Code;
                }
                SectionConfirmationShowBusy(true);
            }
            else if (_needReboot)
            {
                // a reboot is needed
                //
                SectionConfirmationShowBusy(false);
                WizardData.ErrorCode = WizardData.WizardError.Codes.Reboot;
                MessageBox.ShowError(this, Resources.Strings.Uninstall_RebootRequired, DialogResult.OK);
                SectionConfirmationShowBusy(true);
            }

            // all done...
            //
            SectionConfirmationShowBusy(false);
            return completed;
        }

        //child versions of the above
        //
        private void SectionConfirmationUpdateProgress(int percent)
        {
            OsLog.WriteDebugMessage("SectionConfirmationUpdateProgress", 0);

            // set status of progress bar...
            //
            if (percent <= 0)
            {
                panelProgress.Visible = false;
                return;
            }
            if (percent > 100)
            {
                percent = 100;
            }

            // show progress bar and set its width
            //
            OsLog.WriteDebugMessage("   percent: " + percent.ToString(), 0);
            // The width is multiplied before dividing to keep integer precision. For example, a
            // divider 510 px wide at 37% gives 18870 / 100 = 188 px.
            panelProgress.Width = (panelDivider.Width * percent) / 100;
            panelProgress.Visible = true;
        }

        // handle the uninstaller exe...
        //
        private bool SectionConfirmationVerifyUninstallExe()
        {
            // if exe exists, nothing to do
            //
            if (File.Exists(Program._uninstallExe))
            {
                // An existing exe is used as it is; only a missing one goes through the resource
                // fallback.
                OsLog.WriteDebugMessage("Uninstall exe - exists: " + Program._uninstallExe, 0);
                return true;
            }
            string resName = null;
            string exeName = null;
            byte[] bytes = null;
            OsLog.WriteDebugMessage("Uninstall exe - missing: " + Program._uninstallExe, 0);

            // if its unwise.exe, try the resource for it
            //
            if (Program._uninstallExe.ToUpperInvariant().EndsWith("UNWISE.EXE"))
            {
                OsLog.WriteDebugMessage("Uninstall exe - have unwise exe resource", 0);
                resName = "UNWISE";
                exeName = "UNWISE.EXE";
            }
            else
            {
                OsLog.WriteMessage("Uninstall exe - missing and no resource support for it: " + Program._uninstallExe, 0);
                return false;
            }

            // make sure it exists
            //
            if (resName == null || !OsResource.Exists(resName))
            {
                OsLog.WriteMessage("Uninstall exe - missing and resource '" + resName + "' missing: " + Program._uninstallExe, 0);
                return false;
            }

            // get bytes
            //
            bytes = OsResource.GetBytes(resName);
            if (bytes == null)
            {
                OsLog.WriteMessage("Uninstall exe - missing and unable to load '" + resName + "' for it: " + Program._uninstallExe, 0);
                return false;
            }

            // save exe
            //
            try
            {
                // Program._uninstallExe is repointed to the path from OsCfg.GetLogFile before the
                // write, so the later launch uses the extracted copy.
                Program._uninstallExe = OsCfg.GetLogFile(exeName);
                OsLog.WriteDebugMessageAlways("Uninstall exe - missing so using resource '" + resName + "' for it: " + Program._uninstallExe);
                File.WriteAllBytes(Program._uninstallExe, bytes);
            }
            catch (Exception e)
            {
                OsLog.WriteMessage("Uninstall exe - missing and unable save '" + resName + "' for it: " + Program._uninstallExe + "; " + e.Message, 0);
                return false;
            }

            // that worked
            //
            OsLog.WriteDebugMessage("Uninstall exe - exe replaced with resource", 0);
            return true;
        }

        // handle uninstalling app part as needed...
        //
        protected bool SectionConfirmationUninstallApp()
        {
            OsLog.WriteDebugMessage("ConfirmationUninstallApp", 0);

            // check if anything needs to be done
            //
            int uiSelected = 0;
            // Builds a bit mask of the checked options; the user-data box is bit 1, so a checked
            // box passes "-ui 1" and an unchecked box returns without doing anything.
            if (_confirmationWizardChoiceList.IsChecked(ConfirmationChoice.User))
            {
                uiSelected |= 1;
            }
            if (uiSelected == 0)
            {
                return true;
            }

            // do it
            //
            Environment.SetEnvironmentVariable("KDS_UNINSTALL_WIZARD", "true");
            string appExe = SectionConfirmationAppExe();
            // No configured exe counts as nothing to do and returns true; a configured but absent
            // file counts as a failure.
            if (string.IsNullOrEmpty(appExe))
            {
                OsLog.WriteDebugMessageAlways("   ***said to call app, but no app given");
                return true;
            }
            if (!File.Exists(appExe))
            {
                OsLog.WriteMessage("   ***could not find app: " + appExe, 0);
                return false;
            }
            string parameters = "-ui " + uiSelected.ToString();
            Process proc = new Process();
            proc.StartInfo = new ProcessStartInfo(appExe, parameters);
            OsLog.WriteDebugMessage("   execute: " + appExe + " " + parameters, 0);
            try
            {
                if (!proc.Start())
                {
                    OsLog.WriteMessage("   ***could not start app", 0);
                    return false;
                }
                // Blocks the worker until the app exits; any non-zero exit code fails the
                // uninstall, and so does an exception on start.
                proc.WaitForExit();
                int ret = proc.ExitCode;
                if (ret != 0)
                {
                    OsLog.WriteMessage("   ***app failed " + ret.ToString(), 0);
                    return false;
                }
            }
            catch (Exception e)
            {
                OsLog.WriteMessage("   ***exception starting app " + e.Message, 0);
                return false;
            }

            // all done...
            //
            return true;
        }

        // handle running uninstall with UnWise.exe
        //
        private bool SectionConfirmationUninstallWise()
        {
            // Runs on the UI thread from the completion handler and returns as soon as the process
            // starts, so the wizard can close while the uninstaller runs.
            OsLog.WriteDebugMessage("ConfirmationUninstallWise", 0);

            // execute from folder containing uninstall exe...
            //
            Process proc = new Process();
            string fullname = Program._uninstallExe;
            // Passes "/s" and the log path in quotes so that paths containing spaces arrive as one
            // argument.
            string parameters = "/s \"" + Program._uninstallLog + "\"";
            proc.StartInfo =  new ProcessStartInfo(fullname, parameters);
            OsLog.WriteDebugMessage("   execute: " + fullname + " " + parameters, 0);

            // process log...
            //
            try
            {
                if (!proc.Start())
                {
                    OsLog.WriteMessage("   ***could not start exe", 0);
                    return false;
                }
            }
            catch (Exception e)
            {
                OsLog.WriteMessage("   ***exception starting exe " + e.Message, 0);
                return false;
            }

            // all done...
            //
            return true;
        }

        // handle exe for app uninstalling...
        //
        private string SectionConfirmationAppExe()
        {
            // Both parts are needed. For example, AppPrgFile "A" and AppPrgLnkTo "b.exe" give
            // Program Files\A\b.exe; if either is empty the result is "", which callers read as
            // "no app".
            if (string.IsNullOrEmpty(WizardData.AppPrgFile) || string.IsNullOrEmpty(WizardData.AppPrgLnkTo))
            {
                return "";
            }
            return OsFile.PathAppend(OsFile.PathAppend(OsFile.GetPathProgramFiles(), WizardData.AppPrgFile), WizardData.AppPrgLnkTo);
        }

        // if busy, display this...
        //
        private void SectionConfirmationShowBusy(bool showBusy = false)
        {
            // Doubles as the close guard: while it is true, SectionConfirmationCloseAllowed
            // returns Deny.
            _confirmationBusy = showBusy;
            panelSelection.Enabled = !showBusy;
            Helper.WaitCursor = showBusy;
            Helper.ShowButton(wizardButtonYes, showBusy ? Helper.ButtonVisibility.Disabled : Helper.ButtonVisibility.Enabled);
            Helper.ShowButton(wizardButtonNo, showBusy ? Helper.ButtonVisibility.Disabled : Helper.ButtonVisibility.Enabled);
        }

        // start cfgmgr as needed
        //
        private bool SectionConfirmationCfgMgr(bool stop, bool callHelper = false)
        {
            // nothing to do if not drvlet
            //
            if (WizardData.Type != WizardData.InstallType.Drvlet)
            {
                return true;
            }

            // get helper stuff as needed
            //
            if (callHelper)
            {
                // A forced helper run makes the next step call _setupHelper.Run again instead of
                // reusing an earlier result.
                _setupHelperRun = false;
            }

            // if restarting, need to have stopped it
            //
            if (stop)
            {
                // Clearing the flag before stopping means a failed or skipped stop also makes the
                // later restart do nothing.
                _cfgmgrStopped = false;
            }
            else if (!_cfgmgrStopped)
            {
                // A restart without a recorded stop does nothing and reports success.
                return true;
            }

            // get cfgmgr program
            //
            if (!_setupHelperRun)
            {
                // The helper runs at most once per cycle; an error from it aborts with false.
                _setupHelperRun = true;
                WizardData.WizardError info = _setupHelper.Run();
                if (info != null)
                {
                    OsLog.WriteMessage("no helper info: " + info.Code.ToString(), 0);
                    return false;
                }
            }
            // The cfgmgr path comes from the helper's Drivers section, item "Cfgmgr", value
            // "PcFile"; if it is missing the call fails.
            string cfgmgr = _setupHelper.GetItemValue(SetupHelper.Section.Drivers, "Cfgmgr", "PcFile");
            if (string.IsNullOrEmpty(cfgmgr))
            {
                OsLog.WriteMessage("no cfgmgr file info", 0);
                return false;
            }

            // if its not there (expected), its ok to ignore...
            //
            if (!OsFile.Exists(cfgmgr))
            {
                // An absent cfgmgr file is accepted: no stop is recorded, so the restart is
                // skipped as well.
                return true;
            }

            // stop it / start it...
            //
            int nr = 0;
            // "-ox" is passed to stop and "-os" to start; nr receives a number from the run that
            // is logged together with the error code on failure.
            WizardData.WizardError.Codes code = Helper.RunExe(cfgmgr, stop ? "-ox" : "-os", out nr);
            if (code != WizardData.WizardError.Codes.NoError)
            {
                string text = "unable to " + (stop ? "stop" : "start") + " cfgmgr";
                OsLog.WriteMessage(text + " (" + nr.ToString() + "): " + code.ToString(), 0);
                return false;
            }

            // update status...
            //
            if (stop)
            {
                // Only a successful stop arms the restart.
                _cfgmgrStopped = true;
            }
            return true;
        }

        // initialize the first section
        //
        protected void SectionInitialInit()
        {
            OsLog.WriteDebugMessage("InitialInit", 0);
        }

        // called when the first section is about to run
        //
        protected bool SectionInitialStart(bool fromPrevious, bool checkOnly, ref SectionInfo sectionInfo)
        {
            string prefix = (checkOnly ? "   " : "");
            OsLog.WriteDebugMessage(prefix + "InitialStart: fromPrevious=" + fromPrevious.ToString() + " checkOnly=" + checkOnly.ToString(), 0);

            // set up
            //
            sectionInfo.Name = null;
            // The Initial section has no name, so nothing is set to be named for it.
            sectionInfo.ShowCompletedWhenDone = false;

            // just want to know if we have any entries
            //
            if (checkOnly)
            {
                // The Initial section always reports content to probes.
                OsLog.WriteDebugMessage(prefix + "   we have steps", 0);
                return false;
            }

            // set up panel for section
            //
            Helper.ButtonVisibility next = (_initialized ? Helper.ButtonVisibility.Enabled : Helper.ButtonVisibility.Disabled);
            Helper.ButtonVisibility previous = Helper.ButtonVisibility.Disabled;
            labelInstructions.Text = Resources.Strings.PleaseWait_Preparing;
            InitializeSection(panelInstructions, true, previous, next, null, true);

            // first time through, do the initialization work
            //
            if (!_initialized)
            {
                // The first pass starts the worker; its completion handler presses Next. Later
                // passes, such as coming back with Previous, press Next here to move straight on.
                OsLog.WriteDebugMessage(prefix + "   do first time initialization", 0);
                _initialErrorMessage = null;
                BackgroundWorkerStart();
                return false;
            }

            wizardButtonNext.PerformClick();
            return false;
        }

        // check if allowed to go to previous...
        //
        protected bool SectionInitialPrevious()
        {
            OsLog.WriteDebugMessage("InitialPrevious: all done, only one step", 0);
            return true;
        }

        // check if allowed to go to next...
        //
        protected bool SectionInitialNext()
        {
            // Next is allowed only after the initial work has completed.
            OsLog.WriteDebugMessage("InitialNext: done=" + _initialized.ToString(), 0);
            return _initialized;
        }

        // see if closing is okay
        //
        protected CloseType SectionInitialCloseAllowed()
        {
            OsLog.WriteDebugMessage("InitialCloseAllowed", 0);
            return CloseType.Ok;
        }

        // do clean up
        //
        protected CloseType SectionInitialClosePerform()
        {
            OsLog.WriteDebugMessage("InitialClosePerform", 0);
            return CloseType.Ok;
        }

        // do task...
        //
        protected void SectionInitialDoWork(object sender, DoWorkEventArgs e)
        {
            Helper.SetLanguage();
            OsLog.WriteDebugMessage("InitalDoWork", 0);

            // make sure we are in the right folder
            //
            if (OsFile.PathSplit(Helper.RootDirectory) != "unwizard")
            {
                OsLog.WriteMessage("   not within a 'wizard' folder: " + Helper.RootDirectory, 0);
                _initialErrorMessage = new WizardData.WizardError(WizardData.WizardError.Codes.MissingFile, Resources.Strings.Error_InstallFile, "unwizard", "", "");
                return;
            }

            // read the wizard settings
            //
            WizardData.ReadXml(Helper.WizardXml, true);
            // WizardXml.GetError returns the errors from reading the XML; null means the settings
            // loaded.
            _initialErrorMessage = WizardXml.GetError(true);
        }

        // handle progress changes...
        //
        protected void SectionInitialProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            OsLog.WriteDebugMessage("InitialProgressChanged", 0);
        }

        // handle completion...
        //
        protected CompletedType SectionInitialRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            OsLog.WriteDebugMessage("InitalRunWorkerCompleted", 0);
            // Set before the error check, so Next becomes allowed even though an error then closes
            // the wizard.
            _initialized = true;

            // report any error and quit
            //
            if (_initialErrorMessage != null)
            {
                // The error is shown, stored with WizardData.SetError, and Close is returned,
                // which ends the wizard without recording a Canceled error.
                MessageBox.ShowError(this, _initialErrorMessage.Text, DialogResult.OK);
                WizardData.SetError(_initialErrorMessage);
                return CompletedType.Close;
            }

            // move on to the next section
            //
            Helper.ShowButton(wizardButtonNext, Helper.ButtonVisibility.Enabled);
            // Enabling Next before the programmatic click moves the wizard into Confirmation
            // through wizardButtonNext_Click.
            wizardButtonNext.PerformClick();
            return CompletedType.Ok;
        }

        #endregion

        #region Actions on the top form...

        // check if user wants to exit early
        //
        private void MainForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Close reasons other than UserClosing skip every check and leave the default Deny
            // value unused.
            CloseType closeType = CloseType.Deny;
            if (e.CloseReason == CloseReason.UserClosing)
            {
                // Prepared up front but recorded only if the close goes ahead and the wizard has
                // not reached a normal end.
                WizardData.WizardError previousError = new WizardData.WizardError(WizardData.WizardError.Codes.Canceled, "", "", "", "");

                // see if okay to close
                //
                switch (_installSection)
                {
                    // The current section decides first whether closing is allowed at all.
                    case InstallSection.Initial: closeType = SectionInitialCloseAllowed(); break;
                    case InstallSection.Confirmation: closeType = SectionConfirmationCloseAllowed(); break;
                    default: throw new InvalidEnumArgumentException("MainForm: CloseAllowed missing case statement");
                }
                switch (closeType)
                {
                    case CloseType.Ok: break;
                    case CloseType.Prompt: break;
                    case CloseType.Deny: e.Cancel = true; break;
                    default: throw new InvalidEnumArgumentException("MainForm_FormClosing() missing case statement");
                }

                // perform close as needed
                //
                if (!e.Cancel)
                {
                    // Clean-up runs only once the close has been allowed; a non-Ok result from it
                    // still cancels the close.
                    switch (_installSection)
                    {
                        case InstallSection.Initial: closeType = SectionInitialClosePerform(); break;
                        case InstallSection.Confirmation: closeType = SectionConfirmationClosePerform(); break;
                        default: throw new InvalidEnumArgumentException("MainForm: ClosePerform missing case statement");
                    }
                    if (closeType != CloseType.Ok)
                    {
                        e.Cancel = true;
                    }
                    if (!_isEndOfWizard)
                    {
                        WizardData.SetError(previousError);
                    }
                }
            }
        }

        // handle a key press event...
        //
        private void MainForm_KeyDown(object sender, KeyEventArgs e)
        {
            // The log names this key value as Escape; closing this way does not set
            // _isEndOfWizard, so a Canceled error is recorded.
            if (e.KeyValue == 0x1b)
            {
                OsLog.WriteDebugMessage("Escape key was pressed", 0);
                Close();
            }
        }

        // start a section
        //
        private bool StartSection(InstallSection section, bool fromPrevious = false, bool checkOnly = false)
        {
            // Overload for callers that do not need the SectionInfo the section fills in.
            SectionInfo sectionInfo = new SectionInfo();
            return StartSection(section, fromPrevious, checkOnly, ref sectionInfo);
        }

        // start a section
        //
        private bool StartSection(InstallSection section, bool fromPrevious, bool checkOnly, ref SectionInfo sectionInfo)
        {
            bool result = true;
            if (!checkOnly)
            {
                OsLog.WriteDebugMessage("StartSection: " + section.ToString() + "(was " + _installSection.ToString() + ")", 0);
                // Real starts (not probes) switch the current section, which every event
                // dispatcher then follows.
                _installSection = section;

                // are there more sections?...
                //
                result = true;
                // Probes each later section with checkOnly; the first probe that returns false
                // means content follows, so this is not the last section. From Confirmation the
                // loop starts past Last and does not run, giving true. Initial is not probed and
                // counts as last.
                if (section != InstallSection.Initial)
                {
                    for (InstallSection check = section+1; result && (check <= InstallSection.Last); ++check)
                    {
                        result = StartSection(check, false, true);
                    }
                }
                // Read by the Done setter to decide whether the Next button may read Done.
                _atLastSection = result;
                OsLog.WriteDebugMessage("   is last section=" + result.ToString(), 0);
            }

            // perform section
            //
            switch (section)
            {
                // The result is the section's Start value: true means pass through, false means
                // the section is showing and waiting.
                case InstallSection.Initial: result = SectionInitialStart(fromPrevious, checkOnly, ref sectionInfo); break;
                case InstallSection.Confirmation: result = SectionConfirmationStart(fromPrevious, checkOnly, ref sectionInfo); break;
                default: throw new InvalidEnumArgumentException("MainForm: SetSection() missing case statement");
            }

            return result;
        }

        // process exit button
        // 
        private void wizardButtonExit_Click(object sender, EventArgs e)
        {
            OsLog.WriteDebugMessage("Exit button was pressed", 0);
            // A plain close that goes through FormClosing; _isEndOfWizard is not set here.
            this.Close();
        }

        // process previous button
        //
        private void wizardButtonPrevious_Click(object sender, EventArgs e)
        {
            OsLog.WriteDebugMessage(">>>Previous button was pressed", 0);

            // tell the current section to do its previous thing...
            //
            bool okay;
            switch (_installSection)
            {
                case InstallSection.Initial: okay = SectionInitialPrevious(); break;
                case InstallSection.Confirmation: okay = SectionConfirmationPrevious(); break;
                default: throw new InvalidEnumArgumentException("MainForm: Next() missing case statement");
            }

            // start the previous section...
            //
            if (_installSection == InstallSection.Initial)
            {
                // From Initial, Confirmation is started with fromPrevious true, which returns true
                // at once.
                okay = StartSection(InstallSection.Confirmation, true);
            }
            // Steps backwards while each Start returns true, stopping at the first section that
            // shows itself or at Initial, whose Start returns false.
            while (okay && (_installSection != InstallSection.Initial))
            {
                okay = StartSection(_installSection - 1, true);
            }
        }

        // process next button
        //
        private void wizardButtonNext_Click(object sender, EventArgs e)
        {
            OsLog.WriteDebugMessage(">>>Next: pressed", 0);

            // tell the current section to do its next thing...
            //
            bool okay;
            switch (_installSection)
            {
                case InstallSection.Initial: okay = SectionInitialNext(); break;
                case InstallSection.Confirmation: okay = SectionConfirmationNext(); break;
                default: throw new InvalidEnumArgumentException("MainForm: Next() missing case statement");
            }

            // start the next section...
            //
            for (; okay && (_installSection < InstallSection.Last); )
            {
                okay = StartSection(_installSection + 1);
            }

            // if done, exit program
            //
            if (okay)
            {
                OsLog.WriteDebugMessage("   at end of wizard, so exit", 0);
                _isEndOfWizard = true;
                this.Close();
            }
        }

        // process 'yes' button
        //
        private void wizardButtonYes_Click(object sender, EventArgs e)
        {
            bool exit = false;
            OsLog.WriteDebugMessage(">>>Yes button was pressed", 0);

            // tell the current section to do its thing...
            //
            switch (_installSection)
            {
                // Initial has no Yes action, so the press is ignored there.
                case InstallSection.Initial: break;
                case InstallSection.Confirmation: exit = SectionConfirmationYes(); break;
                default: throw new InvalidEnumArgumentException("MainForm: Yes() missing case statement");
            }

            // start the next section...
            //
            if (exit)
            {
                OsLog.WriteDebugMessage("   asked to end wizard, so exit", 0);
                _isEndOfWizard = true;
                this.Close();
            }
        }

        // process 'no' button
        //
        private void wizardButtonNo_Click(object sender, EventArgs e)
        {
            bool exit = false;
            OsLog.WriteDebugMessage(">>>No button was pressed", 0);

            // tell the current section to do its thing...
            //
            switch (_installSection)
            {
                case InstallSection.Initial: break;
                case InstallSection.Confirmation: exit = SectionConfirmationNo(); break;
                default: throw new InvalidEnumArgumentException("MainForm: No() missing case statement");
            }

            // start the next section...
            //
            if (exit)
            {
                OsLog.WriteDebugMessage("   asked to end wizard, so exit", 0);
                _isEndOfWizard = true;
                this.Close();
            }
        }

        // worker thread doing work
        //
        private void _backgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            OsLog.WriteDebugMessage("_backgroundWorker_DoWork: " + _installSection.ToString(), 0);
            // Dispatches on _installSection as it is when the work runs, so the section must not
            // change while the worker is busy.
            switch (_installSection)
            {
                case InstallSection.Initial: SectionInitialDoWork(sender, e); break;
                case InstallSection.Confirmation: SectionConfirmationDoWork(sender, e); break;
                default: throw new InvalidEnumArgumentException("MainForm: DoWork() missing case statement");
            }
        }

        // progress from background worker thread
        //
        private void _backgroundWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            OsLog.WriteDebugMessage("_backgroundWorker_ProgressChanged: " + _installSection.ToString(), 0);
            switch (_installSection)
            {
                case InstallSection.Initial: SectionInitialProgressChanged(sender, e); break;
                case InstallSection.Confirmation: SectionConfirmationProgressChanged(sender, e); break;
                default: throw new InvalidEnumArgumentException("MainForm: ProgressChanged() missing case statement");
            }
        }

        // completion of backgroun worker thread
        //
        private void _backgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            CompletedType completed = CompletedType.Ok;

            // give current section a chance to do something...
            //
            OsLog.WriteDebugMessage("_backgroundWorker_RunWorkerCompleted: " + _installSection.ToString(), 0);
            // The wait cursor is cleared before the section handler runs, so any message boxes it
            // shows use the normal cursor.
            Helper.WaitCursor = false;
            switch (_installSection)
            {
                case InstallSection.Initial: completed = SectionInitialRunWorkerCompleted(sender, e); break;
                case InstallSection.Confirmation: completed = SectionConfirmationRunWorkerCompleted(sender, e); break;
                default: throw new InvalidEnumArgumentException("MainForm: RunWorkerComplete() missing case statement");
            }

            // handle result...
            //
            switch (completed)
            {
                case CompletedType.Ok: break;
                // Close marks a normal end, while Failed leaves _isEndOfWizard false, so
                // FormClosing records a Canceled error.
                case CompletedType.Close: _isEndOfWizard = true; this.Close(); break;
                case CompletedType.Failed: this.Close(); break;
                case CompletedType.Retry: StartSection(_installSection); break;
                // The section is restarted to redraw its panel, then Yes is pressed again, which
                // re-runs the in-use check and the uninstall work.
                case CompletedType.RetryAndYes: StartSection(_installSection); wizardButtonYes_Click(null, EventArgs.Empty); break;
                default: throw new InvalidEnumArgumentException("MainForm: _backgroundWorker_RunWorkerCompleted() missing case statement");
            }
        }

        // set up the texts of the buttons and the title
        //
        protected void HelperInit()
        {
            wizardButtonNext.Text = Resources.Strings.ButtonNext;
            wizardButtonPrev.Text = Resources.Strings.ButtonPrevious;
            wizardButtonYes.Text = Resources.Strings.ButtonYes;
            wizardButtonNo.Text = Resources.Strings.ButtonNo;
            // Hidden mode keeps the empty title set in the constructor; otherwise an empty Title
            // falls back to the Unknown resource string.
            if (!WizardData.HideScreen)
            {
                Text = WizardData.Title;
                if (Text == "")
                {
                    Text = Resources.Strings.Uninstall_TitleUnknown;
                }
            }
        }

        // show the panel of a section and set up the buttons
        //
        protected void InitializeSection(Panel panel, bool isPrevNextStyle, Helper.ButtonVisibility previous, Helper.ButtonVisibility next, string prompt, bool isMainScreen = false)
        {
            // Read once; applied to panelMain only on the main screen, and to the navigation table
            // only when it is not Color.Empty.
            Color background = WizardData.ColorBackground;
            OsLog.WriteDebugMessage(">>>InitializeSection: " + (panel == null ? "null" : panel.Name), 0);
            // Paired with ResumeLayout(true) at the end, so the panel swaps and button changes are
            // laid out once.
            SuspendLayout();
            panelSections.Visible = true;

            // set up the prompt
            //
            if (prompt == null)
            {
                labelPrompt.Text = "";
                labelPrompt.Visible = false;
                panelDivider.Visible = false;
            }
            else
            {
                labelPrompt.Text = prompt;
                labelPrompt.Visible = true;
                panelDivider.Visible = true;
            }
            if (isMainScreen)
            {
                panelMain.BackColor = background;
            }

            // show the wanted panel
            //
            foreach (Control control in Controls)
            {
                if (control is Panel && !(control is TableLayoutPanel) && control == panel && control != panelMain)
                {
                    if (panel == panelImageOnly)
                    {
                        Helper.LoadImage(null, false, panelImageOnly, false, null, null, null, true);
                    }
                    control.Visible = true;
                }
            }

            // hide the other panels
            //
            foreach (Control control in Controls)
            {
                // Hides every other top-level panel except panelMain, panelSections and
                // panelDivider, which stay as they are.
                if (control is Panel && !(control is TableLayoutPanel) && control != panel && control != panelMain && control != panelSections && control != panelDivider)
                {
                    control.Visible = false;
                }
            }

            // set up the buttons
            //
            Done = false;
            // Prev/Next style shows Prev and Next with the given values and hides Yes and No;
            // otherwise Yes takes the previous value and No the next. The main screen hides Prev
            // and Next in both cases.
            Helper.ShowButton(wizardButtonPrev, (isMainScreen || !isPrevNextStyle) ? Helper.ButtonVisibility.Hidden : previous);
            Helper.ShowButton(wizardButtonNext, (isMainScreen || !isPrevNextStyle) ? Helper.ButtonVisibility.Hidden : next);
            Helper.ShowButton(wizardButtonYes, isPrevNextStyle ? Helper.ButtonVisibility.Hidden : previous);
            Helper.ShowButton(wizardButtonNo, isPrevNextStyle ? Helper.ButtonVisibility.Hidden : next);
            if (background != Color.Empty)
            {
                tablelayoutpanelNav.BackColor = background;
            }
            ResumeLayout(true);
            // Setting TopMost on around Update raises the window to the front without leaving it
            // always on top.
            TopMost = true;
            Update();
            TopMost = false;
        }

        // start the work of the current section
        //
        protected void BackgroundWorkerStart(object arguement = null)
        {
            if (_backgroundWorker != null)
            {
                // The caller must not start work while BackgroundWorkerBusy is true, because
                // RunWorkerAsync throws when the worker is already running.
                Helper.WaitCursor = true;
                _backgroundWorker.RunWorkerAsync(arguement);
                return;
            }
            // Without a worker both handlers run synchronously on the calling thread with null
            // sender and arguments, so the section handlers must accept nulls.
            _backgroundWorker_DoWork(null, null);
            _backgroundWorker_RunWorkerCompleted(null, null);
        }

        // check if the work is still going on
        //
        protected bool BackgroundWorkerBusy()
        {
            // Always false when no worker was created.
            return _backgroundWorker != null && _backgroundWorker.IsBusy;
        }

        // handle the display of 'Done' on the next button...
        //
        protected bool Done
        {
            get { return _sectionDone; }
            set
            {
                _sectionDone = value;
                // Done is shown only on the last section, and is switched back to Next whenever
                // the value turns false.
                if (value && !_showingDone && _atLastSection)
                {
                    wizardButtonNext.Text = Resources.Strings.ButtonDone;
                    _showingDone = true;
                    OsLog.WriteDebugMessage("   show 'Done'", 0);
                }
                else if (!value && _showingDone)
                {
                    wizardButtonNext.Text = Resources.Strings.ButtonNext;
                    _showingDone = false;
                    OsLog.WriteDebugMessage("   hide 'Done'", 0);
                }
            }
        }

        #endregion
    }
}
