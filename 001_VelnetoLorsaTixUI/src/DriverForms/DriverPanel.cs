/// 
/// @file           DriverPanel.cs
/// 
/// @brief          UI component that uses drivers
/// 
using Velneto.LorsaTix.Wizard;
namespace Velneto.LorsaTix.UI.DriverForms
{
	using System.Drawing;
	using System.Runtime.InteropServices;
	using System.Windows.Forms;
	using System.ComponentModel;
	using Velneto.LorsaTix.OS;
	using Velneto.LorsaTix.OS.Logging;

	/// @brief  UI component that uses drivers
	[ComVisible(true)]
	public class DriverPanel : Panel, IDriverControl, IDriverRtl
	{
		/// From Velneto.LorsaTix.UI.DriverForms.IDriverControl
		/// @copydoc Velneto.LorsaTix.UI.DriverForms.IDriverControl.SettingName
		[Category("Driver"), Description("The control's access will be mapped to this setting in the driver")]
		public string SettingName {get {return this.m_strSettingName;} set {this.m_strSettingName = value;}}

		/// @copydoc Velneto.LorsaTix.UI.DriverForms.IDriverControl.HideIfDisabled
		[Category("Driver"), Description("Hide the control if the access from the driver is \"disabled\"?")]
		public bool HideIfDisabled {get {return this.m_blHideIfDisabled;} set {this.m_blHideIfDisabled = value;}}

		/// @copydoc Velneto.LorsaTix.UI.DriverForms.IDriverControl.HideIfProtectedMode
		[Category("Driver"), Description("Hide the control when running in \"Protected Mode\"?")]
		public bool HideIfProtectedMode {get {return this.m_blHideIfProtectedMode;} set {this.m_blHideIfProtectedMode = value;}}

		/// @copydoc Velneto.LorsaTix.UI.DriverForms.DriverDropList.SettingOverrideDisabled
		[Category("Driver"), Description("When control's access is disabled, the default is to leave panel enabled. Set to true to force the disable.")]
		public bool SettingOverrideDisabled {get {return this.m_blSettingOverrideDisabled;} set {this.m_blSettingOverrideDisabled = value;}}

		/// @copydoc m_strAccess
		[Category("Driver"), Description("This is the access the driver reported for the setting this control is mapped to."), Browsable(false)]
		public string Access
		{
			get
			{
				// Null until the driver reports access for the setting.
				return this.m_strAccess;
			}
			set
			{
				// Enabled and Visible are worked out again only when the access string changes, so
				// setting the same value again leaves any manual changes as they are.
				if (this.m_strAccess != value)
				{
					this.m_strAccess = value;
					// The override is passed inverted: by default the panel stays enabled even
					// when access is disabled.
					this.Enabled = DriverControlManager.GetEnabled(this.m_strAccess, !this.m_blSettingOverrideDisabled);
					this.Visible = DriverControlManager.GetVisible(this.m_strAccess, this.m_blHideIfDisabled, this.m_blHideIfProtectedMode);
				}
			}
		}

		/// From Velneto.LorsaTix.UI.DriverForms.IDriverControlValue
		/// @copydoc Velneto.LorsaTix.UI.DriverForms.IDriverControlValue.HasSettingChangedEvent
		public bool HasSettingChangedEvent {get {return false;}}


        /// From Velneto.LorsaTix.UI.DriverForms.IDriverRtl
        /// @copydoc Velneto.LorsaTix.UI.DriverForms.IDriverRtl.IsRtl
        public bool IsRtl
        {
            get
            {
                // Tracks whether the control has already been flipped; the flip is done only when
                // the value changes.
                return this.m_blRtl;
            }
            set
            {
                if (value != this.m_blRtl)
                {
                    this.m_blRtl = value;
                    // FlipControl toggles the layout, so calling it twice for the same state would
                    // undo it; hence the change check above.
                    RtlHelper.FlipControl(this, true);                    // always run for subcontrols
                }
            }
        }

        /// @brief Default constructor.
        public DriverPanel()
		{
		}

		/// @copydoc m_controlKdsAlignRight
		[Category("Driver"), Description("Control whose right edge is used to align the right of this panel")]
		public Control KdsAlignRight {get {return this.m_controlKdsAlignRight;} set {this.m_controlKdsAlignRight = value;}}

		/// @brief LayoutEventArgs Override
		/// @param levent Layout Event args
		protected override void OnLayout(LayoutEventArgs levent)
		{
			// Not if:  in designer, not set, or not running at a high resolution.
			if (this.DesignMode || this.KdsAlignRight == null || DpiAware.IsHiRes(this) == false)
			{
				// This alignment is done only at high DPI and only when a control has been given
				// to align to.
				base.OnLayout(levent);
				return;
			}

            // If we are in RTL mode (Flip control), we don't need to move the panel over any so we just exit...
            if (m_blRtl)
            {
                // Once the panel is flipped for right to left, no right-edge padding is applied.
                base.OnLayout(levent);
                return;
            }

			// Compute the x position that we'd like the right side of this panel to be on...
			int iControlRight = this.KdsAlignRight.Right;
			// The target left edge that would put this panel's right side on the reference
			// control's right side.
			int iX = iControlRight - this.Size.Width;

			// Compute amount to move panel by...
			int iDx = iX - this.Location.X;
			// The panel is not moved; the shift goes into the left padding, which pushes the child
			// controls across.
			if (iDx != 0)
			{
				// Ignore movement within tolerances
				if (4 < iDx || -4 > iDx)
				{
					// Compute new location of image/text...
					int iBasePadding = this.Padding.Left - this.m_iAlignPadding;
					iDx += iBasePadding;
					// Padding cannot be negative, so a shift to the left stops at zero.
					if (iDx < 0)
					{
						iDx = 0;
					}
					// Padding is assigned only on a real change, because setting it raises another
					// layout pass.
					if (iDx != this.Padding.Left)
					{
						this.m_iAlignPadding = iDx - iBasePadding;
						this.Padding = new Padding(iDx, this.Padding.Top, this.Padding.Right, this.Padding.Bottom);
					}
				}
			}
			base.OnLayout(levent);
		}

		/// @brief The name of the setting from the driver's point of view
		private string m_strSettingName;

		/// @brief The access for this setting from the driver's point of view
		private string m_strAccess;

		/// @brief  Flag to indicate the control should be hidden if its setting is unsupported
		private bool m_blHideIfDisabled;

		/// @brief  Flag to indicate the control should be hidden when running in Protected Mode
		private bool m_blHideIfProtectedMode;

		/// @brief  Flag to override disabled state
		private bool m_blSettingOverrideDisabled;

        /// @brief  Control we'd like to align the right side of our panel too...
		private Control m_controlKdsAlignRight;

		/// @brief  Amount currently added to the left padding for the right-edge alignment
		private int m_iAlignPadding;

        /// @brief Flag to indicate whether we've had our RTL property set True (ie we have already flipped this control for RTL)
        private bool m_blRtl;
    }
}
