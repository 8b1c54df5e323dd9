/// 
/// @file            DriverContextMenuStrip.cs
/// 
/// @brief           Modified .NET ContextMenuStrip to be dpi-aware.
/// 
namespace Velneto.LorsaTix.UI.DriverForms
{
	using System.Runtime.InteropServices;
	using System.Windows.Forms;

	/// @brief Modified .NET ContextMenuStrip to be dpi-aware.
	[ComVisible(true)]
	public class DriverContextMenuStrip : ContextMenuStrip
	{
		/// @brief Default constructor.
		public DriverContextMenuStrip()
		{
		}

        /// @brief Called when the context menu is opening.
		/// @details This is the first time the control is being displayed so it is ok to enable high-rez image support.
        /// @param e Description of the event
		protected override void OnOpening(System.ComponentModel.CancelEventArgs e)
		{
			// Scaling is done only on the first opening; doing it again would keep enlarging the
			// image size.
			if (this.m_blDpiInit || this.DesignMode)
			{
				base.OnOpening(e);
				return;
			}

			this.m_blDpiInit = true;
			// Image sizes are scaled before the base opening so the items are laid out at the
			// scaled size.
			this.ImageScalingSize = DpiAware.Scale(this.ImageScalingSize, this);
			base.OnOpening(e);
		}

		/// @brief Indicates whether horizontal or vertical scaling has been performed on this control.
		private bool m_blDpiInit;
	}
}
