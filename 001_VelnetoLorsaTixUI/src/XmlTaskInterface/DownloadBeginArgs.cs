using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Velneto.LorsaTix.OS.Xml;

namespace Velneto.LorsaTix.UI.XmlTaskInterface
{
	/// <summary>
	/// Builds the "downloadbegin" command from a file name with a size and an offset.
	/// </summary>
	[ComVisible(true)]
	public class DownloadBeginArgs
	{
		public DownloadBeginArgs(string a_strFilename = null, int a_iDataSize = 0, int a_iDataOffset = 0)
		{
			this.Filename = a_strFilename;
			this.DataSize = a_iDataSize;
			this.DataOffset = a_iDataOffset;
		}

		public OsXmlTask.Argument ToCommand()
		{
			List<OsXmlTask.Argument> listArgs = new List<OsXmlTask.Argument>();

			// Without a file name the command carries no data file, so DataSize and DataOffset are
			// dropped as well.
			if (Filename != null) {
				listArgs.Add(OsXmlTask.Argument.CreateDataFile("datafile", Filename, DataSize, DataOffset));
			}

			return new OsXmlTask.Argument("downloadbegin", listArgs);
		}
		/// <summary>
		/// The <c>Filename</c> property gets/sets the file as an absolute path.
		/// </summary>
		public String Filename
		{
			get
			{
				 return m_strFilename;
			}
			set
			{
				 m_strFilename = value;
			}
		}

		/// <summary>
		/// The <c>DataSize</c> property gets/sets the DataSize to use starting at the offset.
		/// </summary>
		public int DataSize
		{
			get
			{
				 return m_iDataSize;
			}
			set
			{
				 m_iDataSize = value;
			}
		}

		/// <summary>
		/// The <c>DataOffset</c> property gets/sets the offset to begin reporting the data size.
		/// </summary>
		public int DataOffset
		{
			get
			{
				 return m_iDataOffset;
			}
			set
			{
				 m_iDataOffset = value;
			}
		}


		/// <summary>
		///  Member variable of <c>Filename</c> property.
		/// </summary>
		private String m_strFilename;
		/// <summary>
		///  Member variable of <c>DataSize</c> property.
		/// </summary>
		private int m_iDataSize;
		/// <summary>
		///  Member variable of <c>DataOffset</c> property.
		/// </summary>
		private int m_iDataOffset;

	}
}
