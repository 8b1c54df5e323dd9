using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Velneto.LorsaTix.UI;
using Velneto.LorsaTix.UI.DriverForms;
using Xunit;
using DriverMessageBox = Velneto.LorsaTix.UI.DriverForms.MessageBox;

namespace Velneto.LorsaTix.Tests
{
    /// <summary>
    /// The driver UI's dialogs (under Xvfb): colour picker, message with progress, message box;
    /// and the DPI and right-to-left helpers.
    /// </summary>
    public class DriverDialogsTests
    {
        /// <summary>
        /// Runs a_action on the first open form of type T once the modal loop shows it.
        /// </summary>
        private static System.Windows.Forms.Timer WhenOpen<T>(Action<T> a_action) where T : Form
        {
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 100 };
            Stopwatch stopwatch = Stopwatch.StartNew();
            timer.Tick += (sender, e) =>
            {
                T form = Application.OpenForms.OfType<T>().FirstOrDefault(f => f.Visible);
                if (form != null || stopwatch.ElapsedMilliseconds > 10000)
                {
                    timer.Stop();
                    if (form != null) a_action(form); else foreach (Form formOpen in Application.OpenForms.OfType<T>().ToList()) formOpen.Close();
                }
            };
            timer.Start();
            return timer;
        }

        [Fact]
        public void ColorPanelOpensThePickerAndReportsTheChosenLexiconColor()
        {
            DriverPanelColor driverpanelcolor = new DriverPanelColor { SettingName = "d_color", Size = new Size(40, 20) };
            DriverFormBase driverformbase = DriverFormsTests.Show(driverpanelcolor);
            try
            {
                driverpanelcolor.SetValue(new Velneto.LorsaTix.UI.XmlTaskInterface.ValueItem("d_color", "3366cc"));
                Assert.Equal(Color.FromArgb(0x33, 0x66, 0xcc).ToArgb(), driverpanelcolor.BackColor.ToArgb());
                List<string> listChanges = new List<string>();
                driverpanelcolor.SettingChanged += (sender, e) => listChanges.Add(e.SettingName + "=" + e.NewValue);
                string strPicked = null;
                using (WhenOpen<ColorPickerForm>(colorpickerform =>
                {
                    ((NumericUpDown)colorpickerform.Controls.Find("m_numericupdownRed", true).Single()).Value = 255;
                    ((NumericUpDown)colorpickerform.Controls.Find("m_numericupdownGreen", true).Single()).Value = 128;
                    ((NumericUpDown)colorpickerform.Controls.Find("m_numericupdownBlue", true).Single()).Value = 0;
                    strPicked = colorpickerform.GetColorLexicon();
                    ((Button)colorpickerform.Controls.Find("m_driverbuttonOk", true).Single()).PerformClick();
                }))
                {
                    driverpanelcolor.PerformClick(driverformbase);
                }
                Assert.Equal("ff8000", strPicked);
                Assert.Equal(new[] { "d_color=ff8000" }, listChanges);

                // locked, the see-through panel over the form takes the click meant for the colour panel
                Point pointPanel = new Point(driverpanelcolor.Left + 5, driverpanelcolor.Top + 5);
                DriverFormBase.TransparentPanel.EnablePanel(driverformbase, true);
                Assert.IsType<DriverFormBase.TransparentPanel>(driverformbase.GetChildAtPoint(pointPanel, GetChildAtPointSkip.Invisible));
                DriverFormBase.TransparentPanel.EnablePanel(driverformbase, false);
                Assert.Same(driverpanelcolor, driverformbase.GetChildAtPoint(pointPanel, GetChildAtPointSkip.Invisible));

                // cancelled, nothing is reported
                using (WhenOpen<ColorPickerForm>(colorpickerform => ((Button)colorpickerform.Controls.Find("m_driverbuttonCancel", true).Single()).PerformClick()))
                {
                    driverpanelcolor.PerformClick(driverformbase);
                }
                Assert.Single(listChanges);
            }
            finally
            {
                driverformbase.Dispose();
            }
        }

        [Fact]
        public void MessageShowFormRunsItsProgressAndClearButton()
        {
            using (MessageShowForm messageshowform = new MessageShowForm("SHOW_MESSAGE_WITH_PROGRESS_BAR", "Warming up", "2", "Stop"))
            {
                int iCleared = 0;
                messageshowform.ClearEvent = () => iCleared++;
                messageshowform.Show();
                ProgressBar progressbar = messageshowform.Controls.OfType<ProgressBar>().Single();
                Button button = messageshowform.Controls.OfType<Button>().Single();
                Assert.True(progressbar.Visible && button.Visible);
                Assert.Equal("Stop", button.Text);
                Stopwatch stopwatch = Stopwatch.StartNew();
                while (progressbar.Value < progressbar.Maximum && stopwatch.ElapsedMilliseconds < 6000)
                {
                    Application.DoEvents();
                    System.Threading.Thread.Sleep(50);
                }
                Assert.Equal(2, progressbar.Value);
                button.PerformClick();
                Assert.Equal(1, iCleared);
            }
            // a message only: no progress, no button
            using (MessageShowForm messageshowform = new MessageShowForm("SHOW_MESSAGE_ONLY", "Ready", "0", null))
            {
                messageshowform.Show();
                Assert.False(messageshowform.Controls.OfType<ProgressBar>().Single().Visible || messageshowform.Controls.OfType<Button>().Single().Visible);
            }
        }

        [Fact]
        public void MessageBoxShowsAMessageBoxFormOverTheDriverForm()
        {
            DriverFormBase driverformbase = DriverFormsTests.Show();
            try
            {
                driverformbase.Activate();
                Assert.Same(driverformbase, DriverFormBase.MessageBoxParent());
                string strText = null;
                Form formOwner = null;
                DialogResult dialogresult;
                using (WhenOpen<MessageBoxForm>(messageboxform =>
                {
                    strText = messageboxform.Text;
                    formOwner = messageboxform.Owner;
                    messageboxform.DialogResult = DialogResult.No;
                }))
                {
                    dialogresult = DriverMessageBox.Show("Replace the paper?", "Scanner", MessageBoxButtons.YesNo);
                }
                Assert.Equal(DialogResult.No, dialogresult);
                Assert.Equal("Scanner", strText);
                Assert.Same(driverformbase, formOwner);
            }
            finally
            {
                driverformbase.Dispose();
            }
            Assert.Null(DriverFormBase.MessageBoxParent());
        }

        [Fact]
        public void DpiHelpersLeaveSizesAloneOffWindowsAndRtlMirrorsImages()
        {
            using (Form form = new Form())
            using (Bitmap bitmap = new Bitmap(20, 10))
            {
                DpiAware.Configure();
                Assert.False(DpiAware.IsHiRes(form));
                Assert.Equal(new Size(30, 40), DpiAware.Scale(new Size(30, 40), form));
                Assert.Same(bitmap, DpiAware.ConvertImage(bitmap, form, "dpi_test"));
            }

            // right-to-left mirrors a tree's images, and back
            Bitmap bitmapArrow = new Bitmap(8, 8);
            using (Graphics graphics = Graphics.FromImage(bitmapArrow))
            {
                graphics.Clear(Color.White);
                graphics.FillRectangle(Brushes.Black, 0, 0, 2, 8);
            }
            using (ImageList imagelist = new ImageList { ColorDepth = ColorDepth.Depth24Bit, ImageSize = new Size(8, 8) })
            using (DriverTreeView drivertreeview = new DriverTreeView { ImageList = imagelist })
            {
                imagelist.Images.Add(bitmapArrow);
                Func<int, int> blackAt = x => ((Bitmap)imagelist.Images[0]).GetPixel(x, 4).R;
                Assert.Equal(new[] { 0, 255 }, new[] { blackAt(0), blackAt(7) });
                drivertreeview.IsRtl = true;
                Assert.Equal(new[] { 255, 0 }, new[] { blackAt(0), blackAt(7) });
                Assert.Equal(RightToLeft.Yes, drivertreeview.RightToLeft);
                drivertreeview.IsRtl = false;
                Assert.Equal(new[] { 0, 255 }, new[] { blackAt(0), blackAt(7) });
            }
        }
    }
}
