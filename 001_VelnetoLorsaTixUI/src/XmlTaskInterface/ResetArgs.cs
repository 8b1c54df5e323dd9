/*
 * Builds an outgoing "reset" argument that names what to reset by id. A shared-settings flag is
 * added for one particular id.
 */
using Velneto.LorsaTix.OS.Logging;
using static Velneto.LorsaTix.OS.Xml.OsXmlTask;

using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Velneto.LorsaTix.UI.XmlTaskInterface
{
    /// <summary>
    /// Class containing reset Argument
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    public class ResetArgs
    {
        string m_strId;
        bool m_blSharedSettings;

        public ResetArgs(string a_strId = null, bool a_blSharedSettings = false)
        {
            Id = a_strId;
            SharedSettings = a_blSharedSettings;
        }

        public Argument ToCommand()
        {
            List<Argument> listArgs = new List<Argument>();

            // A null Id gives a "reset" command with no children.
            if (Id != null)
            {
                listArgs.Add(new Argument("id", Id));
            }

            // The flag is sent only for the exact, case-sensitive id "profilelist", placed after
            // the id child. For any other id, SharedSettings is ignored even when true.
            if (Id == "profilelist")
            {
                listArgs.Add(new Argument("sharedsettings", Argument.ToTrueFalse(SharedSettings)));
            }

            return new Argument("reset", listArgs);
        }

        public string Id
        {
            get
            {
                return m_strId;
            }
            set
            {
                m_strId = value;
            }
        }
        public bool SharedSettings
        {
            get
            {
                return m_blSharedSettings;
            }
            set
            {
                m_blSharedSettings = value;
            }
        }
    }
}
