using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

using Velneto.LorsaTix.OS.Logging;
using static Velneto.LorsaTix.OS.Xml.OsXmlTask;


namespace Velneto.LorsaTix.UI.XmlTaskInterface
{
	/// <summary>
	///   <para>
	///     This is the args class for the "Rename" command.
	///     It is custom and does not follow the typical design, since
	///     it does not convert all args to members, just the supported ones.
	///   </para>
	/// </summary>
	[ComVisible(true)]
	public class RenameArgs
	{
		#region Public Methods and Initializers

		public RenameArgs(
			string a_strId = null,
			string a_strText = null,
			string a_strGraphicFilename = null)
		{
			Id = a_strId;
			Text = a_strText;
			GraphicFilename = a_strGraphicFilename;
		}



		/// <summary>
		///   <para>
		///     Convert this class into an argument for transmission.
		///   </para>
		/// </summary>
		public Argument ToCommand()
		{
			List<Argument> listItemResult = new List<Argument>();

			// ----- Add the normal tags -----
			
			if (Id != null)
			{
				// The id is sent at the top level beside the profileitem, not inside it.
				listItemResult.Add(new Argument("id", this.Id));
			}

			// Text decides whether a "profileitem" is sent. GraphicFilename alone is ignored when
			// Text is null.
			if (Text != null)
			{
				List<Argument> listResult = new List<Argument>();

				listResult.Add(new Argument("text", Text, true));

				if (GraphicFilename != null)
				{
					listResult.Add(new Argument("graphicfilename", GraphicFilename, true));
				}

				// The profileitem carries an empty value, and its data is in the nested children.
				listItemResult.Add(new Argument("profileitem", "", false, listResult));
			}

			// ----- Return the command -----

			Argument argCommand = new Argument("rename", listItemResult);

			return argCommand;
		}

		#endregion

		#region Public Properties

		public String Id
		{
			get { return m_strId; }

			set { m_strId = value; }
		}


		public String Text
		{
			get { return m_strText; }

			set { m_strText = value; }
		}

		
		public String GraphicFilename
		{
			get { return m_strGraphicFilename; }

			set { m_strGraphicFilename = value; }
		}

		#endregion


		#region Private Member Data

		private String m_strId;
		private String m_strText;
		private String m_strGraphicFilename;

		#endregion
	}	// End of class RenameArgs
}
