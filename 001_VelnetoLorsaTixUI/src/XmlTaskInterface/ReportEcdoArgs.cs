/*
 * Groups a flat argument list into EcdoItem entries, each made of an ecdo, a text and an
 * algorithm, and starts a new group at each "ecdo" argument. Parse, called once by the
 * constructor, adds the previous group when all three parts are present. Otherwise it drops that
 * group without logging it.
 */
using System.Collections.Generic;
using Velneto.LorsaTix.OS.Logging;
using static Velneto.LorsaTix.OS.Xml.OsXmlTask;

namespace Velneto.LorsaTix.UI.XmlTaskInterface
{
    [System.Runtime.InteropServices.ComVisible(true)]
    public class ReportEcdoArgs
    {
        private List<EcdoItem> m_listEcdoItem;

        public ReportEcdoArgs(List<Argument> a_listArgs)
        {
            Parse(a_listArgs);
        }

        public List<EcdoItem> EcdoItemArray
        {
            get { return m_listEcdoItem; }
            set { m_listEcdoItem = value; }
        }

        private void Parse(List<Argument> a_listArgs)
        {
            // This is the state of the current group; a null means that part has not yet been seen
            // in it.
            string strEcdo = null;
            string strText = null;
            string strAlgorithm = null;
            // The list is created before the null check, so a null argument list gives an empty
            // list, not null.
            EcdoItemArray = new List<EcdoItem>();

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
                        //  When we complete an EcdoItem, add it to the list.
                        if (strEcdo != null && strText != null && strAlgorithm != null)
                        {
                            EcdoItemArray.Add(new EcdoItem(strEcdo, strText, strAlgorithm));
                        }
                        // Clearing here also discards any text or algorithm that arrived before
                        // the first ecdo. Example: ecdo=A, text=a, algorithm=x, ecdo=B, text=b
                        // adds only A, because B never receives an algorithm.
                        strText = null;
                        strAlgorithm = null;
                        //  Next argument should always be the text, so remember this one,
                        strEcdo = arg.Value;
                        break;

                    case "text":
                        // A second text or algorithm within the same group overwrites the first
                        // one.
                        strText = arg.Value;
                        break;

                    case "algorithm":
                        strAlgorithm = arg.Value;
                        break;

                    default:
                        OsLog.WriteDebugMessage("Unexpected argument: " + (arg.Name == null ? "null" : arg.Name));
                        break;
                }
            }

            //  Complete and add the last one in the list.
            if (strEcdo != null && strText != null && strAlgorithm != null)
            {
                EcdoItemArray.Add(new EcdoItem(strEcdo, strText, strAlgorithm));
            }
        }
    }

}
