/*
 * Mirrors a Windows Forms layout horizontally for right-to-left display. FlipControls walks a
 * control collection, mirrors the positions and anchors of children inside plain panels, group
 * boxes and tab pages through FlipControl and FlipAnchor, and pushes the IsRtl setting to controls
 * implementing IDriverRtl. The FlipImages overloads mirror images in place, and IsRtl reads the
 * setting from WizardData.
 */
using System.Windows.Forms;
using System.Collections.Generic;

namespace Velneto.LorsaTix.Wizard
{
    internal static class RtlHelper
    {
        /// <summary>
        /// Left-to-right mirroring of contained controls.
        /// </summary>
        public static void FlipControl(Control control, bool flipAnchor = true)
        {
            int num = control.Controls.Count;
            for (int i = 0; i < num; i++)
            {
                // The new left edge is the old gap from the right edge: parent width 400 with
                // child left 10 and width 100 gives 290. Running it twice restores the layout if
                // sizes are unchanged.
                control.Controls[i].Left = control.Width - (control.Controls[i].Left + control.Controls[i].Width);
                if (flipAnchor)
                {
                    FlipAnchor(control.Controls[i]);
                }
            }
        }

        /// <summary>
        /// Left-to-right mirroring of all controls.
        /// </summary>
        public static void FlipControls(Control.ControlCollection controls, bool flipAnchor = true)
        {
            foreach (Control control in controls)
            {
                //RTL
                if (control is IDriverRtl)
                {
                    (control as IDriverRtl).IsRtl = IsRtl();
                }

                // Table and flow layout panels position their own children, so their children are
                // not moved here. Controls in the passed collection are never moved themselves;
                // only the children of these containers are.
                if (control is Panel && !(control is TableLayoutPanel) && !(control is FlowLayoutPanel))
                {
                    FlipControl(control, flipAnchor);
                }

                else if ((control is GroupBox) || (control is TabPage))
                {
                    FlipControl(control, flipAnchor);
                }

                // Recursion follows only Panel-derived controls, so a GroupBox's children are
                // mirrored but not descended into.
                if (control is Panel)
                {
                    FlipControls(control.Controls, flipAnchor);
                }
            }
        }

        /// <summary>
        /// Left-to-right mirroring of bitmaps in ImageList.
        /// </summary>
        public static void FlipImages(ImageList imagelist)
        {
            if (imagelist == null)
            {
                return;
            }
            for (int i = 0; i < imagelist.Images.Count; i++)
            {
                System.Drawing.Image image = imagelist.Images[i];
                // Flips the image object in place and writes it back into the list; calling twice
                // restores the original.
                image.RotateFlip(System.Drawing.RotateFlipType.RotateNoneFlipX);
                imagelist.Images[i] = image;
            }
        }

        /// <summary>
        /// Left-to-right mirroring of bitmaps in List.
        /// </summary>
        public static void FlipImages(List<System.Drawing.Image> imagelist)
        {
            if (imagelist == null)
            {
                return;
            }
            for (int i = 0; i < imagelist.Count; i++)
            {
                System.Drawing.Image image = imagelist[i];
                image.RotateFlip(System.Drawing.RotateFlipType.RotateNoneFlipX);
                imagelist[i] = image;
            }
        }

        /// <summary>
        /// Left-to-right mirroring on the standard anchors.
        /// </summary>
        public static void FlipAnchor(Control control)
        {
            // Only a control anchored to exactly one of Left or Right is swapped, e.g. Top|Left
            // becomes Top|Right; both or neither stay as they are.
            if ((control.Anchor & (AnchorStyles.Left | AnchorStyles.Right)) == AnchorStyles.Left)
            {
                control.Anchor ^= AnchorStyles.Left;
                control.Anchor |= AnchorStyles.Right;
            }
            else if ((control.Anchor & (AnchorStyles.Left | AnchorStyles.Right)) == AnchorStyles.Right)
            {
                control.Anchor ^= AnchorStyles.Right;
                control.Anchor |= AnchorStyles.Left;
            }
        }

        /// <summary>
        /// Check if RTL or not.
        /// </summary>
        public static bool IsRtl()
        {
            // Only the exact string "1" means right-to-left; any other value gives false.
            return WizardData.GetStringApp("IsRtl") == "1";
        }
    }
}
