/*
 * Wraps one StringItem, which is filled either from incoming task arguments (id, access, current
 * value and maximum length) or from constructor parameters, or copied from another instance.
 * MergeList combines two lists into new copies. It prefixes the ids of the appended entries, while
 * the entries from the current list keep their ids unchanged.
 */
using Velneto.LorsaTix.OS.Logging;
using static Velneto.LorsaTix.OS.Xml.OsXmlTask;

using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Velneto.LorsaTix.UI.XmlTaskInterface
{
    /// <summary>
    /// Class containing ReportString Arguments
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    public class ReportStringArgs
    {
        StringItem m_stringitem = null;

        public ReportStringArgs(List<Argument> a_listArgs)
        {
            // With a null list this constructor returns before Parse, so StringItem stays null.
            // The other constructors always create a StringItem.
            if (a_listArgs == null)
            {
                OsLog.WriteMessage("Null argument: a_listArgs");
                return;
            }

            Parse(a_listArgs);
        }

        /// <summary>
        /// Parse(null) only creates an empty StringItem. Each parameter then overrides it only when
        /// given, and a length below zero, such as the default -1, leaves StringMaxLength as the
        /// StringItem had it.
        /// </summary>
        public ReportStringArgs(string a_strId = null, string a_strValue = null, long a_lMaxLength = -1)
        {
            Parse(null);

            if (a_strId != null)
            {
                StringItem.Id = a_strId;
            }
            
            if (a_strValue != null)
            {
                StringItem.ValueCurrent = a_strValue;
            }

            if (a_lMaxLength >= 0)
            {
                StringItem.StringMaxLength = a_lMaxLength;
            }
        }

        /// <summary>
        /// this() binds to the constructor whose parameters are all optional, so a null source
        /// still ends with an empty StringItem rather than null.
        /// </summary>
        public ReportStringArgs(ReportStringArgs a_reportstringargs)
            : this()
        {
            if (a_reportstringargs == null)
            {
                return;
            }

            // A new StringItem object is built from the source's. Setting properties on it
            // afterwards, such as the prefixed id in MergeList, does not change the source's
            // StringItem object.
            StringItem = new StringItem(a_reportstringargs.StringItem);
        }

        public static List<ReportStringArgs> MergeList(
            List<ReportStringArgs> a_listCurrent,
            List<ReportStringArgs> a_listAppend,
            string a_strIdPrefix = "")
        {
            List<ReportStringArgs> listReportstring = null;
            // The underscore is added only with a non-empty prefix: "cam" gives "cam_", while null
            // or "" gives no prefix at all.
            string strIdPrefix = string.IsNullOrEmpty(a_strIdPrefix) ? "" : a_strIdPrefix + "_";
            ReportStringArgs reportstringCopy;

            if (a_listCurrent != null)
            {
                foreach (ReportStringArgs reportstring in a_listCurrent)
                {
                    reportstringCopy = new ReportStringArgs(reportstring);

                    // The result list is created only when the first entry is added, so MergeList
                    // returns null, not an empty list, when both inputs are null or empty.
                    if (listReportstring == null)
                    {
                        listReportstring = new List<ReportStringArgs>();
                    }

                    listReportstring.Add(reportstringCopy);
                }
            }

            if (a_listAppend != null)
            {
                foreach (ReportStringArgs reportstring in a_listAppend)
                {
                    reportstringCopy = new ReportStringArgs(reportstring);
                    // Only appended entries are renamed: id "gain" with prefix "cam" becomes
                    // "cam_gain". A null id becomes just "cam_", because concatenating with null
                    // adds nothing.
                    reportstringCopy.StringItem.Id = strIdPrefix + reportstringCopy.StringItem.Id;

                    if (listReportstring == null)
                    {
                        listReportstring = new List<ReportStringArgs>();
                    }

                    listReportstring.Add(reportstringCopy);
                }
            }

            return listReportstring;
        }

        public StringItem StringItem
        {
            get
            {
                return m_stringitem;
            }
            set
            {
                m_stringitem = value;
            }
        }

        private void Parse(List<Argument> a_listArgs)
        {
            StringItem = new StringItem();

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
                        StringItem.Id = arg.Value;
                        break;
                    case "access":
                        StringItem.Access = arg.Value;
                        break;
                    case "valuecurrent":
                        StringItem.ValueCurrent = arg.Value;
                        break;
                    case "stringmaxlength":
                        // long.Parse throws on text that is not an integer, and the exception
                        // leaves the constructor. HasSettings is set only after a successful
                        // parse.
                        StringItem.StringMaxLength = long.Parse(arg.Value);
                        StringItem.HasSettings = true;
                        break;
                    default:
                        OsLog.WriteDebugMessage("Unexpected argument: " + (arg.Name == null ? "null" : arg.Name));
                        break;
                }
            }
        }
    }
}
