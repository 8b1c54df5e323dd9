/*
 * Turns a list of parsed task arguments into an ordered list of model identifiers taken from the
 * "id" arguments. The constructor fills the list once through Parse. Arguments with any other name
 * are logged at debug level and ignored.
 */
using Velneto.LorsaTix.OS.Logging;
using static Velneto.LorsaTix.OS.Xml.OsXmlTask;

using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Velneto.LorsaTix.UI.XmlTaskInterface
{
    /// <summary>
    /// Class containing ReportSimulationModels Arguments
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    public class ReportSimulationModelsArgs
    {
        List<string> m_listModels;
        
        public ReportSimulationModelsArgs(List<Argument> a_listArgs)
        {
            Parse(a_listArgs);
        }
        
        public List<string> Models
        {
            get
            {
                return m_listModels;
            }
            set
            {
                m_listModels = value;
            }
        }

        private void Parse(List<Argument> a_listArgs)
        {
            // This is created before the null check, so Models is an empty list, not null, when no
            // arguments are given.
            Models = new List<string>();
            
            if (a_listArgs == null)
            {
                OsLog.WriteMessage("Null argument: a_listArgs");
                return;
            }

            foreach (Argument arg in a_listArgs)
            {
                // A value-less argument is skipped after logging, so an "id" without a value
                // leaves no entry.
                if (arg.Value == null)
                {
                    OsLog.WriteMessage("Missing argument value: " + (arg.Name == null ? "null" : arg.Name));
                    continue;
                }

                switch (arg.Name)
                {
                    case "id":
                        // Entries keep arrival order, and a repeated id is added again rather than
                        // merged.
                        Models.Add(arg.Value);
                        break;
                    default:
                        OsLog.WriteDebugMessage("Unexpected argument: " + (arg.Name == null ? "null" : arg.Name));
                        break;
                }
            }
        }
    }
}
