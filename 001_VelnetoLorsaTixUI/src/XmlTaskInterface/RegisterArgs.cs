using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

using Velneto.LorsaTix.OS.Logging;
using static Velneto.LorsaTix.OS.Xml.OsXmlTask;


namespace Velneto.LorsaTix.UI.XmlTaskInterface
{
	/// <summary>
	///   <para>
	///     OsXmlTask interface for commanding "Register".
	///   </para>
	/// </summary>
	[ComVisible(true)]

	public class RegisterArgs
	{
		// ----- Public Methods and Initializers -----

		public RegisterArgs(
			List<String> a_listSettings = null)
		{
			// The list is kept by reference, and each entry becomes a repeated "id" child when
			// ToCommand runs.
			Ids = a_listSettings;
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

			if (m_listIds != null)
			{
				foreach (String strIter in m_listIds)
				{
					// Ids go out in list order. A null or empty list sends "register" with no
					// children.
					listResult.Add(new Argument("id", strIter));
				}
			}

			// ----- Return the command -----

			Argument argCommand = new Argument("register", listResult);

			return argCommand;
		}


		// ---------- Public Properties ----------

		public List<String> Ids
		{
			get { return m_listIds; }

			set { m_listIds = value; }
		}

		// ----- Private Member Data -----

		private List<String> m_listIds;

	}	// End of class RegisterArgs
}
