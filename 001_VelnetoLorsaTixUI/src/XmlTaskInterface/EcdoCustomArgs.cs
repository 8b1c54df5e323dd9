/*
 * Builds a task command for one of three operations on a custom ecdo, with the Command value
 * passed to ToCommand choosing the command name. The optional Ecdo string becomes the only child
 * argument. Each call builds a fresh list, so one instance can produce several commands.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Velneto.LorsaTix.OS.Xml;

namespace Velneto.LorsaTix.UI.XmlTaskInterface
{
	[ComVisible(true)]
	public class EcdoCustomArgs
	{
		public enum Command
		{
			Get,
			Delete,
			Reset,
		}

		public EcdoCustomArgs(string a_strEcdo = null)
		{
			this.Ecdo = a_strEcdo;
		}

		public OsXmlTask.Argument ToCommand(Command a_command)
		{
			string strCommand;
			switch (a_command) {
			case Command.Get:
			// Default shares the Get branch, so a value outside the three members, such as a cast
			// integer, still yields "getecdocustom".
			default:
				strCommand = "getecdocustom";
				break;

			case Command.Delete:
				strCommand = "ecdocustomdelete";
				break;

			case Command.Reset:
				strCommand = "ecdocustomreset";
				break;
			}

			List<OsXmlTask.Argument> listArgs = new List<OsXmlTask.Argument>();
		
			// A null Ecdo leaves the child list empty instead of adding an argument with a null
			// value.
			if (Ecdo != null) {
				listArgs.Add(new OsXmlTask.Argument("ecdo", Ecdo));
			}

			return new OsXmlTask.Argument(strCommand, listArgs);
		}
		/// <summary>
		/// The <c>Ecdo</c> property gets/sets the Ecdo type to retrieve.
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
		///  Member variable of <c>Ecdo</c> property.
		/// </summary>
		private String m_strEcdo;
	}
}
