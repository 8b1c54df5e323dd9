/*
 * Builds the "ecdocustomnew" task command, adding EcdoCustomType as a child argument only when it
 * is not null.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Velneto.LorsaTix.OS.Xml;

namespace Velneto.LorsaTix.UI.XmlTaskInterface
{
	[ComVisible(true)]
	public class EcdoCustomNewArgs
	{
		public EcdoCustomNewArgs(string a_strEcdoCustomType = null)
		{
			this.EcdoCustomType = a_strEcdoCustomType;
		}
		
		public OsXmlTask.Argument ToCommand()
		{
			List<OsXmlTask.Argument> listArgs = new List<OsXmlTask.Argument>();
		
			if (EcdoCustomType != null) {
				// The value is sent under the key "ecdocustomcolortype", which differs from the
				// property name, so whatever reads the command must match this key.
				listArgs.Add(new OsXmlTask.Argument("ecdocustomcolortype", EcdoCustomType));
			}
			
			return new OsXmlTask.Argument("ecdocustomnew", listArgs);
		}
		/// <summary>
		/// The <c>EcdoCustomType</c> property gets/sets the EcdoCustom type.
		/// </summary>
		public String EcdoCustomType
		{
			get
			{
				 return m_strEcdoCustomType;
			}
			set
			{
				 m_strEcdoCustomType = value;
			}
		}


		/// <summary>
		///  Member variable of <c>EcdoCustomType</c> property.
		/// </summary>
		private String m_strEcdoCustomType;
	}
}
