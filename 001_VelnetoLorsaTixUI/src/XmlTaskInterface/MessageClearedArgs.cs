using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

using Velneto.LorsaTix.OS.Logging;
using static Velneto.LorsaTix.OS.Xml.OsXmlTask;


namespace Velneto.LorsaTix.UI.XmlTaskInterface
{
	/// <summary>
	///   <para>
	///     This is the args class for the "MessageCleared" command.
	///     It is custom and does not follow the typical design, since
	///     it does not convert all args to members, just the supported ones.
	///   </para>
	/// </summary>
	[ComVisible(true)]
    public class MessageClearedArgs
	{
		/// <summary>
		///   <para>
		///     Create a MessageCleared object
		///   </para>
		/// </summary>
		public MessageClearedArgs(
			string a_strButton = null,
            string a_strMessageType = null)
		{
			// MessageType is only stored on this object. ToCommand below does not read it.
			Button = a_strButton;
            MessageType = a_strMessageType;
		}



		/// <summary>
		///   <para>
		///     Convert this class into an argument for transmission.
		///   </para>
		/// </summary>
		public Argument ToCommand()
		{
			List<Argument> listResult = new List<Argument>();

			// ----- Add the normal tags -----

			if (Button != null)
			{
                // Only "button" is sent. A null Button gives a "messagecleared" command with no
                // children.
                listResult.Add(new Argument("button", Button));
			}

			// ----- Return the command -----

			Argument argCommand = new Argument("messagecleared", listResult);

			return argCommand;
		}


		// ---------- Public Properties ----------

		public String Button
		{
			get { return m_strButton; }

			set { m_strButton = value; }
		}

        public String MessageType
        {
            get { return m_strMessageType; }

            set { m_strMessageType = value; }
        }

		// ----- Private Member Data -----

		private String m_strButton;
        private String m_strMessageType;
    }   //End of class MessageClearedArgs
}
