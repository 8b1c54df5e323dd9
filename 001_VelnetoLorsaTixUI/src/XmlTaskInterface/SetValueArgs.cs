/*
 * Wraps an optional ValueItem and turns it into one named command argument for an OsXmlTask
 * request. ToCommand picks the command name from the Command enum and nests the item's own
 * argument list under it. The result is a single parent argument whose children are the id,
 * windowtag, value and enum arguments the item emits.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;

using Velneto.LorsaTix.OS.Xml;

namespace Velneto.LorsaTix.UI.XmlTaskInterface
{
    [ComVisible(true)]
    public class SetValueArgs
    {
        //
        //  Constructor
        //  
        public SetValueArgs(ValueItem a_valueitem = null)
        {
            ValueItem = a_valueitem;
        }

        //
        //  C# methods
        //
        public enum Command { Set, DiagnosticRun }

        /// <summary>
        /// A null ValueItem yields the command with an empty child list. DiagnosticRun passes false
        /// to ValueItem.ToArguments, while Set passes true.
        /// </summary>
        public OsXmlTask.Argument ToCommand(Command a_command)
        {
            bool blClone = true;
            string strCommand;
            switch(a_command)
            {
                // default shares the Set branch, so any value outside the two named members, such
                // as one cast from an integer, still produces "setvalue".
                default:
                case Command.Set:
                    strCommand = "setvalue";
                    break;
                case Command.DiagnosticRun:
                    strCommand = "diagnosticrun";
                    blClone = false;
                    break;
            }

            List<OsXmlTask.Argument> listValueItemArgs = new List<OsXmlTask.Argument>();
            if(ValueItem != null)
            {
                listValueItemArgs.AddRange(ValueItem.ToArguments(blClone));
            }

            // Command
            return new OsXmlTask.Argument(strCommand, listValueItemArgs);
        }

        //
        //  C# accessors
        //
        private ValueItem m_valueitem;

        public ValueItem ValueItem
        {
            get { return m_valueitem; }
            set { m_valueitem = value; }
        }
    }
}
