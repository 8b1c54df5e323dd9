/*
 * Mirrors WinForms layouts horizontally for right-to-left display by moving child controls to the
 * opposite side, swapping their left and right anchors, and flipping image list images.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;

namespace Velneto.LorsaTix.UI.DriverForms
{
  static class RtlHelper
  {
    public static void FlipControl(Control control, bool flipAnchor = true)
    {
      // Only direct children move; nested controls keep their positions. e.g. parent width 300,
      // child Left 20 and Width 100 gives new Left 180.
      for (int i = control.Controls.Count, ix = 0; ix < i; ix++)
      {
        // flip the location so we are on the opposite side on the other axis
        control.Controls[ix].Left = control.Width
          - (control.Controls[ix].Left + control.Controls[ix].Width);

        if (flipAnchor)
          FlipAnchor(control.Controls[ix]);
      }
    }

    public static void FlipImages(ImageList imagelist)
    {
      if (imagelist == null)
        return;

      for (int ix = 0; ix < imagelist.Images.Count; ix++)
      {
        Image image = imagelist.Images[ix];
        // Each image is flipped horizontally and written back to the list; calling this twice
        // restores the original images.
        image.RotateFlip(RotateFlipType.RotateNoneFlipX);
        imagelist.Images[ix] = image;
      }
    }

    public static void FlipAnchor(Control control)
    {
      // Only an anchor with exactly one of Left or Right swaps sides; Left|Right or neither is
      // left alone, and the Top and Bottom bits are kept.
      if ((control.Anchor &
        (AnchorStyles.Left | AnchorStyles.Right)) == AnchorStyles.Left)
      {
        // blank out left
        control.Anchor ^= AnchorStyles.Left;
        control.Anchor |= AnchorStyles.Right;
      }
      else if ((control.Anchor &
        (AnchorStyles.Left | AnchorStyles.Right)) == AnchorStyles.Right)
      {
        // blank out right
        control.Anchor ^= AnchorStyles.Right;
        control.Anchor |= AnchorStyles.Left;
      }
    }
  }
}
