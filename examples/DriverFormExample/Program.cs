using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Velneto.LorsaTix.OS.Xml;
using Velneto.LorsaTix.UI.DriverForms;
using Velneto.LorsaTix.UI.XmlTaskInterface;
using Argument = Velneto.LorsaTix.OS.Xml.OsXmlTask.Argument;

namespace Velneto.LorsaTix.Examples
{
    /// <summary>
    /// A driver window: a few driver-bound controls and a DriverControlManager, fed with the
    /// reports (enums, ranges, values, accesses, labels, windows) that a driver would send, built
    /// here as OsXmlTask arguments and parsed by the XmlTaskInterface report classes.  A change the
    /// user makes is logged and answered as a driver does, with a reportvalues for it.
    /// </summary>
    public class ExampleForm : DriverFormBase
    {
        private readonly DriverControlManager m_drivercontrolmanager = new DriverControlManager();
        private readonly ListBox m_listboxLog = new ListBox();

        public ExampleForm()
        {
            LabelName = "example_title";
            ClientSize = new Size(720, 470);

            DriverLabel driverlabelSource = new DriverLabel { LabelName = "papersource_label", SettingName = "papersource", Location = new Point(10, 14), AutoSize = true };
            DriverDropList driverdroplist = new DriverDropList { SettingName = "papersource", Location = new Point(130, 10), Width = 150, DropDownStyle = ComboBoxStyle.DropDownList };
            DriverCheckBox drivercheckbox = new DriverCheckBox { SettingName = "duplex", LabelName = "duplex_label", ValueForChecked = "on", ValueForUnchecked = "off", Location = new Point(10, 44), AutoSize = true };
            DriverLabel driverlabelBrightness = new DriverLabel { LabelName = "brightness_label", SettingName = "brightness", Location = new Point(10, 84), AutoSize = true };
            DriverNumericUpDown drivernumericupdown = new DriverNumericUpDown { SettingName = "brightness", Location = new Point(130, 80), Width = 60 };
            DriverTrackBar drivertrackbar = new DriverTrackBar { SettingName = "brightness", Location = new Point(200, 76), Width = 100, TickStyle = TickStyle.None, NumericUpDown = drivernumericupdown };
            DriverLabel driverlabelName = new DriverLabel { LabelName = "documentname_label", SettingName = "documentname", Location = new Point(10, 124), AutoSize = true };
            DriverTextBox drivertextbox = new DriverTextBox { SettingName = "documentname", Location = new Point(130, 120), Width = 150 };
            DriverLabel driverlabelColor = new DriverLabel { LabelName = "backgroundcolor_label", SettingName = "backgroundcolor", Location = new Point(10, 164), AutoSize = true };
            DriverPanelColor driverpanelcolor = new DriverPanelColor { SettingName = "backgroundcolor", Location = new Point(130, 160), Size = new Size(40, 20), BorderStyle = BorderStyle.FixedSingle };
            DriverNumericUpDown drivernumericupdownX = new DriverNumericUpDown { SettingName = "imageoffsetx" };
            DriverNumericUpDown drivernumericupdownY = new DriverNumericUpDown { SettingName = "imageoffsety" };
            DriverNumericUpDown drivernumericupdownW = new DriverNumericUpDown { SettingName = "imagewidth" };
            DriverNumericUpDown drivernumericupdownH = new DriverNumericUpDown { SettingName = "imageheight" };
            DriverPreviewControl driverpreviewcontrol = new DriverPreviewControl { Location = new Point(310, 10), Size = new Size(400, 450), KdsSettingNameFrameId = "windowtag" };
            driverpreviewcontrol.KdsFrameOffsetX = drivernumericupdownX;
            driverpreviewcontrol.KdsFrameOffsetY = drivernumericupdownY;
            driverpreviewcontrol.KdsFrameWidth = drivernumericupdownW;
            driverpreviewcontrol.KdsFrameHeight = drivernumericupdownH;
            m_listboxLog.SetBounds(10, 200, 290, 260);

            Controls.AddRange(new Control[] { driverlabelSource, driverdroplist, drivercheckbox, driverlabelBrightness, drivernumericupdown, drivertrackbar,
                driverlabelName, drivertextbox, driverlabelColor, driverpanelcolor, driverpreviewcontrol, m_listboxLog });

            driverdroplist.SettingChanged += OnSettingChanged;
            drivercheckbox.SettingChanged += OnSettingChanged;
            drivertrackbar.SettingChanged += OnSettingChanged;
            drivernumericupdown.SettingChanged += OnSettingChanged;
            drivertextbox.SettingChanged += OnSettingChanged;
            driverpanelcolor.SettingChanged += OnSettingChanged;
            driverpreviewcontrol.SettingChanged += OnSettingChanged;

            m_drivercontrolmanager.DiscoverControls(this);
            DriverFormBase.UpdatingFromDriver = true;
            PlayReports();
            DriverFormBase.UpdatingFromDriver = false;
            driverpreviewcontrol.Image = SamplePage();
        }

        private static Argument A(string a_strName, string a_strValue)
        {
            return new Argument(a_strName, a_strValue);
        }

        private static Argument C(string a_strName, params Argument[] a_aargument)
        {
            return new Argument(a_strName, new List<Argument>(a_aargument));
        }

        /// <summary>
        /// The reports a driver sends when the window opens.
        /// </summary>
        private void PlayReports()
        {
            ReportLabelsArgs reportlabelsargs = new ReportLabelsArgs(new List<Argument> {
                A("label", "example_title"), A("text", "Driver settings"),
                A("label", "papersource_label"), A("text", "Paper source"),
                A("label", "duplex_label"), A("text", "Both sides"),
                A("label", "brightness_label"), A("text", "Brightness"),
                A("label", "documentname_label"), A("text", "Document name"),
                A("label", "backgroundcolor_label"), A("text", "Background") });
            m_drivercontrolmanager.SetLabels(reportlabelsargs.LabelItems);

            ReportEnumArgs reportenumargs = new ReportEnumArgs(new List<Argument> {
                A("id", "papersource"), A("access", "readwrite"), A("valuecurrent", "adf"),
                C("enumitemlist",
                    C("enumitem", A("value", "adf"), A("text", "Feeder")),
                    C("enumitem", A("value", "flatbed"), A("text", "Flatbed")),
                    C("enumitem", A("value", "auto"), A("text", "Automatic"))) });
            m_drivercontrolmanager.SetEnums(reportenumargs.EnumItem);

            foreach (string[] astrRange in new[] { new[] { "brightness", "-50", "50", "1" }, new[] { "imageoffsetx", "0", "10200", "12" },
                new[] { "imageoffsety", "0", "14000", "12" }, new[] { "imagewidth", "600", "10200", "12" }, new[] { "imageheight", "600", "14000", "12" } })
            {
                ReportRangeArgs reportrangeargs = new ReportRangeArgs(new List<Argument> {
                    A("id", astrRange[0]), A("access", "readwrite"),
                    C("range", A("rangemin", astrRange[1]), A("rangemax", astrRange[2]), A("rangestep", astrRange[3])) });
                m_drivercontrolmanager.SetRanges(reportrangeargs.RangeItem);
            }

            ReportAccessesArgs reportaccessesargs = new ReportAccessesArgs(new List<Argument> {
                A("id", "papersource"), A("access", "readwrite"), A("id", "duplex"), A("access", "readwrite"),
                A("id", "brightness"), A("access", "readwrite"), A("id", "documentname"), A("access", "readwrite"),
                A("id", "backgroundcolor"), A("access", "readwrite"),
                A("id", "imageoffsetx"), A("access", "readwrite"), A("id", "imageoffsety"), A("access", "readwrite"),
                A("id", "imagewidth"), A("access", "readwrite"), A("id", "imageheight"), A("access", "readwrite") });
            foreach (AccessItem accessitem in reportaccessesargs.AccessItems)
            {
                m_drivercontrolmanager.SetAccesses(accessitem);
            }

            ReportWindowsArgs reportwindowsargs = new ReportWindowsArgs(new List<Argument> {
                A("windowid", "1"), A("imageoffsetx", "1200"), A("imageoffsety", "1800"), A("imagewidth", "6000"), A("imageheight", "4800"), A("imageskewangle", "0") });
            m_drivercontrolmanager.SetWindows(reportwindowsargs.Windows);

            ApplyValues(new List<Argument> {
                A("id", "papersource"), A("value", "adf"), A("id", "duplex"), A("value", "on"),
                A("id", "brightness"), A("value", "10"), A("id", "documentname"), A("value", "scan"),
                A("id", "backgroundcolor"), A("value", "3366cc"), A("id", "windowtag"), A("value", "1"),
                A("id", "imageoffsetx"), A("value", "1200"), A("id", "imageoffsety"), A("value", "1800"),
                A("id", "imagewidth"), A("value", "6000"), A("id", "imageheight"), A("value", "4800") });
        }

        private void ApplyValues(List<Argument> a_listargument)
        {
            bool blUpdating = DriverFormBase.UpdatingFromDriver;
            DriverFormBase.UpdatingFromDriver = true;
            foreach (ValueItem valueitem in new ReportValuesArgs(a_listargument).ValueItems)
            {
                m_drivercontrolmanager.SetValues(valueitem);
            }
            DriverFormBase.UpdatingFromDriver = blUpdating;
        }

        /// <summary>
        /// A user's change: logged, then answered with a reportvalues for it.  The values the
        /// driver's own reports set are no user's change.
        /// </summary>
        private void OnSettingChanged(object a_objectSender, SettingChangedEventArgs a_settingchangedeventargs)
        {
            if (DriverFormBase.UpdatingFromDriver)
            {
                return;
            }
            List<Argument> listargument = new List<Argument>();
            if (a_settingchangedeventargs.ValueItemList != null)
            {
                foreach (ValueItem valueitem in a_settingchangedeventargs.ValueItemList)
                {
                    listargument.Add(A("id", valueitem.Id));
                    listargument.Add(A("value", valueitem.Value));
                }
            }
            else
            {
                listargument.Add(A("id", a_settingchangedeventargs.SettingName));
                listargument.Add(A("value", a_settingchangedeventargs.NewValue));
            }
            for (int ii = 0; ii < listargument.Count; ii += 2)
            {
                m_listboxLog.Items.Add("setvalue " + listargument[ii].Value + " = " + listargument[ii + 1].Value);
            }
            m_listboxLog.TopIndex = m_listboxLog.Items.Count - 1;
            ApplyValues(listargument);
        }

        /// <summary>
        /// A letter page at 100 dpi with a few lines of "text", standing in for a preview scan.
        /// </summary>
        private static Image SamplePage()
        {
            Bitmap bitmap = new Bitmap(850, 1100);
            bitmap.SetResolution(100, 100);
            using (Graphics graphics = Graphics.FromImage(bitmap))
            {
                graphics.Clear(Color.White);
                for (int iLine = 0; iLine < 30; iLine++)
                {
                    graphics.FillRectangle(Brushes.Gray, 100, 150 + iLine * 28, 400 + (iLine * 37) % 250, 10);
                }
            }
            return bitmap;
        }

        [STAThread]
        public static void Main()
        {
            Application.Run(new ExampleForm());
        }
    }
}
