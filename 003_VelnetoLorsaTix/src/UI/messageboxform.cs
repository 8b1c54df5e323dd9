/*
 * Shows a message box built as a Windows Forms dialog, with text, an optional clickable link, up
 * to three buttons, an icon and a system sound. Static setters store labels, icons, font, colors,
 * right-to-left layout and a button prototype, and every MessageBoxForm built afterwards reads
 * them in its constructor. The constructor maps the requested buttons onto three fixed columns,
 * swaps in prototype-typed buttons and sets size limits from the screen and caption. Load then
 * places the button row under the text and centers the form, Shown freezes the reached size and
 * focuses the default button, and FormClosing controls which results may close the dialog.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Media;
using System.Windows.Forms;
using Velneto.LorsaTix.OS;
using Velneto.LorsaTix.OS.Logging;

namespace Velneto.LorsaTix.UI
{
	/// <summary>
	/// Form that mimics MessageBox.Show; its look is taken from static settings shared by all
	/// instances, so those settings must be made before the constructor runs.
	/// </summary>
	[System.Runtime.InteropServices.ComVisible(true)]
    public class MessageBoxForm : Form
    {
		#region attributes

        /// <summary>
        /// Button captions used by every later instance; SetLabels replaces all seven at once.
        /// </summary>
        private static string ms_strOk = "ok";
        private static string ms_strCancel = "cancel";
        private static string ms_strYes = "yes";
        private static string ms_strNo = "no";
        private static string ms_strAbort = "cancel";
        private static string ms_strRetry = "retry";
        private static string ms_strIgnore = "ignore";

        /// <summary>
        /// Custom icons; null selects the matching SystemIcons image in the constructor.
        /// </summary>
        private static Bitmap ms_bitmapError = null;
        private static Bitmap ms_bitmapInformation = null;
        private static Bitmap ms_bitmapQuestion = null;
        private static Bitmap ms_bitmapWarning = null;

        /// <summary>
        /// Null font and Color.Empty colors mean the designer defaults are kept.
        /// </summary>
        private static Font ms_font = null;
        private static Color ms_colorForeground = Color.Empty;
        private static Color ms_colorBackground = Color.Empty;
        private static Color ms_colorLink = Color.Empty;

        /// <summary>
        /// Only the runtime type of this object is used: ReplaceButton creates a new instance of it
        /// for each button column.
        /// </summary>
        private static object ms_button = null;

        private static bool ms_blRtl = false;

        /// <summary>
        /// Read by FormClosing; the default button is read by Shown and is already remapped for
        /// AbortRetryIgnore.
        /// </summary>
        private MessageBoxButtons m_messageboxbuttons;
        private MessageBoxDefaultButton m_messageboxdefaultbutton;

        private System.ComponentModel.IContainer components = null;
        private PictureBox pictureboxIcon;
        private TableLayoutPanel tablelayoutpanelBase;
        private LinkLabel labelText;
        private TableLayoutPanel tablelayoutpanelButtons;
        private Button button1;
        private Button button2;
        private Button button3;

        #endregion

		#region initialization

        /// <summary>
        /// Provides data for MessageBoxForm.
        /// </summary>
        /// <remarks>
        /// The text and caption of the message box are simply the arguments.
        /// The buttons of the message box are determined by the button argument.
        /// <para/>
        /// If messageboxbutton is ok, the ok button is always visible.
        /// dialogResult is always DialogResult.OK.
        /// If messageboxicon says "none," the icon is hidden and a beep is heard when there is a text or caption.
        /// Else the icon set with SetIcons() is shown, or the system icon when none was set, and the matching system sound is played.
        /// <para/>
        /// defaultbutton is Button1 is Forms.MessageBox[.Show]().
        /// </remarks>
        /// <param name="a_szText">see text in MessageBox.Show()</param>
        /// <param name="a_szCaption">see caption in MessageBox.Show()</param>
        /// <param name="a_messageboxbuttons">see buttons in MessageBox.Show(); must be one of [OK|OKCancel|AbortRetryIgnore|YesNoCancel|YesNo|RetryCancel]</param>
        /// <param name="a_messageboxicon">see icon in MessageBox.Show(); must be one of [None|Error|Hand|Stop|Question|Information|Warning|Exclamation|Asterisk]</param>
        /// <param name="a_messageboxdefaultbutton">see defaultButton in MessageBox.Show(); must be one of [Button1|Button2|Button3]</param>
        /// <param name="a_szLink">text in a_szText that is shown as a link; default none</param>
        /// <param name="a_szAddress">address the link opens; default a_szLink</param>
        public MessageBoxForm(string a_szText, string a_szCaption, MessageBoxButtons a_messageboxbuttons, MessageBoxIcon a_messageboxicon, MessageBoxDefaultButton a_messageboxdefaultbutton, string a_szLink = null, string a_szAddress = null)
        {
            InitializeComponent();

            #region style
            if (ms_colorForeground != Color.Empty)
            {
                labelText.ForeColor = ms_colorForeground;
            }
            if (ms_colorBackground != Color.Empty)
            {
                BackColor = ms_colorBackground;
                labelText.BackColor = ms_colorBackground;
            }
            if (ms_colorLink != Color.Empty)
            {
                labelText.ActiveLinkColor = ms_colorLink;
                labelText.LinkColor = ms_colorLink;
                labelText.VisitedLinkColor = ms_colorLink;
            }
            if (ms_font != null)
            {
                labelText.Font = ms_font;
            }
            if (ms_blRtl == true)
            {
                RightToLeftLayout = true;
                this.RightToLeft = RightToLeft.Yes;
            }
            #endregion

            #region text, caption and link
            Text = a_szCaption;
            // An empty caption is replaced by a single space.
            if (Text.Length <= 0)
            {
                Text = " ";
            }

            labelText.Text = a_szText;
            // An empty link area first, so no text is a link unless the link text is found below.
            labelText.LinkArea = new LinkArea(0, 0);
            if ((String.IsNullOrEmpty(a_szLink) == false) && (a_szText.IndexOf(a_szLink, 0) >= 0))
            {
                int iIndex;
                String strAddress = String.IsNullOrEmpty(a_szAddress) ? a_szLink : a_szAddress;
                // Setting LinkArea creates Links[0] for the first match, which is why its LinkData
                // can be set on the next line. E.g. text "see a.b or a.b" with link "a.b" gives a
                // first link at 4, length 3.
                labelText.LinkArea = new LinkArea(iIndex = a_szText.IndexOf(a_szLink, 0), a_szLink.Length);
                labelText.Links[0].LinkData = strAddress;
                // Each search starts after the end of the previous match, so matches never
                // overlap: in the example above the next search starts at 7 and adds a link at 11;
                // link "aa" in "aaaa" gives links at 0 and 2 only.
                while ((iIndex = a_szText.IndexOf(a_szLink, iIndex + a_szLink.Length)) >= 0)
                {
                    labelText.Links.Add(iIndex, a_szLink.Length, strAddress);
                }
            }
            #endregion

            #region buttons
            m_messageboxdefaultbutton = a_messageboxdefaultbutton;
            m_messageboxbuttons = a_messageboxbuttons;
            switch (a_messageboxbuttons)
            {
                // Any value not listed also falls here. Only the middle column is shown, and it
                // takes button3's margin with button1's left side so the lone button gets the
                // outer margins on both sides; Padding is a struct, so the copy must be assigned
                // back.
                case MessageBoxButtons.OK:
                default:
                {
                    button1.Visible = false;
                    button2.Text = ms_strOk;
                    button2.DialogResult = DialogResult.OK;
                    button3.Visible = false;
                    CancelButton = button2;
                    Padding paddingSideToClone = button3.Margin;
                    Padding paddingSideToSet = button1.Margin;
                    paddingSideToClone.Left = paddingSideToSet.Left;
                    button2.Margin = paddingSideToClone;
                }
                    break;
                // Two-button layouts use columns 1 and 3 and hide the middle one.
                case MessageBoxButtons.OKCancel:
                {
                    button1.Text = ms_strOk;
                    button1.DialogResult = DialogResult.OK;
                    button2.Visible = false;
                    button3.Text = ms_strCancel;
                    button3.DialogResult = DialogResult.Cancel;
                    CancelButton = button3;
                }
                    break;
                case MessageBoxButtons.RetryCancel:
                {
                    button1.Text = ms_strRetry;
                    button1.DialogResult = DialogResult.Retry;
                    button2.Visible = false;
                    button3.Text = ms_strCancel;
                    button3.DialogResult = DialogResult.Cancel;
                    CancelButton = button3;
                }
                    break;
                case MessageBoxButtons.YesNo:
                {
                    button1.Text = ms_strYes;
                    button1.DialogResult = DialogResult.Yes;
                    button2.Visible = false;
                    button3.Text = ms_strNo;
                    button3.DialogResult = DialogResult.No;
                    // No cancel button, so the close box is removed after the buttons are replaced
                    // and FormClosing refuses closes that would report Cancel.
                    CancelButton = null;
                }
                    break;
                case MessageBoxButtons.YesNoCancel:
                {
                    button1.Text = ms_strYes;
                    button1.DialogResult = DialogResult.Yes;
                    button2.Text = ms_strNo;
                    button2.DialogResult = DialogResult.No;
                    button3.Text = ms_strCancel;
                    button3.DialogResult = DialogResult.Cancel;
                    CancelButton = button3;
                }
                    break;
                case MessageBoxButtons.AbortRetryIgnore:
                {
                    // With AbortRetryIgnore the row reads Retry, Ignore, Abort, so the caller's
                    // default is remapped: Button1 (Abort) becomes column 3, Button2 (Retry)
                    // column 1 and Button3 (Ignore) column 2.
                    if (m_messageboxdefaultbutton == MessageBoxDefaultButton.Button1)
                    {
                        m_messageboxdefaultbutton = MessageBoxDefaultButton.Button3;
                    }
                    else if (m_messageboxdefaultbutton == MessageBoxDefaultButton.Button2)
                    {
                        m_messageboxdefaultbutton = MessageBoxDefaultButton.Button1;
                    }
                    else if (m_messageboxdefaultbutton == MessageBoxDefaultButton.Button3)
                    {
                        m_messageboxdefaultbutton = MessageBoxDefaultButton.Button2;
                    }
                    button1.Text = ms_strRetry;
                    button1.DialogResult = DialogResult.Retry;
                    button2.Text = ms_strIgnore;
                    button2.DialogResult = DialogResult.Ignore;
                    button3.Text = ms_strAbort;
                    button3.DialogResult = DialogResult.Abort;
                    CancelButton = null;
                }
                    break;
            }
            // Runs after CancelButton is chosen, because ReplaceButton checks that role to move it
            // to the new instance; ref makes the fields point at the replacements used later for
            // focus.
            ReplaceButton(ref button1);
            ReplaceButton(ref button2);
            ReplaceButton(ref button3);
            if (CancelButton == null)
            {
                ControlBox = false;
            }
            #endregion

            #region icon and sound
            // Error and Stop have the same enum value as Hand, Warning as Exclamation and
            // Information as Asterisk, so these cases cover all named icons.
            switch (a_messageboxicon)
            {
                case MessageBoxIcon.None:
                default:
                {
                    pictureboxIcon.Visible = false;
                    // A null text or caption also counts as not empty here.
                    if ((a_szText != "") || (a_szCaption != ""))
                    {
                        SystemSounds.Beep.Play();
                    }
                    Padding paddingSideToClone = labelText.Margin;
                    // With the icon column hidden, the label's left margin is made equal to its
                    // right margin.
                    paddingSideToClone.Left = paddingSideToClone.Right;
                    labelText.Margin = paddingSideToClone;
                }
                    break;
                case MessageBoxIcon.Hand:
                {
                    pictureboxIcon.Image = ms_bitmapError != null ? ms_bitmapError : SystemIcons.Error.ToBitmap();
                    SystemSounds.Hand.Play();
                }
                    break;
                case MessageBoxIcon.Asterisk:
                {
                    pictureboxIcon.Image = ms_bitmapInformation != null ? ms_bitmapInformation : SystemIcons.Information.ToBitmap();
                    SystemSounds.Asterisk.Play();
                }
                    break;
                case MessageBoxIcon.Question:
                {
                    pictureboxIcon.Image = ms_bitmapQuestion != null ? ms_bitmapQuestion : SystemIcons.Question.ToBitmap();
                    SystemSounds.Question.Play();
                }
                    break;
                case MessageBoxIcon.Exclamation:
                {
                    pictureboxIcon.Image = ms_bitmapWarning != null ? ms_bitmapWarning : SystemIcons.Warning.ToBitmap();
                    SystemSounds.Exclamation.Play();
                }
                    break;
            }
            #endregion

            #region size
            Size sizeMaximum = MaximumSize;
            sizeMaximum.Height = Screen.PrimaryScreen.WorkingArea.Height;
            // The window may be at most the working-area height and six tenths of its width; the
            // division comes first, so 1920 gives 192 * 6 = 1152.
            sizeMaximum.Width = Screen.PrimaryScreen.WorkingArea.Width / 10 * 6;
            MaximumSize = sizeMaximum;
            using (Graphics graphics = labelText.CreateGraphics())
            {
                SizeF size = new SizeF();
                // The minimum width is the caption width rounded, plus the close button when a
                // cancel button exists, plus two frame borders and 8. E.g. a caption of 200.4 with
                // a 36-pixel button and 3-pixel borders gives 200 + 36 + 6 + 8 = 250.
                size = graphics.MeasureString(a_szCaption, SystemFonts.CaptionFont);
                sizeMaximum.Width = (int)(size.Width + 0.5f);
                if (CancelButton != null)
                {
                    sizeMaximum.Width += SystemInformation.CaptionButtonSize.Width;
                }
                sizeMaximum.Width += 2 * SystemInformation.FixedFrameBorderSize.Width;
                sizeMaximum.Width += 8;		//  fudge
                // Kept within the maximum width so MinimumSize never exceeds MaximumSize; a height
                // of 0 leaves the minimum height unbounded.
                if (sizeMaximum.Width > MaximumSize.Width)
                {
                    sizeMaximum.Width = MaximumSize.Width;
                }
                sizeMaximum.Height = 0;
                MinimumSize = sizeMaximum;
            }
            // The label may grow only to what the maximum form size leaves after its offset,
            // margins, button row, title bar and frame, so long texts wrap instead of pushing the
            // form off the screen.
            sizeMaximum = labelText.MaximumSize;
            sizeMaximum.Width = MaximumSize.Width;
            sizeMaximum.Width -= labelText.Left;
            sizeMaximum.Width -= labelText.Margin.Right;
            sizeMaximum.Width -= labelText.Margin.Right;
            sizeMaximum.Height = MaximumSize.Height;
            sizeMaximum.Height -= labelText.Top;
            sizeMaximum.Height -= labelText.Margin.Bottom;
            sizeMaximum.Height -= tablelayoutpanelButtons.Height;
            sizeMaximum.Height -= SystemInformation.CaptionHeight;
            sizeMaximum.Height -= SystemInformation.FixedFrameBorderSize.Height;
            labelText.MaximumSize = sizeMaximum;
            #endregion
        }

		#endregion

		#region methods

		/// <summary>
		/// Sets the prototype whose type ReplaceButton instantiates; null keeps the designer
		/// buttons.
		/// </summary>
		public static void SetButtonObject(object a_button)
		{
			ms_button = a_button;
		}

        /// <summary>
        /// Passing null or Color.Empty leaves that part at its designer default.
        /// </summary>
        public static void SetFontAndColors(Font a_font, Color a_colorForeground, Color a_colorBackground, Color a_colorLink)
        {
            ms_font = a_font;
            ms_colorForeground = a_colorForeground;
            ms_colorBackground = a_colorBackground;
            ms_colorLink = a_colorLink;
        }

        /// <summary>
        /// Bitmaps passed as null fall back to system icons.
        /// </summary>
        public static void SetIcons(Bitmap a_bitmapError, Bitmap a_bitmapInformation = null, Bitmap a_bitmapQuestion = null, Bitmap a_bitmapWarning = null)
        {
            ms_bitmapError = a_bitmapError;
            ms_bitmapInformation = a_bitmapInformation;
            ms_bitmapQuestion = a_bitmapQuestion;
            ms_bitmapWarning = a_bitmapWarning;
        }

        /// <summary>
        /// Only the OK caption has no default value.
        /// </summary>
        public static void SetLabels(string a_strOk, string a_strCancel = "Cancel", string a_strYes = "Yes", string a_strNo = "No", string a_strAbort = "Abort", string a_strRetry = "Retry", string a_strIgnore = "Ignore")
        {
            ms_strOk = a_strOk;
            ms_strCancel = a_strCancel;
            ms_strYes = a_strYes;
            ms_strNo = a_strNo;
            ms_strAbort = a_strAbort;
            ms_strRetry = a_strRetry;
            ms_strIgnore = a_strIgnore;
        }

        /// <summary>
        /// Mirrors the whole form, not just the label, for instances built later.
        /// </summary>
        public static void SetRtl(bool a_blRtl)
        {
            ms_blRtl = a_blRtl;
        }

		#endregion

		#region events

		/// <summary>
		/// Runs after the constructor's size limits have let autosize fit the text, so the panel
		/// heights here are final.
		/// </summary>
		private void MessageBoxForm_Load(object a_object, EventArgs a_eventargs)
        {

            #region buttons
            tablelayoutpanelButtons.Top = tablelayoutpanelBase.Top + tablelayoutpanelBase.Height;
            // The button row is right-aligned within the width inside both frame borders and
            // pinned to the left edge when the form is narrower than the row.
            tablelayoutpanelButtons.Left = Width - tablelayoutpanelButtons.Width;
            tablelayoutpanelButtons.Left -= 2 * SystemInformation.FixedFrameBorderSize.Width;
            if (tablelayoutpanelButtons.Left < 0)
            {
                tablelayoutpanelButtons.Left = 0;
            }
            tablelayoutpanelButtons.Update();
            #endregion

            CenterToParent();
        }

        /// <summary>
        /// Locks the form, label and base panel to the size autosizing reached, so later layout
        /// passes cannot resize them.
        /// </summary>
        private void MessageBoxForm_Shown(object a_object, EventArgs a_eventargs)
        {

            #region size
            MinimumSize = Size;
            MaximumSize = Size;
            AutoSize = false;
            // Mono puts the designer size back when AutoSize goes off; keep the reached one.
            Size = MinimumSize;
            labelText.MinimumSize = labelText.Size;
            labelText.MaximumSize = labelText.Size;
            labelText.AutoSize = false;
            Size size = tablelayoutpanelBase.Size;
            // The base panel is stretched to the form width minus both frame borders.
            size.Width = Size.Width - 2 * SystemInformation.FixedFrameBorderSize.Width;
            tablelayoutpanelBase.MinimumSize = size;
            tablelayoutpanelBase.MaximumSize = size;
            tablelayoutpanelBase.AutoSize = false;
            #endregion

            #region focus
            // The default counts visible buttons from the left: Button2 means button2 when all
            // three show, otherwise button3 beside button1. Button1 gets no explicit focus here.
            if (m_messageboxdefaultbutton == MessageBoxDefaultButton.Button2)
            {
                if (button1.Visible)
                {
                    if (button2.Visible)
                    {
                        button2.Focus();
                    }
                    else if (button3.Visible)
                    {
                        button3.Focus();
                    }
                }
                else if ((button2.Visible) && (button3.Visible))
                {
                    button3.Focus();
                }
            }
            else if ((m_messageboxdefaultbutton == MessageBoxDefaultButton.Button3)
                && (button1.Visible == true)
                && (button2.Visible == true)
                && (button3.Visible == true))
            {
                button3.Focus();
            }
            #endregion
        }

        private void MessageBoxForm_FormClosing(object a_object, FormClosingEventArgs a_formclosingeventargs)
        {

            #region closing
            // Without a close box only a button with another result may close the form; closing
            // through the system menu or Alt+F4 reports Cancel and is refused.
            if ((ControlBox == false) && (DialogResult == DialogResult.Cancel))
            {
                a_formclosingeventargs.Cancel = true;
            }
            // An OK-only box reports OK however it is closed, for example through its close box.
            if ((m_messageboxbuttons == MessageBoxButtons.OK) && (DialogResult != DialogResult.OK))
            {
                DialogResult = DialogResult.OK;
            }
            #endregion
        }

        private void labelText_LinkClicked(object a_object, LinkLabelLinkClickedEventArgs a_eventargs)
        {
            try
            {
                // Does nothing unless the clicked link carries non-empty data, which the
                // constructor sets to the address or the link text.
                if ((a_eventargs != null) && (a_eventargs.Link != null) && (a_eventargs.Link.LinkData != null) && (String.IsNullOrEmpty(a_eventargs.Link.LinkData.ToString()) == false))
                {
                    Process process = new Process();
                    process.StartInfo.UseShellExecute = true;
                    process.StartInfo.WindowStyle = ProcessWindowStyle.Maximized;
                    // Builds the explorer.exe path in the system folder and passes the link data
                    // as its argument.
                    String filePath = OsFile.PathBase(Environment.GetFolderPath(Environment.SpecialFolder.System), true);
                    String explorerPath = OsFile.PathAppend(filePath, "explorer.exe");
                    process.StartInfo = new ProcessStartInfo(explorerPath, a_eventargs.Link.LinkData.ToString());
                    process.Start();
                }
            }
            catch
            {
                #region log
                // Any failure is logged as an error with the whole message text rather than
                // thrown.
                OsLog.WriteMessage("Unable to launch link: " + labelText.Text, OsLogMessageLevel.Error);
                #endregion
            }
        }

        #endregion

		#region helper methods

        /// <summary>
        /// Swaps a designer button for a new instance of the prototype's type, kept in the same
        /// table cell. The type needs a public parameterless constructor and must derive from
        /// Button, or the cast throws.
        /// </summary>
        private void ReplaceButton(ref Button a_button)
        {
            if (ms_button == null)
            {
                return;
            }
            Button button = (Button)Activator.CreateInstance(ms_button.GetType());
            // Checked before removal so the cancel role can be moved to the replacement.
            bool blCancelButton = ((IButtonControl)CancelButton == (IButtonControl)a_button);
            int iX = tablelayoutpanelButtons.GetColumn(a_button);
            int iY = tablelayoutpanelButtons.GetRow(a_button);
            tablelayoutpanelButtons.Controls.Remove(a_button);
            // Only these properties are copied; the new button's other properties stay at that
            // type's defaults.
            button.Location = a_button.Location;
            button.Margin = a_button.Margin;
            button.Padding = a_button.Padding;
            button.Name = a_button.Name;
            button.TabIndex = a_button.TabIndex;
            button.Text = a_button.Text;
            button.Visible = a_button.Visible;
            button.DialogResult = a_button.DialogResult;
            a_button = button;
            tablelayoutpanelButtons.Controls.Add(a_button, iX, iY);
            if (blCancelButton == true)
            {
                CancelButton = (IButtonControl)a_button;
            }
        }

        #endregion

		#region designer

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Lays out a two-column base panel for icon and label above a three-column button panel;
        /// the form and both panels autosize with GrowAndShrink, bounded by the sizes the
        /// constructor sets.
        /// </summary>
        private void InitializeComponent()
        {
            pictureboxIcon = new PictureBox();
            tablelayoutpanelBase = new TableLayoutPanel();
            labelText = new LinkLabel();
            tablelayoutpanelButtons = new TableLayoutPanel();
            button1 = new Button();
            button2 = new Button();
            button3 = new Button();
            ((System.ComponentModel.ISupportInitialize)pictureboxIcon).BeginInit();
            tablelayoutpanelBase.SuspendLayout();
            tablelayoutpanelButtons.SuspendLayout();
            SuspendLayout();
            //
            // pictureboxIcon
            //
            pictureboxIcon.Location = new Point(20, 20);
            pictureboxIcon.Margin = new Padding(20, 20, 0, 14);
            pictureboxIcon.Name = "pictureboxIcon";
            pictureboxIcon.Size = new Size(2, 2);
            pictureboxIcon.SizeMode = PictureBoxSizeMode.AutoSize;
            pictureboxIcon.TabIndex = 0;
            pictureboxIcon.TabStop = false;
            //
            // tablelayoutpanelBase
            //
            tablelayoutpanelBase.AutoSize = true;
            tablelayoutpanelBase.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            tablelayoutpanelBase.ColumnCount = 2;
            tablelayoutpanelBase.ColumnStyles.Add(new ColumnStyle());
            tablelayoutpanelBase.ColumnStyles.Add(new ColumnStyle());
            tablelayoutpanelBase.Controls.Add(pictureboxIcon, 0, 0);
            tablelayoutpanelBase.Controls.Add(labelText, 1, 0);
            tablelayoutpanelBase.GrowStyle = TableLayoutPanelGrowStyle.FixedSize;
            tablelayoutpanelBase.Location = new Point(0, 0);
            tablelayoutpanelBase.Margin = new Padding(0);
            tablelayoutpanelBase.Name = "tablelayoutpanelBase";
            tablelayoutpanelBase.RowCount = 1;
            tablelayoutpanelBase.RowStyles.Add(new RowStyle());
            tablelayoutpanelBase.Size = new Size(62, 47);
            tablelayoutpanelBase.TabIndex = 1;
            //
            // labelText
            //
            labelText.Anchor = AnchorStyles.Left;
            labelText.AutoSize = true;
            labelText.LinkBehavior = LinkBehavior.AlwaysUnderline;
            labelText.Location = new Point(42, 20);
            labelText.Margin = new Padding(20, 20, 20, 14);
            labelText.Name = "labelText";
            labelText.Size = new Size(0, 13);
            labelText.TabIndex = 1;
            labelText.UseMnemonic = false;
            labelText.LinkClicked += new LinkLabelLinkClickedEventHandler(labelText_LinkClicked);
            //
            // tablelayoutpanelButtons
            //
            tablelayoutpanelButtons.AutoSize = true;
            tablelayoutpanelButtons.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            tablelayoutpanelButtons.ColumnCount = 3;
            tablelayoutpanelButtons.ColumnStyles.Add(new ColumnStyle());
            tablelayoutpanelButtons.ColumnStyles.Add(new ColumnStyle());
            tablelayoutpanelButtons.ColumnStyles.Add(new ColumnStyle());
            tablelayoutpanelButtons.Controls.Add(button1, 0, 0);
            tablelayoutpanelButtons.Controls.Add(button2, 1, 0);
            tablelayoutpanelButtons.Controls.Add(button3, 2, 0);
            tablelayoutpanelButtons.GrowStyle = TableLayoutPanelGrowStyle.FixedSize;
            tablelayoutpanelButtons.Location = new Point(0, 102);
            tablelayoutpanelButtons.Margin = new Padding(0);
            tablelayoutpanelButtons.Name = "tablelayoutpanelButtons";
            tablelayoutpanelButtons.RowCount = 1;
            tablelayoutpanelButtons.RowStyles.Add(new RowStyle());
            tablelayoutpanelButtons.Size = new Size(340, 56);
            tablelayoutpanelButtons.TabIndex = 2;
            //
            // button1
            //
            button1.AutoSize = true;
            button1.Location = new Point(14, 14);
            button1.Margin = new Padding(14, 14, 3, 14);
            button1.Name = "button1";
            button1.Size = new Size(100, 28);
            button1.TabIndex = 3;
            button1.Text = "button1";
            button1.UseVisualStyleBackColor = true;
            //
            // button2
            //
            button2.AutoSize = true;
            button2.Location = new Point(120, 14);
            button2.Margin = new Padding(3, 14, 3, 14);
            button2.Name = "button2";
            button2.Size = new Size(100, 28);
            button2.TabIndex = 3;
            button2.Text = "button2";
            button2.UseVisualStyleBackColor = true;
            //
            // button3
            //
            button3.AutoSize = true;
            button3.Location = new Point(226, 14);
            button3.Margin = new Padding(3, 14, 14, 14);
            button3.Name = "button3";
            button3.Size = new Size(100, 28);
            button3.TabIndex = 5;
            button3.Text = "button3";
            button3.UseVisualStyleBackColor = true;
            //
            // MessageBoxForm
            //
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            ClientSize = new Size(273, 160);
            Controls.Add(tablelayoutpanelButtons);
            Controls.Add(tablelayoutpanelBase);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "MessageBoxForm";
            ShowIcon = false;
            ShowInTaskbar = false;
            SizeGripStyle = SizeGripStyle.Hide;
            StartPosition = FormStartPosition.CenterParent;
            Text = "MessageBox";
            FormClosing += new FormClosingEventHandler(MessageBoxForm_FormClosing);
            Load += new EventHandler(MessageBoxForm_Load);
            Shown += new EventHandler(MessageBoxForm_Shown);
            ((System.ComponentModel.ISupportInitialize)pictureboxIcon).EndInit();
            tablelayoutpanelBase.ResumeLayout(false);
            tablelayoutpanelBase.PerformLayout();
            tablelayoutpanelButtons.ResumeLayout(false);
            tablelayoutpanelButtons.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }

        #endregion
    }
}
