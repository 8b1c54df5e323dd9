using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Reflection;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace Velneto.LorsaTix.UI
{
  /// <summary>
  /// A frame selection.
  /// </summary>
  [ComVisible(true)]
  public class SelectionFrame : IDisposable
  {
    #region  Enumerated Types

    /// <summary>
    /// Frame change modes.
    /// </summary>
    public enum ChangeMode
    {
      None,
      Frame,
      TopLeft,                  // Resizing...
      Top,
      TopRight,
      Right,
      BottomRight,
      Bottom,
      BottomLeft,
      Left,
      Move,
      Rotate,
      All,
      Finished
    }

    #endregion  Enumerated Types

    #region  Static Class Members

    /// <summary>
    /// Default grip fill color.
    /// </summary>
    public static readonly Color DEFAULT_COLOR_GRIPSIZE = Color.White;

    /// <summary>
    /// Default rotate grip fill color.
    /// </summary>
    public static readonly Color DEFAULT_COLOR_GRIPROTATE = Color.LightGreen;

    /// <summary>
    /// Default grip outline color.
    /// </summary>
    public static readonly Color DEFAULT_COLOR_GRIPSIZEOUTLINE = DEFAULT_COLOR_GRIPSIZE;

    /// <summary>
    /// Default rotate grip outline color.
    /// </summary>
    public static readonly Color DEFAULT_COLOR_GRIPROTATEOUTLINE = DEFAULT_COLOR_GRIPROTATE;

    /// <summary>
    /// Default border color.
    /// </summary>
    public static readonly Color DEFAULT_COLOR_BORDER = Color.Black;

    /// <summary>
    /// Default grip size.
    /// </summary>
    public static readonly int DEFAULT_GRIP_SIZE = 8;

    /// <summary>
    /// Rotating cursor embedded resource from the assembly.
    /// </summary>
    private static readonly Cursor CursorRotate =
      new Cursor(Assembly.GetExecutingAssembly().GetManifestResourceStream(typeof(SelectionFrame), "rotate.cur"));

    #endregion  Static Class Members

    #region  Fields

    /// <summary>
    /// Event to notify listening applications that a change has occurred.
    /// </summary>
    [Description("This event will be raised when the selection has changed.")]
    public event SelectionChangedEventHandler SelectionChanged;

    private string m_strId;

    private Control m_controlParent;
    private GraphicsPath m_graphicspath;
    private bool m_blFlipable;

    private ChangeMode m_changemodeMouse;
    private Rectangle m_rectangleMouseDown;
    private Point m_pointMouseDown;
    private float m_fAngleMouseDownGrip;             // Mouse down rotate grip angle.

    // Variables in unscaled (true image size) space
    private Rectangle m_rectangleUnscaled = Rectangle.Empty;

    /// <summary>
    /// Current angle in ten-thousandths of a degree (to account for rounding errors).
    /// </summary>
    private int m_iAngle;

    private int m_iMinHeightUnscaled;
    private int m_iMinWidthUnscaled;

    private int m_iMaxHeightUnscaled;
    private int m_iMaxWidthUnscaled;

    // Variables in scaled (zoomed / shrunk on display) space
    private float m_fAngleDegrees;

    private Rectangle m_rectFrameBounds = Rectangle.Empty;
    private Rectangle m_rectFrameAndGripBounds = Rectangle.Empty;

    private Point m_pointGripTopLeft;
    private Point m_pointGripTop;
    private Point m_pointGripTopRight;
    private Point m_pointGripRight;
    private Point m_pointGripBottomRight;
    private Point m_pointGripBottom;
    private Point m_pointGripBottomLeft;
    private Point m_pointGripLeft;
    private Point m_pointGripRotate;
    private const float m_fRotateAngleOffset = 45F;

    #endregion  Fields

    #region  Constructors

    /// <summary>
    /// Constructor.
    /// </summary>
    public SelectionFrame()
    {
    }

    /// <summary>
    /// Constructor that takes initial frame information.
    /// </summary>
    /// <param name="a_controlParent">Parent container control.</param>
    /// <param name="a_strId">Selection frame ID.</param>
    /// <param name="a_rectangle">Rectangle information for the frame.</param>
    /// <param name="a_iAngle">Angle of rotation in ten-thousandths of a degree.</param>
    public SelectionFrame(Control a_controlParent, string a_strId, Rectangle a_rectangle, int a_iAngle)
    {
      Parent = a_controlParent;
      m_strId = a_strId;
      SetFrame(a_rectangle, a_iAngle);
    }

    #endregion  Constructors

    #region  Public Class Methods

    /// <summary>
    /// Center frame (horizonally).
    /// </summary>
    public void Center()
    {
      if (m_iMaxWidthUnscaled == 0)
      {
        return;
      } // if

      Rectangle rectangle = GetScaledRotatedFrameRect(m_rectangleUnscaled, AngleDegrees);

      // X is chosen so the rotated frame's bounding box sits in the middle of MaxWidth. The offset
      // between the stored X and the box's left edge, in image units, is added back, and the
      // result is truncated to FrameStep.
      int iX = (m_iMaxWidthUnscaled - (int)(rectangle.Width / m_fScale)) / 2;
      iX += m_rectangleUnscaled.X - (int)(rectangle.X / m_fScale);
      iX = ForceStep(iX, m_iStepUnscaled);
      // A negative X means the frame is wider than the space, so it is left in place.
      if (iX < 0)
      {
        return;
      } // if

      if (iX == m_rectangleUnscaled.X)
      {
        return;
      } // if

      m_rectangleUnscaled = new Rectangle(iX, m_rectangleUnscaled.Y, m_rectangleUnscaled.Width, m_rectangleUnscaled.Height);
      UpdateScaledFrame(ChangeMode.Move, true);
    }

    /// <summary>
    /// Set the cursor based upon a given point.
    /// </summary>
    /// <param name="a_point">Mouse point.</param>
    /// <param name="a_cursor">Return cursor.</param>
    /// <returns>True if cursor needs to change, false if no cursor change necessary.</returns>
    public bool GetCursor(Point a_point, ref Cursor a_cursor)
    {
      ChangeMode changemode = ChangeMode.None;

      return (HitTest(a_point, ref a_cursor, ref changemode));
    }

    /// <summary>
    /// Refresh the frame and grips.
    /// </summary>
    public void Refresh()
    {
      if (Parent != null)
      {
        Parent.Invalidate(m_rectFrameAndGripBounds);
        Parent.Update();
      } // if
    }

    /// <summary>
    /// Rotate frame (positive) 90 degrees.
    /// </summary>
    public void Rotate()
    {
      if (!IsFlipable)
      {
        return;
      } // if

      // Width and height are swapped around the same top-left corner; the angle does not change.
      m_rectangleUnscaled = new Rectangle(m_rectangleUnscaled.X, m_rectangleUnscaled.Y, m_rectangleUnscaled.Height, m_rectangleUnscaled.Width);

      UpdateScaledFrame(ChangeMode.BottomRight, true);
    }

    /// <summary>
    /// Notify that the user changed the frame.
    /// </summary>
    public void SelectFrame()
    {
      NotifyChanged(ChangeMode.All, true);
    }

    /// <summary>
    /// Set frame information.
    /// </summary>
    /// <param name="a_rectangle">Rectangle of frame (unscaled).</param>
    /// <param name="a_iAngle">Frame angle in ten-thousandths of a degree.</param>
    public void SetFrame(Rectangle a_rectangle, int a_iAngle)
    {
      m_rectangleUnscaled = a_rectangle;
      Angle10000Degrees = a_iAngle;

      UpdateScaledFrame(ChangeMode.All, false);
    }

    /// <summary>
    /// Handle a mouse down event of the parent control.
    /// </summary>
    /// <param name="a_mouseeventargs">Mouse event arguments.</param>
    /// <returns>True if the frame or one of its grips was hit, false if not.</returns>
    public bool OnMouseDown(MouseEventArgs a_mouseeventargs)
    {
      Cursor cursor = null;
      ChangeMode changemode = ChangeMode.None;

      if (a_mouseeventargs == null || (a_mouseeventargs.Button & MouseButtons.Left) != MouseButtons.Left)
      {
        return false;
      } // if

      Point point = new Point(a_mouseeventargs.X, a_mouseeventargs.Y);
      if (!HitTest(point, ref cursor, ref changemode))
      {
        return false;
      } // if

      m_pointMouseDown = a_mouseeventargs.Location;
      m_rectangleMouseDown = m_rectangleUnscaled;
      // Stores the rotate grip's angle around the pivot minus the frame angle, so later drags
      // measure the change against it and the frame does not jump when the drag starts.
      m_fAngleMouseDownGrip = GetPivotAngle(m_rectangleGripRotate.Location) - AngleDegrees;
      m_changemodeMouse = changemode;
      return true;
    }

    /// <summary>
    /// Handle a mouse move event of the parent control.
    /// </summary>
    /// <param name="a_mouseeventargs">Mouse event arguments.</param>
    public void OnMouseMove(MouseEventArgs a_mouseeventargs)
    {
      if (m_graphicspath == null || a_mouseeventargs == null)
      {
        return;
      } // if

      if ((a_mouseeventargs.Button & MouseButtons.Left) != MouseButtons.Left)
      {
        return;
      } // if

      if (m_changemodeMouse == ChangeMode.None)
      {
        return;
      } // if

      Point pointMouse = a_mouseeventargs.Location;
      Point pointMouseDown = m_pointMouseDown;
      // Move and Rotate work in screen axes; edge drags are rotated back into the frame's own axes
      // so a delta runs along the width and height.
      if (m_changemodeMouse != ChangeMode.Move && m_changemodeMouse != ChangeMode.Rotate)
      {
        pointMouse = GetPointUnrotated(pointMouse);
        pointMouseDown = GetPointUnrotated(pointMouseDown);
      } // if

      int iDeltaX = pointMouse.X - pointMouseDown.X;
      int iDeltaY = pointMouse.Y - pointMouseDown.Y;
      // Deltas are turned from view pixels into image pixels and then rounded to the nearest
      // FrameStep. With a scale of 0.5 and a step of 4, a 7-pixel drag gives 14, then (14 + 2) / 4
      // * 4 = 16. A step of zero would divide by zero.
      iDeltaX = (int)(iDeltaX / m_fScale);
      iDeltaY = (int)(iDeltaY / m_fScale);
      iDeltaX = (iDeltaX + m_iStepUnscaled / 2) / m_iStepUnscaled * m_iStepUnscaled;
      iDeltaY = (iDeltaY + m_iStepUnscaled / 2) / m_iStepUnscaled * m_iStepUnscaled;

      bool blChanged = false;
      // Every move starts again from the rectangle saved at mouse down, with the total delta, so
      // rounding does not build up over many move events.
      Rectangle rectangle = m_rectangleMouseDown;
      switch (m_changemodeMouse)
      {
        case ChangeMode.Move:
          blChanged |= AdjustLocation(ref rectangle, iDeltaX, iDeltaY);
          break;

        // The top edge is adjusted before the left one, and each sees the rectangle the other has
        // already clamped.
        case ChangeMode.TopLeft:
          blChanged |= AdjustTopEdge(ref rectangle, iDeltaY);
          blChanged |= AdjustLeftEdge(ref rectangle, iDeltaX);
          break;

        case ChangeMode.Top:
          blChanged |= AdjustTopEdge(ref rectangle, iDeltaY);
          break;

        case ChangeMode.TopRight:
          blChanged |= AdjustTopEdge(ref rectangle, iDeltaY);
          blChanged |= AdjustRightEdge(ref rectangle, iDeltaX);
          break;

        case ChangeMode.Right:
          blChanged |= AdjustRightEdge(ref rectangle, iDeltaX);
          break;

        case ChangeMode.BottomRight:
          blChanged |= AdjustBottomEdge(ref rectangle, iDeltaY);
          blChanged |= AdjustRightEdge(ref rectangle, iDeltaX);
          break;

        case ChangeMode.Bottom:
          blChanged |= AdjustBottomEdge(ref rectangle, iDeltaY);
          break;

        case ChangeMode.BottomLeft:
          blChanged |= AdjustBottomEdge(ref rectangle, iDeltaY);
          blChanged |= AdjustLeftEdge(ref rectangle, iDeltaX);
          break;

        case ChangeMode.Left:
          blChanged |= AdjustLeftEdge(ref rectangle, iDeltaX);
          break;

        // Rotation changes the angle and redraws inside AdjustAngle, so blChanged stays false
        // here.
        case ChangeMode.Rotate:
          AdjustAngle(a_mouseeventargs.Location);
          break;

        case ChangeMode.None:
        case ChangeMode.Frame:
          break;
      } // switch

      if (blChanged)
      {
        m_rectangleUnscaled = rectangle;
        // Passing false for the flip check keeps IsFlipable unchanged during a drag; it is worked
        // out again on mouse up.
        UpdateScaledFrame(m_changemodeMouse, true, false);
      } // if
    }

    /// <summary>
    /// Handle a mouse up event of the parent control.
    /// </summary>
    /// <param name="a_mouseeventargs">Mouse event arguments.</param>
    public void OnMouseUp(MouseEventArgs a_mouseeventargs)
    {
      if (m_changemodeMouse == ChangeMode.None)
      {
        return;
      } // if

      // The mode is cleared before updating so that OnPaint draws the full frame and grips again,
      // not the dashed drag outline.
      ChangeMode changemode = m_changemodeMouse;
      m_changemodeMouse = ChangeMode.None;
      // This runs even if nothing changed, so listeners get the final mode once per completed
      // drag.
      UpdateScaledFrame(changemode, true, true);
    }

    /// <summary>
    /// Paint the frame and its grips.
    /// </summary>
    /// <param name="a_painteventargs">Paint event arguments.</param>
    public void OnPaint(PaintEventArgs a_painteventargs)
    {
      if (m_graphicspath == null || a_painteventargs == null)
      {
        return;
      } // if

      Graphics graphics = a_painteventargs.Graphics;

      // While the user is changing the frame, only draw a dashed outline.
      if (m_changemodeMouse != ChangeMode.None)
      {
        using (Pen penDash = new Pen(BorderColor, 1F))
        {
          penDash.DashPattern = m_afDashPattern;
          graphics.DrawPath(penDash, m_graphicspath);
        } // using
        return;
      } // if

      graphics.SmoothingMode = SmoothingMode.AntiAlias;

      using (Pen penBorder = new Pen(BorderColor, 1F))
      {
        graphics.DrawPath(penBorder, m_graphicspath);
        if (m_blAllowRotate && !m_rectangleGripRotate.IsEmpty)
        {
          // The connector line joins the bottom-right grip to the rotate grip; it is drawn only
          // when rotation is allowed and the grip has a size.
          graphics.DrawLine(penBorder, m_pointGripBottomRight, m_pointGripRotate);
        } // if
      } // using

      using (SolidBrush brushGripSize = new SolidBrush(GripSizeColor))
      {
        DrawGripCenter(graphics, brushGripSize, m_rectangleGripTopLeft);
        DrawGripCenter(graphics, brushGripSize, m_rectangleGripTop);
        DrawGripCenter(graphics, brushGripSize, m_rectangleGripTopRight);
        DrawGripCenter(graphics, brushGripSize, m_rectangleGripRight);
        DrawGripCenter(graphics, brushGripSize, m_rectangleGripBottomRight);
        DrawGripCenter(graphics, brushGripSize, m_rectangleGripBottom);
        DrawGripCenter(graphics, brushGripSize, m_rectangleGripBottomLeft);
        DrawGripCenter(graphics, brushGripSize, m_rectangleGripLeft);
      } // using

      if (m_blAllowRotate)
      {
        using (SolidBrush brushGripRotate = new SolidBrush(GripRotateColor))
        {
          DrawGripCenter(graphics, brushGripRotate, m_rectangleGripRotate);
        } // using
      } // if

      if (m_blDrawFrameAroundGrips)
      {
        using (Pen penGripFrame = new Pen(BorderColor, 1F))
        {
          DrawGripFrame(graphics, penGripFrame, m_rectangleGripTopLeft);
          DrawGripFrame(graphics, penGripFrame, m_rectangleGripTop);
          DrawGripFrame(graphics, penGripFrame, m_rectangleGripTopRight);
          DrawGripFrame(graphics, penGripFrame, m_rectangleGripRight);
          DrawGripFrame(graphics, penGripFrame, m_rectangleGripBottomRight);
          DrawGripFrame(graphics, penGripFrame, m_rectangleGripBottom);
          DrawGripFrame(graphics, penGripFrame, m_rectangleGripBottomLeft);
          DrawGripFrame(graphics, penGripFrame, m_rectangleGripLeft);
          if (m_blAllowRotate)
          {
            DrawGripFrame(graphics, penGripFrame, m_rectangleGripRotate);
          } // if
        } // using
      } // if

      using (Pen penGripSizeOutline = new Pen(GripSizeOutlineColor, 1F))
      {
        DrawGripHighlight(graphics, penGripSizeOutline, m_rectangleGripTopLeft);
        DrawGripHighlight(graphics, penGripSizeOutline, m_rectangleGripTop);
        DrawGripHighlight(graphics, penGripSizeOutline, m_rectangleGripTopRight);
        DrawGripHighlight(graphics, penGripSizeOutline, m_rectangleGripRight);
        DrawGripHighlight(graphics, penGripSizeOutline, m_rectangleGripBottomRight);
        DrawGripHighlight(graphics, penGripSizeOutline, m_rectangleGripBottom);
        DrawGripHighlight(graphics, penGripSizeOutline, m_rectangleGripBottomLeft);
        DrawGripHighlight(graphics, penGripSizeOutline, m_rectangleGripLeft);
      } // using

      if (m_blAllowRotate)
      {
        using (Pen penGripRotateOutline = new Pen(GripRotateOutlineColor, 1F))
        {
          DrawGripHighlight(graphics, penGripRotateOutline, m_rectangleGripRotate);
        } // using
      } // if
    }

    #endregion  Public Class Methods

    #region  Protected Class Methods

    /// <summary>
    /// Adjust the angle.
    /// </summary>
    /// <param name="a_pointMouse">Mouse position.</param>
    private void AdjustAngle(Point a_pointMouse)
    {
      float fPivotAngle = GetPivotAngle(a_pointMouse);
      float fDeltaAngle = fPivotAngle - m_fAngleMouseDownGrip;
      // The pivot angle is in degrees; multiplying by m_iAngleFactor (10000) turns it into
      // ten-thousandths. For example, 12.34567 degrees becomes 123456 after truncation.
      fDeltaAngle = fDeltaAngle * m_iAngleFactor;
      int iAngle = (int)Math.Truncate(fDeltaAngle);
      // Rounds to the nearest multiple of m_iAngleStep. With a step of 20, 123456 becomes (123456
      // + 10) / 20 * 20 = 123460. Negative values truncate toward zero, so they do not round
      // symmetrically. A step of zero would divide by zero, so AngleStep must stay positive.
      iAngle = (iAngle + m_iAngleStep / 2) / m_iAngleStep * m_iAngleStep;

      if (Angle10000Degrees == iAngle)
      {
        return;
      } // if

      // The direction decides which way the loop backs off when the rotated frame no longer fits
      // inside the view.
      bool blAngleUp = iAngle > Angle10000Degrees;
      while (true)
      {
        // The first angle that fits, on the way back toward the old angle, is the one kept.
        if (DoesFrameFit(m_rectangleUnscaled, iAngle / (float)m_iAngleFactor))
        {
          break;
        } // if
        else
        {
          // With a zero mouse step the loop could never approach the old angle, so the rotation is
          // dropped rather than looping forever.
          if (m_iAngleStepMouse == 0)
          {
            return;
          } // if

          if (blAngleUp)
          {
            iAngle -= m_iAngleStepMouse;
            // Once backing off reaches the current angle, no nearer angle fits, so the frame keeps
            // its angle.
            if (iAngle <= Angle10000Degrees)
            {
              return;
            } // if
          } // if
          else
          {
            iAngle += m_iAngleStepMouse;
            if (iAngle >= Angle10000Degrees)
            {
              return;
            } // if
          } // else
        } // else
      } // while

      Angle10000Degrees = iAngle;

      UpdateScaledFrame(ChangeMode.Rotate, true, false);
    }

    /// <summary>
    /// Adjust bottom edge of frame.
    /// </summary>
    /// <param name="a_rectUnscaled">Unscaled rectangle frame.</param>
    /// <param name="a_iDeltaH">Height change.</param>
    /// <returns>True if fits, false if does not.</returns>
    private bool AdjustBottomEdge(ref Rectangle a_rectUnscaled, int a_iDeltaH)
    {
      if (a_iDeltaH == 0)
      {
        return false;
      } // if

      Rectangle rectangle = a_rectUnscaled;

      // Shrinking is clamped so the height never drops below the minimum.
      if (a_iDeltaH < 0)
      {
        if (rectangle.Height + a_iDeltaH < m_iMinHeightUnscaled)
        {
          a_iDeltaH = m_iMinHeightUnscaled - rectangle.Height;
        } // if
      } // if

      rectangle.Height += a_iDeltaH;

      // Starting from the requested height, the height shrinks by one step until the frame fits
      // the view. If even the minimum does not fit, the rectangle is left as it was. A step of
      // zero would loop forever here whenever the frame does not fit.
      while (rectangle.Height >= m_iMinHeightUnscaled)
      {
        if (DoesFrameFit(rectangle, AngleDegrees))
        {
          a_rectUnscaled = rectangle;
          return true;
        } // if

        rectangle.Height -= m_iStepUnscaled;
      } // while

      return false;
    }

    /// <summary>
    /// Adjust left edge of frame.
    /// </summary>
    /// <param name="a_rectUnscaled">Unscaled rectangle frame.</param>
    /// <param name="a_iDeltaX">X delta.</param>
    /// <returns>True if fits, false if does not.</returns>
    private bool AdjustLeftEdge(ref Rectangle a_rectUnscaled, int a_iDeltaX)
    {
      double dAngleRads = 0;

      if (a_iDeltaX == 0)
      {
        return false;
      } // if

      Rectangle rectangle = a_rectUnscaled;

      // Moving the left edge to the right shrinks the width, so the shift is capped at width minus
      // the minimum.
      if (a_iDeltaX > 0)
      {
        if (rectangle.Width - a_iDeltaX < m_iMinWidthUnscaled)
        {
          a_iDeltaX = rectangle.Width - m_iMinWidthUnscaled;
        } // if
      } // if

      if (Angle10000Degrees == 0)
      {
        rectangle.X += a_iDeltaX;
        rectangle.Width -= a_iDeltaX;
      } // if
      else
      {
        // When the frame is rotated, the left edge moves along the frame's own X axis. The
        // top-left corner shifts by delta times cos and sin of the angle, each truncated to the
        // step. At 30 degrees with a step of 1, a 10-pixel delta moves the corner by (8, 5).
        dAngleRads = AngleDegrees * Math.PI / 180;

        rectangle.X = a_rectUnscaled.X + ForceStep((int)(a_iDeltaX * Math.Cos(dAngleRads)), m_iStepUnscaled);
        rectangle.Y = a_rectUnscaled.Y + ForceStep((int)(a_iDeltaX * Math.Sin(dAngleRads)), m_iStepUnscaled);
        rectangle.Width = a_rectUnscaled.Width - a_iDeltaX;
      } // else

      while (rectangle.Width >= m_iMinWidthUnscaled)
      {
        if (DoesFrameFit(rectangle, AngleDegrees))
        {
          a_rectUnscaled = rectangle;
          return true;
        } // if

        if (Angle10000Degrees == 0)
        {
          rectangle.X += m_iStepUnscaled;
          rectangle.Width -= m_iStepUnscaled;
        } // if
        else
        {
          // Each retry pulls the left edge inward by one more step along the rotated axis and
          // works out the corner again from the original rectangle.
          a_iDeltaX += m_iStepUnscaled;
          rectangle.X = a_rectUnscaled.X + ForceStep((int)(a_iDeltaX * Math.Cos(dAngleRads)), m_iStepUnscaled);
          rectangle.Y = a_rectUnscaled.Y + ForceStep((int)(a_iDeltaX * Math.Sin(dAngleRads)), m_iStepUnscaled);
          rectangle.Width = a_rectUnscaled.Width - a_iDeltaX;
        } // else
      } // while

      return false;
    }

    /// <summary>
    /// Adjust right edge of frame.
    /// </summary>
    /// <param name="a_rectUnscaled">Unscaled rectangle frame.</param>
    /// <param name="a_iDeltaW">Width change.</param>
    /// <returns>True if fits, false if does not.</returns>
    private bool AdjustRightEdge(ref Rectangle a_rectUnscaled, int a_iDeltaW)
    {
      if (a_iDeltaW == 0)
      {
        return false;
      } // if

      Rectangle rectangle = a_rectUnscaled;

      if (a_iDeltaW < 0)
      {
        if (rectangle.Width + a_iDeltaW < m_iMinWidthUnscaled)
        {
          a_iDeltaW = m_iMinWidthUnscaled - rectangle.Width;
        } // if
      } // if

      rectangle.Width += a_iDeltaW;

      while (rectangle.Width >= m_iMinWidthUnscaled)
      {
        if (DoesFrameFit(rectangle, AngleDegrees))
        {
          a_rectUnscaled = rectangle;
          return true;
        } // if

        rectangle.Width -= m_iStepUnscaled;
      } // while

      return false;
    }

    /// <summary>
    /// Adjust top edge of frame.
    /// </summary>
    /// <param name="a_rectUnscaled">Unscaled rectangle frame.</param>
    /// <param name="a_iDeltaY">Y change.</param>
    /// <returns>True if fits, false if does not.</returns>
    private bool AdjustTopEdge(ref Rectangle a_rectUnscaled, int a_iDeltaY)
    {
      double dAngleRads = 0;

      if (a_iDeltaY == 0)
      {
        return false;
      } // if

      Rectangle rectangle = a_rectUnscaled;

      if (a_iDeltaY > 0)
      {
        if (rectangle.Height - a_iDeltaY < m_iMinHeightUnscaled)
        {
          a_iDeltaY = rectangle.Height - m_iMinHeightUnscaled;
        } // if
      } // if

      if (Angle10000Degrees == 0)
      {
        rectangle.Y += a_iDeltaY;
        rectangle.Height -= a_iDeltaY;
      } // if
      else
      {
        // The top edge moves along the frame's own Y axis, which is the angle minus 90 degrees.
        // The minus signs turn a positive delta into a move down the rotated Y direction.
        dAngleRads = (AngleDegrees - 90F) * Math.PI / 180;

        rectangle.X = a_rectUnscaled.X - ForceStep((int)(a_iDeltaY * Math.Cos(dAngleRads)), m_iStepUnscaled);
        rectangle.Y = a_rectUnscaled.Y - ForceStep((int)(a_iDeltaY * Math.Sin(dAngleRads)), m_iStepUnscaled);
        rectangle.Height = a_rectUnscaled.Height - a_iDeltaY;
      } // else

      while (rectangle.Height >= m_iMinHeightUnscaled)
      {
        if (DoesFrameFit(rectangle, AngleDegrees))
        {
          a_rectUnscaled = rectangle;
          return true;
        } // if

        if (Angle10000Degrees == 0)
        {
          rectangle.Y += m_iStepUnscaled;
          rectangle.Height -= m_iStepUnscaled;
        } // if
        else
        {
          // Each retry pulls the top edge downward by one more step along the rotated axis and
          // works out the corner again from the original rectangle.
          a_iDeltaY += m_iStepUnscaled;
          rectangle.X = a_rectUnscaled.X - ForceStep((int)(a_iDeltaY * Math.Cos(dAngleRads)), m_iStepUnscaled);
          rectangle.Y = a_rectUnscaled.Y - ForceStep((int)(a_iDeltaY * Math.Sin(dAngleRads)), m_iStepUnscaled);
          rectangle.Height = a_rectUnscaled.Height - a_iDeltaY;
        } // else
      } // while

      return false;
    }

    /// <summary>
    /// Adjust a location of a frame.
    /// </summary>
    /// <param name="a_rectUnscaled">Unscaled rectangle frame.</param>
    /// <param name="a_iDeltaX">X change.</param>
    /// <param name="a_iDeltaY">Y change.</param>
    /// <returns>True if fit, false if did not.</returns>
    private bool AdjustLocation(ref Rectangle a_rectUnscaled, int a_iDeltaX, int a_iDeltaY)
    {
      Rectangle clippingRectangle;
      Rectangle rectangle = a_rectUnscaled;
      if (Parent == null)
      {
        return false;
      } // if

      rectangle.X += a_iDeltaX;
      rectangle.Y += a_iDeltaY;
      // The clip area is the parent's client area in view pixels. A rotated frame gets a one-pixel
      // margin on every side, because its bounding box is rounded outward.
      clippingRectangle = Parent.ClientRectangle;
      if (Angle10000Degrees == 0)
      {
        --clippingRectangle.Width;
        --clippingRectangle.Height;
      } // if
      else
      {
        ++clippingRectangle.X;
        ++clippingRectangle.Y;
        clippingRectangle.Width -= 2;
        clippingRectangle.Height -= 2;
      } // else
      Rectangle r = GetScaledRotatedFrameRect(rectangle, AngleDegrees);

      // A frame larger than the view could never be pushed inside, so the move is refused.
      if (r.Width > clippingRectangle.Width ||
         r.Height > clippingRectangle.Height)
      {
        return false;
      } // if

      while (!clippingRectangle.Contains(r))
      {
        // The comparisons use Width and Height, not Right and Bottom, so they match the clip box
        // only while its X and Y are zero. The frame is nudged one unscaled step at a time until
        // its bounds fit. A step of zero would loop forever here.
        if (r.Right >= clippingRectangle.Width)
        {
          rectangle.X -= m_iStepUnscaled;
        } // if
        else if (r.Left < clippingRectangle.X)
        {
          rectangle.X += m_iStepUnscaled;
        } // else if

        if (r.Bottom >= clippingRectangle.Height)
        {
          rectangle.Y -= m_iStepUnscaled;
        } // if
        else if (r.Top < clippingRectangle.Y)
        {
          rectangle.Y += m_iStepUnscaled;
        } // else if

        r = GetScaledRotatedFrameRect(rectangle, AngleDegrees);
      } // while

      // Returns false when clamping left the frame where it started, so no update is sent.
      if (rectangle.X == a_rectUnscaled.X && rectangle.Y == a_rectUnscaled.Y)
      {
        return false;
      } // if

      a_rectUnscaled = rectangle;
      return true;
    }

    /// <summary>
    /// See if the frame will still fit the surface.
    /// </summary>
    /// <param name="a_rectUnscaled">Unscaled rectangle frame.</param>
    /// <param name="a_fAngleDegrees">Angle of the frame in degrees.</param>
    /// <returns>True if fits, false if doesn't.</returns>
    private bool DoesFrameFit(Rectangle a_rectUnscaled, float a_fAngleDegrees)
    {
      // The test uses the scaled bounding box of the rotated frame against the parent's client
      // size. Parent must not be null.
      Rectangle rectangle = GetScaledRotatedFrameRect(a_rectUnscaled, a_fAngleDegrees);

      if (rectangle.X < 0 || rectangle.Y < 0)
      {
        return false;
      } // if

      // A rotated frame must stay one pixel clear of the right and bottom edges, because its
      // bounds are rounded outward.
      if (Math.Abs(a_fAngleDegrees) == 0)
      {
        if ((rectangle.X + rectangle.Width > Parent.ClientSize.Width) ||
          (rectangle.Y + rectangle.Height > Parent.ClientSize.Height))
        {
          return false;
        } // if
      } // if
      else
      {
        if ((rectangle.X + rectangle.Width >= Parent.ClientSize.Width) ||
          (rectangle.Y + rectangle.Height >= Parent.ClientSize.Height))
        {
          return false;
        } // if
      } // else

      return true;
    }

    /// <summary>
    /// Draw a grip rectangle center.
    /// </summary>
    /// <param name="a_graphics">Graphics object.</param>
    /// <param name="a_brush">Brush to fill ellipse.</param>
    /// <param name="a_rect">Rectangle to draw ellipse.</param>
    private void DrawGripCenter(Graphics a_graphics, Brush a_brush, Rectangle a_rect)
    {
      if (a_rect.IsEmpty == false)
      {
        a_graphics.FillEllipse(a_brush, a_rect);
      } // if
    }

    /// <summary>
    /// Draw a grip rectangle frame.
    /// </summary>
    /// <param name="a_graphics">Graphics object.</param>
    /// <param name="a_pen">Pen color of the frame.</param>
    /// <param name="a_rect">Rectangle to around the grip center.</param>
    private void DrawGripFrame(Graphics a_graphics, Pen a_pen, Rectangle a_rect)
    {
      if (a_rect.IsEmpty == false)
      {
        a_graphics.DrawEllipse(a_pen, a_rect);
      } // if
    }

    /// <summary>
    /// Draw a grip highlight.
    /// </summary>
    /// <param name="a_graphics">Graphics object.</param>
    /// <param name="a_pen">Pen to draw the highlight.</param>
    /// <param name="a_rect">Rectangle to draw highlight inside of.</param>
    private void DrawGripHighlight(Graphics a_graphics, Pen a_pen, Rectangle a_rect)
    {
      if (a_rect.IsEmpty == false)
      {
        a_graphics.DrawEllipse(a_pen, a_rect.X + 1, a_rect.Y + 1, a_rect.Width - 2, a_rect.Height - 2);
      } // if
    }

    /// <summary>
    /// Force a value to a step value.
    /// </summary>
    /// <param name="a_iValue">Value to force.</param>
    /// <param name="a_iStep">Step value.</param>
    /// <returns>New step value.</returns>
    private int ForceStep(int a_iValue, int a_iStep)
    {
      int iValue = a_iValue;

      // Truncates toward zero to a multiple of the step. For example, 13 with a step of 4 becomes
      // 12, and -13 becomes -12. The step must not be zero.
      iValue = iValue / a_iStep;
      iValue = iValue * a_iStep;

      return iValue;
    }

    /// <summary>
    /// Get angle of pivot grip from center rotation point to the new point.
    /// </summary>
    /// <param name="a_point">New pivot point.</param>
    /// <returns>Angle in degrees.</returns>
    private float GetPivotAngle(Point a_point)
    {
      // The pivot is the top-left grip rectangle's corner, which sits half a grip off the frame's
      // true top-left vertex. Angles are measured with screen Y pointing down, so they grow
      // clockwise.
      double x = a_point.X - m_rectangleGripTopLeft.X;
      double y = a_point.Y - m_rectangleGripTopLeft.Y;
      return (float)(180F / Math.PI * Math.Atan2(y, x));
    }

    /// <summary>
    /// Get the frame rotated path.
    /// </summary>
    /// <param name="a_rectangleUnscaled">Rectangle unscaled frame.</param>
    /// <param name="a_fAngleDegrees">Angle in degrees.</param>
    /// <returns>Rotated (if angle is non-zero) graphics path of the frame.</returns>
    private GraphicsPath GetRotatedPath(Rectangle a_rectangleUnscaled, float a_fAngleDegrees)
    {
      RectangleF rectangleScaled;
      // The rectangle is scaled into view pixels and rotated about its own top-left corner, so
      // that corner stays fixed at every angle.
      rectangleScaled = new RectangleF(a_rectangleUnscaled.X * m_fScale,
        a_rectangleUnscaled.Y * m_fScale,
        a_rectangleUnscaled.Width * m_fScale,
        a_rectangleUnscaled.Height * m_fScale);

      using (Matrix matrix = new Matrix())
      {
        using (GraphicsPath graphicspathRotated = new GraphicsPath())
        {
          graphicspathRotated.AddRectangle(rectangleScaled);
          matrix.RotateAt(a_fAngleDegrees, rectangleScaled.Location);
          graphicspathRotated.Transform(matrix);
          // Make all of the points truncated integers.
          return (new GraphicsPath(new PointF[]{rectangleScaled.Location,
                                             TruncatePoint(graphicspathRotated.PathPoints[1]),
                                             TruncatePoint(graphicspathRotated.PathPoints[2]),
                                             TruncatePoint(graphicspathRotated.PathPoints[3])},
                                             graphicspathRotated.PathTypes));
        } // using
      } // using
    }

    /// <summary>
    /// Get the scaled and rotataed rectangle of a frame.
    /// </summary>
    /// <param name="a_rectUnscaled">Unscaled frame rectangle.</param>
    /// <param name="a_fAngleDegrees">Angle of frame in degrees.</param>
    /// <returns>Scaled and rotated frame rectangle.</returns>
    private Rectangle GetScaledRotatedFrameRect(Rectangle a_rectUnscaled, float a_fAngleDegrees)
    {
      GraphicsPath graphicsPath = GetRotatedPath(a_rectUnscaled, a_fAngleDegrees);
      Rectangle rectangle = GetBoundingRectangle(graphicsPath);
      graphicsPath.Dispose();
      return rectangle;
    }

    /// <summary>
    /// Get the bounding rectangle of the graphics path.
    /// </summary>
    /// <param name="a_graphicspath">Graphics path.</param>
    /// <returns>Bounding rectangle.</returns>
    private static Rectangle GetBoundingRectangle(GraphicsPath a_graphicspath)
    {
      // Floor of the origin and ceiling of the far edge give an integer box that covers the float
      // bounds. For example, X = 2.4 and Width = 3.2 give X = 2 and Width = ceil(3.6) = 4.
      RectangleF rectangleF = a_graphicspath.GetBounds();
      Rectangle rectangle = new Rectangle();
      rectangle.X = (int)Math.Floor(rectangleF.X);
      rectangle.Y = (int)Math.Floor(rectangleF.Y);
      rectangle.Width = (int)Math.Ceiling(rectangleF.Width + (rectangleF.X - rectangle.X));
      rectangle.Height = (int)Math.Ceiling(rectangleF.Height + (rectangleF.Y - rectangle.Y));
      return rectangle;
    }

    /// <summary>
    /// Get a point from the mouse down point.
    /// </summary>
    /// <param name="a_point">List point.</param>
    /// <returns>Returns an unrotated point.</returns>
    private Point GetPointUnrotated(Point a_point)
    {
      // Rotates a point about the frame's top-left corner as stored at mouse down (taken here in
      // view pixels) by minus the current angle, so resize deltas line up with the frame's own
      // axes. Both the current and the mouse-down points go through it, so any shared offset
      // cancels in the difference.
      int x = a_point.X - m_rectangleMouseDown.X;
      int y = a_point.Y - m_rectangleMouseDown.Y;
      double dThetaRads = (double)(-AngleDegrees) * Math.PI / 180;

      Point point = new Point((int)(x * (float)Math.Cos(dThetaRads) - y * (float)Math.Sin(dThetaRads)),
        (int)(x * (float)Math.Sin(dThetaRads) + y * (float)Math.Cos(dThetaRads)));

      return (point);
    }

    /// <summary>
    /// Get a grip rectangle from a grip point.
    /// </summary>
    /// <param name="a_point">Grip point.</param>
    /// <returns>Rectangle with a grip at its center.</returns>
    private Rectangle GripRectFromGripPoint(Point a_point)
    {
      if (m_iGripSize <= 0)
      {
        return Rectangle.Empty;
      } // if

      // The grip is centred on the point; an odd size puts the extra pixel on the right and
      // bottom.
      return (new Rectangle((int)(a_point.X - (m_iGripSize / 2)),
        (int)(a_point.Y - (m_iGripSize / 2)),
        (int)(m_iGripSize),
        (int)(m_iGripSize)));
    }

    /// <summary>
    /// Do a hit test against a given point.
    /// </summary>
    /// <param name="a_point">Mouse point</param>
    /// <param name="a_cursor">Set the mouse cursor based upon test.</param>
    /// <param name="a_changemode">
    /// A a potential changed mouse mode if the user hits the frame.
    /// </param>
    /// <returns>
    /// True if point is visible in the path.
    /// </returns>
    private bool HitTest(Point a_point, ref Cursor a_cursor, ref ChangeMode a_changemode)
    {
      a_cursor = null;

      // Grips are tested before the frame body, in a fixed order, so a grip that overlaps the
      // frame wins. Where two grips overlap, the one earlier in the list wins.
      if (HitTestGrip(m_rectangleGripTopLeft, a_point))
      {
        a_cursor = Cursors.SizeNWSE;
        a_changemode = ChangeMode.TopLeft;
        return (true);
      } // if

      if (HitTestGrip(m_rectangleGripTop, a_point))
      {
        a_cursor = Cursors.SizeNS;
        a_changemode = ChangeMode.Top;
        return (true);
      } // if

      if (HitTestGrip(m_rectangleGripTopRight, a_point))
      {
        a_cursor = Cursors.SizeNESW;
        a_changemode = ChangeMode.TopRight;
        return (true);
      } // if

      if (HitTestGrip(m_rectangleGripRight, a_point))
      {
        a_cursor = Cursors.SizeWE;
        a_changemode = ChangeMode.Right;
        return (true);
      } // if

      if (HitTestGrip(m_rectangleGripBottomRight, a_point))
      {
        a_cursor = Cursors.SizeNWSE;
        a_changemode = ChangeMode.BottomRight;
        return (true);
      } // if

      if (HitTestGrip(m_rectangleGripBottom, a_point))
      {
        a_cursor = Cursors.SizeNS;
        a_changemode = ChangeMode.Bottom;
        return (true);
      } // if

      if (HitTestGrip(m_rectangleGripBottomLeft, a_point))
      {
        a_cursor = Cursors.SizeNESW;
        a_changemode = ChangeMode.BottomLeft;
        return (true);
      } // if

      if (HitTestGrip(m_rectangleGripLeft, a_point))
      {
        a_cursor = Cursors.SizeWE;
        a_changemode = ChangeMode.Left;
        return (true);
      } // if

      if (HitTestGrip(m_rectangleGripRotate, a_point))
      {
        // A hit on the rotate grip while rotation is turned off falls through to the body test.
        if (m_blAllowRotate == true)
        {
          a_cursor = CursorRotate;
          a_changemode = ChangeMode.Rotate;
          return (true);
        } // if
      } // if

      bool blVisible = false;
      // Every subpath is tested and the mode is set to Move on any hit. m_graphicspath must not be
      // null here; OnMouseDown and GetCursor do not check it.
      using (GraphicsPath graphicspath = new GraphicsPath())
      {
        using (GraphicsPathIterator graphicspathiterator = new GraphicsPathIterator(m_graphicspath))
        {
          graphicspathiterator.Rewind();
          for (int iIndex = 0; iIndex < graphicspathiterator.SubpathCount; ++iIndex)
          {
            graphicspathiterator.NextMarker(graphicspath);

            if (graphicspath.IsVisible(a_point))
            {
              a_cursor = Cursors.SizeAll;
              a_changemode = ChangeMode.Move;
              blVisible = true;
            } // if
          } // for
        } // using
      } // using

      return (blVisible);
    }

    /// <summary>
    /// Hit test a grip rectangle and a point.
    /// </summary>
    /// <param name="a_rect">Grip rectangle.</param>
    /// <param name="a_point">Mouse point</param>
    private bool HitTestGrip(Rectangle a_rect, Point a_point)
    {
      if (a_rect.IsEmpty)
      {
        return (false);
      } // if

      return (a_rect.Contains(a_point));
    }

    /// <summary>
    /// Invalidate the parent.
    /// </summary>
    private void Invalidate()
    {
      if (Parent != null)
      {
        Parent.Invalidate(m_rectFrameAndGripBounds);
      } // if
    }

    /// <summary>
    /// Notify listeners that the selection has changed.
    /// </summary>
    private void NotifyChanged(ChangeMode a_changemode, bool a_blNotifyDriver)
    {
      if (a_blNotifyDriver == false)
      {
        return;
      } // if

      if (SelectionChanged == null)
      {
        return;
      } // if

      // The event carries unscaled image coordinates and the angle in ten-thousandths of a degree,
      // never view pixels.
      SelectionChanged(this, new SelectionChangedEventArgs(m_strId, m_rectangleUnscaled, Angle10000Degrees, a_changemode));
    }

    /// <summary>
    /// Truncate a point.
    /// </summary>
    /// <param name="a_pointf">Floating point value.</param>
    /// <returns>Truncated floating point value.</returns>
    private PointF TruncatePoint(PointF a_pointf)
    {
      return new PointF((float)(Math.Truncate(a_pointf.X)), (float)(Math.Truncate(a_pointf.Y)));
    }

    /// <summary>
    /// Update grips.
    /// </summary>
    private void UpdateGrips()
    {
      if (m_graphicspath == null || m_graphicspath.PointCount == 0)
      {
        return;
      } // if

      // Calculate grip point locations.
      PointF[] pointfPath = m_graphicspath.PathPoints;
      m_pointGripTopLeft = new Point((int)pointfPath[0].X, (int)pointfPath[0].Y);
      m_pointGripTopRight = new Point((int)pointfPath[1].X, (int)pointfPath[1].Y);
      m_pointGripBottomRight = new Point((int)pointfPath[2].X, (int)pointfPath[2].Y);
      m_pointGripBottomLeft = new Point((int)pointfPath[3].X, (int)pointfPath[3].Y);

      // The edge midpoints use integer halves of the corner differences, so they can sit up to one
      // pixel off the exact midpoint.
      m_pointGripTop = new Point(m_pointGripTopLeft.X + ((m_pointGripTopRight.X - m_pointGripTopLeft.X) / 2),
        m_pointGripTopLeft.Y + ((m_pointGripTopRight.Y - m_pointGripTopLeft.Y) / 2));

      m_pointGripRight = new Point(m_pointGripBottomRight.X + ((m_pointGripTopRight.X - m_pointGripBottomRight.X) / 2),
        m_pointGripBottomRight.Y + ((m_pointGripTopRight.Y - m_pointGripBottomRight.Y) / 2));

      m_pointGripBottom = new Point(m_pointGripBottomLeft.X + ((m_pointGripBottomRight.X - m_pointGripBottomLeft.X) / 2),
        m_pointGripBottomLeft.Y + ((m_pointGripBottomRight.Y - m_pointGripBottomLeft.Y) / 2));

      m_pointGripLeft = new Point(m_pointGripBottomLeft.X + ((m_pointGripTopLeft.X - m_pointGripBottomLeft.X) / 2),
        m_pointGripBottomLeft.Y + ((m_pointGripTopLeft.Y - m_pointGripBottomLeft.Y) / 2));

      // The rotate grip sits beyond the bottom-right corner at the frame angle plus 45 degrees.
      // Its distance is 4 + 2 × grip size; the default grip of 8 gives 20 pixels.
      double fRotateAngleOffset = (AngleDegrees + m_fRotateAngleOffset) * Math.PI / 180;
      double iDist = 4;
      if (m_iGripSize > 0)
      {
        iDist += (2 * m_iGripSize);
      } // if

      m_pointGripRotate = new Point(m_pointGripBottomRight.X + (int)(iDist * Math.Cos(fRotateAngleOffset)),
        m_pointGripBottomRight.Y + (int)(iDist * Math.Sin(fRotateAngleOffset)));

      // Calculate grip rectangles
      m_rectangleGripTopLeft = GripRectFromGripPoint(m_pointGripTopLeft);
      m_rectangleGripTop = GripRectFromGripPoint(m_pointGripTop);
      m_rectangleGripTopRight = GripRectFromGripPoint(m_pointGripTopRight);
      m_rectangleGripRight = GripRectFromGripPoint(m_pointGripRight);
      m_rectangleGripBottomRight = GripRectFromGripPoint(m_pointGripBottomRight);
      m_rectangleGripBottom = GripRectFromGripPoint(m_pointGripBottom);
      m_rectangleGripBottomLeft = GripRectFromGripPoint(m_pointGripBottomLeft);
      m_rectangleGripLeft = GripRectFromGripPoint(m_pointGripLeft);
      m_rectangleGripRotate = GripRectFromGripPoint(m_pointGripRotate);
    }

    /// <summary>
    /// Update the scaled frame.
    /// </summary>
    /// <param name="a_changemode">Change mode.</param>
    /// <param name="a_blNotifyDriver">Shall we notify the driver of a change for this event?</param>
    /// <param name="a_blCheckRotate">Check if this frame can be rotated.</param>
    private void UpdateScaledFrame(ChangeMode a_changemode, bool a_blNotifyDriver, bool a_blCheckRotate = true)
    {
      if (m_graphicspath != null)
      {
        // The old bounds are saved before they are replaced, so both the old and the new areas get
        // repainted.
        Rectangle rectangleUpdate = m_rectFrameAndGripBounds;

        m_graphicspath.Dispose();
        m_graphicspath = null;
        if (Parent != null)
        {
          Parent.Invalidate(rectangleUpdate);
        } // if
      } // if

      // An empty rectangle leaves no path, so painting, mouse handling and grips stop until a new
      // rectangle is set.
      if (m_rectangleUnscaled.IsEmpty)
      {
        return;
      } // if

      if (a_blCheckRotate)
      {
        // Flip is allowed only if the same corner with width and height swapped still fits at the
        // current angle. Rotate() depends on this.
        Rectangle rectFlip = new Rectangle(m_rectangleUnscaled.X,
          m_rectangleUnscaled.Y,
          m_rectangleUnscaled.Height,
          m_rectangleUnscaled.Width);

        m_blFlipable = DoesFrameFit(rectFlip, AngleDegrees);
      } // if

      // Order matters: the grips come from the path, the bounds come from the path, the grip
      // bounds come from both, and Refresh uses those bounds.
      m_graphicspath = GetRotatedPath(m_rectangleUnscaled, AngleDegrees);
      UpdateGrips();
      m_rectFrameBounds = GetBoundingRectangle(m_graphicspath);
      UpdateFrameAndGripBounds();
      Refresh();

      NotifyChanged(a_changemode, a_blNotifyDriver);
    }

    /// <summary>
    /// Calculate the frame and grip bounds.
    /// </summary>
    private void UpdateFrameAndGripBounds()
    {
      m_rectFrameAndGripBounds = m_rectFrameBounds;
      if (m_iGripSize <= 0)
      {
        return;
      } // if

      // The bounds grow by half a grip, rounded up, plus one pixel. With the default grip of 8
      // that is 5 pixels on each side, enough to repaint the grip ellipses.
      int iGripBound = (m_iGripSize + 1) / 2 + 1;

      m_rectFrameAndGripBounds.X -= iGripBound;
      m_rectFrameAndGripBounds.Y -= iGripBound;
      m_rectFrameAndGripBounds.Width += (2 * iGripBound);
      m_rectFrameAndGripBounds.Height += (2 * iGripBound);

      // The rotate grip can lie outside the frame's box, so the invalidation area is widened to
      // include its centre plus the same margin.
      if (m_rectangleGripRotate != Rectangle.Empty)
      {
        if (m_rectFrameAndGripBounds.X > m_pointGripRotate.X - iGripBound)
        {
          m_rectFrameAndGripBounds.Width += m_rectFrameAndGripBounds.X - m_pointGripRotate.X + iGripBound;
          m_rectFrameAndGripBounds.X -= m_rectFrameAndGripBounds.X - m_pointGripRotate.X + iGripBound;
        } // if

        if (m_rectFrameAndGripBounds.Y > m_pointGripRotate.Y - iGripBound)
        {
          m_rectFrameAndGripBounds.Height += m_rectFrameAndGripBounds.Y - m_pointGripRotate.Y + iGripBound;
          m_rectFrameAndGripBounds.Y -= m_rectFrameAndGripBounds.Y - m_pointGripRotate.Y + iGripBound;
        } // if

        if (m_rectFrameAndGripBounds.Right < m_pointGripRotate.X + iGripBound)
        {
          m_rectFrameAndGripBounds.Width += m_pointGripRotate.X - m_rectFrameAndGripBounds.Right + iGripBound;
        } // if

        if (m_rectFrameAndGripBounds.Bottom < m_pointGripRotate.Y + iGripBound)
        {
          m_rectFrameAndGripBounds.Height += m_pointGripRotate.Y - m_rectFrameAndGripBounds.Bottom + iGripBound;
        } // if
      } // if

    }

    /// <summary>
    /// Verify angle and make adjustments when angle exceeds 90, 180, or 270 degrees.
    /// </summary>
    /// <returns>True if verified and changed, false if no change.</returns>
    private bool VerifyAngle()
    {
      int x;
      int y;
      int iWidth;
      int iHeight;

      x = m_rectangleUnscaled.X;
      y = m_rectangleUnscaled.Y;
      iWidth = m_rectangleUnscaled.Width;
      iHeight = m_rectangleUnscaled.Height;

      if (m_graphicspath == null || m_graphicspath.PointCount == 0)
      {
        return false;
      } // if

      if (AngleDegrees < -315)
      {
        AngleDegrees += 360;
      } // if

      if (AngleDegrees > 315)
      {
        AngleDegrees -= 360;
      } // if

      // The angle is folded back into ±45 degrees by renaming which corner is the top-left. The
      // new corner is read from the scaled path and turned back into unscaled units. A 90- or
      // 270-degree turn also swaps width and height.
      if (AngleDegrees < -45 && AngleDegrees >= -135)
      {
        AngleDegrees += 90;
        x = ForceStep((int)(m_graphicspath.PathPoints[1].X / m_fScale), m_iStepUnscaled);
        y = ForceStep((int)(m_graphicspath.PathPoints[1].Y / m_fScale), m_iStepUnscaled);
        iWidth = m_rectangleUnscaled.Height;
        iHeight = m_rectangleUnscaled.Width;
      } // if
      else if (AngleDegrees < -135 && AngleDegrees >= -225)
      {
        AngleDegrees += 180;
        x = ForceStep((int)(m_graphicspath.PathPoints[2].X / m_fScale), m_iStepUnscaled);
        y = ForceStep((int)(m_graphicspath.PathPoints[2].Y / m_fScale), m_iStepUnscaled);
        iWidth = m_rectangleUnscaled.Width;
        iHeight = m_rectangleUnscaled.Height;
      } // if
      else if (AngleDegrees < -225 && AngleDegrees >= -315)
      {
        AngleDegrees += 270;
        x = ForceStep((int)(m_graphicspath.PathPoints[3].X / m_fScale), m_iStepUnscaled);
        y = ForceStep((int)(m_graphicspath.PathPoints[3].Y / m_fScale), m_iStepUnscaled);
        iWidth = m_rectangleUnscaled.Height;
        iHeight = m_rectangleUnscaled.Width;
      } // if
      else if (AngleDegrees > 45 && AngleDegrees <= 135)
      {
        AngleDegrees -= 90;
        x = ForceStep((int)(m_graphicspath.PathPoints[3].X / m_fScale), m_iStepUnscaled);
        y = ForceStep((int)(m_graphicspath.PathPoints[3].Y / m_fScale), m_iStepUnscaled);
        iWidth = m_rectangleUnscaled.Height;
        iHeight = m_rectangleUnscaled.Width;
      } // if
      else if (AngleDegrees > 135 && AngleDegrees <= 225)
      {
        AngleDegrees -= 180;
        x = ForceStep((int)(m_graphicspath.PathPoints[2].X / m_fScale), m_iStepUnscaled);
        y = ForceStep((int)(m_graphicspath.PathPoints[2].Y / m_fScale), m_iStepUnscaled);
        iWidth = m_rectangleUnscaled.Width;
        iHeight = m_rectangleUnscaled.Height;
      } // if
      else if (AngleDegrees > 225 && AngleDegrees <= 315)
      {
        AngleDegrees -= 270;
        x = ForceStep((int)(m_graphicspath.PathPoints[1].X / m_fScale), m_iStepUnscaled);
        y = ForceStep((int)(m_graphicspath.PathPoints[1].Y / m_fScale), m_iStepUnscaled);
        iWidth = m_rectangleUnscaled.Height;
        iHeight = m_rectangleUnscaled.Width;
      } // if
      else
      {
        return false;
      } // else

      m_rectangleUnscaled = new Rectangle(x, y, iWidth, iHeight);

      return true;
    }

    #endregion  Protected Class Methods

    #region  Public Class Members

    /// <summary>
    /// Dispose of this object's resources.
    /// </summary>
    /// <param name="disposing">Which resources are disposed (true = all)</param>
    public virtual void Dispose(bool disposing)
    {
      if (disposing)
      {
        if (m_graphicspath != null)
        {
          m_graphicspath.Dispose();
          m_graphicspath = null;
        } //if
      } //if
    } //Dispose(bool)

    /// <summary>
    /// Dispose of this object's resources.
    /// </summary>
    public void Dispose()
    {
      Dispose(true);	// Dispose of all managed and unmanaged resources.
      System.GC.SuppressFinalize(this);	// Don't bother doing Finalization since we just disposed.
    } //Dispose()
    #endregion

    #region  Public Class Overridden Properties

    /// <summary>
    /// Allow for rotated frame to be changed.
    /// </summary>
    public bool AllowRotate
    {
      get
      {
        return (m_blAllowRotate);
      } // get

      set
      {
        if (m_blAllowRotate != value)
        {
          m_blAllowRotate = value;
          Invalidate();
        } // if
      } // set
    }

    /// <summary>
    /// Rotation angle of frame object.
    /// </summary>
    [Browsable(false)]
    public int Angle
    {
      get
      {
        return (Angle10000Degrees);
      } // get

      set
      {
        if (m_changemodeMouse != ChangeMode.None)
        {
          return;
        } // if

        if (Angle10000Degrees != value)
        {
          Angle10000Degrees = value;
          UpdateScaledFrame(ChangeMode.Rotate, false);
        } // if
      } // set
    }

    /// <summary>
    /// Mouse rotation increment by which the angle will change. For example, a step
    /// if 20 means that the angle will increment or decrement by 20/10000ths of a
    /// degree.
    /// </summary>
    [Browsable(false)]
    public int AngleStep
    {
      set
      {
        if (m_iAngleStep != value)
        {
          m_iAngleStep = value;
          // m_iAngleStepMouse is raised to the first multiple of the step that is at least
          // m_iAngleFactor, so fit searches back off by about one whole degree. For example, a
          // step of 20 gives 10000, and a step of 3 gives 10002. A zero or negative step leaves it
          // equal to the step, which AdjustAngle treats as "do not search".
          m_iAngleStepMouse = m_iAngleStep;

          if (m_iAngleStep > 0)
          {
            while (m_iAngleStepMouse < m_iAngleFactor)
            {
              m_iAngleStepMouse += m_iAngleStep;
            } // while
          } // if
        } // if
      } // set
    }

    /// <summary>
    /// Draw a frame horizontally and vertically around the grips to help visualize the position
    /// of the grips.
    /// </summary>
    [Browsable(false)]
    public bool DrawFrameAroundGrips
    {
      get
      {
        return (m_blDrawFrameAroundGrips);
      } // get
      set
      {
        if (m_blDrawFrameAroundGrips != value)
        {
          m_blDrawFrameAroundGrips = value;
          Invalidate();
        } // if
      } // set
    }

    /// <summary>
    /// The step value moving or resizing the selection frame. For example, a value of
    /// 0 will mean that any value for a height, width, x, or y will be allowed. A value
    /// of 4 will mean that the final height, width, x, or y will be divisible by 4. Thus,
    /// dragging the rectangle will now need to be a multiple of 4 to reveal a change in
    /// position or size.
    /// </summary>
    [Browsable(false)]
    public int FrameStep
    {
      set
      {
        m_iStepUnscaled = value;
      } // set
    }

    /// <summary>
    /// Size of the grip but without any selection area.
    /// </summary>
    [Browsable(false)]
    public int GripSize
    {
      get
      {
        return (m_iGripSize);
      } // get
      set
      {
        if (m_iGripSize != value)
        {
          m_iGripSize = value;
          UpdateGrips();
          UpdateFrameAndGripBounds();
          Invalidate();
        } // if
      } // set
    }

    /// <summary>
    /// Frame height.
    /// </summary>
    [Browsable(false)]
    public int Height
    {
      get
      {
        return (m_rectangleUnscaled.Height);
      } // get

      set
      {
        if (m_changemodeMouse != ChangeMode.None)
        {
          return;
        } // if

        if (m_rectangleUnscaled.Height == value)
        {
          return;
        } // if

        // The value is truncated to the step but not checked against minimums, maximums or the
        // view.
        m_rectangleUnscaled.Height = ForceStep(value, m_iStepUnscaled);

        UpdateScaledFrame(ChangeMode.Bottom, false);
      } // set
    }

    /// <summary>
    /// A user-assignable ID for the frame. This can be used to distinguish the order
    /// of additional frames created within the same control.
    /// </summary>
    [Browsable(false)]
    public string Id
    {
      get
      {
        return (m_strId);
      } // get
      set
      {
        m_strId = value;
      } // set

    }

    /// <summary>
    /// Is the frame being changed by the user (via mouse events or otherwise).
    /// </summary>
    [Browsable(false)]
    public bool IsUserChanging
    {
      get
      {
        return (m_changemodeMouse != ChangeMode.None);
      } // get
    }

    /// <summary>
    /// Is this frame flipable when rotated?
    /// </summary>
    [Browsable(false)]
    public bool IsFlipable
    {
      get
      {
        return (m_blFlipable);
      } // get
    }

    /// <summary>
    /// Maximum height (non-scaled) of the frame. Use 0 for non-selection of this value.
    /// </summary>
    [Browsable(false)]
    public int MaxHeight
    {
      set
      {
        m_iMaxHeightUnscaled = value;
      } // set
    }

    /// <summary>
    /// Maximum width (non-scaled) of the frame. Use 0 for non-selection of this value.
    /// </summary>
    [Browsable(false)]
    public int MaxWidth
    {
      set
      {
        m_iMaxWidthUnscaled = value;
      } // set
    }

    /// <summary>
    /// Minimum height (non-scaled) of the frame. For example, use 48 to assign a
    /// 48 pixel height frame.
    /// </summary>
    [Browsable(false)]
    public int MinHeight
    {
      set
      {
        m_iMinHeightUnscaled = value;
      } // set
    }

    /// <summary>
    /// Minimum width (non-scaled) of the frame. For example, use 48 to assign a
    /// 48 pixel width frame.
    /// </summary>
    [Browsable(false)]
    public int MinWidth
    {
      set
      {
        m_iMinWidthUnscaled = value;
      } // set
    }

    /// <summary>
    /// Parent control to draw the selection frame on.
    /// </summary>
    [Browsable(false)]
    public Control Parent
    {
      get
      {
        return (m_controlParent);
      } // get
      set
      {
        m_controlParent = value;
      } // set
    }

    /// <summary>
    /// Selection rectangle in non-drawn (unscaled) coordinates.
    /// </summary>
    [Browsable(false)]
    public Rectangle Rectangle
    {
      get
      {
        return (m_rectangleUnscaled);
      } // get

      set
      {
        if (m_rectangleUnscaled == value)
        {
          return;
        } // if

        m_rectangleUnscaled = value;
        UpdateScaledFrame(ChangeMode.Frame, false);
      } // set
    }

    /// <summary>
    /// Scale of the image regions in the selection frame. This updates all
    /// unscaled regions to scaled, and forces all of the frame points of
    /// the selection rectangle to be redefined.
    /// </summary>
    [Browsable(false)]
    public double Scale
    {
      get
      {
        return (m_fScale);
      } // get
      set
      {
        if (m_fScale != (float)value)
        {
          m_fScale = (float)value;
          // A rescale only redraws the view; the unscaled frame does not change, so nothing is
          // reported and IsFlipable is not worked out again.
          UpdateScaledFrame(ChangeMode.None, false, false);
        } // if
      } // set
    }

    /// <summary>
    /// Frame width.
    /// </summary>
    [Browsable(false)]
    public int Width
    {
      get
      {
        return (m_rectangleUnscaled.Width);
      } // get

      set
      {
        if (m_changemodeMouse != ChangeMode.None)
        {
          return;
        } // if

        if (m_rectangleUnscaled.Width == value)
        {
          return;
        } // if

        m_rectangleUnscaled.Width = ForceStep(value, m_iStepUnscaled);

        UpdateScaledFrame(ChangeMode.Right, false);
      } // set
    }

    /// <summary>
    /// X location of the selection frame.
    /// </summary>
    [Browsable(false)]
    public int X
    {
      get
      {
        return (m_rectangleUnscaled.X);
      } // get

      set
      {
        if (m_changemodeMouse != ChangeMode.None)
        {
          return;
        } // if

        if (m_rectangleUnscaled.X == value)
        {
          return;
        } // if

        m_rectangleUnscaled.X = ForceStep(value, m_iStepUnscaled);

        UpdateScaledFrame(ChangeMode.Move, false);
      } // set
    }

    /// <summary>
    /// Y location of the selection frame.
    /// </summary>
    [Browsable(false)]
    public int Y
    {
      get
      {
        return (m_rectangleUnscaled.Y);
      } // get

      set
      {
        if (m_changemodeMouse != ChangeMode.None)
        {
          return;
        } // if

        if (m_rectangleUnscaled.Y == value)
        {
          return;
        } // if

        m_rectangleUnscaled.Y = ForceStep(value, m_iStepUnscaled);

        UpdateScaledFrame(ChangeMode.Move, false);
      } // set
    }
    #endregion  Public Class Overridden Properties

    #region  Public Class Overridden Properties

    /// <summary>
    /// Grip color.
    /// </summary>
    [Browsable(false)]
    public Color GripSizeColor
    {
      get
      {
        return (m_colorGripSize);
      } // get

      set
      {
        if (m_colorGripSize != value)
        {
          m_colorGripSize = value;
          Invalidate();
        } // if
      } // set
    }

    /// <summary>
    /// Rotate grip color.
    /// </summary>
    [Browsable(false)]
    public Color GripRotateColor
    {
      get
      {
        return (m_colorGripRotate);
      } // get

      set
      {
        if (m_colorGripRotate != value)
        {
          m_colorGripRotate = value;
          Invalidate();
        } // if
      } // set
    }

    /// <summary>
    /// Rotate grip outline (highlight) color.
    /// </summary>
    [Browsable(false)]
    public Color GripRotateOutlineColor
    {
      get
      {
        return (m_colorGripRotateOutline);
      } // get

      set
      {
        if (m_colorGripRotateOutline != value)
        {
          m_colorGripRotateOutline = value;
          Invalidate();
        } // if
      } // set
    }

    /// <summary>
    /// Grip outline (highlight) color.
    /// </summary>
    [Browsable(false)]
    public Color GripSizeOutlineColor
    {
      get
      {
        return (m_colorGripSizeOutline);
      } // get

      set
      {
        if (m_colorGripSizeOutline != value)
        {
          m_colorGripSizeOutline = value;
          Invalidate();
        } // if
      } // set
    }

    /// <summary>
    /// Border color.
    /// </summary>
    [Browsable(false)]
    public Color BorderColor
    {
      get
      {
        return (m_colorBorder);
      } // get

      set
      {
        if (m_colorBorder != value)
        {
          m_colorBorder = value;
          Invalidate();
        } // if
      } // set
    }

    #endregion

    #region  Private or Protected Class Members

    /// <summary>
    /// Factor used to calculate ten-thousandths of a degree.
    /// </summary>
    private const int m_iAngleFactor = 10000;

    /// <summary>
    /// Allow for rotation of this frame?
    /// </summary>
    /// <remarks>Default value: true</remarks>
    private bool m_blAllowRotate = true;

    /// <summary>
    /// Rotated frame angle in ten-thousandths of a degree.
    /// </summary>
    /// <remarks>Property: Angle10000Degrees</remarks>
    private int Angle10000Degrees
    {
      get
      {
        return (m_iAngle);
      } // get

      set
      {
        if (m_iAngle != value)
        {
          m_iAngle = value;
          // Only the degree value is refreshed here. AngleDegrees snaps to whole ten-thousandths
          // and writes back, and the equality checks stop the two setters from looping.
          AngleDegrees = value / (float)m_iAngleFactor;
        } // if
      } // set
    }

    /// <summary>
    /// Angle in degrees.
    /// </summary>
    private float AngleDegrees
    {
      get
      {
        return (m_fAngleDegrees);
      } // get

      set
      {
        if (m_fAngleDegrees != value)
        {
          int iAngle = (int)(value * m_iAngleFactor);
          m_fAngleDegrees = (float)iAngle / (float)m_iAngleFactor;
          Angle10000Degrees = iAngle;
        } // if
      } // set
    }

    /// <summary>
    /// Mouse frame step. The larger the angle step, the faster the angle
    /// will change when dragging the mouse.
    /// </summary>
    private int m_iAngleStep = 1;
    /// <summary>
    /// The mouse step starts at one whole degree in ten-thousandths, which matches the default
    /// AngleStep of 1 after the rounding in the AngleStep setter.
    /// </summary>
    private int m_iAngleStepMouse = m_iAngleFactor;

    /// <summary>
    /// Draw a frame horizontally and vertically around the grips to help visualize the position
    /// of the grips.
    /// </summary>
    /// <remarks>Property: DrawFrameAroundGrips</remarks>
    private bool m_blDrawFrameAroundGrips = true;

    /// <summary>
    /// Size in pixels of the grips.
    /// </summary>
    /// <remarks>Default value: DEFAULT_GRIP_SIZE</remarks>
    private int m_iGripSize = DEFAULT_GRIP_SIZE;

    // Grip rectangles
    private Rectangle m_rectangleGripTopLeft = Rectangle.Empty;
    private Rectangle m_rectangleGripTop = Rectangle.Empty;
    private Rectangle m_rectangleGripTopRight = Rectangle.Empty;
    private Rectangle m_rectangleGripRight = Rectangle.Empty;
    private Rectangle m_rectangleGripBottomRight = Rectangle.Empty;
    private Rectangle m_rectangleGripBottom = Rectangle.Empty;
    private Rectangle m_rectangleGripBottomLeft = Rectangle.Empty;
    private Rectangle m_rectangleGripLeft = Rectangle.Empty;
    private Rectangle m_rectangleGripRotate = Rectangle.Empty;
    private int m_iStepUnscaled = 1;
    private Color m_colorBorder = DEFAULT_COLOR_BORDER;
    private Color m_colorGripSize = DEFAULT_COLOR_GRIPSIZE;
    private Color m_colorGripRotate = DEFAULT_COLOR_GRIPROTATE;
    private Color m_colorGripSizeOutline = DEFAULT_COLOR_GRIPSIZEOUTLINE;
    private Color m_colorGripRotateOutline = DEFAULT_COLOR_GRIPROTATEOUTLINE;
    private float[] m_afDashPattern = new float[] { 3F, 6F };
    private float m_fScale = 1F;

    #endregion  Private or Protected Class Members
  }
}
