/*
 * Drives several stages of a setup wizard form: handling the result of a test scan, building and
 * updating the checklist of install sections, loading and showing step images, switching the
 * visible panel and buttons, starting background work, and preparing and running the software
 * section. The section checklist rests on three collections filled together by SectionsInit, so
 * one index refers to the same section in each; lookups and status updates depend on that pairing.
 * The Done property links section state to the Next button: setting it updates the current
 * section's checkbox and switches the button caption between Next and Done. SectionsDisplay always
 * runs SectionsInit before filling the panel, and SectionSoftwareStart always runs
 * SectionSoftwareInit before checking whether the software section applies.
 */
#pragma warning disable 169

using System;
using System.Collections.Generic;
using System.ServiceProcess;
using System.ComponentModel;
using System.IO;
using System.Drawing;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Management;

using Microsoft.Win32;

using Velneto.LorsaTix.OS;
using Velneto.LorsaTix.OS.Logging;
using Velneto.LorsaTix.Wizard;
using System.IO.Compression;

namespace Velneto.LorsaTix.SetupWizard
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// Handles the end of a test scan. A non-empty _testscanErrorMessage means failure: the
        /// token is mapped to an error code and text, shown in a Yes/No box, and then either
        /// retried (returns Ok) or recorded through WizardData.SetError (returns Failed). With no
        /// error message, it moves on and then deletes the scan image.
        /// </summary>
        protected CompletedType SectionTestScanRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
// Both stay null unless a troubleshooting website is configured, so the error box offers a link
// only in those branches.
string prompt = null;
string web = null;
			OsLog.WriteDebugMessage("TestScanRunWorkerCompleted");
			if (!String.IsNullOrEmpty(_testscanErrorMessage))
			{
				// On failure the image is deleted before the dialog appears; on success it is
				// deleted only after SectionTestScanNext has run.
				SectionTestScanDeleteImage();

				WizardData.WizardError wizardError;
				// Tokens are matched exactly and case-sensitively. Any unlisted token goes to the
				// default branch, which passes the raw message into the error text as an extra
				// argument.
				switch (_testscanErrorMessage)
				{
					case "scannerbusy":
						wizardError = new WizardData.WizardError(WizardData.WizardError.Codes.ScannerBusy,
							Resources.Strings.Error_ScannerBusy);
						break;
					case "scannernotowner":
						if (!String.IsNullOrEmpty(WizardData.TroubleshootingWebsite))
						{
							prompt = Resources.Strings.Error_ClickHere;
							web = WizardData.TroubleshootingWebsite;
							wizardError = new WizardData.WizardError(WizardData.WizardError.Codes.ScannerNotOwner,
								Resources.Strings.Error_ScannerNotOwnerWeb,
								prompt);
						}
						else
						{
							wizardError = new WizardData.WizardError(WizardData.WizardError.Codes.ScannerNotOwner,
								Resources.Strings.Error_ScannerNotOwner);
						}
						break;
					case "scannernotfound":
						if (!String.IsNullOrEmpty(WizardData.TroubleshootingWebsite))
						{
							prompt = Resources.Strings.Error_ClickHere;
							web = WizardData.TroubleshootingWebsite;
							wizardError = new WizardData.WizardError(WizardData.WizardError.Codes.ScannerNotFound,
								Resources.Strings.Error_ScannerNotFoundScanWeb,
								prompt);
						}
						else
						{
							wizardError = new WizardData.WizardError(WizardData.WizardError.Codes.ScannerNotFound,
								Resources.Strings.Error_ScannerNotFoundScan);
						}
						break;
					case "nomedia":
						wizardError = new WizardData.WizardError(WizardData.WizardError.Codes.ScanNoMedia,
							Resources.Strings.Error_ScannerNoMedia);
						break;
					// A multifeed and a paper jam produce the same ScanFeed error and message.
					case "multifeed":
					case "paperjam":
						wizardError = new WizardData.WizardError(WizardData.WizardError.Codes.ScanFeed,
							Resources.Strings.Error_ScannerFeed);
						break;
					default:
						if (!String.IsNullOrEmpty(WizardData.TroubleshootingWebsite))
						{
							prompt = Resources.Strings.Error_ClickHere;
							web = WizardData.TroubleshootingWebsite;
							wizardError = new WizardData.WizardError(WizardData.WizardError.Codes.ScanFailed, 
								Resources.Strings.Error_ScanFailedWeb, _testscanErrorMessage, prompt);
						}
						else
						{
							wizardError = new WizardData.WizardError(WizardData.WizardError.Codes.ScanFailed,
								Resources.Strings.Error_ScanFailed, _testscanErrorMessage);
						}
						break;
				}

				// Yes means retry; any other result falls through and records the error.
				if (Wizard.MessageBox.ShowErrorLink(this, wizardError.Text, prompt, web, DialogResult.No, MessageBoxButtons.YesNo,
					MessageBoxDefaultButton.Button1) == DialogResult.Yes)
				{
					OsLog.WriteDebugMessage("   user asked to retry");
					ShowButton(wizardButtonPrev, Helper.ButtonVisibility.Enabled);
					ShowButton(wizardButtonNext, Helper.ButtonVisibility.Enabled);
					// Sets the step index two below the manual step count before calling
					// SectionTestScanNext, so the sequence resumes near its end rather than at its
					// first step. For example, with 5 manual steps the index becomes 3.
					_testscanStepCurrent = _testscanManualSteps - 2;
					SectionTestScanNext();
					return CompletedType.Ok;
				}
				
				// Stores the error for the wizard to report; Failed tells the caller the section
				// did not complete.
				WizardData.SetError(wizardError);
				return CompletedType.Failed;
			}

			SectionTestScanNext();
			SectionTestScanDeleteImage();
			return CompletedType.Ok;
        }

        /// <summary>
        /// Removes the temporary test-scan image if a path is set and the file exists. A failed
        /// delete is logged and not rethrown. The field ends up null on every path, so a second
        /// call does nothing.
        /// </summary>
        protected void SectionTestScanDeleteImage()
        {
            if (!String.IsNullOrEmpty(_testscanImageFile) && File.Exists(_testscanImageFile))
            {
                try
                {
                    File.Delete(_testscanImageFile);
                    _testscanImageFile = "";
                }
                catch (Exception e)
                {
                    OsLog.WriteDebugMessage("   exception deleting combined image: " + e.Message);
                }
            }

            _testscanImageFile = null;
        }

        /// <summary>
        /// Sets the four button captions from localized resources. The window title changes only
        /// when the screen is not hidden, and the VRS title is used when Program._isVrs is set.
        /// </summary>
        protected void HelperInit()
        {
            wizardButtonExit.Text = Resources.Strings.ButtonExit;
            wizardButtonDocs.Text = Resources.Strings.ButtonDocumentation;
            wizardButtonNext.Text = Resources.Strings.ButtonNext;
            wizardButtonPrev.Text = Resources.Strings.ButtonPrevious;
            if (!WizardData.HideScreen)
            {
                if (Program._isVrs)
                {
                    this.Text = WizardData.TitleVrs;
                }
                else
                {
                    this.Text = WizardData.Title;
                }
            }
        }

        /// <summary>
        /// Builds the section checklist once, guarded by _sectionsInitialized. Each section is
        /// probed through StartSection with a fresh SectionInfo. A section is listed only if that
        /// call returns false and fills in a non-empty name. The install-section list, the info
        /// list and the choice list all grow together, so they stay index-aligned.
        /// </summary>
        protected void SectionsInit()
        {
            if (_sectionsInitialized)
                return;
            _sectionsInitialized = true;

            SectionInfo sectionInfo = null;
            InstallSection installSection = InstallSection.Initial;
            while (installSection < InstallSection.Last)
            {
                // The value is incremented before it is used, so Initial is never probed and Last
                // is the final section probed.
                installSection += 1;
                sectionInfo = new SectionInfo();
                if (!StartSection(installSection, false, true, ref sectionInfo)
                    && !String.IsNullOrEmpty(sectionInfo.Name))
                {
                    _sectionsInstallSection.Add(installSection);
                    _sectionsSectionInfo.Add(sectionInfo);
                    _sectionsWizardChoiceList.AddChoice(sectionInfo.Name, sectionInfo.Name, false, true);
                }
            }
        }

        /// <summary>
        /// Searches the aligned lists linearly and returns the matching SectionInfo, or null if the
        /// section was never listed.
        /// </summary>
        protected SectionInfo SectionsGetSectionInfo(InstallSection section)
        {
            SectionInfo sectionInfo = null;
            for (int i = 0; i < _sectionsInstallSection.Count; ++i)
            {
                if (_sectionsInstallSection[i] == section)
                {
                    sectionInfo = _sectionsSectionInfo[i];
                    break;
                }
            }

            return sectionInfo;
        }

        /// <summary>
        /// Updates one section's checkbox and does nothing for sections that are not listed. Coming
        /// back from a later section: done gives NotStarted and not done gives InProgress.
        /// Otherwise, a section with ShowCompletedWhenDone is shown Completed whenever Done is set,
        /// whatever the done argument is; all other cases map done to Completed and not done to
        /// InProgress.
        /// </summary>
        protected void SectionsSetStatus(InstallSection section, bool fromPrevious, bool done)
        {
            SectionInfo sectionInfo = SectionsGetSectionInfo(section);
            if (sectionInfo == null)
                return;

            if (fromPrevious)
            {
                sectionInfo.State = (done ? SectionState.NotStarted : SectionState.InProgress);
            }
            else if (sectionInfo.ShowCompletedWhenDone && Done)
            {
                sectionInfo.State = SectionState.Completed;
            }
            else
            {
                sectionInfo.State = (done ? SectionState.Completed : SectionState.InProgress);
            }

            SectionsSetStatus(sectionInfo);
        }

        /// <summary>
        /// Enables each checklist row tied to a custom choice only while that choice is checked on
        /// the install-type screen. Rows whose CustomChoice is Undefined keep their current enabled
        /// state.
        /// </summary>
        protected void SectionsSyncEnabled()
        {
            foreach (SectionInfo si in _sectionsSectionInfo)
            {
                if (si.CustomChoice != CustomChoice.Undefined)
                {
                    bool enabled = SectionInstallTypeSectionIsChecked(si.CustomChoice);
                    wizardListPanelSections.SetEnabled(si.Name, enabled);
                }
            }
        }

        /// <summary>
        /// Maps section state to a tri-state checkbox: InProgress becomes Indeterminate, Completed
        /// becomes Checked, and any other state becomes Unchecked. Rows are addressed by section
        /// name.
        /// </summary>
        protected void SectionsSetStatus(SectionInfo sectionInfo)
        {
            CheckState checkState;
            switch (sectionInfo.State)
            {
                case SectionState.InProgress:
                    checkState = CheckState.Indeterminate;
                    break;
                case SectionState.Completed:
                    checkState = CheckState.Checked;
                    break;
                default:
                    checkState = CheckState.Unchecked;
                    break;
            }

            wizardListPanelSections.SetCheckState(sectionInfo.Name, checkState);
        }

        /// <summary>
        /// Fills the sections panel once. SectionsInit runs first because the choice list it fills
        /// is the source of the panel rows; enabled states are applied after the rows exist.
        /// </summary>
        protected void SectionsDisplay()
        {
            if (_sectionsFilledIn)
                return;
            _sectionsFilledIn = true;

            SectionsInit();

            _sectionsWizardChoiceList.FillPanel(wizardListPanelSections, null, false);
            SectionsSyncEnabled();
        }

        /// <summary>
        /// Appends one graphical step per XML row of the section and returns the step count, or 0
        /// when any image is missing. Each row's first field builds the image name: basename
        /// "Software" with field "2" gives "software2.png". For ImageNumAndLabel rows the text key
        /// is basename + "_" + second field, for example "Software_2". The list is appended to
        /// rather than reset, but a clear on failure empties all of it.
        /// </summary>
        protected int LoadGraphicalSteps(List<SectionStepGraphical> steps, string section, 
            WizardXml.WizardXmlType type, string basename = null)
        {
            List<List<string>> stepList = new List<List<string>>();

            string name = null;
            int missingImageCount = 0;

            if (basename == null)
                basename = section;

            // for VRS, first try the VRS-specific section in XML
            if (Program._isVrs)
                stepList = WizardXml.ReadSection(Helper.WizardXml, section.ToLowerInvariant() + "vrs", type, false);

            // if none found for VRS (or not VRS), then try the regular name (with no "vrs" appended)
            if (stepList.Count <= 0)
                stepList = WizardXml.ReadSection(Helper.WizardXml, section.ToLowerInvariant(), type, false);

            foreach (List<string> step in stepList)
            {
                string stepFile = basename.ToLowerInvariant() + step[0] + ".png";
                string file;
                if ((file = _setupHelper.FindImage(stepFile, true)) == null)
                {
                    ++missingImageCount;
                    continue;
                }

                if (type != WizardXml.WizardXmlType.ImageNumAndLabel)
                    name = null;
                else
                    name = basename + "_" + step[1];

                steps.Add(new SectionStepGraphical(file, name));
            }

            // Every image was found, so the number of rows equals the number of steps added.
            if (missingImageCount == 0)
            {
                return stepList.Count;
            }

            // No images at all is treated as a section without graphics: the list is cleared and 0
            // is returned without further logging.
            if (missingImageCount == stepList.Count)
            {
                steps.Clear();
                return 0;
            }

            // something is wrong, go over images and log
            foreach (List<string> step in stepList)
            {
                string stepFile = basename.ToLowerInvariant() + step[0] + ".png";
                _setupHelper.FindImage(stepFile, false);
            }

            steps.Clear();

            return 0;
        }

        /// <summary>
        /// Shows one step as an image plus prompt text. With justTextAsIs, only the label changes:
        /// TextName is used verbatim with no resource lookup, and Update repaints the label at
        /// once. Otherwise TextName is treated as a resource key, and the key itself is shown when
        /// no resource matches. A null step or image still calls LoadImage with a null file, and a
        /// null control there means panelImageOnly.
        /// </summary>
        protected void DisplayStepGraphical(SectionStepGraphical step, Control control = null, bool justTextAsIs = false)
        {
            string image = null;
            string text = "";
            bool zoom = false;

            if (justTextAsIs)
            {
                if (step != null && step.TextName != null)
                    text = step.TextName;
                labelPrompt.Text = text;
                labelPrompt.Update();
                return;
            }

            if (step != null)
            {
                OsLog.WriteDebugMessage(">>>DisplayStepGraphical: " +
                    (step.ImageFileName == null ? "null" : OsFile.PathSplit(step.ImageFileName)));
                if (step.ImageFileName != null)
                    image = step.ImageFileName;
                if (step.TextName != null)
                {
                    text = Resources.Strings.ResourceManager.GetString(step.TextName);
                    if (text == null)
                        text = step.TextName;
                }
                zoom = step.Zoom;
            }

            LoadImage(image, zoom, control, null, null, null, true);
            labelPrompt.Text = text;
        }

        /// <summary>
        /// Switches the form to one section's panel. For a regular section it paints panelMain with
        /// the background color, shows the checklist, prompt and divider, and makes the requested
        /// panel visible. Every other panel except main, sections and divider is then hidden. The
        /// main screen instead hides the checklist, prompt and divider and draws the start image.
        /// </summary>
        protected void InitializeSection(Panel panel, Helper.ButtonVisibility previous, Helper.ButtonVisibility next, string prompt = "",
            bool isMainScreen = false)
        {
            Color resultColor = Color.Empty;

            OsLog.WriteDebugMessage(">>>InitializeSection: " + (panel == null ? "null" : panel.Name));

            // Layout is suspended during the many visibility changes and resumed with a forced
            // layout near the end of the method.
            SuspendLayout();

            // if showing main screen, then layout the main panel (image and text) and done with this panel
            if (!isMainScreen)
            {
                resultColor = LoadImage(null, false, panelMain, WizardData.ColorBackground);

                SectionsDisplay();
                panelSections.Visible = true;

                labelPrompt.Text = prompt;
                labelPrompt.Visible = true;

                panelDivider.Visible = true;

                wizardButtonNext.Text = Resources.Strings.ButtonNext;

                // show the appropriate panel
                foreach (Control c in Controls)
                {
                    Panel p = c as Panel;
                    if (p is TableLayoutPanel)
                        continue;       // trick, since it is a Panel subclass we need to bypass it to avoid next check

                    // panelMain is excluded here because it has already been painted above as the
                    // background for regular sections.
                    if (p != null && p == panel && p != panelMain)
                    {
                        // The image-only panel is cleared with a null image so a previous
                        // section's picture does not remain.
                        if (p == panelImageOnly)
                            LoadImage(null, false, panelImageOnly);
                        p.Visible = true;
                    }
                }
            }

            // hide all of panels (except possible sections list panel)
            foreach (Control c in Controls)
            {
                Panel p = c as Panel;
                if (p is TableLayoutPanel)
                    continue;       // trick, since it is a Panel subclass we need to bypass it to avoid next check

                if (p != null && p != panel && p != panelMain && p != panelSections && p != panelDivider)
                    p.Visible = false;
            }

            // Resetting Done turns a Done caption on Next back into Next.
            Done = false;
            // Exit and Docs are hidden for every section; Previous is hidden on the main screen
            // whatever the caller passed.
            ShowButton(wizardButtonExit, Helper.ButtonVisibility.Hidden);
            ShowButton(wizardButtonDocs, Helper.ButtonVisibility.Hidden);
            ShowButton(wizardButtonPrev, (isMainScreen ? Helper.ButtonVisibility.Hidden : previous));
            ShowButton(wizardButtonNext, next);

            if (isMainScreen)
            {

                #region main screen layout

                WizardDrawText wizardDrawTextTitle = null;
                bool fullBackgroundImage = true;

                panelSections.Visible = false;

                labelPrompt.Visible = false;
                labelPrompt.Text = "";

                panelDivider.Visible = false;

                wizardButtonNext.Text = Resources.Strings.ButtonBegin;

                // Image preference: background_main_vrs.png only in VRS mode and only if it
                // exists, then background_main.png. If neither exists, app.png is drawn with the
                // title text and without a full background.
                string image = OsFile.PathAppend(Helper.DataDirectory, "background_main_vrs.png");
                if (!Program._isVrs || !File.Exists(image))
                    image = OsFile.PathAppend(Helper.DataDirectory, "background_main.png");
                if (!OsFile.Exists(image))
                {
                    image = OsFile.PathAppend(Helper.DataDirectory, "app.png");
                    if (OsFile.Exists(image))
                    {
                        wizardDrawTextTitle = WizardData.MainScreenTitle;
                        fullBackgroundImage = false;
                    }
                }

                resultColor = LoadImage(image, false, panelMain, null,
                    WizardData.MainScreenText, wizardDrawTextTitle, fullBackgroundImage);
                #endregion
            }

            // The navigation bar takes the color returned by LoadImage; an empty color leaves its
            // previous color unchanged.
            if (resultColor != Color.Empty)
                tablelayoutpanelNav.BackColor = resultColor;

            ResumeLayout(true);

            // always make visible to force a repaint
            TopMost = true;
            Update();
            TopMost = false;
        }

        /// <summary>
        /// Forces Exit and Docs to Hidden whatever visibility is requested; every other button is
        /// passed on unchanged to Helper.ShowButton.
        /// </summary>
        protected void ShowButton(Button button, Helper.ButtonVisibility visibility)
        {
            // we inisst that exit/doc are never visible
            if (button == wizardButtonExit || button == wizardButtonDocs)
                visibility = Helper.ButtonVisibility.Hidden;

            Helper.ShowButton(button, visibility);
        }

        /// <summary>
        /// With a worker, sets the wait cursor and runs the work asynchronously with the argument.
        /// Without one, it calls the work and completion handlers directly, one after the other on
        /// the calling thread, with null sender and arguments, so the argument does not reach them.
        /// </summary>
        protected void BackgroundWorkerStart(object arguement = null)
        {
            if (_backgroundWorker != null)
            {
                Helper.WaitCursor = true;
                _backgroundWorker.RunWorkerAsync(arguement);
            }
            else
            {
                _backgroundWorker_DoWork(null, null);
                _backgroundWorker_RunWorkerCompleted(null, null);
            }
        }

        /// <summary>
        /// False when there is no worker, so the synchronous path never reports busy.
        /// </summary>
        protected bool BackgroundWorkerBusy()
        {
            return (_backgroundWorker != null && _backgroundWorker.IsBusy);
        }

        /// <summary>
        /// Setting true marks the current section Completed in the checklist if that section uses
        /// ShowCompletedWhenDone. The Next caption becomes Done only when the last section is
        /// reached and Done is not already shown; setting false restores Next. _showingDone keeps
        /// the caption from being set and logged repeatedly.
        /// </summary>
        protected bool Done
        {
            get
            {
                return _sectionDone;
            }
            set
            {
                _sectionDone = value;

                if (value)
                {
                    // section is now done, update status of it
                    SectionInfo sectionInfo = SectionsGetSectionInfo(_installSection);
                    if (sectionInfo != null && sectionInfo.ShowCompletedWhenDone)
                    {
                        sectionInfo.State = SectionState.Completed;
                        SectionsSetStatus(sectionInfo);
                    }
                }

                if (value && !_showingDone && _atLastSection)
                {
                    wizardButtonNext.Text = Resources.Strings.ButtonDone;
                    _showingDone = true;
                    OsLog.WriteDebugMessage("   show 'Done'");
                }
                else if (!value && _showingDone)
                {
                    wizardButtonNext.Text = Resources.Strings.ButtonNext;
                    _showingDone = false;
                    OsLog.WriteDebugMessage("   hide 'Done'");
                }
            }
        }

        /// <summary>
        /// Defaults the target control to panelImageOnly. Helper.LoadImage is told whether the
        /// target is anything other than panelMain, and the color it returns is passed back to the
        /// caller.
        /// </summary>
        private System.Drawing.Color LoadImage(string file, bool zoom, Control control = null, Color? backColorNoImage = null,
            WizardDrawText wizardDrawText = null, WizardDrawText wizardDrawTextTitle = null, bool fullBackgroundImage = true)
        {
            if (control == null)
                control = panelImageOnly;

            return (Helper.LoadImage(file, zoom, control, control != panelMain, backColorNoImage, wizardDrawText, wizardDrawTextTitle, 
                fullBackgroundImage));
        }

        /// <summary>
        /// Deletes the software*.png images and records the software section as removed;
        /// SectionSoftwareInit and SectionSoftwareStart both check that list and skip the section.
        /// </summary>
        protected static void SectionSoftwareRemove()
        {
            // remove software images
            Installer.RemoveImageFiles("software*.png");
            WizardData.RemovedSections.Add(WizardData.WizardSection.Software);
        }

        /// <summary>
        /// Builds the software section's choices and steps once. Which choices are offered depends
        /// on the install type. Documentation choices are added for each guide that is found.
        /// Graphical steps are loaded only when there is something to install or show, and a final
        /// done step is appended with text that depends on which choices exist. Indicators are
        /// created last.
        /// </summary>
        protected void SectionSoftwareInit()
        {
            if (_softwareInitialized)
                return;
            _softwareInitialized = true;

            OsLog.WriteDebugMessage("SoftwareInit");

            if (WizardData.RemovedSections.Contains(WizardData.WizardSection.Software))
            {
                OsLog.WriteDebugMessage("section was removed, so do not include any");
                return;
            }

			// Reset here and set true only in the Auto branch; it goes back to false when SVT
			// replaces the driver choices.
			_softwareDriverInstall = false;

			// if correct install, add drivers
			if (WizardData.Type == WizardData.InstallType.Auto)
			{
				_softwareDriverInstall = true;

				if (_setupHelper.FindItem(SetupHelper.Section.Drivers, "twain") != null)
					_softwareDriverWizardChoiceList.AddChoice(DriverChoice.Twain, "SoftwareChoice_Twain", true);

				if (_setupHelper.FindItem(SetupHelper.Section.Drivers, "isis") != null)
					_softwareDriverWizardChoiceList.AddChoice(DriverChoice.Isis, "SoftwareChoice_Isis", true);

				if (_setupHelper.FindItem(SetupHelper.Section.Drivers, "wia") != null)
					_softwareDriverWizardChoiceList.AddChoice(DriverChoice.Wia, "SoftwareChoice_Wia", true, false);

				// SVT is offered only when none of the TWAIN, ISIS or WIA drivers is found.
				if (_softwareDriverWizardChoiceList.Count <= 0)
				{
					OsLog.WriteDebugMessage("   add SVT as appropriate");
					if (_setupHelper.FindItem(SetupHelper.Section.Drivers, "svt") != null)
					{
						_softwareGeneralWizardChoiceList.AddChoice(
                            GeneralChoice.Svt, "SoftwareChoice_Svt", true);
						_softwareDriverInstall = false;
					}
				}
			}
			else if (WizardData.Type == WizardData.InstallType.GenericApp)
			{
                string nameApp;
                string item;

				OsLog.WriteDebugMessage("   add General App as appropriate");
                if ((item = _setupHelper.FindItem(SetupHelper.Section.Drivers, "genapp")) != null)
                {
                    // The app name is read from the APP/NAME entry of app.ini; an empty result
                    // falls back to the generic resource key.
                    nameApp = SectionApplicationsGetNameFromIni(item, "app.ini", "APP", "NAME", "");
                    if (nameApp == "")
                        nameApp = "SoftwareChoice_App";
					_softwareGeneralWizardChoiceList.AddChoice(GeneralChoice.GenApp,
						nameApp, true);
				}
			}
			else if (WizardData.Type == WizardData.InstallType.Drvlet)
			{
				OsLog.WriteDebugMessage("   add drvlet as appropriate");
                string svcfile = InstallDrvletName();
                if (!string.IsNullOrEmpty(svcfile))
                    _softwareGeneralWizardChoiceList.AddChoice(GeneralChoice.GenApp, svcfile, true);
			}
			else
			{
				OsLog.WriteMessage("missing support for InstallType: " + WizardData.Type);
			}

			// The same variable is passed by ref to each documentation lookup, so each AddChoice
			// receives whatever value that lookup left in it.
			bool recommended = false;

			if (_setupHelper.FindItem(SetupHelper.Section.Documentation, "UserGuide", ref recommended) != null)
				_softwarePubsWizardChoiceList.AddChoice(PubsChoice.UsersGuide, "Documentation_UsersGuide",
					recommended);

			if (_setupHelper.FindItem(SetupHelper.Section.Documentation, "ReferenceGuide", ref recommended) != null)
				_softwarePubsWizardChoiceList.AddChoice(PubsChoice.ReferenceGuide, "Documentation_ReferenceGuide",
					recommended);

			if (_setupHelper.FindItem(SetupHelper.Section.Documentation, "TwainGuide", ref recommended) != null)
				_softwarePubsWizardChoiceList.AddChoice(PubsChoice.TwainGuide, "Documentation_TWAINGuide",
					recommended);

			if (_setupHelper.FindItem(SetupHelper.Section.Documentation, "IsisGuide", ref recommended) != null)
				_softwarePubsWizardChoiceList.AddChoice(PubsChoice.IsisGuide, "Documentation_ISISGuide",
					recommended);

			if (_setupHelper.FindItem(SetupHelper.Section.Documentation, "PatchCodeStacking", ref recommended) != null)
				_softwarePubsWizardChoiceList.AddChoice(PubsChoice.PatchCodeStacking, "Documentation_PatchCodeStacking",
					recommended);

			if (_setupHelper.FindItem(SetupHelper.Section.Documentation, "PatchCode", ref recommended) != null)
				_softwarePubsWizardChoiceList.AddChoice(PubsChoice.PatchCode, "Documentation_PatchCode",
					recommended);
				
			if (_setupHelper.FindItem(SetupHelper.Section.Documentation, "VrsGuide", ref recommended) != null)
				_softwarePubsWizardChoiceList.AddChoice(PubsChoice.VrsGuide, "Documentation_VrsGuide",
					recommended);

			if (_setupHelper.FindItem(SetupHelper.Section.Documentation, "ServiceContact", ref recommended) != null)
				_softwarePubsWizardChoiceList.AddChoice(PubsChoice.ServiceInfo, "Documentation_ServiceInfo",
					recommended);

			// Steps are prepared if any choice exists, or, in a non-silent run, if a VRS driver
			// app is present even with no choices.
			if (_softwareDriverWizardChoiceList.Count > 0 || _softwarePubsWizardChoiceList.Count > 0 || _softwareGeneralWizardChoiceList.Count > 0 ||
                (!WizardData.Silent && _setupHelper.FindItem(SetupHelper.Section.DriverApps, "Vrs") != null))
			{
				_softwareManualSteps = LoadGraphicalSteps(_softwareSteps, "Software", WizardXml.WizardXmlType.ImageOnly);

				// With no graphical steps, one fallback image is used (software_wait.png, else
				// software_done.png), so the section still has exactly one manual step.
				if (_softwareManualSteps <= 0)
				{
					string file;
					if ((file = _setupHelper.FindImage("software_wait.png", true)) == null)
						file = _setupHelper.FindImage("software_done.png", true);

					_softwareSteps.Add(new SectionStepGraphical(file, null));

					_softwareManualSteps = 1;
				}
			}

			// The done step is added after the manual steps, giving one more entry than
			// _softwareManualSteps. General-app wording takes priority, then the no-documents
			// wording, and otherwise the standard text.
			if (_softwareManualSteps > 0)
			{
				string text;
				if (_softwareGeneralWizardChoiceList.Count > 0)
					text = Resources.Strings.Software_Done_General;
				else if (_softwarePubsWizardChoiceList.Count <= 0)
					text = Resources.Strings.Software_Done_NoDocs;
				else
					text = Resources.Strings.Software_Done;

				_softwareSteps.Add(new SectionStepGraphical(_setupHelper.FindImage("software_done.png", false), text));
			}

			SectionSoftwareCreateIndicators();

        }

        protected bool SectionSoftwareStart(bool fromPrevious, bool checkOnly)
        {
            SectionInfo sectionInfo = new SectionInfo();
            return SectionSoftwareStart(fromPrevious, checkOnly, ref sectionInfo);
        }

        /// <summary>
        /// Returns true when the section should be skipped: removed, not selected on the
        /// install-type screen, or without steps. Otherwise it fills sectionInfo and returns false.
        /// With checkOnly it stops there, which is how SectionsInit lists the section without
        /// showing it.
        /// </summary>
        protected bool SectionSoftwareStart(bool fromPrevious, bool checkOnly, ref SectionInfo sectionInfo)
        {
            string s = (checkOnly ? "   " : "");
            OsLog.WriteDebugMessage(s + "SoftwareStart: fromPrevious=" + fromPrevious + " checkOnly=" + checkOnly);

            SectionSoftwareInit();

            if (WizardData.RemovedSections.Contains(WizardData.WizardSection.Software))
            {
                OsLog.WriteDebugMessage(s + "   section was removed, so skip it");
                return true;
            }

            // The progress indicator is reset to 0 once, before the selection check, so this
            // happens even when the section is later skipped.
            if (!_softwareProgressInitialized)
            {
                SectionSoftwareUpdateProgress(0);
                _softwareProgressInitialized = true;
            }

            if (!SectionInstallTypeSectionIsChecked(CustomChoice.Software))
            {
                OsLog.WriteDebugMessage(s + "   not selected so skip section");
                return true;
            }

            if (_softwareManualSteps <= 0)
            {
                OsLog.WriteDebugMessage(s + "   has no steps");
                return true;
            }

            // The section name shown depends on whether a general-app choice exists.
            sectionInfo.Name = _softwareGeneralWizardChoiceList.Count > 0 ? _softwareSectionNameGeneral : _softwareSectionName;
            sectionInfo.CustomChoice = CustomChoice.Software;
            sectionInfo.ShowCompletedWhenDone = true;

            if (checkOnly)
                return false;

            InitializeSection(panelImageOnly, Helper.ButtonVisibility.Disabled, Helper.ButtonVisibility.Disabled);

            // When arriving back from the following section, the install is not run again: the
            // completion handler is called directly with null arguments to show the final step.
            if (fromPrevious)
            {
                OsLog.WriteDebugMessage(s + "   go to last step");
                SectionSoftwareRunWorkerCompleted(null, null);
                return false;
            }

            OsLog.WriteDebugMessage(s + "   start software install");

            // A new ignore list for each forward run, so error codes ignored in an earlier run do
            // not carry over.
            _softwareErrorCodesToIgnore = new List<WizardData.WizardError.Codes>();

            SectionSoftwareStartBackground();

            return false;
        }

        /// <summary>
        /// Always returns true, so Previous never stays inside this section.
        /// </summary>
        protected bool SectionSoftwarePrevious()
        {
            OsLog.WriteDebugMessage("SoftwarePrevious: all done, only one step");
            return true;
        }

		/// <summary>
		/// Done when the current step is -1 or has reached the manual step count; for example, 1
		/// manual step and current step 1 gives done.
		/// </summary>
		protected bool SectionSoftwareNext()
		{
			bool done = (_softwareStepCurrent == -1 || _softwareStepCurrent >= _softwareManualSteps);

			OsLog.WriteDebugMessage("SoftwareNext: done=" + done);

			if (done)
			{
				// update progress bar to remove blinking gray block
				SectionSoftwareUpdateProgress(0);
			}

			return done;
		}

        /// <summary>
        /// Denies closing while the current step is below the manual step count; otherwise the user
        /// is prompted.
        /// </summary>
        protected CloseType SectionSoftwareCloseAllowed()
        {
            OsLog.WriteDebugMessage("SoftwareCloseAllowed");

            if (_softwareStepCurrent < _softwareManualSteps)
                return CloseType.Deny;

            return CloseType.Prompt;
        }

        /// <summary>
        /// Always allows the close to proceed.
        /// </summary>
        protected CloseType SectionSoftwareClosePerform()
        {
            OsLog.WriteDebugMessage("SoftwareClosePerform");
            return CloseType.Ok;
        }
    }
}
