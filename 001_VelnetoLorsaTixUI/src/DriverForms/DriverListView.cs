using System;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Velneto.LorsaTix.OS;
using Velneto.LorsaTix.OS.Logging;
using Velneto.LorsaTix.UI.XmlTaskInterface;

using Velneto.LorsaTix.Wizard;
namespace Velneto.LorsaTix.UI.DriverForms
{
    /// <summary>
    /// <para>Driver aware ListView.</para>
    /// <para>The content and the selected row are set by the driver through
    /// SetValue, which raises the SettingChanged event afterwards.</para>
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    public class DriverListView : ListView, IDriverControlValue, IDriverControl, IDriverRtl
    {
        /// <summary>
        /// This delegate is fired when a drag-n-drop event is completed.
        /// </summary>
        /// <param name="a_driverlistview">The list view the drop happened on.</param>
        /// <param name="a_iIndexSrc">Index of the dragged item.</param>
        /// <param name="a_iIndexDst">Index of the item it was dropped on.</param>
        public delegate void DriverListViewEventHandler(DriverListView a_driverlistview,
            int a_iIndexSrc, int a_iIndexDst);

        private string m_strSettingName;
        private string m_strAccess;
        private bool m_blHideIfDisabled;
        private bool m_blHideIfProtectedMode;
        /// <summary>
        /// The last raw value applied. Repeating the same value returns true without rebuilding the
        /// list or raising SettingChanged.
        /// </summary>
        private string m_strLast;
        private bool m_blSendSelectionChanged;
        private DriverToolStripButton m_drivertoolstripbutton;
        private DriverListViewEventHandler m_driverlistvieweventhandler;
        /// <summary>
        /// m_blMouseIsDown, m_blKeyIsDown and m_blDeny hold back SelectedIndexChanged while the
        /// transparent panel is enabled; see OnSelectedIndexChanged.
        /// </summary>
        private bool m_blMouseIsDown;
        private bool m_blKeyIsDown;
        private bool m_blDeny;
        private bool m_blRtl;
        private Bitmap m_bmpDisabled;

        /// <summary>
        /// Return current RTL setting for the control.
        /// </summary>
        public bool IsRtl
        {
            get { return m_blRtl; }
            set
            {
                if (value != m_blRtl)
                {
                    m_blRtl = value;
                    RightToLeftLayout = value;
                    RightToLeft = (value ? RightToLeft.Yes : RightToLeft.No);
                }
            }
        }

        /// <summary>
        /// Used to set all the settings of an IDriverControlValue.
        /// </summary>
        /// <param name="a_valueitem">A ValueItem object with all the settings for this control.</param>
        public bool SetValue(ValueItem a_valueitem)
        {
            if (a_valueitem == null)
            {
                OsLog.WriteMessage("Null argument: a_valueitem");
                return false;
            }

            // Only a value whose Id equals SettingName is applied; any other is rejected with a
            // debug log.
            if (a_valueitem.Id != SettingName)
            {
                OsLog.WriteDebugMessage("Value " + a_valueitem.Id + " is not for control " + Name);
                return false;
            }

            String strValue = a_valueitem.Value;
            if (strValue == m_strLast)
            {
                return true;
            }
            m_strLast = strValue;

            UiListData data = UiListData.FromString(strValue);
            // Only a Complete list rebuilds the rows. Other list types still raise SettingChanged.
            if (data.Type == UiListData.ListType.Complete)
            {
                int iIndex = -1;
                SuspendLayout();

                Items.Clear();
                Groups.Clear();
                if (data.Groups != null)
                {
                    // Columns are only recreated when the data needs more than exist, so a list
                    // with fewer columns keeps the extra columns it already has.
                    if (Columns.Count < data.Columns + 1)
                    {
                        CreateColumns(data.Columns, data.Headings);
                    }

                    iIndex = data.SelectedIndex;
                    foreach (UiListData.Group group in data.Groups)
                    {
                        Groups.Add(new ListViewGroup(group.Text));
                        for (int i = 0; i < group.Rows.Count; i++)
                        {
                            // Cell 0 is left empty to match the 1 pixel column that CreateColumns
                            // puts first, so the data starts at column 1.
                            string[] sData = new string[group.Rows[i].Count + 1];
                            for (int j = 0; j < group.Rows[i].Count; j++)
                            {
                                sData[j + 1] = group.Rows[i][j];
                            }
                            Items.Add(new ListViewItem(sData, Groups[Groups.Count - 1]));
                        }
                    }
                    AutoResize();
                }
                // This also runs when Groups is null; the index is then -1 and the selection is
                // cleared.
                UpdateSelection(iIndex);

                ResumeLayout();
            }
            
            // SettingChanged fires after the list is rebuilt, with the raw string that was
            // applied.
            if (SettingChanged != null)
            {
                SettingChanged(this, new SettingChangedEventArgs(SettingName, a_valueitem.Value,
                    SettingChangedEventArgs.ChangeType.Settings));
            }
            return true;
        }

        /// <summary>
        /// Specify the ValueItem.id that this control will get its control access from.
        /// </summary>
        [Category("Driver"), Description("The control's access will be mapped to this setting in the driver")]
        public string SettingName
        {
            get { return m_strSettingName; }
            set { m_strSettingName = value; }
        }

        /// <summary>
        /// The access for the setting this control is mapped to.
        /// </summary>
        [Category("Driver"), Description("This is the access the driver reported for the setting this control is mapped to."),
        Browsable(false)]
        public string Access
        {
            get { return m_strAccess; }
            set
            {
                if (m_strAccess != value)
                {
                    m_strAccess = value;

                    bool blEnabled = DriverControlManager.GetEnabled(m_strAccess, false);
                    // The change is worked out before Visible is set, and the selection is saved
                    // or restored only on a real switch between enabled and disabled.
                    bool blChangeEnabled = (Enabled != blEnabled);
                    Visible = DriverControlManager.GetVisible(m_strAccess, m_blHideIfDisabled, m_blHideIfProtectedMode);

                    if (blChangeEnabled)
                    {
                        Enabled = blEnabled;
                        if (blEnabled)
                        {
                            if (SelectedIndices.Count > 0)
                                SelectedIndices.Clear();
                            if (m_iSelectedIndex >= 0 && m_iSelectedIndex < Items.Count)
                                SelectedIndices.Add(m_iSelectedIndex);
                            else
                                m_iSelectedIndex = -1;
                            ForeColor = SystemColors.WindowText;
                            BackgroundImage = null;
                            if (m_bmpDisabled != null)
                            {
                                m_bmpDisabled.Dispose();
                                m_bmpDisabled = null;
                            }
                        }
                        else
                        {
                            // A disabled control remembers the selected row and clears it, and
                            // enabling it again restores that row if it is still within Items.
                            m_iSelectedIndex =
                                SelectedIndices.Count > 0 ? SelectedIndices[0] : -1;
                            ForeColor = SystemColors.GrayText;
                            SelectedItems.Clear();
                            if (BackgroundImage == null)
                            {
                                // A 1x1 tiled bitmap in the back color covers the background while
                                // the control is disabled; enabling it again removes the bitmap.
                                Bitmap bmp = new Bitmap(1, 1);
                                bmp.SetPixel(0, 0, BackColor);
                                m_bmpDisabled = bmp;
                                BackgroundImage = bmp;
                                BackgroundImageTiled = true;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// When this is true, the control will hide itself if it's access is set to "disabled".
        /// </summary>
        [Category("Driver"), Description("Hide the control if the access from the driver is \"disabled\"?")]
        public bool HideIfDisabled
        {
            get { return m_blHideIfDisabled; }
            set { m_blHideIfDisabled = value; }
        }

        /// <summary>
        /// When this is true, the control will hide itself when running in "Protected Mode".
        /// </summary>
        [Category("Driver"), Description("Hide the control when running in \"Protected Mode\"?")]
        public bool HideIfProtectedMode
        {
            get { return m_blHideIfProtectedMode; }
            set { m_blHideIfProtectedMode = value; }
        }

        /// <summary>
        /// This event will be raised when the value for this setting has changed.
        /// </summary>
        [Category("Driver"), Description("This event will be raised when the value for this setting has changed.")]
        public event SettingChangedEventHandler SettingChanged;

        /// <summary>Indicates whether SettingChanged has been assigned.
        /// </summary>
        public bool HasSettingChangedEvent
        {
            get { return SettingChanged != null; }
        }

        /// <summary>
        /// Sets the font for the selected row.
        /// </summary>
        public Font SelectedFont
        {
            set
            {
                ListViewItem item = SelectedNode;
                if (item != null)
                {
                    item.Font = value;
                }
            }
        }

        /// <summary>
        /// Holds the selection across disable and enable and across UpdateSelection; it is not the
        /// live selection that SelectedIndex returns.
        /// </summary>
        private int m_iSelectedIndex = -1;
        /// <summary>
        /// Gets and sets the selected row index.
        /// </summary>
        public int SelectedIndex
        {
            get
            {
                if (SelectedIndices.Count > 0 && SelectedItems[0].Index >= 0)
                {
                    return SelectedItems[0].Index;
                }
                return -1;
            }
            set
            {
                // An index out of range, including a negative one, clears every selection.
                if (value >= 0 && value < Items.Count)
                {
                    if (Items[value].Selected)
                    {
                        return;
                    }
                    Items[value].Selected = true;
                    return;
                }
                while (SelectedItems.Count > 0)
                {
                    Items[SelectedItems[0].Index].Selected = false;
                }
            }
        }

        /// <summary>
        /// Retrieves the name of the selected node. Setting the value of this read only
        /// property has no effect.
        /// </summary>
        public string SelectedName
        {
            get
            {
                ListViewItem item = SelectedNode;

                if (item != null)
                {
                    return item.Name;
                }

                return "";
            }
        }

        /// <summary>
        /// Gets the selected row.
        /// </summary>
        public ListViewItem SelectedNode
        {
            get
            {
                if (SelectedIndices.Count > 0 && SelectedItems[0].Index >= 0)
                {
                    return Items[SelectedItems[0].Index];
                }
                return null;
            }
        }

        /// <summary>
        /// Sets the display text for the <see cref="SelectedNode"/>.
        /// </summary>
        public string SelectedText
        {
            set
            {
                ListViewItem item = SelectedNode;
                if (item != null)
                {
                    item.Text = value;
                }
            }
        }

        /// <summary>
        /// Overloaded. Initializes a new instance of the <see cref="Velneto.LorsaTix.UI.DriverForms.DriverListView">DriverListView</see> class.
        /// </summary>
        /// <remarks>
        /// When using this constructor the
        /// <see cref="View">View</see> is set to <see cref="System.Windows.Forms.View.Details">System.Windows.Forms.View.Details</see>,
        /// FullRowSelect to true, MultiSelect to false, HideSelection to false and
        /// UseCompatibleStateImageBehavior to false.
        /// </remarks>
        public DriverListView()
            : base()
        {
            FullRowSelect = true;
            HideSelection = false;
            MultiSelect = false;
            UseCompatibleStateImageBehavior = false;
            View = View.Details;

            DoubleClick += new EventHandler(DriverListView_DoubleClick);
        }

        /// <summary>
        /// Move an item programmatically, typically used for the
        /// KdsDragCompleted event.
        /// </summary>
        /// <param name="a_iIndexSrc">Index to the item to be moved.</param>
        /// <param name="a_iIndexDst">Index where the item will be moved.</param>
        /// <returns>True if it was successfullly moved, false there was an error.</returns>
        public bool MoveItem(int a_iIndexSrc, int a_iIndexDst)
        {
            if (a_iIndexSrc < 0 || a_iIndexSrc >= Items.Count || a_iIndexDst < 0 || a_iIndexDst >= Items.Count)
            {
                return false;
            }

            ListViewItem item = Items[a_iIndexSrc];
            View view = View;

            SuspendLayout();

            // The view is switched to List while the item is removed and reinserted, then put
            // back.
            View = View.List;
            Items.RemoveAt(a_iIndexSrc);
            Items.Insert(a_iIndexDst, item);
            View = view;
            // The moved item keeps its selection, and its focus follows it to the new position.
            if (item.Selected)
            {
                Items[item.Index].Focused = true;
            }

            ResumeLayout(false);

            Invalidate();
            Update();
            return true;
        }

        /// <summary>
        /// Handle signal to automatically assign selection settings to this control
        /// when a double click occurs on a row
        /// </summary>
        [Category("Driver"), Description("Control to click when user double-clicks on a row")]
        public DriverToolStripButton KdsDoubleClickToolStripButton
        {
            get { return m_drivertoolstripbutton; }
            set { m_drivertoolstripbutton = value; }
        }

        /// <summary>
        /// Handle signal to automatically assign selection settings to this control
        /// when a drag-n-drop completes. Sets AllowDrop and handler for ItemDrag, 
        /// DragDrop and DragEnter automatically; don't set those events. Will reset
        /// settings even if exception occurs during drop.
        /// </summary>
        [Category("Driver"), Description("Event called when a drag-n-drop has finished. Item is not moved in list, event handler needs to call MoveItem(). Setting this automatically set AllowDrop and set up drag event handlers; so do not set any of that."),
        Browsable(false)]
        public DriverListViewEventHandler KdsDragCompleted
        {
            get { return m_driverlistvieweventhandler; }
            set
            {
                // In design mode only the delegate is stored, and no drag handlers are attached.
                if (!DesignMode)
                {
                    // Handlers are added or removed only when the delegate changes between null
                    // and non-null, so replacing one delegate with another never subscribes twice.
                    if (m_driverlistvieweventhandler != null && value == null)
                    {
                        AllowDrop = false;
                        ItemDrag -= new ItemDragEventHandler(DriverListView_ItemDrag);
                        DragDrop -= new DragEventHandler(DriverListView_DragDrop);
                        DragEnter -= new DragEventHandler(DriverListView_DragEnter);
                    }
                    else if (m_driverlistvieweventhandler == null && value != null)
                    {
                        AllowDrop = true;
                        ItemDrag += new ItemDragEventHandler(DriverListView_ItemDrag);
                        DragDrop += new DragEventHandler(DriverListView_DragDrop);
                        DragEnter += new DragEventHandler(DriverListView_DragEnter);
                    }
                }

                m_driverlistvieweventhandler = value;
            }
        }

        /// <summary>
        /// Handler for double-click event for the control
        /// </summary>
        protected void DriverListView_DoubleClick(Object sender, EventArgs e)
        {
            if (KdsDoubleClickToolStripButton != null)
                KdsDoubleClickToolStripButton.PerformClick();
        }

        /// <summary>
        /// <para>Raises the <see cref="ListView.ColumnWidthChanging"> event</see>.</para>
        /// </summary>
        /// <param name="e">A <see cref="System.Windows.Forms.ColumnWidthChangingEventArgs"/> that contains the
        /// event data.</param>
        protected override void OnColumnWidthChanging(ColumnWidthChangingEventArgs e)
        {
            // While a header is shown, the user cannot resize any column; the width stays as it
            // was.
            if (HeaderStyle != ColumnHeaderStyle.None)
            {
                if (e.ColumnIndex >= 0 && e.ColumnIndex < Columns.Count)
                {
                    e.NewWidth = Columns[e.ColumnIndex].Width;
                }
                e.Cancel = true;
                return;
            }
            base.OnColumnWidthChanging(e);
        }

        /// <summary>
        /// <para>Raises the <see cref="Control.CreateControl"> event</see>.</para>
        /// </summary>
        /// <seealso cref="Control.OnCreateControl"/>
        protected override void OnCreateControl()
        {
            base.OnCreateControl();

            if (DesignMode)
            {
                return;
            }

            // Only on macOS is a control anchored on all four sides inside a TableLayoutPanel
            // released from the bottom anchor.
            if (OsCfg.IsWindows())
            {
                return;
            }
            else if (OsCfg.IsLinux())
            {
                return;
            }
            else if (!OsCfg.IsMacOsX())
            {
                OsLog.WriteMessage("Unsupported OS...");
                return;
            }

            if (Anchor == (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right) &&
                Parent is TableLayoutPanel)
            {
                Anchor ^= AnchorStyles.Bottom;
            }
        }

        [DllImport("uxtheme.dll", CharSet = CharSet.Unicode, ExactSpelling = false)]
        private extern static int SetWindowTheme(IntPtr hWnd, String pszSubAppName,
            String pszSubIdList);

        /// <summary>
        /// <para>Raises the <see cref="System.Windows.Forms.Control.HandleCreated">HandleCreated</see>
        /// event of the <see cref="System.Windows.Forms.Control"/> class.</para>
        /// </summary>
        /// <param name="e">An <see cref="System.EventArgs"/> that contains the
        /// event data.</param>
        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);

            if (DesignMode)
            {
                return;
            }

            // The explorer theme is applied only to a list without headers, and only on Windows.
            if (HeaderStyle == ColumnHeaderStyle.None)
            {
                if (Environment.OSVersion.ToString().Contains("Microsoft Windows"))
                {
                    SetWindowTheme(Handle, "explorer", null);
                }
            }
        }

        /// <summary>
        /// Raises the <see cref="System.Windows.Forms.ListView.SelectedIndexChanged">SelectedIndexChanged</see>
        /// event of the <see cref="System.Windows.Forms.ListView"/> class.
        /// </summary>
        /// <param name="e">An <see cref="System.EventArgs"/> that contains the event data.</param>
        protected override void OnSelectedIndexChanged(EventArgs e)
        {
            // While the transparent panel is enabled, a selection change from the mouse, or from a
            // key held down, is not passed on. The deny flag is cleared on the first change after
            // the mouse is released.
            if (m_blDeny ||
                (m_blKeyIsDown && DriverFormBase.TransparentPanel.IsPanelEnabled(TopLevelControl as Form)))
            {
                if (!m_blMouseIsDown)
                {
                    m_blDeny = false;
                }
            }
            else
            {
                base.OnSelectedIndexChanged(e);
            }
        }

        /// <summary>
        /// <para>Raises the <see cref="Control.SizeChanged"> event</see>.</para>
        /// </summary>
        /// <param name="e">An
        /// <see cref="T:EventArgs"/> that contains the
        /// event data.</param>
        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            if (Columns.Count > 0)
            {
                if (HeaderStyle != ColumnHeaderStyle.None)
                {
                    // A width of -2 makes the last column fill the remaining space. Without a
                    // header, column 0 takes the whole client width.
                    Columns[Columns.Count - 1].Width = -2;
                }
                else
                {
                    Columns[0].Width = ClientSize.Width;
                }
            }
        }

        /// <summary>
        /// When panel is enabled, don't notify user of row selection until mouse is
        /// up. When a key action occurs IsMouseDown is already true so it won't be disabled.
        /// </summary>
        /// <param name="e">Standard EventArgs</param>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            if (DriverFormBase.TransparentPanel.IsPanelEnabled(TopLevelControl as Form))
            {
                m_blDeny = true;
            }
            m_blMouseIsDown = true;
            base.OnMouseDown(e);
        }

        /// <summary>
        /// Mouse is up, reset denial button - done in SelectedIndexChange event handler.
        /// </summary>
        /// <param name="e">Standard EventArgs</param>
        protected override void OnMouseUp(MouseEventArgs e)
        {
            m_blMouseIsDown = false;
            base.OnMouseUp(e);
        }

        /// <summary>
        /// Key is down
        /// </summary>
        /// <param name="e">Standard EventArgs</param>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            m_blKeyIsDown = true;
            base.OnKeyDown(e);
        }

        /// <summary>
        /// Key is up
        /// </summary>
        /// <param name="e">Standard EventArgs</param>
        protected override void OnKeyUp(KeyEventArgs e)
        {
            m_blKeyIsDown = false;
            base.OnKeyUp(e);
        }

        /// <summary>
        /// Auto-resize all but first column to fit content.
        /// </summary>
        private void AutoResize()
        {
            if (HeaderStyle == ColumnHeaderStyle.None)
            {
                return;
            }

            // Column 0 is the 1 pixel spacer and is left at its size.
            for (int i = 1; i < Columns.Count; i++)
            {
                Columns[i].Width = -2;
            }
        }

        /// <summary>
        /// Count includes extra "empty" one in front
        /// </summary>
        private void CreateColumns(int a_iColumns, System.Collections.Generic.List<String> a_listHeadings)
        {
            Columns.Clear();
            ColumnHeader columnheader = new ColumnHeader();
            columnheader.DisplayIndex = 0;
            columnheader.Name = "";
            columnheader.Text = "";
            columnheader.TextAlign = HorizontalAlignment.Left;
            columnheader.Width = 1;
            Columns.Add(columnheader);
            for (int i = 0; i < a_iColumns; i++)
            {
                columnheader = new ColumnHeader();
                columnheader.DisplayIndex = i + 1;
                columnheader.Name = "";
                // A heading list shorter than the column count leaves the remaining headings
                // blank. The heading list must not be null.
                columnheader.Text = (a_listHeadings.Count > i ? a_listHeadings[i] : "");
                columnheader.TextAlign = HorizontalAlignment.Left;
                columnheader.Width = 1;
                Columns.Add(columnheader);
            }
        }

        /// <summary>
        /// Set selection item index. Negative value always clears selection,
        /// and set OnSelectedIndexChange so OnSelectedIndexChange is fired:
        /// ListView needs m_blSendSelectionChanged which it doesn't get on clear.
        /// </summary>
        /// <param name="a_iIndex">The value to select, negative always clears selection</param>
        private void UpdateSelection(int a_iIndex)
        {
            // always clear for negative value or disabled control
            if (a_iIndex < 0 || !Enabled)
            {
                if (SelectedIndices.Count >= 1)
                {
                    SelectedIndices.Clear();
                }
                if (a_iIndex >= 0)
                    m_iSelectedIndex = a_iIndex;
                // The change notification is sent only on the first clear. After that,
                // m_blSendSelectionChanged is never reset here, so later clears send nothing.
                if (a_iIndex < 0 && !m_blSendSelectionChanged)
                {
                    OnSelectedIndexChanged(new EventArgs());
                    m_blSendSelectionChanged = true;
                }
                return;
            }

            // With MultiSelect on, any non-negative index throws.
            if (MultiSelect)
            {
                throw new NotSupportedException("MultiSelect is not implmented");
            }
            else
            {
                if (SelectedIndices.Count < 1)
                {
                    if (a_iIndex >= 0)
                    {
                        SelectedIndices.Add(a_iIndex);
                        m_iSelectedIndex = a_iIndex;
                    }
                }
                else
                {
                    SelectedIndices.Clear();
                    if (a_iIndex >= 0)
                    {
                        SelectedIndices.Add(a_iIndex);
                        m_iSelectedIndex = a_iIndex;
                    }
                }
            }
        }

        /// <summary>
        /// "Move" drag effect if control set to handle it
        /// </summary>
        private void DriverListView_DragEnter(Object a_objectSender, DragEventArgs a_drageventargs)
        {
            int i;
            for (i = a_drageventargs.Data.GetFormats().Length - 1; i >= 0; i--)
            {
                // Only items dragged from a ListView get the Move effect; any other data is
                // refused.
                if (a_drageventargs.Data.GetFormats()[i].Equals("System.Windows.Forms.ListView+SelectedListViewItemCollection"))
                {
                    a_drageventargs.Effect = DragDropEffects.Move;
                }
            }
        }

        /// <summary>
        /// after drop, cancel effect and notify handler
        /// </summary>
        private void DriverListView_DragDrop(Object a_objectSender, DragEventArgs a_drageventargs)
        {
            int iIndex = -1;
            if (SelectedItems.Count != 1)
            {
                return;
            }

            Point pointClient = PointToClient(new Point(a_drageventargs.X, a_drageventargs.Y));

            // The drop target is the first row whose bottom is at or below the drop point. A drop
            // below the last row targets the last row.
            for (int i = 0; i < Items.Count; i++)
            {
                iIndex = i;
                if (pointClient.Y <= GetItemRect(i).Bottom)
                {
                    break;
                }
            }

            // Dropping a row on itself does not notify the handler. The handler itself must call
            // MoveItem to move the row.
            if (iIndex == SelectedItems[0].Index)
            {
                return;
            }

            if (m_driverlistvieweventhandler != null)
            {
                m_driverlistvieweventhandler(this, SelectedItems[0].Index, iIndex);
            }
        }

        /// <summary>
        /// get selection started
        /// </summary>
        private void DriverListView_ItemDrag(Object a_objectSender, ItemDragEventArgs a_itemdrageventargs)
        {
            DoDragDrop(SelectedItems, DragDropEffects.Move);
        }
    }
}
