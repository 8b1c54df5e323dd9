using System;
using System.Runtime.InteropServices;


namespace Velneto.LorsaTix.UI.XmlTaskInterface
{
	/// <summary>
	/// LabelItem class for storing a window widget id e.g. "status.title"
	/// and a visual text associated with it e.g. "Ready to Scan".
	/// </summary>
	[ComVisible(true)]

	public class LabelItem
	{
		// ----- Public Methods and Initializers -----

		public LabelItem(
			String a_strId = null, 
			String a_strText = null)
		{
			// Both parts are optional. Id names a window widget, and Text is what that widget
			// shows.
			Id = a_strId;
			Text = a_strText;
		}


		/// <summary>
		///   <para>
		///     Get a debug-worthy string for this item.
		///   </para>
		/// </summary>
		public override String ToString()
		{
			// Null parts become empty text here, so {null,null} prints as "{,}". Example:
			// {status.title,Ready to Scan}.
			return "{" + Id + "," + Text + "}";
		}



		// ---------- Public Properties ----------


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


		// ----- Private Member Data -----

		private String m_strId;
		private String m_strText;


	}	// End of class LabelItem
}
