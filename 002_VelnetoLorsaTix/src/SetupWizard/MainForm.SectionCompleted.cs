/*
 * Builds the wizard's completion screen in up to two steps. Step 0 shows either a list of
 * follow-up choices or a success or failure graphic. When more than one model is known and none is
 * set, step 0 clears Done so that step 1, a model pick list, can follow. The two click handlers
 * enable Next once a choice or a model is picked, and the model handler stores the pick in
 * _completedModel. Fields record the step shown, whether closing is allowed and the picked model.
 */
namespace Velneto.LorsaTix.SetupWizard
{
    using System;
    using Velneto.LorsaTix.OS;
    using Velneto.LorsaTix.OS.Logging;
    using Velneto.LorsaTix.Wizard;
    using static Velneto.LorsaTix.Wizard.Helper;
    using static Velneto.LorsaTix.Wizard.WizardData;

    partial class MainForm
    {
        #region Section - Completed

        // Completed management

        /// <summary>
        /// Used to check if the process has completed successfully in the past.
        /// </summary>
        protected bool SectionCompletedIsCompleted()
        {
            OsLog.WriteDebugMessage("   CompletedIsCompleted: " + _completedIsCompleted, 0);
            return _completedIsCompleted;
        }

        /// <summary>
        /// The choice screen appears only when the run is not silent, it succeeded, an application
        /// website is set and the Software choice is checked. An Overrides value of exactly "1" for
        /// skipdownloadapps suppresses it before any of those are checked.
        /// </summary>
        bool SectionCompletedShowApp()
        {
            if ("1" == _setupHelper.GetItemValue(SetupHelper.Section.Overrides, "skipdownloadapps", ""))
            {
                OsLog.WriteDebugMessageAlways("told to skip test scan", 0, false);
                return false;
            }

            return !WizardData.Silent &&
                                _completedSuccess &&
                                !String.IsNullOrEmpty(WizardData.ApplicationWebsite) &&
                                SectionInstallTypeSectionIsChecked(CustomChoice.Software);
        }

        bool SectionCompletedShowModels()
        {
            // True only when no model number was given and more than one model is known. For
            // example, an empty SettingModelNumber with ModelCount() of 3 gives true, while a
            // count of 1 gives false.
            return String.IsNullOrEmpty(WizardData.SettingModelNumber) && (1 < WizardData.ModelCount());
        }

        void SectionCompleteShowStep(int step, bool fromPrevious)
        {
            switch (step)
            {
                case 0:
                    // Previous stays disabled when coming back from a later step or when the run
                    // failed; Next (Done) stays enabled, as a silent run presses it.
                    ButtonVisibility visibilityNext = (fromPrevious || (!_completedSuccess)) ? ButtonVisibility.Disabled : ButtonVisibility.Enabled;
                    if (SectionCompletedShowApp())
                    {
                        InitializeSection(panelSelection, visibilityNext, ButtonVisibility.Enabled, Resources.Strings.Completed_LabelApp, false);
                        _completedChoices.FillPanel(wizardListSelection, SectionCompletedEventHandler, false);
                        _completedAllowClose = false;
                        // Done stays false while a model pick is still needed, so step 1 can
                        // follow.
                        Done = !SectionCompletedShowModels();
                    }
                    else
                    {
                        InitializeSection(panelImageOnly, visibilityNext, ButtonVisibility.Enabled, "", false);
                        DisplayStepGraphical(_completedSuccess ? _completedGraphicSuccess : _completedGraphicFailed, null, false);
                        _completedAllowClose = true;
                        Done = true;
                    }
                    break;

                case 1:
                    // Next starts disabled until a model has been picked, so returning to this
                    // step after a pick keeps Next enabled.
                    visibilityNext = (String.IsNullOrEmpty(_completedModel)) ? ButtonVisibility.Disabled : ButtonVisibility.Enabled;
                    InitializeSection(panelSelection, ButtonVisibility.Enabled, visibilityNext, Resources.Strings.Completed_LabelModel, false);
                    _completedModelChoices.FillPanel(wizardListSelection, SectionCompletedEventHandlerModel, true);
                    Done = true;
                    break;

                default:
                    // Any step other than 0 or 1 changes nothing, not even _completedStep.
                    return;
            }
            _completedStep = step;
        }
        void SectionCompletedEventHandler(object sender, EventArgs e)
        {
            // Next is enabled as soon as any choice is checked; nothing here disables it again if
            // all choices are later unchecked.
            foreach (CompletedChoice c in Enum.GetValues(typeof(CompletedChoice)))
            {
                if (_completedChoices.IsChecked(c))
                {
                    ShowButton(wizardButtonNext, ButtonVisibility.Enabled);
                    break;
                }
            }
        }
        void SectionCompletedEventHandlerModel(object sender, EventArgs e)
        {
            for (int i = 0; i < _completedModelChoices.Count; ++i)
            {
                // The sender is the clicked item's name, and it is stored only if it matches one
                // of the listed model names.
                if (_completedModelChoices.Name(i) == (string)sender)
                {
                    _completedModel = (string)sender;
                    ShowButton(wizardButtonNext, ButtonVisibility.Enabled);
                    break;
                }
            }
        }
        #endregion
    }
}
