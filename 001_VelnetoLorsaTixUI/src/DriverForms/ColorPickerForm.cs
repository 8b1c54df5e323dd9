/*
 * A color-chooser dialog that keeps one current color in two forms, RGB in m_color and HSV in
 * m_fHue, m_fSaturation and m_fValue. The user can change it through a hue palette, a brightness
 * strip, RGB spinners or a grid of preset swatches. Every input goes through SetColorFrom, which
 * derives the other form, redraws the palette with a position marker and writes the result back to
 * the color panel, the spinners and the brightness controls. A re-entrancy flag is held during
 * those writes so the controls' change events do not loop back. An instance built with no
 * arguments cannot be shown; it only registers itself in a static field as the source of caption
 * and label texts that later instances copy. Callers build the form with a Color or lexicon
 * string, show it, then read GetColor or GetColorLexicon.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Velneto.LorsaTix.OS;
using Velneto.LorsaTix.OS.Logging;
using Velneto.LorsaTix.UI.Properties;

namespace Velneto.LorsaTix.UI.DriverForms
{
    /// <summary>
    /// Form holding the color state. The designer makes the palette 200x200, so halfheight is 100
    /// in the worked examples below.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    public class ColorPickerForm : DriverFormBase
    {
        /// <summary>
        /// Builds a text-only instance. It becomes the shared source of captions for instances
        /// built later, and m_blShowIsOk stays false, so OnLoad and OnShown throw if it is ever
        /// shown.
        /// </summary>
        public ColorPickerForm()
        {
            m_blShowIsOk = false;
            // The latest parameterless instance wins; Initialize in later instances reads its Text
            // and its label and button texts.
            ColorPickerForm.ms_colorpickerformStrings = this;
            InitializeComponent();
        }
        /// <summary>
        /// ColorFromLexicon converts the string form. The optional flag enables the brightness
        /// group, which UpdateBrightness still hides for fully saturated colors.
        /// </summary>
        public ColorPickerForm(string a_strColor, bool a_blShowBrightness = false)
        {
            Initialize(OsColor.ColorFromLexicon(a_strColor), a_blShowBrightness);
        }
        public ColorPickerForm(Color a_color, bool a_blShowBrightness = false)
        {
            Initialize(a_color, a_blShowBrightness);
        }
        /// <summary>
        /// Shared setup for the showable constructors; setting m_blShowIsOk here is what lets these
        /// instances pass ValidateOkToShow. Order matters: the controls must exist before texts are
        /// copied and handlers wired, and CreatePalette must run before SetColorFrom, which copies
        /// m_bitmapPalette.
        /// </summary>
        private void Initialize(Color a_color, bool a_blShowBrightness)
        {
            m_blShowBrightness = a_blShowBrightness;
            m_blShowIsOk = true;
            InitializeComponent();

            if (ColorPickerForm.ms_colorpickerformStrings != null)
            {
                // Any exception while copying texts is swallowed, which leaves the designer
                // defaults in place.
                try
                {
                    this.Text = ColorPickerForm.ms_colorpickerformStrings.Text;
                    this.m_driverlabelRed.Text = ColorPickerForm.ms_colorpickerformStrings.m_driverlabelRed.Text;
                    this.m_driverlabelGreen.Text = ColorPickerForm.ms_colorpickerformStrings.m_driverlabelGreen.Text;
                    this.m_driverlabelBlue.Text = ColorPickerForm.ms_colorpickerformStrings.m_driverlabelBlue.Text;
                    this.m_driverlabelColor.Text = ColorPickerForm.ms_colorpickerformStrings.m_driverlabelColor.Text;
                    this.m_drivergroupboxBrightness.Text = ColorPickerForm.ms_colorpickerformStrings.m_drivergroupboxBrightness.Text;
                    m_driverbuttonOk.Text = ColorPickerForm.ms_colorpickerformStrings.m_driverbuttonOk.Text;
                    m_driverbuttonCancel.Text = ColorPickerForm.ms_colorpickerformStrings.m_driverbuttonCancel.Text;
                }
                catch { }
            }

            // MouseMove is wired to the same handler so that dragging with the left button held
            // keeps updating the color; each handler ignores other buttons.
            m_pictureBoxPalette.MouseDown += new MouseEventHandler(m_pictureBoxPalette_Mouse);
            m_pictureBoxPalette.MouseMove += new MouseEventHandler(m_pictureBoxPalette_Mouse);

            m_pictureboxBrightnessPalette.MouseDown += new MouseEventHandler(m_pictureboxBrightnessPalette_Mouse);
            m_pictureboxBrightnessPalette.MouseMove += new MouseEventHandler(m_pictureboxBrightnessPalette_Mouse);

            m_pictureboxBrightnessLocation.MouseDown += new MouseEventHandler(m_pictureboxBrightnessLocation_Mouse);
            m_pictureboxBrightnessLocation.MouseMove += new MouseEventHandler(m_pictureboxBrightnessLocation_Mouse);

            // One swatch per preset, each with its Click routed to QuickPickButton_Click.
            foreach (Color color in m_colorsQuickPick)
            {
                QuickPickButton quickpickbutton = new QuickPickButton(color, QuickPickButton_Click);
                m_flowlayoutpanelQuickPickColor.Controls.Add(quickpickbutton);
            }

            // Marker images: the first is drawn for points in the upper half of the palette, the
            // second for lower points, and the third on the brightness strip.
            m_bitmapSelectionTop = Resources.ColorPicker_Location;
            m_bitmapSelectionBottom = Resources.ColorPicker_LocationInvert;

            m_bitmapBrightnessSelection = Resources.ColorPicker_LocationBrightness;

            CreatePalette();
            SetColorFrom(ColorFrom.RGB, a_color);

            // SetColorFrom normally assigns the composite image already; this covers a return
            // before it drew anything.
            if (m_pictureBoxPalette.Image == null)
                m_pictureBoxPalette.Image = m_bitmapPalette;

            // The last COntrol set should be Cancel so that ESCAPE can be used to exit dialog box
            this.ActiveControl = m_driverbuttonCancel;
        }
        /// <summary>
        /// The check runs before the base load, so a text-only instance fails before it appears;
        /// UpdateBrightness then runs again once the controls are loaded.
        /// </summary>
        protected override void OnLoad(EventArgs a_eventargs)
        {
            ValidateOkToShow();
            base.OnLoad(a_eventargs);
            UpdateBrightness();
        }
        protected override void OnShown(EventArgs a_eventargs)
        {
            ValidateOkToShow();
            base.OnShown(a_eventargs);
        }
        /// <summary>
        /// Scales a channel by a_fFactor, adds a_fOffset, truncates and clamps the result to
        /// 0..255. Example: 200 with factor 0.5 and offset 127.5 gives 227.5, then 227; 255 with
        /// factor 1 and offset 10 gives 265, clamped to 255.
        /// </summary>
        private int AdjustColor(int a_iValue, float a_fFactor, float a_fOffset = 0.0f)
        {
            int iReturn = (int)(a_fOffset + ((float)a_iValue * a_fFactor));
            if (iReturn < 0) return 0;
            if (iReturn > 255) return 255;
            return iReturn;
        }
        /// <summary>
        /// Inverse of GetColorFromLocation: maps the current HSV to a palette pixel for the marker,
        /// where (-1,-1) means no marker. The top half holds value 1 with saturation growing
        /// downward, and the bottom half holds saturation 1 with value falling, so a color with
        /// both below 1 has no pixel of its own. Such a color is placed on its top-half saturation
        /// row only when the brightness strip can carry the value.
        /// </summary>
        private Point CalcColorLocation()
        {
            if (m_color == Color.Empty)
            {
                return new Point(-1, -1);
            }

            float halfheight = m_bitmapPalette.Height / 2;

            float x = ((float)m_bitmapPalette.Width) * m_fHue;
            float y;

            // Fully saturated colors sit on the middle row or in the bottom half. Example with
            // halfheight 100 and value 0.25: 100*0.75+100+0.5 = 175.5, truncated to row 175, so
            // the 0.5 acts as rounding.
            if (m_fSaturation == 1)
            {
                if (m_fValue == 1)
                {
                    y = halfheight;
                }
                else
                {
                    y = halfheight * (1 - m_fValue) + halfheight + 0.5f;
                }
            }
            else
            {
                // Greys: white sits at (0,0). Black is the bottom row unless the brightness strip
                // is shown, in which case the marker goes to white and the strip carries the
                // value. Other greys get no marker without the strip.
                if (m_fSaturation == 0)
                {
                    if (m_fValue == 1)
                    {
                        x = 0;
                        y = 0;
                    }
                    else
                    {
                        if (m_fValue == 0)
                        {
                            x = 0;
                            if (m_blShowBrightness)
                            {
                                y = 0;
                            }
                            else
                            {
                                y = m_bitmapPalette.Height;
                            }
                        }
                        else
                        {
                            if (m_blShowBrightness)
                            {
                                x = 0;
                                y = 0;
                            }
                            else
                            {
                                x = -1;
                                y = -1;
                            }
                        }
                    }
                }
                else
                {
                    // Partial saturation uses row halfheight*saturation, rounded; for example 0.3
                    // gives 30.5, so row 30.
                    if (m_fValue == 1)
                    {
                        y = halfheight * m_fSaturation + 0.5f;
                    }
                    else
                    {
                        if (m_blShowBrightness)
                        {
                            y = halfheight * m_fSaturation + 0.5f;
                        }
                        else
                        {
                            x = -1;
                            y = -1;
                        }
                    }
                }
            }

            return new Point((int)x, (int)y);
        }
        /// <summary>
        /// Builds the palette bitmap at the picture box size. It first lays down a horizontal hue
        /// sweep of red, yellow, green, cyan, blue, magenta and back to red, then blends the top
        /// half toward white and the bottom half toward black.
        /// </summary>
        private void CreatePalette()
        {
            m_bitmapPalette = new Bitmap(m_pictureBoxPalette.Width, m_pictureBoxPalette.Height);

            // The black end colors are overridden by the seven-stop InterpolationColors blend set
            // below.
            LinearGradientBrush brush = new LinearGradientBrush(new Rectangle(0, 0, m_bitmapPalette.Width, m_bitmapPalette.Height), Color.Black, Color.Black, 0f, false);

            ColorBlend blend = new ColorBlend();
            blend.Positions = new float[]
            {
                0f,
                1f / 6f,
                2f / 6f,
                3f / 6f,
                4f / 6f,
                5f / 6f,
                1f
            };
            blend.Colors = new Color[]
            {
              Color.FromArgb( 255,   0,   0),
              Color.FromArgb( 255, 255,   0),
              Color.FromArgb(   0, 255,   0),
              Color.FromArgb(   0, 255, 255),
              Color.FromArgb(   0,   0, 255),
              Color.FromArgb( 255,   0, 255),
              Color.FromArgb( 255,   0,   0)
            };

            brush.InterpolationColors = blend;

            using (Graphics graphics = Graphics.FromImage(m_bitmapPalette))
            {
                // The brush rectangle matches the bitmap, so filling the larger client rectangle
                // still lays one full hue sweep across the bitmap width, clipped to the bitmap.
                graphics.FillRectangle(brush, ClientRectangle);
            }
            brush.Dispose();

            int halfheight = m_bitmapPalette.Height / 2;
            // Top-half rows: factor y/halfheight scales the hue and offset
            // (halfheight-y)*255/halfheight adds white. Example with halfheight 100 at row 25:
            // factor 0.25 and offset 191.25 turn pure red (255,0,0) into (255,191,191); row 0 is
            // white.
            float increment = 255f / (float)halfheight;
            float factor;
            float offset;

            for (int y = 0; y < halfheight; ++y)
            {
                factor = (float)y / (float)halfheight;
                offset = (float)(halfheight - y) * increment;
                for (int x = 0; x < m_bitmapPalette.Width; ++x)
                {
                    Color color = m_bitmapPalette.GetPixel(x, y);
                    m_bitmapPalette.SetPixel(x, y,
                        Color.FromArgb(AdjustColor(color.R, factor, offset),
                        AdjustColor(color.G, factor, offset),
                        AdjustColor(color.B, factor, offset)));
                }
            }

            // Bottom-half rows scale toward black with factor (Height-y)/halfheight: row 100 keeps
            // the full hue (factor 1), row 150 is halved, and row 199 keeps 0.01 of it.
            for (int y = halfheight; y < m_bitmapPalette.Height; ++y)
            {
                factor = (float)(m_bitmapPalette.Height - y) / (float)halfheight;
                for (int x = 0; x < m_bitmapPalette.Width; ++x)
                {
                    Color color = m_bitmapPalette.GetPixel(x, y);
                    m_bitmapPalette.SetPixel(x, y,
                        Color.FromArgb(AdjustColor(color.R, factor),
                        AdjustColor(color.G, factor),
                        AdjustColor(color.B, factor)));
                }
            }
        }
        /// <summary>
        /// Clamps the point into the bitmap in place, so the caller draws the marker at the clamped
        /// spot. It then sets hue, saturation and value from that point and converts them to
        /// m_color.
        /// </summary>
        private void GetColorFromLocation(ref Point a_refpoint)
        {
            int halfheight = m_bitmapPalette.Height / 2;

            if (a_refpoint.X < 0) a_refpoint.X = 0;
            if (a_refpoint.X >= m_bitmapPalette.Width) a_refpoint.X = m_bitmapPalette.Width - 1;
            if (a_refpoint.Y < 0) a_refpoint.Y = 0;
            if (a_refpoint.Y >= m_bitmapPalette.Height) a_refpoint.Y = m_bitmapPalette.Height - 1;

            // The last column is forced to hue 1 because X/Width cannot reach 1 otherwise; at
            // width 200 the largest quotient would be 199/200.
            if (a_refpoint.X == m_bitmapPalette.Width - 1)
            {
                m_fHue = 1;
            }
            else
            {
                m_fHue = (float)a_refpoint.X / (float)m_bitmapPalette.Width;
            }

            // The last row is black. Otherwise, with halfheight 100: y 150 gives saturation 1 and
            // value 1-50/100 = 0.5, y 40 gives saturation 0.4 and value 1, and y 100 is the pure
            // hue.
            if (a_refpoint.Y == m_bitmapPalette.Height - 1)
            {
                m_fSaturation = 1;
                m_fValue = 0;
            }
            else
            {
                if (a_refpoint.Y >= halfheight)
                {
                    m_fSaturation = 1;
                    m_fValue = 1 - ((float)(a_refpoint.Y - halfheight) / (float)halfheight);
                }
                else
                {
                    m_fSaturation = (float)a_refpoint.Y / (float)halfheight;
                    m_fValue = 1;
                }
            }

            m_color = OsColor.HsvToRgb(m_fHue, m_fSaturation, m_fValue);
        }
        /// <summary>
        /// The single entry point for every color change. a_colorfrom says how to read a_object: a
        /// Color for RGB, a palette Point for Point, or a 0..1 float for Brightness, which keeps
        /// the current hue and saturation. m_blIgnoreChange blocks re-entry, because the spinner
        /// writes below raise ValueChanged handlers that call back here.
        /// </summary>
        private void SetColorFrom(ColorFrom a_colorfrom, object a_object)
        {
            if (m_blIgnoreChange) return;
            m_blIgnoreChange = true;

            Point location;
            switch (a_colorfrom)
            {
                case ColorFrom.RGB:
                    // A payload of the wrong type is ignored. Each early return clears the flag;
                    // otherwise every later change would be blocked.
                    if (!(a_object is Color))
                    {
                        m_blIgnoreChange = false;
                        return;
                    }
                    m_color = (Color)a_object;
                    OsColor.RgbToHsv(m_color, ref m_fHue, ref m_fSaturation, ref m_fValue);
                    location = CalcColorLocation();
                    break;
                case ColorFrom.Point:
                    if (!(a_object is Point))
                    {
                        m_blIgnoreChange = false;
                        return;
                    }
                    location = (Point)a_object;
                    GetColorFromLocation(ref location);
                    break;
                case ColorFrom.Brightness:
                    if (!(a_object is float))
                    {
                        m_blIgnoreChange = false;
                        return;
                    }
                    m_fValue = (float)a_object;
                    m_color = OsColor.HsvToRgb(m_fHue, m_fSaturation, m_fValue);
                    location = CalcColorLocation();
                    break;
                default:
                    m_blIgnoreChange = false;
                    return;
            }

            // The previous composite is disposed, and a fresh copy of the plain palette receives
            // the new marker, so old markers never pile up.
            Image old = m_bitmapPaletteAndSelection;
            m_bitmapPaletteAndSelection = null;
            if (old != null)
                old.Dispose();

            m_bitmapPaletteAndSelection = new Bitmap(m_bitmapPalette);

            if (location.X != -1 && location.Y != -1)
            {
                Bitmap bitmapSelection;
                // The marker image is chosen by half: points below the middle row get the inverted
                // image and the others get the normal one. Either image is drawn centred on the
                // point.
                if (location.Y > (m_bitmapPalette.Height / 2))
                {
                    // draw the selection below the point
                    bitmapSelection = m_bitmapSelectionBottom;
                }
                else
                {
                    // draw the selection above the point
                    bitmapSelection = m_bitmapSelectionTop;
                }
                if (bitmapSelection != null)
                {
                    using (Graphics graphics = Graphics.FromImage(m_bitmapPaletteAndSelection))
                    {
                        graphics.DrawImage(bitmapSelection, location.X - bitmapSelection.Width / 2, location.Y - bitmapSelection.Height / 2);
                    }
                }
            }

            m_pictureBoxPalette.Image = m_bitmapPaletteAndSelection;

            m_panelColor.BackColor = m_color;

            // These writes happen while the flag is still set, so the spinner handlers return
            // without changing the color. Channels are 0..255, which is within the spinners'
            // Maximum of 255.
            m_numericupdownRed.Value = (decimal)m_color.R;
            m_numericupdownGreen.Value = (decimal)m_color.G;
            m_numericupdownBlue.Value = (decimal)m_color.B;

            UpdateBrightness();

            m_blIgnoreChange = false;
        }
        /// <summary>
        /// Senders that are not a QuickPickButton are ignored.
        /// </summary>
        private void QuickPickButton_Click(object a_objectSender, EventArgs a_eventargs)
        {
            QuickPickButton quickpickbutton = a_objectSender as QuickPickButton;
            if (quickpickbutton != null)
            {
                SetColorFrom(ColorFrom.RGB, quickpickbutton.UserColor());
            }
        }
        /// <summary>
        /// Returns the color as last set. The form does not check DialogResult itself, so callers
        /// decide whether to use this value.
        /// </summary>
        public Color GetColor()
        {
            return m_color;
        }
        /// <summary>
        /// Returns the string form through OsColor, matching the string constructor.
        /// </summary>
        public string GetColorLexicon()
        {
            return OsColor.ColorToLexicon(m_color);
        }
        /// <summary>
        /// Syncs the brightness spinner and strip with m_fValue. The spinner shows value*100
        /// rounded, so 0.456 becomes 46.1 and then 46. Outside SetColorFrom's guard, as when called
        /// from OnLoad, a changed value would raise ValueChanged and feed the rounded value back
        /// through SetColorFrom.
        /// </summary>
        private void UpdateBrightness()
        {
            m_numericupdownBrightness.Value = (decimal)(int)((m_fValue) * 100 + 0.5f);

            // Hidden when the form was built without brightness or the color is fully saturated,
            // because the palette's bottom half already covers every value at saturation 1.
            m_drivergroupboxBrightness.Visible = m_blShowBrightness && !((m_fSaturation) == 1);

            if (!m_drivergroupboxBrightness.Visible)
                return;

            if (m_bitmapBrightnessSelection != null)
            {
                Image old = m_pictureboxBrightnessLocation.Image;
                if (old != null)
                {
                    m_pictureboxBrightnessLocation.Image = null;
                    old.Dispose();
                }
                // The marker is centred at value times the strip width, shifted by the gap between
                // the two boxes. With the designer layout (strip at x 14, marker box at x 4),
                // value 0.5 puts its centre at 59+10 = 69.
                old = new Bitmap(m_pictureboxBrightnessLocation.Width, m_pictureboxBrightnessLocation.Height);
                using (Graphics graphics = Graphics.FromImage(old))
                {
                    graphics.DrawImage(
                        m_bitmapBrightnessSelection,
                        (int)(((float)m_pictureboxBrightnessPalette.Width) * m_fValue) - m_bitmapBrightnessSelection.Width / 2 + (m_pictureboxBrightnessPalette.Location.X - m_pictureboxBrightnessLocation.Location.X),
                        0);
                }
                m_pictureboxBrightnessLocation.Image = old;
            }

            // The strip runs from black at the left to the current hue and saturation at full
            // value, which matches value = x/width in the mouse handlers.
            Color fullcolor = OsColor.HsvToRgb(m_fHue, m_fSaturation, 1f);

            m_pictureboxBrightnessPalette.Image = null;

            // The strip bitmap is created once and repainted in place; the picture box is detached
            // first, while it is redrawn.
            if (m_bitmapBrightness == null)
            {
                m_bitmapBrightness = new Bitmap(m_pictureboxBrightnessPalette.Width, m_pictureboxBrightnessPalette.Height);
            }

            LinearGradientBrush brush = new LinearGradientBrush(new Rectangle(0, 0, m_bitmapBrightness.Width, m_bitmapBrightness.Height), Color.Black, fullcolor, 0f, false);
            using (Graphics graphics = Graphics.FromImage(m_bitmapBrightness))
            {
                graphics.FillRectangle(brush, ClientRectangle);
            }
            brush.Dispose();
            m_pictureboxBrightnessPalette.Image = m_bitmapBrightness;
        }
        /// <summary>
        /// Logs and throws for the text-only instance built by the parameterless constructor.
        /// </summary>
        private void ValidateOkToShow()
        {
            if (!m_blShowIsOk)
            {
                string strMessage = "invalid use of ColorPickerForm";
                OsLog.WriteMessage(strMessage, 0);
                throw new ArgumentException(strMessage);
            }
        }
        /// <summary>
        /// Each RGB spinner replaces one channel and takes the other two from m_color; any
        /// exception is swallowed.
        /// </summary>
        private void m_numericupdownRed_ValueChanged(object a_objectSender, EventArgs a_eventargs)
        {
            try
            {
                int iRed = Convert.ToInt32(m_numericupdownRed.Value);
                SetColorFrom(ColorFrom.RGB, Color.FromArgb(iRed, m_color.G, m_color.B));
            }
            catch { }
        }
        private void m_numericupdownGreen_ValueChanged(object a_objectSender, EventArgs a_eventargs)
        {
            try
            {
                int iGreen = Convert.ToInt32(m_numericupdownGreen.Value);
                SetColorFrom(ColorFrom.RGB, Color.FromArgb(m_color.R, iGreen, m_color.B));
            }
            catch { }
        }
        private void m_numericupdownBlue_ValueChanged(object a_objectSender, EventArgs a_eventargs)
        {
            try
            {
                int iBlue = Convert.ToInt32(m_numericupdownBlue.Value);
                SetColorFrom(ColorFrom.RGB, Color.FromArgb(m_color.R, m_color.G, iBlue));
            }
            catch { }
        }
        /// <summary>
        /// The spinner's 0..100 range maps to a value of 0..1.
        /// </summary>
        private void m_numericupdownBrightness_ValueChanged(object a_objectSender, EventArgs a_eventargs)
        {
            try
            {
                SetColorFrom(ColorFrom.Brightness, (float)(float)m_numericupdownBrightness.Value / 100f);
            }
            catch { }
        }
        /// <summary>
        /// The marker box is wider than the strip and sits to its left, so the mouse X is shifted
        /// into strip coordinates; both branches add the marker box X minus the strip X. Example:
        /// with boxes at 4 and 14, a click at 69 gives 59, and 59/118 = 0.5. Clamping to 0..Width
        /// keeps the value within 0..1.
        /// </summary>
        private void m_pictureboxBrightnessLocation_Mouse(object a_objectSender, MouseEventArgs a_mouseeventargs)
        {
            if (a_mouseeventargs.Button != MouseButtons.Left) return;
            if (!m_pictureboxBrightnessLocation.Visible) return;

            int iMouseX = a_mouseeventargs.X;
            if (m_pictureboxBrightnessLocation.Location.X >= m_pictureboxBrightnessPalette.Location.X)
            {
                iMouseX += m_pictureboxBrightnessLocation.Location.X - m_pictureboxBrightnessPalette.Location.X;
            }
            else
            {
                iMouseX -= m_pictureboxBrightnessPalette.Location.X - m_pictureboxBrightnessLocation.Location.X;
            }

            if (iMouseX < 0)
                iMouseX = 0;
            else
                if (iMouseX > m_pictureboxBrightnessPalette.Width)
                    iMouseX = m_pictureboxBrightnessPalette.Width;

            float fValue = (float)iMouseX / (float)m_pictureboxBrightnessPalette.Width;
            SetColorFrom(ColorFrom.Brightness, fValue);
        }
        /// <summary>
        /// Clicks on the strip map directly: X is clamped to 0..Width and divided by Width, so an X
        /// of 118 gives value 1.
        /// </summary>
        private void m_pictureboxBrightnessPalette_Mouse(object a_objectSender, MouseEventArgs a_mouseeventargs)
        {
            if (a_mouseeventargs.Button != MouseButtons.Left)
                return;

            if (!m_pictureboxBrightnessPalette.Visible)
                return;

            Focus();
            int iMouseX = a_mouseeventargs.X;
            if (iMouseX < 0)
                iMouseX = 0;
            else
                if (iMouseX >= m_pictureboxBrightnessPalette.Width)
                    iMouseX = m_pictureboxBrightnessPalette.Width;

            float fValue = (float)iMouseX / (float)m_pictureboxBrightnessPalette.Width;
            SetColorFrom(ColorFrom.Brightness, fValue);
        }
        /// <summary>
        /// Left-button presses and drags on the palette pass the raw mouse point on;
        /// GetColorFromLocation clamps it.
        /// </summary>
        private void m_pictureBoxPalette_Mouse(object a_objectSender, MouseEventArgs a_mouseeventargs)
        {
            if (a_mouseeventargs.Button == MouseButtons.Left)
            {
                Focus();
                SetColorFrom(ColorFrom.Point, a_mouseeventargs.Location);
            }
        }

        /// <summary>
        /// True while SetColorFrom is applying a change.
        /// </summary>
        private bool m_blIgnoreChange;
        /// <summary>
        /// The last parameterless instance, kept only as a source of texts.
        /// </summary>
        private static ColorPickerForm ms_colorpickerformStrings;
        /// <summary>
        /// False only for the parameterless constructor.
        /// </summary>
        private bool m_blShowIsOk;

        #region Windows Form Designer generated code
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private PictureBox m_pictureBoxPalette;
        private Panel m_panelColor;
        private DriverButton m_driverbuttonOk;
        private DriverButton m_driverbuttonCancel;
        private NumericUpDown m_numericupdownRed;
        private NumericUpDown m_numericupdownGreen;
        private NumericUpDown m_numericupdownBlue;
        private NumericUpDown m_numericupdownBrightness;
        private FlowLayoutPanel m_flowlayoutpanelQuickPickColor;
        private PictureBox m_pictureboxBrightnessPalette;
        private PictureBox m_pictureboxBrightnessLocation;
        private DriverLabel m_driverlabelRed;
        private DriverLabel m_driverlabelGreen;
        private DriverLabel m_driverlabelBlue;
        private DriverLabel m_driverlabelColor;
        private DriverGroupBox m_drivergroupboxBrightness;

        /// <summary>
        /// Preset swatch button: flat, with a black 1-pixel border. Its hover and press colors
        /// equal the swatch so it never changes tint, and focus cues are off while it is flat.
        /// </summary>
        class QuickPickButton : Button
        {
            public QuickPickButton(Color a_color, EventHandler a_eventhandler)
            {
                BackColor = a_color;
                if (a_eventhandler != null)
                {
                    Click += a_eventhandler;
                }
                FlatStyle = FlatStyle.Flat;
                FlatAppearance.BorderColor = Color.Black;
                FlatAppearance.BorderSize = 1;
                FlatAppearance.MouseOverBackColor = a_color;
                FlatAppearance.MouseDownBackColor = a_color;
                Margin = new Padding(4);
                Name = this.BackColor.Name;
                Size = new Size(20, 20);
                TabStop = true;
            }
            /// <summary>
            /// The swatch color is stored as BackColor.
            /// </summary>
            public Color UserColor()
            {
                return BackColor;
            }
            protected override bool ShowFocusCues
            {
                get
                {
                    return FlatStyle != FlatStyle.Flat;
                }
            }
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.m_pictureBoxPalette = new System.Windows.Forms.PictureBox();
            this.m_panelColor = new System.Windows.Forms.Panel();
            this.m_driverbuttonOk = new Velneto.LorsaTix.UI.DriverForms.DriverButton();
            this.m_driverbuttonCancel = new Velneto.LorsaTix.UI.DriverForms.DriverButton();
            this.m_numericupdownRed = new System.Windows.Forms.NumericUpDown();
            this.m_numericupdownGreen = new System.Windows.Forms.NumericUpDown();
            this.m_numericupdownBlue = new System.Windows.Forms.NumericUpDown();
            this.m_numericupdownBrightness = new System.Windows.Forms.NumericUpDown();
            this.m_flowlayoutpanelQuickPickColor = new System.Windows.Forms.FlowLayoutPanel();
            this.m_pictureboxBrightnessPalette = new System.Windows.Forms.PictureBox();
            this.m_pictureboxBrightnessLocation = new System.Windows.Forms.PictureBox();
            this.m_driverlabelRed = new Velneto.LorsaTix.UI.DriverForms.DriverLabel();
            this.m_driverlabelGreen = new Velneto.LorsaTix.UI.DriverForms.DriverLabel();
            this.m_driverlabelBlue = new Velneto.LorsaTix.UI.DriverForms.DriverLabel();
            this.m_driverlabelColor = new Velneto.LorsaTix.UI.DriverForms.DriverLabel();
            this.m_drivergroupboxBrightness = new Velneto.LorsaTix.UI.DriverForms.DriverGroupBox();
            ((System.ComponentModel.ISupportInitialize)(this.m_pictureBoxPalette)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_numericupdownRed)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_numericupdownGreen)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_numericupdownBlue)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_numericupdownBrightness)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_pictureboxBrightnessPalette)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_pictureboxBrightnessLocation)).BeginInit();
            this.m_drivergroupboxBrightness.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_pictureBoxPalette
            // 
            this.m_pictureBoxPalette.Location = new System.Drawing.Point(188, 8);
            this.m_pictureBoxPalette.Name = "m_pictureBoxPalette";
            this.m_pictureBoxPalette.Size = new System.Drawing.Size(200, 200);
            this.m_pictureBoxPalette.TabIndex = 1;
            this.m_pictureBoxPalette.TabStop = false;
            // 
            // m_panelColor
            // 
            this.m_panelColor.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.m_panelColor.Location = new System.Drawing.Point(8, 256);
            this.m_panelColor.Name = "m_panelColor";
            this.m_panelColor.Size = new System.Drawing.Size(64, 64);
            this.m_panelColor.TabIndex = 8;
            // 
            // m_driverbuttonOk
            // 
            this.m_driverbuttonOk.Access = null;
            this.m_driverbuttonOk.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.m_driverbuttonOk.HideIfDisabled = false;
            this.m_driverbuttonOk.HideIfProtectedMode = false;
            this.m_driverbuttonOk.LabelName = "button_ok";
            this.m_driverbuttonOk.Location = new System.Drawing.Point(214, 299);
            this.m_driverbuttonOk.Name = "m_driverbuttonOk";
            this.m_driverbuttonOk.SettingName = null;
            this.m_driverbuttonOk.Size = new System.Drawing.Size(84, 23);
            this.m_driverbuttonOk.TabIndex = 11;
            this.m_driverbuttonOk.Text = "ok";
            this.m_driverbuttonOk.ToolTipName = null;
            this.m_driverbuttonOk.UseVisualStyleBackColor = true;
            // 
            // m_driverbuttonCancel
            // 
            this.m_driverbuttonCancel.Access = null;
            this.m_driverbuttonCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.m_driverbuttonCancel.HideIfDisabled = false;
            this.m_driverbuttonCancel.HideIfProtectedMode = false;
            this.m_driverbuttonCancel.LabelName = "button_cancel";
            this.m_driverbuttonCancel.Location = new System.Drawing.Point(304, 299);
            this.m_driverbuttonCancel.Name = "m_driverbuttonCancel";
            this.m_driverbuttonCancel.SettingName = null;
            this.m_driverbuttonCancel.Size = new System.Drawing.Size(84, 23);
            this.m_driverbuttonCancel.TabIndex = 12;
            this.m_driverbuttonCancel.Text = "cancel";
            this.m_driverbuttonCancel.ToolTipName = null;
            this.m_driverbuttonCancel.UseVisualStyleBackColor = true;
            // 
            // m_numericupdownRed
            // 
            this.m_numericupdownRed.Location = new System.Drawing.Point(85, 136);
            this.m_numericupdownRed.Maximum = new decimal(new int[] {
            255,
            0,
            0,
            0});
            this.m_numericupdownRed.Name = "m_numericupdownRed";
            this.m_numericupdownRed.Size = new System.Drawing.Size(51, 20);
            this.m_numericupdownRed.TabIndex = 2;
            this.m_numericupdownRed.ValueChanged += new System.EventHandler(this.m_numericupdownRed_ValueChanged);
            // 
            // m_numericupdownGreen
            // 
            this.m_numericupdownGreen.Location = new System.Drawing.Point(85, 162);
            this.m_numericupdownGreen.Maximum = new decimal(new int[] {
            255,
            0,
            0,
            0});
            this.m_numericupdownGreen.Name = "m_numericupdownGreen";
            this.m_numericupdownGreen.Size = new System.Drawing.Size(51, 20);
            this.m_numericupdownGreen.TabIndex = 4;
            this.m_numericupdownGreen.ValueChanged += new System.EventHandler(this.m_numericupdownGreen_ValueChanged);
            // 
            // m_numericupdownBlue
            // 
            this.m_numericupdownBlue.Location = new System.Drawing.Point(85, 188);
            this.m_numericupdownBlue.Maximum = new decimal(new int[] {
            255,
            0,
            0,
            0});
            this.m_numericupdownBlue.Name = "m_numericupdownBlue";
            this.m_numericupdownBlue.Size = new System.Drawing.Size(51, 20);
            this.m_numericupdownBlue.TabIndex = 6;
            this.m_numericupdownBlue.ValueChanged += new System.EventHandler(this.m_numericupdownBlue_ValueChanged);
            // 
            // m_numericupdownBrightness
            // 
            this.m_numericupdownBrightness.Location = new System.Drawing.Point(150, 20);
            this.m_numericupdownBrightness.Name = "m_numericupdownBrightness";
            this.m_numericupdownBrightness.Size = new System.Drawing.Size(46, 20);
            this.m_numericupdownBrightness.TabIndex = 2;
            this.m_numericupdownBrightness.Value = new decimal(new int[] {
            100,
            0,
            0,
            0});
            this.m_numericupdownBrightness.ValueChanged += new System.EventHandler(this.m_numericupdownBrightness_ValueChanged);
            // 
            // m_flowlayoutpanelQuickPickColor
            // 
            this.m_flowlayoutpanelQuickPickColor.Location = new System.Drawing.Point(8, 8);
            this.m_flowlayoutpanelQuickPickColor.Name = "m_flowlayoutpanelQuickPickColor";
            this.m_flowlayoutpanelQuickPickColor.Size = new System.Drawing.Size(168, 112);
            this.m_flowlayoutpanelQuickPickColor.TabIndex = 0;
            // 
            // m_pictureboxBrightnessPalette
            // 
            this.m_pictureboxBrightnessPalette.Location = new System.Drawing.Point(14, 24);
            this.m_pictureboxBrightnessPalette.Name = "m_pictureboxBrightnessPalette";
            this.m_pictureboxBrightnessPalette.Size = new System.Drawing.Size(118, 10);
            this.m_pictureboxBrightnessPalette.TabIndex = 12;
            this.m_pictureboxBrightnessPalette.TabStop = false;
            // 
            // m_pictureboxBrightnessLocation
            // 
            this.m_pictureboxBrightnessLocation.Location = new System.Drawing.Point(4, 36);
            this.m_pictureboxBrightnessLocation.Name = "m_pictureboxBrightnessLocation";
            this.m_pictureboxBrightnessLocation.Size = new System.Drawing.Size(138, 10);
            this.m_pictureboxBrightnessLocation.TabIndex = 13;
            this.m_pictureboxBrightnessLocation.TabStop = false;
            // 
            // m_driverlabelRed
            // 
            this.m_driverlabelRed.Access = null;
            this.m_driverlabelRed.AutoSize = true;
            this.m_driverlabelRed.HideIfDisabled = false;
            this.m_driverlabelRed.HideIfProtectedMode = false;
            this.m_driverlabelRed.LabelName = "colorpicker_red";
            this.m_driverlabelRed.Location = new System.Drawing.Point(8, 138);
            this.m_driverlabelRed.Name = "m_driverlabelRed";
            this.m_driverlabelRed.SettingName = "";
            this.m_driverlabelRed.Size = new System.Drawing.Size(25, 13);
            this.m_driverlabelRed.TabIndex = 1;
            this.m_driverlabelRed.Text = "red:";
            // 
            // m_driverlabelGreen
            // 
            this.m_driverlabelGreen.Access = null;
            this.m_driverlabelGreen.AutoSize = true;
            this.m_driverlabelGreen.HideIfDisabled = false;
            this.m_driverlabelGreen.HideIfProtectedMode = false;
            this.m_driverlabelGreen.LabelName = "colorpicker_green";
            this.m_driverlabelGreen.Location = new System.Drawing.Point(8, 164);
            this.m_driverlabelGreen.Name = "m_driverlabelGreen";
            this.m_driverlabelGreen.SettingName = null;
            this.m_driverlabelGreen.Size = new System.Drawing.Size(37, 13);
            this.m_driverlabelGreen.TabIndex = 3;
            this.m_driverlabelGreen.Text = "green:";
            // 
            // m_driverlabelBlue
            // 
            this.m_driverlabelBlue.Access = null;
            this.m_driverlabelBlue.AutoSize = true;
            this.m_driverlabelBlue.HideIfDisabled = false;
            this.m_driverlabelBlue.HideIfProtectedMode = false;
            this.m_driverlabelBlue.LabelName = "colorpicker_blue";
            this.m_driverlabelBlue.Location = new System.Drawing.Point(8, 190);
            this.m_driverlabelBlue.Name = "m_driverlabelBlue";
            this.m_driverlabelBlue.SettingName = null;
            this.m_driverlabelBlue.Size = new System.Drawing.Size(30, 13);
            this.m_driverlabelBlue.TabIndex = 5;
            this.m_driverlabelBlue.Text = "blue:";
            // 
            // m_driverlabelColor
            // 
            this.m_driverlabelColor.Access = null;
            this.m_driverlabelColor.AutoSize = true;
            this.m_driverlabelColor.HideIfDisabled = false;
            this.m_driverlabelColor.HideIfProtectedMode = false;
            this.m_driverlabelColor.LabelName = "colorpicker_color";
            this.m_driverlabelColor.Location = new System.Drawing.Point(8, 240);
            this.m_driverlabelColor.Name = "m_driverlabelColor";
            this.m_driverlabelColor.SettingName = null;
            this.m_driverlabelColor.Size = new System.Drawing.Size(33, 13);
            this.m_driverlabelColor.TabIndex = 7;
            this.m_driverlabelColor.Text = "color:";
            // 
            // m_drivergroupboxBrightness
            // 
            this.m_drivergroupboxBrightness.Access = null;
            this.m_drivergroupboxBrightness.Controls.Add(this.m_pictureboxBrightnessPalette);
            this.m_drivergroupboxBrightness.Controls.Add(this.m_numericupdownBrightness);
            this.m_drivergroupboxBrightness.Controls.Add(this.m_pictureboxBrightnessLocation);
            this.m_drivergroupboxBrightness.HideIfDisabled = false;
            this.m_drivergroupboxBrightness.HideIfProtectedMode = false;
            this.m_drivergroupboxBrightness.IsRtl = false;
            this.m_drivergroupboxBrightness.KdsGroupbox = null;
            this.m_drivergroupboxBrightness.KdsPanel = null;
            this.m_drivergroupboxBrightness.KdsPanelGroupOverrideHiding = false;
            this.m_drivergroupboxBrightness.LabelName = "colorpicker_brightness";
            this.m_drivergroupboxBrightness.Location = new System.Drawing.Point(188, 212);
            this.m_drivergroupboxBrightness.Name = "m_drivergroupboxBrightness";
            this.m_drivergroupboxBrightness.SettingName = null;
            this.m_drivergroupboxBrightness.Size = new System.Drawing.Size(200, 54);
            this.m_drivergroupboxBrightness.TabIndex = 10;
            this.m_drivergroupboxBrightness.TabStop = false;
            this.m_drivergroupboxBrightness.Text = "brightness";
            // 
            // ColorPickerForm
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.CancelButton = this.m_driverbuttonCancel;
            this.ClientSize = new System.Drawing.Size(396, 329);
            this.Controls.Add(this.m_drivergroupboxBrightness);
            this.Controls.Add(this.m_driverlabelColor);
            this.Controls.Add(this.m_driverlabelBlue);
            this.Controls.Add(this.m_driverlabelGreen);
            this.Controls.Add(this.m_driverlabelRed);
            this.Controls.Add(this.m_flowlayoutpanelQuickPickColor);
            this.Controls.Add(this.m_numericupdownBlue);
            this.Controls.Add(this.m_numericupdownGreen);
            this.Controls.Add(this.m_numericupdownRed);
            this.Controls.Add(this.m_driverbuttonCancel);
            this.Controls.Add(this.m_driverbuttonOk);
            this.Controls.Add(this.m_panelColor);
            this.Controls.Add(this.m_pictureBoxPalette);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.LabelName = "colorpicker_title";
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ColorPickerForm";
            this.ShowIcon = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "color";
            ((System.ComponentModel.ISupportInitialize)(this.m_pictureBoxPalette)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_numericupdownRed)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_numericupdownGreen)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_numericupdownBlue)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_numericupdownBrightness)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_pictureboxBrightnessPalette)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_pictureboxBrightnessLocation)).EndInit();
            this.m_drivergroupboxBrightness.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // After the base dispose, releases the bitmaps this form created or loaded, including
            // the current brightness marker image, which no field holds.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
            if (disposing)
            {
                if (m_bitmapPaletteAndSelection != null) m_bitmapPaletteAndSelection.Dispose();
                if (m_bitmapPalette != null) m_bitmapPalette.Dispose();
                if (m_bitmapBrightness != null) m_bitmapBrightness.Dispose();
                if (m_bitmapSelectionTop != null) m_bitmapSelectionTop.Dispose();
                if (m_bitmapSelectionBottom != null) m_bitmapSelectionBottom.Dispose();
                if (m_bitmapBrightnessSelection != null) m_bitmapBrightnessSelection.Dispose();
                if (m_pictureboxBrightnessLocation.Image != null) m_pictureboxBrightnessLocation.Image.Dispose();
            }
        }

        /// <summary>
        /// Tells SetColorFrom which payload type to expect.
        /// </summary>
        private enum ColorFrom
        {
            RGB,
            Point,
            Brightness
        }

        /// <summary>
        /// Current color; Empty makes CalcColorLocation report no marker.
        /// </summary>
        private Color m_color = Color.Empty;
        /// <summary>
        /// HSV of m_color, each a 0..1 fraction as the palette math uses them; hue 0 and hue 1 both
        /// fall on red in the palette.
        /// </summary>
        private float m_fHue = 1;
        private float m_fSaturation = 1;
        private float m_fValue = 1;
        /// <summary>
        /// The plain palette, which is never drawn on after CreatePalette, only copied or shown.
        /// </summary>
        private Bitmap m_bitmapPalette;
        /// <summary>
        /// Palette copy carrying the marker, shown in the picture box and replaced on every change.
        /// </summary>
        private Bitmap m_bitmapPaletteAndSelection;
        private Bitmap m_bitmapSelectionTop;
        private Bitmap m_bitmapSelectionBottom;
        private Bitmap m_bitmapBrightness;
        private Bitmap m_bitmapBrightnessSelection;
        /// <summary>
        /// Initialize overwrites this, so the default applies only to the parameterless instance.
        /// </summary>
        private bool m_blShowBrightness = true;

        /// <summary>
        /// 24 presets: six hues each at 255, 192 and 128, then five greys and one more color. With
        /// 20-pixel buttons and 4-pixel margins each swatch takes 28 pixels, so six span the
        /// panel's 168-pixel width and four rows fill its 112-pixel height.
        /// </summary>
        private Color[] m_colorsQuickPick = new Color[] {
            Color.FromArgb(255, 0, 0),
            Color.FromArgb(255, 255, 0),
            Color.FromArgb(0, 255, 0),
            Color.FromArgb(0, 255, 255),
            Color.FromArgb(0, 0, 255),
            Color.FromArgb(255, 0, 255),

            Color.FromArgb(192, 0, 0),
            Color.FromArgb(192, 192, 0),
            Color.FromArgb(0, 192, 0),
            Color.FromArgb(0, 192, 192),
            Color.FromArgb(0, 0, 192),
            Color.FromArgb(192, 0, 192),

            Color.FromArgb(128, 0, 0),
            Color.FromArgb(128, 128, 0),
            Color.FromArgb(0, 128, 0),
            Color.FromArgb(0, 128, 128),
            Color.FromArgb(0, 0, 128),
            Color.FromArgb(128, 0, 128),

            Color.FromArgb(0, 0, 0),
            Color.FromArgb(64, 64, 64),
            Color.FromArgb(128, 128, 128),
            Color.FromArgb(192, 192, 192),
            Color.FromArgb(255, 255, 255),

            Color.FromArgb(63, 176, 178)};
    }
}
