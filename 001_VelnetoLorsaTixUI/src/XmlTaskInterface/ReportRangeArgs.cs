/*
 * Holds one range description, made of an id, an access value, a current value and min, max and
 * step bounds, parsed from task arguments into a RangeItem. Parse always starts from a RangeItem
 * with a null id, the full Int64 span and a step of 1, then overlays the arguments. Bounds may
 * arrive at the top level or inside a nested range argument, and both paths set HasSettings.
 * MergeList builds combined lists of copies and prefixes the ids of the appended entries.
 */
using System;
using System.Collections.Generic;
using Velneto.LorsaTix.OS.Xml;
using Velneto.LorsaTix.OS.Logging;
using System.Runtime.InteropServices;



namespace Velneto.LorsaTix.UI.XmlTaskInterface
{
    [ComVisible(true)]
    public class ReportRangeArgs
    {
        private RangeItem m_rangeitem;

        /// <summary>
        /// A null list is logged here, because Parse stays silent on null so that the parameterless
        /// constructor can reuse it.
        /// </summary>
        public ReportRangeArgs(List<OsXmlTask.Argument> a_listArgs)
        {
            if (a_listArgs == null)
            {
                OsLog.WriteMessage("Null argument: a_listArgs");
            }
            Parse(a_listArgs);
            return;
        }

        public ReportRangeArgs()
        {
            Parse(null);    // initialize to this.RangeItem = new RangeItem(null, Int64.MinValue, Int64.MaxValue, 1);
            return;
        }

        /// <summary>
        /// The parameterless constructor runs first, so a null source gives the default item;
        /// otherwise the default is replaced by a RangeItem built from the source's item.
        /// </summary>
        public ReportRangeArgs(ReportRangeArgs a_reportrangeargs)
            : this()
        {
            if (a_reportrangeargs==null)
            {
                return;
            }

            this.RangeItem = new RangeItem(a_reportrangeargs.RangeItem);
        }



        /// <summary>
        /// Returns copies of the current entries unchanged, followed by copies of the appended
        /// entries with the prefix and an underscore added to their ids. With prefix "p", current
        /// ids [x] and appended ids [y], the result has ids [x, p_y]. An empty or null prefix adds
        /// nothing. The result is null, not empty, when both lists are null or empty.
        /// </summary>
        public static List<ReportRangeArgs> MergeList(List<ReportRangeArgs> a_listCurrent, List<ReportRangeArgs> a_listAppend, String a_strIdPrefix = "")
        {
            List<ReportRangeArgs> listMerged = null;
            String strIdPrefix = String.IsNullOrEmpty(a_strIdPrefix) ? "" : a_strIdPrefix + "_";
            ReportRangeArgs reportCopy;

            if (a_listCurrent != null)
            {
                foreach (ReportRangeArgs reportrangeargs in a_listCurrent)
                {
                    reportCopy = new ReportRangeArgs(reportrangeargs);
                    // The list is created only when the first copy is added, which is why empty
                    // inputs yield null.
                    if (listMerged == null)
                    {
                        listMerged = new List<ReportRangeArgs>();
                    }
                    listMerged.Add(reportCopy);
                }
            }

            if (a_listAppend != null)
            {
                foreach (ReportRangeArgs reportrangeargs in a_listAppend)
                {
                    reportCopy = new ReportRangeArgs(reportrangeargs);
                    // The new id is set on the copy only, so the caller's appended entries keep
                    // their ids. A null id becomes just the prefix, for example "p_".
                    reportCopy.RangeItem.Id = strIdPrefix + reportCopy.RangeItem.Id;
                    if (listMerged == null)
                    {
                        listMerged = new List<ReportRangeArgs>();
                    }
                    listMerged.Add(reportCopy);
                }
            }
            return listMerged;
        }





        public RangeItem RangeItem
        {
            get
            {
                return m_rangeitem;
            }
            set
            {
                m_rangeitem = value;
                return;
            }
        }





        private void Parse(List<OsXmlTask.Argument> a_listArgs)
        {
            string strName;
            string strValue;

            // The cast selects the RangeItem constructor that takes a string id.
            this.RangeItem = new RangeItem((string)null, Int64.MinValue, Int64.MaxValue, 1);

            // A null list returns silently, leaving the default item.
            if (a_listArgs == null)
            {
                return;
            }

            foreach (OsXmlTask.Argument argument in a_listArgs)
            {
                if (argument.Value == null)
                {
                    OsLog.WriteMessage("Missing argument value: " + (argument.Name == null ? "null" : argument.Name));
                    continue;
                }
                strName = argument.Name;
                strValue = argument.Value;

                switch (strName)
                {
                    case "id":
                        this.RangeItem.Id = strValue;
                        break;

                    case "access":
                        this.RangeItem.Access = strValue;
                        break;

                    case "valuecurrent":
                        this.RangeItem.ValueCurrent = strValue;
                        break;

                    case "range":
                        // Nested bounds go to the same RangeItem, so of a top-level and a nested
                        // rangemin, whichever comes later in argument order wins.
                        ParseRange(argument.Arguments);
                        break;

                    case "rangemin":
                        // Int64.Parse throws on non-numeric or out-of-range text, and the
                        // exception leaves the constructor. HasSettings records that at least one
                        // bound came from the arguments.
                        this.RangeItem.Min = Int64.Parse(strValue);
                        this.RangeItem.HasSettings = true;
                        break;

                    case "rangemax":
                        this.RangeItem.Max = Int64.Parse(strValue);
                        this.RangeItem.HasSettings = true;
                        break;

                    case "rangestep":
                        this.RangeItem.Step = Int64.Parse(strValue);
                        this.RangeItem.HasSettings = true;
                        break;

                    default:
                        OsLog.WriteDebugMessage("Unexpected argument: " + (argument.Name == null ? "null" : argument.Name));
                        break;
                }
            }
            return;
        }


        /// <summary>
        /// Applies the bound children of a range argument to the current RangeItem. It relies on
        /// Parse having created RangeItem first.
        /// </summary>
        private void ParseRange(List<OsXmlTask.Argument> a_listArgs)
        {
            string strName;
            string strValue;

            if (a_listArgs == null)
            {
                return;
            }

            foreach (OsXmlTask.Argument argument in a_listArgs)
            {
                // A nested child with a null value is skipped, as a null value at the top level
                // only skips that entry.
                if (argument.Value == null)
                {
                    OsLog.WriteMessage("Missing argument value: " + (argument.Name == null ? "null" : argument.Name));
                    continue;
                }
                strName = argument.Name;
                strValue = argument.Value;

                switch (strName)
                {
                    case "rangemin":
                        this.RangeItem.Min = Int64.Parse(strValue);
                        this.RangeItem.HasSettings = true;
                        break;

                    case "rangemax":
                        this.RangeItem.Max = Int64.Parse(strValue);
                        this.RangeItem.HasSettings = true;
                        break;

                    case "rangestep":
                        this.RangeItem.Step = Int64.Parse(strValue);
                        this.RangeItem.HasSettings = true;
                        break;

                    default:
                        OsLog.WriteDebugMessage("Unexpected argument: " + (argument.Name == null ? "null" : argument.Name));
                        break;
                }
            }
            return;
        }
    }
}
