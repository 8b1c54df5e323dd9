/*
 * Reads a single context string from incoming task arguments. The constructor runs Parse once, and
 * Context is left null when no usable "context" argument is present.
 */
using Velneto.LorsaTix.OS.Logging;
using static Velneto.LorsaTix.OS.Xml.OsXmlTask;

using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Velneto.LorsaTix.UI.XmlTaskInterface
{
    /// <summary>
    /// Class containing SetContext Arguments
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    public class SetContextArgs
    {
        string m_strContext;

        public SetContextArgs(List<Argument> a_listArgs)
        {
            Parse(a_listArgs);
        }
        
        public string Context
        {
            get
            {
                return m_strContext;
            }
            set
            {
                m_strContext = value;
            }
        }

        private void Parse(List<Argument> a_listArgs)
        {
            // Context is cleared first, so a null list or an input without a "context" argument
            // leaves it null, which callers must allow for.
            Context = null;

            if (a_listArgs == null)
            {
                OsLog.WriteMessage("Null argument: a_listArgs");
                return;
            }

            foreach (Argument arg in a_listArgs)
            {
                // A value-less argument is logged and skipped, including a "context" argument with
                // no value.
                if (arg.Value == null)
                {
                    OsLog.WriteMessage("Missing argument value: " + (arg.Name == null ? "null" : arg.Name));
                    continue;
                }

                switch (arg.Name)
                {
                    case "context":
                        // When "context" appears more than once, the last value wins.
                        Context = arg.Value;
                        break;
                    default:
                        OsLog.WriteDebugMessage("Unexpected argument: " + (arg.Name == null ? "null" : arg.Name));
                        break;
                }
            }
        }
    }
}
