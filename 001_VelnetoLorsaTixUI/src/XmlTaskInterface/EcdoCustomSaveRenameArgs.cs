using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Velneto.LorsaTix.OS.Xml;

namespace Velneto.LorsaTix.UI.XmlTaskInterface
{
	/// <summary>
	/// Builds the save or rename command from a profile id and the text to store.
	/// </summary>
	[ComVisible(true)]
	public class EcdoCustomSaveRenameArgs
	{
		public enum Command
		{
			Save,
			Rename,
		}

		public EcdoCustomSaveRenameArgs(string a_strEcdo = null, string a_strText = null)
		{
			this.Ecdo = a_strEcdo;
			this.Text = a_strText;
		}

		public OsXmlTask.Argument ToCommand(Command a_command)
		{
			string strCommand;
			switch (a_command) {
			case Command.Save:
			// Any value outside the enum falls back to save.
			default:
				strCommand = "ecdocustomsave";
				break;

			case Command.Rename:
				strCommand = "ecdocustomrename";
				break;
			}

			List<OsXmlTask.Argument> listArgs = new List<OsXmlTask.Argument>();
		
			if (Ecdo != null) {
				listArgs.Add(new OsXmlTask.Argument("ecdo", Ecdo));
			}
		
			if (Text != null) {
				// Text goes with the flag set true, as file names do, while the id does not.
				listArgs.Add(new OsXmlTask.Argument("text", Text, true));
			}

			return new OsXmlTask.Argument(strCommand, listArgs);
		}
		/// <summary>
		/// The <c>Ecdo</c> property gets/sets the ecdo.
		/// </summary>
		public String Ecdo
		{
			get
			{
				 return m_strEcdo;
			}
			set
			{
				 m_strEcdo = value;
			}
		}

		/// <summary>
		/// The <c>Text</c> property gets/sets the text to use for the save/rename.
		/// </summary>
		public String Text
		{
			get
			{
				 return m_strText;
			}
			set
			{
				 m_strText = value;
			}
		}


		/// <summary>
		///  Member variable of <c>Ecdo</c> property.
		/// </summary>
		private String m_strEcdo;
		/// <summary>
		///  Member variable of <c>Text</c> property.
		/// </summary>
		private String m_strText;
	}
}
