/*
 * Runs the installer wizard window, moving through ordered install sections and, inside the
 * hardware section, through ordered hardware steps. StartSection and SectionHardwareStartSection
 * route each step to a per-section Start method, which returns true when that step has nothing to
 * show. Probe calls pass checkOnly=true, which asks only that question and leaves the current
 * position unchanged. Closing, background work, progress and completion events are routed by the
 * same switches on _installSection and _hardwareSection. The constructor must finish Helper.Init,
 * HelperInit and worker setup before the first StartSection.
 */
namespace Velneto.LorsaTix.SetupWizard {
  using Velneto.LorsaTix.OS;
  using Velneto.LorsaTix.OS.Logging;
  using Velneto.LorsaTix.Wizard;
  using System;
  using System.Collections.Generic;
  using System.Windows.Forms;
  using MessageBox = Velneto.LorsaTix.Wizard.MessageBox;

  /// <summary>
  /// Show install wizard .
  /// </summary>
  public partial class MainForm : Form {
    #region Constructor

    /// <summary>
    /// Start the wizard form.
    /// </summary>
    /// <param name="doApp">If true, create the background worker</param>
    public MainForm(bool doApp = true) {
      // load all the wizard screens
      Helper.Init(this, Program._xmlFilename);
      // get the setup objects
      InitializeComponent();
      // prevent flickering
      this.DoubleBuffered = true;
      // special case to keep it from being seen
      if (WizardData.HideScreen) {
        // Hidden mode leaves no visible trace: no taskbar button, no icon, no border, no caption,
        // zero size, minimized.
        this.ShowInTaskbar = false;
        this.WindowState = FormWindowState.Minimized;
        this.FormBorderStyle = FormBorderStyle.None;
        this.ShowIcon = false;
        this.Size = new System.Drawing.Size(0, 0);
        this.Text = "";
      }
      // remember it
      WizardData.MainForm = this;
      // watch for events
      FormClosing += new FormClosingEventHandler(MainForm_FormClosing);
      // Shown fires once, after the first display, so the bring-to-front in MainForm_Shown happens
      // when the window really exists.
      this.Shown += new EventHandler(MainForm_Shown);

      // capture Escape key
      this.KeyPreview = true;
      // KeyPreview makes the form see key presses before the focused child control, so Escape
      // works from any control.
      this.KeyDown += new KeyEventHandler(MainForm_KeyDown);

      // With doApp false no worker is created here, and none of the three handlers are attached.
      if (doApp) {
        // Only DoWork runs on a worker thread; ProgressChanged and RunWorkerCompleted are raised
        // through the context where the worker was started, so the UI can be updated from them.
        _backgroundWorker = new System.ComponentModel.BackgroundWorker();
        _backgroundWorker.DoWork += _backgroundWorker_DoWork;
        _backgroundWorker.RunWorkerCompleted += _backgroundWorker_RunWorkerCompleted;
        _backgroundWorker.ProgressChanged += _backgroundWorker_ProgressChanged;
        // Without WorkerReportsProgress, ReportProgress throws, so FindScanner progress updates
        // depend on this flag.
        _backgroundWorker.WorkerReportsProgress = true;
      }
      // need to get some info to do the rest of the work
      HelperInit();
      // set the start of the install procedure and set the first panel
      StartSection(InstallSection.Initial, false, false);
    }
    #endregion

    /// <summary>
    /// When running standalone, remove all but this section.
    /// </summary>
    /// <param name="sectionKeep"></param>
    public static void SetupForOnlyOneSection(InstallSection sectionKeep) {
      // Each section before Completed is visited once and removed unless it is kept; Initial and
      // Completed are never removed.
      for (InstallSection section = InstallSection.Initial; section < InstallSection.Completed; section++) {
        switch (section) {
          case InstallSection.Initial: break;
          // The three sections ahead of Software survive when Software is kept, so the media and
          // install type choices and the licence still come before it. Example: keeping Hardware
          // removes MediaType, InstallType, SoftwareEula, Software, TestScan and Applications.
          case InstallSection.MediaType: if (sectionKeep == InstallSection.Software) break; SectionMediaTypeRemove(); break;
          case InstallSection.InstallType:  if (sectionKeep == InstallSection.Software) break; SectionInstallTypeChoiceRemove(); break;
          case InstallSection.SoftwareEula: if (sectionKeep == InstallSection.Software) break; SectionSoftwareEulaRemove(); break;
          case InstallSection.Software:     if (sectionKeep == InstallSection.Software) break; SectionSoftwareRemove(); break;
          case InstallSection.Hardware:     if (sectionKeep == InstallSection.Hardware) break; SectionHardwareRemove(); break;
          case InstallSection.TestScan:     if (sectionKeep == InstallSection.TestScan) break; SectionTestScanRemove(); break;
          case InstallSection.Applications: if (sectionKeep == InstallSection.Applications) break; SectionApplicationsRemove(); break;
          case InstallSection.Completed: break;
          case InstallSection.Documentation: if (sectionKeep == InstallSection.Documentation) break; SectionDocumentationRemove(); break;
          // The default guards against a new enum value that has no case here.
          default: throw new System.ComponentModel.InvalidEnumArgumentException("SetupForOnlyOneSection: missing case statement");
        }
      }
    }

    /// <summary>
    /// Return true if the section needs any steps at all.
    /// </summary>
    /// <param name="section"></param>
    /// <returns></returns>
    public bool SetupNeededForSection(InstallSection section) {
      // Only Hardware has a real test; every other section reports false, meaning no setup needed.
      bool ret = false;
      switch (section) {
        case InstallSection.Initial: break;
        case InstallSection.MediaType: break;
        case InstallSection.InstallType: break;
        case InstallSection.SoftwareEula: break;
        case InstallSection.Software: break;
        case InstallSection.Hardware:     ret = SectionHardwareNeeded(); break;
        case InstallSection.TestScan: break;
        case InstallSection.Applications: break;
        case InstallSection.Completed: break;
        case InstallSection.Documentation: break;
        default: throw new System.ComponentModel.InvalidEnumArgumentException("SetupForOnlyOneSection: missing case statement");
      }
      return ret;
    }

    #region Events
    //************************************************************************
    /// <summary>
    /// Called when the form (window) is closed.
    /// X pressed or ALT-F4
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void MainForm_FormClosing(object sender, FormClosingEventArgs e) {
      // check to see if the user has closed the form
      if (e.CloseReason == CloseReason.UserClosing) {
        // only use the X button if not doing something else
        CloseType close = CloseType.Deny;
        // The cancel error is built before the checks so the same text serves both the prompt and
        // the saved result.
        WizardData.WizardError errmsg = new WizardData.WizardError(WizardData.WizardError.Codes.Canceled, Resources.Strings.Error_InstallInProgress, "", "", "");
        // Each section decides for itself whether the user may close now, based on its own current
        // step.
        switch (_installSection) {
          case InstallSection.Initial: close = SectionInitialCloseAllowed(); break;
          case InstallSection.MediaType: close = SectionMediaTypeCloseAllowed(); break;
          case InstallSection.InstallType: close = SectionInstallTypeCloseAllowed(); break;
          case InstallSection.SoftwareEula: close = SectionSoftwareEulaCloseAllowed(); break;
          case InstallSection.Software: close = SectionSoftwareCloseAllowed(); break;
          case InstallSection.Hardware: close = SectionHardwareCloseAllowed(); break;
          case InstallSection.TestScan: close = SectionTestScanCloseAllowed(); break;
          case InstallSection.Applications: close = SectionApplicationsCloseAllowed(); break;
          case InstallSection.Completed: close = SectionCompletedCloseAllowed(); break;
          case InstallSection.Documentation: close = SectionDocumentationCloseAllowed(); break;
          default: throw new System.ComponentModel.InvalidEnumArgumentException("MainForm: CloseAllowed missing case statement");
        }
        // see if this is okay
        switch (close) {
          // Cancelling the event keeps the window open.
          case CloseType.Deny: e.Cancel = true; break;
          case CloseType.Prompt:
            // The No button is the default, so Enter or an accidental click keeps the install
            // running; only an explicit Yes lets it close.
            if (DialogResult.Yes != MessageBox.ShowWarning(this, errmsg.Text, DialogResult.Yes, MessageBoxButtons.YesNo, MessageBoxDefaultButton.Button2)) {
              e.Cancel = true;
            }
            break;
          case CloseType.Ok : break;
          default: throw new System.ComponentModel.InvalidEnumArgumentException("MainForm_FormClosing() missing case statement");
        }
        // A second pass lets the section clean up; it may still refuse by returning anything but
        // Ok.
        if (!e.Cancel) {
          // ok to close - maybe do something first
          switch (_installSection) {
            case InstallSection.Initial: close = SectionInitialClosePerform(); break;
            case InstallSection.MediaType: close = SectionMediaTypeClosePerform(); break;
            case InstallSection.InstallType: close = SectionInstallTypeClosePerform(); break;
            case InstallSection.SoftwareEula: close = SectionSoftwareEulaClosePerform(); break;
            case InstallSection.Software: close = SectionSoftwareClosePerform(); break;
            case InstallSection.Hardware: close = SectionHardwareClosePerform(); break;
            case InstallSection.TestScan: close = SectionTestScanClosePerform(); break;
            case InstallSection.Applications: close = SectionApplicationsClosePerform(); break;
            case InstallSection.Completed: close = SectionCompletedClosePerform(); break;
            case InstallSection.Documentation: close = SectionDocumentationClosePerform(); break;
            default: throw new System.ComponentModel.InvalidEnumArgumentException("MainForm: ClosePerform missing case statement");
          }
          // if still ok, then do it
          if (close != CloseType.Ok) {
            e.Cancel = true;
            return;
          }
          // save this so it can be returned to the caller
          if (_installSection != InstallSection.Completed) {
            // Closing anywhere but the Completed page records a Canceled error, so the caller sees
            // the install as cancelled, not finished.
            WizardData.SetError(errmsg);
          }
        }
      }
    }

    /// <summary>
    /// Called when the from is first displayed
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void MainForm_Shown(object sender, EventArgs e) {
      // make sure we are at the top
      TopMost = true;
      // Setting TopMost briefly and then clearing it raises the window above others once without
      // leaving it pinned on top.
      this.UpdateZOrder();
      TopMost = false;
    }

    private void MainForm_KeyDown(object sender, KeyEventArgs e) {
      // Key value 27 is the Escape key.
      if (e.KeyValue == 27) {
        OsLog.WriteDebugMessage("Escape key was pressed", 0);
        // Close raises FormClosing, so Escape goes through the same per-section close checks as
        // the X button.
        Close();
      }
    }
    #endregion

    // this handles all the knowledge of what has been done and what to do next
    private bool StartSection(InstallSection section, bool fromPrevious = false, bool checkOnly = false) {
      // The throwaway SectionInfo lets callers that do not need the section details use the ref
      // overload.
      SectionInfo sect = new SectionInfo();
      return StartSection(section, fromPrevious, checkOnly, ref sect);
    }
    /// <summary>
    /// Returns true when the section has nothing to show. With checkOnly false it also moves the
    /// wizard to the section and updates the last-section flag and the section list status.
    /// </summary>
    private bool StartSection(InstallSection section, bool fromPrevious, bool checkOnly, ref SectionInfo sectionInfo) {
      if (!checkOnly) {
        OsLog.WriteDebugMessage("StartSection: " + section.ToString() + "(was " + _installSection.ToString() + ")");
        _installSection = section;
        // see if this is the last section
        _atLastSection = true;
        // Initial is always treated as the last section, without probing the ones after it.
        if (section != InstallSection.Initial) {
          // The counter increments before each probe, so the first probe is the section after the
          // current one and the last can be Completed itself. Example: at Hardware, TestScan
          // returns true (empty) and Applications returns false, so _atLastSection ends false.
          for (InstallSection test = section; _atLastSection && test < InstallSection.Completed; ) {
            test++;
            // The probe uses checkOnly=true so it does not overwrite _installSection or log as a
            // real move.
            _atLastSection = StartSection(test, false, true);
          }
        }
        OsLog.WriteDebugMessage("   is last section=" + _atLastSection.ToString());
      }
      // now start the new section
      bool ret;
      // Dispatch happens after _installSection is set, so a section's Start sees itself as
      // current.
      switch (section) {
        case InstallSection.Initial: ret = SectionInitialStart(fromPrevious, checkOnly, ref sectionInfo); break;
        case InstallSection.MediaType: ret = SectionMediaTypeStart(fromPrevious, checkOnly, ref sectionInfo); break;
        case InstallSection.InstallType: ret = SectionInstallTypeStart(fromPrevious, checkOnly, ref sectionInfo); break;
        case InstallSection.SoftwareEula: ret = SectionSoftwareEulaStart(fromPrevious, checkOnly, ref sectionInfo); break;
        case InstallSection.Software: ret = SectionSoftwareStart(fromPrevious, checkOnly, ref sectionInfo); break;
        case InstallSection.Hardware: ret = SectionHardwareStart(fromPrevious, checkOnly, ref sectionInfo); break;
        case InstallSection.TestScan: ret = SectionTestScanStart(fromPrevious, checkOnly, ref sectionInfo); break;
        case InstallSection.Applications: ret = SectionApplicationsStart(fromPrevious, checkOnly, ref sectionInfo); break;
        case InstallSection.Completed: ret = SectionCompletedStart(fromPrevious, checkOnly, ref sectionInfo); break;
        case InstallSection.Documentation: ret = SectionDocumentationStart(fromPrevious, checkOnly, ref sectionInfo); break;
        default: throw new System.ComponentModel.InvalidEnumArgumentException("MainForm: SetSection() missing case statement");
      }
      if (!checkOnly) {
        // Status is set from _installSection as it stands after Start, together with whether the
        // section was skipped.
        SectionsSetStatus(_installSection, fromPrevious, ret);
      }
      return ret;
    }

    private void wizardButtonExit_Click(object sender, EventArgs e) {
      // Closing goes through FormClosing, so the Exit button follows the same rules as the X
      // button.
      OsLog.WriteDebugMessage("Exit button was pressed", 0);
      // just close
      this.Close();
    }

    private void wizardButtonDocs_Click(object sender, EventArgs e) {
      OsLog.WriteDebugMessage("Documentation button was pressed", 0);
      // go to the documentation section
      StartSection(InstallSection.Documentation);
    }

    //************************************************************************
    #region Hardware Methods

    /// <summary>
    /// Start the hardware section.
    /// Returns true if there is nothing to show in this section.
    /// </summary>
    protected bool SectionHardwareStart(bool fromPrevious, bool checkOnly, ref SectionInfo sectionInfo) {
      // Probe calls indent their log lines so they nest under the real StartSection entry.
      string indent = checkOnly ? "   " : "";
      OsLog.WriteDebugMessage(indent + "HardwareStart: fromPrevious=" + fromPrevious.ToString() + " checkOnly=" + checkOnly.ToString(), 0);
      // Init runs on every call, probes included, so the checks below always see fresh hardware
      // data.
      SectionHardwareInit();
      // skip it if it was taken out
      if (WizardData.RemovedSections.Contains(WizardData.WizardSection.Hardware)) {
        // A removed section (see SetupForOnlyOneSection) is reported as empty, so it is skipped
        // both in probes and in real moves.
        OsLog.WriteDebugMessage(indent + "   section was removed, so skip it", 0);
        return true;
      }
      // skip it if the user did not choose it
      if (!SectionInstallTypeSectionIsChecked(CustomChoice.Hardware)) {
        OsLog.WriteDebugMessage(indent + "   not selected so skip section", 0);
        return true;
      }
      // If the FindScanner step has nothing to show, the whole section is skipped, even if earlier
      // steps would have content.
      if (SectionHardwareFindScannerStart(false, true)) {
        OsLog.WriteDebugMessage(indent + "   has no hardware graphics, so no steps", 0);
        return true;
      }
      // The section is empty only when all four earlier steps are empty; the && stops at the first
      // step that has something to show.
      if (SectionHardwareModelStart(false, true) && SectionHardwareConnectionTypeStart(false, true) && SectionHardwareGraphicalStepsStart(false, true) && SectionHardwarePairingIdStart(false, true)) {
        OsLog.WriteDebugMessage(indent + "   has no steps", 0);
        return true;
      }
      // Silent mode skips the section only after the emptiness checks, so probes in silent mode
      // also see it as empty.
      if (WizardData.Silent) {
        OsLog.WriteDebugMessage(indent + "   slient mode so skip", 0);
        return true;
      }
      // The section info is filled in before the checkOnly return, so probes get the name and
      // choice too.
      sectionInfo.Name = _hardwareSectionName;
      sectionInfo.CustomChoice = CustomChoice.Hardware;
      sectionInfo.ShowCompletedWhenDone = true;
      if (checkOnly) {
        return false;
      }
      // Both Previous and Next buttons are enabled on entry; the steps below may change them.
      InitializeSection(panelImageOnly, Helper.ButtonVisibility.Enabled, Helper.ButtonVisibility.Enabled, "", false);
      // Arriving from the next section starts at the last step with content, walking backward.
      if (fromPrevious) {
        OsLog.WriteDebugMessage(indent + "   go to the last step", 0);
        _hardwareSection = HardwareSection.NotStartedPrev;
        return SectionHardwarePrevious();
      }
      // NotStartedNext makes SectionHardwareNext begin at the step after it and walk forward to
      // the first step with content.
      _hardwareSection = HardwareSection.NotStartedNext;
      return SectionHardwareNext();
    }

    /// <summary>
    /// Go back one step in the hardware section.
    /// Returns true if the section is left.
    /// </summary>
    protected bool SectionHardwarePrevious() {
      // Returns true when going back leaves the hardware section toward the previous install
      // section.
      bool ret;
      switch (_hardwareSection) {
        // Nothing is shown yet in forward mode, so going back stays put.
        case HardwareSection.NotStartedNext: ret = false; break;
        // From NotStartedPrev, ret starts true so the loop below starts from the step before it.
        case HardwareSection.NotStartedPrev: ret = true; break;
        case HardwareSection.Model:          ret = SectionHardwareModelPrevious(); break;
        case HardwareSection.ConnectionType: ret = SectionHardwareConnectionTypePrevious(); break;
        case HardwareSection.GraphicalSteps: ret = SectionHardwareGraphicalStepsPrevious(); break;
        case HardwareSection.PairingId:      ret = SectionHardwarePairingIdPrevious(); break;
        case HardwareSection.FindScanner:    ret = SectionHardwareFindScannerPrevious(); break;
        default: throw new System.ComponentModel.InvalidEnumArgumentException("HardwarePrevious: missing case statement");
      }
      // keep going back until a step has something to show
      while (ret && _hardwareSection != HardwareSection.Model) {
        // Each earlier step is really started (checkOnly false) and, if empty, the loop moves one
        // more back. If Model is also empty, true is returned and the section is left.
        ret = SectionHardwareStartSection(_hardwareSection - 1, true, false);
      }
      return ret;
    }

    /// <summary>
    /// Go forward one step in the hardware section.
    /// Returns true if the section is done.
    /// </summary>
    protected bool SectionHardwareNext() {
      // Returns true when going forward has passed the last step, meaning the section is done.
      bool ret;
      switch (_hardwareSection) {
        case HardwareSection.NotStartedNext: ret = true; break;
        // Nothing is shown yet in backward mode, so going forward stays put.
        case HardwareSection.NotStartedPrev: ret = false; break;
        case HardwareSection.Model:          ret = SectionHardwareModelNext(); break;
        case HardwareSection.ConnectionType: ret = SectionHardwareConnectionTypeNext(); break;
        case HardwareSection.GraphicalSteps: ret = SectionHardwareGraphicalStepsNext(); break;
        case HardwareSection.PairingId:      ret = SectionHardwarePairingIdNext(); break;
        case HardwareSection.FindScanner:    ret = SectionHardwareFindScannerNext(); break;
        default: throw new System.ComponentModel.InvalidEnumArgumentException("HardwareNext: missing case statement");
      }
      // keep going forward until a step has something to show
      while (ret && _hardwareSection < HardwareSection.FindScanner) {
        // Each later step is really started; an empty one returns true and the loop moves on.
        // Reaching FindScanner with ret still true ends the section.
        ret = SectionHardwareStartSection(_hardwareSection + 1, false, false);
      }
      if (ret) {
        OsLog.WriteDebugMessage("HardwareNext: at end", 0);
      }
      return ret;
    }

    protected CloseType SectionHardwareCloseAllowed() {
      // Before any step is shown the X button is denied.
      CloseType close = CloseType.Deny;
      OsLog.WriteDebugMessage("HardwareCloseAllowed", 0);
      switch (_hardwareSection) {
        case HardwareSection.NotStartedNext: break;
        case HardwareSection.NotStartedPrev: break;
        case HardwareSection.Model:          close = SectionHardwareModelCloseAllowed(); break;
        case HardwareSection.ConnectionType: close = SectionHardwareConnectionTypeCloseAllowed(); break;
        case HardwareSection.GraphicalSteps: close = SectionHardwareGraphicalStepsCloseAllowed(); break;
        case HardwareSection.PairingId:      close = SectionHardwarePairingIdCloseAllowed(); break;
        case HardwareSection.FindScanner:    close = SectionHardwareFindScannerCloseAllowed(); break;
        default: throw new System.ComponentModel.InvalidEnumArgumentException("HardwareCloseAllowed: missing case statement");
      }
      return close;
    }

    protected CloseType SectionHardwareClosePerform() {
      CloseType close = CloseType.Deny;
      OsLog.WriteDebugMessage("HardwareClosePerform", 0);
      switch (_hardwareSection) {
        case HardwareSection.NotStartedNext: break;
        case HardwareSection.NotStartedPrev: break;
        case HardwareSection.Model:          close = SectionHardwareModelClosePerform(); break;
        case HardwareSection.ConnectionType: close = SectionHardwareConnectionTypeClosePerform(); break;
        case HardwareSection.GraphicalSteps: close = SectionHardwareGraphicalStepsClosePerform(); break;
        case HardwareSection.PairingId:      close = SectionHardwarePairingIdClosePerform(); break;
        case HardwareSection.FindScanner:    close = SectionHardwareFindScannerClosePerform(); break;
        default: throw new System.ComponentModel.InvalidEnumArgumentException("HardwareClosePerform: missing case statement");
      }
      return close;
    }

    /// <summary>
    /// Runs on the worker thread. Only FindScanner does background work; other steps ignore the
    /// call.
    /// </summary>
    protected void SectionHardwareDoWork(object sender, System.ComponentModel.DoWorkEventArgs e) {
      OsLog.WriteDebugMessage("HardwareDoWork: " + _hardwareSection.ToString(), 0);
      switch (_hardwareSection) {
        case HardwareSection.NotStartedNext: break;
        case HardwareSection.NotStartedPrev: break;
        case HardwareSection.Model: break;
        case HardwareSection.ConnectionType: break;
        case HardwareSection.GraphicalSteps: break;
        case HardwareSection.PairingId: break;
        case HardwareSection.FindScanner: SectionHardwareFindScannerDoWork(sender, e); break;
        default: throw new System.ComponentModel.InvalidEnumArgumentException("Hardware: DoWork() missing case statement");
      }
    }

    /// <summary>
    /// Only FindScanner reports progress; for other steps the event is only logged.
    /// </summary>
    protected void SectionHardwareProgressChanged(object sender, System.ComponentModel.ProgressChangedEventArgs e) {
      OsLog.WriteDebugMessage("HardwareProgressChanged: " + _hardwareSection.ToString(), 0);
      switch (_hardwareSection) {
        case HardwareSection.NotStartedNext: break;
        case HardwareSection.NotStartedPrev: break;
        case HardwareSection.Model: break;
        case HardwareSection.ConnectionType: break;
        case HardwareSection.GraphicalSteps: break;
        case HardwareSection.PairingId: break;
        case HardwareSection.FindScanner: SectionHardwareFindScannerProgressChanged(sender, e); break;
        default: throw new System.ComponentModel.InvalidEnumArgumentException("Hardware: ProgressChanged() missing case statement");
      }
    }

    /// <summary>
    /// Returns the step's verdict after background work; a Retry from FindScanner is handled here
    /// and reported to the caller as Ok.
    /// </summary>
    protected CompletedType SectionHardwareRunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs e) {
      CompletedType ret = CompletedType.Ok;
      OsLog.WriteDebugMessage("HardwareRunWorkerCompleted: " + _hardwareSection.ToString(), 0);
      // The wait cursor is cleared before any step handling, so it is gone whatever the step
      // returns.
      Helper.WaitCursor = false;
      switch (_hardwareSection) {
        case HardwareSection.NotStartedNext: break;
        case HardwareSection.NotStartedPrev: break;
        case HardwareSection.Model: break;
        case HardwareSection.ConnectionType: break;
        case HardwareSection.GraphicalSteps: break;
        case HardwareSection.PairingId: break;
        case HardwareSection.FindScanner:
          ret = SectionHardwareFindScannerRunWorkerCompleted(sender, e);
          if (ret == CompletedType.Retry) {
            // go back to the first step that has something to show
            bool skipped = true;
            // Position is reset to FindScanner so the backward walk starts from the step just
            // before it.
            _hardwareSection = HardwareSection.FindScanner;
            // The walk stops at the first earlier step that has something to show, or at Model.
            while (skipped && _hardwareSection != HardwareSection.Model) {
              skipped = SectionHardwareStartSection(_hardwareSection - 1, true, false);
            }
            // If every step back to Model was empty, Model is started again forward, so a step is
            // still shown.
            if (skipped) {
              SectionHardwareStartSection(HardwareSection.Model, false, false);
            }
            ret = CompletedType.Ok;
          }
          break;
        default: throw new System.ComponentModel.InvalidEnumArgumentException("Hardware: RunWorkerCompleted() missing case statement");
      }
      return ret;
    }

    /// <summary>
    /// Returns true when the step has nothing to show; with checkOnly false it also becomes the
    /// current step.
    /// </summary>
    private bool SectionHardwareStartSection(HardwareSection section, bool fromPrevious = false, bool checkOnly = false) {
      if (!checkOnly) {
        OsLog.WriteDebugMessage("HardwareStartSection: " + section.ToString() + "(was " + _hardwareSection.ToString() + ")", 0);
        _hardwareSection = section;
      }
      bool ret;
      switch (section) {
        // The not-started markers have no screen, so they always count as empty.
        case HardwareSection.NotStartedNext: ret = true; break;
        case HardwareSection.NotStartedPrev: ret = true; break;
        case HardwareSection.Model:          ret = SectionHardwareModelStart(fromPrevious, checkOnly); break;
        case HardwareSection.ConnectionType: ret = SectionHardwareConnectionTypeStart(fromPrevious, checkOnly); break;
        case HardwareSection.GraphicalSteps: ret = SectionHardwareGraphicalStepsStart(fromPrevious, checkOnly); break;
        case HardwareSection.PairingId:      ret = SectionHardwarePairingIdStart(fromPrevious, checkOnly); break;
        case HardwareSection.FindScanner:    ret = SectionHardwareFindScannerStart(fromPrevious, checkOnly); break;
        default: throw new System.ComponentModel.InvalidEnumArgumentException("HardwareStartSection: missing case statement");
      }
      return ret;
    }

    // used for the model search
    private WizardChoiceList _hardwareModelChoices = new WizardChoiceList(WizardData.ControlItem.Choice);
    /// <summary>
    /// Empty string until a model is chosen.
    /// </summary>
    private string _hardwareModel = "";
    // used for the Driver Installation
    private int     _installdrvletItem = -1;
    /// <summary>
    /// Each index i in these three lists describes one item: executable, title and name.
    /// </summary>
    private List<string> _setupdrvletExe = new List<string>();
    private List<string> _setupdrvletTitle = new List<string>();
    private List<string> _setupdrvletName = new List<string>();
    private int     _setupdrvletItem = -1;
    private WizardChoiceList _mediatypeChoices = new WizardChoiceList(WizardData.ControlItem.Choice);
    // save all the steps for the current hardware action
    private List<SectionStepGraphical> _hardwarefindscannerSteps = new List<SectionStepGraphical>();
    private DeviceEvent _hardwarefindscannerDeviceEvent = new DeviceEvent();
    /// <summary>
    /// Find-scanner status starts at Fail and the error code at "-1" until a search has run.
    /// </summary>
    private HardwareFindScannerStatus _hardwarefindscannerStatus = HardwareFindScannerStatus.Fail;
    private string _hardwarefindscannerErrorCode = "-1";
    /// <summary>
    /// -1 means no hardware step has been shown yet.
    /// </summary>
    private int     _hardwareStepCurrent = -1;
    private List<SectionStepGraphical> _hardwareSteps = new List<SectionStepGraphical>();
    private List<SectionStepGraphical> _hardwareStepsUsb = new List<SectionStepGraphical>();
    private List<SectionStepGraphical> _hardwareStepsPairingId = new List<SectionStepGraphical>();
    private WizardChoiceList _hardwareConnectionChoices = new WizardChoiceList(WizardData.ControlItem.Choice);

    // what type of hardware section are we in
    private HardwareSection _hardwareSection = HardwareSection.NotStartedNext;
    // install/upgrade/reinstall hardware driver
    private string _setupdriverItem = "";
    /// <summary>
    /// Defaults to installing the driver.
    /// </summary>
    private bool _setupdriverDriverInstall = true;
    // final page (reuse some)
    private int     _completedStep = -1;
    /// <summary>
    /// The final page starts by assuming success.
    /// </summary>
    private bool    _completedSuccess = true;
    private WizardChoiceList _completedChoices = new WizardChoiceList(WizardData.ControlItem.Choice);
    private WizardChoiceList _completedModelChoices = new WizardChoiceList(WizardData.ControlItem.Choice);
    private string _completedModel = "";
    // documentation section
    private WizardChoiceList _documentationWizardChoiceList = new WizardChoiceList(WizardData.ControlItem.Choice);
    private string _documentationErrorMessage = "";
    // application choices section
    private WizardChoiceList _applicationWizardChoiceList = new WizardChoiceList(WizardData.ControlItem.Choice);
    /// <summary>
    /// Starts Disabled until the applications section sets it.
    /// </summary>
    private Helper.ButtonVisibility _applicationsVisibilityPrevious = Helper.ButtonVisibility.Disabled;
    // the error message returned from calling the jobs app if there is one
    private string _appilcationsErrorMessage = "";
    private string _softwareeulaText = "";
    // install type choices
    private WizardChoiceList _installtypeWizardChoiceList = new WizardChoiceList(WizardData.ControlItem.Choice);
    // which section of install type we are in
    private InstallTypeSection _installtypeSection = InstallTypeSection.InstallType;
    // remember just the custom choices
    private WizardChoiceList _installtypeCustomChoices = new WizardChoiceList(WizardData.ControlItem.Choice);
    private int     _testscanStepCurrent = -1;
    private List<SectionStepGraphical> _testscanSteps = new List<SectionStepGraphical>();
    private string  _testscanErrorMessage = "";
    
    #endregion

    /// <summary>
    /// Section details and their install sections, kept for the section list shown by
    /// wizardChoiceList type Sections.
    /// </summary>
    private List<SectionInfo> _sectionsSectionInfo = new List<SectionInfo>();
    private List<InstallSection> _sectionsInstallSection = new List<InstallSection>();
    private WizardChoiceList _sectionsWizardChoiceList = new WizardChoiceList(WizardData.ControlItem.Sections);
    // software
    private int _softwareStepCurrent = -1;
    private List<SectionStepGraphical> _softwareSteps = new List<SectionStepGraphical>();
    private WizardChoiceList _softwareDriverWizardChoiceList = new WizardChoiceList(WizardData.ControlItem.Choice);
    private WizardChoiceList _softwareGeneralWizardChoiceList = new WizardChoiceList(WizardData.ControlItem.Choice);
    private WizardChoiceList _softwarePubsWizardChoiceList = new WizardChoiceList(WizardData.ControlItem.Choice);
    /// <summary>
    /// Software driver install is on unless the user turns it off.
    /// </summary>
    private bool _softwareDriverInstall = true;  // default install
    // what software section is this
    private SubSection _softwareSubSection = SubSection.Done;

    #region Locals
    /// <summary>
    /// Created with the form, so it exists before HelperInit runs.
    /// </summary>
    private SetupHelper _setupHelper = new SetupHelper();
    // install sections
    private InstallSection _installSection = InstallSection.Completed;
    #endregion
  }
}
