/// 
/// @file           DriverPanelTop.cs
/// 
/// @brief          UI component to work with the About and Help image buttons
/// 
using Velneto.LorsaTix.Wizard;
namespace Velneto.LorsaTix.UI.DriverForms
{
	using System;
	using System.Drawing;
	using System.Runtime.InteropServices;
	using System.Windows.Forms;
	using Velneto.LorsaTix.OS;
	using Velneto.LorsaTix.OS.Logging;

	/// @brief  UI component to work with the About and Help image buttons
	/// @details
	/// The original goal of this form element was to move the About and Help buttons only although it was
	/// determined to be cleaner to have the code live in this class.   This class (on MacOSx) places these
	/// be moved off screen when they are not needed.
	[ComVisible(true)]
	public class DriverPanelTop : Panel, IDriverRtl
	{
        /// @brief Default constructor.
        public DriverPanelTop()
		{
			// Empty.
		}

        #region IDriverRtl

        /// From Velneto.LorsaTix.UI.DriverForms.IDriverRtl
        /// @copydoc Velneto.LorsaTix.UI.DriverForms.IDriverRtl.IsRtl
        public bool IsRtl
        {
            get
            {
                // Tracks whether the panel is already flipped; FlipControl toggles, so it runs
                // only on a change.
                return this.m_blRtl;
            }
            set
            {
                if (value != this.m_blRtl)
                {
                    this.m_blRtl = value;
                    RtlHelper.FlipControl(this, true);                    // always run for subcontrols
                }
            }
        }
        #endregion IDriverRtl

        /// @brief This method is used to Initialize the DriverPanelTop.
		/// @param driverimagebuttonAbout The about driver image button
		/// @param driverimagebuttonHelp The help driver image button
		public void Initialize(DriverImageButton driverimagebuttonAbout, DriverImageButton driverimagebuttonHelp)
		{
			// The location at setup is remembered so the panel can go back to it when it is shown
			// again.
			this.m_pointLocationOriginal = this.Location;
			this.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			m_iOffsetFromTopX = 0;
			m_iOffsetFromTopY = 0;
			// Adds up the locations of this panel and every parent, giving the panel's offset from
			// the top of the window.
			for ( Control control =  this; control != null; control = control.Parent )
			{
				m_iOffsetFromTopX += control.Location.X;
				m_iOffsetFromTopY += control.Location.Y;
			}

			if ( driverimagebuttonAbout != null )
			{
				(this as Control).Controls.Add( new DriverImageButton( driverimagebuttonAbout, this ) );
			}
			if ( driverimagebuttonHelp != null )
			{
				(this as Control).Controls.Add( new DriverImageButton( driverimagebuttonHelp, this ) );
			}
			// Until this runs, PositionPanel makes no changes.
			m_blInit = true;
		}

		/// @brief overrides LayoutEventArgs and places the driver panel top
		/// @param levent Layout Event args
		protected override void OnLayout(LayoutEventArgs levent)
		{
			base.OnLayout(levent);
			PositionPanel();
		}

		/// @brief Overrides VisibleChanged and places the driver panel top
		/// @param e Event Args
		protected override void OnVisibleChanged(System.EventArgs e)
		{
			base.OnVisibleChanged(e);
			PositionPanel();
		}

		/// @brief Positions driver panel top
		private void PositionPanel()
		{
			// Positioning applies only on macOS; on Windows and Linux the designer layout is kept
			// as it is.
			if ( OsCfg.IsWindows() || OsCfg.IsLinux() )
			{
				return;
			}
			if( false == OsCfg.IsMacOsX() )
			{
				OsLog.WriteMessage("Unsupported OS...", LogOptions.WarningEntryId);
				return;
			}

			if(m_blInit == false)
			{
				return; // not initialized yet!
			}

			// if the panel is visible, use original X, Y as it has already been placed above the window where it should stay!
			int ix		= m_pointLocationOriginal.X;
			int iy		= m_pointLocationOriginal.Y;
			if ( Visible == false )
			{
			// if it is invisible, check X/Y against the rest of form 
			// to ensure it does not display (buttons on MacOS)
			// place it off screen....and also outside the window - so disabled version does not display either!
				iy = -(100 + m_iOffsetFromTopY + Size.Height);
				// A hidden panel is pushed at least 100 pixels beyond the left and top of the
				// window, taking its own size and parent offsets into account, so even its
				// disabled buttons cannot be seen.
				ix = -(100 + m_iOffsetFromTopX + Size.Width); 
			}
			
			// Location is set only when it differs, since moving the panel raises layout again.
			if (this.Location.X != ix || this.Location.Y != iy)
			{
				this.Location = new Point(ix, iy);
			}
		}

		/// @brief Used to initialize this control
		private bool m_blInit = false;

		/// @brief The offset from the top left of the driver panel top.
		private int m_iOffsetFromTopX = 0;

		/// @brief The offset from the bottom right of the driver panel top.
		private int m_iOffsetFromTopY = 0;

		/// @brief the default point location when nothing has been changed
		private Point m_pointLocationOriginal = new Point(0, 0);

		/// @brief  Flag to indicate whether we've had our RTL property set True (ie we have already flipped this control for RTL)
		private bool m_blRtl;
	}
}
