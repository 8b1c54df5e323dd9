using System.Runtime.InteropServices;


namespace Velneto.LorsaTix.UI.XmlTaskInterface
{
	/// <summary>
	/// OutlineItem class for storing an image outline, i.e.
	/// offset and width and height values
	/// </summary>
	[ComVisible(true)]
	public class OutlineItem
	{
		// ----- Public Methods and Initializers -----

		public OutlineItem(
            int a_iImageOffsetX = 0,
            int a_iImageOffsetY = 0,
            int a_iImageWidth = 0,
            int a_iImageHeight = 0)
		{
			// All four default to 0, so new OutlineItem() is an empty outline at the origin.
			ImageOffsetX = a_iImageOffsetX;
			ImageOffsetY = a_iImageOffsetY;
			ImageWidth = a_iImageWidth;
			ImageHeight = a_iImageHeight;
		}

		

		// ---------- Public Properties ----------

		public int ImageOffsetX
		{
			// No check ties offset, width and height together. Negative values are stored as
			// given.
			get { return m_iImageOffsetX; }

			set { m_iImageOffsetX = value; }
		}

		public int ImageOffsetY
		{
			get { return m_iImageOffsetY; }

			set { m_iImageOffsetY = value; }
		}

		public int ImageWidth
		{
			get { return m_iImageWidth; }

			set { m_iImageWidth = value; }
		}

		public int ImageHeight
		{
			get { return m_iImageHeight; }

			set { m_iImageHeight = value; }
		}


		// ----- Private Member Data -----

		private int m_iImageOffsetX;
		private int m_iImageOffsetY;
		private int m_iImageWidth;
		private int m_iImageHeight;

	}	// End of class OutlineItem
}
