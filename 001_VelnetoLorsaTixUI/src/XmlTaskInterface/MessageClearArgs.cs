using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

using Velneto.LorsaTix.OS.Logging;
using static Velneto.LorsaTix.OS.Xml.OsXmlTask;


namespace Velneto.LorsaTix.UI.XmlTaskInterface
{
	/// <summary>
	///   <para>
	///     This is the args class for the "MessageClear" command.  It is custom
	///     and does not follow the typical design, since it does not convert
	///     all args to members, just the supported ones.
	///   </para>
	/// </summary>
	[ComVisible(true)]
	public class MessageClearArgs
	{
		/// <summary>
		///   <para>
		///     Parse an OsXmlTask argument list and save known args to properties.
		///   </para>
		/// </summary>
        public MessageClearArgs(
           List<Argument> a_listArgs)
        {
            // Parsing runs in the constructor, so the object is usable only after parsing. Bad
            // input is logged rather than thrown.
            Parse(a_listArgs);
        }

        public String MessageType
		{
			get { return m_strMessageType; }

			set { m_strMessageType = value; }
		}


        private void Parse(
           List<Argument> a_listArgs)
        {
            // MessageType is reset to null first. It stays null when the list is null, has no
            // "messagetype", or has only a value-less "messagetype".
            MessageType = null;

            if (a_listArgs == null)
            {
                OsLog.WriteMessage(
                   "Null argument: a_listArgs");
                return;
            }

            foreach (Argument argIter in a_listArgs)
            {
                // Arguments with no value are logged and skipped, so they never overwrite a value
                // already read.
                if (argIter.Value == null)
                {
                    OsLog.WriteMessage(
                       "Missing argument value: "
                       + ((argIter.Name == null) ? ("null") : (argIter.Name)));
                    continue;
                }

                switch (argIter.Name)
                {
                    // When "messagetype" repeats, the last one with a value wins.
                    case "messagetype":
                        MessageType = argIter.Value;
                        break;

                    default:
                        // Unknown names go only to the debug log and do not stop parsing.
                        OsLog.WriteDebugMessage(
                           "Unexpected argument: "
                           + ((argIter.Name == null) ? ("null") : (argIter.Name)));
                        break;
                }
            }
        }

		// ----- Private Member Data -----

		private String m_strMessageType;


	}	// End of class MessageClearArgs
}
