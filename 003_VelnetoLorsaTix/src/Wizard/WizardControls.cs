/*
 * The themed panel and label of the wizard screens (colours and font from WizardData per
 * ControlItem) and the text that Helper.LoadImage draws onto the main screen's bitmap.
 */
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Velneto.LorsaTix.Wizard
{
    /// <summary>
    /// A panel whose back colour is the one WizardData gives its ControlItem.
    /// </summary>
    [ComVisible(true)]
    public class WizardPanel : Panel
    {
        private WizardData.ControlItem _controlItem = WizardData.ControlItem.Default;

        [DefaultValue(WizardData.ControlItem.Default)]
        public WizardData.ControlItem ControlItem
        {
            get { return _controlItem; }
            set
            {
                _controlItem = value;
                ApplyTheme();
            }
        }

        protected override void OnCreateControl()
        {
            ApplyTheme();
            base.OnCreateControl();
        }

        private void ApplyTheme()
        {
            Color color = WizardData.GetBackColor(_controlItem);
            if (color != Color.Empty)
            {
                BackColor = color;
            }
        }
    }

    /// <summary>
    /// A label with the font and colours WizardData gives its ControlItem; it can keep room on its
    /// right for a vertical scroll bar of the panel around it.
    /// </summary>
    [ComVisible(true)]
    public class WizardLabel : Label
    {
        private WizardData.ControlItem _controlItem = WizardData.ControlItem.Default;
        private bool _padForVerticalScrollbar;

        [DefaultValue(WizardData.ControlItem.Default)]
        public WizardData.ControlItem ControlItem
        {
            get { return _controlItem; }
            set
            {
                _controlItem = value;
                ApplyTheme();
            }
        }

        [DefaultValue(false)]
        public bool PadForVerticalScrollbar
        {
            get { return _padForVerticalScrollbar; }
            set
            {
                if (_padForVerticalScrollbar == value)
                {
                    return;
                }
                _padForVerticalScrollbar = value;
                Padding padding = Padding;
                padding.Right += value ? SystemInformation.VerticalScrollBarWidth : -SystemInformation.VerticalScrollBarWidth;
                Padding = padding;
            }
        }

        protected override void OnCreateControl()
        {
            ApplyTheme();
            base.OnCreateControl();
        }

        private void ApplyTheme()
        {
            WizardData.SetFont(this, _controlItem);
            Color color = WizardData.GetForeColor(_controlItem);
            if (color != Color.Empty)
            {
                ForeColor = color;
            }
            color = WizardData.GetBackColor(_controlItem);
            if (color != Color.Empty)
            {
                BackColor = color;
            }
        }
    }

    /// <summary>
    /// Text drawn onto a bitmap at an offset, word-wrapped to the bitmap's width.
    /// </summary>
    [ComVisible(true)]
    public class WizardDrawText
    {
        public WizardDrawText(string text, Font font, Color color, int offsetLeft, int offsetTop)
        {
            Text = text;
            Font = font;
            Color = color;
            OffsetLeft = offsetLeft;
            OffsetTop = offsetTop;
        }

        public string Text { get; set; }
        public Font Font { get; set; }
        public Color Color { get; set; }
        public int OffsetLeft { get; set; }
        public int OffsetTop { get; set; }

        /// <summary>
        /// The size the last Draw took.
        /// </summary>
        public Size DrawnSize { get; private set; }

        /// <summary>
        /// Draws the text; with fillBack the whole bitmap is first filled with backColor.
        /// </summary>
        public void Draw(Bitmap bitmap, Color backColor, bool fillBack)
        {
            using (Graphics g = Graphics.FromImage(bitmap))
            {
                if (fillBack)
                {
                    g.Clear(backColor);
                }
                int width = bitmap.Width - OffsetLeft;
                if (width <= 0 || string.IsNullOrEmpty(Text))
                {
                    DrawnSize = Size.Empty;
                    return;
                }
                SizeF size = g.MeasureString(Text, Font, width);
                DrawnSize = new Size((int)System.Math.Ceiling(size.Width), (int)System.Math.Ceiling(size.Height));
                using (Brush brush = new SolidBrush(Color))
                {
                    g.DrawString(Text, Font, brush, new RectangleF(OffsetLeft, OffsetTop, width, size.Height + 1));
                }
                g.Flush();
            }
        }
    }
}
