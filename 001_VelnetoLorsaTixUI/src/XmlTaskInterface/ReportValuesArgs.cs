/*
 * Builds a list of ValueItem entries from a flat argument sequence in which each "id" opens a new
 * entry and the following "value", "text" and "enum" arguments fill it. An entry is added whenever
 * its id is set, so its value, text and enumeration list may each be null. The optional-list
 * constructor lets callers supply ready-made items instead of parsing. ParseEnum turns the nested
 * children of an "enum" argument into a list of strings.
 */
using Velneto.LorsaTix.OS.Logging;
using static Velneto.LorsaTix.OS.Xml.OsXmlTask;

using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Velneto.LorsaTix.UI.XmlTaskInterface
{
    /// <summary>
    /// Class containing reportvalues Arguments
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    public class ReportValuesArgs
    {
        List<ValueItem> m_listValueItems;

        public ReportValuesArgs(List<Argument> a_listArgs)
        {
            Parse(a_listArgs);
        }

        /// <summary>
        /// Parsing an empty list only sets up an empty ValueItems. A supplied list then replaces it
        /// as the same instance, so later changes the caller makes to that list show up here.
        /// </summary>
        public ReportValuesArgs(List<ValueItem> a_listvalueitems = null)
        {
            Parse(new List<Argument>());

            if (a_listvalueitems != null)
            {
                ValueItems = a_listvalueitems;
            }
        }

        public List<ValueItem> ValueItems
        {
            get
            {
                return m_listValueItems;
            }
            set
            {
                m_listValueItems = value;
            }
        }

        private void Parse(List<Argument> a_listArgs)
        {
            // These hold the fields of the entry being read. They are flushed into ValueItems on
            // the next "id" and once after the loop.
            string strId = null;
            string strValue = null;
            string strText = null;
            List<string> listEnum = null;

            ValueItems = new List<ValueItem>();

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
                    continue;
                }

                switch (arg.Name)
                {
                    case "id":
                        if (strId != null)
                        {
                            // Example: id=A, value=1, enum{value=x, value=y}, id=B adds entry A
                            // with value "1", no text and enum [x, y] when B arrives. B is added
                            // after the loop.
                            ValueItems.Add(new ValueItem(strId, strValue, strText, listEnum));
                        }

                        // Resetting before taking the new id discards any fields that came before
                        // the first id, and keeps one entry's fields out of the next.
                        strValue = null;
                        strText = null;
                        listEnum = null;

                        strId = arg.Value;
                        break;
                    case "value":
                        strValue = arg.Value;
                        break;
                    case "text":
                        strText = arg.Value;
                        break;
                    case "enum":
                        // The "enum" argument must itself have a non-null Value to get here,
                        // because value-less arguments are skipped above. A second "enum" for the
                        // same id replaces the first list.
                        listEnum = ParseEnum(arg.Arguments);
                        break;
                    default:
                        OsLog.WriteDebugMessage("Unexpected argument: " + arg.Name);
                        break;
                }
            }

            if (strId != null)
            {
                ValueItems.Add(new ValueItem(strId, strValue, strText, listEnum));
            }
        }

        /// <summary>
        /// Collects the nested "value" children in order. It returns null rather than an empty list
        /// when the input is null or holds no "value" children.
        /// </summary>
        private List<string> ParseEnum(List<Argument> a_listArgs)
        {
            List<string> listEnum = null;

            if (a_listArgs == null)
            {
                return null;
            }

            foreach (Argument arg in a_listArgs)
            {
                if (arg.Value == null)
                {
                    OsLog.WriteMessage("Missing argument value: " + (arg.Name == null ? "null" : arg.Name));
                    // Here a missing value stops the whole scan instead of skipping one child.
                    // Values after it are lost, while those already read are kept.
                    break;
                }

                switch (arg.Name)
                {
                    case "value":
                        if (listEnum == null)
                        {
                            listEnum = new List<string>();
                        }

                        listEnum.Add(arg.Value);
                        break;
                    default:
                        OsLog.WriteDebugMessage("Unexpected argument: " + (arg.Name == null ? "null" : arg.Name));
                        break;
                }
            }

            return listEnum;
        }
    }
}
