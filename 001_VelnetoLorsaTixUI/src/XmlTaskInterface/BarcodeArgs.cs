using System;
using System.Collections.Generic;
using Velneto.LorsaTix.OS.Logging;
using Velneto.LorsaTix.OS.Xml;

namespace Velneto.LorsaTix.UI.XmlTaskInterface
{
    /// <summary>
    /// The "barcode" element of a sort barcode rule: where and how the barcode is searched for.
    /// It carries the search mode (the orientation) and the search area (a region), each as a
    /// plain value or as a report with its choices, like RegionArgs.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    public class BarcodeArgs
    {
        /// <summary>
        /// Style specifiers for SearchText
        /// </summary>
        public enum SearchTextStyle
        {
            Normal, // the search area as RegionArgs.Text shows it
        }

        public BarcodeArgs(List<OsXmlTask.Argument> a_listArgs)
        {
            if (a_listArgs == null)
            {
                OsLog.WriteMessage("Null argument: a_listArgs");
            }
            Parse(a_listArgs);
        }

        public List<ReportEnumArgs> ReportEnums { get; set; }
        public List<ReportRangeArgs> ReportRanges { get; set; }
        public List<ReportStringArgs> ReportStrings { get; set; }

        /// <summary>
        /// Search mode (orientation), e.g. "horizontal", "vertical", "any"
        /// </summary>
        public string SearchMode { get; set; }

        /// <summary>
        /// Search area, or null for the whole page
        /// </summary>
        public RegionArgs SearchArea { get; set; }

        /// <summary>
        /// Returns the localized display text for the SearchMode value
        /// </summary>
        public string SearchModeText()
        {
            return ReportEnumArgs.TextFromList(ReportEnums, m_iSearchMode, SearchMode);
        }

        /// <summary>
        /// Returns the display text of the search area, "???" when there is none
        /// </summary>
        public string SearchText(SearchTextStyle a_style)
        {
            if (a_style != SearchTextStyle.Normal)
            {
                OsLog.WriteMessage("Unsupported style: " + a_style.ToString());
                return "";
            }
            return (SearchArea == null) ? "???" : SearchArea.Text(RegionArgs.TextStyle.Normal);
        }

        private void Parse(List<OsXmlTask.Argument> a_listArgs)
        {
            ReportEnums = null;
            ReportRanges = null;
            ReportStrings = null;
            SearchMode = null;
            SearchArea = null;
            m_iSearchMode = -1;
            if (a_listArgs == null)
            {
                return;
            }
            int iEnum = 0;
            foreach (OsXmlTask.Argument oArg in a_listArgs)
            {
                OsXmlTask.Argument arg = oArg;
                if (arg.Value == null)
                {
                    OsLog.WriteMessage("Missing argument value: " + (arg.Name == null ? "null" : arg.Name));
                    continue;
                }
                switch (arg.Name)
                {
                    case "reportenum":
                        ReportEnumArgs enumArg = new ReportEnumArgs(arg.Arguments);
                        if (ReportEnums == null)
                        {
                            ReportEnums = new List<ReportEnumArgs>();
                        }
                        ReportEnums.Add(enumArg);
                        if (enumArg.EnumItem.Id == "barcodesearchmode")
                        {
                            m_iSearchMode = iEnum;
                        }
                        ++iEnum;
                        if (enumArg.EnumItem.ValueCurrent == null)
                        {
                            continue;
                        }
                        arg = new OsXmlTask.Argument(enumArg.EnumItem.Id, enumArg.EnumItem.ValueCurrent, false);
                        break;

                    case "reportrange":
                        ReportRangeArgs rangeArg = new ReportRangeArgs(arg.Arguments);
                        if (ReportRanges == null)
                        {
                            ReportRanges = new List<ReportRangeArgs>();
                        }
                        ReportRanges.Add(rangeArg);
                        continue;

                    case "reportstring":
                        ReportStringArgs stringArg = new ReportStringArgs(arg.Arguments);
                        if (ReportStrings == null)
                        {
                            ReportStrings = new List<ReportStringArgs>();
                        }
                        ReportStrings.Add(stringArg);
                        continue;
                }

                switch (arg.Name)
                {
                    case "barcodesearchmode":
                        SearchMode = arg.Value;
                        break;

                    case "region":
                        SearchArea = new RegionArgs(arg.Arguments);
                        break;

                    case "reportenum":
                        break;

                    default:
                        OsLog.WriteDebugMessage("Unexpected argument: " + (arg.Name == null ? "null" : arg.Name));
                        break;
                }
            }
        }

        /// <summary>
        /// The index of the SearchMode enumeration in the ReportEnums List
        /// </summary>
        private int m_iSearchMode = -1;
    }
}
