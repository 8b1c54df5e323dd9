/*
 * Holds the user interface version string and turns it into an outgoing "reportversionuser"
 * argument. This class only builds commands and reads no incoming arguments.
 */
using Velneto.LorsaTix.OS.Logging;
using static Velneto.LorsaTix.OS.Xml.OsXmlTask;

using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Velneto.LorsaTix.UI.XmlTaskInterface
{
    /// <summary>
    /// Class containing ReportVersionUser Argument
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    public class ReportVersionUserArgs
    {
        string m_strVersionUi;

        public ReportVersionUserArgs(string a_strVersionUi = null)
        {
            VersionUi = a_strVersionUi;
        }

        public Argument ToCommand()
        {
            List<Argument> listArgs = new List<Argument>();

            // With a null version the command is still built, but it has no "versionui" child.
            if (VersionUi != null)
            {
                listArgs.Add(new Argument("versionui", VersionUi));
            }

            return new Argument("reportversionuser", listArgs);
        }

        public string VersionUi
        {
            get
            {
                return m_strVersionUi;
            }
            set
            {
                m_strVersionUi = value;
            }
        }
    }
}
