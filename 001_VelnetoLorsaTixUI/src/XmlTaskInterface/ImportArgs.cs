using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

using Velneto.LorsaTix.OS.Logging;
using static Velneto.LorsaTix.OS.Xml.OsXmlTask;


namespace Velneto.LorsaTix.UI.XmlTaskInterface
{
	/// <summary>
	///   <para>
	///     This is the args class for the "Import" command.
	///     It is custom and does not follow the typical design, since
	///     it does not convert all args to members, just the supported ones.
	///   </para>
	/// </summary>
	[ComVisible(true)]

	public class ImportArgs
	{
		// ----- Public Methods and Initializers -----

		public ImportArgs(
			string a_strId = null,
			string a_strFilename = null)
		{
			// Either value may stay null. ToCommand skips null fields rather than sending empty
			// tags.
			Id = a_strId;
			Filename = a_strFilename;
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

			if (Id != null)
			{
				listResult.Add(new Argument("id", Id));
			}

			if (Filename != null)
			{
				// Only the filename is built with the extra true flag on Argument. The id is built
				// without it.
				listResult.Add(new Argument("filename", Filename, true));
			}

			// ----- Return the command -----

			Argument argCommand = new Argument("import", listResult);

			// If both fields are null, this returns an "import" command with no children.
			return argCommand;
		}


		// ---------- Public Properties ----------

		public String Id
		{
			get { return m_strId; }

			set { m_strId = value; }
		}


		public String Filename
		{
			get { return m_strFilename; }

			set { m_strFilename = value; }
		}


		// ----- Private Member Data -----

		private String m_strId;
		private String m_strFilename;

	}	// End of class ImportArgs
}
