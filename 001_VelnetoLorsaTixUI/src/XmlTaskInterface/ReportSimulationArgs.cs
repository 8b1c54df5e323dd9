/*
 * Turns each named task argument into a ValueItem holding its name and value, in argument order,
 * to form the simulation item list. No name is interpreted here: any non-empty name is accepted,
 * duplicates become separate items, and the third ValueItem argument is always null.
 */
using System;
using System.Collections.Generic;
using Velneto.LorsaTix.OS.Xml;
using Velneto.LorsaTix.OS.Logging;
using System.Runtime.InteropServices;



namespace Velneto.LorsaTix.UI.XmlTaskInterface
{
    [ComVisible(true)]
    public class ReportSimulationArgs
    {

        private List<ValueItem> m_listSimulationItems;


        public ReportSimulationArgs(List<OsXmlTask.Argument> a_listArgs)
        {
            Parse(a_listArgs);
            return;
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
                return;
            }
        }




        private void Parse(List<OsXmlTask.Argument> a_listArgs)
        {
            string strName;
            string strValue;

            // The list is assigned before the null check, so it is empty rather than null when the
            // input is missing.
            SimulationItems = new List<ValueItem>();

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

                // An empty or null name is logged and skipped; a valueless entry was already
                // skipped above.
                if (!String.IsNullOrEmpty(argument.Name))
                {
                    SimulationItems.Add(new ValueItem(argument.Name, argument.Value, null));
                }
                else
                {
                    OsLog.WriteDebugMessage("Unexpected argument: " + (argument.Name == null ? "null" : argument.Name));
                    continue;
                }
            }
            return;
        }

    }
}
