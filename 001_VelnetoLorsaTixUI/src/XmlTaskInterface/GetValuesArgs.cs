using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

using Velneto.LorsaTix.OS.Logging;
using static Velneto.LorsaTix.OS.Xml.OsXmlTask;


namespace Velneto.LorsaTix.UI.XmlTaskInterface
{
	/// <summary>
	///   <para>
	///     This is the args class for the "GetValues" command.
	///     It is custom and does not follow the typical design, since
	///     it does not convert all args to members, just the supported ones.
	///   </para>
	/// </summary>
	[ComVisible(true)]

	public class GetValuesArgs
	{
		// ----- Public Methods and Initializers -----

		public GetValuesArgs(
			List<String> a_listIds = null)
		{
			// The list is stored by reference, not copied. Changes the caller makes before
			// ToCommand runs will show up in the command.
			Ids = a_listIds;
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

			if (Ids != null)
			{
				// Each id becomes its own repeated "id" child, kept in list order. Duplicates are
				// sent as they are. A null or empty list yields "getvalues" with no children.
				foreach (String iter in Ids)
				{
					listResult.Add(new Argument("id", iter));
				}
			}

			// ----- Return the command -----

			Argument argCommand = new Argument("getvalues", listResult);

			return argCommand;

		} // End ToCommand()


		// ---------- Public Properties ----------

		public List<String> Ids
		{
			get { return m_listIds; }

			set { m_listIds = value; }
		}

		// ----- Private Member Data -----

		private List<String> m_listIds;


	}	// End of class GetValuesArgs
}
