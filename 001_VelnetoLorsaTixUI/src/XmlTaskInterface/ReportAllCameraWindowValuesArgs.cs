/*
 * Turns a flat, ordered list of named arguments into ValueItem records, each built from an id,
 * value, text, camera type and window type. Parse runs once from the constructor and walks the
 * list a single time. It decides where one record ends by watching for a new "id", or for a repeat
 * of the first name seen after an id. Only groups that have all five fields become items.
 * Incomplete groups inside the list are logged, while an incomplete final group is dropped without
 * a log entry.
 */
using System.Collections.Generic;
using Velneto.LorsaTix.OS.Logging;
using static Velneto.LorsaTix.OS.Xml.OsXmlTask;

namespace Velneto.LorsaTix.UI.XmlTaskInterface
{
    [System.Runtime.InteropServices.ComVisible(true)]
    public class ReportAllCameraWindowValuesArgs
    {
        private List<ValueItem> m_listValueItems;

        public ReportAllCameraWindowValuesArgs(List<Argument> a_listArgs)
        {
            Parse(a_listArgs);
        }

        public List<ValueItem> ValueItems
        {
            get { return m_listValueItems; }
            set { m_listValueItems = value; }
        }

        private void Parse(List<Argument> a_listArgs)
        {
            string strId = null;
            string strValue = null;
            string strText = null;
            string strCameraType = null;
            string strWindowType = null;
            string strName = "_NOIDYET_";

            // The list is created before the null check, so a null argument list still leaves
            // ValueItems as an empty list rather than null.
            ValueItems = new List<ValueItem>();

            if (a_listArgs == null)
            {
                OsLog.WriteMessage("Null argument: a_listArgs");
                return;
            }

            foreach (Argument arg in a_listArgs)
            {
                // An argument with no value is skipped before the group test, so it neither sets a
                // field nor counts as a repeated name that closes a group.
                if (arg.Value == null)
                {
                    OsLog.WriteMessage("Missing argument value: " + (arg.Name == null ? "null" : arg.Name));
                    continue;
                }

                // strName holds the name of the first argument seen after an "id". When that same
                // name comes around again, the previous group is over, so it is emitted and its
                // fields are cleared; a new "id" ends it too. The "_NOIDYET_" start value keeps
                // anything from matching before the first id.
                if ((strName == arg.Name) || ((arg.Name == "id") && (strId != null) && (strName != null)))
                {
                    if (strId != null && strValue != null && strText != null && strCameraType != null && strWindowType != null)
                    {
                        ValueItems.Add(new ValueItem(strId, strValue, strText, strCameraType, strWindowType));
                    }
                    else
                    {
                        OsLog.WriteMessage("Missing one or more values for: " + (strId == null ? "???" : strId) + " (v:" + (strValue == null ? "null" : strValue) + " (t:" + (strText == null ? "null" : strText) + " (c:" + (strCameraType == null ? "null" : strCameraType) + " (w:" + (strWindowType == null ? "null" : strWindowType) + ")");
                    }
                    // strId is not cleared, so a group closed by a repeated name reuses it: id=A,
                    // value=1, text=t, cameratype=c, windowtype=w, value=2 adds item A, then
                    // starts collecting value 2 for another item under id A.
                    strValue = null;
                    strText = null;
                    strCameraType = null;
                    strWindowType = null;
                }
                if (strName == null)
                {
                    strName = arg.Name;
                }

                switch (arg.Name)
                {
                    case "id":
                        strId = arg.Value;
                        // Clearing strName lets the next argument's name become the marker that
                        // closes this group when it repeats. Values that arrived before the first
                        // id are not cleared here, so they join the first group.
                        strName = null;
                        break;

                    case "value":
                        strValue = arg.Value;
                        break;

                    case "text":
                        strText = arg.Value;
                        break;

                    case "cameratype":
                        strCameraType = arg.Value;
                        break;

                    case "windowtype":
                        strWindowType = arg.Value;
                        break;

                    default:
                        OsLog.WriteDebugMessage("Unexpected argument: " + (arg.Name == null ? "null" : arg.Name));
                        break;
                }
            }

            // Nothing follows the last group to close it, so it is checked here.
            if (strId != null && strValue != null && strText != null && strCameraType != null && strWindowType != null)
            {
                ValueItems.Add(new ValueItem(strId, strValue, strText, strCameraType, strWindowType));
            }
  
        }
    }

}
