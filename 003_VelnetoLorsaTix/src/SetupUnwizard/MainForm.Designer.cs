namespace Velneto.LorsaTix.SetupUnwizard
{
    partial class MainForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.tablelayoutpanelNav = new System.Windows.Forms.TableLayoutPanel();
            this.wizardButtonNo = new Velneto.LorsaTix.Wizard.WizardButton();
            this.wizardButtonYes = new Velneto.LorsaTix.Wizard.WizardButton();
            this.wizardButtonNext = new Velneto.LorsaTix.Wizard.WizardButton();
            this.wizardButtonPrev = new Velneto.LorsaTix.Wizard.WizardButton();
            this.panelMain = new System.Windows.Forms.Panel();
            this.panelDivider = new Velneto.LorsaTix.Wizard.WizardPanel();
            this.panelProgress = new Velneto.LorsaTix.Wizard.WizardPanel();
            this.panelImageOnly = new Velneto.LorsaTix.Wizard.WizardPanel();
            this.panelSelection = new Velneto.LorsaTix.Wizard.WizardPanel();
            this.wizardListSelection = new Velneto.LorsaTix.Wizard.WizardListPanel();
            this.panelInstructions = new Velneto.LorsaTix.Wizard.WizardPanel();
            this.labelInstructions = new Velneto.LorsaTix.Wizard.WizardLabel();
            this.labelPrompt = new Velneto.LorsaTix.Wizard.WizardLabel();
            this.panelSections = new Velneto.LorsaTix.Wizard.WizardPanel();
            this.wizardListPanelSections = new Velneto.LorsaTix.Wizard.WizardListPanel();
            this.tablelayoutpanelNav.SuspendLayout();
            this.panelDivider.SuspendLayout();
            this.panelSelection.SuspendLayout();
            this.panelInstructions.SuspendLayout();
            this.panelSections.SuspendLayout();
            this.SuspendLayout();
            // 
            // tablelayoutpanelNav
            // 
            this.tablelayoutpanelNav.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.tablelayoutpanelNav.AutoSize = true;
            this.tablelayoutpanelNav.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.tablelayoutpanelNav.ColumnCount = 4;
            this.tablelayoutpanelNav.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tablelayoutpanelNav.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tablelayoutpanelNav.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tablelayoutpanelNav.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tablelayoutpanelNav.Controls.Add(this.wizardButtonNo, 1, 0);
            this.tablelayoutpanelNav.Controls.Add(this.wizardButtonYes, 0, 0);
            this.tablelayoutpanelNav.Controls.Add(this.wizardButtonNext, 3, 0);
            this.tablelayoutpanelNav.Controls.Add(this.wizardButtonPrev, 2, 0);
            this.tablelayoutpanelNav.Location = new System.Drawing.Point(354, 492);
            this.tablelayoutpanelNav.Name = "tablelayoutpanelNav";
            this.tablelayoutpanelNav.RowCount = 1;
            this.tablelayoutpanelNav.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tablelayoutpanelNav.Size = new System.Drawing.Size(416, 28);
            this.tablelayoutpanelNav.TabIndex = 6;
            // 
            // wizardButtonNo
            // 
            this.wizardButtonNo.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.wizardButtonNo.AutoSize = true;
            this.wizardButtonNo.FlatAppearance.BorderSize = 0;
            this.wizardButtonNo.FlatAppearance.MouseDownBackColor = System.Drawing.SystemColors.Control;
            this.wizardButtonNo.FlatAppearance.MouseOverBackColor = System.Drawing.SystemColors.Control;
            this.wizardButtonNo.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.wizardButtonNo.Image = null;
            this.wizardButtonNo.Location = new System.Drawing.Point(108, 0);
            this.wizardButtonNo.Margin = new System.Windows.Forms.Padding(0);
            this.wizardButtonNo.Name = "wizardButtonNo";
            this.wizardButtonNo.Size = new System.Drawing.Size(100, 28);
            this.wizardButtonNo.TabIndex = 3;
            this.wizardButtonNo.Text = "N";
            this.wizardButtonNo.UseVisualStyleBackColor = true;
            this.wizardButtonNo.Click += new System.EventHandler(this.wizardButtonNo_Click);
            // 
            // wizardButtonYes
            // 
            this.wizardButtonYes.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.wizardButtonYes.AutoSize = true;
            this.wizardButtonYes.FlatAppearance.BorderSize = 0;
            this.wizardButtonYes.FlatAppearance.MouseDownBackColor = System.Drawing.SystemColors.Control;
            this.wizardButtonYes.FlatAppearance.MouseOverBackColor = System.Drawing.SystemColors.Control;
            this.wizardButtonYes.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.wizardButtonYes.Image = null;
            this.wizardButtonYes.Location = new System.Drawing.Point(0, 0);
            this.wizardButtonYes.Margin = new System.Windows.Forms.Padding(0, 0, 8, 0);
            this.wizardButtonYes.Name = "wizardButtonYes";
            this.wizardButtonYes.Size = new System.Drawing.Size(100, 28);
            this.wizardButtonYes.TabIndex = 2;
            this.wizardButtonYes.Text = "Y";
            this.wizardButtonYes.UseVisualStyleBackColor = true;
            this.wizardButtonYes.Click += new System.EventHandler(this.wizardButtonYes_Click);
            // 
            // wizardButtonNext
            // 
            this.wizardButtonNext.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.wizardButtonNext.AutoSize = true;
            this.wizardButtonNext.FlatAppearance.BorderSize = 0;
            this.wizardButtonNext.FlatAppearance.MouseDownBackColor = System.Drawing.SystemColors.Control;
            this.wizardButtonNext.FlatAppearance.MouseOverBackColor = System.Drawing.SystemColors.Control;
            this.wizardButtonNext.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.wizardButtonNext.Image = null;
            this.wizardButtonNext.Location = new System.Drawing.Point(316, 0);
            this.wizardButtonNext.Margin = new System.Windows.Forms.Padding(0);
            this.wizardButtonNext.Name = "wizardButtonNext";
            this.wizardButtonNext.Size = new System.Drawing.Size(100, 28);
            this.wizardButtonNext.TabIndex = 6;
            this.wizardButtonNext.Text = "N";
            this.wizardButtonNext.UseVisualStyleBackColor = true;
            this.wizardButtonNext.Click += new System.EventHandler(this.wizardButtonNext_Click);
            // 
            // wizardButtonPrev
            // 
            this.wizardButtonPrev.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.wizardButtonPrev.AutoSize = true;
            this.wizardButtonPrev.FlatAppearance.BorderSize = 0;
            this.wizardButtonPrev.FlatAppearance.MouseDownBackColor = System.Drawing.SystemColors.Control;
            this.wizardButtonPrev.FlatAppearance.MouseOverBackColor = System.Drawing.SystemColors.Control;
            this.wizardButtonPrev.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.wizardButtonPrev.Image = null;
            this.wizardButtonPrev.Location = new System.Drawing.Point(208, 0);
            this.wizardButtonPrev.Margin = new System.Windows.Forms.Padding(0, 0, 8, 0);
            this.wizardButtonPrev.Name = "wizardButtonPrev";
            this.wizardButtonPrev.Size = new System.Drawing.Size(100, 28);
            this.wizardButtonPrev.TabIndex = 0;
            this.wizardButtonPrev.Text = "P";
            this.wizardButtonPrev.UseVisualStyleBackColor = true;
            this.wizardButtonPrev.Click += new System.EventHandler(this.wizardButtonPrevious_Click);
            // 
            // panelMain
            // 
            this.panelMain.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.panelMain.Location = new System.Drawing.Point(0, 0);
            this.panelMain.Margin = new System.Windows.Forms.Padding(0);
            this.panelMain.Name = "panelMain";
            this.panelMain.Size = new System.Drawing.Size(784, 534);
            this.panelMain.TabIndex = 0;
            // 
            // panelDivider
            // 
            this.panelDivider.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.panelDivider.ControlItem = Velneto.LorsaTix.Wizard.WizardData.ControlItem.Divider;
            this.panelDivider.Controls.Add(this.panelProgress);
            this.panelDivider.Location = new System.Drawing.Point(236, 76);
            this.panelDivider.Name = "panelDivider";
            this.panelDivider.Size = new System.Drawing.Size(510, 2);
            this.panelDivider.TabIndex = 3;
            // 
            // panelProgress
            // 
            this.panelProgress.ControlItem = Velneto.LorsaTix.Wizard.WizardData.ControlItem.Progress;
            this.panelProgress.Location = new System.Drawing.Point(0, 0);
            this.panelProgress.Name = "panelProgress";
            this.panelProgress.Size = new System.Drawing.Size(130, 2);
            this.panelProgress.TabIndex = 0;
            this.panelProgress.Visible = false;
            // 
            // panelImageOnly
            // 
            this.panelImageOnly.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.panelImageOnly.ControlItem = Velneto.LorsaTix.Wizard.WizardData.ControlItem.Default;
            this.panelImageOnly.Location = new System.Drawing.Point(236, 106);
            this.panelImageOnly.Name = "panelImageOnly";
            this.panelImageOnly.Size = new System.Drawing.Size(510, 372);
            this.panelImageOnly.TabIndex = 4;
            // 
            // panelSelection
            // 
            this.panelSelection.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.panelSelection.ControlItem = Velneto.LorsaTix.Wizard.WizardData.ControlItem.Default;
            this.panelSelection.Controls.Add(this.wizardListSelection);
            this.panelSelection.Location = new System.Drawing.Point(236, 106);
            this.panelSelection.Margin = new System.Windows.Forms.Padding(0);
            this.panelSelection.Name = "panelSelection";
            this.panelSelection.Size = new System.Drawing.Size(532, 372);
            this.panelSelection.TabIndex = 4;
            // 
            // wizardListSelection
            // 
            this.wizardListSelection.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.wizardListSelection.AutoScroll = true;
            this.wizardListSelection.AutoSize = true;
            this.wizardListSelection.ColumnCount = 1;
            this.wizardListSelection.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.wizardListSelection.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.wizardListSelection.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.wizardListSelection.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.wizardListSelection.Location = new System.Drawing.Point(0, 0);
            this.wizardListSelection.Margin = new System.Windows.Forms.Padding(0);
            this.wizardListSelection.MaximumSize = new System.Drawing.Size(0, 372);
            this.wizardListSelection.MinimumSize = new System.Drawing.Size(510, 372);
            this.wizardListSelection.Name = "wizardListSelection";
            this.wizardListSelection.RowCount = 1;
            this.wizardListSelection.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.wizardListSelection.Size = new System.Drawing.Size(510, 372);
            this.wizardListSelection.TabIndex = 0;
            // 
            // panelInstructions
            // 
            this.panelInstructions.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.panelInstructions.AutoScroll = true;
            this.panelInstructions.ControlItem = Velneto.LorsaTix.Wizard.WizardData.ControlItem.Default;
            this.panelInstructions.Controls.Add(this.labelInstructions);
            this.panelInstructions.Location = new System.Drawing.Point(236, 106);
            this.panelInstructions.Margin = new System.Windows.Forms.Padding(0);
            this.panelInstructions.Name = "panelInstructions";
            this.panelInstructions.Size = new System.Drawing.Size(510, 372);
            this.panelInstructions.TabIndex = 4;
            // 
            // labelInstructions
            // 
            this.labelInstructions.AutoSize = true;
            this.labelInstructions.ControlItem = Velneto.LorsaTix.Wizard.WizardData.ControlItem.Instructions;
            this.labelInstructions.Location = new System.Drawing.Point(0, 0);
            this.labelInstructions.Margin = new System.Windows.Forms.Padding(0);
            this.labelInstructions.MaximumSize = new System.Drawing.Size(490, 0);
            this.labelInstructions.MinimumSize = new System.Drawing.Size(490, 0);
            this.labelInstructions.Name = "labelInstructions";
            this.labelInstructions.Padding = new System.Windows.Forms.Padding(0, 0, 0, 8);
            this.labelInstructions.Size = new System.Drawing.Size(490, 21);
            this.labelInstructions.TabIndex = 0;
            this.labelInstructions.Text = "label1";
            // 
            // labelPrompt
            // 
            this.labelPrompt.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.labelPrompt.ControlItem = Velneto.LorsaTix.Wizard.WizardData.ControlItem.Prompt;
            this.labelPrompt.Location = new System.Drawing.Point(234, 2);
            this.labelPrompt.Margin = new System.Windows.Forms.Padding(0);
            this.labelPrompt.Name = "labelPrompt";
            this.labelPrompt.Size = new System.Drawing.Size(514, 70);
            this.labelPrompt.TabIndex = 2;
            this.labelPrompt.Text = "prompt";
            this.labelPrompt.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
            // 
            // panelSections
            // 
            this.panelSections.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left)));
            this.panelSections.ControlItem = Velneto.LorsaTix.Wizard.WizardData.ControlItem.Sections;
            this.panelSections.Controls.Add(this.wizardListPanelSections);
            this.panelSections.Location = new System.Drawing.Point(0, 0);
            this.panelSections.Margin = new System.Windows.Forms.Padding(0);
            this.panelSections.Name = "panelSections";
            this.panelSections.Size = new System.Drawing.Size(196, 534);
            this.panelSections.TabIndex = 1;
            // 
            // wizardListPanelSections
            // 
            this.wizardListPanelSections.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left)));
            this.wizardListPanelSections.AutoScroll = true;
            this.wizardListPanelSections.AutoSize = true;
            this.wizardListPanelSections.ColumnCount = 1;
            this.wizardListPanelSections.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.wizardListPanelSections.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.wizardListPanelSections.Location = new System.Drawing.Point(24, 58);
            this.wizardListPanelSections.MaximumSize = new System.Drawing.Size(0, 478);
            this.wizardListPanelSections.MinimumSize = new System.Drawing.Size(148, 474);
            this.wizardListPanelSections.Name = "wizardListPanelSections";
            this.wizardListPanelSections.RowCount = 1;
            this.wizardListPanelSections.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.wizardListPanelSections.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.wizardListPanelSections.Size = new System.Drawing.Size(148, 474);
            this.wizardListPanelSections.TabIndex = 0;
            // 
            // MainForm
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.ClientSize = new System.Drawing.Size(784, 534);
            this.Controls.Add(this.tablelayoutpanelNav);
            this.Controls.Add(this.panelDivider);
            this.Controls.Add(this.panelSections);
            this.Controls.Add(this.panelImageOnly);
            this.Controls.Add(this.panelSelection);
            this.Controls.Add(this.panelInstructions);
            this.Controls.Add(this.labelPrompt);
            this.Controls.Add(this.panelMain);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.Name = "MainForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "VELNETO";
            this.tablelayoutpanelNav.ResumeLayout(false);
            this.tablelayoutpanelNav.PerformLayout();
            this.panelDivider.ResumeLayout(false);
            this.panelSelection.ResumeLayout(false);
            this.panelSelection.PerformLayout();
            this.panelInstructions.ResumeLayout(false);
            this.panelInstructions.PerformLayout();
            this.panelSections.ResumeLayout(false);
            this.panelSections.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private Wizard.WizardPanel panelImageOnly;
        private Wizard.WizardPanel panelInstructions;
        private System.Windows.Forms.TableLayoutPanel tablelayoutpanelNav;
        private Wizard.WizardLabel labelPrompt;
        private Wizard.WizardButton wizardButtonPrev;
        private Wizard.WizardButton wizardButtonNext;
        private Wizard.WizardPanel panelSelection;
        private Wizard.WizardListPanel wizardListSelection;
        private System.Windows.Forms.Panel panelMain;
        private Wizard.WizardLabel labelInstructions;
        private Wizard.WizardPanel panelDivider;
        private Wizard.WizardPanel panelProgress;
        private Wizard.WizardButton wizardButtonNo;
        private Wizard.WizardButton wizardButtonYes;

        private Wizard.WizardPanel panelSections;
        private Wizard.WizardListPanel wizardListPanelSections;
    }
}
