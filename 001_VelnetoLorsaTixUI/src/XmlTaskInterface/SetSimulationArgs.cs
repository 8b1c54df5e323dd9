/*
 * Turns a list of ValueItem entries into an outgoing "setsimulation" argument. Each item becomes a
 * child argument named by its Id and carrying its Value.
 */
using Velneto.LorsaTix.OS.Logging;
using static Velneto.LorsaTix.OS.Xml.OsXmlTask;

using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Velneto.LorsaTix.UI.XmlTaskInterface
{
    /// <summary>
    /// Class containing SetSimulation Arguments
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    public class SetSimulationArgs
    {
        List<ValueItem> m_listSimulationItems;

        public SetSimulationArgs(List<ValueItem> a_listSimulationItems = null)
        {
            // The caller's list is stored as the same instance, so changes the caller makes to it
            // before ToCommand show up in the command.
            SimulationItems = a_listSimulationItems;
        }

        public Argument ToCommand()
        {
            List<Argument> listArgs = new List<Argument>();

            if (m_listSimulationItems != null)
            {
                foreach (ValueItem simulationitem in m_listSimulationItems)
                {
                    // Items missing an id or a value are skipped, and a null or empty list gives a
                    // command with no children. For example, items (speed, 5) and (mode, null)
                    // yield one child, speed=5.
                    if (simulationitem.Id != null && simulationitem.Value != null)
                    {
                        listArgs.Add(new Argument(simulationitem.Id, simulationitem.Value));
                    }
                }
            }

            return new Argument("setsimulation", listArgs);
        }

        public List<ValueItem> SimulationItems
        {
            get
            {
                return m_listSimulationItems;
            }
            set
            {
                m_listSimulationItems = value;
            }
        }
    }
}
