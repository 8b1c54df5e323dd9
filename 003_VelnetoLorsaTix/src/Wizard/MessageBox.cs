/*
 * Static helpers for info, error, error-with-link and warning messages, all forwarding to one
 * private Show that drives the shared MessageBoxForm dialog. On its first call Show configures the
 * form once with the button object, the instructions font and colors, the icons, localized button
 * labels and right-to-left layout. In silent mode the caller's chosen result comes back without
 * any dialog. Otherwise a modal dialog is shown, owned by the given window, and its result is
 * returned.
 */
using System.Windows.Forms;
using Velneto.LorsaTix.UI;
using Velneto.LorsaTix.Wizard.Properties;

namespace Velneto.LorsaTix.Wizard
{
	/// <summary>
	/// Exposes this class to COM callers as well as managed code.
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(true)] 
	public class MessageBox
	{
		// protect against two initialization calls
		private static bool _initialized = false;

		#region public_methods

		/// <summary>
		/// Always shows OK with no icon, and in silent mode always returns OK.
		/// </summary>
		public static DialogResult ShowItemInfo(IWin32Window window, string text, string caption = null)
		{
			return Show(window, text, caption, DialogResult.OK, MessageBoxButtons.OK, MessageBoxIcon.None, 
				MessageBoxDefaultButton.Button1, null, null);
		}

		public static DialogResult ShowError(IWin32Window window, string text,
			DialogResult silentResult = DialogResult.OK,
			MessageBoxButtons buttons = MessageBoxButtons.OK,
			MessageBoxDefaultButton defaultButton = MessageBoxDefaultButton.Button1)
		{
			return Show(window, text, null, silentResult, buttons, MessageBoxIcon.Error, defaultButton, null, null);
		}

		/// <summary>
		/// Same as ShowError, but also passes link and address through to the form.
		/// </summary>
		public static DialogResult ShowErrorLink(IWin32Window window, string text, string link, string address,
			DialogResult silentResult = DialogResult.OK,
			MessageBoxButtons buttons = MessageBoxButtons.OK,
			MessageBoxDefaultButton defaultButton = MessageBoxDefaultButton.Button1)
		{
			return Show(window, text, null, silentResult, buttons, MessageBoxIcon.Error, defaultButton, link, address);
		}

		public static DialogResult ShowWarning(IWin32Window window, string text,
			DialogResult silentResult = DialogResult.OK,
			MessageBoxButtons buttons = MessageBoxButtons.OK,
			MessageBoxDefaultButton defaultButton = MessageBoxDefaultButton.Button1)
		{
			return Show(window, text, null, silentResult, buttons, MessageBoxIcon.Warning, defaultButton, null, null);
		}
		#endregion public_methods

		#region private_methods
		/// <summary>
		/// A null caption falls back to the main form's title when one exists; otherwise it stays
		/// null.
		/// </summary>
		private static DialogResult Show(IWin32Window window, string text, string caption, 
			DialogResult silentResult = DialogResult.OK, 
			MessageBoxButtons buttons = MessageBoxButtons.OK,
			MessageBoxIcon icon = MessageBoxIcon.None,
			MessageBoxDefaultButton defaultButton = MessageBoxDefaultButton.Button1,
			string link = null, string address = null)
		{
			// initialize once
			if (!_initialized)
			{
				// Setup runs before the silent check, so even a silent first call configures the
				// form once.
				_initialized = true;
				MessageBoxForm.SetButtonObject(new WizardButton());
				MessageBoxForm.SetFontAndColors(WizardData.GetFont(WizardData.ControlItem.Instructions),
					WizardData.GetForeColor(WizardData.ControlItem.Instructions),
					WizardData.GetBackColor(WizardData.ControlItem.Instructions),
					WizardData.GetLinkColor(WizardData.ControlItem.Instructions));
				MessageBoxForm.SetIcons(Resources.MessageError, Resources.MessageInformation,
					Resources.MessageQuestion, Resources.MessageWarning);
				MessageBoxForm.SetLabels(WizardData.GetStringApp("ButtonOk"), WizardData.GetStringApp("ButtonCancel"),
					WizardData.GetStringApp("ButtonYes"), WizardData.GetStringApp("ButtonNo"),
					WizardData.GetStringApp("ButtonAbort"), WizardData.GetStringApp("ButtonRetry"),
					WizardData.GetStringApp("ButtonIgnore"));
				MessageBoxForm.SetRtl(RtlHelper.IsRtl());
			}
			// silent mode
			if (WizardData.Silent)
				return silentResult;
			// set title text
			if (caption == null && WizardData.MainForm != null && WizardData.MainForm.Text != null)
				caption = WizardData.MainForm.Text;
			MessageBoxForm form = new MessageBoxForm(text, caption, buttons, icon, defaultButton, link, address);
			// ShowDialog blocks until the user closes the dialog, then returns the button they
			// chose.
			return form.ShowDialog(window);
		}
		#endregion private_methods
	}
}
