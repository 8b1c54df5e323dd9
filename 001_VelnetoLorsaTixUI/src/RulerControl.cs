using System;
using System.Drawing;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Unit = Velneto.LorsaTix.OS.Units.Unit;

namespace Velneto.LorsaTix.UI
{
    /// <summary>
    /// The ruler beside the preview: a numbered mark every MajorInterval units, Divisions smaller
    /// marks between them (the middle one longer), in the preview's unit and zoom.  ZoomFactor is
    /// screen pixels per 1/1200 inch, Resolution the dots per inch of a pixel unit, StartValue the
    /// unit value at the ruler's start.  With MouseTrackingOn the mouse position over TrackRegion
    /// (screen coordinates) is marked on the ruler.
    /// </summary>
    [ComVisible(true)]
    public class RulerControl : Control, IMessageFilter
    {
        public enum RulerAlignment { BottomOrRight }
        public enum RulerOrientation { Horizontal, Vertical }

        private const int WM_MOUSEMOVE = 0x0200;

        private Border3DStyle m_border3dstyle = Border3DStyle.Flat;
        private bool m_blMouseTrackingOn;
        private int m_iTrack = -1;

        public RulerControl()
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw | ControlStyles.UserPaint, true);
            Alignment = RulerAlignment.BottomOrRight;
            BackColorDisabled = SystemColors.Control;
            ForeColorDisabled = SystemColors.GrayText;
            DivisionMarkFactor = 5;
            MiddleMarkFactor = 3;
            Divisions = 10;
            MajorInterval = 1;
            Resolution = 100;
            ZoomFactor = 0.1;
            Unit = Unit.Inches;
        }

        public RulerAlignment Alignment { get; set; }
        public RulerOrientation Orientation { get; set; }
        public Color BackColorDisabled { get; set; }
        public Color ForeColorDisabled { get; set; }
        public Border3DStyle BorderStyle { get { return m_border3dstyle; } set { m_border3dstyle = value; Invalidate(); } }
        public int DivisionMarkFactor { get; set; }
        public int MiddleMarkFactor { get; set; }
        public int Divisions { get; set; }
        public int MajorInterval { get; set; }
        public int Resolution { get; set; }
        public double StartValue { get; set; }
        public Rectangle TrackRegion { get; set; }
        public Unit Unit { get; set; }
        public bool VerticalNumbers { get; set; }
        public double ZoomFactor { get; set; }

        public bool MouseTrackingOn
        {
            get { return m_blMouseTrackingOn; }
            set
            {
                if (value != m_blMouseTrackingOn)
                {
                    m_blMouseTrackingOn = value;
                    if (value) Application.AddMessageFilter(this); else Application.RemoveMessageFilter(this);
                }
            }
        }

        /// <summary>
        /// Screen pixels per unit of the ruler.
        /// </summary>
        private double PixelsPerUnit
        {
            get { return ZoomFactor * Velneto.LorsaTix.OS.Units.Convert(Unit, Unit.TwelveHundredthsOfAnInch, 1, Resolution); }
        }

        public bool PreFilterMessage(ref Message m)
        {
            if ((m.Msg == WM_MOUSEMOVE) && IsHandleCreated && Visible)
            {
                Point point = Control.MousePosition;
                Point pointOrigin = PointToScreen(Point.Empty);
                int iTrack = TrackRegion.Contains(point) ? ((Orientation == RulerOrientation.Horizontal) ? point.X - pointOrigin.X : point.Y - pointOrigin.Y) : -1;
                if (iTrack != m_iTrack)
                {
                    m_iTrack = iTrack;
                    Invalidate();
                }
            }
            return false;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics graphics = e.Graphics;
            Color colorFore = Enabled ? ForeColor : ForeColorDisabled;
            graphics.Clear(Enabled ? BackColor : BackColorDisabled);
            bool blHorizontal = (Orientation == RulerOrientation.Horizontal);
            int iLength = blHorizontal ? Width : Height;
            int iDepth = blHorizontal ? Height : Width;
            double dPixelsPerMajor = PixelsPerUnit * MajorInterval;
            if ((dPixelsPerMajor > 1) && (Divisions > 0) && (MajorInterval > 0))
            {
                using (Pen pen = new Pen(colorFore))
                using (Brush brush = new SolidBrush(colorFore))
                {
                    int iFirst = (int)Math.Floor(StartValue / MajorInterval);
                    for (int iMajor = iFirst; ; iMajor++)
                    {
                        double dPos = (iMajor * MajorInterval - StartValue) * PixelsPerUnit;
                        if (dPos > iLength)
                        {
                            break;
                        }
                        Mark(graphics, pen, blHorizontal, (int)dPos, iDepth, iDepth);
                        DrawNumber(graphics, brush, blHorizontal, (int)dPos, iMajor * MajorInterval);
                        for (int iDivision = 1; iDivision < Divisions; iDivision++)
                        {
                            bool blMiddle = ((Divisions % 2) == 0) && (iDivision == Divisions / 2);
                            int iMark = iDepth / Math.Max(1, blMiddle ? MiddleMarkFactor : DivisionMarkFactor);
                            Mark(graphics, pen, blHorizontal, (int)(dPos + iDivision * dPixelsPerMajor / Divisions), iMark, iDepth);
                        }
                    }
                    if (m_blMouseTrackingOn && (m_iTrack >= 0))
                    {
                        Mark(graphics, pen, blHorizontal, m_iTrack, iDepth, iDepth);
                    }
                }
            }
            ControlPaint.DrawBorder3D(graphics, ClientRectangle, m_border3dstyle);
        }

        private void Mark(Graphics a_graphics, Pen a_pen, bool a_blHorizontal, int a_iPos, int a_iMark, int a_iDepth)
        {
            // BottomOrRight: the marks stand on the side next to the image.
            if (a_blHorizontal)
            {
                a_graphics.DrawLine(a_pen, a_iPos, a_iDepth - a_iMark, a_iPos, a_iDepth);
            }
            else
            {
                a_graphics.DrawLine(a_pen, a_iDepth - a_iMark, a_iPos, a_iDepth, a_iPos);
            }
        }

        private void DrawNumber(Graphics a_graphics, Brush a_brush, bool a_blHorizontal, int a_iPos, int a_iValue)
        {
            string strNumber = a_iValue.ToString(CultureInfo.InvariantCulture);
            if (a_blHorizontal)
            {
                a_graphics.DrawString(strNumber, Font, a_brush, a_iPos + 1, 0);
            }
            else if (VerticalNumbers)
            {
                System.Drawing.Drawing2D.GraphicsState graphicsstate = a_graphics.Save();
                a_graphics.TranslateTransform(0, a_iPos + 1);
                a_graphics.RotateTransform(90);
                a_graphics.DrawString(strNumber, Font, a_brush, 0, -Width);
                a_graphics.Restore(graphicsstate);
            }
            else
            {
                a_graphics.DrawString(strNumber, Font, a_brush, 0, a_iPos + 1);
            }
        }

        protected override void Dispose(bool disposing)
        {
            MouseTrackingOn = false;
            base.Dispose(disposing);
        }
    }
}
