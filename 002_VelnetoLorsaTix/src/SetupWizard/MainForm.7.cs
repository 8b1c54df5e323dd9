/*
 * Routes the wizard's Previous and Next buttons and its BackgroundWorker events to per-section
 * handlers, chosen by the shared _installSection field. A button click first asks the current
 * section's Previous or Next handler whether to move. It passes that answer to SectionsSetStatus,
 * then keeps calling StartSection one section further while each call returns true, so sections
 * can be stepped past. Previous wraps from Initial to Completed, and Next closes the form once it
 * runs past the end. The worker handlers dispatch on the same field, so it must name the same
 * section from the start of background work until its completion handler runs.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Windows.Forms;
using Velneto.LorsaTix.OS.Logging;
using Velneto.LorsaTix.Wizard;

namespace Velneto.LorsaTix.SetupWizard
{
    public partial class MainForm : Form
    {
        #region Components
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            // Managed components are released only when disposing is true; on the finalizer path
            // only the base class cleanup runs.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion

        /// <summary>
        /// Wizard Navigation: Goes back to the previous step in the wizard
        /// </summary>
        private void wizardButtonPrevious_Click(object sender, EventArgs e)
        {
            OsLog.WriteDebugMessage(">>>Previous button was pressed");
            bool prevstep;

            // Each case returns whether the wizard may leave the current section going backwards,
            // and any _installSection value without a case throws, so a new InstallSection member
            // needs a case here as well as in the other switches below.
            switch(_installSection)
            {
                default:
                    throw new System.ComponentModel.InvalidEnumArgumentException(@"MainForm: Next() missing case statement");
                case InstallSection.Initial:
                    prevstep = SectionInitialPrevious();
                    break;
                case InstallSection.MediaType:
                    prevstep = SectionMediaTypePrevious();
                    break;
                case InstallSection.InstallType:
                    prevstep = SectionInstallTypePrevious();
                    break;
                case InstallSection.SoftwareEula:
                    prevstep = SectionSoftwareEulaPrevious();
                    break;
                case InstallSection.Software:
                    prevstep = SectionSoftwarePrevious();
                    break;
                case InstallSection.Hardware:
                    prevstep = SectionHardwarePrevious();
                    break;
                case InstallSection.TestScan:
                    prevstep = SectionTestScanPrevious();
                    break;
                case InstallSection.Applications:
                    prevstep = SectionApplicationsPrevious();
                    break;
                case InstallSection.Completed:
                    prevstep = SectionCompletedPrevious();
                    break;
                case InstallSection.Documentation:
                    prevstep = SectionDocumentationPrevious();
                    break;
            }

            // tell the sections if they are required this step for the install
            SectionsSetStatus(_installSection, true, prevstep);

            // now move the wizard to the previous step
            if (_installSection == InstallSection.Initial)
            {
                // Going back from Initial wraps around to Completed, and if starting Completed
                // returns true the loop below keeps moving downward from there.
                prevstep = StartSection(InstallSection.Completed, true, false);
            }
            // The loop body is empty and all work sits in the step clause: each StartSection call
            // on the section one below _installSection that returns true triggers another step
            // down, so sections answering true are passed over, and the loop stops at the first
            // false or on reaching Initial. The subtraction relies on InstallSection values being
            // consecutive; for example, from Hardware with prevstep true, Software is started, and
            // if it also returns true, SoftwareEula is started next.
            for (
                    ; 
                    prevstep && _installSection != InstallSection.Initial;
                    prevstep = StartSection(_installSection - 1, true, false)
                );
        }

        /// <summary>
        /// Wizard Navigation: Goes forward to the next step in the wizard
        /// </summary>
        private void wizardButtonNext_Click(object sender, EventArgs e)
        {
            OsLog.WriteDebugMessage(">>>Next: pressed");
            bool nextstep;

            // check to see if is a valid selection to continue to the wizard
            switch(_installSection)
            {
                // Any _installSection without a case throws rather than leaving nextstep
                // unassigned, and each case asks that section whether its current selection allows
                // moving on.
                default:
                    throw new System.ComponentModel.InvalidEnumArgumentException(@"MainForm: Next() missing case statement");
                case InstallSection.Initial:
                    nextstep = SectionInitialNext();
                    break;
                case InstallSection.MediaType:
                    nextstep = SectionMediaTypeNext();
                    break;
                case InstallSection.InstallType:
                    nextstep = SectionInstallTypeNext();
                    break;
                case InstallSection.SoftwareEula:
                    nextstep = SectionSoftwareEulaNext();
                    break;
                case InstallSection.Software:
                    nextstep = SectionSoftwareNext();
                    break;
                case InstallSection.Hardware:
                    nextstep = SectionHardwareNext();
                    break;
                case InstallSection.TestScan:
                    nextstep = SectionTestScanNext();
                    break;
                case InstallSection.Applications:
                    nextstep = SectionApplicationsNext();
                    break;
                case InstallSection.Completed:
                    nextstep = SectionCompletedNext();
                    break;
                case InstallSection.Documentation:
                    nextstep = SectionDocumentationNext();
                    break;
            }

            // tell the sections if they are required this step for the install
            SectionsSetStatus(_installSection, false, nextstep);

            // now move the wizard to the next step
            for (
                    ; 
                    nextstep && _installSection < InstallSection.Completed;
                    nextstep = StartSection(_installSection+1, false, false)
                );

            // The loop above starts each following section while the last answer was true, and
            // never goes past Completed. So nextstep is still true here only when that limit was
            // reached with a true answer. For example, pressing Next on Completed when
            // SectionCompletedNext returns true skips the loop entirely and closes the form, while
            // any false answer keeps the form open.
            if( nextstep ) // AT the end of the wizard
            {
                OsLog.WriteDebugMessage("   at end of wizard, so exit");
                Close();
            }
        }

        /// <summary>
        /// Worker Thread: does the time consuming stuff while the user is looking at some progress
        /// bar. Worker Thread: Do not update any UI controls for Windows from this method.
        /// </summary>
        private void _backgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // Runs on the BackgroundWorker thread and reads _installSection there, so the field
            // must not change while work is running. The section's handler receives e and can pass
            // a value through e.Result to its completion handler.
            OsLog.WriteDebugMessage("_backgroundWorker_DoWork: " + _installSection.ToString());
            switch(_installSection)
            {
                default:
                    throw new System.ComponentModel.InvalidEnumArgumentException(@"MainForm: DoWork() missing case statement");
                case InstallSection.Initial:
                    SectionInitialDoWork(sender, e);
                    break;
                case InstallSection.Software:
                    SectionSoftwareDoWork(sender, e);
                    break;
                case InstallSection.Hardware:
                    SectionHardwareDoWork(sender, e);
                    break;
                case InstallSection.TestScan:
                    SectionTestScanDoWork(sender, e);
                    break;
                case InstallSection.Applications:
                    SectionApplicationsDoWork(sender, e);
                    break;
                case InstallSection.Documentation:
                    SectionDocumentationDoWork(sender, e);
                    break;
                // UI only sections have no background workers
                case InstallSection.MediaType:
                case InstallSection.InstallType:
                case InstallSection.SoftwareEula:
                case InstallSection.Completed:
                    break;
            }
        }

        /// <summary>
        /// Worker Thread: update controls on the progress bar. This method will be called
        /// whenever the worker thread calls worker.ReportProgress()
        /// </summary>
        private void _backgroundWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // BackgroundWorker raises this on the synchronization context that was current at
            // RunWorkerAsync, normally the UI thread when started from the form, so section
            // handlers here can touch controls; dispatch again depends on _installSection still
            // naming the working section.
            OsLog.WriteDebugMessage("_backgroundWorker_ProgressChanged: " + _installSection.ToString());
            switch(_installSection)
            {
                default:
                    throw new System.ComponentModel.InvalidEnumArgumentException(@"MainForm: ProgressChanged() missing case statement");
                case InstallSection.Initial:
                    SectionInitialProgressChanged(sender, e);
                    break;
                case InstallSection.Software:
                    SectionSoftwareProgressChanged(sender, e);
                    break;
                case InstallSection.Hardware:
                    SectionHardwareProgressChanged(sender, e);
                    break;
                case InstallSection.TestScan:
                    SectionTestScanProgressChanged(sender, e);
                    break;
                case InstallSection.Applications:
                    SectionApplicationsProgressChanged(sender, e);
                    break;
                case InstallSection.Documentation:
                    SectionDocumentationProgressChanged(sender, e);
                    break;
                // UI only sections have no background workers
                case InstallSection.MediaType:
                case InstallSection.InstallType:
                case InstallSection.SoftwareEula:
                case InstallSection.Completed:
                    break;
            }
        }

        /// <summary>
        /// Worker Thread: when the worker thread has completed, what to do next
        /// </summary>
        private void _backgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Ok is the default, so the UI-only sections, which set nothing, leave the wizard
            // where it is.
            CompletedType completedType = CompletedType.Ok;

            OsLog.WriteDebugMessage("_backgroundWorker_RunWorkerCompleted: " + _installSection.ToString());
            // The wait cursor is cleared before the section handler runs, so it is turned off
            // whatever that handler returns or throws.
            Helper.WaitCursor = false;

            // let the step finish its done work
            switch(_installSection)
            {
                default:
                    throw new System.ComponentModel.InvalidEnumArgumentException(@"MainForm: RunWorkerComplete() missing case statement");
                case InstallSection.Initial:
                    completedType = SectionInitialRunWorkerCompleted(sender, e);
                    break;
                case InstallSection.Software:
                    completedType = SectionSoftwareRunWorkerCompleted(sender, e);
                    break;
                case InstallSection.Hardware:
                    completedType = SectionHardwareRunWorkerCompleted(sender, e);
                    break;
                case InstallSection.TestScan:
                    completedType = SectionTestScanRunWorkerCompleted(sender, e);
                    break;
                case InstallSection.Applications:
                    completedType = SectionApplicationsRunWorkerCompleted(sender, e);
                    break;
                case InstallSection.Documentation:
                    completedType = SectionDocumentationRunWorkerCompleted(sender, e);
                    break;
                // UI only sections have no background workers
                case InstallSection.MediaType:
                case InstallSection.InstallType:
                case InstallSection.SoftwareEula:
                case InstallSection.Completed:
                    break;
            }

            // The section's result picks the follow-up: Close ends the wizard, Failed marks the
            // Completed section as failed and jumps straight to it, and Ok leaves the current
            // section showing; any other value throws.
            switch( completedType )
            {
                default:
                    throw new System.ComponentModel.InvalidEnumArgumentException(@"MainForm: _backgroundWorker_RunWorkerCompleted() missing case statement");
                case  CompletedType.Close:
                    Close();
                    break;
                case CompletedType.Failed:
                    SectionCompletedSetStatus(false);
                    // The same false, false arguments as the Next path are used, and the return
                    // value is ignored, so no further sections are stepped through after a
                    // failure.
                    StartSection(InstallSection.Completed, false, false);
                    break;
                case CompletedType.Ok:
                    break;
            }
        }
    }
}
