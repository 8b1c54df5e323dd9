/*
 * Turns a list of parsed task arguments into an ordered list of identifiers taken from the "id"
 * arguments, stored in Undefines. The constructor runs Parse once. Arguments with any other name
 * are logged at debug level and dropped.
 */
using Velneto.LorsaTix.OS.Logging;
using static Velneto.LorsaTix.OS.Xml.OsXmlTask;

using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Velneto.LorsaTix.UI.XmlTaskInterface
{
    /// <summary>
    /// Class containing ReportUndefines Arguments
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    public class ReportUndefinesArgs
    {
        List<string> m_listUndefines;

        public ReportUndefinesArgs(List<Argument> a_listArgs)
        {
            Parse(a_listArgs);
        }
        
        public List<string> Undefines
        {
            get
            {
                return m_listUndefines;
            }
            set
            {
                m_listUndefines = value;
            }
        }

        private void Parse(List<Argument> a_listArgs)
        {
            // This is assigned before the null check, so a null input leaves Undefines as an empty
            // list rather than null.
            Undefines = new List<string>();

            if (a_listArgs == null)
            {
                OsLog.WriteMessage("Null argument: a_listArgs");
                return;
            }

            foreach (Argument arg in a_listArgs)
            {
                // An argument without a value is logged and skipped, whatever its name.
                if (arg.Value == null)
                {
                    OsLog.WriteMessage("Missing argument value: " + (arg.Name == null ? "null" : arg.Name));
                    continue;
                }

                switch (arg.Name)
                {
                    case "id":
                        // Ids are added in arrival order with no duplicate check, so the same id
                        // may appear more than once.
                        Undefines.Add(arg.Value);
                        break;
                    default:
                        OsLog.WriteDebugMessage("Unexpected argument: " + (arg.Name == null ? "null" : arg.Name));
                        break;
                }
            }
        }
    }
}
