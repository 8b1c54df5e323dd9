using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Management;
using System.Runtime.InteropServices;

using Velneto.LorsaTix.OS;
using Velneto.LorsaTix.OS.Logging;
using Velneto.LorsaTix.UI.DriverForms;

namespace Velneto.LorsaTix.UI.DriverForms
{
    /// <summary>
    /// This is form that will display a message
    /// </summary>

    [ComVisible(true)]
    public class MessageShowForm : DriverFormBase
    {
        private System.Windows.Forms.Button m_buttonClear;
  	    private System.Windows.Forms.ProgressBar m_progressbar;
        private System.Windows.Forms.Label m_label;

        // Timer is used only for the progress bar
        // See constructor and m_timer_Elapsed
        private OsTimer m_timer ;

        //  Type may be:
        //          "SHOW_MESSAGE_ONLY" or "SHOW_MESSAGE_WITH_PROGRESS_BAR"
        private String m_strType;

        public delegate void ClearEventDelegate();
        public ClearEventDelegate ClearEvent = null;

        public MessageShowForm(String a_strType, String a_strText,String a_strTimeout,String a_strButtonText)
        {
            // Required designer variable.
            InitializeComponent();

            m_strType = a_strType;
            // if no text to display - hide and move up progress bar and OK button
            if (String.IsNullOrEmpty(a_strText))
            {
                m_label.Visible = false;
                // set y location of progressbar with the m_label saved 
                //  y location 
                m_progressbar.Top = m_label.Top;
                // set y location of button with the m_progressbar saved
                //  y location plus 6
                m_buttonClear.Top = m_progressbar.Bottom + 6;

            }
            else
            {
                m_label.Text = a_strText;
                m_label.Visible = true;
                m_progressbar.Top = m_label.Bottom + 6;
                m_buttonClear.Top = m_progressbar.Bottom + 6;
            }

            // if timeout is not set to zero; then setup and show the progress bar
            if (string.IsNullOrEmpty(a_strTimeout) || (a_strTimeout == "0"))
            {
                m_progressbar.Visible = false;
                m_buttonClear.Top = m_progressbar.Top;
            }
            else  // Initialize the progress bar
            {
                m_progressbar.Minimum = 0;
                m_progressbar.Maximum = Int32.Parse(a_strTimeout);
                m_progressbar.Step = 1;
                m_progressbar.Style = ProgressBarStyle.Continuous;

                m_timer = new OsTimer((double)1000, new OsTimer.EventHandler(m_timer_Elapsed));

                m_progressbar.Visible = true;
                m_buttonClear.Top = m_progressbar.Bottom + 6;
            }

            // set the custom button text passed in and move it to position needed
            if (string.IsNullOrEmpty(a_strButtonText) || string.IsNullOrEmpty(a_strText))
            {
                m_buttonClear.Visible = false;
            }
            else
            {
                if (!string.IsNullOrEmpty(a_strButtonText))
                {
                    m_buttonClear.Text = a_strButtonText;
                }
            }
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);  

            // set the size of the form based on the impact of the stuff above
            if (this.m_buttonClear.Visible) 
            {
                this.ClientSize = new System.Drawing.Size(this.Width, m_buttonClear.Bottom + 6);
            }
            else if (this.m_progressbar.Visible)
            {
                this.ClientSize = new System.Drawing.Size(this.Width, m_progressbar.Bottom + 6);
            }
            else if (this.m_label.Visible)
            {
                this.ClientSize = new System.Drawing.Size(this.Width, m_label.Bottom + 6);
            }
            else
            {
                OsLog.WriteMessage("No controls to display", OsLog.SeverityLevel.Warning);
            }
        }

        private void m_timer_Elapsed(object sender)
        {
            // Perform progress bar step, and refresh it
            m_progressbar.PerformStep();
            m_progressbar.Refresh();

            // Stop when maximum reached
            if (m_progressbar.Value >= m_progressbar.Maximum)
            {
                OsTimer.Stop(ref m_timer);
            }
         }
       
        #region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.m_buttonClear = new System.Windows.Forms.Button();
            this.m_progressbar = new System.Windows.Forms.ProgressBar();
            this.m_label = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // m_buttonClear
            // 
            this.m_buttonClear.Location = new System.Drawing.Point(96, 95);
            this.m_buttonClear.Name = "m_buttonClear";
            this.m_buttonClear.Size = new System.Drawing.Size(100, 23);
            this.m_buttonClear.TabIndex = 3;
            this.m_buttonClear.Text = "OK";
            this.m_buttonClear.Click += new System.EventHandler(this.m_buttonClear_Click);
            // 
            // m_progressbar
            // 
            this.m_progressbar.Location = new System.Drawing.Point(12, 66);
            this.m_progressbar.Name = "m_progressbar";
            this.m_progressbar.Size = new System.Drawing.Size(268, 23);
            this.m_progressbar.Step = 1;
            this.m_progressbar.Style = System.Windows.Forms.ProgressBarStyle.Continuous;
            this.m_progressbar.TabIndex = 2;
            // 
            // m_label
            // 
            this.m_label.Location = new System.Drawing.Point(12, 9);
            this.m_label.Name = "m_label";
            this.m_label.Size = new System.Drawing.Size(268, 52);
            this.m_label.TabIndex = 1;
            this.m_label.Text = "Here is the message text you will see.Hopefully if it is really long it will wra" +
                "p and grow appropriately.";
            // 
            // MessageShowForm
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(292, 129);
            this.ControlBox = false;
            this.Controls.Add(this.m_label);
            this.Controls.Add(this.m_progressbar);
            this.Controls.Add(this.m_buttonClear);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "MessageShowForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.Text = "MessageShowForm";
            this.ResumeLayout(false);

        }
        #endregion

        /// <summary>
        /// See enum of "SHOW_MESSAGE_ONLY" or "SHOW_MESSAGE_WITH_PROGRESS_BAR"
        /// </summary>
        public String MessageType
        {
            get
            {
                return m_strType;
            }
            set
            {
                m_strType = value;
            }
        }

        private void m_buttonClear_Click(object sender, System.EventArgs e)
        {
            if (ClearEvent != null)
            {
                ClearEvent();
            }
        }
    }
}
