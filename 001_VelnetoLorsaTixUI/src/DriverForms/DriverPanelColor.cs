/// 
/// @file           DriverPanelColor.cs
/// 
/// @brief          Panel that displays a color setting and brings up a color picker.
/// 
namespace Velneto.LorsaTix.UI.DriverForms
{
	using System;
	using System.Runtime.InteropServices;
	using System.Windows.Forms;
	using System.ComponentModel;
	using Velneto.LorsaTix.OS;
	using Velneto.LorsaTix.OS.Logging;
    using Velneto.LorsaTix.UI.XmlTaskInterface;

	/// @brief  UI component that uses drivers
	[ComVisible(true)]
	public class DriverPanelColor : DriverPanel, IDriverControlValue, IDriverControl
	{
        /// @brief The lexicon of the color currently being displayed.
        private string m_strLast;

		/// From Velneto.LorsaTix.UI.DriverForms.IDriverControlValue
		/// @copydoc Velneto.LorsaTix.UI.DriverForms.IDriverControlValue::SetValue
        public bool SetValue(ValueItem a_valueitem)
		{
			// .NET Framework bug, we can get called (from SetControlValues which is implemented in base.SetValue) with our parent driver form's 
			// IDriverControlValue interface.  This results in a_valueitem being null - so inspect it now...
			if (a_valueitem == null)
			{
				// Returning false tells the caller the value was not applied to this control.
				OsLog.WriteMessage("Null argument: a_valueitem", LogOptions.WarningEntryId);
				return false;
			}

			// Check to see if this value item's for us
			if (a_valueitem.Id != this.SettingName)
			{
				// Value items for other settings are passed to every control; this one is ignored
				// and reported as not handled.
				OsLog.WriteDebugMessage("Value " + a_valueitem.Id + " is not for control " + this.Name, 0);
				return false;
			}

			// We are, only update if the value has changed
			string strValue = a_valueitem.Value;
			// The colour is resolved again only when the lexicon differs from the one last shown.
			if (strValue != m_strLast)
			{
				m_strLast = strValue;

                // Update the control's background color to that lexicographical color.
                this.BackColor = OsColor.ColorFromLexicon(m_strLast);
			}

			// Returns true even when the value is unchanged, because the item still belongs to
			// this control.
			return true;
		}

        /// @brief Default constructor.
        public DriverPanelColor()
		{
		}

        /// @copydoc Velneto.LorsaTix.UI.DriverForms.DriverPanelColor.m_strLast
        public string GetColorLexicon()
        {
            // Null until a value is set or a colour is chosen.
            return this.m_strLast;
        }

		/// @brief Brings up the color picker
		/// @param a_controlOwner The IWin32Window that will own the color picker.
        public void PerformClick(Control a_controlOwner)
        {
            // The picker opens on the current lexicon and is modal over the given owner.
            using (ColorPickerForm colorpickerformColorPicker = new ColorPickerForm(this.m_strLast, false))
            if (DialogResult.OK == colorpickerformColorPicker.ShowDialog(a_controlOwner))
            {
                // NEW Setting, use the m_strLast field to store its value, and then also store for use by the driver.
                string strValue = colorpickerformColorPicker.GetColorLexicon();
                // Choosing the colour already shown raises no event and makes no change.
                if (strValue != this.m_strLast)
                {
                    // When a listener exists, the panel is left unchanged here; the new colour is
                    // expected to come back through SetValue, which then updates m_strLast and the
                    // background.
                    if (this.SettingChanged != null && (!String.IsNullOrEmpty(this.SettingName)))
                    {
                        this.SettingChanged(this, new SettingChangedEventArgs(this.SettingName, strValue, SettingChangedEventArgs.ChangeType.Settings));
                    }
                    else
                    {
                        // User doesn't want us to update via their delegate, do it ourself
                        this.m_strLast = strValue;
                        // Without a listener or setting name, the panel is the only keeper of the
                        // value, so it takes the new colour itself.
                        this.BackColor = OsColor.ColorFromLexicon(this.m_strLast);
                    }
                }
            }
        }

		/// From Velneto.LorsaTix.UI.DriverForms.IDriverControlValue
		/// @copydoc Velneto.LorsaTix.UI.DriverForms.IDriverControlValue.HasSettingChangedEvent
		public new bool HasSettingChangedEvent {get {return this.SettingChanged != null;}}

		/// @copydoc m_blAllowClick
		[Category("Driver"), Description("Does clicking on panel automatically bring up the color picker?")]
		public bool KdsAllowClick {get {return this.m_blAllowClick;} set {this.m_blAllowClick = value;}}

		/// @copydoc m_button
        [Category("Driver"), Description("A button, that when clicked, will raise the color picker using the current color")]
		public Button KdsButton
		{
			get
			{
				return this.m_button;
			}
			set
			{
				// The flag makes sure the handler is removed only once it has been attached, so
				// replacing the button never leaves two handlers on it.
				if (this.m_button != null && this.m_blEventHandler) // Need to remove existing event handler?
				{
					this.m_blEventHandler = false;
					this.m_button.Click -= new EventHandler(this.m_button_Clicked);
				}

				this.m_button = value;
				if (this.m_button != null)
				{
					// Any click on the assigned button opens the picker, owned by this panel.
					this.m_button.Click += new EventHandler(this.m_button_Clicked);
					this.m_blEventHandler = true;
				}
			}
		}

        /// @brief This event will be raised when the value for this setting has changed.
        [Category("Driver"), Description("This event will be raised when the value for this setting has changed.")]
        public event SettingChangedEventHandler SettingChanged;

        /// @brief Raised when this control is clicked
        /// @param a_eventargs Event args (not used)
        protected override void OnClick(EventArgs a_eventargs)
		{
			base.OnClick(a_eventargs);
			if (this.m_blAllowClick)
			{
				// The picker opens only when click-through is allowed; it is on by default.
				this.PerformClick(this);
			}
		}

		/// @brief Clicked event handler
		/// @param a_object not used.
		/// @param a_eventargs not used.
		private void m_button_Clicked(Object a_object, EventArgs a_eventargs)
		{
			// The picker is owned by this panel, not by the button that raised the click.
			this.PerformClick(this);
		}

        /// @brief Flag to use click method...
        private bool m_blAllowClick = true;

		/// @brief An optional button that controls when the dialog is shown.
		private Button m_button;

		/// @brief Flag to track OnClickButton event handler status
		private bool m_blEventHandler;
	}
}
