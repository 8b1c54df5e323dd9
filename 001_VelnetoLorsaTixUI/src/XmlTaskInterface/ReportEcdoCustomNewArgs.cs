/*
 * Reads a single "ecdo" string from the argument list into Ecdo. Parse, run once from the
 * constructor, first sets Ecdo to an empty string. As a result, a null list, an absent argument or
 * one with a null value all leave "" rather than null.
 */
using System.Collections.Generic;
using Velneto.LorsaTix.OS.Logging;
using static Velneto.LorsaTix.OS.Xml.OsXmlTask;

namespace Velneto.LorsaTix.UI.XmlTaskInterface
{
    [System.Runtime.InteropServices.ComVisible(true)]
    public class ReportEcdoCustomNewArgs
    {
        private string m_strEcdo;

        public ReportEcdoCustomNewArgs(List<Argument> a_listArgs)
        {
            Parse(a_listArgs);
        }

        public string Ecdo
        {
            get { return m_strEcdo; }
            set { m_strEcdo = value; }
        }

        private void Parse(List<Argument> a_listArgs)
        {
            Ecdo = "";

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
                    // If "ecdo" appears more than once, the last non-null value is kept; any other
                    // name is only logged at debug level.
                    case "ecdo":
                        Ecdo = arg.Value;
                        break;

                    default:
                        OsLog.WriteDebugMessage("Unexpected argument: " + (arg.Name == null ? "null" : arg.Name));
                        break;
                }
            }
        }
    }

}
