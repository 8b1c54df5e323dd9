/*
 * Reads a socket type, an IPv4 address and a port from incoming task arguments into three string
 * properties, filled once by Parse from the constructor. The values are stored as the raw argument
 * text with no conversion, so the port stays a string. Any of the three that is not supplied stays
 * null.
 */
using Velneto.LorsaTix.OS.Logging;
using static Velneto.LorsaTix.OS.Xml.OsXmlTask;

using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Velneto.LorsaTix.UI.XmlTaskInterface
{
    /// <summary>
    /// Class containing ReportSocket Argument
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    public class ReportSocketArgs
    {
        /// <summary>
        /// Each of these stays null until a matching argument supplies it, so callers must check
        /// all three separately.
        /// </summary>
        string m_strSocketType = null;
        string m_strIPAddress = null;
        string m_strIPPort = null;

        public ReportSocketArgs(List<Argument> a_listArgs)
        {
            Parse(a_listArgs);
        }

        public string SocketType
        {
            get
            {
                return m_strSocketType;
            }
            set
            {
                m_strSocketType = value;
            }
        }
        public string IPAddress
        {
            get
            {
                return m_strIPAddress;
            }
            set
            {
                m_strIPAddress = value;
            }
        }
        public string IPPort
        {
            get
            {
                return m_strIPPort;
            }
            set
            {
                m_strIPPort = value;
            }
        }

        private void Parse(List<Argument> a_listArgs)
        {
            // These are reset before the null check, so a null argument list leaves all three
            // properties null.
            SocketType = null;
            IPAddress = null;
            IPPort = null;

            if (a_listArgs == null)
            {
                OsLog.WriteMessage("Null argument: a_listArgs");
                return;
            }

            foreach (Argument arg in a_listArgs)
            {
                // An argument with no value is logged and skipped, so a value-less "ipport" leaves
                // IPPort unchanged.
                if (arg.Value == null)
                {
                    OsLog.WriteMessage("Missing argument value: " + (arg.Name == null ? "null" : arg.Name));
                    continue;
                }

                switch (arg.Name)
                {
                    case "sockettype":
                        // A later occurrence overwrites an earlier one: two "ipport" arguments
                        // leave only the second value.
                        SocketType = arg.Value;
                        break;
                    case "ipaddressv4":
                        IPAddress = arg.Value;
                        break;
                    case "ipport":
                        IPPort = arg.Value;
                        break;
                    default:
                        OsLog.WriteDebugMessage("Unexpected argument: " + (arg.Name == null ? "null" : arg.Name));
                        break;
                }
            }
        }
    }
}
