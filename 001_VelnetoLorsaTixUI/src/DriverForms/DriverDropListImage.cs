/// 
/// @file            DriverDropListImage.cs
/// 
/// @brief           Drop list with icons along with the text.
/// 
namespace Velneto.LorsaTix.UI.DriverForms
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Drawing;
	using System.Runtime.InteropServices;
	using System.Windows.Forms;
	using Velneto.LorsaTix.OS.Logging;

	/// @brief Drop list with icons along with the text.
	[ComVisible(true)]
	public class DriverDropListImage : ComboBox
	{
		/// @brief Const for drawn image's left/right margins [Left][Image][Margin][Image][Margin][Image]
		private const int m_iMargin = 2;

		/// @brief Flag to indicate whether we've been initialized for dpi awareness...
		private bool m_blDpiInit;

		/// @brief Default constructor.
		public DriverDropListImage()
		{
			// Starts empty rather than null, so drawing and measuring work before KdsImages is
			// first assigned.
			m_listImages = new List<Image>();
			// OwnerDrawVariable is needed so OnMeasureItem is called and each row can take its
			// image's height.
			this.DrawMode = DrawMode.OwnerDrawVariable;
		}

		/// @brief Draw item
		/// @param a_drawitemeventargs Args
		protected override void OnDrawItem(DrawItemEventArgs a_drawitemeventargs)
		{
			base.OnDrawItem(a_drawitemeventargs); // previously we were drawing on top of this method (must not have matched the method that WinForms uses?)

			// A negative index comes with an empty or closed box; there is no item to draw, so
			// nothing is painted.
			if (a_drawitemeventargs == null || a_drawitemeventargs.Index < 0 || this.KdsImages == null) 
			{
				return;
			}

			// Items and images are kept one to one by SetImages, so an index past the list means
			// they have drifted apart; this is logged and skipped rather than letting it throw.
			if (a_drawitemeventargs.Index >= this.KdsImages.Count)
			{
				OsLog.WriteMessage("Trying to display image that doesn't exist, index: " + a_drawitemeventargs.Index + ", count: " + this.KdsImages.Count, 0);
				return;
			}

			if (this.Enabled && (a_drawitemeventargs.State & DrawItemState.Selected) == DrawItemState.Selected)
			{
				// When this combo box is closed (by clicking away) the background is hidden behind this highlight.  Visually we'd want a lighter shade.  (Tried but not available:  DropDownListItemHighlight)
				a_drawitemeventargs.Graphics.FillRectangle(SystemBrushes.Highlight, a_drawitemeventargs.Bounds);
			}
			else
			{
				using (SolidBrush brushBackGround = new SolidBrush(this.BackColor))
				{
					a_drawitemeventargs.Graphics.FillRectangle(brushBackGround, a_drawitemeventargs.Bounds);
				}
			}
			
			Image image = this.KdsImages[a_drawitemeventargs.Index];
			if (image == null) {return;}

			// Compute vertical center for image:  y + offset
			//	Below we use item height (probably larger) and align image to vertical center, if image height is too big, no centering and adjust image height on top and bottom...
			Rectangle rectangle = a_drawitemeventargs.Bounds;

			// The width is limited to the row minus both margins and never exceeds the image, e.g.
			// a 100 wide row with a 40 wide image draws 40.
			int iWidth = rectangle.Width - m_iMargin * 2;
			if (iWidth > image.Width) {iWidth = image.Width;}
			
			rectangle = a_drawitemeventargs.Bounds;
			// Centres the image vertically, e.g. a 24 high row with a 16 high image gives an
			// offset of 4.
			int iOffset = (rectangle.Height - image.Height) / 2;

			int iHeight = image.Height;
			// A tall image would give an offset under the margin, or a negative one; the offset is
			// pinned to the margin and the height is trimmed to fit between the top and bottom
			// margins.
			if (iOffset < m_iMargin)
			{
				iOffset = m_iMargin;
				rectangle = a_drawitemeventargs.Bounds;
				iHeight = rectangle.Height - m_iMargin * 2;
			}

			// The Unscaled call draws at native size and clips to the rectangle, so a trimmed
			// height cuts the image rather than shrinking it.
			a_drawitemeventargs.Graphics.DrawImageUnscaledAndClipped(image, new Rectangle(rectangle.Left + m_iMargin, rectangle.Top + iOffset, iWidth, iHeight));
		}

		/// @brief OnLayout override for Hi-DPI support.
		/// @param e The params passed to our base class' OnLayout method
		protected override void OnLayout(LayoutEventArgs e)
		{
			// Scaling is applied only once; later layouts must not scale the already scaled sizes
			// again.
			if (this.m_blDpiInit || this.DesignMode || DpiAware.SkipOnLayout(e))
			{
				// Nothing further to do, call base class
				base.OnLayout(e);
				return;
			}

			// Dpi awareness support
			this.m_blDpiInit = true;
			this.DropDownHeight = DpiAware.ScaleY(this.DropDownHeight, this, int.MaxValue);

			// ItemHeight is capped at 254 when it is scaled, the largest height a ComboBox item
			// can take.
			this.ItemHeight = DpiAware.ScaleY(this.ItemHeight, this, 254);

			// Call the base class, as we won't be doing so later in this method.
			base.OnLayout(e);
		}

		/// @brief Measure item
		/// @param a_measureitemeventargs Params
		protected override void OnMeasureItem(MeasureItemEventArgs a_measureitemeventargs)
		{
			base.OnMeasureItem(a_measureitemeventargs); // was not getting called before...

			if (a_measureitemeventargs != null && a_measureitemeventargs.Index >= 0 && this.KdsImages != null && a_measureitemeventargs.Index < this.KdsImages.Count && this.KdsImages[a_measureitemeventargs.Index] != null)
			{
				// The 4 extra pixels match the per-item height that SetImages uses to size the
				// list.
				a_measureitemeventargs.ItemWidth = this.KdsImages[a_measureitemeventargs.Index].Width + 4;
				a_measureitemeventargs.ItemHeight = this.KdsImages[a_measureitemeventargs.Index].Height + 4;
			}
		}

		/// @brief Set Images
		private void SetImages()
		{
			// Items are rebuilt from scratch so the item count always equals the image count that
			// drawing relies on.
			this.Items.Clear();

			if (this.m_listImages == null) {return;}

			int iTotalHeight = 0;
			int iHeight = 0; // height of tallest image

			// Visually, tell the user there is scrolling, be able to see part of the 5th item...
			for (int iIndex = 0; iIndex < this.m_listImages.Count; ++iIndex)
			{
				// Each item is a placeholder object; only the image at the same index is drawn.
				this.Items.Add(new object()); // Blank string really is empty
				if (this.m_listImages[iIndex] == null) {continue;}
				// Only the first four images count toward the drop-down height, so the list is
				// sized for four items and hints at scrolling beyond them.
				if (iIndex < 4)
				{
					iTotalHeight += this.m_listImages[iIndex].Height + 4;
				}
				if (this.m_listImages[iIndex].Height + 4 > iHeight)
				{
					iHeight = this.m_listImages[iIndex].Height + 4;
				}
			}
			// The closed box takes the tallest image plus 4, so any selected image fits.
			if (iHeight > 0) {this.ItemHeight = iHeight;} // This is the height of the ComboBox when closed.

			if (iTotalHeight > this.DropDownHeight)
			{
				this.DropDownHeight = iTotalHeight; // Height of the drop down (should be equal to 4 x ItemHeight...).
			}
			// Raising the maximum to the item count (within the 1 to 100 the ComboBox accepts)
			// stops WinForms from limiting the list below the height set above.
			this.MaxDropDownItems = Math.Max(1, Math.Min(100, this.m_listImages.Count));
		}

		/// @copydoc m_listImages
		[Category("Driver"), Description("The list of Image items for the dropdown")]
		public List<Image> KdsImages {get {return this.m_listImages;} set {this.m_listImages = value; SetImages();}}

		/// @brief The list of images (one for each item) for the dropdown
		private List<Image> m_listImages;
	}
}
