/*
 * Provides a flat button whose colors and border follow its state. Three private flags track
 * hover, press and focus. Each mouse or focus event flips one flag and calls SyncColors, as do
 * Enabled changes and control creation. SyncColors picks a color set in priority order: disabled,
 * then pressed, then hovered, then normal. Focus only thickens the border. The layout and image
 * properties are hidden from the designer, so the defaults set in the constructor apply, and
 * disabled text is drawn through WizardData instead of the base painting.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Velneto.LorsaTix.Wizard
{
    /// <summary>
    /// Creates a button 
    /// </summary>

    [ComVisible(true)]
    public class WizardButton : Button
    {

        #region Constructors
        /// <summary>
        /// Applies the default style before any designer-set property, then registers the instance
        /// in the static button list.
        /// </summary>
        public WizardButton()
        {
            SetDefaultStyles();
            _wizardButtons.Add(this);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                _wizardButtons.Remove(this);
            base.Dispose(disposing);
        }
        #endregion


        #region Browsable properties
        /// <summary>
        /// This and the following properties only pass through to the base values. Browsable(false)
        /// hides them from the Properties window so that SetDefaultStyles decides them.
        /// </summary>
        [Browsable(false)]
        public new bool AutoSize
        {
            get
            {
                return base.AutoSize;
            }
            set
            {
                base.AutoSize = value;
            }
        }

        [Browsable(false)]
        public new AutoSizeMode AutoSizeMode
        {
            get
            {
                return base.AutoSizeMode;
            }
            set
            {
                base.AutoSizeMode = value;
            }
        }

        [Browsable(false)]
        public new FlatStyle FlatStyle
        {
            get
            {
                return base.FlatStyle;
            }
            set
            {
                base.FlatStyle = value;
            }
        }

        [Browsable(false)]
        public new Image Image
        {
            get
            {
                return base.Image;
            }
            set
            {
                base.Image = value;
            }
        }

        [Browsable(false)]
        public new ContentAlignment ImageAlign
        {
            get
            {
                return base.ImageAlign;
            }
            set
            {
                base.ImageAlign = value;
            }
        }

        [Browsable(false)]
        public new int ImageIndex
        {
            get
            {
                return base.ImageIndex;
            }
            set
            {
                base.ImageIndex = value;
            }
        }

        [Browsable(false)]
        public new string ImageKey
        {
            get
            {
                return base.ImageKey;
            }
            set
            {
                base.ImageKey = value;
            }
        }

        [Browsable(false)]
        public new ImageList ImageList
        {
            get
            {
                return base.ImageList;
            }
            set
            {
                base.ImageList = value;
            }
        }

        [Browsable(false)]
        public new ContentAlignment TextAlign
        {
            get
            {
                return base.TextAlign;
            }
            set
            {
                base.TextAlign = value;
            }
        }

        [Browsable(false)]
        public new TextImageRelation TextImageRelation
        {
            get
            {
                return base.TextImageRelation;
            }
            set
            {
                base.TextImageRelation = value;
            }
        }

        [Browsable(false)]
        public new bool UseVisualStyleBackColor
        {
            get
            {
                return base.UseVisualStyleBackColor;
            }
            set
            {
                base.UseVisualStyleBackColor = value;
            }
        }
        #endregion


        #region Event handlers
        /// <summary>
        /// The font is set and colors applied before base creation runs, so the first paint already
        /// uses the themed look.
        /// </summary>
        protected override void OnCreateControl()
        {
            WizardData.SetFont(this, WizardData.ControlItem.Button);
            SyncColors();
            base.OnCreateControl();
        }

        protected override void OnEnabledChanged(System.EventArgs e)
        {
            SyncColors();
            base.OnEnabledChanged(e);
        }

        /// <summary>
        /// A disabled button paints only its background, then draws its text through WizardData in
        /// the current ForeColor, which SyncColors set to the disabled text color.
        /// </summary>
        protected override void OnPaint(PaintEventArgs pevent)
        {
            if (Enabled)
                base.OnPaint(pevent);
            else
            {
                base.OnPaintBackground(pevent);
                WizardData.DrawDisabledText(this, pevent, ForeColor);
            }
        }

        /// <summary>
        /// With the flat style set in SetDefaultStyles, no dotted focus rectangle is drawn. Focus
        /// is shown by the border size chosen in SyncColors instead.
        /// </summary>
        protected override bool ShowFocusCues
        {
            get
            {
                return FlatStyle != FlatStyle.Flat;
            }
        }

        /// <summary>
        /// Each focus and mouse override calls the base first, then repaints colors only when its
        /// flag actually changes, which avoids redundant color updates for repeated events.
        /// </summary>
        protected override void OnGotFocus(System.EventArgs e)
        {
            base.OnGotFocus(e);
            if (!_hasFocus)
            {
                _hasFocus = true;
                SyncColors();
            }
        }

        protected override void OnLostFocus(System.EventArgs e)
        {
            base.OnLostFocus(e);
            if (_hasFocus)
            {
                _hasFocus = false;
                SyncColors();
            }
        }

        // User performs a mouse down on button
        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            if (!_mouseDown)
            {
                _mouseDown = true;
                SyncColors();
            }
        }

        // User has raised the mouse pointer after a mouse down
        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            if (_mouseDown)
            {
                _mouseDown = false;
                SyncColors();
            }
        }

        // User enters button with mouse pointer
        protected override void OnMouseEnter(System.EventArgs e)
        {
            base.OnMouseEnter(e);
            if (!_mouseOver)
            {
                _mouseOver = true;
                SyncColors();
            }
        }

        // User leaves button with mouse
        protected override void OnMouseLeave(System.EventArgs e)
        {
            base.OnMouseLeave(e);
            if (_mouseOver)
            {
                _mouseOver = false;
                SyncColors();
            }
        }

        /// <summary>
        /// The hover, press and focus flags are the only state SyncColors reads, besides Enabled.
        /// </summary>
        private bool _mouseOver;
        private bool _mouseDown;
        private bool _hasFocus;
        #endregion
        

        #region Private methods
        /// <summary>
        /// Sets a flat, centered, auto-growing button with a minimum size of 100 by 28. GrowOnly
        /// lets text widen the button but never shrinks it below that size.
        /// </summary>
        private void SetDefaultStyles()
        {
            FlatStyle = FlatStyle.Flat;
            UseVisualStyleBackColor = true; // Needed to make BackColor work
            TextAlign = ContentAlignment.MiddleCenter;
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowOnly;
            if (Width < 100)
                Width = 100;
            if (Height < 28)
                Height = 28;
        }

        private void SyncColors()
        {
            this.SuspendLayout();
            // Disabled wins over every mouse state, and pressed wins over hovered. Each branch
            // picks a border size from a focused and an unfocused value.
            if (!Enabled)
            {
                ForeColor = WizardData.ColorButtonTextDisabled;
                BackColor = WizardData.ColorButtonBackDisabled;

                FlatAppearance.BorderColor = WizardData.ColorButtonBorderDisabled;
                FlatAppearance.BorderSize = _hasFocus ? WizardData.SizeButtonBorderDisabledFocus : WizardData.SizeButtonBorderDisabled;
            }
            else if (_mouseDown)
            {
                ForeColor = WizardData.ColorButtonTextDown;
                BackColor = WizardData.ColorButtonBackDown;

                FlatAppearance.BorderColor = WizardData.ColorButtonBorderDown;
                FlatAppearance.BorderSize = _hasFocus ? WizardData.SizeButtonBorderDownFocus : WizardData.SizeButtonBorderDown;
            }
            else if (_mouseOver)
            {
                ForeColor = WizardData.ColorButtonTextOver;
                BackColor = WizardData.ColorButtonBackOver;

                FlatAppearance.BorderColor = WizardData.ColorButtonBorderOver;
                FlatAppearance.BorderSize = _hasFocus ? WizardData.SizeButtonBorderOverFocus : WizardData.SizeButtonBorderOver;
            }
            else
            {
                ForeColor = WizardData.ColorButtonText;
                BackColor = WizardData.ColorButtonBack;

                FlatAppearance.BorderColor = WizardData.ColorButtonBorder;
                FlatAppearance.BorderSize = _hasFocus ? WizardData.SizeButtonBorderFocus : WizardData.SizeButtonBorder;
            }
            // Setting the flat hover and press colors to the chosen BackColor keeps the built-in
            // flat highlight from overriding the colors picked above.
            FlatAppearance.MouseOverBackColor = BackColor;
            FlatAppearance.MouseDownBackColor = BackColor;
            this.ResumeLayout(true);
        }
        #endregion

        private static List<WizardButton> _wizardButtons = new List<WizardButton>();

    }
}
