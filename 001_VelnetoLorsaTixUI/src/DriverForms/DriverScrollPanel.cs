using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using Velneto.LorsaTix.OS.Logging;
using Velneto.LorsaTix.UI.XmlTaskInterface;
using Velneto.LorsaTix.OS;
using Velneto.LorsaTix.Wizard;
namespace Velneto.LorsaTix.UI.DriverForms
{
    [System.Runtime.InteropServices.ComVisible(true)]
    public class DriverScrollPanel : Panel, IDriverRtl
    {
        #region Private Data Members --------------------------
        private TableLayoutPanel m_tablelayoutpanel;
        private bool m_blPanelEventHandler = false;  // this keeps from removing a non-existent event
        private VScrollBar m_vscrollbar;
        private bool m_blScrollEventHandler = false;  // this keeps from removing a non-existent event
        private bool m_blRtl = false;
        #endregion -----------------------------------------
        // implement the IDriverRtl interface
        public bool IsRtl
        {
            get
            {
                return m_blRtl;
            }
            set
            {
                // don't call RtlHelper unless we really should.

                if (value != m_blRtl)
                {
                    m_blRtl = value;
                    // Flipping happens on every change, so toggling twice flips the layout back.
                    RtlHelper.FlipControl(this, true);
                }
            }
        }
        public DriverScrollPanel() : base()
        {
        }
        // clean up any resources being used.
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // remove the event handlers
                if (m_blPanelEventHandler)
                {
                    m_blPanelEventHandler = false;
                    if (m_tablelayoutpanel != null)
                    {
                        m_tablelayoutpanel.SizeChanged -= new EventHandler(m_tablelayoutpanel_SizeChanged);
                    }
                }
                if (m_blScrollEventHandler)
                {
                    m_blScrollEventHandler = false;
                    if (m_vscrollbar != null)
                    {
                        m_vscrollbar.Scroll -= new ScrollEventHandler(m_vscrollbar_Scroll);
                    }
                }
                if (m_vscrollbar != null)
                {
                    // The scrollbar's SizeChanged was wired to the same handler as the table, so
                    // it is unhooked here before disposal.
                    m_vscrollbar.SizeChanged -= new EventHandler(m_tablelayoutpanel_SizeChanged);
                    // if this has been displayed to the user then it must be disposed
                    m_vscrollbar.Dispose();
                    m_vscrollbar = null;
                }
            }
            base.Dispose(disposing);
        }
        public void ScrollGroupBoxIntoView(DriverGroupBox a_drivergroupbox)
        {
            // Scrolls only when the group box extends below the visible height and the scrollbar
            // exists.
            if (a_drivergroupbox != null && a_drivergroupbox.Bottom > Height && m_vscrollbar != null)
            {
                // Example: Bottom 700 and Height 500 give a scroll of 200 more pixels.
                int p_iScroll = a_drivergroupbox.Bottom - Height;
                OsLog.WriteMessage(this.Name + ": " + m_vscrollbar.Minimum.ToString() + " " + m_vscrollbar.Maximum.ToString() + " " + m_vscrollbar.Value.ToString() + " " + a_drivergroupbox.Bottom.ToString() + " " + Height.ToString());
                // Maximum is raised first so that adding the scroll amount to Value cannot exceed
                // the range.
                if (m_vscrollbar.Maximum < p_iScroll + m_vscrollbar.Value)
                {
                    m_vscrollbar.Maximum = p_iScroll + m_vscrollbar.Value;
                }
                OsLog.WriteMessage(this.Name + ": " + m_vscrollbar.Minimum.ToString() + " " + m_vscrollbar.Maximum.ToString() + " " + m_vscrollbar.Value.ToString() + " " + a_drivergroupbox.Bottom.ToString() + " " + Height.ToString());
                m_vscrollbar.Value += p_iScroll;
                // The table moves up by the scrollbar value, so Value 200 puts its Top at -200.
                m_tablelayoutpanel_Top(-(m_vscrollbar.Value));
            }
        }
        public void ScrollTopIntoView()
        {
            // Reads m_tablelayoutpanel before the null check, so the table must be assigned first.
            if (m_tablelayoutpanel.Top < 0 && m_vscrollbar != null)
            {
                m_vscrollbar.Value = 0;
                m_tablelayoutpanel_Top(0);
            }
        }
        #region Public Properties --------------------------
        [Category("Driver"), Description("The TableLayoutPanel control to monitor to determine if the scrollbar needs to be visible")]
        public TableLayoutPanel GartedorTableLayoutPanel
        {
            // let the caller associate a TableLayoutPanel with this control
            get
            {
                return m_tablelayoutpanel;
            }
            set
            {
                // The flag prevents unhooking a handler that was never added when the table is
                // replaced or cleared.
                if (m_tablelayoutpanel != null && m_blPanelEventHandler)
                {
                    m_blPanelEventHandler = false;
                    m_tablelayoutpanel.SizeChanged -= new EventHandler(m_tablelayoutpanel_SizeChanged);
                }
                m_tablelayoutpanel = value;
                if (m_tablelayoutpanel != null)
                {
                    m_tablelayoutpanel.SizeChanged += new EventHandler(m_tablelayoutpanel_SizeChanged);
                    m_blPanelEventHandler = true;
                }
            }
        }
        #endregion -----------------------------------------

        // determine if there needs to be a scrollbar
        private void m_tablelayoutpanel_SizeChanged(object a_object, EventArgs a_eventargs)
        {
            // This is an asynchronous event so make sure
            // we are in a good state before we do anything.
            // Once the scrollbar is created it is never removed.
            if (DesignMode)
            {
                return;
            }
            if (m_tablelayoutpanel == null)
            {
                return;
            }
            // the first event initializes the scrollbar
            if (m_vscrollbar == null)
            {
                // AutoScroll is turned off so the panel's own scrolling does not compete with the
                // custom scrollbar.
                AutoScroll = false;
                // Reset so the Scroll handler is attached below exactly once for the new
                // scrollbar.
                m_blScrollEventHandler = false;
                // stop everything until the scrollbar exists.
                this.SuspendLayout();
                m_vscrollbar = new VScrollBar();
                m_vscrollbar.Parent = this;
                m_vscrollbar.Visible = false;
                m_vscrollbar.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Right;
                // Placed at the right edge of the panel and the full panel height.
                m_vscrollbar.Location = new Point(Width - m_vscrollbar.Width, 0);
                m_vscrollbar.Size = new Size(m_vscrollbar.Width, Height);
                m_vscrollbar.LargeChange = m_vscrollbar.Size.Height;
                m_vscrollbar.Maximum = m_vscrollbar.Size.Height;
                m_vscrollbar.SmallChange = 5;
                // Tab index 1000 marks this scrollbar for the RTL flip code.
                m_vscrollbar.TabIndex = 1000;  // so we know about it in the flip code
                m_vscrollbar.TabStop = true;
                m_vscrollbar.Value = 0;
                // Resizing the scrollbar reruns this handler so Maximum and LargeChange follow its
                // new height.
                m_vscrollbar.SizeChanged += new EventHandler(m_tablelayoutpanel_SizeChanged);
                this.ResumeLayout(true);
            }
            // keep it in the right place
            if (m_vscrollbar.Location.X != Width - m_vscrollbar.Width)
            {
                m_vscrollbar.Location = new Point(Width - m_vscrollbar.Width, 0);
            }
            // the scrollbar must be smart enough to determine it's size if it changes
            // and set maximum and pagesize appropriately.
            if (!m_blScrollEventHandler)
            {
                m_vscrollbar.Scroll += new ScrollEventHandler(m_vscrollbar_Scroll);
                m_blScrollEventHandler = true;
            }
            // Range is the table height with one page equal to the scrollbar height, so a 900 high
            // table in a 500 high bar scrolls through 400 pixels.
            m_vscrollbar.Maximum = m_tablelayoutpanel.Height;
            m_vscrollbar.LargeChange = m_vscrollbar.Size.Height;
            // Shown only when the table is taller than the panel.
            m_vscrollbar.Visible = (m_tablelayoutpanel.Height > Height);
            if (!m_vscrollbar.Visible)
            {
                m_vscrollbar.Value = 0;
                if (m_tablelayoutpanel.Top != 0)
                {
                    if (m_tablelayoutpanel.Visible)
                    {
                        // placing the following call inside an Invoke
                        // makes it happen after all pending operations.
                        // This is important so that all components of
                        // the TableLayoutPanel's layout are updated
                        // when we make adjustments to it.
                        this.BeginInvoke(new m_tablelayoutpanel_TopDelegate(m_tablelayoutpanel_Top), 0);
                    }
                    else
                    {
                        OsLog.WriteMessage("ASSERT: Control not visible and not at top");
                    }
                }
            }
            else if (m_tablelayoutpanel.Bottom < Height)
            {
                // Example: table 900 and panel 600 give Value 300 and Top -300.
                m_vscrollbar.Value = m_tablelayoutpanel.Height - Height;
                m_tablelayoutpanel_Top(-(m_vscrollbar.Value));
            }
        }

        private void m_tablelayoutpanel_Top(int a_iTop)
        {
            // m_tablelayoutpanel may be null if the designer created the drivercontrolmanager class.
            if (m_tablelayoutpanel == null || m_tablelayoutpanel.Top == a_iTop)
            {
                return;
            }
            m_tablelayoutpanel.Top = a_iTop;
            // this was needed because once the user scrolled you would never see anything again until
            // you resized the window or did something to force the control to repaint itself.
            m_tablelayoutpanel.Update();
        }

        // keep the TablelayoutPanel visible
        private void m_vscrollbar_Scroll(Object a_object, ScrollEventArgs a_scrolleventargs)
        {
            // NewValue is used because Value is not yet updated during the Scroll event.
            m_tablelayoutpanel_Top(-(a_scrolleventargs.NewValue));
        }

        private delegate void m_tablelayoutpanel_TopDelegate(int a_iTop);
    }
}
