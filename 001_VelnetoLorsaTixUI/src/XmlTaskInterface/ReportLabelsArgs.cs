/*
 * Builds a list of label/text pairs from a flat sequence of arguments, in which each label
 * argument opens a pair and a following text argument fills it. A pair is completed when the next
 * label arrives, and once more after the loop, so the order of the arguments decides the result.
 */
using System;
using System.Collections.Generic;
using Velneto.LorsaTix.OS.Xml;
using Velneto.LorsaTix.OS.Logging;
using System.Runtime.InteropServices;



namespace Velneto.LorsaTix.UI.XmlTaskInterface
{
    [ComVisible(true)]
    public class ReportLabelsArgs
    {

        private List<LabelItem> m_listLabelItems;


        public ReportLabelsArgs(List<OsXmlTask.Argument> a_listArgs)
        {
            Parse(a_listArgs);
            return;
        }


        public List<LabelItem> LabelItems
        {
            get
            {
                return m_listLabelItems;
            }
            set
            {
                m_listLabelItems = value;
                return;
            }
        }




        private void Parse(List<OsXmlTask.Argument> a_listArgs)
        {
            string strName;
            string strValue;
            String strLabel = null;
            String strText = null;
 
            // The list is created before the null check, so LabelItems is never null after
            // construction.
            LabelItems = new List<LabelItem>();

            if (a_listArgs == null)
            {
                OsLog.WriteMessage("Null argument: a_listArgs");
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
                    case "label":
                        // This completes the previous pair. Example: label A, text x, text y,
                        // label B, label C, text z yields (A, y) and (C, z). The later text
                        // replaced x, and B was dropped because no text followed it.
                        if ((strLabel != null) && (strText != null))
                        {
                            LabelItems.Add(new LabelItem(strLabel, strText));
                        }
                        // Clearing the text stops one label's text from being reused for the next
                        // label.
                        strText = null;
                        strLabel = strValue;
                        break;

                    case "text":
                        // A text that arrives before any label is held, but it is discarded when a
                        // label arrives or the loop ends.
                        strText = strValue;
                        break;

                    default:
                        OsLog.WriteDebugMessage("Unexpected argument: " + (argument.Name == null ? "null" : argument.Name));
                        break;
                }
            }

            // This adds the last open pair, which no later label is left to complete.
            if ((strLabel != null) && (strText != null))
            {
                LabelItems.Add(new LabelItem(strLabel, strText));
            }
            return;
        }

    }
}
