/*
 * Windows Forms controls for driver forms that block user edits while
 * DriverFormBase.TransparentPanel reports the top-level form as locked, and otherwise let changes
 * through. The list boxes and tree view set a deny flag on mouse-down and track whether a key is
 * down. Their change handlers then undo or cancel the selection or check instead of passing it on.
 * DriverListBox binds to one named driver setting: Init loads options from an EnumItem, SetValue
 * applies driver values without raising events, and user changes come out as SettingChanged. The
 * tab control and top-tab panel keep page order and, on macOS only, move unselected panels off
 * screen; the tree view, tool strip and tab control also apply RTL mirroring or one-time DPI
 * scaling.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;

using Velneto.LorsaTix.OS;
using Velneto.LorsaTix.OS.Logging;
using Velneto.LorsaTix.UI.DriverForms;
using Velneto.LorsaTix.UI.XmlTaskInterface;

using Velneto.LorsaTix.Wizard;
namespace Velneto.LorsaTix.UI.DriverForms
{
    /// <summary>
    ///  Special checked listbox for driver forms.  This one does not allow cahnges
    ///  if the form is disabling controls.
    /// </summary>
    [ComVisible(true)]
    public class DriverCheckedListBox : CheckedListBox
    {
        /// <summary>
        /// Index put back when a selection change is refused; it moves only after an allowed change
        /// and starts at -1, meaning no selection.
        /// </summary>
        private int m_iLast = -1;
        private bool m_blMouseIsDown = false;
        private bool m_blDeny = false;
        /// <summary>
        /// True while this control writes SelectedIndex or re-raises an item check itself, so the
        /// events that write causes are passed over instead of being refused again.
        /// </summary>
        private bool m_blReseting = false;
        private bool m_blKeyIsDown = false;
        private bool m_blDoingSetValue = false;
        /// <summary>
        /// Set after the first allowed user check; while it is true, OnItemCheck sends every check
        /// straight to base without the lock test, until one of the two setters clears it.
        /// </summary>
        private bool m_blWaitForUpdate = false;

        /// <summary>
        /// Hides the base method with new instead of overriding it, so only calls made through a
        /// DriverCheckedListBox reference take this path. Clearing m_blDeny keeps a pending mouse
        /// lock from reverting this programmatic change.
        /// </summary>
        public new void SetItemChecked(int index, bool value)
        {
            m_blDoingSetValue = true;
            m_blWaitForUpdate = false;
            m_blDeny = false;
            base.SetItemChecked(index, value);
            m_blDoingSetValue = false;
        }

        /// <summary>
        /// Same pattern as SetItemChecked, for the three-state form.
        /// </summary>
        public new void SetItemCheckState(int index, CheckState value)
        {
            m_blDoingSetValue = true;
            m_blWaitForUpdate = false;
            m_blDeny = false;
            base.SetItemCheckState(index, value);
            m_blDoingSetValue = false;
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            // The lock is read when the button is pressed, and m_blDeny stays set until OnMouseUp,
            // so every change raised during that click is refused even if the panel state changes
            // mid-click.
            if (DriverFormBase.TransparentPanel.IsPanelEnabled(TopLevelControl as Form))
            {
                m_blDeny = true;
            }

            m_blMouseIsDown = true;
            base.OnMouseDown(e);
        }

        protected override void OnMouseUp(MouseEventArgs a_mouseeventargs)
        {
            base.OnMouseUp(a_mouseeventargs);
            m_blDeny = false;

            m_blMouseIsDown = false;
        }

        protected override void OnSelectedValueChanged(EventArgs a_eventargs)
        {
            if (m_blReseting)
            {
                return;
            }

            // && binds tighter than ||, so this reads m_blDeny || (key down && panel enabled): a
            // press made on a locked form always refuses, a key refuses only while the panel is
            // still enabled.
            if (m_blDeny || m_blKeyIsDown && DriverFormBase.TransparentPanel.IsPanelEnabled(TopLevelControl as Form))
            {
                m_blReseting = true;
                // Writing SelectedIndex raises this event again; m_blReseting makes that nested
                // call return at once. Example: m_iLast is 2, the user clicks row 5 on a locked
                // form, the index goes back to 2 and no base handler sees row 5.
                SelectedIndex = m_iLast;

                // More events from the same click may follow while the button is held, so the flag
                // is kept until OnMouseUp; after a keyboard refusal it is cleared here.
                if (!m_blMouseIsDown)
                {
                    m_blDeny = false;
                }

                m_blReseting = false;
            }
            else
            {
                base.OnSelectedValueChanged(a_eventargs);
                // Only allowed changes reach base handlers and move the restore point.
                m_iLast = SelectedIndex;
            }
        }

        protected override void OnItemCheck(ItemCheckEventArgs ice)
        {
            // Programmatic sets, and any check made while m_blWaitForUpdate is true, skip the lock
            // test completely.
            if (m_blDoingSetValue || m_blWaitForUpdate)
            {
                base.OnItemCheck(ice);
                return;
            }

            if (m_blReseting || ice == null)
            {
                return;
            }

            if (m_blDeny || m_blKeyIsDown && DriverFormBase.TransparentPanel.IsPanelEnabled(TopLevelControl as Form))
            {
                m_blReseting = true;

                // Setting NewValue to CurrentValue makes the check a no-op, so the item keeps its
                // state; base still runs, so ItemCheck handlers see an unchanged value.
                ice.NewValue = ice.CurrentValue;
                base.OnItemCheck(ice);

                m_blReseting = false;

                if (!m_blMouseIsDown)
                {
                    m_blDeny = false;
                }
            }
            else
            {
                m_blWaitForUpdate = true;
                base.OnItemCheck(ice);
            }
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            m_blKeyIsDown = true;
            base.OnKeyDown(e);
        }

        protected override void OnKeyUp(KeyEventArgs e)
        {
            m_blKeyIsDown = false;
            base.OnKeyUp(e);
        }
    }

    /// <summary>
    ///  Special listbox for driver forms.  This one has the ability to map the enums to
    ///  possible values (in xml).  This one does not allow cahnges
    ///  if the form is disabling controls.
    /// </summary>
    [ComVisible(true)]
    public class DriverListBox : ListBox, IDriverControlEnum, IDriverControlValue, IDriverControl
    {
        #region Static Stuff

        /// <summary>
        /// Hook a subclass may set; Init calls it with the option list before that list becomes the
        /// DataSource, even when the list is null or empty.
        /// </summary>
        protected delegate void InitDelegate(List<ValueItem> a_list);
        protected InitDelegate InitPreDataSource = null;

        /// <summary>
        /// Parallel registries shared by every DriverListBox in the process: the name at index i
        /// belongs to the control at index i. Init adds to both together and Dispose removes from
        /// both at the same index, which keeps them aligned.
        /// </summary>
        static List<string> ms_listSettingNames = new List<string>();
        static List<DriverListBox> ms_listControls = new List<DriverListBox>();

        #endregion

        #region Properties

        [Category("Driver")]
        [Description("The control will be mapped to this setting in the driver")]
        public string SettingName
        {
            get
            {
                return m_strSettingName;
            }
            set
            {
                m_strSettingName = value;
            }
        }
        private string m_strSettingName;

        [Category("Driver")]
        [Description("Hide the control if the access from the driver is \"disabled\"?")]
        public bool HideIfDisabled
        {
            get
            {
                return m_blHideIfDisabled;
            }
            set
            {
                m_blHideIfDisabled = value;
            }
        }
        private bool m_blHideIfDisabled = false;

        [Category("Driver")]
        [Description("Hide the control when running in \"Protected Mode\"?")]
        public bool HideIfProtectedMode
        {
            get
            {
                return m_blHideIfProtectedMode;
            }
            set
            {
                m_blHideIfProtectedMode = value;
            }
        }
        private bool m_blHideIfProtectedMode = false;

        [Category("Driver")]
        [Description("This is the access the driver reported for the setting this control is mapped to.")]
        [Browsable(false)]
        public string Access
        {
            get
            {
                return m_strAccess;
            }
            set
            {
                // Enabled and Visible are recomputed only when the access string changes. The
                // visibility rule reads the two Hide flags as they are at that moment, so changing
                // those flags later has no effect until Access changes again.
                if (m_strAccess != value)
                {
                    m_strAccess = value;
                    Enabled = DriverControlManager.GetEnabled(m_strAccess, false);
                    Visible = DriverControlManager.GetVisible(m_strAccess, m_blHideIfDisabled, m_blHideIfProtectedMode);
                }
            }
        }
        private string m_strAccess;

        public bool HasSettingChangedEvent
        {
            get
            {
                return SettingChanged != null;
            }
        }
        #endregion

        #region Methods

        public DriverListBox()
        {
        }

        #endregion

        #region Controls

        /// <summary>
        ///  Creating this property allows the adapter to access the get the
        ///  rest button and provide reset bottom options.
        /// </summary>
        [Category("Driver")]
        [Description("When this button is clicked, all the items in this list are reset (i.e. clear all selections and let driver pick any defaults).")]
        public Button GartedorReset
        {
            set
            {
                // The old button is unhooked only if this control hooked it, as
                // m_blEventHandlerReset records, so assigning the same or another button leaves
                // exactly one handler attached; assigning null just detaches.
                if (m_buttonReset != null && m_blEventHandlerReset)
                {
                    m_blEventHandlerReset = false;
                    m_buttonReset.Click -= new EventHandler(m_buttonReset_Click);
                }
                m_buttonReset = value;
                if (m_buttonReset != null)
                {
                    m_buttonReset.Click += new EventHandler(m_buttonReset_Click);
                    m_blEventHandlerReset = true;
                }
            }
            get
            {
                return m_buttonReset;
            }
        }
        private Button m_buttonReset;
        private bool m_blEventHandlerReset = false;

        /// <summary>
        ///  Creating this property allows the adapter to access the select all
        ///  button and provide select all options.
        /// </summary>
        [Category("Driver")]
        [Description("When this button is clicked, all the items in this list are selected.")]
        public Button GartedorSelectAll
        {
            set
            {
                // Same hook-and-track pattern as GartedorReset, for the select-all button.
                if (m_buttonSelectAll != null && m_blEventHandlerSelectAll)
                {
                    m_blEventHandlerSelectAll = false;
                    m_buttonSelectAll.Click -= new EventHandler(m_buttonSelectAll_Click);
                }
                m_buttonSelectAll = value;
                if (m_buttonSelectAll != null)
                {
                    m_buttonSelectAll.Click += new EventHandler(m_buttonSelectAll_Click);
                    m_blEventHandlerSelectAll = true;
                }
            }
            get
            {
                return m_buttonSelectAll;
            }
        }
        private Button m_buttonSelectAll;
        private bool m_blEventHandlerSelectAll = false;

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Detaches the button handlers so buttons that outlive this list stop calling into
                // it.
                if (m_blEventHandlerReset)
                {
                    m_blEventHandlerReset = false;
                    if (m_buttonReset != null)
                    {
                        m_buttonReset.Click -= new EventHandler(m_buttonReset_Click);
                    }
                }
                if (m_blEventHandlerSelectAll)
                {
                    m_blEventHandlerSelectAll = false;
                    if (m_buttonSelectAll != null)
                    {
                        m_buttonSelectAll.Click -= new EventHandler(m_buttonSelectAll_Click);
                    }
                }

                // Frees this control's setting name in the shared registry so another control can
                // bind to it later; a control that was never initialized has no entry and is
                // skipped.
                int iSettingsIndex = ms_listControls.IndexOf(this);
                if (iSettingsIndex >= 0)
                {
                    ms_listSettingNames.RemoveAt(iSettingsIndex);
                    ms_listControls.RemoveAt(iSettingsIndex);
                }
            }

            base.Dispose(disposing);
        }

        /// <summary>
        ///  Raise the SettingChangedEvent.
        /// </summary>
        /// <param name="a_settingchangedeventargs">event data to raise with the event</param>
        protected virtual void OnSettingChanged(SettingChangedEventArgs a_settingchangedeventargs)
        {
            // Null event data is logged and rejected with ArgumentNullException instead of being
            // passed to handlers.
            if (a_settingchangedeventargs == null)
            {
                OsLog.WriteMessage("Null argument: a_settingchangedeventargs");
                throw new ArgumentNullException();
            }

            if (SettingChanged != null)
            {
                SettingChanged(this, a_settingchangedeventargs);
            }
        }

        [Category("Driver")]
        [Description("This event will be raised when the value for this setting has changed.")]
        public event SettingChangedEventHandler SettingChanged;

        private void m_buttonReset_Click(object a_objectSender, EventArgs a_eventargs)
        {
            // Reset carries a null value and ChangeType.Reset; the list's own selection is not
            // touched here, and subscribers act on the request.
            OnSettingChanged(new SettingChangedEventArgs(SettingName, (string)null, SettingChangedEventArgs.ChangeType.Reset));
        }

        private void m_buttonSelectAll_Click(object a_objectSender, EventArgs a_eventargs)
        {
            // Select all does not change the on-screen selection. It raises one SettingChanged
            // with the Value of every ValueItem in Items, in list order, skipping entries that are
            // not ValueItem or have a null Value.
            List<string> list = new List<string>();
            for (int i = 0; i < Items.Count; i++)
            {
                ValueItem valueitem = Items[i] as ValueItem;
                if (valueitem != null && valueitem.Value != null)
                {
                    list.Add(valueitem.Value);
                }
            }

            OnSettingChanged(new SettingChangedEventArgs(SettingName, list));
        }

        #endregion

        #region Adapter Methods

        public void Init(EnumItem a_enumitem)
        {
            if (a_enumitem == null)
            {
                OsLog.WriteMessage("Null argument: a_enumitem");
                throw new ArgumentNullException();
            }
            // An EnumItem for another setting is ignored with only a debug log, so Init can be
            // called with every item and each control picks its own.
            if (a_enumitem.Id != SettingName)
            {
                OsLog.WriteDebugMessage("Value " + a_enumitem.Id + " is not for control " + Name);
                return;
            }
            // A setting name may be bound to only one live control. Calling Init again on the same
            // control is allowed; the name is registered once, and Dispose removes it.
            int i = ms_listSettingNames.IndexOf(SettingName);
            if (i >= 0 && ms_listControls[i] != this)                   // Multiple controls with the same setting?
            {
                OsLog.WriteMessage("Too controls cannot have the same setting: " + SettingName + "," + Name);
                // Clearing SettingName before throwing leaves this control unbound, so later Init
                // or SetValue calls for that name no longer match it.
                SettingName = "";
                throw new NotSupportedException();
            }

            if (i < 0)
            {
                ms_listSettingNames.Add(SettingName);
                ms_listControls.Add(this);
            }

            // While m_iPreventSet is above zero, OnSelectedValueChanged raises no SettingChanged,
            // which covers the DataSource swap and the selection clear below. The cached last
            // values are reset so the next SetValue always applies.
            m_iPreventSet++;
            m_strLast = null;
            m_iLastIndex = -1;
            m_astrLast.Clear();
            m_aiLast.Clear();

            if (InitPreDataSource != null)
            {
                InitPreDataSource(a_enumitem.Options);
            }

            // With no options the DataSource is cleared, and SetValue then returns false until a
            // later Init supplies options.
            if (a_enumitem.Options == null || a_enumitem.Options.Count == 0)
            {
                OsLog.WriteDebugMessage("No options reported for " + SettingName);
                DataSource = null;
            }
            else
            {
                DataSource = a_enumitem.Options;
                // Items show their Text property and report their Value property.
                DisplayMember = "Text";
                ValueMember = "Value";
            }
            SelectedItems.Clear();
            m_iPreventSet--;
        }

        public bool SetValue(ValueItem a_valueitem)
        {
            if (a_valueitem == null)
            {
                OsLog.WriteMessage("Null argument: a_valueitem");
                throw new ArgumentNullException();
            }
            // Returns false without change for another setting or when no options are bound; true
            // means the value was accepted, whether or not the selection had to change.
            if (a_valueitem.Id != SettingName)
            {
                OsLog.WriteDebugMessage("Value " + a_valueitem.Id + " is not for control " + Name);
                return false;
            }
            if (DataSource == null)
            {
                OsLog.WriteDebugMessage("Unable to set value for " + SettingName + " because there are no options");
                return false;
            }
            // m_blDeny is cleared so a pending mouse lock does not revert this driver-side set,
            // and m_iPreventSet keeps the selection events it causes from coming back as
            // SettingChanged.
            m_blDeny = false;
            m_iPreventSet++;
            if ((SelectionMode == SelectionMode.MultiSimple || SelectionMode == SelectionMode.MultiExtended) &&
                a_valueitem.EnumList != null)
            {
                // Order does not matter: the selection is rebuilt only when the count differs or
                // some value is not already selected. Example: last {A,B}, new {B,A} leaves it
                // alone; new {A,C} reselects.
                if (m_astrLast.Count != a_valueitem.EnumList.Count)
                {
                    SetSelection(null, a_valueitem.EnumList);
                }
                else
                {
                    foreach (string str in a_valueitem.EnumList)
                    {
                        if (!m_astrLast.Contains(str))
                        {
                            SetSelection(null, a_valueitem.EnumList);
                            break;
                        }
                    }
                }
            }
            else
            {
                // Single-selection mode, or a value with no EnumList, compares only the one value.
                if (m_strLast != a_valueitem.Value)
                {
                    SetSelection(a_valueitem.Value, null);
                }
            }
            m_iPreventSet--;
            return true;
        }

        #endregion

        #region Overrides

        /// <summary>
        /// m_iInOnSelectedIndexChanged is -1 outside this handler and holds the selection count at
        /// entry while inside it, which lets nested calls raised by the revert or by Clear be told
        /// apart.
        /// </summary>
        protected override void OnSelectedIndexChanged(EventArgs e)
        {
            // Need to handle the case for multiselect, selection changes to nothing and then to nothing.
            if (m_iInOnSelectedIndexChanged > -1)
            {
                // A nested call that began from an empty selection and now finds items selected
                // clears them again; other nested calls only reach base handlers and never rerun
                // the lock test.
                if (m_iInOnSelectedIndexChanged == 0 && SelectedItems.Count != 0)
                {
                    SelectedItems.Clear();
                }
                else
                {
                    base.OnSelectedIndexChanged(e);
                }
                return;
            }
            m_iInOnSelectedIndexChanged = SelectedItems.Count;

            // Ignore the settingchange message if the form is locked?
            if (m_blDeny || m_blKeyIsDown && DriverFormBase.TransparentPanel.IsPanelEnabled(TopLevelControl as Form) )
            {
                // A refusal is already in progress, so this call returns without reverting a
                // second time.
                if (m_blReseting)
                {
                    m_iInOnSelectedIndexChanged = -1;
                    return;
                }
                m_blReseting = true;
                // SetSelection restores the last accepted value or list. m_blDeny is then cleared
                // because this class has no mouse-up handler, so one press refuses only until its
                // first revert.
                SetSelection(m_strLast, m_astrLast);
                m_blReseting = false;

                if (m_blDeny)
                {
                    m_blDeny = false;
                }
                
                m_iInOnSelectedIndexChanged = -1;
                return;
            }

            base.OnSelectedIndexChanged(e);
            // Each exit resets the marker to -1 so the next top-level call is not taken for a
            // nested one.
            m_iInOnSelectedIndexChanged = -1;
        }

        protected override void OnSelectedValueChanged(EventArgs a_eventargs)
        {
            // Ignore the settingchange message if the form is locked?
            if (m_blDeny || m_blKeyIsDown && DriverFormBase.TransparentPanel.IsPanelEnabled(TopLevelControl as Form) )
            {
                // Same lock test as OnSelectedIndexChanged, but m_blDeny is left set here;
                // OnSelectedIndexChanged or SetValue clear it.
                if (m_blReseting)
                {
                    return;
                }
                m_blReseting = true;
                SetSelection(m_strLast, m_astrLast);
                m_blReseting = false;
                return;
            }

            // Base handlers run before the m_iPreventSet test, so SelectedValueChanged subscribers
            // still see programmatic changes; only SettingChanged is held back.
            base.OnSelectedValueChanged(a_eventargs);

            if (m_iPreventSet > 0)
            {
                return;
            }

            if (SelectionMode == SelectionMode.MultiSimple ||
                SelectionMode == SelectionMode.MultiExtended)
            {
                // Collects the values and indices of selected ValueItems. iCount counts values
                // already in m_astrLast, and iIndex takes the first selected index whose value is
                // new.
                List<string> list = new List<string>();
                List<int> listindex = new List<int>();
                int iCount = 0;
                int iIndex = -1;
                for (int i = 0; i < SelectedItems.Count; i++)
                {
                    ValueItem valueitem = SelectedItems[i] as ValueItem;
                    if (valueitem != null && valueitem.Value != null)
                    {
                        list.Add(valueitem.Value);
                        listindex.Add(SelectedIndices[i]);
                        if (m_astrLast.Contains(valueitem.Value))
                        {
                            iCount++;
                        }
                        else if (iIndex < 0)
                        {
                            iIndex = SelectedIndices[i];
                        }
                    }
                }
                // Nothing changed when every selected value was already selected and the counts
                // match. Example: last {A,B}, now {B,A} gives iCount 2, so no event.
                if (iCount == m_astrLast.Count && m_astrLast.Count == list.Count)
                {
                    return;
                }

                // Records the row the user just touched, later used by SetSelection as the lead
                // row. For an added item that is its index. For a removal it is the old index at
                // the first position where the index lists differ: old [1,3,5], new [1,5] gives 3.
                // If the last item was removed ([1,3] to [1]) no difference is found and 1
                // remains; 0 when nothing is selected.
                m_iLastIndex = listindex.Count > 0 ? listindex[0] : 0;
                if (iIndex >= 0)
                {
                    m_iLastIndex = iIndex;
                }
                else if (m_aiLast.Count > 0)
                {
                    for (int i = 0; i < listindex.Count; i++)
                    {
                        if (listindex[i] != m_aiLast[i])
                        {
                            m_iLastIndex = m_aiLast[i];
                            break;
                        }
                    }
                }

                // Caches are replaced before the event, so a handler that calls SetValue with the
                // same values finds nothing to change.
                m_astrLast = list;
                m_aiLast = listindex;
                OnSettingChanged(new SettingChangedEventArgs(SettingName, list));

                return;
            }

            // In single mode a null SelectedValue raises nothing, and a value equal to the last
            // one is not raised twice.
            if (SelectedValue == null)
            {
                return;
            }
            string value = SelectedValue.ToString();
            if (m_strLast == value)
            {
                return;
            }
            m_strLast = value;
            OnSettingChanged(new SettingChangedEventArgs(SettingName, value, SettingChangedEventArgs.ChangeType.Settings));
        }
        
        protected override void OnKeyDown(KeyEventArgs e)
        {
            m_blKeyIsDown = true;
            base.OnKeyDown(e);
        }

        protected override void OnKeyUp(KeyEventArgs e)
        {
            m_blKeyIsDown = false;
            base.OnKeyUp(e);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            // Here a press also counts as refused when the control is visible but disabled, unlike
            // the checked list box and the tree view.
            if (DriverFormBase.TransparentPanel.IsPanelEnabled(TopLevelControl as Form) ||
                Visible && Enabled == false)
            {
                m_blDeny = true;
            }

            base.OnMouseDown(e);
        }

        #endregion

        #region Helper methods

        private void SetSelection(string a_strValue, List<string> a_astrValueList)
        {
            // The lead row is taken from the last user change before the selection is rebuilt.
            int iIndex = m_iLastIndex;
            int iFirstSelected = -1;
            // Single-value path, also used in multi mode when no list is given; it updates the
            // cached value as well.
            if (a_astrValueList == null ||
                SelectionMode != SelectionMode.MultiSimple &&
                SelectionMode != SelectionMode.MultiExtended)
            {
                SelectedValue = a_strValue;
                m_strLast = a_strValue;
                return;
            }
            // Rebuilds the multi selection from nothing: each ValueItem whose Value is in the list
            // is selected and its index recorded. List values with no matching item are skipped
            // but still stay in m_astrLast, which holds the passed list reference itself.
            SelectedItems.Clear();
            m_aiLast = new List<int>();
            for (int index = 0; index < Items.Count; index++)
            {
                ValueItem valueitem = Items[index] as ValueItem;
                if (valueitem != null && a_astrValueList.Contains(valueitem.Value))
                {
                    SetSelected(index, true);
                    m_aiLast.Add(index);
                    if (iFirstSelected < 0)
                    {
                        iFirstSelected = index;
                    }
                }
            }
            m_astrLast = a_astrValueList;

            // Toggle the index of the last updated one to update the leadselection:
            if (iIndex < 0)
            {
                // With no recorded row, row 0 serves as the lead.
                iIndex = 0;
            }
            // Selecting and then restoring the lead row's own state leaves its selection as it was
            // but moves the ListBox lead item to it. Example: row 4 unselected is selected, then
            // unselected again, and stays unselected.
            bool bSelected = GetSelected(iIndex);
            if (!bSelected)
            {
                SetSelected(iIndex, true);
            }
            SetSelected(iIndex, bSelected);         // This will allow lead selection to be set to last item of choice
            m_iLastIndex = iIndex;
        }

        #endregion

        #region Data Members

        /// <summary>
        /// Values and indices last accepted from the user or applied by SetValue; they are both the
        /// revert target and the basis for change detection.
        /// </summary>
        List<string> m_astrLast = new List<string>();
        List<int> m_aiLast = new List<int>();
        int m_iLastIndex = -1;

        int m_iInOnSelectedIndexChanged = -1;

        string m_strLast;
        /// <summary>
        /// A counter, not a flag, so nested Init or SetValue calls keep events suppressed until the
        /// outermost one ends.
        /// </summary>
        int m_iPreventSet;
        bool m_blDeny;
        bool m_blKeyIsDown;
        bool m_blReseting;
        #endregion
    }

    /// <summary>
    /// Tree view that cancels node selection while the form is locked, mirrors its images for RTL
    /// and scales its item height once for DPI.
    /// </summary>
    [ComVisible(true)]
    public class DriverTreeView : TreeView, IDriverRtl
    {
        
        /// <summary>
        ///  When setting the rtl, this also flips the images.
        /// </summary>
        public bool IsRtl
        {
            set
            {
                // Layout is mirrored and ImageList flipped only on a real change, so setting the
                // same value twice does not flip the images back.
                if (value != m_blRtl)
                {
                    m_blRtl = value;
                    RightToLeftLayout = value;
                    RightToLeft = (value ? RightToLeft.Yes : RightToLeft.No);

                    RtlHelper.FlipImages(ImageList);
                }
            }
            get
            {
                return m_blRtl;
            }
        }

        public void UpdateImagesForRtl()
        {
            // Flips ImageList again without touching the flag; nothing happens when RTL is off.
            if (m_blRtl)
            {
                RtlHelper.FlipImages(ImageList);
            }
        }

        protected override void OnBeforeSelect(TreeViewCancelEventArgs e)
        {
            // Cancelling stops the node from being selected at all, so nothing needs reverting;
            // m_blDeny stays set while the button is held.
            if (m_blDeny || m_blKeyIsDown && DriverFormBase.TransparentPanel.IsPanelEnabled(TopLevelControl as Form) )
            {
                if (e != null)
                {
                    e.Cancel = true;
                }

                if (!m_blMouseIsDown)
                {
                    m_blDeny = false;
                }
            }
            else
            {
                base.OnBeforeSelect(e);
            }
        }

        protected override void OnLayout(LayoutEventArgs e)
        {
            // Scaling runs once: m_blDpiInit keeps repeated layouts from compounding the factor,
            // and design mode or layouts that DpiAware.SkipOnLayout flags leave the height
            // unchanged.
            if (m_blDpiInit || DesignMode || DpiAware.SkipOnLayout(e))
            {
                base.OnLayout(e);
                return;
            }

            m_blDpiInit = true;
            ItemHeight = DpiAware.ScaleY(ItemHeight, this, 254);
            base.OnLayout(e);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            if (DriverFormBase.TransparentPanel.IsPanelEnabled(TopLevelControl as Form) )
            {
                m_blDeny = true;
            }

            m_blMouseIsDown = true;
            base.OnMouseDown(e);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            // Mouse-up always clears the deny flag, ending the refusal begun in OnMouseDown.
            m_blMouseIsDown = false;
            m_blDeny = false;
            base.OnMouseUp(e);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            m_blKeyIsDown = true;
            base.OnKeyDown(e);
        }

        protected override void OnKeyUp(KeyEventArgs e)
        {
            m_blKeyIsDown = false;
            base.OnKeyUp(e);
        }

        private bool m_blMouseIsDown = false;
        private bool m_blKeyIsDown = false;
        private bool m_blDeny = false;
        private bool m_blRtl = false;
        private bool m_blDpiInit = false;
    }

    /// <summary>
    /// Tool strip whose Font is passed through OsCfg.OverrideFont, which gives its driver buttons a
    /// reference back to itself and scales image size once for DPI.
    /// </summary>
    [ComVisible(true)]
    public class DriverToolStrip : ToolStrip
    {
        public override Font Font
        {
            get
            {
                // Only the getter transforms the font; the setter stores the value as given, so
                // reading Font may return something other than what was set.
                return OsCfg.OverrideFont(base.Font);
            }
            set
            {
                base.Font = value;
            }
        }

        protected override void OnItemAdded(ToolStripItemEventArgs e)
        {
            if (e != null && e.Item != null)
            {
                // Exact type comparison, so subclasses of the two button types do not get the
                // parent reference.
                if (e.Item.GetType() == typeof(DriverToolStripButton))
                    ((DriverToolStripButton)e.Item).m_controlParent = this;
                else if (e.Item.GetType() == typeof(DriverToolStripDropDownButton))
                    ((DriverToolStripDropDownButton)e.Item).m_controlParent = this;
            }
            base.OnItemAdded(e);
        }

        protected override void OnLayout(LayoutEventArgs e)
        {
            if (m_blDpiInit || DesignMode || DpiAware.SkipOnLayout(e))
            {
                base.OnLayout(e);
                return;
            }

            // Same one-time DPI pattern as the tree view, applied to ImageScalingSize.
            m_blDpiInit = true;
            ImageScalingSize = DpiAware.Scale(ImageScalingSize, this);
            base.OnLayout(e);
        }

        bool m_blDpiInit = false;
    }

    /// <summary>
    /// Tab control that shows and hides pages while keeping their order, blocks switching away from
    /// tabs other than the first while the form is locked, and tells top-tab panels which page is
    /// selected.
    /// </summary>
    [ComVisible(true)]
    public class DriverTabControl : TabControl, IDriverRtl
    {
        /// <summary>
        ///  If showing/hiding tabs, this is the first call
        /// </summary>
        public void TabShowBegin(bool a_blForce)
        {
            // A second Begin without End is logged and ignored, keeping the first call's force
            // mode and insert position.
            if (m_blStarted)
            {
                OsLog.WriteMessage("AddTabStart was already called");
                return;
            }
            m_blForce = a_blForce;
            m_iInsertIndex = 0;
            m_blStarted = true;
        }

        /// <summary>
        /// Decide to show/hide a page from this tab control
        /// </summary>
        /// <param name="a_drivertabpage"></param>
        /// <param name="a_blShow"></param>
        /// <remarks>
        ///  This is an optimized place where we attempt to keep tabcontral updates to a minimum.  This 
        ///  also does some work to ensure the ordering of the tabs.
        /// </remarks>
        public void TabShowRun(DriverTabPage a_drivertabpage, bool a_blShow)
        {
            if (!m_blStarted)
            {
                OsLog.WriteMessage("AddTabStart not called");
                return;
            }
            // Force mode ignores a_blShow: missing pages are appended at the end, and none are
            // removed or reordered.
            if (m_blForce)
            {
                if (!this.TabPages.Contains(a_drivertabpage))
                {
                    this.TabPages.Add(a_drivertabpage);
                }
                return;
            }
            if (a_blShow)
            {
                // Shown pages fill positions 0, 1, 2 in call order. Example: tabs [B,A];
                // Run(A,true) moves A to 0, giving [A,B]; Run(B,true) finds B at 1 and leaves it;
                // Run(C,false) removes C if present. A page already in place is not touched.
                if (!this.TabPages.Contains(a_drivertabpage))
                {
                    this.TabPages.Insert(m_iInsertIndex, a_drivertabpage);
                }
                else if (this.TabPages.IndexOf(a_drivertabpage) != m_iInsertIndex)
                {
                    this.TabPages.Remove(a_drivertabpage);
                    this.TabPages.Insert(m_iInsertIndex, a_drivertabpage);
                }
                m_iInsertIndex++;
                return;
            }
            if (this.TabPages.Contains(a_drivertabpage))
            {
                this.TabPages.Remove(a_drivertabpage);
            }
        }

        /// <summary>
        ///  End the process of showing/hiding pages
        /// </summary>
        public void TabShowEnd()
        {
            // Only ends the sequence; pages never passed to TabShowRun stay in the control.
            m_blStarted = false;
        }

        public void PageAdd(DriverTabPage dtp)
        {
            if (TabPages.Contains(dtp))
                return;
            // With a remembered order, the page goes in after the remembered pages that come
            // before it and are present in that order. Example: remembered [A,B,C], tabs [A,C],
            // adding B: A matches TabPages[0] so index becomes 1, then B is found and inserted at
            // 1, giving [A,B,C].
            if (m_listControls != null)
            {
                int index = 0;
                for (int i = 0; i < m_listControls.Count; i++)
                {
                    if (m_listControls[i] == dtp.Name)
                    {
                        TabPages.Insert(index, dtp);
                        return;
                    }
                    else
                    {
                        if (TabPages.Count > index)
                        {
                            if (TabPages[index].Name == m_listControls[i])
                                index++;
                        }
                    }
                }
            }
            // A page whose name is not remembered, or added before any order exists, is appended
            // and its name stored so later removes and adds keep its place.
            TabPages.Add(dtp);
            if (m_listControls == null)
                m_listControls = new List<string>();
            m_listControls.Add(dtp.Name);
        }

        public void PageRemove(DriverTabPage dtp)
        {
            if (!TabPages.Contains(dtp))
                return;
            // We keep the order for future use...
            TabPages.Remove(dtp);
        }

        /// <summary>
        ///  Deselecting an event on the driver forms can change at any time.  Design
        ///  driverforms to read the values from a driver each command and we may respond
        ///  to selected events after this code is written.
        /// </summary>
        protected override void OnDeselecting(TabControlCancelEventArgs e)
        {
            // TabPageIndex is the page being left, so leaving the first tab is always allowed,
            // while leaving any other is cancelled while the panel is enabled.
            if (e != null && e.TabPageIndex > 0 && DriverFormBase.TransparentPanel.IsPanelEnabled(TopLevelControl as Form) )  // Allow deselect (tab switching) while doing pullscan?
            {
                e.Cancel = true;
            }
            base.OnDeselecting(e);
        }
        /// <summary>
        ///  If the user selects another tab page, then the TabPanelTopTabPage needs
        ///  to adjust be thinks it's selected state.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnSelected(TabControlEventArgs e)
        {
            base.OnSelected(e);
            // Every selection change tells the top-tab panels whether their page is now selected.
            PositionTabs();
        }

        protected override void OnLayout(LayoutEventArgs levent)
        {
            base.OnLayout(levent);
            if (this.DesignMode)
                return;

            // The first non-design layout positions the panels. If no order is stored yet and some
            // DriverTabPage has a non-empty SettingName, it records all page names in their
            // current order for PageAdd.
            if (m_blInit)
                return;
            m_blInit = true;
            PositionTabs();
            if (m_listControls != null)
                return;
            // If a page has a setting name, we need to remember
            // the order of all the pages.
            bool blRemoveAllControls = false;
            for (int i = 0; i < TabPages.Count; i++)
            {
                DriverTabPage page = TabPages[i] as DriverTabPage;
                if (page != null && string.IsNullOrEmpty(page.SettingName) == false)
                {
                    blRemoveAllControls = true;
                    break;
                }
            }
            if (!blRemoveAllControls)
                return;
            m_listControls = new List<string>();
            for (int i = 0; i < TabPages.Count; i++)
            {
                m_listControls.Add(TabPages[i].Name);
            }
        }

        private void PositionTabs()
        {
            // Only direct children of each page are checked.
            foreach (TabPage tp in TabPages)
            {
                foreach (Control c in tp.Controls)
                {
                    DriverPanelTopTabPage dphtp = c as DriverPanelTopTabPage;
                    if (dphtp != null)
                    {
                        dphtp.PositionPanel(tp == SelectedTab);
                    }
                }
            }
        }
       
        private bool m_blInit = false;
        private bool m_blForce = false;
        private int m_iInsertIndex = 0;
        private bool m_blStarted = false;
        
        private bool m_blRtl = false;
        public bool IsRtl
        {
            set
            {
                if (value != m_blRtl)
                {
                    m_blRtl = value;
                    RightToLeftLayout = value;
                    RightToLeft = (value?RightToLeft.Yes:RightToLeft.No);
                    // Only pages that are not DriverTabPage are mirrored here.
                    foreach (TabPage tp in TabPages)
                    {
                        if (tp as DriverTabPage == null)
                            RtlHelper.FlipControl(tp,true);
                    }
                }
            }
            get
            {
                return m_blRtl;
            }
        }

        // We keep the order of this collection in m_listcontrols so we can re-use it later
        private List<String> m_listControls = null;
    }

    // This class will be the main panel in a tab control where the tabs are
    // on the top left of the form.  If we're not on a mac, we simply make this
    // class behave much like a standard panel.  If we are on a mac, we detect
    // if it is currently shown, and if it is not, we move it off the screen
    // to avoid a lot of odd issues with activex controls.
    [ComVisible(true)]
    public class DriverPanelTopTabPage : Panel, IDriverRtl
    {
        public DriverPanelTopTabPage()
            : base()
        {
        }

        // This function only has an effect when we are on mac.  The big
        // problem on mac is that activex controls do not move nicely through the z order in winforms
        // when it comes to tab controls, so we have to special case this here...
        public void PositionPanel(bool blSelected)
        {
            // On Windows and Linux only the flag is stored; UpdatePanel moves nothing there.
            m_blSelected = blSelected;
            UpdatePanel();
        }

        // Override visible to keep track of visibility
        public new bool Visible
        {
            get
            {
                return base.Visible;
            }
            // Hides the base property with new, so only assignments made through this type update
            // m_blVisible and reposition the panel.
            set
            {
                base.Visible = value;
                if (value != m_blVisible)
                {
                    m_blVisible = value;
                    UpdatePanel();
                }
            }
        }

        protected override void OnLayout(LayoutEventArgs levent)
        {
            base.OnLayout(levent);
            UpdatePanel();
        }

        private void UpdatePanel()
        {
            // Windows and Linux leave the panel where it is; any other OS that is not macOS is
            // logged and also left alone.
            if (OsCfg.IsWindows() || OsCfg.IsLinux())
                return;
            if (OsCfg.IsMacOsX() == false)
            {
                OsLog.WriteMessage("Unsupported OS...");
                return;
            }

            // The location at the first update becomes the shown position; later moves are not
            // picked up.
            if (m_blInit == false)
            {
                m_pointLocationOriginal = Location;
                SetScreenInfo();
                m_blInit = true;
            }
            int iX, iY;
            // Shown only when selected and visible; otherwise moved to the negative total screen
            // size, off every screen. m_blSelected starts false, so on macOS the panel starts off
            // screen until PositionPanel(true).
            if (m_blSelected && m_blVisible)
            {
                iX = m_pointLocationOriginal.X;
                iY = m_pointLocationOriginal.Y;
            }
            else
            {
                iX = -ms_iScreenWidth;
                iY = -ms_iScreenHeight;
            }
            // Location is written only when it differs, since OnLayout calls this on every layout.
            if (Location.X != iX ||
                Location.Y != iY)
            {
                Location = new Point(iX, iY);
            }
        }

        static private void SetScreenInfo()
        {
            // Computed once and shared by every panel; it sums the working areas of all screens.
            // Example: two 1920x1040 areas give 3840 and 2080, so hidden panels go to
            // (-3840,-2080).
            if (ms_iScreenWidth > 0)
                return;
            ms_iScreenWidth = 0;
            ms_iScreenHeight = 0;
            for (int i = 0; i < Screen.AllScreens.Length; i++)
            {
                ms_iScreenWidth += Screen.AllScreens[i].WorkingArea.Width;
                ms_iScreenHeight += Screen.AllScreens[i].WorkingArea.Height;
            }
        }

        private Point m_pointLocationOriginal = new Point(0, 0);
        private bool m_blVisible = true;
        private static int ms_iScreenWidth = -1;
        private static int ms_iScreenHeight = -1;

        private bool m_blSelected = false;
        private bool m_blInit = false;

        private bool m_blRtl = false;

        public bool IsRtl
        {
            set
            {
                if (value != m_blRtl)
                {
                    m_blRtl = value;
                    // Runs only on a real change of the flag.
                    RtlHelper.FlipControl(this, true);
                }
            }
            get
            {
                return m_blRtl;
            }
        }
    }
}
