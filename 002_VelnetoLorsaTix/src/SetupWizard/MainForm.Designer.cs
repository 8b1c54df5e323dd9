namespace Velneto.LorsaTix.SetupWizard
{
    using System;
    using System.Collections.Generic;
    using System.Windows.Forms;
    using Velneto.LorsaTix.Wizard;
    using System.Drawing;

    /// <summary>
    /// Form to display set-up wizard
    /// </summary>
    public partial class MainForm : Form
    {
        #region Private Methods
        //<summary>
        //initialize component - gets called by contructor
        //</summary>
        private void InitializeComponent()
        {
            this.tablelayoutpanelExit = new System.Windows.Forms.TableLayoutPanel();
            this.wizardButtonExit = new Velneto.LorsaTix.Wizard.WizardButton();
            this.wizardButtonDocs = new Velneto.LorsaTix.Wizard.WizardButton();
            this.tablelayoutpanelNav = new System.Windows.Forms.TableLayoutPanel();
            this.wizardButtonNext = new Velneto.LorsaTix.Wizard.WizardButton();
            this.wizardButtonPrev = new Velneto.LorsaTix.Wizard.WizardButton();
            this.panelMain = new System.Windows.Forms.Panel();
            this.panelPairingId = new System.Windows.Forms.Panel();
            this.tableLayoutPanelPairingId = new System.Windows.Forms.TableLayoutPanel();
            this.labelPairingIdAfter = new Velneto.LorsaTix.Wizard.WizardLabel();
            this.textBoxPairingId = new System.Windows.Forms.TextBox();
            this.labelPairingId = new Velneto.LorsaTix.Wizard.WizardLabel();
            this.labelPairingIdBefore = new Velneto.LorsaTix.Wizard.WizardLabel();
            this.panelDivider = new Velneto.LorsaTix.Wizard.WizardPanel();
            this.panelProgress = new Velneto.LorsaTix.Wizard.WizardPanel();
            this.panelSections = new Velneto.LorsaTix.Wizard.WizardPanel();
            this.wizardListPanelSections = new Velneto.LorsaTix.Wizard.WizardListPanel();
            this.panelImageTestScan = new Velneto.LorsaTix.Wizard.WizardPanel();
            this.tableLayoutPanelTestScan = new System.Windows.Forms.TableLayoutPanel();
            this.wizardLabelTestScanFront = new Velneto.LorsaTix.Wizard.WizardLabel();
            this.wizardLabelTestScanBack = new Velneto.LorsaTix.Wizard.WizardLabel();
            this.wizardPanelTestScanImage = new Velneto.LorsaTix.Wizard.WizardPanel();
            this.panelImageOnly = new Velneto.LorsaTix.Wizard.WizardPanel();
            this.panelSelection = new Velneto.LorsaTix.Wizard.WizardPanel();
            this.wizardListSelection = new Velneto.LorsaTix.Wizard.WizardListPanel();
            this.panelInstructions = new Velneto.LorsaTix.Wizard.WizardPanel();
            this.labelInstructions = new Velneto.LorsaTix.Wizard.WizardLabel();
            this.labelPrompt = new Velneto.LorsaTix.Wizard.WizardLabel();
            this.tablelayoutpanelExit.SuspendLayout();
            this.tablelayoutpanelNav.SuspendLayout();
            this.panelPairingId.SuspendLayout();
            this.tableLayoutPanelPairingId.SuspendLayout();
            this.panelDivider.SuspendLayout();
            this.panelSections.SuspendLayout();
            this.panelImageTestScan.SuspendLayout();
            this.tableLayoutPanelTestScan.SuspendLayout();
            this.panelSelection.SuspendLayout();
            this.panelInstructions.SuspendLayout();
            this.SuspendLayout();
            // 
            // tablelayoutpanelExit
            // 
            this.tablelayoutpanelExit.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.tablelayoutpanelExit.AutoSize = true;
            this.tablelayoutpanelExit.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.tablelayoutpanelExit.ColumnCount = 2;
            this.tablelayoutpanelExit.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tablelayoutpanelExit.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tablelayoutpanelExit.Controls.Add(this.wizardButtonExit, 0, 0);
            this.tablelayoutpanelExit.Controls.Add(this.wizardButtonDocs, 1, 0);
            this.tablelayoutpanelExit.Location = new System.Drawing.Point(14, 492);
            this.tablelayoutpanelExit.Name = "tablelayoutpanelExit";
            this.tablelayoutpanelExit.RowCount = 1;
            this.tablelayoutpanelExit.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tablelayoutpanelExit.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.tablelayoutpanelExit.Size = new System.Drawing.Size(208, 28);
            this.tablelayoutpanelExit.TabIndex = 5;
            // 
            // wizardButtonExit
            // 
            this.wizardButtonExit.AutoSize = true;
            this.wizardButtonExit.FlatAppearance.BorderSize = 0;
            this.wizardButtonExit.FlatAppearance.MouseDownBackColor = System.Drawing.SystemColors.Control;
            this.wizardButtonExit.FlatAppearance.MouseOverBackColor = System.Drawing.SystemColors.Control;
            this.wizardButtonExit.FlatStyle = FlatStyle.Flat;
            this.wizardButtonExit.Image = null;
            this.wizardButtonExit.Location = new System.Drawing.Point(0, 0);
            this.wizardButtonExit.Margin = new System.Windows.Forms.Padding(0, 0, 8, 0);
            this.wizardButtonExit.Name = "wizardButtonExit";
            this.wizardButtonExit.Size = new System.Drawing.Size(100, 28);
            this.wizardButtonExit.TabIndex = 0;
            this.wizardButtonExit.Text = "E"; // Exit
            this.wizardButtonExit.UseVisualStyleBackColor = false;
            this.wizardButtonExit.Click += new System.EventHandler(this.wizardButtonExit_Click);
            // 
            // wizardButtonDocs
            // 
            this.wizardButtonDocs.AutoSize = true;
            this.wizardButtonDocs.FlatAppearance.BorderSize = 0;
            this.wizardButtonDocs.FlatAppearance.MouseDownBackColor = System.Drawing.SystemColors.Control;
            this.wizardButtonDocs.FlatAppearance.MouseOverBackColor = System.Drawing.SystemColors.Control;
            this.wizardButtonDocs.FlatStyle = FlatStyle.Flat;
            this.wizardButtonDocs.Image = null;
            this.wizardButtonDocs.Location = new System.Drawing.Point(108, 0);
            this.wizardButtonDocs.Margin = new System.Windows.Forms.Padding(0);
            this.wizardButtonDocs.Name = "wizardButtonDocs";
            this.wizardButtonDocs.Size = new System.Drawing.Size(100, 28);
            this.wizardButtonDocs.TabIndex = 1;
            this.wizardButtonDocs.Text = "D"; // Documents
            this.wizardButtonDocs.UseVisualStyleBackColor = true;
            this.wizardButtonDocs.Click += new System.EventHandler(this.wizardButtonDocs_Click);
            // 
            // tablelayoutpanelNav
            // 
            this.tablelayoutpanelNav.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.tablelayoutpanelNav.AutoSize = true;
            this.tablelayoutpanelNav.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.tablelayoutpanelNav.ColumnCount = 2;
            this.tablelayoutpanelNav.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tablelayoutpanelNav.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tablelayoutpanelNav.Controls.Add(this.wizardButtonNext, 1, 0);
            this.tablelayoutpanelNav.Controls.Add(this.wizardButtonPrev, 0, 0);
            this.tablelayoutpanelNav.Location = new System.Drawing.Point(562, 492);
            this.tablelayoutpanelNav.Name = "tablelayoutpanelNav";
            this.tablelayoutpanelNav.RowCount = 1;
            this.tablelayoutpanelNav.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tablelayoutpanelNav.Size = new System.Drawing.Size(208, 28);
            this.tablelayoutpanelNav.TabIndex = 6;
            // 
            // wizardButtonNext
            // 
            this.wizardButtonNext.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.wizardButtonNext.AutoSize = true;
            this.wizardButtonNext.FlatAppearance.BorderSize = 0;
            this.wizardButtonNext.FlatAppearance.MouseDownBackColor = System.Drawing.SystemColors.Control;
            this.wizardButtonNext.FlatAppearance.MouseOverBackColor = System.Drawing.SystemColors.Control;
            this.wizardButtonNext.FlatStyle = FlatStyle.Flat;
            this.wizardButtonNext.Image = null;
            this.wizardButtonNext.Location = new System.Drawing.Point(108, 0);
            this.wizardButtonNext.Margin = new System.Windows.Forms.Padding(0);
            this.wizardButtonNext.Name = "wizardButtonNext";
            this.wizardButtonNext.Size = new System.Drawing.Size(100, 28);
            this.wizardButtonNext.TabIndex = 6;
            this.wizardButtonNext.Text = "N"; // Next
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
            this.wizardButtonPrev.FlatStyle = FlatStyle.Flat;
            this.wizardButtonPrev.Image = null;
            this.wizardButtonPrev.Location = new System.Drawing.Point(0, 0);
            this.wizardButtonPrev.Margin = new System.Windows.Forms.Padding(0, 0, 8, 0);
            this.wizardButtonPrev.Name = "wizardButtonPrev";
            this.wizardButtonPrev.Size = new System.Drawing.Size(100, 28);
            this.wizardButtonPrev.TabIndex = 0;
            this.wizardButtonPrev.Text = "P"; // Previous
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
            // panelPairingId
            // 
            this.panelPairingId.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.panelPairingId.Controls.Add(this.tableLayoutPanelPairingId);
            this.panelPairingId.Location = new System.Drawing.Point(236, 106);
            this.panelPairingId.Name = "panelPairingId";
            this.panelPairingId.Size = new System.Drawing.Size(510, 372);
            this.panelPairingId.TabIndex = 4;
            // 
            // tableLayoutPanelPairingId
            // 
            this.tableLayoutPanelPairingId.AutoSize = true;
            this.tableLayoutPanelPairingId.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.tableLayoutPanelPairingId.ColumnCount = 1;
            this.tableLayoutPanelPairingId.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanelPairingId.Controls.Add(this.labelPairingIdAfter, 0, 3);
            this.tableLayoutPanelPairingId.Controls.Add(this.textBoxPairingId, 0, 2);
            this.tableLayoutPanelPairingId.Controls.Add(this.labelPairingId, 0, 1);
            this.tableLayoutPanelPairingId.Controls.Add(this.labelPairingIdBefore, 0, 0);
            this.tableLayoutPanelPairingId.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanelPairingId.Margin = new System.Windows.Forms.Padding(0);
            this.tableLayoutPanelPairingId.MaximumSize = new System.Drawing.Size(510, 0);
            this.tableLayoutPanelPairingId.MinimumSize = new System.Drawing.Size(510, 0);
            this.tableLayoutPanelPairingId.Name = "tableLayoutPanelPairingId";
            this.tableLayoutPanelPairingId.RowCount = 4;
            this.tableLayoutPanelPairingId.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.AutoSize));
            this.tableLayoutPanelPairingId.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.AutoSize));
            this.tableLayoutPanelPairingId.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.AutoSize));
            this.tableLayoutPanelPairingId.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.AutoSize));
            this.tableLayoutPanelPairingId.Size = new System.Drawing.Size(638, 175);
            this.tableLayoutPanelPairingId.TabIndex = 0;
            // 
            // labelPairingIdAfter
            // 
            this.labelPairingIdAfter.AutoSize = true;
            this.labelPairingIdAfter.ControlItem = WizardData.ControlItem.Instructions;
            this.labelPairingIdAfter.Location = new System.Drawing.Point(0, 108);
            this.labelPairingIdAfter.Margin = new System.Windows.Forms.Padding(0, 0, 0, 8);
            this.labelPairingIdAfter.MaximumSize = new System.Drawing.Size(510, 0);
            this.labelPairingIdAfter.Name = "labelPairingIdAfter";
            this.labelPairingIdAfter.Padding = new System.Windows.Forms.Padding(0, 0, 0, 8);
            this.labelPairingIdAfter.Size = new System.Drawing.Size(44, 24);
            this.labelPairingIdAfter.TabIndex = 3;
            this.labelPairingIdAfter.Text = "label1";
            // 
            // textBoxPairingId
            // 
            this.textBoxPairingId.Location = new System.Drawing.Point(3, 83);
            this.textBoxPairingId.Name = "textBoxPairingId";
            this.textBoxPairingId.Size = new System.Drawing.Size(508, 22);
            this.textBoxPairingId.TabIndex = 2;
            this.textBoxPairingId.TextChanged += new System.EventHandler(this.textBoxPairingId_TextChanged);
            // 
            // labelPairingId
            // 
            this.labelPairingId.AutoSize = true;
            this.labelPairingId.ControlItem = WizardData.ControlItem.Instructions;
            this.labelPairingId.Location = new System.Drawing.Point(0, 64);
            this.labelPairingId.Margin = new System.Windows.Forms.Padding(0);
            this.labelPairingId.MaximumSize = new System.Drawing.Size(510, 0);
            this.labelPairingId.MinimumSize = new System.Drawing.Size(510, 0);
            this.labelPairingId.Name = "labelPairingId";
            this.labelPairingId.Size = new System.Drawing.Size(510, 16);
            this.labelPairingId.TabIndex = 1;
            this.labelPairingId.Text = "scanner\'s network address:";
            // 
            // labelPairingIdBefore
            // 
            this.labelPairingIdBefore.AutoSize = true;
            this.labelPairingIdBefore.ControlItem = WizardData.ControlItem.Instructions;
            this.labelPairingIdBefore.Location = new System.Drawing.Point(0, 0);
            this.labelPairingIdBefore.Margin = new System.Windows.Forms.Padding(0, 0, 0, 8);
            this.labelPairingIdBefore.MaximumSize = new System.Drawing.Size(510, 0);
            this.labelPairingIdBefore.Name = "labelPairingIdBefore";
            this.labelPairingIdBefore.Padding = new System.Windows.Forms.Padding(0, 0, 0, 8);
            this.labelPairingIdBefore.Size = new System.Drawing.Size(124, 56);
            this.labelPairingIdBefore.TabIndex = 0;
            this.labelPairingIdBefore.Text = "Press the \"i\" \r\n\r\ntemp connect cable";
            // 
            // panelDivider
            // 
            this.panelDivider.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.panelDivider.ControlItem = WizardData.ControlItem.Divider;
            this.panelDivider.Controls.Add(this.panelProgress);
            this.panelDivider.Location = new System.Drawing.Point(236, 76);
            this.panelDivider.Name = "panelDivider";
            this.panelDivider.Size = new System.Drawing.Size(510, 2);
            this.panelDivider.TabIndex = 3;
            // 
            // panelProgress
            // 
            this.panelProgress.ControlItem = WizardData.ControlItem.Progress;
            this.panelProgress.Location = new System.Drawing.Point(0, 0);
            this.panelProgress.Name = "panelProgress";
            this.panelProgress.Size = new System.Drawing.Size(130, 2);
            this.panelProgress.TabIndex = 0;
            // 
            // panelSections
            // 
            this.panelSections.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left)));
            this.panelSections.ControlItem = WizardData.ControlItem.Sections;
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
            // panelImageTestScan
            // 
            this.panelImageTestScan.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.panelImageTestScan.ControlItem = WizardData.ControlItem.Default;
            this.panelImageTestScan.Controls.Add(this.tableLayoutPanelTestScan);
            this.panelImageTestScan.Location = new System.Drawing.Point(236, 106);
            this.panelImageTestScan.Name = "panelImageTestScan";
            this.panelImageTestScan.Size = new System.Drawing.Size(510, 372);
            this.panelImageTestScan.TabIndex = 4;
            // 
            // tableLayoutPanelTestScan
            // 
            this.tableLayoutPanelTestScan.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tableLayoutPanelTestScan.ColumnCount = 2;
            this.tableLayoutPanelTestScan.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanelTestScan.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanelTestScan.Controls.Add(this.wizardLabelTestScanFront, 0, 1);
            this.tableLayoutPanelTestScan.Controls.Add(this.wizardLabelTestScanBack, 1, 1);
            this.tableLayoutPanelTestScan.Controls.Add(this.wizardPanelTestScanImage, 0, 0);
            this.tableLayoutPanelTestScan.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanelTestScan.Margin = new System.Windows.Forms.Padding(0);
            this.tableLayoutPanelTestScan.Name = "tableLayoutPanelTestScan";
            this.tableLayoutPanelTestScan.RowCount = 2;
            this.tableLayoutPanelTestScan.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanelTestScan.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 24F));
            this.tableLayoutPanelTestScan.Size = new System.Drawing.Size(510, 372);
            this.tableLayoutPanelTestScan.TabIndex = 0;
            // 
            // wizardLabelTestScanFront
            // 
            this.wizardLabelTestScanFront.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.wizardLabelTestScanFront.ControlItem = WizardData.ControlItem.TestScan;
            this.wizardLabelTestScanFront.Location = new System.Drawing.Point(0, 348);
            this.wizardLabelTestScanFront.Margin = new System.Windows.Forms.Padding(0);
            this.wizardLabelTestScanFront.Name = "wizardLabelTestScanFront";
            this.wizardLabelTestScanFront.Size = new System.Drawing.Size(255, 24);
            this.wizardLabelTestScanFront.TabIndex = 1;
            this.wizardLabelTestScanFront.Text = "front";
            this.wizardLabelTestScanFront.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // wizardLabelTestScanBack
            // 
            this.wizardLabelTestScanBack.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.wizardLabelTestScanBack.ControlItem = WizardData.ControlItem.TestScan;
            this.wizardLabelTestScanBack.Location = new System.Drawing.Point(255, 348);
            this.wizardLabelTestScanBack.Margin = new System.Windows.Forms.Padding(0);
            this.wizardLabelTestScanBack.Name = "wizardLabelTestScanBack";
            this.wizardLabelTestScanBack.Size = new System.Drawing.Size(255, 24);
            this.wizardLabelTestScanBack.TabIndex = 2;
            this.wizardLabelTestScanBack.Text = "back";
            this.wizardLabelTestScanBack.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // wizardPanelTestScanImage
            // 
            this.wizardPanelTestScanImage.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tableLayoutPanelTestScan.SetColumnSpan(this.wizardPanelTestScanImage, 2);
            this.wizardPanelTestScanImage.ControlItem = WizardData.ControlItem.Default;
            this.wizardPanelTestScanImage.Location = new System.Drawing.Point(0, 0);
            this.wizardPanelTestScanImage.Margin = new System.Windows.Forms.Padding(0);
            this.wizardPanelTestScanImage.Name = "wizardPanelTestScanImage";
            this.wizardPanelTestScanImage.Size = new System.Drawing.Size(510, 348);
            this.wizardPanelTestScanImage.TabIndex = 0;
            // 
            // panelImageOnly
            // 
            this.panelImageOnly.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.panelImageOnly.ControlItem = WizardData.ControlItem.Default;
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
            this.panelSelection.ControlItem = WizardData.ControlItem.Default;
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
            this.wizardListSelection.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.AutoSize));
            this.wizardListSelection.Size = new System.Drawing.Size(510, 372);
            this.wizardListSelection.TabIndex = 0;
            // 
            // panelInstructions
            // 
            this.panelInstructions.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.panelInstructions.AutoScroll = true;
            this.panelInstructions.ControlItem = WizardData.ControlItem.Default;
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
            this.labelInstructions.ControlItem = WizardData.ControlItem.Instructions;
            this.labelInstructions.Location = new System.Drawing.Point(0, 0);
            this.labelInstructions.Margin = new System.Windows.Forms.Padding(0);
            this.labelInstructions.MaximumSize = new System.Drawing.Size(490, 0);
            this.labelInstructions.MinimumSize = new System.Drawing.Size(490, 0);
            this.labelInstructions.Name = "labelInstructions";
            this.labelInstructions.Padding = new System.Windows.Forms.Padding(0, 0, 0, 8);
            this.labelInstructions.Size = new System.Drawing.Size(490, 24);
            this.labelInstructions.TabIndex = 0;
            this.labelInstructions.Text = "label1";
            // 
            // labelPrompt
            // 
            this.labelPrompt.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.labelPrompt.ControlItem = WizardData.ControlItem.Prompt;
            this.labelPrompt.Location = new System.Drawing.Point(234, 2);
            this.labelPrompt.Margin = new System.Windows.Forms.Padding(0);
            this.labelPrompt.Name = "labelPrompt";
            this.labelPrompt.Size = new System.Drawing.Size(514, 70);
            this.labelPrompt.TabIndex = 2;
            this.labelPrompt.Text = "prompt";
            this.labelPrompt.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
            // 
            // MainForm
            // 
            this.AutoScaleMode = AutoScaleMode.Inherit;
            this.ClientSize = new System.Drawing.Size(784, 534);
            this.Controls.Add(this.panelPairingId);
            this.Controls.Add(this.tablelayoutpanelExit);
            this.Controls.Add(this.tablelayoutpanelNav);
            this.Controls.Add(this.panelDivider);
            this.Controls.Add(this.panelSections);
            this.Controls.Add(this.panelImageTestScan);
            this.Controls.Add(this.panelImageOnly);
            this.Controls.Add(this.panelSelection);
            this.Controls.Add(this.panelInstructions);
            this.Controls.Add(this.labelPrompt);
            this.Controls.Add(this.panelMain);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.Name = "MainForm";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "VELNETO";
            this.tablelayoutpanelExit.ResumeLayout(false);
            this.tablelayoutpanelExit.PerformLayout();
            this.tablelayoutpanelNav.ResumeLayout(false);
            this.tablelayoutpanelNav.PerformLayout();
            this.panelPairingId.ResumeLayout(false);
            this.panelPairingId.PerformLayout();
            this.tableLayoutPanelPairingId.ResumeLayout(false);
            this.tableLayoutPanelPairingId.PerformLayout();
            this.panelDivider.ResumeLayout(false);
            this.panelSections.ResumeLayout(false);
            this.panelSections.PerformLayout();
            this.panelImageTestScan.ResumeLayout(false);
            this.tableLayoutPanelTestScan.ResumeLayout(false);
            this.panelSelection.ResumeLayout(false);
            this.panelSelection.PerformLayout();
            this.panelInstructions.ResumeLayout(false);
            this.panelInstructions.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
    #endregion
        protected class SectionStepGraphical
        {
            public SectionStepGraphical(string imageFileName, string textName, bool zoom = false)
            {
                ImageFileName = imageFileName;
                TextName = textName;
                Zoom = zoom;
            }

            public string ImageFileName { get; set; }
            public string TextName { get; set; }
            public bool Zoom { get; set; }
        }

        private static bool _inInstallHelperWizardErrorCode = false;
        public static readonly List<WizardData.WizardSection> _installSectionsNotServer =
            new List<WizardData.WizardSection>
                                 {
                                     WizardData.WizardSection.Hardware,
                                     WizardData.WizardSection.TestScan
                                 };
    }
}
