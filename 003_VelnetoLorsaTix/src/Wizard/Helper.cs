/*
 * Holds process-wide static state and helpers for a Windows Forms wizard. Init derives the root,
 * data and uninstaller paths from the running assembly's folder, opens a per-wizard ini, picks the
 * UI language, applies an optional icon and loads the wizard XML; the path properties and
 * SetLanguage depend on that call. RunExe launches a program synchronously and maps its exit code
 * onto WizardData.WizardError.Codes. LoadImage, LoadImageDraw and LoadImageIntoControl form one
 * pipeline that composes an image and optional title and body text into a bitmap, assigns it to a
 * control and remembers which file each control last showed. The form passed to Init is shared by
 * the wait-cursor, icon and image code.
 */
using System;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using Velneto.LorsaTix.OS;
using Velneto.LorsaTix.OS.Logging;
using Velneto.LorsaTix.Wizard;
using System.Globalization;
using System.Threading;
using System.Collections.Generic;
using System.Drawing;

namespace Velneto.LorsaTix.Wizard
{
    /// <summary>
    /// Every member is static, so all callers share one form, one set of paths and one image cache.
    /// </summary>
    [ComVisible(true)]
    public static class Helper
    {
        /// <summary>
        /// Combined Enabled and Visible state applied by ShowButton: Hidden also disables the
        /// button, while Disabled keeps it visible but not clickable.
        /// </summary>
        public enum ButtonVisibility
        {
            Hidden,
            Enabled,
            Disabled,
        }
        /// <summary>
        /// Must run before the path properties, SetLanguage or OverrideLanguage are used, because
        /// it creates _oscfgini on every path and SetLanguage reads it. filename is the shared stem
        /// for the .xml and .ico under data and the .ini in the root; noFileOk is passed through to
        /// WizardData.ReadXml.
        /// </summary>
        public static void Init(Form form, string filename, bool noFileOk = false)
        {
            _form = form;

            //
            // get root from net folder
            //
            var baseFolder = OsFile.PathRemoveTrailingSlash(AppDomain.CurrentDomain.BaseDirectory);
            // Cleared first so that an empty base folder leaves it empty and sends Init down the
            // fallback branch.
            _netDirectory = "";
            if (!string.IsNullOrEmpty(baseFolder))
            {
                _netDirectory = OsFile.PathSplit(baseFolder);
                // Only these three values are accepted; anything else blanks _netDirectory, which
                // in turn leaves the root empty below.
                if (_netDirectory != "net2" && _netDirectory != "net4" && _netDirectory != "net6")
                {
                    OsLog.WriteDebugMessage("invalid net folder: " + _netDirectory);
                    _netDirectory = "";
                }
                // The root is taken from PathBase of the base folder, not from the base folder
                // itself.
                baseFolder = OsFile.PathBase(baseFolder);
            }

            // Fallback: all paths stay empty, and an Ini on an empty path is still created so
            // SetLanguage can run; the icon and the wizard XML are not loaded.
            if (string.IsNullOrEmpty(baseFolder) || string.IsNullOrEmpty(_netDirectory))
            {
                _rootDirectory = "";
                _wizardXml = "";
                _oscfgini = new Ini("");
                _unwizardDirectory = "";
                SetLanguage();
                return;
            }

            // The root must be assigned before DataDirectory is read on the next lines, because
            // DataDirectory is built from RootDirectory.
            _rootDirectory = baseFolder;
            OsLog.WriteDebugMessage("root directory: " + _rootDirectory);
            _wizardXml = OsFile.PathAppend(DataDirectory, filename + ".xml");
            _oscfgini = new Ini(OsFile.PathAppend(OsFile.PathSet(RootDirectory), filename + ".ini"));

            // The uninstaller folder is "unwizard" appended to PathBase of the root.
            _unwizardDirectory = OsFile.PathBase(OsFile.PathSet(RootDirectory));
            _unwizardDirectory = OsFile.PathAppend(_unwizardDirectory, "unwizard");

            // Icon and language are applied before the XML is read; ReadXml runs last.
            LoadIcon(filename + ".ico");
            SetLanguage();
            WizardData.ReadXml(_wizardXml, noFileOk);
        }
        /// <summary>
        /// Stores a language that is used when the ini has no ForceLanguage, and reapplies the
        /// selection at once.
        /// </summary>
        public static void OverrideLanguage(string a_strLanguage)
        {
            _langOverride = a_strLanguage;
            SetLanguage();
        }
        /// <summary>
        /// Chooses the UI culture in priority order: ForceLanguage from the ini, then the override,
        /// then the brand default. Only the current thread's CurrentUICulture is changed, so other
        /// threads keep theirs.
        /// </summary>
        public static void SetLanguage()
        {
            var forceLang = _oscfgini.GetString("ForceLanguage", null);
            string language;

            if (!string.IsNullOrEmpty(forceLang))
            {
                OsLog.WriteDebugMessage("language - force: " + forceLang + ", is: " + Thread.CurrentThread.CurrentUICulture.EnglishName);
                language = forceLang;
            }
            else if (!string.IsNullOrEmpty(_langOverride))
            {
                language = _langOverride;
                OsLog.WriteDebugMessage("language - override: " + language + ", is: " + Thread.CurrentThread.CurrentUICulture.EnglishName);
            }
            else
            {
                // With no forced or overridden language, the OS culture is kept when the app ships
                // resources for it; the brand default is applied only otherwise.
                language = OsCfg.Brand.DefaultLanguageIso;

                // No brand default means the OS culture is left as it is.
                if (string.IsNullOrEmpty(language))
                {
                    OsLog.WriteDebugMessage("langauge - OS is: " + Thread.CurrentThread.CurrentUICulture.EnglishName);
                    return;
                }

                // Support language code validation for Chinese Simplified and Chinese Traditional
                string uiCodeName = Thread.CurrentThread.CurrentUICulture.Name;

                // Maps the OS culture names to the folder names checked below; for example zh-CN
                // is looked up as a zh-CHS folder.
                if (uiCodeName == "zh-CN")
                {
                    uiCodeName = "zh-CHS";
                }
                if (uiCodeName == "zh-TW")
                {
                    uiCodeName = "zh-CHT";
                }
                // Neutral part before the first hyphen, e.g. fr-CA gives fr; a name without a
                // hyphen is used whole.
                string lname = uiCodeName.Split(new string[] { "-" }, StringSplitOptions.None)[0];
                var exepath = OsFile.PathRemoveTrailingSlash(AppDomain.CurrentDomain.BaseDirectory);
                // A subfolder named after the culture next to the executable counts as support.
                // Example: for fr-CA an fr-CA folder is tried, then fr; if neither exists and the
                // language is not en, execution falls through to apply the brand default.
                if (Directory.Exists(OsFile.PathAppend(exepath, uiCodeName)))
                {
                    OsLog.WriteDebugMessage("language - exact is supported: " + Thread.CurrentThread.CurrentUICulture.EnglishName);
                    return;
                }
                else if (Directory.Exists(OsFile.PathAppend(exepath, lname)))
                {
                    OsLog.WriteDebugMessage("language - neutral is supported: " + Thread.CurrentThread.CurrentUICulture.EnglishName);
                    return;
                }
                else if (lname == "en")
                {
                    OsLog.WriteDebugMessage("language - OS is English: " + Thread.CurrentThread.CurrentUICulture.EnglishName);
                    return;
                }

                OsLog.WriteDebugMessage("language - OS not supported, use default langauge: " + language + ", is: " + Thread.CurrentThread.CurrentUICulture.EnglishName);
            }

            // Reached for a forced, overridden or brand-default language; on success the method
            // ends here.
            try
            {
                Thread.CurrentThread.CurrentUICulture = new CultureInfo(language);
                OsLog.WriteDebugMessage("langauge is now: " + Thread.CurrentThread.CurrentUICulture.EnglishName);
                return;
            }
            catch { OsLog.WriteMessage("unable to force language: " + language); }

            // https://stackoverflow.com/questions/20709009/cultureinfo-chs-chinese-simplifiedchinese
            // for os, CHS is zh-hans, CHT is zh-hant
            // try the old identifiers for XP
            if (OsCfg.IsWindowsXp())
            {
                // The retry list is filled only for zh-Hans and zh-Hant; any other language that
                // failed leaves it empty and the culture unchanged.
                List<string> names = new List<string>();

                if (language == "zh-Hans") { names.Add("zh-CN"); names.Add("zh-CHS"); }
                else if (language == "zh-Hant") { names.Add("zh-TW"); names.Add("zh-CHT"); }

                // Tries each alternative in order and stops at the first that can be constructed;
                // if all fail, CurrentUICulture keeps its previous value.
                foreach (var name in names)
                {
                    try
                    {
                        OsLog.WriteDebugMessage("language - try langauge: " + name + ", is: " + Thread.CurrentThread.CurrentUICulture.EnglishName);
                        Thread.CurrentThread.CurrentUICulture = new CultureInfo(name);
                        OsLog.WriteDebugMessage("langauge is now: " + Thread.CurrentThread.CurrentUICulture.EnglishName);
                        return;
                    }
                    catch { OsLog.WriteMessage("unable to force language: " + name); }
                }
            }
        }
        /// <summary>
        /// Does nothing when called off the control's UI thread: InvokeRequired returns early
        /// instead of marshalling, so callers must be on the UI thread.
        /// </summary>
        public static void ShowButton(Button button, ButtonVisibility visibility)
        {
            if (button.InvokeRequired)
            {
                return;
            }

            switch (visibility)
            {
                case ButtonVisibility.Hidden:
                    button.Enabled = false;
                    button.Visible = false;
                    return;

                case ButtonVisibility.Enabled:
                    button.Enabled = true;
                    button.Visible = true;
                    return;

                case ButtonVisibility.Disabled:
                    button.Enabled = false;
                    button.Visible = true;
                    return;
            }

            // Reached only for a value outside the three enum members, which is treated like
            // Hidden.
            button.Enabled = false;
            button.Visible = false;
        }
        /// <summary>
        /// Starts filename with parameters, blocks until it exits and returns the exit code as a
        /// WizardError code. exitCode stays -2 when the checks fail or the process cannot be
        /// started, and those paths return Unexpected.
        /// </summary>
        public static WizardData.WizardError.Codes RunExe(string filename, string parameters, out int exitCode, List<int> exitCodesToSkip = null, int exitCodeSuccess = 0, bool exitCodeIsOlderIsOk = false)
        {
            Process proc;
            WizardData.WizardError.Codes wizardError;
            exitCode = -2;
            // The using block disposes the Process on every return path, including the early ones
            // inside it.
            using (proc = new Process())
            {
                if (string.IsNullOrEmpty(filename))
                {
                    OsLog.WriteMessage("no exe given to launch");
                    return WizardData.WizardError.Codes.Unexpected;
                }

                if (!OsFile.Exists(filename))
                {
                    OsLog.WriteMessage("the exe does not exist: " + filename);
                    return WizardData.WizardError.Codes.Unexpected;
                }

                // ProcessStartInfo gets an empty argument string rather than null.
                if (parameters == null) parameters = "";

                proc.StartInfo = new System.Diagnostics.ProcessStartInfo(filename, parameters);
                OsLog.WriteDebugMessage("   execute: " + filename + " " + parameters);

                try
                {
                    if (!proc.Start())
                    {
                        OsLog.WriteMessage("   ***could not start setup");
                        return WizardData.WizardError.Codes.Unexpected;
                    }

                    // Waits with no timeout; a child that never exits blocks this call
                    // indefinitely.
                    proc.WaitForExit();
                    exitCode = proc.ExitCode;
                    // Listed codes are rewritten to exitCodeSuccess before anything else, so both
                    // the out value and the returned code show success. Example: with
                    // exitCodesToSkip {5} and exitCodeSuccess 0, an exit of 5 is reported as 0.
                    if (exitCodesToSkip != null && exitCodesToSkip.Contains(exitCode))
                    {
                        OsLog.WriteDebugMessage("   ignore return code: " + exitCode.ToString());
                        exitCode = exitCodeSuccess;
                    }
                    OsLog.WriteDebugMessage("   exe finished running: " + exitCode.ToString());
                    if (exitCode != exitCodeSuccess)
                    {
                        // exitCodeIsOlderIsOk only changes which message is logged; exit code 2 is
                        // still returned unchanged.
                        if (exitCodeIsOlderIsOk && exitCode == 2)
                        {
                            OsLog.WriteDebugMessageAlways("   ignoring version is older exit code: " + exitCode.ToString());
                        }
                        else
                        {
                            OsLog.WriteMessage("exe return error: " + exitCode.ToString());
                        }
                    }
                }
                catch (System.Exception e)
                {
                    OsLog.WriteMessage("   ***exception starting exe: " + filename + "\n" + e.Message);
                    return WizardData.WizardError.Codes.Unexpected;
                }

                // The result is the exit code itself when it matches a Codes member, otherwise
                // Unexpected; this mapping does not consider exitCodeSuccess.
                if (!Enum.IsDefined(typeof(WizardData.WizardError.Codes), exitCode))
                {
                    wizardError = WizardData.WizardError.Codes.Unexpected;
                    OsLog.WriteDebugMessage("exe exit code not known: " + exitCode.ToString());
                }
                else wizardError = (WizardData.WizardError.Codes)exitCode;
            }

            return wizardError;
        }
        public static string RootDirectory
        {
            get { return _rootDirectory; }
        }
        /// <summary>
        /// Recomputed from RootDirectory on each read, so it follows the root set by Init.
        /// </summary>
        public static string DataDirectory
        {
            get { return OsFile.PathAppend(RootDirectory, "data"); }
        }
        public static string NetDirectory
        {
            get { return _netDirectory; }
        }
        public static string UninstallerDirectory
        {
            get { return _unwizardDirectory; }
        }
        public static string WizardXml
        {
            get { return _wizardXml; }
        }
        /// <summary>
        /// Write-only switch that swaps the form's cursor for the wait cursor and back. _cursor
        /// holds the saved cursor and doubles as the on flag, so repeated true calls are ignored
        /// and a single false restores it; calls do not nest.
        /// </summary>
        public static bool WaitCursor
        {
            set
            {
                if (value && _cursor == null)
                {
                    if (_form != null)
                    {
                        _cursor = _form.Cursor;
                        _form.Cursor = Cursors.WaitCursor;
                    }
                    OsLog.WriteDebugMessage("   show wait cursor");
                }
                else if (!value && _cursor != null)
                {
                    if (_form != null)
                    {
                        _form.Cursor = _cursor;
                    }
                    _cursor = null;
                    OsLog.WriteDebugMessage("   hide wait cursor");
                }
            }
        }
        /// <summary>
        /// Replaces the form icon with a file from the data folder when one exists; a missing file
        /// or any error keeps the current icon and is only logged, never thrown.
        /// </summary>
        private static void LoadIcon(string file)
        {
            if (string.IsNullOrEmpty(file))
            {
                OsLog.WriteDebugMessage("no icon override file provided (use built-in icon)");
                return;
            }

            file = OsFile.PathAppend(DataDirectory, file);

            try
            {
                if (!File.Exists(file))
                {
                    OsLog.WriteDebugMessage("Icon file not found (use built-in icon): " + file);
                    return;
                }

                System.Drawing.Icon newIcon = System.Drawing.Icon.ExtractAssociatedIcon(file);
                if (newIcon == null)
                {
                    OsLog.WriteMessage("Not an icon file: " + file);
                    return;
                }

                // The icon is loaded even when Init got no form, but is then not applied.
                if (_form != null)
                {
                    _form.Icon = newIcon;
                }
            }
            catch (System.Exception e)
            {
                OsLog.WriteMessage(e.Message);
                OsLog.WriteMessage("Unable to load icon: " + file);
            }
        }

        /// <summary>
        /// Parallel lists: _imageFiles[i] is the file last requested for _imageControls[i]. Entries
        /// are never removed; a null file marks a control whose image was cleared.
        /// </summary>
        private static System.Collections.Generic.List<System.Windows.Forms.Control> _imageControls = new System.Collections.Generic.List<System.Windows.Forms.Control>();
        private static System.Collections.Generic.List<string> _imageFiles = new System.Collections.Generic.List<string>();

        //
        // if file set to null, the control image is cleared
        //
        public static Color LoadImage(string file, bool zoom, Control control, bool fillsCompletely, Color? backColorNoImage = null, WizardDrawText wizardDrawText = null, WizardDrawText wizardDrawTextTitle = null, bool fullBackgroundImage = true)
        {
            // Clearing disposes the old image, sets BackColor to backColorNoImage or Transparent
            // and returns that colour; a control with no background image is left untouched and
            // Color.Empty is returned.
            if (file == null)
            {
                if (control.BackgroundImage != null)
                {
                    OsLog.WriteDebugMessage("clear image");
                    Image oldImage = control.BackgroundImage;
                    control.BackgroundImage = null;
                    oldImage.Dispose();
                    control.BackColor = (backColorNoImage == null) ? Color.Transparent : backColorNoImage.Value;

                    if (_imageControls.Contains(control))
                    {
                        _imageFiles[_imageControls.IndexOf(control)] = null;
                    }
                    return control.BackColor;
                }
                else
                {
                    return Color.Empty;
                }
            }

            try
            {
                // A repeat request for the same file returns Color.Empty without reloading, so
                // Empty means unchanged rather than a colour to apply. The cache is updated before
                // the file is checked, so a missing path is remembered too.
                if (_imageControls.Contains(control))
                {
                    if (_imageFiles[_imageControls.IndexOf(control)] == file)
                    {
                        return Color.Empty;
                    }
                    _imageFiles[_imageControls.IndexOf(control)] = file;
                }
                else
                {
                    _imageControls.Add(control);
                    _imageFiles.Add(file);
                }

                // A missing file still runs the draw pipeline with no image, so text and the
                // configured background colour are shown.
                if (!File.Exists(file))
                {
                    OsLog.WriteDebugMessage("Image file not found: " + file);
                    return LoadImageDraw(null, zoom, control, fillsCompletely, wizardDrawText, wizardDrawTextTitle, fullBackgroundImage);
                }

                // The source bitmap is disposed when this block ends; LoadImageDraw gives the
                // control a separate bitmap, either a copy or a new canvas, never this one.
                using (Image image = new Bitmap(file))
                {
                    return LoadImageDraw(image, zoom, control, fillsCompletely, wizardDrawText, wizardDrawTextTitle, fullBackgroundImage);
                }
            }
            catch (System.Exception e)
            {
                // Load and draw errors are logged and reported as Color.Empty.
                OsLog.WriteMessage(e.Message);
                OsLog.WriteMessage("Unable to load image: " + file);
            }

            return Color.Empty;
        }
        /// <summary>
        /// Builds the bitmap for a control in one of three modes and layers title, image and body
        /// text in that order. pixel is the background colour passed to the text drawers and
        /// returned; doReplaceBackColor goes to the first text drawer only and is then cleared, so
        /// later layers keep what is already painted.
        /// </summary>
        private static Color LoadImageDraw(Image image, bool zoom, Control control, bool fillsCompletely, WizardDrawText wizardDrawText = null, WizardDrawText wizardDrawTextTitle = null, bool fullBackgroundImage = true)
        {
            Bitmap bitmap;
            Color pixel;
            bool doReplaceBackColor;
            bool doReplaceImage;
            // No image: there is no canvas yet; the background is WizardData.ColorBackground
            // unless MainScreenImageSize.BackColor is set, and the first text layer is told to
            // replace the background.
            if (image == null)
            {
                bitmap = null;
                pixel = WizardData.ColorBackground;

                if (WizardData.MainScreenImageSize.BackColor != null)
                {
                    pixel = (Color)WizardData.MainScreenImageSize.BackColor;
                }
                doReplaceBackColor = true;
                doReplaceImage = false;
            }
            else if (fullBackgroundImage)
            {
                // Full background: a copy of the image is the canvas and its top-left pixel is the
                // background colour; text is drawn over it without replacing the background.
                bitmap = new Bitmap(image);
                pixel = bitmap.GetPixel(0, 0);

                doReplaceBackColor = false;
                doReplaceImage = false;
            }
            else
            {
                // Partial image: a blank canvas OffsetRight by OffsetBottom is created and the
                // image is drawn into it below at the configured offsets. Indexed source formats
                // are switched to 32bpp ARGB because Graphics.FromImage cannot draw into an
                // indexed bitmap.
                bitmap = new Bitmap(WizardData.MainScreenImageSize.OffsetRight, WizardData.MainScreenImageSize.OffsetBottom, ((image.PixelFormat & System.Drawing.Imaging.PixelFormat.Indexed) != 0) ? System.Drawing.Imaging.PixelFormat.Format32bppArgb : image.PixelFormat);
                pixel = ((Bitmap)image).GetPixel(0, 0);

                if (WizardData.MainScreenImageSize.BackColor != null)
                {
                    pixel = (Color)WizardData.MainScreenImageSize.BackColor;
                }
                doReplaceBackColor = true;
                doReplaceImage = true;
            }
            // The title is drawn before the image, so its DrawnSize is read after it has been
            // drawn when the image position is computed.
            if (wizardDrawTextTitle != null)
            {
                // Text without an image still needs a canvas, created at the OffsetRight by
                // OffsetBottom size.
                if (bitmap == null)
                {
                    bitmap = new Bitmap(WizardData.MainScreenImageSize.OffsetRight, WizardData.MainScreenImageSize.OffsetBottom);
                }

                wizardDrawTextTitle.Draw(bitmap, pixel, doReplaceBackColor);
                doReplaceBackColor = false;
            }
            if (doReplaceImage)
            {
                if (bitmap == null)
                {
                    bitmap = new Bitmap(WizardData.MainScreenImageSize.OffsetRight, WizardData.MainScreenImageSize.OffsetBottom);
                }

                int left = WizardData.MainScreenImageSize.OffsetLeft;
                int top = WizardData.MainScreenImageSize.OffsetTop;

                // The image is placed below the title. Example: OffsetLeft 20, OffsetTop 10, title
                // OffsetLeft 5, OffsetTop 5 and DrawnSize.Height 30 place the image at (25, 45).
                if (wizardDrawTextTitle != null)
                {
                    left += wizardDrawTextTitle.OffsetLeft;
                    top += wizardDrawTextTitle.OffsetTop + wizardDrawTextTitle.DrawnSize.Height;
                }

                using (Graphics g = Graphics.FromImage(bitmap))
                {
                    // Drawn at its own pixel size without scaling; anything beyond the canvas is
                    // clipped.
                    g.DrawImage(image, left, top, image.Width, image.Height);
                    g.Flush();
                }
            }
            // Body text is drawn last, over the title and the image.
            if (wizardDrawText != null)
            {
                if (bitmap == null)
                {
                    bitmap = new Bitmap(WizardData.MainScreenImageSize.OffsetRight, WizardData.MainScreenImageSize.OffsetBottom);
                }

                wizardDrawText.Draw(bitmap, pixel, doReplaceBackColor);
                doReplaceBackColor = false;
            }

            // bitmap can still be null here when there is no image and no text; the control's
            // background image is then set to null and only the colour is applied.
            return LoadImageIntoControl(control, bitmap, pixel, zoom, fillsCompletely);
        }
        /// <summary>
        /// Assigns the bitmap and returns the colour actually applied as BackColor, or Color.Empty
        /// when none was. With fillsCompletely the layout is Zoom or Center; otherwise it is Zoom
        /// or None (top-left), and the form's BackColor follows the control's.
        /// </summary>
        private static Color LoadImageIntoControl(Control control, Bitmap bitmap, Color pixel, bool zoom, bool fillsCompletely)
        {
            if (fillsCompletely)
            {
                //replaced with pictureBox below for high contrast
                if (!SystemInformation.HighContrast)
                {
                    // The previous background image is disposed after the swap unless it is the
                    // same object.
                    Image oldImage = control.BackgroundImage;
                    control.BackgroundImageLayout = (zoom == true) ? ImageLayout.Zoom : ImageLayout.Center;
                    control.BackgroundImage = bitmap;
                    control.BackColor = pixel;
                    if (oldImage != null && oldImage != bitmap)
                    {
                        oldImage.Dispose();
                    }
                    return pixel;
                }

                //replace with pictureBox
                PictureBox pictureBox = null;

                // Reuses the last PictureBox among the direct children, so repeated high-contrast
                // loads do not stack new boxes.
                foreach (Control subControl in control.Controls)
                {
                    if (subControl is PictureBox)
                    {
                        pictureBox = subControl as PictureBox;
                    }
                }
                if (pictureBox == null)
                {
                    // A new box covers the control from its origin with the same size and anchor.
                    pictureBox = new PictureBox();
                    pictureBox.Anchor = control.Anchor;
                    pictureBox.Location = new System.Drawing.Point(0, 0);
                    pictureBox.Size = control.Size;
                    control.Controls.Add(pictureBox);
                }

                pictureBox.SizeMode = (zoom == true) ? PictureBoxSizeMode.Zoom : PictureBoxSizeMode.CenterImage;
                pictureBox.Image = bitmap;
                // In high contrast no BackColor is set, so Empty is returned.
                return Color.Empty;
            }
            else
            {
                if (!SystemInformation.HighContrast)
                {
                    // Skipped when the colour equals the system ControlText colour, compared as
                    // ARGB; the control then keeps its image and colour and Empty is returned.
                    if (System.Drawing.SystemColors.ControlText.ToArgb() != pixel.ToArgb())
                    {
                        Image oldImage = control.BackgroundImage;
                        control.BackgroundImageLayout = (zoom == true) ? ImageLayout.Zoom : ImageLayout.None;
                        control.BackgroundImage = bitmap;
                        control.BackColor = pixel;
                        if (oldImage != null && oldImage != bitmap)
                        {
                            oldImage.Dispose();
                        }
                        if (_form != null)
                        {
                            // A fully transparent colour (alpha 0) is not copied to the form.
                            if (control.BackColor.A != 0)
                            {
                                _form.BackColor = control.BackColor;
                            }
                        }

                        return pixel;
                    }
                }
            }

            return Color.Empty;
        }
        /// <summary>
        /// Set by Init; while it is null, cursor, icon and form-colour changes are skipped.
        /// </summary>
        private static Form _form = null;
        private static string _rootDirectory = "";
        private static string _unwizardDirectory = "";
        private static string _netDirectory = "";
        private static string _wizardXml = "";
        /// <summary>
        /// Cursor saved while the wait cursor is shown; null when it is not shown.
        /// </summary>
        private static Cursor _cursor = null;
        /// <summary>
        /// Created by Init on every path; SetLanguage reads ForceLanguage from it.
        /// </summary>
        private static Ini _oscfgini = null;
        private static string _langOverride = "";
    }
}
