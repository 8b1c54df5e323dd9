/*
 * Runs a window that lets the user answer a multifeed prompt. When ShowBegin arrives in UI mode
 * "showinteractivemultifeed", the window clears its two image boxes, disables its three buttons
 * and shows itself. Images reported by the driver then fill the left box and then the right box,
 * and ShowEnd enables the buttons again. The first action chosen, from a button, a close request
 * or a UserInput call, is passed to SendUserInput, after which the UI is torn down. The flags
 * m_blButtonPressed and m_blHaveShowEnd gate these steps, and closing the form stops OS services
 * and ends the process.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using System.Management;

using Velneto.LorsaTix.Shared;
using Velneto.LorsaTix.UI.DriverForms;
using Velneto.LorsaTix.UI.XmlTaskInterface;
using Velneto.LorsaTix.OS;
using Velneto.LorsaTix.OS.Logging;

namespace Velneto.LorsaTix.DrvAssitUi
{
    public class MainForm : DriverFormMain
    {
        /// <summary>
        /// Undefined is the default value of m_panelCurrent until ShowPanel first succeeds, and
        /// Multifeed is the only kind ShowPanel accepts.
        /// </summary>
        enum InteractivePanel
        {
            Undefined,
            Multifeed
        };

        private MessageBoxForm m_messageboxform;
        private InteractivePanel m_panelCurrent;
        private System.ComponentModel.IContainer components = null;
        private Velneto.LorsaTix.UI.DriverForms.DriverPanelTop m_panelMultifeed;
        private Velneto.LorsaTix.UI.DriverForms.DriverButton m_driverbuttonMultifeedRescan;
        private Velneto.LorsaTix.UI.DriverForms.DriverButton m_driverbuttonMultifeedAccept;
        private System.Windows.Forms.Panel m_panelClient;
        private Velneto.LorsaTix.UI.DriverForms.DriverButton m_driverbuttonMultifeedStop;
        private System.Windows.Forms.PictureBox m_pictureboxMultifeedRight;
        private System.Windows.Forms.PictureBox m_pictureboxMultifeedLeft;
        private System.Windows.Forms.TableLayoutPanel m_tablelayoutpanelMultifeedStatus;
        private System.Windows.Forms.PictureBox m_pictureboxMultifeedStatus;
        private Velneto.LorsaTix.UI.DriverForms.DriverLabel m_driverlabelMultifeedStatus;
        private System.Windows.Forms.TableLayoutPanel m_tablelayoutpanelMultifeedImages;
        private Velneto.LorsaTix.UI.DriverForms.DriverImageButton m_pictureboxHelp;
        /// <summary>
        /// Set only while base.TaskComplete runs, so that SkipSendToDriver reports true during that
        /// call.
        /// </summary>
        private bool m_blUpdatingFromDriver;
        /// <summary>
        /// Lets only one action through per show. ClosePanelMultifeed and ProcessMultifeedButton
        /// set it, and only the begin branch of ShowPanelMultifeed clears it.
        /// </summary>
        private bool m_blButtonPressed;
        private WindowLocation m_windowlocation;
        /// <summary>
        /// Starts true, so images reported before any ShowBegin are dropped. It is false only
        /// between a begin and an end of ShowPanelMultifeed.
        /// </summary>
        private bool m_blHaveShowEnd = true;
        /// <summary>
        /// Filled from the "da_m_help" label at session begin. Until then the help box shows empty
        /// text.
        /// </summary>
        private string m_strHelpMultifeed = "";

        /// <summary>
        /// When a_blInstall is true no driver connections are required, otherwise task out, task in
        /// and data in are required. MinimumSize is read after InitializeComponent, so it is the
        /// designed size that OnLayout later enforces.
        /// </summary>
        public MainForm(bool a_blInstall)
            : base(true)
        {
            InitializeComponent();

            this.FormClosed += new FormClosedEventHandler(MainForm_FormClosed);

            if (a_blInstall)
            {
                this.RequiredDriverConnections = DriverConnection.None
;
            }
            else
            {
                this.RequiredDriverConnections = DriverConnection.TaskOut
                    | DriverConnection.TaskIn
                    | DriverConnection.DataIn;
            }

            this.MinimumSize = this.Size;

            MainFormPanelMultifeed();

            m_messageboxform = new MessageBoxForm();
            this.ChildForms.Add(m_messageboxform);
        }

        /// <summary>
        /// If the driver is gone, cleanup runs with UIDestroy and the close goes ahead. Otherwise
        /// the close is always cancelled.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            if (DriverFormBase.ConnectedToDriver == false)
            {
                // this is OK since the driver probably went away
                CleanupAndHide(false);
                OsLog.WriteDebugMessage("no longer connected, which is OK");
                return;
            }

            e.Cancel = true;
            // A disabled form ignores the close request and stays open.
            if (IsFormDisabled() == true)
            {
                return;
            }

            // On the multifeed panel, a close request acts like the Stop button and sends
            // "endofjob", unless the m_blButtonPressed latch is already set.
            if (m_panelCurrent == InteractivePanel.Multifeed)
            {
                this.m_driverbuttonStop_Click(new object(), new EventArgs());
            }
            else
            {
                OsLog.WriteMessage("current panel type is unknown, so do not close");
            }
        }

        /// <summary>
        /// Any completed close ends the whole process with exit code 0, after OS services are
        /// stopped.
        /// </summary>
        protected void MainForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            OsCfg.OsServicesStop();
            Environment.Exit(0);
        }

        protected override void OnLayout(LayoutEventArgs e)
        {
            base.OnLayout(e);

            // For example, dragging the window narrower than MinimumSize snaps it back to the full
            // minimum size, not just the minimum width.
            if ((this.Size.Width < this.MinimumSize.Width) || (this.Size.Height < this.MinimumSize.Height))
            {
                OsLog.WriteDebugMessage("window was made too small, so force minimum size");
                this.Update();
                this.Size = this.MinimumSize;
            }
        }

        /// <summary>
        /// The images are always cleared and the button latch is always set. UIDestroy is skipped
        /// only when a_blSkipHide is true.
        /// </summary>
        void CleanupAndHide(bool a_blSkipHide = false)
        {
            OsLog.WriteDebugMessage("cleanup and hide dialog: " + a_blSkipHide.ToString());
            ClosePanelMultifeed();

            if (a_blSkipHide == false)
            {
                UIDestroy();
            }
        }

        /// <summary>
        /// An unsupported panel is logged and leaves m_panelCurrent and panel visibility unchanged.
        /// </summary>
        void ShowPanel(InteractivePanel a_panel, bool a_blBegin)
        {
            bool blShowPanel = false;
            if (a_panel == InteractivePanel.Multifeed)
            {
                blShowPanel = ShowPanelMultifeed(a_blBegin);
            }
            else
            {
                OsLog.WriteMessage("unsupported panel: " + a_panel.ToString());
                return;
            }
           
            m_panelCurrent = a_panel;
            // ShowPanelMultifeed returns true in both of its branches, so in practice the panel is
            // visible whenever the multifeed panel is current.
            m_panelMultifeed.Visible = ((m_panelCurrent == InteractivePanel.Multifeed) && (blShowPanel == true));
        }

        /// <summary>
        /// Also disposes the message box form created in the constructor.
        /// </summary>
        protected override void Dispose(bool a_blDisposing)
        {
            if (a_blDisposing)
            {
                if (components != null)
                {
                    components.Dispose();
                    components = null;
                }

                if (m_messageboxform != null)
                {
                    m_messageboxform.Dispose();
                    m_messageboxform = null;
                }
            }
            base.Dispose(a_blDisposing);
        }

        private void InitializeComponent()
        {
            this.m_driverbuttonMultifeedRescan = new Velneto.LorsaTix.UI.DriverForms.DriverButton();
            this.m_driverbuttonMultifeedAccept = new Velneto.LorsaTix.UI.DriverForms.DriverButton();
            this.m_panelMultifeed = new Velneto.LorsaTix.UI.DriverForms.DriverPanelTop();
            this.m_pictureboxHelp = new Velneto.LorsaTix.UI.DriverForms.DriverImageButton();
            this.m_tablelayoutpanelMultifeedImages = new System.Windows.Forms.TableLayoutPanel();
            this.m_pictureboxMultifeedLeft = new System.Windows.Forms.PictureBox();
            this.m_pictureboxMultifeedRight = new System.Windows.Forms.PictureBox();
            this.m_tablelayoutpanelMultifeedStatus = new System.Windows.Forms.TableLayoutPanel();
            this.m_pictureboxMultifeedStatus = new System.Windows.Forms.PictureBox();
            this.m_driverlabelMultifeedStatus = new Velneto.LorsaTix.UI.DriverForms.DriverLabel();
            this.m_driverbuttonMultifeedStop = new Velneto.LorsaTix.UI.DriverForms.DriverButton();
            this.m_panelClient = new System.Windows.Forms.Panel();
            this.m_panelMultifeed.SuspendLayout();
            this.m_tablelayoutpanelMultifeedImages.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_pictureboxMultifeedLeft)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_pictureboxMultifeedRight)).BeginInit();
            this.m_tablelayoutpanelMultifeedStatus.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_pictureboxMultifeedStatus)).BeginInit();
            this.m_panelClient.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_driverbuttonMultifeedRescan
            // 
            this.m_driverbuttonMultifeedRescan.Access = null;
            this.m_driverbuttonMultifeedRescan.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.m_driverbuttonMultifeedRescan.HideIfDisabled = false;
            this.m_driverbuttonMultifeedRescan.HideIfProtectedMode = false;
            this.m_driverbuttonMultifeedRescan.LabelName = "da_m_button_rescan";
            this.m_driverbuttonMultifeedRescan.Location = new System.Drawing.Point(120, 392);
            this.m_driverbuttonMultifeedRescan.Name = "m_driverbuttonMultifeedRescan";
            this.m_driverbuttonMultifeedRescan.SettingName = null;
            this.m_driverbuttonMultifeedRescan.Size = new System.Drawing.Size(112, 23);
            this.m_driverbuttonMultifeedRescan.TabIndex = 11;
            this.m_driverbuttonMultifeedRescan.Text = "rescan";
            this.m_driverbuttonMultifeedRescan.ToolTipName = null;
            this.m_driverbuttonMultifeedRescan.UseVisualStyleBackColor = true;
            this.m_driverbuttonMultifeedRescan.Click += new System.EventHandler(this.m_driverbuttonRescan_Click);
            // 
            // m_driverbuttonMultifeedAccept
            // 
            this.m_driverbuttonMultifeedAccept.Access = null;
            this.m_driverbuttonMultifeedAccept.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.m_driverbuttonMultifeedAccept.HideIfDisabled = false;
            this.m_driverbuttonMultifeedAccept.HideIfProtectedMode = false;
            this.m_driverbuttonMultifeedAccept.LabelName = "da_m_button_accept";
            this.m_driverbuttonMultifeedAccept.Location = new System.Drawing.Point(0, 392);
            this.m_driverbuttonMultifeedAccept.Name = "m_driverbuttonMultifeedAccept";
            this.m_driverbuttonMultifeedAccept.SettingName = null;
            this.m_driverbuttonMultifeedAccept.Size = new System.Drawing.Size(112, 23);
            this.m_driverbuttonMultifeedAccept.TabIndex = 10;
            this.m_driverbuttonMultifeedAccept.Text = "accept";
            this.m_driverbuttonMultifeedAccept.ToolTipName = null;
            this.m_driverbuttonMultifeedAccept.UseVisualStyleBackColor = true;
            this.m_driverbuttonMultifeedAccept.Click += new System.EventHandler(this.m_driverbuttonAccept_Click);
            // 
            // m_panelMultifeed
            // 
            this.m_panelMultifeed.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.m_panelMultifeed.Controls.Add(this.m_pictureboxHelp);
            this.m_panelMultifeed.Controls.Add(this.m_tablelayoutpanelMultifeedImages);
            this.m_panelMultifeed.Controls.Add(this.m_tablelayoutpanelMultifeedStatus);
            this.m_panelMultifeed.Controls.Add(this.m_driverbuttonMultifeedStop);
            this.m_panelMultifeed.Controls.Add(this.m_driverbuttonMultifeedAccept);
            this.m_panelMultifeed.Controls.Add(this.m_driverbuttonMultifeedRescan);
            this.m_panelMultifeed.IsRtl = false;
            this.m_panelMultifeed.Location = new System.Drawing.Point(8, 0);
            this.m_panelMultifeed.Name = "m_panelMultifeed";
            this.m_panelMultifeed.Size = new System.Drawing.Size(524, 424);
            this.m_panelMultifeed.TabIndex = 0;
            this.m_panelMultifeed.VisibleChanged += new System.EventHandler(this.m_panelMultifeed_VisibleChanged);
            // 
            // m_pictureboxHelp
            // 
            this.m_pictureboxHelp.Access = null;
            this.m_pictureboxHelp.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.m_pictureboxHelp.Cursor = System.Windows.Forms.Cursors.Hand;
            this.m_pictureboxHelp.HideIfDisabled = false;
            this.m_pictureboxHelp.HideIfProtectedMode = false;
            this.m_pictureboxHelp.Image = global::Velneto.LorsaTix.DrvAssitUi.Properties.Resources.Help;
            this.m_pictureboxHelp.ImageDisabled = global::Velneto.LorsaTix.DrvAssitUi.Properties.Resources.Help;
            this.m_pictureboxHelp.ImageDown = global::Velneto.LorsaTix.DrvAssitUi.Properties.Resources.Help;
            this.m_pictureboxHelp.ImageOver = global::Velneto.LorsaTix.DrvAssitUi.Properties.Resources.Help;
            this.m_pictureboxHelp.ImageUp = global::Velneto.LorsaTix.DrvAssitUi.Properties.Resources.Help;
            this.m_pictureboxHelp.KdsImageName = "Help";
            this.m_pictureboxHelp.Location = new System.Drawing.Point(498, 8);
            this.m_pictureboxHelp.Margin = new System.Windows.Forms.Padding(0);
            this.m_pictureboxHelp.Name = "m_pictureboxHelp";
            this.m_pictureboxHelp.SettingName = null;
            this.m_pictureboxHelp.Size = new System.Drawing.Size(25, 24);
            this.m_pictureboxHelp.TabIndex = 1;
            this.m_pictureboxHelp.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            this.m_pictureboxHelp.ToolTipName = "tooltip_help";
            this.m_pictureboxHelp.UseVisualStyleBackColor = true;
            this.m_pictureboxHelp.Click += new System.EventHandler(this.m_pictureboxHelp_Click);
            // 
            // m_tablelayoutpanelMultifeedImages
            // 
            this.m_tablelayoutpanelMultifeedImages.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.m_tablelayoutpanelMultifeedImages.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.m_tablelayoutpanelMultifeedImages.ColumnCount = 3;
            this.m_tablelayoutpanelMultifeedImages.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.m_tablelayoutpanelMultifeedImages.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 8F));
            this.m_tablelayoutpanelMultifeedImages.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.m_tablelayoutpanelMultifeedImages.Controls.Add(this.m_pictureboxMultifeedLeft, 0, 0);
            this.m_tablelayoutpanelMultifeedImages.Controls.Add(this.m_pictureboxMultifeedRight, 2, 0);
            this.m_tablelayoutpanelMultifeedImages.Location = new System.Drawing.Point(0, 50);
            this.m_tablelayoutpanelMultifeedImages.Margin = new System.Windows.Forms.Padding(0);
            this.m_tablelayoutpanelMultifeedImages.Name = "m_tablelayoutpanelMultifeedImages";
            this.m_tablelayoutpanelMultifeedImages.RowCount = 1;
            this.m_tablelayoutpanelMultifeedImages.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.m_tablelayoutpanelMultifeedImages.Size = new System.Drawing.Size(524, 334);
            this.m_tablelayoutpanelMultifeedImages.TabIndex = 2;
            // 
            // m_pictureboxMultifeedLeft
            // 
            this.m_pictureboxMultifeedLeft.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.m_pictureboxMultifeedLeft.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.m_pictureboxMultifeedLeft.Location = new System.Drawing.Point(0, 0);
            this.m_pictureboxMultifeedLeft.Margin = new System.Windows.Forms.Padding(0);
            this.m_pictureboxMultifeedLeft.Name = "m_pictureboxMultifeedLeft";
            this.m_pictureboxMultifeedLeft.Size = new System.Drawing.Size(258, 334);
            this.m_pictureboxMultifeedLeft.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.m_pictureboxMultifeedLeft.TabIndex = 6;
            this.m_pictureboxMultifeedLeft.TabStop = false;
            // 
            // m_pictureboxMultifeedRight
            // 
            this.m_pictureboxMultifeedRight.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                        | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.m_pictureboxMultifeedRight.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.m_pictureboxMultifeedRight.Location = new System.Drawing.Point(266, 0);
            this.m_pictureboxMultifeedRight.Margin = new System.Windows.Forms.Padding(0);
            this.m_pictureboxMultifeedRight.Name = "m_pictureboxMultifeedRight";
            this.m_pictureboxMultifeedRight.Size = new System.Drawing.Size(258, 334);
            this.m_pictureboxMultifeedRight.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.m_pictureboxMultifeedRight.TabIndex = 7;
            this.m_pictureboxMultifeedRight.TabStop = false;
            // 
            // m_tablelayoutpanelMultifeedStatus
            // 
            this.m_tablelayoutpanelMultifeedStatus.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.m_tablelayoutpanelMultifeedStatus.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.m_tablelayoutpanelMultifeedStatus.ColumnCount = 2;
            this.m_tablelayoutpanelMultifeedStatus.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.m_tablelayoutpanelMultifeedStatus.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.m_tablelayoutpanelMultifeedStatus.Controls.Add(this.m_pictureboxMultifeedStatus, 0, 0);
            this.m_tablelayoutpanelMultifeedStatus.Controls.Add(this.m_driverlabelMultifeedStatus, 1, 0);
            this.m_tablelayoutpanelMultifeedStatus.Location = new System.Drawing.Point(0, 8);
            this.m_tablelayoutpanelMultifeedStatus.Margin = new System.Windows.Forms.Padding(0);
            this.m_tablelayoutpanelMultifeedStatus.Name = "m_tablelayoutpanelMultifeedStatus";
            this.m_tablelayoutpanelMultifeedStatus.RowCount = 2;
            this.m_tablelayoutpanelMultifeedStatus.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.m_tablelayoutpanelMultifeedStatus.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.m_tablelayoutpanelMultifeedStatus.Size = new System.Drawing.Size(482, 34);
            this.m_tablelayoutpanelMultifeedStatus.TabIndex = 0;
            // 
            // m_pictureboxMultifeedStatus
            // 
            this.m_pictureboxMultifeedStatus.Image = global::Velneto.LorsaTix.DrvAssitUi.Properties.Resources.StatusWarning;
            this.m_pictureboxMultifeedStatus.Location = new System.Drawing.Point(0, 0);
            this.m_pictureboxMultifeedStatus.Margin = new System.Windows.Forms.Padding(0);
            this.m_pictureboxMultifeedStatus.Name = "m_pictureboxMultifeedStatus";
            this.m_pictureboxMultifeedStatus.Size = new System.Drawing.Size(33, 33);
            this.m_pictureboxMultifeedStatus.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.m_pictureboxMultifeedStatus.TabIndex = 16;
            this.m_pictureboxMultifeedStatus.TabStop = false;
            // 
            // m_driverlabelMultifeedStatus
            // 
            this.m_driverlabelMultifeedStatus.Access = null;
            this.m_driverlabelMultifeedStatus.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
                        | System.Windows.Forms.AnchorStyles.Right)));
            this.m_driverlabelMultifeedStatus.HideIfDisabled = false;
            this.m_driverlabelMultifeedStatus.HideIfProtectedMode = false;
            this.m_driverlabelMultifeedStatus.LabelName = "da_m_message";
            this.m_driverlabelMultifeedStatus.Location = new System.Drawing.Point(33, 0);
            this.m_driverlabelMultifeedStatus.Margin = new System.Windows.Forms.Padding(0);
            this.m_driverlabelMultifeedStatus.Name = "m_driverlabelMultifeedStatus";
            this.m_driverlabelMultifeedStatus.SettingName = null;
            this.m_driverlabelMultifeedStatus.Size = new System.Drawing.Size(449, 34);
            this.m_driverlabelMultifeedStatus.TabIndex = 1;
            this.m_driverlabelMultifeedStatus.Text = "a multifeed has been detected";
            this.m_driverlabelMultifeedStatus.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // m_driverbuttonMultifeedStop
            // 
            this.m_driverbuttonMultifeedStop.Access = null;
            this.m_driverbuttonMultifeedStop.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.m_driverbuttonMultifeedStop.HideIfDisabled = false;
            this.m_driverbuttonMultifeedStop.HideIfProtectedMode = false;
            this.m_driverbuttonMultifeedStop.LabelName = "da_m_button_stop";
            this.m_driverbuttonMultifeedStop.Location = new System.Drawing.Point(412, 392);
            this.m_driverbuttonMultifeedStop.Name = "m_driverbuttonMultifeedStop";
            this.m_driverbuttonMultifeedStop.SettingName = null;
            this.m_driverbuttonMultifeedStop.Size = new System.Drawing.Size(112, 23);
            this.m_driverbuttonMultifeedStop.TabIndex = 12;
            this.m_driverbuttonMultifeedStop.Text = "stop";
            this.m_driverbuttonMultifeedStop.ToolTipName = null;
            this.m_driverbuttonMultifeedStop.UseVisualStyleBackColor = true;
            this.m_driverbuttonMultifeedStop.Click += new System.EventHandler(this.m_driverbuttonStop_Click);
            // 
            // m_panelClient
            // 
            this.m_panelClient.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.m_panelClient.Controls.Add(this.m_panelMultifeed);
            this.m_panelClient.Location = new System.Drawing.Point(0, 0);
            this.m_panelClient.Name = "m_panelClient";
            this.m_panelClient.Size = new System.Drawing.Size(540, 424);
            this.m_panelClient.TabIndex = 18;
            // 
            // MainForm
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.ClientSize = new System.Drawing.Size(540, 424);
            this.Controls.Add(this.m_panelClient);
            this.MinimizeBox = false;
            this.Name = "MainForm";
            this.Text = "Velneto xxx Scanner";
            this.m_panelMultifeed.ResumeLayout(false);
            this.m_tablelayoutpanelMultifeedImages.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.m_pictureboxMultifeedLeft)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_pictureboxMultifeedRight)).EndInit();
            this.m_tablelayoutpanelMultifeedStatus.ResumeLayout(false);
            this.m_tablelayoutpanelMultifeedStatus.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_pictureboxMultifeedStatus)).EndInit();
            this.m_panelClient.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        /// <summary>
        /// Calls GetLogDirectory once base UI creation has finished.
        /// </summary>
        protected override void UICreate(UICreateArgs a_uicreateargs)
        {
            base.UICreate(a_uicreateargs);
            this.GetLogDirectory();
        }

        /// <summary>
        /// Only UI mode "showinteractivemultifeed" starts the panel. Any other mode is logged, but
        /// the base result is returned either way.
        /// </summary>
        protected override long ShowBegin(ShowBeginArgs a_showbeginargs, long a_lTaskId)
        {
            long lReturn = base.ShowBegin(a_showbeginargs, a_lTaskId);
            if (this.UIMode == "showinteractivemultifeed")
            {
                ShowPanel(InteractivePanel.Multifeed, true);
            }
            else
            {
                OsLog.WriteMessage("Unexpected UIMode: " + this.UIMode);
            }
            return lReturn;
        }

        /// <summary>
        /// The flag is raised around the base call so that SkipSendToDriver is true for its whole
        /// duration.
        /// </summary>
        protected override void TaskComplete(long a_lTaskId, string a_strStatus)
        {
            this.m_blUpdatingFromDriver = true;
            base.TaskComplete(a_lTaskId, a_strStatus);
            this.m_blUpdatingFromDriver = false;
        }

        protected override void UIDestroy()
        {
            base.UIDestroy();
        }

        /// <summary>
        /// Runs the end branch of ShowPanel for whichever panel is current. If that is still
        /// Undefined, ShowPanel only logs.
        /// </summary>
        protected override long ShowEnd(long a_lTaskId)
        {
            long lReturn = base.ShowEnd(a_lTaskId);

            ShowPanel(this.m_panelCurrent, false);

            return lReturn;
        }

        /// <summary>
        /// Left empty, so the form appears only through the base.ShowForm call made at the start of
        /// a multifeed show.
        /// </summary>
        protected override void ShowForm(WindowLocation a_windowlocation = null)
        {
            // do not call the base version
        }

        /// <summary>
        /// Returns "success" even when the helper returned early on null arguments.
        /// </summary>
        protected override string InterfaceOpen(InterfaceOpenArgs a_interfaceopenargs, GetLabelsArgs a_getlabelsargs)
        {
            InterfaceOpenPanelMultifeed(a_interfaceopenargs, a_getlabelsargs);
            return "success";
        }

        /// <summary>
        /// The window title is taken from a_sessionbeginargs.MainForm before the help label is
        /// looked up.
        /// </summary>
        protected override long SessionBegin(SessionBeginArgs a_sessionbeginargs, long a_lTaskId)
        {
            long lReturn = base.SessionBegin(a_sessionbeginargs, a_lTaskId);
            this.Text = a_sessionbeginargs.MainForm;
            SessionBeginPanelMultifeed(a_sessionbeginargs);

            return lReturn;
        }

        /// <summary>
        /// Images are routed to the multifeed boxes only while that panel is current. Otherwise
        /// they are logged and dropped.
        /// </summary>
        protected override long ShowImage(ReportImageArgs a_reportimageargs, long a_lTaskId)
        {
            long lReturn = base.ShowImage(a_reportimageargs, a_lTaskId);

            if (m_panelCurrent == InteractivePanel.Multifeed)
            {
                ReportImagePanelMultifeed(a_reportimageargs);
            }
            else
            {
                OsLog.WriteMessage("reportimage no supported for current panel");
            }

            return lReturn;
        }

        protected override long UserInput(UserInputArgs a_userinputargs, long a_lTaskId)
        {
            long lReturn = base.UserInput(a_userinputargs, a_lTaskId);

            // Driver-sent actions use the same latched path as button clicks.
            UserInputPanelMultifeed(a_userinputargs);

            return lReturn;
        }

        protected bool SkipSendToDriver
        {
            // True when the driver is disconnected or when either this form or the base form is
            // applying driver updates.
            get { return ((DriverFormBase.ConnectedToDriver == false) || (this.m_blUpdatingFromDriver == true) || (DriverFormBase.UpdatingFromDriver == true)); }
        }

        #region multifeed

        /// <summary>
        /// Creates the WindowLocation only once, and converts the status image with DpiAware only
        /// at run time, not in the designer.
        /// </summary>
        void MainFormPanelMultifeed()
        {
            if (m_windowlocation == null)
            {
                m_windowlocation = new WindowLocation(this);
            }

            if (this.DesignMode == false)
            {
                m_pictureboxMultifeedStatus.Image = DpiAware.ConvertImage(m_pictureboxMultifeedStatus.Image, this, "StatusWarning");
            }
        }

        /// <summary>
        /// Also sets the button latch so that clicks made while the form is hidden send nothing.
        /// </summary>
        public void ClosePanelMultifeed()
        {
            if (m_pictureboxMultifeedLeft.Image != null) { m_pictureboxMultifeedLeft.Image = null; }
            if (m_pictureboxMultifeedRight.Image != null) { m_pictureboxMultifeedRight.Image = null; }
            m_blButtonPressed = true; // block clicking the buttons when the form is not visible
        }

        /// <summary>
        /// Requests the "da_m_help" label only when the report inquiry supports interactive
        /// multifeed. SessionBeginPanelMultifeed later reads that label.
        /// </summary>
        void InterfaceOpenPanelMultifeed(InterfaceOpenArgs a_interfaceopenargs, GetLabelsArgs a_getlabelsargs)
        {
            // check arguments
            if (a_interfaceopenargs == null)
            {
                OsLog.WriteMessage("a_sessionbeginargs is null");
                return;
            }
            if (a_getlabelsargs == null)
            {
                OsLog.WriteMessage("a_getlabelsargs is null");
                return;
            }

            // interactive multifeed panel
            if (a_interfaceopenargs.ReportInquiry.SupportedInteractiveMultifeed == true)
            {
                a_getlabelsargs.Labels.Add("da_m_help");
            }
        }

        /// <summary>
        /// The first image after ShowBegin goes to the left box and the second to the right box. A
        /// third image is logged and dropped.
        /// </summary>
        void ReportImagePanelMultifeed(ReportImageArgs a_reportimageargs)
        {
            // check arguments
            if (a_reportimageargs == null)
            {
                OsLog.WriteMessage("a_reportimageargs is null");
                return;
            }

            // test connection
            if (this.m_blHaveShowEnd == true)
            {
                OsLog.WriteMessage("not in the middle of showbegin/end");
                return;
            }

            // set left
            if (m_pictureboxMultifeedLeft.Image == null)
            {
                OsLog.WriteDebugMessage("set left multifeed image");
                m_pictureboxMultifeedLeft.Image = this.GetImageFromDriver(a_reportimageargs);
                return;
            }
            
            // set right
            if (m_pictureboxMultifeedRight.Image == null)
            {
                OsLog.WriteDebugMessage("set right multifeed image");
                m_pictureboxMultifeedRight.Image = this.GetImageFromDriver(a_reportimageargs);
                return;
            }

            // else
            OsLog.WriteMessage("already have both images");
        }

        /// <summary>
        /// Stops at the first "da_m_help" label. If none is present, the help text keeps its
        /// earlier value.
        /// </summary>
        void SessionBeginPanelMultifeed(SessionBeginArgs a_sessionbeginargs)
        {
            // test connection
            if (a_sessionbeginargs == null)
            {
                OsLog.WriteMessage("a_sessionbeginargs is null");
                return;
            }
            if ((a_sessionbeginargs.ReportLabels == null) || (a_sessionbeginargs.ReportLabels.LabelItems == null))
            {
                OsLog.WriteMessage("a_sessionbeginargs.ReportLabels is null");
                return;
            }

            // get labels
            foreach (LabelItem labelitem in a_sessionbeginargs.ReportLabels.LabelItems)
            {
                if (labelitem.Id == "da_m_help")
                {
                    m_strHelpMultifeed = labelitem.Text;
                    return;
                }
            }
        }

        /// <summary>
        /// On begin, the images are cleared, the latch is cleared and m_blHaveShowEnd becomes
        /// false, then the form is shown, the buttons are disabled and the form is repainted. On
        /// end, m_blHaveShowEnd becomes true and the buttons are enabled, without showing or
        /// repainting.
        /// </summary>
        bool ShowPanelMultifeed(bool a_blBegin)
        {
            // control visibility
            if (a_blBegin == true)
            {
                // ClosePanelMultifeed sets the latch, so the latch must be cleared after it, not
                // before.
                this.ClosePanelMultifeed();
                m_blButtonPressed = false;
                m_blHaveShowEnd = false;
            }
            else
            {
                m_blHaveShowEnd = true;
            }

            // shouldn't get the translation unless the form is active
            bool blTranslate = false;
            bool blReturn;
            if (a_blBegin == true)
            {
                blTranslate = true;
                blReturn = blTranslate;
            }
            else
            {
                blReturn = true;
            }

            // activate the window after setting up controls
            if (blTranslate == true)
            {
                base.ShowForm(m_windowlocation);
            }
            
            // set button state
            {
                // The buttons stay disabled while images are still arriving and are enabled only
                // at ShowEnd.
                m_driverbuttonMultifeedAccept.Enabled = (a_blBegin == false);
                m_driverbuttonMultifeedRescan.Enabled = (a_blBegin == false);
                m_driverbuttonMultifeedStop.Enabled = (a_blBegin == false);
            }
          
            // update
            if (blTranslate == true)
            {
                this.Update();
            }

            return blReturn;
        }

        /// <summary>
        /// Only "accept", "rescan" and "endofjob" are forwarded. Any other action is logged and
        /// ignored.
        /// </summary>
        void UserInputPanelMultifeed(UserInputArgs a_userinputargs)
        {
            // validate 
            if (a_userinputargs == null)
            {
                OsLog.WriteMessage("a_userinputargs is null");
                return;
            }
            switch (a_userinputargs.UserAction)
            {
                case "accept":
                case "rescan":
                case "endofjob":
                    break;
                default:
                    OsLog.WriteMessage("invalid useraction: " + a_userinputargs.UserAction);
                    return;
            }

            this.ProcessMultifeedButton(a_userinputargs.UserAction);           
        }

        private void m_panelMultifeed_VisibleChanged(object sender, EventArgs e)
        {
            // This checks the form's Visible property, not the panel's, when deciding whether to
            // focus the Stop button.
            if (this.Visible == true)
            {
                m_driverbuttonMultifeedStop.Focus();
            }
        }

        private void m_pictureboxHelp_Click(object sender, EventArgs e)
        {
            // Shows the help text taken from the session labels, titled with the current window
            // title.
            Velneto.LorsaTix.UI.DriverForms.MessageBox.Show(m_strHelpMultifeed, this.Text, MessageBoxButtons.OK);
        }

        private void m_driverbuttonAccept_Click(object sender, EventArgs e)
        {
            ProcessMultifeedButton("accept");
        }

        private void m_driverbuttonRescan_Click(object sender, EventArgs e)
        {
            ProcessMultifeedButton("rescan");
        }

        private void m_driverbuttonStop_Click(object sender, EventArgs e)
        {
            ProcessMultifeedButton("endofjob");
        }

        /// <summary>
        /// For example, if Accept and then Stop are pressed, only "accept" is sent. Stop is logged
        /// and ignored until the next ShowBegin clears the latch.
        /// </summary>
        void ProcessMultifeedButton(string a_strAction)
        {
            OsLog.WriteDebugMessage("pressed multifeed button: " + a_strAction);
            if (m_blButtonPressed == true)
            {
                OsLog.WriteMessage("a button was already pressed, ignoring: " + a_strAction);
                return;
            }
            // The latch is set before SendUserInput is called, so a re-entrant click during the
            // send is also ignored.
            m_blButtonPressed = true;
            SendUserInput(a_strAction);
            // The UI is torn down only after the action has been sent.
            CleanupAndHide();
        }

        #endregion
    }
}
