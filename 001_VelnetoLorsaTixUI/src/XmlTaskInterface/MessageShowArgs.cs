/*
 * Collects the arguments of a "MessageShow" command into five string properties. The constructor
 * passes the OsXmlTask argument list to Parse. Parse first sets every property to an empty string,
 * then walks the arguments in order and copies each recognised value into its property.
 * Null-valued arguments are logged and skipped, unknown names go to the debug log, and a repeated
 * name overwrites the earlier one.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

using Velneto.LorsaTix.OS.Logging;
using static Velneto.LorsaTix.OS.Xml.OsXmlTask;


namespace Velneto.LorsaTix.UI.XmlTaskInterface
{
	/// <summary>
	///   <para>
	///     This is the args class for the "MessageShow" command.  It is custom
	///     and does not follow the typical design, since it does not convert
	///     all args to members, just the supported ones.
	///   </para>
	/// </summary>
	[ComVisible(true)]
	public class MessageShowArgs
	{
		/// <summary>
		///   <para>
		///     Parse an OsXmlTask argument list and save known args to properties.
		///   </para>
		/// </summary>
        public MessageShowArgs(
           List<Argument> a_listArgs)
        {
            // Parsing happens only here; setting a property afterwards replaces the parsed value
            // without any check.
            Parse(a_listArgs);
        }

        /// <summary>
        /// Kept as the raw argument text; nothing in this class converts it to a number, so a
        /// caller must parse it and handle bad input.
        /// </summary>
        public String MessageTimeout
		{
			get { return m_strMessageTimeout; }

			set { m_strMessageTimeout = value; }
		}

        public String MessageType
		{
			get { return m_strMessageType; }

			set { m_strMessageType = value; }
		}
		
        public String Text
		{
			get { return m_strText; }

			set { m_strText = value; }
		}

        public String Buttons
		{
			get { return m_strButtons; }

			set { m_strButtons = value; }
		}

        public String ClearButtonText
		{
			get { return m_strClearButtonText; }

			set { m_strClearButtonText = value; }
		}

        private void Parse(
           List<Argument> a_listArgs)
        {
            // Empty strings rather than null mean every property is non-null after Parse, even for
            // a null list or absent arguments, because only non-null values are assigned below.
            MessageTimeout = "";
            MessageType = "";
            Text = "";
            Buttons = "";
            ClearButtonText = "";

            if (a_listArgs == null)
            {
                OsLog.WriteMessage(
                   "Null argument: a_listArgs");
                return;
            }

            foreach (Argument argIter in a_listArgs)
            {
                // Skipping keeps the empty default, or an earlier value given under the same name.
                if (argIter.Value == null)
                {
                    OsLog.WriteMessage(
                       "Missing argument value: "
                       + ((argIter.Name == null) ? ("null") : (argIter.Name)));
                    continue;
                }

                // Names match case-sensitively, so "Text" falls to the default branch. Example:
                // text="Hi" followed by text="Bye" leaves Text as "Bye".
                switch (argIter.Name)
                {
                    case "buttons":
                        Buttons = argIter.Value;
                        break;

                    case "messagetimeout":
                        MessageTimeout = argIter.Value;
                        break;

                    case "messagetype":
                        MessageType = argIter.Value;
                        break;

                    case "text":
                        Text = argIter.Value;
                        break;

                    case "clearbuttontext":
                        ClearButtonText = argIter.Value;
                        break;

                    default:
                        OsLog.WriteDebugMessage(
                           "Unexpected argument: "
                           + ((argIter.Name == null) ? ("null") : (argIter.Name)));
                        break;
                }
            }
        }
      
        // ----- Private Member Data -----

        private String m_strMessageTimeout;
        private String m_strMessageType;
		private String m_strText;
		private String m_strButtons;
		private String m_strClearButtonText;

	}	// End of class MessageShowArgs
}
