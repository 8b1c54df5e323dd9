using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

using Velneto.LorsaTix.OS.Logging;
using static Velneto.LorsaTix.OS.Xml.OsXmlTask;


namespace Velneto.LorsaTix.UI.XmlTaskInterface
{
	/// <summary>
	///   <para>
	///     This is the args class for the "Destroy" command.
	///     It is custom and does not follow the typical design, since
	///     it does not convert all args to members, just the supported ones.
	///   </para>
	/// </summary>
	[ComVisible(true)]

	public class DestroyArgs
	{
		#region Public Methods and Initializers

		public DestroyArgs(
			string a_strId = null,
			string a_strWindowTag = null,
			string a_strText = null)
		{
			// Any part may be null. Null parts are left out of the command.
			Id = a_strId;
			WindowTag = a_strWindowTag;
			Text = a_strText;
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
				// All three children are built with the true flag, unlike the plain id in
				// CreateArgs and RenameArgs.
				listResult.Add(new Argument("id", Id, true));
			}

			if (WindowTag != null)
			{
				listResult.Add(new Argument("windowtag", WindowTag, true));
			}

			if (Text != null)
			{
				listResult.Add(new Argument("text", Text, true));
			}

			// ----- Return the command -----

			Argument argCommand = new Argument("destroy", listResult);

			// With all fields null, this returns an empty "destroy" command.
			return argCommand;
		}

		#endregion

		#region Public Properties

		public String Id
		{
			get { return m_strId; }

			set { m_strId = value; }
		}


		public String WindowTag
		{
			get { return m_strWindowTag; }

			set { m_strWindowTag = value; }
		}


		public String Text
		{
			get { return m_strText; }

			set { m_strText = value; }
		}

		#endregion

		#region Private Member Data

		private String m_strId;
		private String m_strWindowTag;
		private String m_strText;

		#endregion

	}	// End of class DestroyArgs
}
