/*
 * Shows a page-sized preview image with rulers along the top and left, two scroll bars, and any
 * number of movable, rotatable selection frames drawn over it. The page size in 1200ths of an
 * inch, the control's first observed size and the zoom level combine in UpdateScales and
 * RescaleControls into one factor, m_dScale. That factor goes to the rulers, to the scaled bitmap
 * in the picture box, to every selection frame and to the scroll ranges. Paint and mouse events on
 * the picture box go to the current selection frame first and then to the rest of the list in
 * order. Appearance and limit setters reapply their values to every frame through InitFrame and
 * UpdateFrames, and UpdateFrames gives the current frame the active look.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using System.Runtime.InteropServices;

using Velneto.LorsaTix.UI.DriverForms;
using Velneto.LorsaTix.OS;
using Velneto.LorsaTix.OS.Logging;
using Unit = Velneto.LorsaTix.OS.Units.Unit;

namespace Velneto.LorsaTix.UI
{
    /// <summary>
    /// ComVisible exposes the control to COM clients. Derived controls reach the frame list, the
    /// zoom and the input flag through protected members.
    /// </summary>
    [ComVisible(true)]
    public class PreviewControl : UserControl
    {
	// Selection frames.
	protected ArrayList		m_arraylistSelectionFrames		= new ArrayList();
	/// <summary>
	/// This frame gets the active colours, the full grip size and the first claim on mouse input.
	/// It is null when nothing is selected, and ClearSelections resets it together with the list.
	/// </summary>
	private SelectionFrame	m_selectionframeCurrent			= null;

	// Child controls.
	protected PictureBox	m_picturebox					= null;
	private Panel			m_panelRulerTop					= null;
	private Panel			m_panelRulerLeft				= null;
	private RulerControl	m_rulercontrolTop				= null;
	private RulerControl	m_rulercontrolLeft				= null;
	/// <summary>
	/// This panel is the clipping viewport for the picture box. Scrolling moves the picture box to
	/// negative offsets inside it rather than scrolling the panel.
	/// </summary>
	private Panel			m_panelImage					= null;
	private HScrollBar		m_hscrollbar					= null;
	private VScrollBar		m_vscrollbar					= null;

	// General frame settings.
	private int				m_iWidthMin						= 0;
	private int				m_iWidthMax						= 1200;
	private int				m_iHeightMin					= 0;
	private int				m_iHeightMax					= 1200;
	/// <summary>
	/// InitFrame copies these limits and steps into every frame; the frames interpret them.
	/// </summary>
	private int				m_iFrameStep					= 1;
	private int				m_iAngleStep					= 0;

	// Settings related to the selection frames' grips.
	private int				m_iSelectionGripSize			= SelectionFrame.DEFAULT_GRIP_SIZE;
	private Color			m_colorActiveSelectionBorder	= SelectionFrame.DEFAULT_COLOR_BORDER;
	private Color			m_colorActiveSelectionGripSize 	= SelectionFrame.DEFAULT_COLOR_GRIPSIZE;
	private Color			m_colorActiveSelectionGripRotate 	= SelectionFrame.DEFAULT_COLOR_GRIPROTATE;
	private Color			m_colorActiveSelectionGripRotateOutline	= SelectionFrame.DEFAULT_COLOR_GRIPROTATEOUTLINE;
	private Color			m_colorActiveSelectionGripSizeOutline	= SelectionFrame.DEFAULT_COLOR_GRIPSIZEOUTLINE;
	private Color			m_colorInactiveSelectionBorder	= Color.FromKnownColor(KnownColor.GrayText);
	private Color			m_colorInactiveSelectionGripSize = Color.FromKnownColor(KnownColor.GrayText);
	private Color			m_colorInactiveSelectionGripRotate = Color.FromKnownColor(KnownColor.GrayText);
	private Color			m_colorInactiveSelectionGripRotateOutline = Color.FromKnownColor(KnownColor.GrayText);
	private Color			m_colorInactiveSelectionGripSizeOutline = Color.FromKnownColor(KnownColor.GrayText);

	// Settings related to the rulers.
	private int				m_iRulerSize					= 16;

	// Print job / media Size.
	private int				m_iPreviewWidth					= 85 * 1200 / 10; // 8.5" x 11"
	/// <summary>
	/// Page size in 1200ths of an inch: 85 * 1200 / 10 = 10200 wide and 110 * 1200 / 10 = 13200
	/// high, which is 8.5 by 11 inches.
	/// </summary>
	private int				m_iPreviewHeight				= 110 * 1200 / 10;

	// Measurement settings.
	private Unit			m_unit							= Unit.Inches;
	/// <summary>
	/// The Resolution setter passes this value to both rulers; it plays no part in the scale
	/// computed here.
	/// </summary>
	private int				m_iResolution					= 200;

	// Preview image;
	private Image m_imageOriginal;

	// Zoom.
	private bool m_blFirstResize = true;
	/// <summary>
	/// Multiplier on top of the page-fit scale. ZoomToFit clamps it to the range MIN_ZOOM_LEVEL to
	/// MAX_ZOOM_LEVEL.
	/// </summary>
	protected double m_dCurrentZoom = 1.0;
	private double m_dScaleX = 1.0;
	private double m_dScaleY = 1.0;
	/// <summary>
	/// Final factor from page units to screen pixels. RescaleControls recomputes it as
	/// min(m_dScaleX, m_dScaleY) times m_dCurrentZoom.
	/// </summary>
	private double m_dScale = 1.0;
	public const double MIN_ZOOM_LEVEL = 1.00;
	public const double MAX_ZOOM_LEVEL = 32.0;

	// The size of the designer. We store this so that we don't
	// have to rescale when the size changes.
	private Size m_sizeDesigner = new Size( 85 * 1200 / 10, 110 * 1200 / 10 );

	/// <summary>
	/// When false the control only views: paint skips the frames, and the mouse handlers return
	/// before forwarding anything.
	/// </summary>
	protected bool m_blAllowUserInput = true;

	/// <summary>
	/// Copied into each frame as AllowRotate.
	/// </summary>
	private bool m_blRotateAllowed = true;

	/// <summary>
	/// When set, the Paint handler draws a dashed border around the picture box.
	/// </summary>
	private bool m_blOutlinePhysicalArea = false;
	// Indicates whether the App allows the user to resize a Selection Frame (default = true).
	// i.e. GARTEDOR drivers would return false here since automatic crop is forced.
	private bool m_blAllowUserToResize = true; // Allows the SelectionFrame to show grips.

	// Dash pattern used when outlining physical area, where physical area is where printar can print.
	float[] m_afDashPatternOutline = { 4, 4 };

        ///////////////////////////////////////////////////////////////////////
        #region -------------------------- Public Methods

	public PreviewControl()
	{
	    // The child controls must exist before the scroll bars below are reset or UpdateScales
	    // lays them out.
	    InitializeComponent();

	    // Re-armed so the first OnResize after construction records the control's size as
	    // m_sizeDesigner, whatever happened during InitializeComponent.
	    m_blFirstResize = true;
	    // Scroll ranges start empty. RescaleControls enables and sizes each bar only once the
	    // picture box outgrows the viewport.
	    m_vscrollbar.Maximum = m_vscrollbar.Minimum = m_vscrollbar.Value = 0;
	    m_hscrollbar.Maximum = m_hscrollbar.Minimum = m_hscrollbar.Value = 0;

	    // Computes the initial fit scales from m_sizeDesigner and sizes the picture box, rulers
	    // and bars.
	    UpdateScales();
	}
        
	/// <summary>
	/// Dispose of the selection rectangles so that we don't leak memory
	/// </summary>
	public void ClearSelections()
	{
	    // Each frame is disposed before the list is cleared, so frames obtained earlier through
	    // SelectionFrames must not be used afterwards.
	    foreach (SelectionFrame sFrame in m_arraylistSelectionFrames)
	    {
		// Delete the current selection frame.
		if(sFrame != null)
		    sFrame.Dispose();
	    }

	    m_arraylistSelectionFrames.Clear();
	    // Clearing the current frame as well keeps a disposed frame from being painted or
	    // receiving mouse input.
	    m_selectionframeCurrent = null;

	    // Repaint so the removed frames disappear.
	    m_picturebox.Invalidate();
	}

	// Auto zooms to fit the current image 
	public double ZoomToFit(double a_dWidth, double a_dHeight)
	{		
	    // the reason this function takes these params is that the drivers need to zoom 
	    // w.r.t the scanning area and not the printable area.  printable area = scanning area - margins.
	    // if a driver doesn't have margins, then it won't pass these params in
	    if( a_dWidth < 0 )
	        a_dWidth = m_iPreviewWidth;
	    if( a_dHeight < 0 )
	        a_dHeight = m_iPreviewHeight;

	    // The fit factors subtract both ruler strips from the designer size, the same way
	    // UpdateScales does. With a 432 x 432 designer and the default page they are 400 / 10200 ≈
	    // 0.0392 and 400 / 13200 ≈ 0.0303.
	    double wFactor = (m_sizeDesigner.Width - 2*m_iRulerSize) / a_dWidth;
		double hFactor = (m_sizeDesigner.Height - 2*m_iRulerSize) / a_dHeight;

	    // Select the lower of the zoom factors in order to fit entire image.
		m_dCurrentZoom = 
		    System.Math.Min(wFactor,hFactor) / System.Math.Min(m_dScaleX, m_dScaleY); // Take into account scale already done.
	    // Dividing by the existing fit scale turns the smaller factor into a zoom relative to the
	    // page fit. The default page gives 0.0303 / 0.0303 = 1.0, and a 6000 x 6000 area gives
	    // (400 / 6000) / 0.0303 ≈ 2.2. The clamp to 1..32 means an area larger than the page
	    // cannot zoom out below the page fit.
	    if (m_dCurrentZoom < PreviewControl.MIN_ZOOM_LEVEL)
		m_dCurrentZoom = PreviewControl.MIN_ZOOM_LEVEL;
	    if (m_dCurrentZoom > PreviewControl.MAX_ZOOM_LEVEL)
		m_dCurrentZoom = PreviewControl.MAX_ZOOM_LEVEL;

	    // Rebuild the scaled bitmap at the new zoom.
	    RescaleControls(true);

	    // Returns the zoom actually applied after clamping, not the raw ratio.
	    return m_dCurrentZoom;
	}
        #endregion   

        ///////////////////////////////////////////////////////////////////////
        #region -------------------------- Properties

        [Browsable(false)]
        public Image Image
        {
            get
            {
                return m_imageOriginal;
            }
            set
            {
                // Assigning the same instance does nothing. Otherwise the previous image is
                // disposed, so the control owns whatever image it is given, and callers must not
                // reuse the old one.
                if (m_imageOriginal != value)
                {
                    // Dispose of the old image to be sure.
                    if (m_imageOriginal != null)
                    {
                        m_imageOriginal.Dispose();
                        m_imageOriginal = null;
                    }
                    m_imageOriginal = value;

                    // Rebuilds the scaled copy. A null value just leaves the picture box empty
                    // after the old bitmap is released.
                    RescaleControls(true);
                }
            }
        }

        [Category("Driver")]
        [Description("Allow use to resize frame (i.e. show grips)")]
        public bool GartedorAllowUserToResize
        {
            get
            {
                return m_blAllowUserToResize;
            }
            set
            {
                if (m_blAllowUserToResize != value)
                {
                    // UpdateFrames switches the grips on or off: grip size becomes 0 on every
                    // frame when resizing is disallowed.
                    m_blAllowUserToResize = value;
                    UpdateFrames();
                }
            }
        }

        [Category("Driver")]
        [Description("Whether or not to outline the Physical area")]
        public bool GartedorOutlinePhysicalArea
        {
            get
            {
                return m_blOutlinePhysicalArea;
            }
            set
            {
                if (m_blOutlinePhysicalArea != value)
                {
                    m_blOutlinePhysicalArea = value;
                    // Only a repaint is needed, because the Paint handler reads the flag directly.
                    m_picturebox.Invalidate();
                }
            }
        }

        [Category("Appearance")]
        [Description("The text color of the rulers when they're disabled")]
        public System.Drawing.Color RulerTextColorDisabled
        {
            get
            {
                // The left ruler's value is reported. The setter writes both rulers, so the two
                // stay identical.
                return m_rulercontrolLeft.ForeColorDisabled;
            }
            set
            {
                // Only the left ruler is compared, because this setter and InitializeComponent set
                // both rulers together.
                if (m_rulercontrolLeft.ForeColorDisabled != value)
                {
                    m_rulercontrolLeft.ForeColorDisabled = value;
                    m_rulercontrolTop.ForeColorDisabled = value;
                }
            }
        }

        [Category("Appearance")]
        [Description("The background color of the rulers when they're disabled")]
        public System.Drawing.Color RulerBackColorDisabled
        {
            get
            {
                return m_rulercontrolLeft.BackColorDisabled;
            }
            set
            {
                if (m_rulercontrolLeft.BackColorDisabled != value)
                {
                    m_rulercontrolLeft.BackColorDisabled = value;
                    m_rulercontrolTop.BackColorDisabled = value;
                }
            }
        }

        [Category("Appearance")]
        [Description("The text color of the rulers")]
        public System.Drawing.Color RulerTextColor
        {
            get
            {
                return m_rulercontrolLeft.ForeColor;
            }
            set
            {
                if (m_rulercontrolLeft.ForeColor != value)
                {
                    m_rulercontrolLeft.ForeColor = value;
                    m_rulercontrolTop.ForeColor = value;
                }
            }
        }

        [Category("Appearance")]
        [Description("The background color of the rulers")]
        public System.Drawing.Color RulerBackColor
        {
            get
            {
                return m_rulercontrolLeft.BackColor;
            }
            set
            {
                if (m_rulercontrolLeft.BackColor != value)
                {
                    m_rulercontrolLeft.BackColor = value;
                    m_rulercontrolTop.BackColor = value;
                }
            }
        }

        [Category("Appearance")]
        [Description("The font of the rulers")]
        public Font RulerFont
        {
            get
            {
                return m_rulercontrolLeft.Font;
            }
            set
            {
                if (m_rulercontrolLeft.Font != value)
                {
                    m_rulercontrolLeft.Font = value;
                    m_rulercontrolTop.Font = value;
                }
            }
        }

        [Category("Appearance")]
        [Description("The size of the selection frames' grip handles")]
        public int SelectionGripSize
        {
            get
            {
                return m_iSelectionGripSize;
            }
            set
            {
                if (m_iSelectionGripSize != value)
                {
                    // The active frame uses this size and inactive frames use one less.
                    // UpdateFrames pushes the change to every frame.
                    m_iSelectionGripSize = value;
                    UpdateFrames();
                }
            }
        }

        [Category("Appearance")]
        [Description("The color for the grips that size the active selection")]
        public System.Drawing.Color ActiveSelectionGripSizeColor
        {
            get
            {
                return m_colorActiveSelectionGripSize;
            }
            set
            {
                if (m_colorActiveSelectionGripSize != value)
                {
                    m_colorActiveSelectionGripSize = value;
                    // Each colour setter follows the same pattern. Only a real change calls
                    // UpdateFrames, which reinitialises all frames and then reapplies the active
                    // scheme to the current one.
                    UpdateFrames();
                }
            }
        }

        [Category("Appearance")]
        [Description("The color for the grip that rotate the active selection")]
        public System.Drawing.Color ActiveSelectionGripRotateColor
        {
            get
            {
                return m_colorActiveSelectionGripRotate;
            }
            set
            {
                if (m_colorActiveSelectionGripRotate != value)
                {
                    m_colorActiveSelectionGripRotate = value;
                    UpdateFrames();
                }
            }
        }

        [Category("Appearance")]
        [Description("The color to highlight the rotate grip of the active selection (between the grip center and the frame outline)")]
        public System.Drawing.Color ActiveSelectionGripRotateOutlineColor
        {
            get
            {
                return m_colorActiveSelectionGripRotateOutline;
            }
            set
            {
                if (m_colorActiveSelectionGripRotateOutline != value)
                {
                    m_colorActiveSelectionGripRotateOutline = value;
                    UpdateFrames();
                }
            }
        }

        [Category("Appearance")]
        [Description("The color to highlight the size grips of the active selection (between the grip center and the frame outline)")]
        public System.Drawing.Color ActiveSelectionGripSizeOutlineColor
        {
            get
            {
                return m_colorActiveSelectionGripSizeOutline;
            }
            set
            {
                if (m_colorActiveSelectionGripSizeOutline != value)
                {
                    m_colorActiveSelectionGripSizeOutline = value;
                    UpdateFrames();
                }
            }
        }

        [Category("Appearance")]
        [Description("The color for the border of the active selection")]
        public System.Drawing.Color ActiveSelectionBorderColor
        {
            get
            {
                return m_colorActiveSelectionBorder;
            }
            set
            {
                if (m_colorActiveSelectionBorder != value)
                {
                    m_colorActiveSelectionBorder = value;
                    UpdateFrames();
                }
            }
        }

        [Category("Appearance")]
        [Description("The color for the grips that size the inactive selections")]
        public System.Drawing.Color InactiveSelectionGripSizeColor
        {
            get
            {
                return m_colorInactiveSelectionGripSize;
            }
            set
            {
                if (m_colorInactiveSelectionGripSize != value)
                {
                    m_colorInactiveSelectionGripSize = value;
                    // InitFrame applies inactive colours to every frame, including the current
                    // one, just before UpdateFrames overrides it.
                    UpdateFrames();
                }
            }
        }

        [Category("Appearance")]
        [Description("The color for the grips that rotate the inactive selections")]
        public System.Drawing.Color InactiveSelectionGripRotateColor
        {
            get
            {
                return m_colorInactiveSelectionGripRotate;
            }
            set
            {
                if (m_colorInactiveSelectionGripRotate != value)
                {
                    m_colorInactiveSelectionGripRotate = value;
                    UpdateFrames();
                }
            }
        }

        [Category("Appearance")]
        [Description("The color to highlight the rotate grips of the inactive selections (between the grip center and the frame outline)")]
        public System.Drawing.Color InactiveSelectionGripRotateOutlineColor
        {
            get
            {
                return m_colorInactiveSelectionGripRotateOutline;
            }
            set
            {
                if (m_colorInactiveSelectionGripRotateOutline != value)
                {
                    m_colorInactiveSelectionGripRotateOutline = value;
                    UpdateFrames();
                }
            }
        }

        [Category("Appearance")]
        [Description("The color to highlight the size grips of the inactive selections (between the grip center and the frame outline)")]
        public System.Drawing.Color InactiveSelectionGripSizeOutlineColor
        {
            get
            {
                return m_colorInactiveSelectionGripSizeOutline;
            }
            set
            {
                if (m_colorInactiveSelectionGripSizeOutline != value)
                {
                    m_colorInactiveSelectionGripSizeOutline = value;
                    UpdateFrames();
                }
            }
        }

        [Category("Appearance")]
        [Description("The color for the border of the inactive selections")]
        public System.Drawing.Color InactiveSelectionBorderColor
        {
            get
            {
                return m_colorInactiveSelectionBorder;
            }
            set
            {
                if (m_colorInactiveSelectionBorder != value)
                {
                    m_colorInactiveSelectionBorder = value;
                    UpdateFrames();
                }
            }
        }
        #endregion

        ///////////////////////////////////////////////////////////////////////
        #region -------------------------- Protected Methods

	protected void AddSelection(string a_strId,
	    SelectionChangedEventHandler a_selectionchangedeventhandler,
	    Rectangle a_rectangleSelection,
	    int a_iAngle)
	{
	    // The new frame starts with the inactive look and is not selected. Set
	    // CurrentSelectionFrame if it should become active.
	    SelectionFrame selectionframe = new SelectionFrame();

	    // Set the frame in preparation for adding it.
	    InitFrame(selectionframe);
	    if (a_selectionchangedeventhandler != null)
		selectionframe.SelectionChanged += a_selectionchangedeventhandler;
	    selectionframe.Id = a_strId;
	    // InitFrame has already given the frame its scale, limits and parent, so SetFrame receives
	    // the rectangle and angle with those settings in place.
	    selectionframe.SetFrame(a_rectangleSelection, a_iAngle);

	    m_arraylistSelectionFrames.Add(selectionframe);
	    // Draw the new frame right away, without waiting for the next repaint of the picture box.
	    selectionframe.Refresh();
	}

	/// <summary>
	/// Applies m_dScale to the rulers, to the bitmap when a_blUpdateImage is true, and to the
	/// picture box size, the frames and the scroll bars. Passing false keeps the existing bitmap
	/// and is enough when only the ruler unit or resolution changes.
	/// </summary>
	protected void RescaleControls(bool a_blUpdateImage)
	{
	    // Calculate the scale factor.
	    m_dScale = System.Math.Min(m_dScaleX, m_dScaleY) * m_dCurrentZoom; // Scale appropriate direction.

	    // Take into consideration the difference in DPI due to OS (ex. DPI= 96 for Windows but 72 for MAC OS-X )
	    if( !OsCfg.IsWindows() && !OsCfg.IsLinux() )
	    {
		// Off Windows and Linux, only the Mac branch multiplies the scale by 0.666. Any other OS
		// is logged and left unscaled.
		if( OsCfg.IsMacOsX() )
		    m_dScale *= 0.666;  // so that 72 DPI of MAC size of image scaled to 96 DPI size for Windows
		else
		    OsLog.WriteMessage( "Unsupported OS...", LogMessageType.kiERROR );
	    }
	    m_rulercontrolTop.ZoomFactor = m_dScale;
	    m_rulercontrolLeft.ZoomFactor = m_dScale;
	    // Tick spacing depends on the ZoomFactor just assigned, so this call must come after those
	    // two lines.
	    SetRulerDivisions();

	    if (a_blUpdateImage)
	    {
		// If there is already a resized image, delete it.
		Image imageZoomed = m_picturebox.Image;
		// The previous scaled bitmap was created here and belongs to this control. It is detached
		// from the picture box before it is disposed.
		if (imageZoomed != null)
		{
		    m_picturebox.Image = null;
		    imageZoomed.Dispose();
		    imageZoomed = null;
		}

		// Create a resized image in the picture box.
		if (m_imageOriginal != null)
		{
		    // Width and height are expressed in the same unit as the page size, so the bitmap and
		    // the picture box share m_dScale. For example, 10200 units at scale 0.0303 truncate to
		    // 309 pixels.
		    int iWidth = (int)(Velneto.LorsaTix.OS.Units.Convert(Unit.Pixels, Unit.TwelveHundredthsOfAnInch, m_imageOriginal.Width, m_imageOriginal.HorizontalResolution));
		    int iHeight = (int)(Velneto.LorsaTix.OS.Units.Convert(Unit.Pixels, Unit.TwelveHundredthsOfAnInch, m_imageOriginal.Height, m_imageOriginal.VerticalResolution));
		    iWidth = (int)((double)iWidth * m_dScale);
		    iHeight = (int)((double)iHeight * m_dScale);
		    // The bitmap is drawn at display size once, here. The picture box uses Normal size
		    // mode and shows it unstretched, so painting never rescales it.
		    Bitmap bitmap = new Bitmap(iWidth, iHeight);
		    using (Graphics graphics = Graphics.FromImage(bitmap))
		    {
		    graphics.DrawImage(m_imageOriginal, 0, 0, iWidth, iHeight);
		    graphics.Flush();
		    }
		    m_picturebox.Image = bitmap;
		}
	    }

	    // Change the size of the picture box according to the given image.
	    m_picturebox.Size = new Size((int)(m_iPreviewWidth * m_dScale), (int)(m_iPreviewHeight * m_dScale));

	    // Resize the ruler.
	    m_rulercontrolLeft.Height = Math.Max(m_panelRulerLeft.Height, m_picturebox.Height);
	    // Each ruler is at least as long as its panel, so no blank strip appears when the page is
	    // smaller than the viewport.
	    m_rulercontrolTop.Width = Math.Max(m_panelRulerTop.Width, m_picturebox.Width);

	    // Set the scale for all of the selection frames.
	    foreach (SelectionFrame sFrame in m_arraylistSelectionFrames)
		sFrame.Scale = m_dScale;

	    // Reset scrolling.
	    {
		int iMax, iSmallStep;
		// When the picture fits, the bar is zeroed and disabled and the picture is pinned to the
		// left edge.
		if (m_picturebox.Width <= m_panelImage.Width)
		{
		    // Disable the horizontal scroll bar.
		    m_hscrollbar.Enabled = false;
		    m_hscrollbar.Maximum = 0;
		    m_hscrollbar.Minimum = 0;
		    m_hscrollbar.LargeChange = 0;
		    m_hscrollbar.SmallChange = 0;
		    m_hscrollbar.Value = 0;

		    // Center the image control.
		    m_picturebox.Left = 0;
		    // The ruler keeps the same one-pixel offset that the scroll handlers use, so the ruler
		    // and the picture stay in step.
		    m_rulercontrolTop.Left = -1;
		}
		else
		{
		    // Show the scroll bar.
		    m_hscrollbar.Enabled = true;

		    // Calculate the scroll parameters;
		    iMax = m_picturebox.Width - m_panelImage.Width;
		    // The scrollable range is the overflow, and a tenth of it becomes the large change.
		    iSmallStep = iMax / 10;
		    // A WinForms scroll bar only reaches Maximum - LargeChange + 1, so adding LargeChange
		    // - 1 makes iMax reachable. Example: a 618-wide picture in a 400-wide panel gives iMax
		    // 218, a step of 21 and Maximum 238; the top value is 238 - 21 + 1 = 218.
		    m_hscrollbar.Maximum = iMax + iSmallStep - 1;
		    m_hscrollbar.Minimum = 0;
		    m_hscrollbar.LargeChange = iSmallStep;
		    m_hscrollbar.SmallChange = 1;

		    // A value left over from an earlier, larger range is clamped, so after zooming out the
		    // picture never scrolls past its right edge.
		    if (m_hscrollbar.Value < m_hscrollbar.Minimum)
			m_hscrollbar.Value = m_hscrollbar.Minimum;
		    if (m_hscrollbar.Value > iMax)
			m_hscrollbar.Value = iMax;

		    // Shift the image into position.
		    m_picturebox.Left = -m_hscrollbar.Value;
		    m_rulercontrolTop.Left = -m_hscrollbar.Value - 1;
		}

		// Same scheme as the horizontal bar, applied to height.
		if (m_picturebox.Height <= m_panelImage.Height)
		{
		    m_vscrollbar.Enabled = false;
		    m_vscrollbar.Maximum = 0;
		    m_vscrollbar.Minimum = 0;
		    m_vscrollbar.LargeChange = 0;
		    m_vscrollbar.SmallChange = 0;
		    m_vscrollbar.Value = 0;

		    // Center the image control.
		    m_picturebox.Top = 0;
		    m_rulercontrolLeft.Top = -1;
		}
		else
		{
		    // Show the scroll bar.
		    m_vscrollbar.Enabled = true;

		    // Set the scroll bars;
		    iMax = m_picturebox.Height - m_panelImage.Height;
		    iSmallStep = iMax / 10;
		    m_vscrollbar.Maximum = iMax + iSmallStep - 1;
		    m_vscrollbar.Minimum = 0;
		    m_vscrollbar.LargeChange = iSmallStep;
		    m_vscrollbar.SmallChange = 1;

		    if (m_vscrollbar.Value < m_vscrollbar.Minimum)
			m_vscrollbar.Value = m_vscrollbar.Minimum;
		    if (m_vscrollbar.Value > iMax)
			m_vscrollbar.Value = iMax;

		    // Shift the image into position.
		    m_picturebox.Top = -m_vscrollbar.Value;
		    m_rulercontrolLeft.Top = -m_vscrollbar.Value - 1;
		}

		m_rulercontrolLeft.Refresh();
		m_rulercontrolTop.Refresh();
		// Invalidating the children too makes the picture box and its frames repaint at the new
		// scale.
		this.Invalidate(true);
	    }
	}

	/// <summary>
	/// Virtual so that derived controls can react to selection. A null frame deselects everything.
	/// </summary>
	protected virtual void SelectFrame(SelectionFrame a_selectionFrame)
	{
	    // Select the frame.
	    m_selectionframeCurrent = a_selectionFrame;
	    // Colours are updated before the frame's SelectFrame runs, so anything that call triggers
	    // already sees the active look.
	    UpdateFrames();

	    // Notify the selection changed event handler.
	    if (m_selectionframeCurrent != null)
		m_selectionframeCurrent.SelectFrame();
	}

        #endregion   

        ///////////////////////////////////////////////////////////////////////
        #region -------------------------- Event Handlers

	// Overrides
	protected override void Dispose(bool a_blDisposing)
	{
	    // Only the images are released here: the scaled bitmap built by RescaleControls and the
	    // original taken over by the Image setter. base.Dispose disposes the child controls.
	    if (a_blDisposing)
	    {
		if (m_picturebox != null && m_picturebox.Image != null)
		{
		    Image imageZoomed = m_picturebox.Image;
		    m_picturebox.Image = null;
		    imageZoomed.Dispose();
		}
		if (m_imageOriginal != null)
		{
		    m_imageOriginal.Dispose();
		    m_imageOriginal = null;
		}
	    }
	    if (a_blDisposing && (m_containerComponents != null))
	    {
		m_containerComponents.Dispose();
		m_containerComponents = null;
	    }
	    base.Dispose(a_blDisposing);
	}

	protected override void OnResize(System.EventArgs a_eventargs)
	{
	    base.OnResize(a_eventargs);

	    // The first resize after construction fixes m_sizeDesigner. Later resizes only change the
	    // layout, so the fit scales keep their first value while the viewport grows or shrinks.
	    if (m_blFirstResize)
	    {
		m_sizeDesigner = this.Size;
		m_blFirstResize = false;

		UpdateScales();
	    }
	}

	protected override void OnLayout(System.Windows.Forms.LayoutEventArgs levent)
	{
	    // Each strip loses two ruler widths, so a 432 x 432 control leaves a 400 x 400 viewport,
	    // 400-long rulers and 400-long bars.
	    base.OnLayout(levent);

	    // Resize the child controls.
	    m_panelImage.Width = this.Width - 2 * m_iRulerSize;
	    m_panelImage.Height = this.Height - 2 * m_iRulerSize;
	    m_panelRulerLeft.Height = this.Height - 2 * m_iRulerSize;
	    m_panelRulerTop.Width = this.Width - 2 * m_iRulerSize;
	    m_hscrollbar.Width = this.Width - 2 * m_iRulerSize;
	    m_vscrollbar.Height = this.Height - 2 * m_iRulerSize;

	    // Both rulers get the image panel's bounds in screen coordinates as their tracking region.
	    // The method then runs UpdateScales on every layout pass.
	    Rectangle rectangleTrackRegion = new Rectangle(this.PointToScreen(m_panelImage.Location), m_panelImage.Size);
	    m_rulercontrolLeft.TrackRegion = rectangleTrackRegion;
	    m_rulercontrolTop.TrackRegion = rectangleTrackRegion;

	    // Update out scale factor
	    UpdateScales();
	}

	/// <summary>
	/// This setter, like the other step and minimum setters here, pushes the value to every frame
	/// through UpdateFrames even when it has not changed.
	/// </summary>
	[Browsable(false)]
	protected int AngleStep
	{
	    get
	    {
		return m_iAngleStep;
	    }
	    set
	    {
		m_iAngleStep = value;
		UpdateFrames();
	    }
	}

	[Browsable(false)]
	protected SelectionFrame CurrentSelectionFrame
	{
	    get
	    {
		return m_selectionframeCurrent;
	    }
	    set
	    {
		// Only a real change goes through SelectFrame, so assigning the current frame again does
		// not notify it a second time.
		if (m_selectionframeCurrent != value)
		    SelectFrame(value);
	    }
	}

	[Browsable(false)]
	protected int FrameStep
	{
	    get
	    {
		return m_iFrameStep;
	    }
	    set
	    {
		m_iFrameStep = value;
		UpdateFrames();
	    }
	}

	[Browsable(false)]
	protected int HeightMax
	{
	    get
	    {
		return m_iHeightMax;
	    }
	    set
	    {
		if (m_iHeightMax != value) {
		    m_iHeightMax = value;
		}
	    }
	}

	[Browsable(false)]
	protected int HeightMin
	{
	    get
	    {
		return m_iHeightMin;
	    }
	    set
	    {
		// Frames pick up the new minimum when UpdateFrames runs InitFrame on each of them.
		m_iHeightMin = value;
		UpdateFrames();
	    }
	}

	[Browsable(false)]
	protected int PreviewHeight
	{
	    get
	    {
		return m_iPreviewHeight;
	    }
	    set
	    {
		if (m_iPreviewHeight != value)
		{
		    m_iPreviewHeight = value;
		    // A new page size changes the fit scales, so UpdateScales runs and rebuilds the
		    // bitmap.
		    UpdateScales();
		}
	    }
	}

	[Browsable(false)]
	protected int PreviewWidth
	{
	    get
	    {
		return m_iPreviewWidth;
	    }
	    set
	    {
		if (m_iPreviewWidth != value)
		{
		    m_iPreviewWidth = value;
		    UpdateScales();
		}
	    }
	}

	[Browsable(false)]
	protected int Resolution
	{
	    get
	    {
		return m_iResolution;
	    }
	    set
	    {
		if (m_iResolution != value)
		{
		    m_iResolution = value;
		    if (m_rulercontrolLeft != null)
			m_rulercontrolLeft.Resolution = m_iResolution;
		    if (m_rulercontrolTop != null)
			m_rulercontrolTop.Resolution = m_iResolution;
		    // Only the ruler labelling changes, so the bitmap is kept (false) while the rulers and
		    // layout are refreshed.
		    RescaleControls(false);
		}
	    }
	}

	[Browsable(false)]
	protected bool RotateAllowed
	{
	    get
	    {
		return m_blRotateAllowed;
	    }
	    set
	    {
		if (m_blRotateAllowed != value) {
		    m_blRotateAllowed = value;
		    UpdateFrames();
		}
	    }
	}

	/// <summary>
	/// Returns the live list itself, so changes made through it are seen by painting and mouse
	/// routing.
	/// </summary>
	[Browsable(false)]
	protected System.Collections.ArrayList SelectionFrames
	{
	    get
	    {
		return m_arraylistSelectionFrames;
	    }
	}

	[Browsable(false)]
	protected Unit Unit
	{
	    get
	    {
		return m_unit;
	    }
	    set
	    {
		if (m_unit != value)
		{
		    m_unit = value;
		    m_rulercontrolLeft.Unit = m_unit;
		    m_rulercontrolTop.Unit = m_unit;
		    // False keeps the bitmap. SetRulerDivisions, run inside RescaleControls, picks the
		    // tick spacing for the new unit.
		    RescaleControls(false);
		}
	    }
	}

	[Browsable(false)]
	protected int WidthMax
	{
	    get
	    {
		return m_iWidthMax;
	    }
	    set
	    {
		if (m_iWidthMax != value) {
		    m_iWidthMax = value;
		}
	    }
	}

	[Browsable(false)]
	protected int WidthMin
	{
	    get
	    {
		return m_iWidthMin;
	    }
	    set
	    {
		m_iWidthMin = value;
		UpdateFrames();
	    }
	}

	#region Component Designer generated code
	/// <summary>
	/// Paints in order: the optional dashed outline, then the inactive frames, then the current
	/// frame so that it lies on top.
	/// </summary>
	private void m_picturebox_Paint(Object a_objectSender,  System.Windows.Forms.PaintEventArgs a_painteventargs)
	{
	    // Draw the printable area of the preview image.
	    if ( m_blOutlinePhysicalArea )
	    {
		// The pen draws black dashes of 4 on and 4 off from m_afDashPatternOutline, and it is
		// disposed after each paint.
		using (Pen pen = new Pen(Color.Black))
		{
		    pen.DashPattern = m_afDashPatternOutline;
		    a_painteventargs.Graphics.DrawRectangle(pen, -1, -1, m_picturebox.Width, m_picturebox.Height);
		}
	    }

	    // In view-only mode the outline is still drawn but no frames are.
	    if( !m_blAllowUserInput ) // Don't draw selection rectangles in viewer only mode.
		return;

	    // Draw the current selection frame last to that it's on top.
	    foreach (SelectionFrame selectionframe in m_arraylistSelectionFrames)
	    {
		if (selectionframe != m_selectionframeCurrent)
		    selectionframe.OnPaint(a_painteventargs);
	    }

	    if (m_selectionframeCurrent != null)
		m_selectionframeCurrent.OnPaint(a_painteventargs);
	}

	/// <summary>
	/// The cursor resets even in view-only mode. Only the current frame receives the button
	/// release.
	/// </summary>
	private void m_picturebox_MouseUp(Object a_objectSender, MouseEventArgs a_mouseeventargs)
	{
	    // Set the cursor.
	    m_picturebox.Cursor = Cursors.Default;

	    if( !m_blAllowUserInput ) // Don't allow mouse actions in viewer only mode.
		return;

	    // Forward the event.
	    if (m_selectionframeCurrent != null)
		m_selectionframeCurrent.OnMouseUp(a_mouseeventargs);
	}

	private void m_picturebox_MouseMove(Object a_objectSender, MouseEventArgs a_mouseeventargs)
	{	
	    if( !m_blAllowUserInput ) // Don't handle mouse actions in viewer only mode.
		return;
		
	    // While the left button is held, the move goes only to the current frame as a drag, and no
	    // cursor search takes place.
	    if ( (a_mouseeventargs.Button & MouseButtons.Left) == MouseButtons.Left)
	    {
		// Move the mouse with resize.
		if (m_selectionframeCurrent != null)
		    m_selectionframeCurrent.OnMouseMove(a_mouseeventargs);
		return;
	    }
		
	    // With no button held, the cursor comes from the current frame if it claims the point,
	    // otherwise from the first listed frame that does. If no frame claims it, the default
	    // cursor is used.
	    Point pointActivity = new Point(a_mouseeventargs.X, a_mouseeventargs.Y);
	    Cursor cursorx = null;
	    if (m_selectionframeCurrent == null
		|| !m_selectionframeCurrent.GetCursor(pointActivity, ref cursorx))
	    {
		// Check the rest of the selection frames for resizing.
		foreach (SelectionFrame selectionframe in m_arraylistSelectionFrames)
		{
		    if (selectionframe.GetCursor(pointActivity, ref cursorx))
			break;
		}
	    }

	    if (cursorx == null)
		m_picturebox.Cursor = Cursors.Default;
	    else
		m_picturebox.Cursor = cursorx;
	}

	private void m_picturebox_MouseDown(Object a_objectSender, MouseEventArgs a_mouseeventargs)
	{
	    // Presses are also ignored while the top-level form's transparent panel is enabled.
	    // Otherwise the current frame gets the first chance, and if it declines, the first listed
	    // frame that accepts becomes current. Overlapping frames therefore favour the selected
	    // one, then list order.
	    if( !m_blAllowUserInput ) // Don't make selections in viewer mode.
		return;

	    // In case the app has its own popup over the main form
	    if ( DriverFormBase.TransparentPanel.IsPanelEnabled(
	       this.TopLevelControl as System.Windows.Forms.Form ) )
	       return;
	    
	    // Forward the event to the selection rectangle if applicable.
	    if (m_selectionframeCurrent == null
		|| !m_selectionframeCurrent.OnMouseDown(a_mouseeventargs))
	    {
		// Select another frame if applicable.
		foreach (SelectionFrame selectionframe in m_arraylistSelectionFrames)
		{
		    if (selectionframe.OnMouseDown(a_mouseeventargs))
		    {
			SelectFrame(selectionframe);
			break;
		    }
		}
	    }
	}

	private void Select(string a_strSelectionId)
	{
	    // Look for an identifier that matches the specified one.
	    if (a_strSelectionId == null)
	    {
		// Select nothing.
		SelectFrame(null);
	    }
	    else
	    {
		// Select the frame that matches the specified id.
		foreach (SelectionFrame selectionframe in m_arraylistSelectionFrames)
		{
		    if (selectionframe.Id == a_strSelectionId)
		    {
			SelectFrame(selectionframe);
			break;
		    }
		}
	    }
	}

	private void m_vscrollbar_Scroll(Object a_objectSender, ScrollEventArgs a_scrolleventargs)
	{
	    // Moves the picture box and the left ruler by the same amount and keeps the ruler's extra
	    // -1 from RescaleControls.
	    m_picturebox.Top = -m_vscrollbar.Value;
	    m_rulercontrolLeft.Top = -m_vscrollbar.Value - 1;
	}

	private void m_hscrollbar_Scroll(Object a_objectSender, ScrollEventArgs a_scrolleventargs)
	{
	    // Horizontal counterpart of the vertical handler, with the same one-pixel ruler offset.
	    m_picturebox.Left = -m_hscrollbar.Value;
	    m_rulercontrolTop.Left = -m_hscrollbar.Value - 1;
	}
        #endregion

        #endregion   

        ///////////////////////////////////////////////////////////////////////
        #region -------------------------- Private Methods

	// Use this method to set the properties on the frame.
	private void InitFrame(SelectionFrame a_selectionframe)
	{
	    // Applies the inactive look and every shared setting to one frame. AddSelection calls it
	    // for new frames and UpdateFrames calls it for all frames. A null frame is logged before
	    // ArgumentNullException is thrown.
	    if (a_selectionframe == null)
	    {
		OsLog.WriteMessage("Null argument: a_selectionframe", LogMessageType.kiERROR );
		throw new ArgumentNullException();
	    }

	    // Initial color scheme is for inactive.
	    a_selectionframe.BorderColor = m_colorInactiveSelectionBorder;
	    a_selectionframe.GripSizeColor = m_colorInactiveSelectionGripSize;
	    a_selectionframe.GripRotateColor = m_colorInactiveSelectionGripRotate;
	    a_selectionframe.GripSizeOutlineColor = m_colorInactiveSelectionGripSizeOutline;
	    a_selectionframe.GripRotateOutlineColor = m_colorInactiveSelectionGripRotateOutline;

	    // Inactive frames get no frame around their grips, and a grip one smaller than
	    // SelectionGripSize, or 0 when resizing is disallowed.
	    a_selectionframe.DrawFrameAroundGrips = false;
	    a_selectionframe.AllowRotate = m_blRotateAllowed;

		// If we do not allow user to resize, then do not display grips.
	    a_selectionframe.GripSize = GartedorAllowUserToResize ? SelectionGripSize - 1 : 0;

	    // Limits and steps are copied as values, so later changes reach a frame only when
	    // InitFrame runs on it again.
	    a_selectionframe.MinHeight = m_iHeightMin;
	    a_selectionframe.MinWidth = m_iWidthMin;
	    a_selectionframe.MaxHeight = m_iHeightMax;
	    a_selectionframe.MaxWidth = m_iWidthMax;
	    a_selectionframe.FrameStep = m_iFrameStep;
	    a_selectionframe.AngleStep = m_iAngleStep;
	    // Using the current m_dScale means a frame added after zooming draws at the right size.
	    a_selectionframe.Scale = m_dScale;
	    // Parenting to the picture box puts frames in the same coordinates as the picture box
	    // mouse events forwarded to them.
	    a_selectionframe.Parent = m_picturebox;
	}

	// This method should probably be in SelectionFrame.
	private void UpdateFrames()
	{
	    // Set the color for all inactive frames.
	    foreach (SelectionFrame selectionframe in m_arraylistSelectionFrames)
		InitFrame(selectionframe);

	    // Set the color for the active selection frame if there is one.
	    if (m_selectionframeCurrent != null)
	    {
		// InitFrame has just reset the current frame to the inactive look. These lines override it
		// and give it the full grip size and a frame around its grips.
		m_selectionframeCurrent.BorderColor = ActiveSelectionBorderColor;
		m_selectionframeCurrent.GripSizeColor = ActiveSelectionGripSizeColor;
		m_selectionframeCurrent.GripRotateColor = ActiveSelectionGripRotateColor;
		m_selectionframeCurrent.GripSizeOutlineColor = ActiveSelectionGripSizeOutlineColor;
		m_selectionframeCurrent.GripRotateOutlineColor = ActiveSelectionGripRotateOutlineColor;

		m_selectionframeCurrent.DrawFrameAroundGrips = true;

		// If we do not allow user to resize, then do not display grips.
		m_selectionframeCurrent.GripSize = GartedorAllowUserToResize ? SelectionGripSize : 0;
	    }
	}

	private void UpdateScales()
	{
	    // A page size of zero or less falls back to a factor of 1, which avoids dividing by zero.
	    // Otherwise each factor maps page units onto the viewport: (432 - 32) / 10200 ≈ 0.0392
	    // wide and 400 / 13200 ≈ 0.0303 high. RescaleControls takes the smaller so the whole page
	    // fits, which gives a 309 x 400 picture box at zoom 1.
	    if (m_iPreviewWidth <= 0)
		m_dScaleX = 1;
	    else
		m_dScaleX = (m_sizeDesigner.Width - 2 * m_iRulerSize) / (double)m_iPreviewWidth;
	    if (m_iPreviewHeight <= 0)
		m_dScaleY = 1;
	    else
		m_dScaleY = (m_sizeDesigner.Height - 2 * m_iRulerSize) / (double)m_iPreviewHeight;

	    RescaleControls(true);
	}

	private void SetRulerDivisions()
	{
	    // ZoomFactor was just set to m_dScale, so this value is eight times the scale. The 1/3 and
	    // 2/3 thresholds therefore fall at a scale of 1/24 ≈ 0.0417 and 1/12 ≈ 0.0833. Example: a
	    // scale of 0.0303 gives 0.242, the coarsest case, and zoom 2 gives 0.485, the middle case.
	    double dPixelsPerMajor = m_rulercontrolLeft.ZoomFactor * 8.0;  // ZoomFactor is in Pixels per Inch

	    int iDivisions;
	    switch (m_unit)
	    {
		case Unit.Centimeters:
		    if (dPixelsPerMajor < (1.0 / 3.0))
		    {
			m_rulercontrolLeft.MajorInterval =
			    m_rulercontrolTop.MajorInterval =
				2;	// 5 cm between major ticks.
			iDivisions = 4;	// 2.5 mm between minor ticks.
		    }
		    else if (dPixelsPerMajor < (2.0 / 3.0))
		    {
			m_rulercontrolLeft.MajorInterval =
			    m_rulercontrolTop.MajorInterval =
				1;	// 1 cm between major ticks.
			iDivisions = 4;	// 2.5 mm between minor ticks.
		    }
		    else
		    {
			m_rulercontrolLeft.MajorInterval =
			    m_rulercontrolTop.MajorInterval =
				1;	// 1 cm between major ticks.
			iDivisions = 10;	// 1 mm between minor ticks.
		    }
		    break;

		case Unit.Inches:
		    // There are 96 pixels per inch at 100% zoom. (@ Resolution=200 & Zoom=1)
		    m_rulercontrolLeft.MajorInterval =
			m_rulercontrolTop.MajorInterval =
			    1;		// 1 inch between major ticks.
		    // Inches keep a one-inch major interval and vary only the divisions: 4, 8 or 16 as the
		    // scale grows.
		    if (dPixelsPerMajor < (1.0 / 3.0))
			iDivisions = 4;	// .25" between minor ticks.
		    else if (dPixelsPerMajor < (2.0 / 3.0))
			iDivisions = 8;	// .125" between minor ticks.
		    else
			iDivisions = 16;	// .0625" between minor ticks.
		    break;

		case Unit.Pixels:
		    // For pixels the major interval shrinks from 400 to 200 to 100 as the scale grows,
		    // while the divisions stay at 4.
		    if (dPixelsPerMajor < (1.0 / 3.0))
		    {
			m_rulercontrolLeft.MajorInterval =
			    m_rulercontrolTop.MajorInterval =
				400;	// 400 pixels between major ticks.
			iDivisions = 4;	// 100 pixels between minor ticks.
		    }
		    else if (dPixelsPerMajor < (2.0 / 3.0))
		    {
			m_rulercontrolLeft.MajorInterval =
			    m_rulercontrolTop.MajorInterval =
				200;	// 200 pixels between major ticks.
			iDivisions = 4;	// 50 pixels between minor ticks.
		    }
		    else
		    {
			m_rulercontrolLeft.MajorInterval =
			    m_rulercontrolTop.MajorInterval =
				100;	// 100 pixels between major ticks.
			iDivisions = 4;	// 25 pixels between minor ticks.
		    }
		    break;

		// An unknown unit is logged and gets a single division, and MajorInterval keeps its
		// previous value.
		default:
		    OsLog.WriteMessage("Unexpected Unit: " + m_unit, LogMessageType.kiERROR );
		    iDivisions = 1;
		    break;
	    }

	    // Both rulers share the division count chosen above.
	    m_rulercontrolLeft.Divisions = iDivisions;
	    m_rulercontrolTop.Divisions = iDivisions;
	}

	/// <summary>
	/// Required designer variable.
	/// </summary>

	private System.ComponentModel.Container m_containerComponents = null;


	/// <summary>
	/// Builds the children at design size: 16-pixel ruler strips at top and left, and a 400 x 400
	/// image panel holding the picture box. It places the scroll bars on the right and bottom of a
	/// 432 x 432 control. It also wires the picture box's mouse and paint handlers and both scroll
	/// handlers.
	/// </summary>
	private void InitializeComponent()
	{ 		
	    this.m_picturebox = new System.Windows.Forms.PictureBox();
	    this.m_panelRulerTop = new System.Windows.Forms.Panel();
	    this.m_rulercontrolTop = new Velneto.LorsaTix.UI.RulerControl();
	    this.m_panelRulerLeft = new System.Windows.Forms.Panel();
	    this.m_rulercontrolLeft = new Velneto.LorsaTix.UI.RulerControl();
	    this.m_hscrollbar = new System.Windows.Forms.HScrollBar();
	    this.m_panelImage = new System.Windows.Forms.Panel();
	    this.m_vscrollbar = new System.Windows.Forms.VScrollBar();
	    ((System.ComponentModel.ISupportInitialize)(this.m_picturebox)).BeginInit();
	    this.m_panelRulerTop.SuspendLayout();
	    this.m_panelRulerLeft.SuspendLayout();
	    this.m_panelImage.SuspendLayout();
	    this.SuspendLayout();
	    // 
	    // m_picturebox
	    // 
	    this.m_picturebox.BackColor = System.Drawing.Color.Transparent;
	    this.m_picturebox.ErrorImage = null;
	    this.m_picturebox.InitialImage = null;
	    this.m_picturebox.Location = new System.Drawing.Point(0, 0);
	    this.m_picturebox.Name = "m_picturebox";
	    this.m_picturebox.Size = new System.Drawing.Size(397, 397);
	    this.m_picturebox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Normal;
	    this.m_picturebox.TabIndex = 0;
	    this.m_picturebox.TabStop = false;
	    this.m_picturebox.MouseDown += new System.Windows.Forms.MouseEventHandler(this.m_picturebox_MouseDown);
	    this.m_picturebox.MouseMove += new System.Windows.Forms.MouseEventHandler(this.m_picturebox_MouseMove);
	    this.m_picturebox.Paint += new System.Windows.Forms.PaintEventHandler(this.m_picturebox_Paint);
	    this.m_picturebox.MouseUp += new System.Windows.Forms.MouseEventHandler(this.m_picturebox_MouseUp);
	    // 
	    // m_panelRulerTop
	    // 
	    this.m_panelRulerTop.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
	    this.m_panelRulerTop.Controls.Add(this.m_rulercontrolTop);
	    this.m_panelRulerTop.Location = new System.Drawing.Point(16, 0);
	    this.m_panelRulerTop.Name = "m_panelRulerTop";
	    this.m_panelRulerTop.Size = new System.Drawing.Size(400, 16);
	    this.m_panelRulerTop.TabIndex = 0;
	    // 
	    // m_rulercontrolTop
	    // 
	    this.m_rulercontrolTop.Alignment = Velneto.LorsaTix.UI.RulerControl.RulerAlignment.BottomOrRight;
	    this.m_rulercontrolTop.BackColor = System.Drawing.Color.White;
	    this.m_rulercontrolTop.BackColorDisabled = System.Drawing.SystemColors.Control;
	    this.m_rulercontrolTop.BorderStyle = System.Windows.Forms.Border3DStyle.Flat;
	    this.m_rulercontrolTop.DivisionMarkFactor = 5;
	    this.m_rulercontrolTop.Divisions = 16;
	    this.m_rulercontrolTop.Font = new System.Drawing.Font("Microsoft Sans Serif", 6F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
	    this.m_rulercontrolTop.ForeColor = System.Drawing.Color.Black;
	    this.m_rulercontrolTop.ForeColorDisabled = System.Drawing.SystemColors.GrayText;
	    this.m_rulercontrolTop.Location = new System.Drawing.Point(0, 0);
	    this.m_rulercontrolTop.MajorInterval = 1;
	    this.m_rulercontrolTop.MiddleMarkFactor = 3;
	    this.m_rulercontrolTop.MouseTrackingOn = true;
	    this.m_rulercontrolTop.Name = "m_rulercontrolTop";
	    this.m_rulercontrolTop.Orientation = Velneto.LorsaTix.UI.RulerControl.RulerOrientation.Horizontal;
	    this.m_rulercontrolTop.Size = new System.Drawing.Size(400, 14);
	    this.m_rulercontrolTop.StartValue = 0;
	    this.m_rulercontrolTop.TabIndex = 0;
	    this.m_rulercontrolTop.TrackRegion = new System.Drawing.Rectangle(0, 0, 0, 0);
	    this.m_rulercontrolTop.Unit = Velneto.LorsaTix.OS.Units.Unit.Inches;
	    this.m_rulercontrolTop.VerticalNumbers = false;
	    this.m_rulercontrolTop.ZoomFactor = 0.41666666666666669D;
	    // 
	    // m_panelRulerLeft
	    // 
	    this.m_panelRulerLeft.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
	    this.m_panelRulerLeft.Controls.Add(this.m_rulercontrolLeft);
	    this.m_panelRulerLeft.Location = new System.Drawing.Point(0, 16);
	    this.m_panelRulerLeft.Name = "m_panelRulerLeft";
	    this.m_panelRulerLeft.Padding = new System.Windows.Forms.Padding(1);
	    this.m_panelRulerLeft.Size = new System.Drawing.Size(16, 400);
	    this.m_panelRulerLeft.TabIndex = 1;
	    // 
	    // m_rulercontrolLeft
	    // 
	    this.m_rulercontrolLeft.Alignment = Velneto.LorsaTix.UI.RulerControl.RulerAlignment.BottomOrRight;
	    this.m_rulercontrolLeft.BackColor = System.Drawing.Color.White;
	    this.m_rulercontrolLeft.BackColorDisabled = System.Drawing.SystemColors.Control;
	    this.m_rulercontrolLeft.BorderStyle = System.Windows.Forms.Border3DStyle.Flat;
	    this.m_rulercontrolLeft.DivisionMarkFactor = 5;
	    this.m_rulercontrolLeft.Divisions = 16;
	    this.m_rulercontrolLeft.Font = new System.Drawing.Font("Microsoft Sans Serif", 6F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
	    this.m_rulercontrolLeft.ForeColor = System.Drawing.Color.Black;
	    this.m_rulercontrolLeft.ForeColorDisabled = System.Drawing.SystemColors.GrayText;
	    this.m_rulercontrolLeft.Location = new System.Drawing.Point(0, 0);
	    this.m_rulercontrolLeft.MajorInterval = 1;
	    this.m_rulercontrolLeft.MiddleMarkFactor = 3;
	    this.m_rulercontrolLeft.MouseTrackingOn = true;
	    this.m_rulercontrolLeft.Name = "m_rulercontrolLeft";
	    this.m_rulercontrolLeft.Orientation = Velneto.LorsaTix.UI.RulerControl.RulerOrientation.Vertical;
	    this.m_rulercontrolLeft.Size = new System.Drawing.Size(14, 400);
	    this.m_rulercontrolLeft.StartValue = 0;
	    this.m_rulercontrolLeft.TabIndex = 0;
	    this.m_rulercontrolLeft.TrackRegion = new System.Drawing.Rectangle(0, 0, 0, 0);
	    this.m_rulercontrolLeft.Unit = Velneto.LorsaTix.OS.Units.Unit.Inches;
	    this.m_rulercontrolLeft.VerticalNumbers = true;
	    this.m_rulercontrolLeft.ZoomFactor = 0.32051282051282054D;
	    // 
	    // m_hscrollbar
	    // 
	    this.m_hscrollbar.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
	    this.m_hscrollbar.Location = new System.Drawing.Point(16, 416);
	    this.m_hscrollbar.Maximum = 400;
	    this.m_hscrollbar.Name = "m_hscrollbar";
	    this.m_hscrollbar.Size = new System.Drawing.Size(400, 16);
	    this.m_hscrollbar.TabIndex = 4;
	    this.m_hscrollbar.Scroll += new System.Windows.Forms.ScrollEventHandler(this.m_hscrollbar_Scroll);
	    // 
	    // m_panelImage
	    // 
	    this.m_panelImage.Controls.Add(this.m_picturebox);
	    this.m_panelImage.Location = new System.Drawing.Point(16, 16);
	    this.m_panelImage.Name = "m_panelImage";
	    this.m_panelImage.Size = new System.Drawing.Size(400, 400);
	    this.m_panelImage.TabIndex = 2;
	    // 
	    // m_vscrollbar
	    // 
	    this.m_vscrollbar.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
	    this.m_vscrollbar.Location = new System.Drawing.Point(416, 16);
	    this.m_vscrollbar.Maximum = 400;
	    this.m_vscrollbar.Name = "m_vscrollbar";
	    this.m_vscrollbar.Size = new System.Drawing.Size(16, 400);
	    this.m_vscrollbar.TabIndex = 3;
	    this.m_vscrollbar.Scroll += new System.Windows.Forms.ScrollEventHandler(this.m_vscrollbar_Scroll);
	    // 
	    // PreviewControl
	    // 
	    this.Controls.Add(this.m_vscrollbar);
	    this.Controls.Add(this.m_panelImage);
	    this.Controls.Add(this.m_hscrollbar);
	    this.Controls.Add(this.m_panelRulerTop);
	    this.Controls.Add(this.m_panelRulerLeft);
	    this.Name = "PreviewControl";
	    this.Size = new System.Drawing.Size(432, 432);
	    ((System.ComponentModel.ISupportInitialize)(this.m_picturebox)).EndInit();
	    this.m_panelRulerTop.ResumeLayout(false);
	    this.m_panelRulerLeft.ResumeLayout(false);
	    this.m_panelImage.ResumeLayout(false);
	    this.ResumeLayout(false);
	}

        #endregion   
    }
}
