/*
 * Holds one EnumItem, which is an id with an access value, a current value and a list of
 * value/text options, parsed from named arguments, and maps option values back to their text.
 * Options arrive either as flat "value"/"text" pairs, which Parse pairs up, or as nested
 * "enumitemlist" and "enumitem" arguments, which ParseEnumItemList and ParseEnumItem read. Both
 * paths add to the same Options list and set HasSettings. Every constructor runs Parse, so
 * EnumItem is set even for a null list. The static helpers copy lists of these objects and look up
 * option text by position or by id, returning "???" when nothing matches.
 */
using System;
using System.Collections.Generic;
using Velneto.LorsaTix.OS.Logging;
using static Velneto.LorsaTix.OS.Xml.OsXmlTask;

namespace Velneto.LorsaTix.UI.XmlTaskInterface
{
    [System.Runtime.InteropServices.ComVisible(true)]
    public class ReportEnumArgs
    {
        private EnumItem m_enumitem;

        public ReportEnumArgs(List<Argument> a_listArgs)
        {
            // A null list is logged here because Parse returns silently for null, and the other
            // two constructors also pass null to it.
            if (a_listArgs == null)
            {
                OsLog.WriteMessage("Null argument: a_listArgs");
            }
            Parse(a_listArgs);
        }

        public ReportEnumArgs()
        {
            Parse(null);
        }

        /// <summary>
        /// this() runs first, so the new object has an empty EnumItem even when the source is null;
        /// otherwise that EnumItem is replaced by one built from the source's.
        /// </summary>
        public ReportEnumArgs(ReportEnumArgs a_reportenumargs) : this()
        {
            if (a_reportenumargs == null)
            {
                return;
            }

            this.EnumItem = new EnumItem(a_reportenumargs.EnumItem);

            return;
        }

        /// <summary>
        /// This is a linear search of Options: the first option whose Value equals a_strValue wins,
        /// and a null Options list or no match gives "???".
        /// </summary>
        public string Text(string a_strValue)
        {
            if (this.EnumItem.Options != null)
            {
                foreach (ValueItem valueitem in this.EnumItem.Options)
                {
                    if (valueitem.Value == a_strValue)
                    {
                        return valueitem.Text;
                    }
                }
            }
            return "???";
        }
        /// <summary>
        /// Returns a new list holding copies of every current item followed by copies of every
        /// appended item. It returns null rather than an empty list when both inputs are null or
        /// empty.
        /// </summary>
        static public List<ReportEnumArgs> MergeList(List<ReportEnumArgs> a_listCurrent, List<ReportEnumArgs> a_listAppend, string a_strIdPrefix = "")
        {
            List<ReportEnumArgs> list = null;
            // Example: the prefix "scan" becomes "scan_", so an appended id "mode" turns into
            // "scan_mode". A null or empty prefix adds nothing, not even the underscore.
            string strIdPrefix = (string.IsNullOrEmpty(a_strIdPrefix)) ? "" : a_strIdPrefix + "_";
            ReportEnumArgs newreportenumargs;

            if (a_listCurrent != null)
            {
                foreach (ReportEnumArgs reportenumargs in a_listCurrent)
                {
                    newreportenumargs = new ReportEnumArgs(reportenumargs);
                    if (list == null)
                    {
                        list = new List<ReportEnumArgs>();
                    }
                    list.Add(newreportenumargs);
                }
            }

            if (a_listAppend != null)
            {
                foreach (ReportEnumArgs reportenumargs in a_listAppend)
                {
                    newreportenumargs = new ReportEnumArgs(reportenumargs);
                    // Only appended items get the prefix. It is set on the copy's newly built
                    // EnumItem, so the items in a_listAppend keep their ids.
                    newreportenumargs.EnumItem.Id = strIdPrefix + newreportenumargs.EnumItem.Id;
                   if (list == null)
                    {
                        list = new List<ReportEnumArgs>();
                    }
                    list.Add(newreportenumargs);
                }
            }

            return list;
        }

        static public string TextFromList(List<ReportEnumArgs> a_list, int a_iIndex, string a_strValue)
        {
            // A null list or an index outside 0..Count-1 gives "???" instead of an exception.
            if (a_list != null && a_iIndex >= 0 && a_iIndex < a_list.Count)
            {
                return a_list[a_iIndex].Text(a_strValue);
            }
            return "???";
        }

        static public string TextFromList(List<ReportEnumArgs> a_list, string a_strId, string a_strValue)
        {
            if (a_list != null)
            {
                // The first item with a matching id is used, so later items with the same id are
                // never consulted.
                foreach (ReportEnumArgs reportenumargs in a_list)
                {
                    if (reportenumargs.EnumItem.Id == a_strId)
                    {
                        return reportenumargs.Text(a_strValue);
                    }
                }
            }
            return "???";
        }

        public EnumItem EnumItem
        {
            get { return m_enumitem; }
            set { m_enumitem = value; }
        }

        private void Parse(List<Argument> a_listArgs)
        {
            string strValue = null;
            string strText = null;

            // A fresh EnumItem is made before the null check, so every constructor leaves one in
            // place.
            this.EnumItem = new EnumItem(null, null);

            if (a_listArgs == null)
            {
                return;
            }

            foreach (Argument arg in a_listArgs)
            {
                if (arg.Value == null)
                {
                    OsLog.WriteMessage("Missing argument value: " + (arg.Name == null ? "null" : arg.Name));
                    continue;
                }

                switch (arg.Name)
                {
                    case "id":
                        this.EnumItem.Id = arg.Value;
                        break;

                    case "access":
                        this.EnumItem.Access = arg.Value;
                        break;

                    case "valuecurrent":
                        this.EnumItem.ValueCurrent = arg.Value;
                        break;

                    case "enumitemlist":
                        // Options is created and HasSettings is set as soon as an enumitemlist
                        // appears, even if it contains no usable items.
                        if (this.EnumItem.Options == null)
                        {
                            this.EnumItem.Options = new List<ValueItem>();
                            this.EnumItem.HasSettings = true;
                        }
                        if (arg.Arguments != null)
                        {
                            ParseEnumItemList(arg.Arguments);
                        }
                        else
                        {
                            OsLog.WriteDebugMessage("No enumitemlist subarguments");
                        }
                        break;

                    // A "value" closes the previous pair before starting its own, so each text
                    // must follow its value. Example: id=res, value=1, text=Low, value=2,
                    // text=High adds (1, Low) when value=2 arrives, and (2, High) after the loop.
                    // Pairs are added only once an id has been read, and a text seen before any
                    // value is discarded.
                    case "value":
                        if (this.EnumItem.Id != null && strValue != null && strText != null)
                        {
                            if (this.EnumItem.Options == null)
                            {
                                this.EnumItem.Options = new List<ValueItem>();
                            }
                            this.EnumItem.Options.Add(new ValueItem(this.EnumItem.Id, strValue, strText));
                            this.EnumItem.HasSettings = true;
                        }
                        strText = null;
                        strValue = arg.Value;
                        break;

                    case "text":
                        strText = arg.Value;
                        break;

                    default:
                        OsLog.WriteDebugMessage("Unexpected argument: " + (arg.Name == null ? "null" : arg.Name));
                        break;
                }
            }
            if (this.EnumItem.Id != null && strValue != null && strText != null)
            {
                if (this.EnumItem.Options == null)
                {
                    this.EnumItem.Options = new List<ValueItem>();
                }
                this.EnumItem.Options.Add(new ValueItem(this.EnumItem.Id, strValue, strText));
                this.EnumItem.HasSettings = true;
            }
        }

        /// <summary>
        /// Only "enumitem" children are read. Unlike in Parse, a child with a null value ends the
        /// loop, so the children after it are not read.
        /// </summary>
        private void ParseEnumItemList(List<Argument> a_listArgs)
        {
            if (a_listArgs == null)
            {
                OsLog.WriteMessage("no items in the list");
                return;
            }

            foreach (Argument arg in a_listArgs)
            {
                if (arg.Value == null)
                {
                    OsLog.WriteMessage("Missing argument value: " + (arg.Name == null ? "null" : arg.Name));
                    break;
                }
                switch (arg.Name)
                {
                    case "enumitem":
                        ParseEnumItem(arg.Arguments);
                        break;

                    default:
                        OsLog.WriteDebugMessage("Unexpected argument: " + (arg.Name == null ? "null" : arg.Name));
                        break;
                }
            }
        }

        /// <summary>
        /// Options built here take the id read so far, so an id placed after enumitemlist in the
        /// argument list does not reach them.
        /// </summary>
        private void ParseEnumItem(List<Argument> a_listArgs)
        {
            string strValue = null;
            string strText = null;

            if (a_listArgs == null)
            {
                OsLog.WriteMessage("Null argument: a_listArgs");
                return;
            }

            foreach (Argument arg in a_listArgs)
            {
                if (arg.Value == null)
                {
                    OsLog.WriteMessage("Missing argument value: " + (arg.Name == null ? "null" : arg.Name));
                    break;
                }
                switch (arg.Name)
                {
                    case "value":
                        strValue = arg.Value;
                        break;

                    case "text":
                        strText = arg.Value;
                        break;

                    default:
                        OsLog.WriteDebugMessage("Unexpected argument: " + (arg.Name == null ? "null" : arg.Name));
                        break;
                }
            }
            // An empty text is accepted but an empty value is not: value="" with text="None" is
            // logged and skipped.
            if (string.IsNullOrEmpty(strValue) || strText == null)
            {
                OsLog.WriteMessage("Missing enum value or text: <" + (strValue == null ? "null" : strValue) + "> <" + (strText == null ? "null" : strText) + ">");
                return;
            }
            if (this.EnumItem.Options == null)
            {
                this.EnumItem.Options = new List<ValueItem>();
            }
            this.EnumItem.Options.Add(new ValueItem(this.EnumItem.Id, strValue, strText));
            this.EnumItem.HasSettings = true;
        }
    }

}
