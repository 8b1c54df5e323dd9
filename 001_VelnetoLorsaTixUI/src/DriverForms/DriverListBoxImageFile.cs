using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;
using Velneto.LorsaTix.OS.Logging;
using Velneto.LorsaTix.UI.XmlTaskInterface;

namespace Velneto.LorsaTix.UI.DriverForms
{
    /// <summary>
    /// Displays as list of items in a ListBox. The <see cref="ListBox.Items"/>
    /// may be filled from code directly or from the <see cref="DriverListBox.DataSource"/>
    /// property. The text displayed for each item they may either be the result
    /// of the <see cref="ListControl.ToString">ToString()</see> method
    /// on the item or the propery specified by <see cref="System.Windows.Forms.ListControl.DisplayMember"/>.
    /// This control derives from the standard System.Windows.Forms.ListBox control.
    /// See also inherited properties and methods.
    /// </summary>
    /// <remarks>
    /// This control implements the required methods for Driver support:
    /// <para>
    /// - The control derives from IDriverControl so it may be assigned to the
    /// driver. IDriverControlVaue is implemented generically in it's parent,
    /// DriverListBox.
    /// </para>
    /// </remarks>
    [System.Runtime.InteropServices.ComVisible(true)]
    public class DriverListBoxImageFile : DriverListBox
    {
        /// <summary>
        /// Optional scale settings
        /// </summary>
        public enum ImageStyle
        {
            /// <summary>
            /// Don't scale, retain image size
            /// </summary>
            Clip,
            /// <summary>
            /// If too big, scale image for area it will be displayed in
            /// </summary>
            ScaleDown,
            /// <summary>
            /// Always scale image for area it will be displayed in
            /// </summary>
            Zoom,
            /// <summary>
            /// Scale image down KdsImageScale amount, clip if still too large
            /// </summary>
            FixedScale
        }

        /// <summary>
        /// Read only when LoadImages runs, so changing KdsImageStyle after the list is filled does
        /// not re-render the existing images.
        /// </summary>
        private ImageStyle m_style;
        private const int m_iMargin = 2;
        /// <summary>
        /// Parallel to Items by index; a null entry marks a missing file and is drawn as a focus
        /// rectangle only. This list owns the images and disposes them on reload.
        /// </summary>
        private List<Image> m_listImages = new List<Image>();
        private bool m_blDpiInit = false;
        /// <summary>
        /// Only used by FixedScale. With a 600 scale and a 50 pixel tall usable row, a 1200x900
        /// image is multiplied by 50/600 and becomes 100x75 before clipping.
        /// </summary>
        private int m_iImageScale = 600;

        /// <summary>
        ///      Overloaded. Initializes a new instance of the <see cref="Velneto.LorsaTix.UI.DriverForms.DriverListBoxImageFile">DriverListBoxImageFile</see> class.
        /// </summary>
        /// <remarks>
        /// When using this constructor the DrawMode is set to DrawMode.OwnerDrawVariable
        /// </remarks>
        public DriverListBoxImageFile()
            : base()
        {
            // OwnerDrawVariable is needed so OnMeasureItem can give each row the height of its own
            // image.
            DrawMode = DrawMode.OwnerDrawVariable;
            ScrollAlwaysVisible = true;
            // Images are built before the data source is applied, so m_listImages already matches
            // the items when the rows are measured and drawn.
            InitPreDataSource = LoadImages;
        }

        /// <summary>
        /// How to size images in the ListBox. And some code details:
        /// Clip - retain image size but don't exceed control's display area;
        /// ScaleDown - scale entire image (orig aspect ratio always retained)
        ///     if too big for control, otherwise leave as is;
        /// Zoom - scale image up or down to fill space (orig aspect ratio retained);
        /// FixedScale - scale down the amount specified by KdsImageScale, still limited
        ///     by control size (orig aspect ratio retained)
        /// </summary>
        [Category("Driver"), Description("How to show images (is based on control width and ItemHeight): Clip - retain image size, clip if too big; ScaleDown - scale entire image if too big, otherwise leave as it; Zoom - scale image up or down to fill space; FixedScale - scale down the amount specified by KdsImageScale and clip if still too big")]
        public ImageStyle KdsImageStyle
        {
            get { return m_style; }
            set { m_style = value; }
        }

        /// <summary>
        /// If this is set to a value greater than zero, designate how much
        /// smaller to scale images bigger than ItemHeight. Value is exact
        /// scale down, also inherent restrictionss of item size still apply.
        /// </summary>
        [Category("Driver"), Description("How much to scale down image when KdsImageStyle is set to FixedScale")]
        public int KdsImageScale
        {
            get { return m_iImageScale; }
            set { m_iImageScale = value; }
        }

        /// <summary>
        /// <para>Fires the <see cref="ListBox.DrawItem"> event</see>.</para>
        /// </summary>
        /// <param name="a_drawitemeventargs">A <see cref="DrawItemEventArgs"/> that contains information
        /// for the event</param>
        protected override void OnDrawItem(DrawItemEventArgs a_drawitemeventargs)
        {
            base.OnDrawItem(a_drawitemeventargs);
            if (a_drawitemeventargs == null || a_drawitemeventargs.Index < 0)
            {
                return;
            }

            // Items can outnumber the images if they were added from code rather than through the
            // data source; such rows are only logged and left undrawn.
            if (a_drawitemeventargs.Index >= m_listImages.Count)
            {
                OsLog.WriteMessage("Trying to display image that doesn't exist, index: " +
                    a_drawitemeventargs.Index + ", count: " + m_listImages.Count);
                return;
            }

            // A disabled control never paints the highlight, so a selected row looks the same as
            // an unselected one.
            if (Enabled && (a_drawitemeventargs.State & DrawItemState.Selected) == DrawItemState.Selected)
            {
                a_drawitemeventargs.Graphics.FillRectangle(SystemBrushes.Highlight, a_drawitemeventargs.Bounds);
            }
            else
            {
                using (SolidBrush brush = new SolidBrush(BackColor))
                {
                    a_drawitemeventargs.Graphics.FillRectangle(brush, a_drawitemeventargs.Bounds);
                }
            }

            Image i = m_listImages[a_drawitemeventargs.Index];
            if (i == null)
            {
                a_drawitemeventargs.DrawFocusRectangle();
                return;
            }

            // set size of area to render
            int w = a_drawitemeventargs.Bounds.Width - m_iMargin * 2;
            if (w > i.Width)
            {
                w = i.Width;
            }
            // start at middle
            int t = (a_drawitemeventargs.Bounds.Height - i.Height) / 2;
            int h = i.Height;
            if (t < m_iMargin)
            {
                t = m_iMargin;
                h = a_drawitemeventargs.Bounds.Height - 2 * m_iMargin;
            }

            a_drawitemeventargs.Graphics.DrawImageUnscaledAndClipped(i,
                new Rectangle(a_drawitemeventargs.Bounds.Left + m_iMargin,
                    a_drawitemeventargs.Bounds.Top + t, w, h));

            a_drawitemeventargs.DrawFocusRectangle();
        }

        /// <summary>
        /// Alter DPIs for specified control attributes.
        /// </summary>
        /// <param name="e">A <see cref="LayoutEventArgs"/> that contains information for the event.</param>
        /// <remarks>The scaling is done only once.</remarks>
        protected override void OnLayout(LayoutEventArgs e)
        {
            // The ItemHeight scaling must happen only once; running it on every layout would
            // enlarge the rows again each time.
            if (m_blDpiInit || DesignMode || DpiAware.SkipOnLayout(e))
            {
                base.OnLayout(e);
                return;
            }
            m_blDpiInit = true;

            // The 254 argument to ScaleY is passed as given.
            ItemHeight = DpiAware.ScaleY(ItemHeight, this, 254);

            base.OnLayout(e);
        }

        /// <summary>
        /// Set largest defined dimensions for ItemHeight in the specified MeasureItemEventArgs event
        /// </summary>
        /// <param name="a_measureitemeventargs">A MeasureItemEventArgs that contains information
        /// for the event</param>
        protected override void OnMeasureItem(MeasureItemEventArgs a_measureitemeventargs)
        {
            base.OnMeasureItem(a_measureitemeventargs);
            // Rows with no image keep the size the base class measured.
            if (a_measureitemeventargs != null && a_measureitemeventargs.Index >= 0 &&
                a_measureitemeventargs.Index < m_listImages.Count &&
                m_listImages[a_measureitemeventargs.Index] != null)
            {
                a_measureitemeventargs.ItemWidth =
                    m_listImages[a_measureitemeventargs.Index].Width + m_iMargin * 2;
                a_measureitemeventargs.ItemHeight =
                    m_listImages[a_measureitemeventargs.Index].Height + m_iMargin * 2;
            }
        }

        /// <summary>
        /// Load images for list according to current KdsImageStyle. File name is in Value property of
        /// ValueItem objects.
        /// </summary>
        private void LoadImages(List<ValueItem> a_items)
        {
            // The previous images are disposed before the list is cleared, because this control
            // owns them.
            foreach (Image i in m_listImages)
            {
                if (i != null)
                {
                    i.Dispose();
                }
            }
            m_listImages.Clear();
            // A null or empty list leaves no images, so every row then falls into the count check
            // in OnDrawItem.
            if (a_items == null || a_items.Count <= 0)
            {
                return;
            }

            // Images are fitted to the control width and one ItemHeight, so ItemHeight must
            // already be set before the data source is applied.
            Rectangle rect = ClientRectangle;
            rect.Height = ItemHeight;

            foreach (ValueItem v in a_items)
            {
                // Keeps a null placeholder so the image indexes stay aligned with the item
                // indexes.
                if (!File.Exists(v.Value))
                {
                    m_listImages.Add(null);
                    continue;
                }

                // The source bitmap is disposed after the copy is made, so the picture file is not
                // kept open.
                using (Bitmap b = new Bitmap(v.Value))
                {
                    switch (KdsImageStyle)
                    {
                        // Any unknown style is treated as Clip.
                        default:
                        case ImageStyle.Clip:
                            m_listImages.Add(CreateImageClipped(b, rect));
                            break;

                        case ImageStyle.ScaleDown:
                            m_listImages.Add(CreateImageScaledDown(b, rect));
                            break;

                        case ImageStyle.Zoom:
                            m_listImages.Add(CreateImageZoom(b, rect, 0));
                            break;

                        case ImageStyle.FixedScale:
                            m_listImages.Add(CreateImageZoom(b, rect, m_iImageScale));
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// The pixel format of a copy drawn from a_bitmap: its own, except that an indexed format,
        /// which no Graphics can draw on, becomes 32 bpp ARGB.
        /// </summary>
        private static PixelFormat DrawablePixelFormat(Bitmap a_bitmap)
        {
            return (a_bitmap.PixelFormat & PixelFormat.Indexed) != 0 ? PixelFormat.Format32bppArgb : a_bitmap.PixelFormat;
        }

        /// <summary>
        /// Retain image size but don't exceed control's display area
        /// </summary>
        private Bitmap CreateImageClipped(Bitmap a_bitmap, Rectangle a_rect)
        {
            // Both limits are the row size minus a 2 pixel margin on each side. A 100 pixel wide
            // row gives at most 96 pixels, and the image keeps its top-left corner.
            int w = a_bitmap.Width;
            if (w > a_rect.Width - m_iMargin * 2)
            {
                w = a_rect.Width - m_iMargin * 2;
            }

            int h = a_bitmap.Height;
            if (h > a_rect.Height - m_iMargin * 2)
            {
                h = a_rect.Height - m_iMargin * 2;
            }

            // The copy keeps the pixel format of the source bitmap, except that indexed formats
            // are copied as 32 bpp ARGB.
            Bitmap r = new Bitmap(w, h, DrawablePixelFormat(a_bitmap));
            using (Graphics g = Graphics.FromImage(r))
            {
                g.DrawImageUnscaledAndClipped(a_bitmap, new Rectangle(0, 0, w, h));
                g.Flush();
            }

            return r;
        }

        /// <summary>
        /// Scale image if too big
        /// </summary>
        private Bitmap CreateImageScaledDown(Bitmap a_bitmap, Rectangle a_rect)
        {
            // get area that image will be displayed in
            int w = a_rect.Width - m_iMargin * 2;
            int h = a_rect.Height - m_iMargin * 2;

            // doesn't need scaling
            if (a_bitmap.Width <= w && a_bitmap.Height <= h)
            {
                return CreateImageClipped(a_bitmap, a_rect);
            }

            return CreateImageZoom(a_bitmap, a_rect, 0);
        }

        /// <summary>
        /// Scale if necessary, graphics will automatically render to the specified size;
        /// handles shrink and grow. If a_iFixedScale > 0, use that value vice screen
        /// size and then clip if necessary.
        /// </summary>
        private Bitmap CreateImageZoom(Bitmap a_bitmap, Rectangle a_rect, int a_iFixedScale)
        {
            // get area that image will be displayed in
            int w = a_rect.Width - m_iMargin * 2;
            int h = a_rect.Height - m_iMargin * 2;

            bool blClip = false;

            // With a zero or negative scale, the size is fitted to the area. Taking the smaller of
            // the width and height ratios keeps the aspect ratio: a 400x200 image in a 96x46 area
            // uses 0.23 and becomes 92x46.
            double widthscale = (double)w / (a_iFixedScale <= 0 ? a_bitmap.Width : a_iFixedScale);
            double heightscale = (double)h / (a_iFixedScale <= 0 ? a_bitmap.Height : a_iFixedScale);
            double scale = widthscale;
            if (heightscale < widthscale)
            {
                scale = heightscale;
            }

            // The result is truncated, so with Zoom it never exceeds the area. Only a FixedScale
            // value can leave it too large and need clipping.
            int new_width = (int)(a_bitmap.Width * scale);
            if (new_width > w)
            {
                blClip = true;
            }

            int new_height = (int)(a_bitmap.Height * scale);
            if (new_height > h)
            {
                blClip = true;
            }

            // The intermediate scaled bitmap is disposed here; the clipped copy returned from it
            // is a separate image.
            if (blClip)
            {
                using (Bitmap b = new Bitmap(new_width, new_height, DrawablePixelFormat(a_bitmap)))
                {
                    using (Graphics g = Graphics.FromImage(b))
                    {
                        g.DrawImage(a_bitmap, 0, 0, new_width, new_height);
                        g.Flush();
                    }
                    return CreateImageClipped(b, a_rect);
                }
            }

            Bitmap r = new Bitmap(new_width, new_height, DrawablePixelFormat(a_bitmap));
            using (Graphics g = Graphics.FromImage(r))
            {
                g.DrawImage(a_bitmap, 0, 0, new_width, new_height);
                g.Flush();
            }

            return r;
        }
    }
}
