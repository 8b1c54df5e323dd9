using System;
using System.Runtime.InteropServices;


namespace Velneto.LorsaTix.UI.XmlTaskInterface
{
	/// <summary>
	/// AccessItem class for storing a setting id e.g. "resolution"
	/// and the access the driver reports for it e.g. "readonly".
	/// </summary>
	[ComVisible(true)]

	public class AccessItem
	{
		// ----- Public Methods and Initializers -----

		public AccessItem(
			String a_strId,
			String a_strAccess)
		{
			Id = a_strId;
			Access = a_strAccess;
		}


		// ---------- Public Properties ----------

		public String Id { get; set; }

		public String Access { get; set; }

	}	// End of class AccessItem
}
