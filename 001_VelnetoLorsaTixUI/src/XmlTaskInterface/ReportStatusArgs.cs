/*
 * Carries a single status string in both directions. One constructor reads it from incoming task
 * arguments. The other takes it directly so that ToCommand can build an outgoing "reportstatus"
 * argument with an optional "status" child.
 */
using Velneto.LorsaTix.OS.Logging;
using static Velneto.LorsaTix.OS.Xml.OsXmlTask;

using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Velneto.LorsaTix.UI.XmlTaskInterface
{
    /// <summary>
    /// Class containing ReportStatus Argument
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    public class ReportStatusArgs
    {
        string m_strStatus;

        public ReportStatusArgs(List<Argument> a_listArgs)
        {
            Parse(a_listArgs);
        }

        /// <summary>
        /// The default is "success", so new ReportStatusArgs() yields a command with status
        /// "success". Passing null yields a command with no children.
        /// </summary>
        public ReportStatusArgs(string a_szStatus = "success")
        {
            Status = a_szStatus;
        }

        public Argument ToCommand()
        {
            List<Argument> listArgs = new List<Argument>();

            // A null status is left out rather than sent as a child without a value.
            if (Status != null)
            {
                listArgs.Add(new Argument("status", Status));
            }

            return new Argument("reportstatus", listArgs);
        }

        public string Status
        {
            get
            {
                return m_strStatus;
            }
            set
            {
                m_strStatus = value;
            }
        }

        private void Parse(List<Argument> a_listArgs)
        {
            // Status is cleared first, so an input with no usable "status" argument yields null,
            // not the "success" default of the other constructor.
            Status = null;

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
                    case "status":
                        // If several "status" arguments arrive, the last one wins.
                        Status = arg.Value;
                        break;
                    default:
                        OsLog.WriteDebugMessage("Unexpected argument: " + (arg.Name == null ? "null" : arg.Name));
                        break;
                }
            }
        }
    }
}
