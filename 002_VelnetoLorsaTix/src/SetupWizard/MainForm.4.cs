/*
 * Drives three hardware pages of the setup wizard: choosing the connection type, showing picture
 * steps for that connection, and waiting for the scanner to respond. Each page has the same
 * handler set: Init fills its data once, Start(fromPrevious, checkOnly) returns true to skip the
 * page or false when it shows (or would show) it, Previous/Next return true when the page is left
 * in that direction, and CloseAllowed/ClosePerform answer a close request. The connection page
 * writes WizardData.SettingConnection. The picture page reads it to pick the USB or pairing-ID
 * step list, and the scanner search reads it to pick a polling method. The search's DoWork stores
 * its result in _hardwarefindscannerStatus and _hardwarefindscannerErrorCode, and
 * RunWorkerCompleted reads them to advance, retry or fail.
 */
namespace Velneto.LorsaTix.SetupWizard
{
    using Velneto.LorsaTix.OS.Logging;
    using Velneto.LorsaTix.OS.Xml;
    using Velneto.LorsaTix.SetupWizard.Resources;
    using Velneto.LorsaTix.Wizard;
    using System;
    using System.ComponentModel;
    using System.Threading;
    using System.Windows.Forms;

    public partial class MainForm : Form
    {
        protected void SectionHardwareFindScannerInit()
        {
            OsLog.WriteDebugMessage("HardwareFindScannerInit", 0);
            // Order matters: index 0 is the waiting page and index 1 is the done page, and
            // SectionHardwareFindScannerNext addresses them by these indices.
            this._hardwarefindscannerSteps.Add(new SectionStepGraphical(this._setupHelper.FindImage("hardware_wait.png", true), "Hardware_PleaseWait", false));
            this._hardwarefindscannerSteps.Add(new SectionStepGraphical(this._setupHelper.FindImage("hardware_done.png", true), "Hardware_Done", false));
            // If either image is missing, the whole scanner search page is treated as having no
            // steps, and Start skips it.
            this._hardwarefindscannerHasSteps = (this._hardwarefindscannerSteps[0].ImageFileName != null) && (this._hardwarefindscannerSteps[1].ImageFileName != null);
        }

        /// <summary>
        /// Returns true to skip the page, or false when it shows or would show it. A call with
        /// checkOnly only reports whether the page would show and changes no UI.
        /// </summary>
        protected bool SectionHardwareFindScannerStart(bool fromPrevious, bool checkOnly)
        {
            // The three-space prefix only indents the log lines written during a check-only pass.
            string str = checkOnly ? "   " : "";
            OsLog.WriteDebugMessage(str + "HardwareFindScannerStart: fromPrevious=" + fromPrevious.ToString() + " checkOnly=" + checkOnly.ToString(), 0);
            if (!WizardData.Any || !this._hardwarefindscannerHasSteps)
            {
                // Connection info on the device event object is cleared even when the page is
                // skipped, not only before a search.
                this._hardwarefindscannerDeviceEvent.ResetConnectionInfo();
                return true;
            }
            if (WizardData.Silent)
            {
                OsLog.WriteDebugMessage(str + "   slient mode so skip", 0);
                return true;
            }
            if (checkOnly)
            {
                return false;
            }
            // Both buttons start disabled. Next is enabled only once the done page is reached, so
            // the user cannot move on while the search is still running.
            this.InitializeSection(this.panelImageOnly, Velneto.LorsaTix.Wizard.Helper.ButtonVisibility.Disabled, Velneto.LorsaTix.Wizard.Helper.ButtonVisibility.Disabled, "", false);
            if (fromPrevious)
            {
                // Setting Waiting and then calling Next takes Next's Waiting branch. That branch
                // shows the done page and enables Next without starting another search, so
                // returning to this page does not search again.
                OsLog.WriteDebugMessage(str + "   go to the last step", 0);
                this._hardwarefindscannerstep = HardwareFindScannerStep.Waiting;
                this.SectionHardwareFindScannerNext();
                return false;
            }
            // A fresh entry starts at NotStarted, so Next shows the waiting page and starts the
            // background search.
            this._hardwarefindscannerstep = HardwareFindScannerStep.NotStarted;
            this.SectionHardwareFindScannerNext();
            return false;
        }

        /// <summary>
        /// Always returns false, so Back never leaves this page and the shown step does not change.
        /// </summary>
        protected bool SectionHardwareFindScannerPrevious()
        {
            OsLog.WriteDebugMessage("HardwareFindScannerPrevious: previous not allowed", 0);
            return false;
        }

        /// <summary>
        /// A three-state machine: NotStarted shows the waiting page and starts the search, Waiting
        /// shows the done page, and Done returns true to leave the page. The Waiting branch is
        /// reached from a successful search in RunWorkerCompleted or from Start when coming back.
        /// Any other state throws.
        /// </summary>
        protected bool SectionHardwareFindScannerNext()
        {
            HardwareFindScannerStep step = this._hardwarefindscannerstep;
            if (step == HardwareFindScannerStep.NotStarted)
            {
                this._hardwarefindscannerstep = HardwareFindScannerStep.Waiting;
                this.DisplayStepGraphical(this._hardwarefindscannerSteps[0], null, false);
                OsLog.WriteDebugMessage("   now at wait step", 0);
                ShowButton(this.wizardButtonNext, Velneto.LorsaTix.Wizard.Helper.ButtonVisibility.Disabled);
                // The search runs through BackgroundWorkerStart. Done stays false until the
                // Waiting branch sets it.
                this.BackgroundWorkerStart(null);
                this.Done = false;
                return false;
            }
            if (step != HardwareFindScannerStep.Waiting)
            {
                if (step != HardwareFindScannerStep.Done)
                {
                    // Only the three enum values above are handled, so a new
                    // HardwareFindScannerStep value reaches this throw.
                    OsLog.WriteMessage("FindScannerStep missing", 0);
                    throw new NotSupportedException("FindScannerStep missing");
                }
                OsLog.WriteDebugMessage("HardwareFindScannerNext: all done, at last step", 0);
                return true;
            }
            // The text is rebuilt from the resource every time, so repeated visits never stack the
            // extra sentence.
            string str2 = Strings.Hardware_Done;
            if (WizardData.Multiple)
            {
                // For several items, a second sentence naming the hardware step is appended. In a
                // Windows Forms label the '&' marks a mnemonic, so it is stripped here; for
                // example "&Hardware" becomes "Hardware".
                str2 = str2 + " " + string.Format(Strings.Hardware_Done2, Strings.CustomStep_Hardware.Replace("&", ""));
            }
            // The done step's text is overwritten before it is displayed, so the "Hardware_Done"
            // name given in Init is replaced here.
            this._hardwarefindscannerSteps[1].TextName = str2;
            this._hardwarefindscannerstep = HardwareFindScannerStep.Done;
            this.DisplayStepGraphical(this._hardwarefindscannerSteps[1], null, false);
            OsLog.WriteDebugMessage("   finished wait step", 0);
            ShowButton(this.wizardButtonNext, Velneto.LorsaTix.Wizard.Helper.ButtonVisibility.Enabled);
            this.Done = true;
            return false;
        }

        /// <summary>
        /// Closing is refused while the search is in progress. On the waiting-free states the user
        /// is prompted instead.
        /// </summary>
        protected CloseType SectionHardwareFindScannerCloseAllowed()
        {
            OsLog.WriteDebugMessage("HardwareFindScannerCloseAllowed", 0);
            if (this._hardwarefindscannerstep == HardwareFindScannerStep.Waiting)
            {
                return CloseType.Deny;
            }
            return CloseType.Prompt;
        }

        protected CloseType SectionHardwareFindScannerClosePerform()
        {
            OsLog.WriteDebugMessage("HardwareFindScannerClosePerform", 0);
            return CloseType.Ok;
        }

        /// <summary>
        /// Sets a deadline of now plus WizardData.HardwareTimeout seconds; for example, a timeout
        /// of 60 stops polling about a minute later. Both pollers check the deadline only after an
        /// attempt, so at least one attempt is always made, even with a timeout of zero. USB and
        /// pairing-ID use the device event poller. Any other setting, such as UsbOld, uses the
        /// scanner-open poller.
        /// </summary>
        protected void SectionHardwareFindScannerDoWork(object sender, DoWorkEventArgs e)
        {
            OsLog.WriteDebugMessage("HardwareFindScannerDoWork", 0);
            DateTime now = DateTime.Now;
            DateTime time2 = now.AddSeconds((double) WizardData.HardwareTimeout);
            // Cleared before every search, including retries, so each attempt starts without
            // earlier connection info.
            this._hardwarefindscannerDeviceEvent.ResetConnectionInfo();
            switch (WizardData.SettingConnection)
            {
                case WizardData.ConnectionType.Usb:
                case WizardData.ConnectionType.PairingId:
                    this.SectionHardwareFindScannerDoWorkDeviceEvent(time2);
                    break;

                default:
                    this.SectionHardwareFindScannerDoWorkOldUsb(time2);
                    break;
            }
        }

        /// <summary>
        /// Only logs; no progress is shown to the user.
        /// </summary>
        protected void SectionHardwareFindScannerProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            OsLog.WriteDebugMessage("HardwareFindScannerProgressChanged", 0);
        }

        /// <summary>
        /// On success, advances to the done page. Otherwise it picks one error from three things:
        /// whether the connection is pairing-ID, which status came back (Busy, NotOwner or other),
        /// and whether a troubleshooting website is set. It then offers a Yes/No retry dialog.
        /// </summary>
        protected CompletedType SectionHardwareFindScannerRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            OsLog.WriteDebugMessage("HardwareFindScannerRunWorkerCompleted", 0);
            if (this._hardwarefindscannerStatus == HardwareFindScannerStatus.Success)
            {
                this.SectionHardwareFindScannerNext();
                return CompletedType.Ok;
            }
            // url holds the link caption and str2 holds the website address. Both stay null when
            // no website is set or the scanner is busy, so the dialog shows no link.
            WizardData.WizardError wizarderror = null;
            string url = null;
            string str2 = null;
            // This branch covers USB and every other non-pairing-ID connection.
            if (WizardData.SettingConnection != WizardData.ConnectionType.PairingId)
            {
                if (this._hardwarefindscannerStatus == HardwareFindScannerStatus.Busy)
                {
                    // Busy is checked first, so a busy scanner never gets the troubleshooting
                    // link, even when a website is set.
                    wizarderror = new WizardData.WizardError(WizardData.WizardError.Codes.ScannerBusy, Strings.Error_ScannerBusyUsb, "", "", "");
                }
                else if (!string.IsNullOrEmpty(WizardData.TroubleshootingWebsite))
                {
                    url = Strings.Error_ClickHere;
                    str2 = WizardData.TroubleshootingWebsite;
                    if (this._hardwarefindscannerStatus == HardwareFindScannerStatus.NotOwner)
                    {
                        wizarderror = new WizardData.WizardError(WizardData.WizardError.Codes.ScannerNotOwner, Strings.Error_ScannerNotOwnerWeb, url, "", "");
                    }
                    else
                    {
                        // The error code from the poller and the link caption are passed as the
                        // extra values for the not-found text.
                        wizarderror = new WizardData.WizardError(WizardData.WizardError.Codes.ScannerNotFound, Strings.Error_ScannerNotFoundUsbWeb, this._hardwarefindscannerErrorCode, url, "");
                    }
                }
                else if (this._hardwarefindscannerStatus == HardwareFindScannerStatus.NotOwner)
                {
                    // Without a website, not-owner is reported with the ScannerNotFound code and
                    // the plain not-owner text.
                    wizarderror = new WizardData.WizardError(WizardData.WizardError.Codes.ScannerNotFound, Strings.Error_ScannerNotOwner, "", "", "");
                }
                else
                {
                    wizarderror = new WizardData.WizardError(WizardData.WizardError.Codes.ScannerNotFound, Strings.Error_ScannerNotFoundUsb, this._hardwarefindscannerErrorCode, "", "");
                }
            }
            else if (this._hardwarefindscannerStatus == HardwareFindScannerStatus.Busy)
            {
                // The network busy message also receives the pairing ID the user entered.
                wizarderror = new WizardData.WizardError(WizardData.WizardError.Codes.ScannerBusy, Strings.Error_ScannerBusyNetwork, WizardData.SettingPairingId, "", "");
            }
            else if (!string.IsNullOrEmpty(WizardData.TroubleshootingWebsite))
            {
                url = Strings.Error_ClickHere;
                str2 = WizardData.TroubleshootingWebsite;
                if (this._hardwarefindscannerStatus == HardwareFindScannerStatus.NotOwner)
                {
                    wizarderror = new WizardData.WizardError(WizardData.WizardError.Codes.ScannerNotFound, Strings.Error_ScannerNotOwnerWeb, url, "", "");
                }
                else
                {
                    // The network not-found text receives the pairing ID, the error code and the
                    // link caption, in that order.
                    wizarderror = new WizardData.WizardError(WizardData.WizardError.Codes.ScannerNotFound, Strings.Error_ScannerNotFoundNetworkWeb, WizardData.SettingPairingId, this._hardwarefindscannerErrorCode, url);
                }
            }
            else if (this._hardwarefindscannerStatus == HardwareFindScannerStatus.NotOwner)
            {
                wizarderror = new WizardData.WizardError(WizardData.WizardError.Codes.ScannerNotFound, Strings.Error_ScannerNotOwner, "", "", "");
            }
            else
            {
                wizarderror = new WizardData.WizardError(WizardData.WizardError.Codes.ScannerNotFound, Strings.Error_ScannerNotFoundNetwork, WizardData.SettingPairingId, this._hardwarefindscannerErrorCode, "");
            }
            // Only a Yes answer retries. No, or any other result, records the error in WizardData
            // and reports failure.
            if (Velneto.LorsaTix.Wizard.MessageBox.ShowErrorLink(this, wizarderror.Text, url, str2, DialogResult.No, MessageBoxButtons.YesNo, MessageBoxDefaultButton.Button1) != DialogResult.Yes)
            {
                WizardData.SetError(wizarderror);
                return CompletedType.Failed;
            }
            OsLog.WriteDebugMessage("   user asked to retry", 0);
            return CompletedType.Retry;
        }

        /// <summary>
        /// Loads the USB and pairing-ID picture step lists from the wizard XML and counts load
        /// errors from both. A failure in either list is enough to trigger the calls below.
        /// </summary>
        protected void SectionHardwareGraphicalStepsInit()
        {
            int errors = 0;
            OsLog.WriteDebugMessage("HardwareGraphicalStepsInit", 0);
            errors += this.LoadGraphicalSteps(this._hardwareStepsUsb, "Hardware", WizardXml.WizardXmlType.ImageNumAndLabel, null);
            errors += this.LoadGraphicalSteps(this._hardwareStepsPairingId, "HardwarePairingId", WizardXml.WizardXmlType.ImageNumAndLabel, "Hardware");
            if (errors > 0)
            {
                // On errors, the two scanner search images are looked up again with false instead
                // of the true used in the search page's Init.
                this._setupHelper.FindImage("hardware_wait.png", false);
                this._setupHelper.FindImage("hardware_done.png", false);
            }
        }

        /// <summary>
        /// Any setting other than PairingId, including UsbOld, is mapped to the USB step list.
        /// </summary>
        protected bool SectionHardwareGraphicalStepsStart(bool fromPrevious, bool checkOnly)
        {
            string str = checkOnly ? "   " : "";
            OsLog.WriteDebugMessage(str + "HardwareGraphicalStepsStart: fromPrevious=" + fromPrevious.ToString() + " checkOnly=" + checkOnly.ToString(), 0);
            WizardData.ConnectionType choice = (WizardData.SettingConnection == WizardData.ConnectionType.PairingId) ? WizardData.ConnectionType.PairingId : WizardData.ConnectionType.Usb;
            return this.SectionHardwareGraphicalStepsStart(fromPrevious, checkOnly, choice);
        }

        /// <summary>
        /// Selects the active step list by connection. An empty list skips the page. _hardwareSteps
        /// is assigned before the Silent and checkOnly checks, so even a check-only call changes
        /// which list Previous and Next use.
        /// </summary>
        protected bool SectionHardwareGraphicalStepsStart(bool fromPrevious, bool checkOnly, WizardData.ConnectionType choice)
        {
            string str = checkOnly ? "   " : "";
            OsLog.WriteDebugMessage(str + "HardwareGraphicalStepsStart: fromPrevious=" + fromPrevious.ToString() + " checkOnly=" + checkOnly.ToString() + " choice=" + choice.ToString(), 0);
            if (choice == WizardData.ConnectionType.PairingId)
            {
                // An empty list for the chosen connection skips the page completely; it does not
                // fall back to the other list.
                if (this._hardwareStepsPairingId.Count <= 0)
                {
                    OsLog.WriteDebugMessage(str + "   has no steps for PairingId", 0);
                    return true;
                }
                this._hardwareSteps = this._hardwareStepsPairingId;
            }
            else
            {
                if (this._hardwareStepsUsb.Count <= 0)
                {
                    OsLog.WriteDebugMessage(str + "   has no steps for USB", 0);
                    return true;
                }
                this._hardwareSteps = this._hardwareStepsUsb;
            }
            if (WizardData.Silent)
            {
                OsLog.WriteDebugMessage(str + "   slient mode so skip", 0);
                return true;
            }
            if (checkOnly)
            {
                return false;
            }
            this.InitializeSection(this.panelImageOnly, Velneto.LorsaTix.Wizard.Helper.ButtonVisibility.Enabled, Velneto.LorsaTix.Wizard.Helper.ButtonVisibility.Enabled, "", false);
            if (fromPrevious)
            {
                OsLog.WriteDebugMessage(str + "   go to the last step", 0);
                // Coming back from the next page shows the last picture. Count - 1 is valid
                // because empty lists returned earlier.
                this._hardwareStepCurrent = this._hardwareSteps.Count - 1;
                this.DisplayStepGraphical(this._hardwareSteps[this._hardwareStepCurrent], null, false);
                return false;
            }
            // Starting at -1 lets Next's increment land on index 0, the first picture.
            this._hardwareStepCurrent = -1;
            this.SectionHardwareGraphicalStepsNext();
            return false;
        }

        /// <summary>
        /// At index 0 (or -1), this returns true so the wizard leaves the page backward. Otherwise
        /// it steps back one picture.
        /// </summary>
        protected bool SectionHardwareGraphicalStepsPrevious()
        {
            if (this._hardwareStepCurrent <= 0)
            {
                OsLog.WriteDebugMessage("HardwareGraphicalStepsPrevious: all done, at first step", 0);
                return true;
            }
            this._hardwareStepCurrent--;
            OsLog.WriteDebugMessage("HardwareGraphicalStepsPrevious: go to previous step=" + this._hardwareStepCurrent.ToString(), 0);
            this.DisplayStepGraphical(this._hardwareSteps[this._hardwareStepCurrent], null, false);
            return false;
        }

        /// <summary>
        /// At the last index, this returns true to leave the page. For a one-picture list, the
        /// first Next after showing index 0 leaves at once.
        /// </summary>
        protected bool SectionHardwareGraphicalStepsNext()
        {
            if (this._hardwareStepCurrent >= (this._hardwareSteps.Count - 1))
            {
                OsLog.WriteDebugMessage("HardwareGraphicalStepsNext: all done, at last step", 0);
                return true;
            }
            this._hardwareStepCurrent++;
            this.DisplayStepGraphical(this._hardwareSteps[this._hardwareStepCurrent], null, false);
            return false;
        }

        protected CloseType SectionHardwareGraphicalStepsCloseAllowed()
        {
            OsLog.WriteDebugMessage("HardwareGraphicalStepsCloseAllowed", 0);
            return CloseType.Prompt;
        }

        protected CloseType SectionHardwareGraphicalStepsClosePerform()
        {
            OsLog.WriteDebugMessage("HardwareGraphicalStepsClosePerform", 0);
            return CloseType.Ok;
        }

        /// <summary>
        /// Adds at most two options. The network option's label depends on the Wifi and Ether
        /// flags: only Wifi gives the Wifi label, only Ether gives the Ether label, and both or
        /// neither give the Both label. Each option starts checked when it matches the current
        /// setting, and UsbOld also checks the USB option.
        /// </summary>
        protected void SectionHardwareConnectionTypeInit()
        {
            OsLog.WriteDebugMessage("HardwareConnectionTypeInit", 0);
            if (WizardData.PairingId || WizardData.PairingIdOld)
            {
                string l = "HardwareConnectionType_NetworkBoth";
                if (WizardData.Wifi && !WizardData.Ether)
                {
                    l = "HardwareConnectionType_NetworkWifi";
                }
                else if (!WizardData.Wifi && WizardData.Ether)
                {
                    l = "HardwareConnectionType_NetworkEther";
                }
                this._hardwareConnectionChoices.AddOption(ConnectionTypeChoice.PairingId, l, WizardData.SettingConnection == WizardData.ConnectionType.PairingId, "");
            }
            if (WizardData.Usb || WizardData.UsbOld)
            {
                this._hardwareConnectionChoices.AddOption(ConnectionTypeChoice.Usb, "HardwareConnectionType_Usb", (WizardData.SettingConnection == WizardData.ConnectionType.Usb) || (WizardData.SettingConnection == WizardData.ConnectionType.UsbOld), "");
            }
        }

        /// <summary>
        /// Fewer than two options means there is no choice, so the page is skipped and
        /// SettingConnection keeps its value. A check-only call returns false before the model
        /// check below, so it can report the page as showing even when a model would skip it later.
        /// </summary>
        protected bool SectionHardwareConnectionTypeStart(bool fromPrevious, bool checkOnly)
        {
            string str = checkOnly ? "   " : "";
            OsLog.WriteDebugMessage(str + "HardwareConnectionTypeStart: fromPrevious=" + fromPrevious.ToString() + " checkOnly=" + checkOnly.ToString(), 0);
            if (this._hardwareConnectionChoices.Count <= 1)
            {
                OsLog.WriteDebugMessage(str + "   has no steps", 0);
                return true;
            }
            if (WizardData.Silent)
            {
                OsLog.WriteDebugMessage(str + "   slient mode so skip", 0);
                return true;
            }
            if (checkOnly)
            {
                return false;
            }
            // Defaults are rechecked only on a forward entry, so going back keeps the user's
            // earlier pick.
            if (!fromPrevious)
            {
                this._hardwareConnectionChoices.CheckAllDefaults();
            }
            // With mixed connections, the chosen model decides. A USB-only or pairing-ID-only
            // model sets SettingConnection and skips the page. A model with neither is only
            // logged, and the page is shown as for a model with both.
            if (WizardData.ConnectionMix)
            {
                WizardData.SettingModelNumber = this.SectionHardwareModelGetModel();
                bool flag = WizardData.ModelGetUsb(WizardData.SettingModelNumber);
                bool flag2 = WizardData.ModelGetPairingId(WizardData.SettingModelNumber);
                if (flag && !flag2)
                {
                    WizardData.SettingConnection = WizardData.ConnectionType.Usb;
                    OsLog.WriteDebugMessage(str + "   model '" + WizardData.SettingModelNumber + "'only has USB", 0);
                    return true;
                }
                if (!flag && flag2)
                {
                    WizardData.SettingConnection = WizardData.ConnectionType.PairingId;
                    OsLog.WriteDebugMessage(str + "   model '" + WizardData.SettingModelNumber + "'only has pairing ID", 0);
                    return true;
                }
                if (!flag && !flag2)
                {
                    OsLog.WriteMessage(str + "   INVALID CONNECTION OPTIONS", 0);
                }
            }
            this.InitializeSection(this.panelSelection, Velneto.LorsaTix.Wizard.Helper.ButtonVisibility.Enabled, Velneto.LorsaTix.Wizard.Helper.ButtonVisibility.Enabled, Strings.HardwareConnectionType_Label, false);
            this.Done = false;
            // The options are drawn into the selection list. The choice is read back only in
            // SectionHardwareConnectionTypeNext.
            this._hardwareConnectionChoices.FillPanel(this.wizardListSelection, null, false);
            return false;
        }

        /// <summary>
        /// The page is a single screen, so Back always leaves it at once.
        /// </summary>
        protected bool SectionHardwareConnectionTypePrevious()
        {
            OsLog.WriteDebugMessage("HardwareConnectionTypePrevious: all done, only one step", 0);
            return true;
        }

        /// <summary>
        /// Anything other than a checked pairing-ID option becomes Usb. A UsbOld setting picked on
        /// this page therefore turns into Usb, which moves the later search from the scanner-open
        /// poller to the device event poller.
        /// </summary>
        protected bool SectionHardwareConnectionTypeNext()
        {
            OsLog.WriteDebugMessage("HardwareConnectionTypeNext: all done, only one step", 0);
            if (this._hardwareConnectionChoices.IsChecked(ConnectionTypeChoice.PairingId))
            {
                WizardData.SettingConnection = WizardData.ConnectionType.PairingId;
            }
            else
            {
                WizardData.SettingConnection = WizardData.ConnectionType.Usb;
            }
            return true;
        }

        protected CloseType SectionHardwareConnectionTypeCloseAllowed()
        {
            OsLog.WriteDebugMessage("HardwareConnectionTypeCloseAllowed", 0);
            return CloseType.Prompt;
        }

        protected CloseType SectionHardwareConnectionTypeClosePerform()
        {
            OsLog.WriteDebugMessage("HardwareConnectionTypeClosePerform", 0);
            return CloseType.Ok;
        }

        /// <summary>
        /// Intentionally empty; this page has no files to remove.
        /// </summary>
        protected static void SectionHardwareConnectionTypeRemove()
        {
        }

        /// <summary>
        /// Polls the device event until success or the deadline. The first attempt runs at once
        /// because status starts as Success, and later attempts wait 500 ms; with a 10-second
        /// timeout that is about 20 attempts. Busy and NotFound are retried. Any other status,
        /// including NotOwner, ends the loop after one attempt. The final status is then mapped to
        /// the fields read by RunWorkerCompleted.
        /// </summary>
        private void SectionHardwareFindScannerDoWorkDeviceEvent(DateTime datetimeEnd)
        {
            DeviceEvent.Status status = DeviceEvent.Status.Success;
            do
            {
                if (status != DeviceEvent.Status.Success)
                {
                    Thread.Sleep(500);
                }
                status = this._hardwarefindscannerDeviceEvent.SetConnection();
                if (status == DeviceEvent.Status.Success)
                {
                    break;
                }
                if ((status != DeviceEvent.Status.Busy) && (status != DeviceEvent.Status.NotFound))
                {
                    OsLog.WriteMessage("HardwareFindScannerDoWorkDeviceEvent: failed " + status.ToString(), 0);
                    break;
                }
            }
            while (DateTime.Compare(DateTime.Now, datetimeEnd) < 0);
            OsLog.WriteDebugMessage("HardwareFindScannerDoWorkDeviceEvent: " + status.ToString(), 0);
            switch (status)
            {
                case DeviceEvent.Status.Success:
                    this._hardwarefindscannerStatus = HardwareFindScannerStatus.Success;
                    this._hardwarefindscannerErrorCode = "0";
                    return;

                case DeviceEvent.Status.NotOwner:
                    this._hardwarefindscannerStatus = HardwareFindScannerStatus.NotOwner;
                    try
                    {
                        // Convert.ToInt32 gives the enum's numeric value. If the conversion
                        // throws, the code falls back to "-1".
                        this._hardwarefindscannerErrorCode = Convert.ToInt32(status).ToString();
                    }
                    catch
                    {
                        this._hardwarefindscannerErrorCode = "-1";
                    }
                    break;

                case DeviceEvent.Status.NotFound:
                    this._hardwarefindscannerStatus = HardwareFindScannerStatus.Fail;
                    try
                    {
                        this._hardwarefindscannerErrorCode = Convert.ToInt32(status).ToString();
                    }
                    catch
                    {
                        this._hardwarefindscannerErrorCode = "-1";
                    }
                    break;

                case DeviceEvent.Status.Busy:
                    this._hardwarefindscannerStatus = HardwareFindScannerStatus.Busy;
                    // Busy is reported with code "0" because the busy messages do not show an
                    // error code.
                    this._hardwarefindscannerErrorCode = "0";
                    break;

                default:
                    this._hardwarefindscannerStatus = HardwareFindScannerStatus.Fail;
                    try
                    {
                        this._hardwarefindscannerErrorCode = Convert.ToInt32(status).ToString();
                    }
                    catch
                    {
                        this._hardwarefindscannerErrorCode = "-1";
                    }
                    break;
            }
        }

        /// <summary>
        /// Opens a WizardScanner repeatedly until it succeeds or the deadline passes, waiting 3000
        /// ms between attempts. Unlike the device event poller, every failure status is retried. On
        /// success the scanner is closed immediately, since only its presence is tested. After the
        /// deadline, only the last status counts: Busy, or Fail with its numeric code.
        /// </summary>
        private void SectionHardwareFindScannerDoWorkOldUsb(DateTime datetimeEnd)
        {
            WizardScanner scanner = new WizardScanner();
            OsXmlTask.Status status = OsXmlTask.Status.Success;
            do
            {
                if (status != OsXmlTask.Status.Success)
                {
                    Thread.Sleep(0xbb8);
                }
                status = scanner.Open();
                if (status == OsXmlTask.Status.Success)
                {
                    scanner.Close();
                    this._hardwarefindscannerStatus = HardwareFindScannerStatus.Success;
                    this._hardwarefindscannerErrorCode = "0";
                    return;
                }
            }
            while (DateTime.Compare(DateTime.Now, datetimeEnd) < 0);
            OsLog.WriteMessage("HardwareFindScannerDoWorkOldUsb: no connection " + status.ToString(), 0);
            if (status == OsXmlTask.Status.Busy)
            {
                this._hardwarefindscannerStatus = HardwareFindScannerStatus.Busy;
                this._hardwarefindscannerErrorCode = "0";
            }
            else
            {
                this._hardwarefindscannerStatus = HardwareFindScannerStatus.Fail;
                try
                {
                    this._hardwarefindscannerErrorCode = Convert.ToInt32(status).ToString();
                }
                catch
                {
                    this._hardwarefindscannerErrorCode = "-1";
                }
            }
        }

        /// <summary>
        /// The pattern also matches hardware_wait.png and hardware_done.png, which the scanner
        /// search page loads.
        /// </summary>
        protected static void SectionHardwareGraphicalStepsRemove()
        {
            Installer.RemoveImageFiles("hardware*.png");
        }
    }
}
