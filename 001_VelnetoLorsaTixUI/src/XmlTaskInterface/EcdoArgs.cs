using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Velneto.LorsaTix.OS.Xml;

namespace Velneto.LorsaTix.UI.XmlTaskInterface
{
	/// <summary>
	/// Builds the "getecdo" command; each argument is sent only when its property is not null.
	/// </summary>
	[ComVisible(true)]
	public class EcdoArgs
	{
		public EcdoArgs(string a_strEcdoType = null, string a_strLanguage = null)
		{
			this.EcdoType = a_strEcdoType;
			this.Language = a_strLanguage;
		}
		
		public OsXmlTask.Argument ToCommand()
		{
			List<OsXmlTask.Argument> listArgs = new List<OsXmlTask.Argument>();
		
			// Language is added before ecdotype, so a receiver that reads arguments by position
			// sees them in that order.
			if (Language != null) {
				listArgs.Add(new OsXmlTask.Argument("language", Language));
			}

			if (EcdoType != null) {
				listArgs.Add(new OsXmlTask.Argument("ecdotype", EcdoType));
			}
			
			return new OsXmlTask.Argument("getecdo", listArgs);
		}
		/// <summary>
		/// The <c>Language</c> property gets/sets the language.
		/// </summary>
		public String Language
		{
			get
			{
				 return m_strLanguage;
			}
			set
			{
				 m_strLanguage = value;
			}
		}

		/// <summary>
		/// The <c>EcdoType</c> property gets/sets the Ecdo type to retrieve.
		/// </summary>
		public String EcdoType
		{
			get
			{
				 return m_strEcdoType;
			}
			set
			{
				 m_strEcdoType = value;
			}
		}


		/// <summary>
		///  Member variable of <c>Language</c> property.
		/// </summary>
		private String m_strLanguage;
		/// <summary>
		///  Member variable of <c>EcdoType</c> property.
		/// </summary>
		private String m_strEcdoType;
	}
}
