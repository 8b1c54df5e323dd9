/*
 * The rows of a WizardListPanel: a state image (check box, radio button or section step from the
 * library's bitmaps) and the row's text, with an optional description under it. A click anywhere
 * on the row changes the row's own state first (check box toggles, radio button checks) and then
 * raises the row's Click, whose sender is the row, named after its item.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Velneto.LorsaTix.Wizard.Properties;

namespace Velneto.LorsaTix.Wizard
{
    [ComVisible(true)]
    public class WizardListPanelBaseControl : Panel
    {
        protected PictureBox _pictureBox;
        protected Label _labelText;
        protected Label _labelDescription;
        protected bool _mouseOver;
        protected bool _mouseDown;
        private CheckState _checkState = CheckState.Unchecked;

        public WizardListPanelBaseControl(int indent, int width, int infoImageHeight, string name, string text, string description, WizardData.ControlItem controlItem, bool hasImage)
        {
            SuspendLayout();
            Name = name;
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            Margin = new Padding(0);
            Padding = new Padding(0);
            BackColor = WizardData.GetBackColor(controlItem);
            MinimumSize = new Size(0, infoImageHeight);

            int left = indent;
            if (hasImage)
            {
                _pictureBox = new PictureBox();
                _pictureBox.SizeMode = PictureBoxSizeMode.AutoSize;
                _pictureBox.Location = new Point(left, 0);
                _pictureBox.Margin = new Padding(0);
                _pictureBox.Name = name;
                Controls.Add(_pictureBox);
                left += Resources.choice_checkbox_checked.Width + 6;
            }

            _labelText = new Label();
            _labelText.AutoSize = true;
            _labelText.Location = new Point(left, 0);
            _labelText.Margin = new Padding(0);
            _labelText.MaximumSize = new Size(Math.Max(width - left, 1), 0);
            _labelText.Name = name;
            _labelText.Font = WizardData.GetFont(controlItem);
            _labelText.ForeColor = WizardData.GetForeColor(controlItem);
            _labelText.Text = text;
            Controls.Add(_labelText);

            if (!string.IsNullOrEmpty(description))
            {
                _labelDescription = new Label();
                _labelDescription.AutoSize = true;
                _labelDescription.Location = new Point(left, _labelText.PreferredHeight + 2);
                _labelDescription.Margin = new Padding(0);
                _labelDescription.MaximumSize = new Size(Math.Max(width - left, 1), 0);
                _labelDescription.Name = name;
                _labelDescription.Font = WizardData.GetFont(WizardData.ControlItem.Default);
                _labelDescription.ForeColor = WizardData.GetForeColor(controlItem);
                _labelDescription.Text = description;
                Controls.Add(_labelDescription);
            }

            foreach (Control control in Controls)
            {
                control.Click += Child_Click;
                control.MouseEnter += (s, e) => OnMouseEnter(e);
                control.MouseLeave += (s, e) => OnMouseLeave(e);
                control.MouseDown += (s, e) => OnMouseDown(e);
                control.MouseUp += (s, e) => OnMouseUp(e);
            }
            ResumeLayout(true);
        }

        public virtual CheckState CheckState
        {
            get { return _checkState; }
            set
            {
                _checkState = value;
                SyncImage();
            }
        }

        /// <summary>
        /// The row's image for its state; null for rows without an image.
        /// </summary>
        protected virtual Image StateImage()
        {
            return null;
        }

        /// <summary>
        /// What a click does to the row's own state before its Click is raised.
        /// </summary>
        protected virtual void Toggle()
        {
        }

        protected void SyncImage()
        {
            if (_pictureBox != null)
            {
                _pictureBox.Image = StateImage();
            }
        }

        protected override void OnClick(EventArgs e)
        {
            if (Enabled)
            {
                Toggle();
                base.OnClick(e);
            }
        }

        protected override void OnEnabledChanged(EventArgs e)
        {
            SyncImage();
            base.OnEnabledChanged(e);
        }

        protected override void OnMouseEnter(EventArgs e)
        {
            _mouseOver = true;
            SyncImage();
            base.OnMouseEnter(e);
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            _mouseOver = false;
            _mouseDown = false;
            SyncImage();
            base.OnMouseLeave(e);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            _mouseDown = true;
            SyncImage();
            base.OnMouseDown(e);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            _mouseDown = false;
            SyncImage();
            base.OnMouseUp(e);
        }

        private void Child_Click(object sender, EventArgs e)
        {
            OnClick(e);
        }

        /// <summary>
        /// Picks the bitmap for a state: disabled, else pressed, else hovered, else plain.
        /// </summary>
        protected Image PickImage(Image normal, Image disabled, Image down, Image over)
        {
            if (!Enabled) return disabled;
            if (_mouseDown) return down;
            if (_mouseOver) return over;
            return normal;
        }
    }

    /// <summary>
    /// One section of the wizard's section list: not started, in progress (indeterminate),
    /// completed (checked) or disabled.
    /// </summary>
    [ComVisible(true)]
    public class WizardListPanelStep : WizardListPanelBaseControl
    {
        public WizardListPanelStep(int indent, int width, int infoImageHeight, string name, string text)
            : base(indent, width, infoImageHeight, name, text, null, WizardData.ControlItem.Sections, true)
        {
            SyncImage();
        }

        protected override Image StateImage()
        {
            if (!Enabled) return Resources.choice_section_disabled;
            switch (CheckState)
            {
                case CheckState.Checked: return Resources.choice_section_completed;
                case CheckState.Indeterminate: return Resources.choice_section_inprogress;
                default: return Resources.choice_section_notstarted;
            }
        }
    }

    [ComVisible(true)]
    public class WizardListPanelCheckBox : WizardListPanelBaseControl
    {
        public WizardListPanelCheckBox(int indent, int width, int infoImageHeight, string name, string text, string description)
            : base(indent, width, infoImageHeight, name, text, description, WizardData.ControlItem.Choice, true)
        {
            SyncImage();
        }

        public bool Checked
        {
            get { return CheckState != CheckState.Unchecked; }
            set { CheckState = value ? CheckState.Checked : CheckState.Unchecked; }
        }

        protected override void Toggle()
        {
            Checked = !Checked;
        }

        protected override Image StateImage()
        {
            if (Checked)
                return PickImage(Resources.choice_checkbox_checked, Resources.choice_checkbox_checked_disabled, Resources.choice_checkbox_checked_down, Resources.choice_checkbox_checked_over);
            return PickImage(Resources.choice_checkbox_notchecked, Resources.choice_checkbox_notchecked_disabled, Resources.choice_checkbox_notchecked_down, Resources.choice_checkbox_notchecked_over);
        }
    }

    [ComVisible(true)]
    public class WizardListPanelRadioButton : WizardListPanelBaseControl
    {
        public WizardListPanelRadioButton(int indent, int width, int infoImageHeight, string name, string text, string description)
            : base(indent, width, infoImageHeight, name, text, description, WizardData.ControlItem.Choice, true)
        {
            SyncImage();
        }

        public bool Checked
        {
            get { return CheckState != CheckState.Unchecked; }
            set { CheckState = value ? CheckState.Checked : CheckState.Unchecked; }
        }

        protected override void Toggle()
        {
            Checked = true;
        }

        protected override Image StateImage()
        {
            if (Checked)
                return PickImage(Resources.choice_radiobutton_checked, Resources.choice_radiobutton_checked_disabled, Resources.choice_radiobutton_checked_down, Resources.choice_radiobutton_checked_over);
            return PickImage(Resources.choice_radiobutton_notchecked, Resources.choice_radiobutton_notchecked_disabled, Resources.choice_radiobutton_notchecked_down, Resources.choice_radiobutton_notchecked_over);
        }
    }

    /// <summary>
    /// A text row; as a link it takes the link colour, is underlined and shows the hand cursor.
    /// </summary>
    [ComVisible(true)]
    public class WizardListPanelText : WizardListPanelBaseControl
    {
        public WizardListPanelText(int indent, int width, int infoImageHeight, string name, string text, string description, bool isLink)
            : base(indent, width, infoImageHeight, name, text, description, WizardData.ControlItem.Choice, false)
        {
            if (isLink)
            {
                _labelText.ForeColor = WizardData.GetLinkColor(WizardData.ControlItem.Choice);
                _labelText.Font = new Font(_labelText.Font, _labelText.Font.Style | FontStyle.Underline);
                Cursor = Cursors.Hand;
                _labelText.Cursor = Cursors.Hand;
            }
        }
    }
}
