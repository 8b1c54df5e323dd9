/*
 * Groups a flat sequence of "id", "value" and "text" arguments into ValueItem entries, where each
 * "id" starts a new group and closes the previous one. Parse holds the open group in three local
 * strings. It adds a ValueItem only when all three are set, both when the next "id" arrives and
 * once more after the loop for the last group.
 */
using Velneto.LorsaTix.OS.Logging;
using static Velneto.LorsaTix.OS.Xml.OsXmlTask;

using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Velneto.LorsaTix.UI.XmlTaskInterface
{
    /// <summary>
    /// Class containing ReportSimulationInquiry Arguments
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    public class ReportSimulationInquiryArgs
    {
        List<ValueItem> m_listValueItems;

        public ReportSimulationInquiryArgs(List<Argument> a_listArgs)
        {
            Parse(a_listArgs);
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
            // These hold the fields of the group being read and persist across loop iterations
            // until an "id" or the end of the list flushes them.
            string strId = null;
            string strValue = null;
            string strText = null;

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
                        // The previous group is added only if it is complete. For id=A, value=1,
                        // id=B, text=x, group A has no text and is dropped, and B is dropped at
                        // the end for lacking a value.
                        if (strId != null && strValue != null && strText != null)
                        {
                            ValueItems.Add(new ValueItem(strId, strValue, strText));
                        }

                        // These are cleared before the new id is taken. A value or text that
                        // arrives before the first id is therefore discarded, and no field carries
                        // over into the next group.
                        strValue = null;
                        strText = null;

                        strId = arg.Value;
                        break;
                    case "value":
                        strValue = arg.Value;
                        break;
                    case "text":
                        strText = arg.Value;
                        break;
                    default:
                        OsLog.WriteDebugMessage("Unexpected argument: " + arg.Name);
                        break;
                }
            }

            // This flushes the last group, which no later "id" closes, under the same
            // all-three-set rule.
            if (strId != null && strValue != null && strText != null)
            {
                ValueItems.Add(new ValueItem(strId, strValue, strText));
            }
        }
    }
}
