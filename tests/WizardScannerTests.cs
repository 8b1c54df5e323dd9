using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using Velneto.LorsaTix.OS;
using Velneto.LorsaTix.OS.Xml;
using Velneto.LorsaTix.Wizard;
using Xunit;

namespace Velneto.LorsaTix.Tests
{
    public class WizardScannerTests
    {
        /// <summary>
        /// Puts the scanner driver stand-in where DriverDll looks for the wizard's model.
        /// </summary>
        static void InstallDriver(string model)
        {
            WizardData.MfgDir = "velneto";
            WizardData.ModelDir = model;
            string dll = Path.Combine(OsCfg.GetSpecialFolder(Environment.SpecialFolder.System), "velneto", model, "lib", "driver.dll");
            Directory.CreateDirectory(Path.GetDirectoryName(dll));
            File.Copy(WizardEnv.DeviceStub, dll, true);
        }

        [Fact]
        public void TestScanGivesOneJpegOfFrontAndRearInTheLogFolder()
        {
            WizardEnv.Init();
            InstallDriver("scan");
            WizardData.SettingModelNumber = "";
            WizardData.SettingSerialNumber = "";
            var scanner = new WizardScanner();
            try
            {
                Assert.Equal(OsXmlTask.Status.Success, scanner.Open());
                Assert.Equal("StubScan 100", WizardData.SettingModelNumber);
                Assert.Equal("STUB00000001", WizardData.SettingSerialNumber);
                string file = null;
                Assert.Equal(OsXmlTask.Status.Success, scanner.ScanImage(ref file));
                Assert.Equal(OsCfg.GetLogFile("both.jpg"), file);
                Assert.False(File.Exists(OsCfg.GetLogFile("front.jpg")));
                Assert.False(File.Exists(OsCfg.GetLogFile("rear.jpg")));
                using (var image = new Bitmap(file))
                {
                    Assert.Equal(ImageFormat.Jpeg.Guid, image.RawFormat.Guid);
                    // two pages side by side with a quarter inch around and between them
                    int margin = (int)(0.25f * image.HorizontalResolution);
                    Assert.True(image.Width > 2 * image.Height / 2, "front and rear side by side");
                    int blueLeft = 0, redLeft = 0, blueRight = 0, redRight = 0, y = image.Height / 2;
                    for (int x = margin + 10; x < image.Width / 2 - 10; x++)
                    {
                        Color left = image.GetPixel(x, y), right = image.GetPixel(image.Width - 1 - x, y);
                        if (left.B > left.R + 60) blueLeft++;
                        if (left.R > left.B + 60) redLeft++;
                        if (right.B > right.R + 60) blueRight++;
                        if (right.R > right.B + 60) redRight++;
                    }
                    Assert.True(blueLeft > 100 && redLeft == 0, "front page (blue) on the left");
                    Assert.True(redRight > 100 && blueRight == 0, "rear page (red) on the right");
                    Assert.True(image.GetPixel(margin / 2, image.Height / 2).GetBrightness() > 0.9f, "white margin");
                }
            }
            finally { scanner.Close(); }
        }

        [Fact]
        public void BusyOrMissingScannerGivesItsError()
        {
            WizardEnv.Init();
            InstallDriver("busy");
            Environment.SetEnvironmentVariable("DEVICE_STUB_BUSY", "1");
            var scanner = new WizardScanner();
            try
            {
                Assert.Equal(OsXmlTask.Status.Busy, scanner.Open());
            }
            finally
            {
                Environment.SetEnvironmentVariable("DEVICE_STUB_BUSY", null);
                scanner.Close();
            }

            WizardData.ModelDir = "nothing-installed";
            Assert.Equal(OsXmlTask.Status.Fail, new WizardScanner().Open());
        }
    }
}
