/// 
/// @file           DriverTableLayoutPanel.cs
/// 
/// @brief          DriverTableLayoutPanel
/// 
namespace Velneto.LorsaTix.UI.DriverForms
{
	using System.Collections.Generic;
	using System.Runtime.InteropServices;
	using System.Windows.Forms;
	using Velneto.LorsaTix.OS;
	using Velneto.LorsaTix.OS.Logging;

	/// @brief To support AutoSize within a groupbox and with a 100% width column (ala Combo boxes) 
	[ComVisible(true)]
	public class DriverTableLayoutPanel : TableLayoutPanel
	{
		/// @brief Default constructor.
		public DriverTableLayoutPanel()
		{
			// On Windows, height tracking and the 100% column are switched off, so OnLayout does
			// nothing extra.
			if (OsCfg.IsWindows())
			{
				this.m_blKdsTrackHeight = false;
				this.m_i100PercentColumn = -1;
			}
			else
			{
				// We would like our table layout panels to be the same height and the combo boxes.  The combo box while at 13 appears to be 17.
				if (this.Padding.Bottom < 2)
				{
					// Elsewhere the bottom padding is at least 2, to bring the panel height in
					// line with the combo boxes.
					this.Padding = new Padding(this.Padding.Left, this.Padding.Top, this.Padding.Right, 2);
				}
			}
		}

		/// @brief Override of OnLayout to track control positions (so AutoSize with scrollbars is supported)
		/// @param levent Params passed in.
		protected override void OnLayout(LayoutEventArgs levent)
		{
			// We need to do all of our positioning updates after everything else is done, so call base class first.
			base.OnLayout(levent);

			// Do nothing in designer
			if (this.DesignMode) {return;}

			// When both features are off there is nothing to track.
			if (this.m_blKdsTrackHeight == false && this.m_i100PercentColumn < 0) {return;}

			if (this.m_listControls == null)
			{
				// First time through, ensure we're initialized properly and get list of controls
				if (this.Parent == null)
				{
					// Try again later, not added to parent yet...
					return;
				}

				// These checks read AutoSize before GetControls clears it, so they must come
				// first.
				HeightCheck();
				WidthCheck();
				if (this.m_blKdsTrackHeight == false && this.m_i100PercentColumn < 0) {return;}
				GetControls();
			}

			// update height
			if (this.m_blKdsTrackHeight) { HeightUpdate(); }

			// update width
			if (this.m_i100PercentColumn >= 0) { WidthUpdate(); }
		}

		/// @brief Gets the controls child controls in left to right, top to bottom position order>>>
        /// @note We don't AutoSize this control and instead do so ourselves.  TableLayoutPanels don't seem to update
        /// work as advertised...
		private void GetControls()
		{
			// get the controls in left to right, top to bottom order...
			List<TableLayoutPanelCellPosition> listCellPositions = new List<TableLayoutPanelCellPosition>();

			// We handle updating the size via onlayout, set/render the control so we can change its width!
			this.AutoSize = false;

			// Insertion sort by row, then column, giving reading order; HeightUpdate and
			// WidthUpdate depend on this order.
			this.m_listControls = new List<Control>();
			foreach (Control control in this.Controls)
			{
				TableLayoutPanelCellPosition cellposition = this.GetPositionFromControl(control);
				bool blInserted = false;
				for (int iIndex = 0; iIndex < this.m_listControls.Count; ++iIndex)
				{
					if (cellposition.Row < listCellPositions[iIndex].Row)
					{
						this.m_listControls.Insert(iIndex, control);
						listCellPositions.Insert(iIndex, cellposition);
						blInserted = true;
						break;
					}
					if (cellposition.Row == listCellPositions[iIndex].Row)
					{
						for (; iIndex < this.m_listControls.Count; ++iIndex)
						{
							if (cellposition.Row < listCellPositions[iIndex].Row || cellposition.Column < listCellPositions[iIndex].Column)
							{
								this.m_listControls.Insert(iIndex, control);
								listCellPositions.Insert(iIndex, cellposition);
								blInserted = true;
								break;
							}
						}
						// The inner loop reached the end of the row without inserting, so the
						// control goes at the end of the list.
						break;
					}
				}
				if (!blInserted)
				{
					this.m_listControls.Add(control);
					listCellPositions.Add(cellposition);
				}
			}

			listCellPositions.Clear();
		}

		/// @brief Checks for height.
		private void HeightCheck()
		{
			// Height is tracked only for AutoSize panels inside a DriverGroupBox or
			// DriverScrollPanel.
			this.m_blKdsTrackHeight = false;
			if (this.AutoSize == false) {return;}

			if (this.Parent is DriverGroupBox || this.Parent is DriverScrollPanel)
			{
				this.m_blKdsTrackHeight = true;
			}

		}

		/// @brief  Update the height of the control
		private void HeightUpdate()
		{
			// check for visible last, otherwise we will shrink, in the case where we're invisible and have to grow once we're visible again.
			int iHeight = 0;
			// The last visible control in reading order sets the height; with none visible the
			// height becomes 0.
			for (int iIndex = this.m_listControls.Count - 1; iIndex >= 0; --iIndex)
			{
				if (this.m_listControls[iIndex].Visible)
				{
					iHeight = this.m_listControls[iIndex].Bottom + 1;
					break;
				}
			}

			// update the height
			if (this.Height != iHeight) { this.Height = iHeight; }
		}

		/// @brief Checks for width.
		private void WidthCheck()
		{
			// Only one row with several columns and exactly one 100% column qualifies, and only
			// when AutoSize is off.
			this.m_i100PercentColumn = -1;
			if (this.AutoSize) {return;}

			if ( this.RowCount != 1 || this.ColumnCount <= 1) {return;}

			for (int iIndex = 0; iIndex < this.ColumnStyles.Count; ++iIndex)
			{
				if (this.ColumnStyles[iIndex].SizeType == SizeType.Percent && this.ColumnStyles[iIndex].Width == 100)
				{
					if (this.m_i100PercentColumn >= 0)
					{
						// we have more than 1 set to 100%, use the other code path!
						this.m_i100PercentColumn = -1;
						m_i100PercentWidth = -1;
						break;
					}

					this.m_i100PercentColumn = iIndex;
					// The column's current width is stored so it can be restored later, once the
					// column is made absolute.
					this.m_i100PercentWidth = this.GetColumnWidths()[iIndex]; 
				}
			}

			if (this.m_i100PercentColumn >= 0)
			{
				this.ColumnStyles[this.m_i100PercentColumn].SizeType = SizeType.Absolute;
				this.ColumnStyles[this.m_i100PercentColumn].Width = this.m_i100PercentWidth;
			}
		}

		/// @brief Update the width
		private void WidthUpdate()
		{
			// The list index is used as the column index, which holds only because there is a
			// single row.
			int iWidth = this.m_i100PercentWidth;
			if (this.m_listControls[this.m_i100PercentColumn].Visible)
			{
				// When the stretch column is visible and nothing visible follows it, the column
				// fills out to the panel's right edge; otherwise it keeps its original width.
				iWidth = this.Width - this.m_listControls[this.m_i100PercentColumn].Left;
				for (int iIndex = this.m_i100PercentColumn + 1; iIndex < this.m_listControls.Count; ++iIndex)
				{
					if (this.m_listControls[iIndex].Visible)
					{
						iWidth = this.m_i100PercentWidth;
						break;
					}

				}
			}

			// The column width and the control width are set together, and only on a change, so
			// layout does not loop.
			if (this.ColumnStyles[this.m_i100PercentColumn].Width != iWidth)
			{
				this.ColumnStyles[this.m_i100PercentColumn].Width = iWidth;
				this.m_listControls[this.m_i100PercentColumn].Width = iWidth;
			}
		}

		/// @brief Flag to indicate whether we should track height...
		private bool m_blKdsTrackHeight = true;

		/// @brief The index of the 100% width column
		private int m_i100PercentColumn;

		/// @brief The 100% width column's width
		private int m_i100PercentWidth = -1;

		/// @brief List of Controls from left to right, top to bottom
		private List<Control> m_listControls;
	}
}
