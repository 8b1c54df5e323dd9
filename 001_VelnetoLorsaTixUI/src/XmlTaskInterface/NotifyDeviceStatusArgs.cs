using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Xml.XPath;
using System.Windows.Forms;
using Microsoft.Win32;

using Velneto.LorsaTix.OS.Logging;
using static Velneto.LorsaTix.OS.Xml.OsXmlTask;



namespace Velneto.LorsaTix.UI.XmlTaskInterface
{
	/// <summary>
	///   <para>
	///     This is the args class for the "NotifyDeviceStatus" command.
	///     It is custom and does not follow the typical design, since
	///     it does not convert all args to members, just the supported ones.
	///   </para>
	/// </summary>
	[ComVisible(true)]

	public class NotifyDeviceStatusArgs
	{
		// ----- Public Methods and Initializers -----

		/// <summary>
		///   <para>
		///     Parse an OsXmlTask argument list and save known args to properties.
		///   </para>
		/// </summary>
		public NotifyDeviceStatusArgs(
			List<Argument> a_listArgs)
		{
			// The item list is always created before parsing, so ValueItems is never null after
			// construction.
			Parse(a_listArgs);
		}



		// ---------- Public Properties ----------

		public List<ValueItem> ValueItems
		{
			get { return m_listValueItems; }

			set { m_listValueItems = value; }
		}



		// ---------- Private Members ----------

		private void Parse(
			List<Argument> a_listArgs)
		{
			// The list is flat, so the three fields are gathered across arguments. An "id" begins
			// a new item and ends the one before it.
			String strId = null;
			String strValue = null;
			String strText = null;

			ValueItems = new List<ValueItem>();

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
					// Example: id=a, value=1, text=x, id=b, value=2, text=y gives two items. An
					// item that lacks value or text when the next id comes is dropped.
					case "id":
						//save a new ValueItem with the old settings
						//(if we hadn't gotten to the end of last valueitem)
						if (strId != null && strValue != null & strText != null)
						{
							ValueItems.Add(new ValueItem(strId, strValue, strText));
						}
						//reset the values
						strValue = null;
						strText = null;
						// Save the new id
						strId = argIter.Value;
						break;

					case "value":
						// A value or text seen before any id is kept. It joins the first id only
						// if that id is not reached, because the id case clears both.
						strValue = argIter.Value;
						break;

					case "text":
						strText = argIter.Value;
						break;

					default:
						OsLog.WriteDebugMessage(
							"Unexpected argument: "
							+ ((argIter.Name == null) ? ("null") : (argIter.Name)));
						break;
				}
			}

			//save the last ValueItem if it is valid
			if (strId != null && strValue != null & strText != null)
			{
				ValueItems.Add(new ValueItem(strId, strValue, strText));
			}
		}


		// ----- Private Member Data -----

		private List<ValueItem> m_listValueItems;

	}	// End of class NotifyDeviceStatusArgs
}
