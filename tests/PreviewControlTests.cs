using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Velneto.LorsaTix.OS;
using Velneto.LorsaTix.UI;
using Velneto.LorsaTix.UI.DriverForms;
using Velneto.LorsaTix.UI.XmlTaskInterface;
using Xunit;

namespace Velneto.LorsaTix.Tests
{
    /// <summary>
    /// The scan preview (under Xvfb): the page with its rulers and zoom, and the selection frame a
    /// user drags, sizes and turns, kept in step with the driver's window settings.
    /// </summary>
    public class PreviewControlTests
    {
        private static IEnumerable<Control> All(Control a_control)
        {
            foreach (Control control in a_control.Controls)
            {
                yield return control;
                foreach (Control controlChild in All(control))
                {
                    yield return controlChild;
                }
            }
        }

        [Fact]
        public void PreviewShowsThePageAndKeepsTheFrameInStepWithTheDriver()
        {
            DriverNumericUpDown[] adrivernumericupdown = new[] { "imageoffsetx", "imageoffsety", "imagewidth", "imageheight", "imageskewangle" }
                .Select(s => new DriverNumericUpDown { SettingName = s, Maximum = 100000 }).ToArray();
            DriverToolStripButton drivertoolstripbuttonCenter = new DriverToolStripButton(), drivertoolstripbuttonRotate = new DriverToolStripButton(), drivertoolstripbuttonZoomIn = new DriverToolStripButton();
            ToolStrip toolstrip = new ToolStrip { Dock = DockStyle.Top };
            toolstrip.Items.AddRange(new ToolStripItem[] { drivertoolstripbuttonCenter, drivertoolstripbuttonRotate, drivertoolstripbuttonZoomIn });
            DriverPreviewControl driverpreviewcontrol = new DriverPreviewControl
            {
                Location = new Point(0, 40), Size = new Size(432, 432), KdsSettingNameFrameId = "windowtag", KdsSettingNameResolution = "resolution", KdsSettingNameUnits = "units",
                KdsFrameOffsetX = adrivernumericupdown[0], KdsFrameOffsetY = adrivernumericupdown[1], KdsFrameWidth = adrivernumericupdown[2], KdsFrameHeight = adrivernumericupdown[3], KdsFrameAngle = adrivernumericupdown[4],
                KdsToolCenter = drivertoolstripbuttonCenter, KdsToolRotate = drivertoolstripbuttonRotate, KdsToolZoomIn = drivertoolstripbuttonZoomIn
            };
            DriverFormBase driverformbase = DriverFormsTests.Show(driverpreviewcontrol, toolstrip);
            try
            {
                DriverControlManager drivercontrolmanager = new DriverControlManager();
                drivercontrolmanager.DiscoverControls(driverformbase);
                drivercontrolmanager.SetRanges(new RangeItem("imageoffsetx", 0, 10200, 12));
                drivercontrolmanager.SetRanges(new RangeItem("imageoffsety", 0, 13200, 12));
                drivercontrolmanager.SetRanges(new RangeItem("imagewidth", 600, 10200, 12));
                drivercontrolmanager.SetRanges(new RangeItem("imageheight", 600, 13200, 12));
                drivercontrolmanager.SetRanges(new RangeItem("imageskewangle", -450000, 450000, 10000));
                drivercontrolmanager.SetAccesses(new AccessItem("imageskewangle", "readwrite"));
                drivercontrolmanager.SetWindows(new List<Window> { new Window("1", 1200, 1200, 6000, 2400, 0) });
                foreach (string[] astr in new[] { new[] { "windowtag", "1" }, new[] { "resolution", "100 dpi" }, new[] { "units", "inches" },
                    new[] { "imageoffsetx", "1200" }, new[] { "imageoffsety", "1200" }, new[] { "imagewidth", "6000" }, new[] { "imageheight", "2400" } })
                {
                    drivercontrolmanager.SetValues(new ValueItem(astr[0], astr[1]));
                }
                List<ValueItem> listvalueitemSent = new List<ValueItem>();
                driverpreviewcontrol.SettingChanged += (sender, e) => listvalueitemSent.AddRange(e.ValueItemList ?? new List<ValueItem> { new ValueItem(e.SettingName, e.NewValue) });

                // the page, fitted: a letter page at 100 dpi
                Bitmap bitmap = new Bitmap(850, 1100);
                bitmap.SetResolution(100, 100);
                driverpreviewcontrol.Image = bitmap;
                Assert.True(driverpreviewcontrol.ZoomToFit(-1, -1) >= PreviewControl.MIN_ZOOM_LEVEL);
                PictureBox picturebox = All(driverpreviewcontrol).OfType<PictureBox>().Single();
                Assert.NotNull(picturebox.Image);
                RulerControl rulercontrol = All(driverpreviewcontrol).OfType<RulerControl>().First();
                double dScale = rulercontrol.ZoomFactor;
                Assert.Equal((int)(10200 * dScale), picturebox.Width);

                // the rulers follow the driver's unit
                foreach (string[] astr in new[] { new[] { "centimeters", "Centimeters" }, new[] { "pixels", "Pixels" }, new[] { "inches", "Inches" } })
                {
                    drivercontrolmanager.SetValues(new ValueItem("units", astr[0]));
                    Assert.All(All(driverpreviewcontrol).OfType<RulerControl>(), r => Assert.Equal(astr[1], r.Unit.ToString()));
                    Assert.True(rulercontrol.Divisions >= 4 && rulercontrol.MajorInterval >= 1);
                    using (Bitmap bitmapRuler = new Bitmap(rulercontrol.Width, rulercontrol.Height))
                    {
                        rulercontrol.DrawToBitmap(bitmapRuler, new Rectangle(Point.Empty, bitmapRuler.Size));
                    }
                }
                Assert.Equal(100, All(driverpreviewcontrol).OfType<RulerControl>().Select(r => r.Resolution).Distinct().Single());

                // a drag inside the frame moves it by whole steps
                Func<int, int, MouseEventArgs> mouse = (x, y) => new MouseEventArgs(MouseButtons.Left, 1, x, y, 0);
                Point pointInside = new Point((int)((1200 + 3000) * dScale), (int)((1200 + 1200) * dScale));
                DriverFormsTests.On(picturebox, "OnMouseDown", mouse(pointInside.X, pointInside.Y));
                DriverFormsTests.On(picturebox, "OnMouseMove", mouse(pointInside.X + 20, pointInside.Y + 10));
                DriverFormsTests.On(picturebox, "OnMouseUp", mouse(pointInside.X + 20, pointInside.Y + 10));
                int iX = Convert.ToInt32(listvalueitemSent.Last(v => v.Id == "imageoffsetx").Value);
                int iY = Convert.ToInt32(listvalueitemSent.Last(v => v.Id == "imageoffsety").Value);
                Assert.True(iX > 1200 && iX % 12 == 0 && iY > 1200 && iY % 12 == 0, iX + "," + iY);
                Assert.Equal(new decimal[] { iX, iY }, new[] { adrivernumericupdown[0].Value, adrivernumericupdown[1].Value });

                // a drag far right stops at the page's edge
                listvalueitemSent.Clear();
                pointInside = new Point((int)((iX + 3000) * dScale), (int)((iY + 1200) * dScale));
                DriverFormsTests.On(picturebox, "OnMouseDown", mouse(pointInside.X, pointInside.Y));
                DriverFormsTests.On(picturebox, "OnMouseMove", mouse(pointInside.X + 1000, pointInside.Y));
                DriverFormsTests.On(picturebox, "OnMouseUp", mouse(pointInside.X + 1000, pointInside.Y));
                int iXEdge = Convert.ToInt32(listvalueitemSent.Last(v => v.Id == "imageoffsetx").Value);
                Assert.True(iXEdge <= 10200 - 6000 && iXEdge > 10200 - 6000 - 2 * 12 && iXEdge % 12 == 0, iXEdge.ToString());

                // the bottom-right grip sizes it, by steps, within the limits
                drivercontrolmanager.SetValues(new ValueItem("imageoffsetx", "1200"));
                Application.DoEvents();
                listvalueitemSent.Clear();
                Point pointGrip = new Point((int)((1200 + 6000) * dScale), (int)((iY + 2400) * dScale));
                DriverFormsTests.On(picturebox, "OnMouseDown", mouse(pointGrip.X, pointGrip.Y));
                DriverFormsTests.On(picturebox, "OnMouseMove", mouse(pointGrip.X + 2000, pointGrip.Y + 15));
                DriverFormsTests.On(picturebox, "OnMouseUp", mouse(pointGrip.X + 2000, pointGrip.Y + 15));
                // the limit is the page's edge on screen, to the pixel
                int iWidthEdge = Convert.ToInt32(listvalueitemSent.Last(v => v.Id == "imagewidth").Value);
                Assert.True(iWidthEdge % 12 == 0 && Math.Abs(1200 + iWidthEdge - 10200) <= 1 / dScale, iWidthEdge.ToString());
                int iHeight = Convert.ToInt32(listvalueitemSent.Last(v => v.Id == "imageheight").Value);
                Assert.True(iHeight > 2400 && iHeight % 12 == 0, iHeight.ToString());

                // a turn by the tool button swaps width and height; center puts it in the middle
                drivercontrolmanager.SetValues(new ValueItem("imagewidth", "6000"));
                drivercontrolmanager.SetValues(new ValueItem("imageheight", "2400"));
                listvalueitemSent.Clear();
                drivertoolstripbuttonRotate.PerformClick();
                Assert.Equal(new[] { "2400", "6000" }, new[] { listvalueitemSent.Last(v => v.Id == "imagewidth").Value, listvalueitemSent.Last(v => v.Id == "imageheight").Value });
                drivercontrolmanager.SetValues(new ValueItem("imagewidth", "2400"));
                drivercontrolmanager.SetValues(new ValueItem("imageheight", "6000"));
                listvalueitemSent.Clear();
                drivertoolstripbuttonCenter.PerformClick();
                Assert.Equal("3900", listvalueitemSent.Last(v => v.Id == "imageoffsetx").Value);

                // locked, the preview takes no drag
                drivercontrolmanager.SetValues(new ValueItem("imageoffsetx", "3900"));
                listvalueitemSent.Clear();
                DriverFormBase.TransparentPanel.EnablePanel(driverformbase, true);
                pointInside = new Point((int)((3900 + 1200) * dScale), (int)((iY + 3000) * dScale));
                DriverFormsTests.On(picturebox, "OnMouseDown", mouse(pointInside.X, pointInside.Y));
                DriverFormsTests.On(picturebox, "OnMouseMove", mouse(pointInside.X + 30, pointInside.Y));
                DriverFormsTests.On(picturebox, "OnMouseUp", mouse(pointInside.X + 30, pointInside.Y));
                Assert.Empty(listvalueitemSent);
                DriverFormBase.TransparentPanel.EnablePanel(driverformbase, false);

                // the rotate grip turns it by whole angle steps (1/10000 degree)
                listvalueitemSent.Clear();
                object objectFrame = DriverFormsTests.Protected(driverpreviewcontrol, "CurrentSelectionFrame");
                Rectangle rectangleGrip = (Rectangle)objectFrame.GetType().GetField("m_rectangleGripRotate", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(objectFrame);
                Point pointRotate = new Point(rectangleGrip.X + rectangleGrip.Width / 2, rectangleGrip.Y + rectangleGrip.Height / 2);
                DriverFormsTests.On(picturebox, "OnMouseDown", mouse(pointRotate.X, pointRotate.Y));
                DriverFormsTests.On(picturebox, "OnMouseMove", mouse(pointRotate.X - 12, pointRotate.Y + 6));
                DriverFormsTests.On(picturebox, "OnMouseUp", mouse(pointRotate.X - 12, pointRotate.Y + 6));
                int iAngle = Convert.ToInt32(listvalueitemSent.Last(v => v.Id == "imageskewangle").Value);
                Assert.True(iAngle != 0 && iAngle % 10000 == 0 && Math.Abs(iAngle) <= 450000, iAngle.ToString());
                // by the angle the grip was turned through about the top-left grip, to the nearest degree
                Point pointPivot = ((Rectangle)objectFrame.GetType().GetField("m_rectangleGripTopLeft", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).GetValue(objectFrame)).Location;
                Func<Point, double> angleOf = p => 180 / Math.PI * Math.Atan2(p.Y - pointPivot.Y, p.X - pointPivot.X);
                Assert.Equal(Math.Round(angleOf(new Point(pointRotate.X - 12, pointRotate.Y + 6)) - angleOf(rectangleGrip.Location)), iAngle / 10000);

                // zoom in doubles the page on screen
                int iWidth = picturebox.Width;
                drivertoolstripbuttonZoomIn.PerformClick();
                Assert.Equal(driverpreviewcontrol.ZoomLevel, Math.Round(driverpreviewcontrol.ZoomLevel));
                Assert.True(picturebox.Width > iWidth);

                // a black and white page (an indexed bitmap) is shown too
                Bitmap bitmapBitonal = new Bitmap(850, 1100, System.Drawing.Imaging.PixelFormat.Format1bppIndexed);
                bitmapBitonal.SetResolution(100, 100);
                driverpreviewcontrol.Image = bitmapBitonal;
                driverpreviewcontrol.ZoomToFit(-1, -1);
                Assert.Equal((int)(10200 * rulercontrol.ZoomFactor), picturebox.Image.Width);
            }
            finally
            {
                driverformbase.Dispose();
            }
        }
    }
}
