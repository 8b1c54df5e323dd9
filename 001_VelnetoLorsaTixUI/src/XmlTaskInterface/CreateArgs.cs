using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

using Velneto.LorsaTix.OS.Logging;
using static Velneto.LorsaTix.OS.Xml.OsXmlTask;


namespace Velneto.LorsaTix.UI.XmlTaskInterface
{
	/// <summary>
	///   <para>
	///     This is the args class for the "Create" command.
	///     It is custom and does not follow the typical design, since
	///     it does not convert all args to members, just the supported ones.
	///   </para>
	/// </summary>
	[ComVisible(true)]
	public class CreateArgs
	{
		#region Public Methods and Initializers

		public CreateArgs(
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
			List<Argument> listResult = new List<Argument>();

			// ----- Add the normal tags -----

			if (Id != null)
			{
				listResult.Add(new Argument("id", this.Id));
			}

			// Only the id "profile" gets a nested profileitem. Other ids send just "id", and Text
			// and GraphicFilename are dropped.
			if (Id == "profile")
			{
				List<Argument> listItemResult = new List<Argument>();

				// Text is added even when null, whatever the Argument constructor then does with
				// it.
				listItemResult.Add(new Argument("text", Text, true));

				if (GraphicFilename != null)
				{
					listItemResult.Add(new Argument("graphicfilename", GraphicFilename, true));
				}

				// The profileitem has an empty value and comes after "id" in the child order.
				listResult.Add(new Argument("profileitem", "", false, listItemResult));
			}

			// ----- Return the command -----

			Argument argCommand = new Argument("create", listResult);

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
	}	// End of class CreateArgs
}
