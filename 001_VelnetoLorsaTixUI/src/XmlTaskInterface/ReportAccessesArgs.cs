using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

using Velneto.LorsaTix.OS.Logging;
using static Velneto.LorsaTix.OS.Xml.OsXmlTask;


namespace Velneto.LorsaTix.UI.XmlTaskInterface
{
	/// <summary>
	///   <para>
	///     This is the args class for the "ReportAccesses" command.
	///     It is custom and does not follow the typical design, since
	///     it does not convert all args to members, just the supported ones.
	///   </para>
	/// </summary>
	[ComVisible(true)]
	public class ReportAccessesArgs
	{
		// ----- Public Methods and Initializers -----

		/// <summary>
		///   <para>
		///     Parse an OsXmlTask argument list and save known args to properties.
		///   </para>
		/// </summary>
		public ReportAccessesArgs(
			List<Argument> a_listArgs)
		{
			Parse(a_listArgs);
		}

	

		// ---------- Public Properties ----------
		
		public List<AccessItem> AccessItems
		{
			get { return m_listAccessItems; }

			set { m_listAccessItems = value; }
		}



		// ---------- Private Members ----------

		private void Parse(
			List<Argument> a_listArgs)
		{
			// Pairs come from a flat list. An "id" flushes the previous pair only if that pair had
			// an access value.
			String strId = null;
			String strAccess = null;

			// The list always exists after construction, even for null input.
			AccessItems = new List<AccessItem>();

			if (a_listArgs == null)
			{
				OsLog.WriteMessage(
					"Null argument: a_listArgs");
				return;
			}

			foreach (Argument argIter in a_listArgs)
			{
				if (argIter.Value == null)
				{
					OsLog.WriteMessage(
						"Missing argument value: "
						+ ((argIter.Name == null) ? ("null") : (argIter.Name)));
					continue;
				}

				switch (argIter.Name)
				{
					case "id":
						// Example: id=a, access=r, id=b, id=c, access=w gives (a,r) and (c,w). b
						// is dropped for lacking access.
						if (strId != null && strAccess != null)
						{
							AccessItems.Add(new AccessItem(strId, strAccess));
						}
						// Access is cleared so it cannot attach to the next id.
						strAccess = null;
						// Save the new id
						strId = argIter.Value;
						break;

					case "access":
						// An access seen before any id is dropped by the next id or by the final
						// null check.
						strAccess = argIter.Value;
						break;

					default:
						OsLog.WriteDebugMessage(
							"Unexpected argument: "
							+ ((argIter.Name == null) ? ("null") : (argIter.Name)));
						break;
				}
			}

			//save last one if it is valid
			if (strId != null && strAccess != null)
			{
				AccessItems.Add(new AccessItem(strId, strAccess));
			}
		}
	

		// ----- Private Member Data -----

		private List<AccessItem> m_listAccessItems;

	}	// End of class ReportAccessesArgs
}
