using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

using Velneto.LorsaTix.OS.Logging;
using static Velneto.LorsaTix.OS.Xml.OsXmlTask;


namespace Velneto.LorsaTix.UI.XmlTaskInterface
{
	/// <summary>
	///   <para>
	///     This is the args class for the "GetLog" command.  It is custom
	///     and does not follow the typical design, since it does not convert
	///     all args to members, just the supported ones.
	///   </para>
	/// </summary>
	[ComVisible(true)]

	public class GetLogArgs
	{
		// ----- Public Methods and Initializers -----

		public GetLogArgs(
			string a_strLogType = null)
		{
			// A null log type is kept as null, so ToCommand leaves out the "logtype" tag and sends
			// a bare "getlog" command.
			LogType = a_strLogType;
		}



		/// <summary>
		///   <para>
		///     Convert this class into an argument for transmission.
		///   </para>
		/// </summary>
		public Argument ToCommand()
		{
			// Only the optional "logtype" child is built here. The command name is attached after
			// the children are collected.
			List<Argument> listResult = new List<Argument>();

			// ----- Add the normal tags -----

			if (LogType != null)
			{
				listResult.Add(new Argument("logtype", LogType));
			}

			// ----- Return the command -----

			Argument argCommand = new Argument("getlog", listResult);

			// The command always has at least an empty child list, so the receiver can rely on
			// "getlog" arriving even with no log type.
			return argCommand;

		} // End ToCommand()


		// ---------- Public Properties ----------

		public String LogType
		{
			get { return m_strLogType; }

			set { m_strLogType = value; }
		}

		// ----- Private Member Data -----

		private String m_strLogType;


	}	// End of class GetLogArgs
}
