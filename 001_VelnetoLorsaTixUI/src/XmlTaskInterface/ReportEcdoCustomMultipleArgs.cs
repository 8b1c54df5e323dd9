/*
 * Groups a flat argument list into EcdoCustomMultiple entries, each made of an ecdo, a text and
 * one or more "ecdosingle" strings. Each "ecdo" argument closes the previous group. That group is
 * added only if it has an ecdo, a text and at least one single. The last group is closed after the
 * loop in the same way.
 */
using System.Collections.Generic;
using Velneto.LorsaTix.OS.Logging;
using static Velneto.LorsaTix.OS.Xml.OsXmlTask;

namespace Velneto.LorsaTix.UI.XmlTaskInterface
{
    [System.Runtime.InteropServices.ComVisible(true)]
    public class ReportEcdoCustomMultipleArgs
    {
        private List<EcdoCustomMultiple> m_listEcdoCustomMultiple;

        public ReportEcdoCustomMultipleArgs(List<Argument> a_listArgs)
        {
            Parse(a_listArgs);
        }

        public List<EcdoCustomMultiple> EcdoCustomMultipleArray
        {
            get { return m_listEcdoCustomMultiple; }
            set { m_listEcdoCustomMultiple = value; }
        }

        private void Parse(List<Argument> a_listArgs)
        {
            string strEcdo = null;
            string strText = null;
            // This list collects the ecdosingle values of the current group in the order they
            // arrive, keeping duplicates.
            List<string> listEcdoSingle = new List<string>();
            EcdoCustomMultipleArray = new List<EcdoCustomMultiple>();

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
                    case "ecdo":
                        //  When we complete an EcdoCustomMultipleItem, add it to the list.
                        if (strEcdo != null && strText != null && listEcdoSingle.Count > 0)
                        {
                            // Example: ecdo=A, text=a, ecdosingle=x, ecdosingle=y, ecdo=B adds A
                            // with [x, y]. B is added later only if it also receives a text and at
                            // least one single.
                            EcdoCustomMultipleArray.Add(new EcdoCustomMultiple(strEcdo, strText, listEcdoSingle));
                        }
                        strText = null;
                        // A new list is created instead of clearing the old one, so later
                        // arguments do not touch the list already passed to the previous entry.
                        listEcdoSingle = new List<string>();
                        //  Next argument should always be the text, so remember this one,
                        strEcdo = arg.Value;
                        break;

                    case "text":
                        strText = arg.Value;
                        break;

                    case "ecdosingle":
                        // Singles that arrive before the first ecdo go into the initial list,
                        // which is discarded when that ecdo replaces it.
                        listEcdoSingle.Add(arg.Value);
                        break;

                    default:
                        OsLog.WriteDebugMessage("Unexpected argument: " + (arg.Name == null ? "null" : arg.Name));
                        break;
                }
            }

            //  Complete and add the last one in the list.
            if (strEcdo != null && strText != null && listEcdoSingle.Count > 0)
            {
                EcdoCustomMultipleArray.Add(new EcdoCustomMultiple(strEcdo, strText, listEcdoSingle));
            }
        }
    }

}
