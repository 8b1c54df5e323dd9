/*
 * Builds the task command that imports or exports custom ecdo data. The command name comes from
 * the Command value, and Filename, when set, is added as the only child argument.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Velneto.LorsaTix.OS.Xml;

namespace Velneto.LorsaTix.UI.XmlTaskInterface
{
	[ComVisible(true)]
	public class EcdoCustomImportExportArgs
	{
		public enum Command
		{
			Import,
			Export,
		}

		public EcdoCustomImportExportArgs(string a_strFilename = null)
		{
			this.Filename = a_strFilename;
		}

		public OsXmlTask.Argument ToCommand(Command a_command)
		{
			string strCommand;
			switch (a_command) {
			case Command.Import:
			// Any value other than Export, including an undefined enum value, falls through to the
			// import command.
			default:
				strCommand = "ecdocustomimport";
				break;

			case Command.Export:
				strCommand = "ecdocustomexport";
				break;
			}

			List<OsXmlTask.Argument> listArgs = new List<OsXmlTask.Argument>();
		
			// With a null Filename the command is sent with no children. An empty string is not
			// null, so it is still sent.
			if (Filename != null) {
				listArgs.Add(new OsXmlTask.Argument("filename", Filename, true));
			}

			return new OsXmlTask.Argument(strCommand, listArgs);
		}
		/// <summary>
		/// The <c>Filename</c> property gets/sets the file as an absolute path.
		/// </summary>
		public String Filename
		{
			get
			{
				 return m_strFilename;
			}
			set
			{
				 m_strFilename = value;
			}
		}


		/// <summary>
		///  Member variable of <c>Filename</c> property.
		/// </summary>
		private String m_strFilename;
	}
}
