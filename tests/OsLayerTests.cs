using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.IO.Compression;
using System.Threading;
using System.Windows.Forms;
using Velneto.LorsaTix.OS;
using Xunit;

namespace Velneto.LorsaTix.Tests
{
    /// <summary>
    /// The OS layer's resources, packages, timer, colours and registry on Linux.
    /// </summary>
    public class OsLayerTests
    {
        [Fact]
        public void ResourcesComeFromTheEmbeddedBundlesAndTheNewestBundleWins()
        {
            // tests/Edres: the 2025 bundle and the 2024 bundle both hold Greeting and Count.
            Assert.Equal("new greeting", OsResource.GetString("Greeting"));
            Assert.Equal("new greeting", OsResource.GetString("GREETING"));
            Assert.Equal(42, OsResource.GetNumber("Count"));
            Assert.Equal("42", OsResource.GetString("Count"));
            Assert.Equal("kept", OsResource.GetString("OnlyOld"));
            Assert.Equal(new byte[] { 1, 2, 3, 4, 5 }, OsResource.GetBytes("Blob"));
            using (Bitmap bitmap = OsResource.GetBitmap("Logo"))
            {
                Assert.Equal(new Size(3, 2), bitmap.Size);
                Assert.Equal(Color.FromArgb(255, 0, 0).ToArgb(), bitmap.GetPixel(2, 0).ToArgb());
                Assert.Equal(Color.FromArgb(0, 0, 255).ToArgb(), bitmap.GetPixel(0, 1).ToArgb());
            }
            Assert.True(OsResource.Exists("logo"));
            Assert.False(OsResource.Exists("Missing"));
            Assert.Equal("", OsResource.GetString("Missing"));
            Assert.Equal(0, OsResource.GetNumber("Missing"));
            Assert.Null(OsResource.GetBytes("Greeting"));
            Assert.Null(OsResource.GetBitmap("Count"));
        }

        [Fact]
        public void PackageUnpacksToTheSameFilesAndRefusesAnEntryLeavingTheFolder()
        {
            string strRoot = Env.NewDir("package");
            string strSource = Path.Combine(strRoot, "source");
            Directory.CreateDirectory(Path.Combine(strSource, "sub", "deeper"));
            File.WriteAllText(Path.Combine(strSource, "a.txt"), "top file");
            byte[] abData = new byte[10000];
            new Random(7).NextBytes(abData);
            File.WriteAllBytes(Path.Combine(strSource, "sub", "b.bin"), abData);
            File.WriteAllText(Path.Combine(strSource, "sub", "deeper", "c.jpg"), "image");
            File.SetLastWriteTimeUtc(Path.Combine(strSource, "a.txt"), new DateTime(2020, 5, 6, 7, 8, 9, DateTimeKind.Utc));

            string strPackage = Path.Combine(strRoot, "all.pkg");
            Assert.True(PackageFile.PackageDirectory(strPackage, strSource, true, "01020304"));
            string strVersionPackage, strVersionHeader;
            Assert.True(PackageFile.PackageVersions(strPackage, out strVersionPackage, out strVersionHeader));
            Assert.Equal("01020304", strVersionPackage);
            Assert.Equal("02000000", strVersionHeader);

            string strTarget = Path.Combine(strRoot, "target");
            PackageFile.Unpack(strPackage, strTarget);
            Assert.Equal("top file", File.ReadAllText(Path.Combine(strTarget, "a.txt")));
            Assert.Equal(abData, File.ReadAllBytes(Path.Combine(strTarget, "sub", "b.bin")));
            Assert.Equal("image", File.ReadAllText(Path.Combine(strTarget, "sub", "deeper", "c.jpg")));
            Assert.Equal(new DateTime(2020, 5, 6, 7, 8, 9, DateTimeKind.Utc), File.GetLastWriteTimeUtc(Path.Combine(strTarget, "a.txt")));
            Assert.Equal(3, Directory.GetFiles(strTarget, "*", SearchOption.AllDirectories).Length);

            // Without images the .jpg stays out.
            string strNoImages = Path.Combine(strRoot, "noimages.pkg");
            Assert.True(PackageFile.PackageDirectory(strNoImages, strSource, false, null));
            PackageFile.Unpack(strNoImages, Path.Combine(strRoot, "target2"));
            Assert.False(File.Exists(Path.Combine(strRoot, "target2", "sub", "deeper", "c.jpg")));
            Assert.True(File.Exists(Path.Combine(strRoot, "target2", "sub", "b.bin")));

            // A folder named with a trailing separator packs the same paths.
            string strSeparator = Path.Combine(strRoot, "separator.pkg");
            Assert.True(PackageFile.PackageDirectory(strSeparator, strSource + Path.DirectorySeparatorChar, true, null));
            PackageFile.Unpack(strSeparator, Path.Combine(strRoot, "target4"));
            Assert.Equal(abData, File.ReadAllBytes(Path.Combine(strRoot, "target4", "sub", "b.bin")));

            // An entry whose folder climbs out of the target is refused and nothing is written there.
            PackageHeader packageheader = new PackageHeader();
            Assert.True(packageheader.Add(Path.Combine(strSource, "a.txt"), "../escaped", PackageFileInfo.Action.Copy));
            string strEvil = Path.Combine(strRoot, "evil.pkg");
            using (GZipStream gzipstream = new GZipStream(File.Create(strEvil), CompressionMode.Compress))
            {
                Assert.True(packageheader.WriteHeader(gzipstream));
                byte[] abFile = File.ReadAllBytes(Path.Combine(strSource, "a.txt"));
                gzipstream.Write(abFile, 0, abFile.Length);
            }
            Exception exception = Assert.ThrowsAny<Exception>(() => PackageFile.Unpack(strEvil, Path.Combine(strRoot, "target3")));
            Assert.Contains("Invalid Package Entry", exception.Message);
            Assert.False(Directory.Exists(Path.Combine(strRoot, "escaped")));
            Assert.Throws<Exception>(() => PackageFile.Unpack(Path.Combine(strRoot, "none.pkg"), strTarget));
        }

        private static void Pump(Func<bool> a_funcDone, int a_iMilliseconds)
        {
            Stopwatch stopwatch = Stopwatch.StartNew();
            while (!a_funcDone() && stopwatch.ElapsedMilliseconds < a_iMilliseconds)
            {
                Application.DoEvents();
                Thread.Sleep(5);
            }
        }

        [Fact]
        public void TimerTicksOnTheFormsTimerUntilStopped()
        {
            int iTicks = 0;
            object objectSender = null;
            OsTimer ostimer = new OsTimer(30.9, a_objectSender => { iTicks++; objectSender = a_objectSender; });
            Pump(() => iTicks >= 3, 5000);
            Assert.True(iTicks >= 3);
            System.Windows.Forms.Timer timer = Assert.IsType<System.Windows.Forms.Timer>(objectSender);
            Assert.Equal(30, timer.Interval);
            OsTimer.Stop(ref ostimer);
            Assert.Null(ostimer);
            int iStopped = iTicks;
            Pump(() => false, 200);
            Assert.Equal(iStopped, iTicks);
            OsTimer.Stop(ref ostimer);
        }

        [Fact]
        public void ColorConvertsLexiconStringsAndHsvBothWays()
        {
            Assert.Equal("ff8000", OsColor.ColorToLexicon(Color.FromArgb(10, 255, 128, 0)));
            Assert.Equal("000000", OsColor.ColorToLexicon(Color.Empty));
            Assert.Equal(Color.FromArgb(255, 128, 0), OsColor.ColorFromLexicon("ff8000"));
            Assert.Equal(Color.FromArgb(0, 0x0a, 0xbc), OsColor.ColorFromLexicon("abc"));
            Assert.Equal(Color.FromArgb(0x1, 0x23, 0x45), OsColor.ColorFromLexicon("12345"));
            Assert.Equal(Color.FromArgb(0, 0, 0), OsColor.ColorFromLexicon("1234567"));
            Assert.Equal(Color.FromArgb(0, 0, 0), OsColor.ColorFromLexicon("zz"));
            Assert.Equal(Color.FromArgb(0, 0, 0), OsColor.ColorFromLexicon(null));

            float fHue = 0, fSat = 0, fVal = 0;
            OsColor.RgbToHsv(Color.FromArgb(0, 255, 0), ref fHue, ref fSat, ref fVal);
            Assert.Equal(1 / 3.0, fHue, 4);
            Assert.Equal(1.0, fSat, 4);
            Assert.Equal(1.0, fVal, 4);
            OsColor.RgbToHsv(Color.FromArgb(255, 0, 255), ref fHue, ref fSat, ref fVal);
            Assert.Equal(5 / 6.0, fHue, 4);
            OsColor.RgbToHsv(Color.FromArgb(128, 128, 128), ref fHue, ref fSat, ref fVal);
            Assert.Equal(0.0, fSat, 4);
            Assert.Equal(Color.FromArgb(0, 255, 0), OsColor.HsvToRgb(1 / 3.0F, 1, 1));
            Assert.Equal(Color.FromArgb(0, 0, 0), OsColor.HsvToRgb(0.5F, 1, 0));
            Assert.Equal(Color.FromArgb(127, 127, 127), OsColor.HsvToRgb(0.7F, 0, 0.5F));

            foreach (Color color in new[] { Color.FromArgb(200, 30, 90), Color.FromArgb(12, 240, 180), Color.FromArgb(255, 255, 0), Color.FromArgb(40, 60, 250) })
            {
                OsColor.RgbToHsv(color, ref fHue, ref fSat, ref fVal);
                Color colorBack = OsColor.HsvToRgb(fHue, fSat, fVal);
                Assert.InRange(color.R - colorBack.R, 0, 1);
                Assert.InRange(color.G - colorBack.G, 0, 1);
                Assert.InRange(color.B - colorBack.B, 0, 1);
            }
        }

        [Fact]
        public void RegistryAnswersFailureOffWindows()
        {
            OsReg osreg = new OsReg();
            Assert.False(osreg.Open(OsReg.Key.LocalMachine, "Software\\Velneto"));
            Assert.Equal("fallback", osreg.GetValueString("Anything", "fallback"));
            Assert.False(osreg.DeleteKey("Sub"));
        }
    }
}
