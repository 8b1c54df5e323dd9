/*
 * The wizard's model, shared by the setup wizard and the uninstaller: the string table set by Init,
 * the settings, flags, titles, addresses, connection and model data that ReadXml takes from the
 * wizard's data XML (Helper.WizardXml, root tag = file base name), the theme (colours, sizes and
 * fonts per ControlItem), and the error that becomes the program's exit code.
 *
 * Data XML sections (every one optional):
 *   <settings>        Normal items: title, titlevrs, titleregistry, version, publisher, publisherurl,
 *                     supporturl, softwarewebsite, applicationwebsite, troubleshootingwebsite,
 *                     appprgname, appprgfile, appprglnkto, appuninstallflags, drvletname, mfgdir,
 *                     modeldir, simmodel, type (InstallType), hardwaretimeout (seconds)
 *   <connection>      Normal items 0/1: multiple, any, usb, usbold, pairingid, pairingidold,
 *                     pairingidhomebutton, wifi, ether, connectionmix
 *   <models>          Model items: <model num label link swkey numreal usb pairingid/>
 *   <removedsections> Normal items: <section>TestScan</section>
 *   <colors>          Normal items: background, buttontext, buttonback, buttonborder (each with
 *                     over/down/disabled), and fore_/back_/link_<controlitem>; "#rrggbb" or a name
 *   <sizes>           Normal items: buttonborder[focus|over|overfocus|down|downfocus|disabled|
 *                     disabledfocus], choicegap_<controlitem>, fontsize_<controlitem>
 *   <mainscreen>      Normal items: backcolor, offsetleft, offsettop, offsetright, offsetbottom,
 *                     text, textleft, texttop, textcolor, textsize, title, titleleft, titletop,
 *                     titlecolor, titlesize
 *   <install>         written by InstallWriteData: installedcopy, settingconnection,
 *                     settingmodelnumber, settingpairingid, settingserialnumber
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Text;
using System.Globalization;
using System.IO;
using System.Resources;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using Velneto.LorsaTix.OS;
using Velneto.LorsaTix.OS.Logging;

namespace Velneto.LorsaTix.Wizard
{
    [ComVisible(true)]
    public static class WizardData
    {
        #region enums and nested types
        public enum ControlItem { Default, Choice, Button, Divider, Progress, Instructions, Prompt, Sections, TestScan }
        public enum WizardSection { MediaType, InstallType, SoftwareEula, Software, Hardware, TestScan, Applications, Documentation, Confirmation }
        public enum InstallType { Auto, Drivers, Drvlet, GenericApp, Install }
        public enum ConnectionType { Usb, UsbOld, PairingId }

        /// <summary>
        /// An error with its code and its text, formatted from a format and up to three arguments.
        /// </summary>
        [ComVisible(true)]
        public class WizardError
        {
            /// <summary>
            /// The numbers are the programs' exit codes and are compared with the exit codes of the
            /// installers the wizard starts (Enum.IsDefined), so they must not change: 0 is no
            /// error; 2, 14 and 17 are the setup's own codes for "this version or a newer one is
            /// installed", a missing file and a file in use (its Error_Setup2/14/17), so that its
            /// ERRORCODE raises their dialogs and ERRORSTOSKIP hands them back; the rest sit above
            /// the setup's own codes (1..29) and the program's usage codes (-2, -4, 88).
            /// </summary>
            public enum Codes
            {
                NoError = 0,
                Success = NoError,
                None = NoError,
                WiseSetup2 = 2,
                Unexpected = 100,
                Unsupported = 101,
                MissingFile = 14,
                InUse = 17,
                Canceled = 104,
                SoftwareGeneral = 105,
                InstallLogUpdateFail = 106,
                InstallRegUpdateFail = 107,
                InstallStartFailed = 108,
                InstallStopFailed = 109,
                ModifyNeeded = 110,
                Reboot = 120,
                RebootRequired = 121,
                RebootAndReInstall = 122,
                DriversReboot = 123,
                ScanFailed = 130,
                ScanFeed = 131,
                ScanNoMedia = 132,
                ScannerBusy = 133,
                ScannerNotFound = 134,
                ScannerNotOwner = 135,
            }

            public WizardError(Codes code, string format, string arg0 = "", string arg1 = "", string arg2 = "")
            {
                Code = code;
                try
                {
                    Text = string.Format(format ?? "", arg0, arg1, arg2);
                }
                catch (FormatException)
                {
                    Text = format;
                }
            }

            public Codes Code { get; set; }
            public string Text { get; set; }

            /// <summary>
            /// Files held by a running program: the user can close it and retry, or go on.
            /// </summary>
            public bool IsAbortRetryIgnore
            {
                get { return Code == Codes.InUse; }
            }

            /// <summary>
            /// Missing media files and a configuration manager that would not stop or start can be
            /// retried once the user has dealt with them.
            /// </summary>
            public bool IsRetryCancel
            {
                get { return Code == Codes.MissingFile || Code == Codes.InstallStopFailed || Code == Codes.InstallStartFailed; }
            }

            /// <summary>
            /// The same or a newer version is already installed: worth telling, not an abort.
            /// </summary>
            public bool IsWarning
            {
                get { return Code == Codes.WiseSetup2; }
            }
        }

        /// <summary>
        /// The main screen's canvas: where a partial image is drawn and the colour around it.
        /// </summary>
        [ComVisible(true)]
        public class ImageSize
        {
            public Color? BackColor { get; set; }
            public int OffsetLeft { get; set; }
            public int OffsetTop { get; set; }
            public int OffsetRight { get; set; } = 720;
            public int OffsetBottom { get; set; } = 400;
        }
        #endregion

        #region strings
        public static void Init(ResourceManager resourceManager)
        {
            _resourceManager = resourceManager;
        }

        /// <summary>
        /// The string of the table set by Init, or null when there is none by that name.
        /// </summary>
        public static string GetStringApp(string name)
        {
            if (_resourceManager == null || string.IsNullOrEmpty(name))
            {
                return null;
            }
            try
            {
                return _resourceManager.GetString(name);
            }
            catch (Exception e)
            {
                OsLog.WriteDebugMessage("no string: " + name + " (" + e.Message + ")");
                return null;
            }
        }
        #endregion

        #region settings
        public static bool Silent { get; set; }
        public static bool HideScreen { get; set; }
        public static bool ForceServerInstall { get; set; }
        public static bool ForceNoServerInstall { get; set; }
        public static bool IsCd { get; set; }
        public static bool InstalledCopy { get; set; }
        public static Form MainForm { get; set; }
        public static InstallType Type { get; set; } = InstallType.Auto;
        public static List<WizardSection> RemovedSections { get; } = new List<WizardSection>();
        public static WizardError.Codes ErrorCode { get; set; } = WizardError.Codes.NoError;

        public static string Title { get; set; } = "";
        public static string TitleVrs { get; set; } = "";
        public static string TitleRegistry { get; set; } = "";
        public static string Version { get; set; } = "";
        public static string Publisher { get; set; } = "";
        public static string PublisherUrl { get; set; } = "";
        public static string SupportUrl { get; set; } = "";
        public static string SoftwareWebsite { get; set; } = "";
        public static string ApplicationWebsite { get; set; } = "";
        public static string TroubleshootingWebsite { get; set; } = "";
        public static string AppPrgName { get; set; } = "";
        public static string AppPrgFile { get; set; } = "";
        public static string AppPrgLnkTo { get; set; } = "";
        public static string AppUninstallFlags { get; set; } = "";
        public static string DrvletName { get; set; } = "";
        public static string MfgDir { get; set; } = "";
        public static string ModelDir { get; set; } = "";
        public static string SimModel { get; set; } = "";
        public static int HardwareTimeout { get; set; } = 60;

        public static bool Multiple { get; set; }
        public static bool Any { get; set; }
        public static bool Usb { get; set; }
        public static bool UsbOld { get; set; }
        public static bool PairingId { get; set; }
        public static bool PairingIdOld { get; set; }
        public static bool PairingIdHomeButton { get; set; }
        public static bool Wifi { get; set; }
        public static bool Ether { get; set; }
        public static bool ConnectionMix { get; set; }

        public static ConnectionType SettingConnection { get; set; } = ConnectionType.Usb;
        public static string SettingModelNumber { get; set; } = "";
        public static string SettingPairingId { get; set; } = "";
        public static string SettingSerialNumber { get; set; } = "";

        public static ImageSize MainScreenImageSize { get; } = new ImageSize();
        public static WizardDrawText MainScreenText { get; set; }
        public static WizardDrawText MainScreenTitle { get; set; }

        /// <summary>
        /// A server install when forced, else unless forced off, when this PC is a server.
        /// </summary>
        public static bool IsServer()
        {
            if (ForceServerInstall)
            {
                return true;
            }
            return !ForceNoServerInstall && OsCfg.PcIsServerSystem();
        }

        /// <summary>
        /// Keeps the error's code as the wizard's result (the exit code); null changes nothing.
        /// </summary>
        public static void SetError(WizardError error)
        {
            if (error == null)
            {
                return;
            }
            OsLog.WriteMessage("wizard error: " + error.Code.ToString() + " " + error.Text);
            ErrorCode = error.Code;
        }
        #endregion

        #region models
        public static int ModelCount()
        {
            return _models.Count;
        }

        /// <summary>
        /// The model's label, or its real number when it has no label.
        /// </summary>
        public static string ModelNameByIndex(int index)
        {
            if (index < 0 || index >= _models.Count)
            {
                return "";
            }
            return string.IsNullOrEmpty(_models[index][1]) ? _models[index][4] : _models[index][1];
        }

        public static string ModelNumberByIndex(int index)
        {
            if (index < 0 || index >= _models.Count)
            {
                return "";
            }
            return _models[index][0];
        }

        public static bool ModelGetUsb(string model)
        {
            List<string> item = ModelFind(model);
            return item != null && item[5] == "1";
        }

        public static bool ModelGetPairingId(string model)
        {
            List<string> item = ModelFind(model);
            return item != null && item[6] == "1";
        }

        private static List<string> ModelFind(string model)
        {
            foreach (List<string> item in _models)
            {
                if (item[0] == model || item[4] == model)
                {
                    return item;
                }
            }
            return null;
        }
        #endregion

        #region theme
        public static Color ColorBackground { get { return GetColor("background"); } }
        public static Color ColorButtonText { get { return GetColor("buttontext"); } }
        public static Color ColorButtonBack { get { return GetColor("buttonback"); } }
        public static Color ColorButtonBorder { get { return GetColor("buttonborder"); } }
        public static Color ColorButtonTextOver { get { return GetColor("buttontextover"); } }
        public static Color ColorButtonBackOver { get { return GetColor("buttonbackover"); } }
        public static Color ColorButtonBorderOver { get { return GetColor("buttonborderover"); } }
        public static Color ColorButtonTextDown { get { return GetColor("buttontextdown"); } }
        public static Color ColorButtonBackDown { get { return GetColor("buttonbackdown"); } }
        public static Color ColorButtonBorderDown { get { return GetColor("buttonborderdown"); } }
        public static Color ColorButtonTextDisabled { get { return GetColor("buttontextdisabled"); } }
        public static Color ColorButtonBackDisabled { get { return GetColor("buttonbackdisabled"); } }
        public static Color ColorButtonBorderDisabled { get { return GetColor("buttonborderdisabled"); } }

        public static int SizeButtonBorder { get { return GetSize("buttonborder"); } }
        public static int SizeButtonBorderFocus { get { return GetSize("buttonborderfocus"); } }
        public static int SizeButtonBorderOver { get { return GetSize("buttonborderover"); } }
        public static int SizeButtonBorderOverFocus { get { return GetSize("buttonborderoverfocus"); } }
        public static int SizeButtonBorderDown { get { return GetSize("buttonborderdown"); } }
        public static int SizeButtonBorderDownFocus { get { return GetSize("buttonborderdownfocus"); } }
        public static int SizeButtonBorderDisabled { get { return GetSize("buttonborderdisabled"); } }
        public static int SizeButtonBorderDisabledFocus { get { return GetSize("buttonborderdisabledfocus"); } }

        public static Color GetBackColor(ControlItem controlItem)
        {
            return GetColor("back_" + controlItem.ToString().ToLowerInvariant(), "background");
        }

        public static Color GetForeColor(ControlItem controlItem)
        {
            return GetColor("fore_" + controlItem.ToString().ToLowerInvariant(), "foreground");
        }

        public static Color GetLinkColor(ControlItem controlItem)
        {
            return GetColor("link_" + controlItem.ToString().ToLowerInvariant(), "link");
        }

        public static int GetChoiceGap(ControlItem controlItem)
        {
            return GetSize("choicegap_" + controlItem.ToString().ToLowerInvariant(), "choicegap");
        }

        /// <summary>
        /// The item's font: Open Sans from the library's resources when it loads, else the
        /// system's default family, at the item's size.
        /// </summary>
        public static Font GetFont(ControlItem controlItem)
        {
            Font font;
            if (!_fonts.TryGetValue(controlItem, out font))
            {
                float size = GetSize("fontsize_" + controlItem.ToString().ToLowerInvariant(), "fontsize");
                FontStyle style = (controlItem == ControlItem.Prompt) ? FontStyle.Bold : FontStyle.Regular;
                font = MakeFont(size, style);
                _fonts[controlItem] = font;
            }
            return font;
        }

        public static void SetFont(Control control, ControlItem controlItem)
        {
            control.Font = GetFont(controlItem);
        }

        /// <summary>
        /// Draws a disabled control's text in the given colour, centred as the button draws it.
        /// </summary>
        public static void DrawDisabledText(Control control, PaintEventArgs e, Color color)
        {
            TextFormatFlags flags = TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.WordBreak;
            if (control.RightToLeft == RightToLeft.Yes)
            {
                flags |= TextFormatFlags.RightToLeft;
            }
            TextRenderer.DrawText(e.Graphics, control.Text, control.Font, control.ClientRectangle, color, flags);
        }

        /// <summary>
        /// One of the library's bitmaps (graphic_hidden, graphic_shown, choice_*, Message*).
        /// </summary>
        public static Bitmap GetBitmapWizard(string name)
        {
            return Properties.Resources.ResourceManager.GetObject(name, Properties.Resources.Culture) as Bitmap;
        }

        /// <summary>
        /// A font of the wizard's family. Where a font of a private collection cannot be measured
        /// (libgdiplus), the installed font of the same name is taken.
        /// </summary>
        private static Font MakeFont(float size, FontStyle style)
        {
            Font font = new Font(GetFontFamily(), size, style, GraphicsUnit.Point);
            try
            {
                int height = font.Height;
            }
            catch (ArgumentException)
            {
                font = new Font(GetFontFamily().Name, size, style, GraphicsUnit.Point);
            }
            return font;
        }

        private static FontFamily GetFontFamily()
        {
            if (_fontFamily != null)
            {
                return _fontFamily;
            }
            try
            {
                byte[] font = Properties.Resources.OpenSans_Regular;
                if (font != null && font.Length > 0)
                {
                    _fontCollection = new PrivateFontCollection();
                    IntPtr intptr = Marshal.AllocCoTaskMem(font.Length);
                    Marshal.Copy(font, 0, intptr, font.Length);
                    _fontCollection.AddMemoryFont(intptr, font.Length);
                    _fontMemory = intptr;
                    if (_fontCollection.Families.Length > 0)
                    {
                        _fontFamily = _fontCollection.Families[0];
                    }
                }
            }
            catch (Exception e)
            {
                OsLog.WriteMessage("unable to load the wizard font: " + e.Message);
            }
            if (_fontFamily == null)
            {
                _fontFamily = SystemFonts.DefaultFont.FontFamily;
            }
            return _fontFamily;
        }

        private static Color GetColor(string name, string fallback = null)
        {
            string value;
            if (!_colors.TryGetValue(name, out value) && (fallback == null || !_colors.TryGetValue(fallback, out value)))
            {
                return Color.Empty;
            }
            return ParseColor(value);
        }

        private static int GetSize(string name, string fallback = null)
        {
            string value;
            int size;
            if (!_sizes.TryGetValue(name, out value) && (fallback == null || !_sizes.TryGetValue(fallback, out value)))
            {
                return 0;
            }
            return int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out size) ? size : 0;
        }

        private static Color ParseColor(string value)
        {
            value = (value ?? "").Trim();
            if (value.StartsWith("#") && (value.Length == 7 || value.Length == 9))
            {
                int argb = int.Parse(value.Substring(1), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
                return (value.Length == 7) ? Color.FromArgb(255, Color.FromArgb(argb)) : Color.FromArgb(argb);
            }
            return Color.FromName(value);
        }
        #endregion

        #region xml
        /// <summary>
        /// Takes the wizard's settings from its data XML; what the file leaves out keeps its value.
        /// A missing file is an error (collected by WizardXml) unless noFileOk.
        /// </summary>
        public static void ReadXml(string file, bool noFileOk)
        {
            OsLog.WriteDebugMessage("read wizard data: " + file);
            foreach (List<string> item in WizardXml.ReadSection(file, "settings", WizardXml.WizardXmlType.Normal, noFileOk))
            {
                string value = item[1];
                switch (item[0])
                {
                    case "title": Title = value; break;
                    case "titlevrs": TitleVrs = value; break;
                    case "titleregistry": TitleRegistry = value; break;
                    case "version": Version = value; break;
                    case "publisher": Publisher = value; break;
                    case "publisherurl": PublisherUrl = value; break;
                    case "supporturl": SupportUrl = value; break;
                    case "softwarewebsite": SoftwareWebsite = value; break;
                    case "applicationwebsite": ApplicationWebsite = value; break;
                    case "troubleshootingwebsite": TroubleshootingWebsite = value; break;
                    case "appprgname": AppPrgName = value; break;
                    case "appprgfile": AppPrgFile = value; break;
                    case "appprglnkto": AppPrgLnkTo = value; break;
                    case "appuninstallflags": AppUninstallFlags = value; break;
                    case "drvletname": DrvletName = value; break;
                    case "mfgdir": MfgDir = value; break;
                    case "modeldir": ModelDir = value; break;
                    case "simmodel": SimModel = value; break;
                    case "type":
                        InstallType type;
                        if (Enum.TryParse(value, true, out type)) Type = type;
                        else OsLog.WriteMessage("unknown install type: " + value);
                        break;
                    case "hardwaretimeout":
                        int timeout;
                        if (int.TryParse(value, out timeout)) HardwareTimeout = timeout;
                        break;
                    default:
                        OsLog.WriteDebugMessage("unknown setting: " + item[0]);
                        break;
                }
            }

            foreach (List<string> item in WizardXml.ReadSection(file, "connection", WizardXml.WizardXmlType.Normal, true))
            {
                bool flag = item[1].Trim() == "1" || item[1].Trim().Equals("true", StringComparison.OrdinalIgnoreCase);
                switch (item[0])
                {
                    case "multiple": Multiple = flag; break;
                    case "any": Any = flag; break;
                    case "usb": Usb = flag; break;
                    case "usbold": UsbOld = flag; break;
                    case "pairingid": PairingId = flag; break;
                    case "pairingidold": PairingIdOld = flag; break;
                    case "pairingidhomebutton": PairingIdHomeButton = flag; break;
                    case "wifi": Wifi = flag; break;
                    case "ether": Ether = flag; break;
                    case "connectionmix": ConnectionMix = flag; break;
                }
            }

            if (WizardXml.SectionExist(file, "models", true))
            {
                _models = WizardXml.ReadSection(file, "models", WizardXml.WizardXmlType.Model, true);
            }

            foreach (List<string> item in WizardXml.ReadSection(file, "removedsections", WizardXml.WizardXmlType.Normal, true))
            {
                WizardSection section;
                if (Enum.TryParse(item[1].Trim(), true, out section) && !RemovedSections.Contains(section))
                {
                    RemovedSections.Add(section);
                }
            }

            foreach (List<string> item in WizardXml.ReadSection(file, "colors", WizardXml.WizardXmlType.Normal, true))
            {
                _colors[item[0]] = item[1];
            }
            foreach (List<string> item in WizardXml.ReadSection(file, "sizes", WizardXml.WizardXmlType.Normal, true))
            {
                _sizes[item[0]] = item[1];
            }
            _fonts.Clear();

            ReadXmlMainScreen(file);

            foreach (List<string> item in WizardXml.ReadSection(file, "install", WizardXml.WizardXmlType.Normal, true))
            {
                string value = item[1];
                switch (item[0])
                {
                    case "installedcopy": InstalledCopy = value == "1"; break;
                    case "settingconnection":
                        ConnectionType connection;
                        if (Enum.TryParse(value, true, out connection)) SettingConnection = connection;
                        break;
                    case "settingmodelnumber": SettingModelNumber = value; break;
                    case "settingpairingid": SettingPairingId = value; break;
                    case "settingserialnumber": SettingSerialNumber = value; break;
                }
            }
        }

        /// <summary>
        /// The translation of an attribute of the first info element of an XML file: key_<culture>
        /// (e.g. title_de-DE), then key_<language> (title_de), else the default.
        /// </summary>
        public static string ReadTranslation(string file, string key, string defaultValue)
        {
            try
            {
                XmlDocument document = new XmlDocument();
                document.XmlResolver = null;
                document.Load(file);
                XmlElement info = document.GetElementsByTagName("info").Count > 0 ? (XmlElement)document.GetElementsByTagName("info")[0] : null;
                if (info == null)
                {
                    return defaultValue;
                }
                CultureInfo culture = Thread.CurrentThread.CurrentUICulture;
                foreach (string name in new string[] { culture.Name, culture.TwoLetterISOLanguageName })
                {
                    if (!string.IsNullOrEmpty(name) && info.HasAttribute(key + "_" + name))
                    {
                        return info.GetAttribute(key + "_" + name);
                    }
                }
            }
            catch (Exception e)
            {
                OsLog.WriteMessage("unable to read translation: " + file + " " + e.Message);
            }
            return defaultValue;
        }

        /// <summary>
        /// Writes the connection the user set up into the installed copy's data XML, so that the
        /// installed wizard starts from it (and knows it is the installed copy).
        /// </summary>
        public static bool InstallWriteData(string file)
        {
            StringBuilder data = new StringBuilder();
            data.Append("  <install>\r\n");
            data.Append("    <installedcopy>1</installedcopy>\r\n");
            data.Append("    <settingconnection>" + SettingConnection.ToString() + "</settingconnection>\r\n");
            data.Append("    <settingmodelnumber>" + SecurityElement.Escape(SettingModelNumber ?? "") + "</settingmodelnumber>\r\n");
            data.Append("    <settingpairingid>" + SecurityElement.Escape(SettingPairingId ?? "") + "</settingpairingid>\r\n");
            data.Append("    <settingserialnumber>" + SecurityElement.Escape(SettingSerialNumber ?? "") + "</settingserialnumber>\r\n");
            data.Append("  </install>\r\n");
            if (!WizardXml.WriteSection(file, "install", data.ToString()))
            {
                OsLog.WriteMessage("unable to write the wizard data: " + file);
                return false;
            }
            return true;
        }

        private static void ReadXmlMainScreen(string file)
        {
            Dictionary<string, string> values = new Dictionary<string, string>();
            foreach (List<string> item in WizardXml.ReadSection(file, "mainscreen", WizardXml.WizardXmlType.Normal, true))
            {
                values[item[0]] = item[1];
            }
            Func<string, int, int> number = (name, def) =>
            {
                string s;
                int i;
                return (values.TryGetValue(name, out s) && int.TryParse(s, out i)) ? i : def;
            };
            string v;
            if (values.TryGetValue("backcolor", out v)) MainScreenImageSize.BackColor = ParseColor(v);
            MainScreenImageSize.OffsetLeft = number("offsetleft", MainScreenImageSize.OffsetLeft);
            MainScreenImageSize.OffsetTop = number("offsettop", MainScreenImageSize.OffsetTop);
            MainScreenImageSize.OffsetRight = number("offsetright", MainScreenImageSize.OffsetRight);
            MainScreenImageSize.OffsetBottom = number("offsetbottom", MainScreenImageSize.OffsetBottom);
            foreach (string prefix in new string[] { "text", "title" })
            {
                if (!values.TryGetValue(prefix, out v))
                {
                    continue;
                }
                string color;
                WizardDrawText drawText = new WizardDrawText(v,
                    MakeFont(number(prefix + "size", prefix == "title" ? 20 : 12), FontStyle.Regular),
                    values.TryGetValue(prefix + "color", out color) ? ParseColor(color) : GetForeColor(ControlItem.Default),
                    number(prefix + "left", 0), number(prefix + "top", 0));
                if (prefix == "text") MainScreenText = drawText;
                else MainScreenTitle = drawText;
            }
        }
        #endregion

        private static ResourceManager _resourceManager;
        private static List<List<string>> _models = new List<List<string>>();
        private static Dictionary<ControlItem, Font> _fonts = new Dictionary<ControlItem, Font>();
        private static FontFamily _fontFamily;
        private static PrivateFontCollection _fontCollection;
        private static IntPtr _fontMemory = IntPtr.Zero;

        /// <summary>
        /// The theme until the data XML sets its own: white pages, dark text, blue buttons.
        /// </summary>
        private static Dictionary<string, string> _colors = new Dictionary<string, string>
        {
            { "background", "#ffffff" }, { "foreground", "#333333" }, { "link", "#0066cc" },
            { "back_sections", "#f2f2f2" }, { "back_divider", "#cccccc" }, { "back_progress", "#ffffff" },
            { "buttontext", "#ffffff" }, { "buttonback", "#0066cc" }, { "buttonborder", "#0066cc" },
            { "buttontextover", "#ffffff" }, { "buttonbackover", "#3385d6" }, { "buttonborderover", "#3385d6" },
            { "buttontextdown", "#ffffff" }, { "buttonbackdown", "#004c99" }, { "buttonborderdown", "#004c99" },
            { "buttontextdisabled", "#8c8c8c" }, { "buttonbackdisabled", "#e6e6e6" }, { "buttonborderdisabled", "#cccccc" },
        };

        private static Dictionary<string, string> _sizes = new Dictionary<string, string>
        {
            { "buttonborder", "1" }, { "buttonborderfocus", "2" }, { "buttonborderover", "1" }, { "buttonborderoverfocus", "2" },
            { "buttonborderdown", "1" }, { "buttonborderdownfocus", "2" }, { "buttonborderdisabled", "1" }, { "buttonborderdisabledfocus", "1" },
            { "choicegap", "8" }, { "fontsize", "10" }, { "fontsize_prompt", "12" }, { "fontsize_sections", "9" }, { "fontsize_testscan", "9" },
        };
    }
}
