using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Velneto.LorsaTix.UI.XmlTaskInterface;

namespace Velneto.LorsaTix.UI.DriverForms
{
    /// <summary>
    /// A control whose access follows one driver setting.
    /// </summary>
    [ComVisible(true)]
    public interface IDriverControl
    {
        string SettingName { get; }
        string Access { get; set; }
    }

    /// <summary>
    /// A control that shows the value of its setting.
    /// </summary>
    [ComVisible(true)]
    public interface IDriverControlValue : IDriverControl
    {
        bool SetValue(ValueItem a_valueitem);
    }

    /// <summary>
    /// A control that takes its options from an enum report.
    /// </summary>
    [ComVisible(true)]
    public interface IDriverControlEnum : IDriverControl
    {
        void Init(EnumItem a_enumitem);
    }

    /// <summary>
    /// A control that takes its limits from a range report and shows the value within them.
    /// </summary>
    [ComVisible(true)]
    public interface IDriverControlRange : IDriverControlValue
    {
        void Init(RangeItem a_rangeitem);
    }

    /// <summary>
    /// A control that shows the driver's text for its label id.
    /// </summary>
    [ComVisible(true)]
    public interface IDriverControlLabel
    {
        string LabelName { get; }
        void SetLabel(LabelItem a_labelitem);
    }

    /// <summary>
    /// A control that takes every label whose id starts with LabelName and an underscore.
    /// </summary>
    [ComVisible(true)]
    public interface IDriverControlLabelRange
    {
        string LabelName { get; }
        void SetLabel(LabelItem a_labelitem);
    }

    /// <summary>
    /// A control or tool-strip item whose tool tip is the driver's text for ToolTipName.
    /// </summary>
    [ComVisible(true)]
    public interface IDriverControlToolTip
    {
        string ToolTipName { get; }
    }

    /// <summary>
    /// A control that follows several settings at once.
    /// </summary>
    [ComVisible(true)]
    public interface IDriverControlMultiple
    {
        ArrayList SettingNames { get; }
        void SetAccess(AccessItem a_accessitem);
    }

    [ComVisible(true)]
    public interface IDriverControlMultipleEnum : IDriverControlMultiple
    {
        void Init(EnumItem a_enumitem);
    }

    [ComVisible(true)]
    public interface IDriverControlMultipleRange : IDriverControlMultiple
    {
        void Init(RangeItem a_rangeitem);
    }

    [ComVisible(true)]
    public interface IDriverControlMultipleValue : IDriverControlMultiple
    {
        void SetValue(ValueItem a_valueitem);
    }

    /// <summary>
    /// A control that shows the scan windows the driver reports.
    /// </summary>
    [ComVisible(true)]
    public interface IDriverControlWindows
    {
        void Init(string a_strSettingName, List<Window> a_listWindows);
    }

    /// <summary>
    /// Raised by a setting control with the value the user picked.
    /// </summary>
    [ComVisible(true)]
    public delegate void SettingChangedEventHandler(object sender, SettingChangedEventArgs e);
}
