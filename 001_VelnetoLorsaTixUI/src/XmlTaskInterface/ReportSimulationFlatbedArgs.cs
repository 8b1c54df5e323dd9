/*
 * Turns a list of parsed task arguments into an ordered list of flatbed identifiers, one for each
 * "id" argument. The constructor builds the list once through Parse. Arguments with any other name
 * are only logged, and Flatbed is a list, never null, once construction ends.
 */
using Velneto.LorsaTix.OS.Logging;
using static Velneto.LorsaTix.OS.Xml.OsXmlTask;

using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Velneto.LorsaTix.UI.XmlTaskInterface
{
    /// <summary>
    /// Class containing ReportSimulationFlatbed Arguments
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    public class ReportSimulationFlatbedArgs
    {
        List<string> m_listFlatbed;

        public ReportSimulationFlatbedArgs(List<Argument> a_listArgs)
        {
            Parse(a_listArgs);
        }
        
        public List<string> Flatbed
        {
            get
            {
                return m_listFlatbed;
            }
            set
            {
                m_listFlatbed = value;
            }
        }

        /// <summary>
        /// Flatbed is set to a new empty list before the null check, so a null input still leaves
        /// an empty list rather than null.
        /// </summary>
        private void Parse(List<Argument> a_listArgs)
        {
            Flatbed = new List<string>();

            if (a_listArgs == null)
            {
                OsLog.WriteMessage("Null argument: a_listArgs");
                return;
            }

            foreach (Argument arg in a_listArgs)
            {
                // An argument without a value is logged and skipped, so an "id" with no value adds
                // nothing.
                if (arg.Value == null)
                {
                    OsLog.WriteMessage("Missing argument value: " + (arg.Name == null ? "null" : arg.Name));
                    continue;
                }

                switch (arg.Name)
                {
                    case "id":
                        // Order and duplicates are kept as received: ids "a", "b", "a" give a list
                        // of three entries.
                        Flatbed.Add(arg.Value);
                        break;
                    default:
                        OsLog.WriteDebugMessage("Unexpected argument: " + (arg.Name == null ? "null" : arg.Name));
                        break;
                }
            }
        }
    }
}
