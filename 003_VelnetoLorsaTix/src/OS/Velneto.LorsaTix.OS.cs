using System;
using System.Globalization;
using System.IO;
using System.Management;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceProcess;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using Microsoft.Win32;

using Velneto.LorsaTix.OS.Logging;

namespace Velneto.LorsaTix.OS
{
	[ComVisible ( true )]
	public class OsIpc
	{
		////////////////
		/// locals
		////////////////

		private enum OsIpcType
		{
			Unknown = 0,
			ReaderFile,
			WriterFile
		}
		OsIpcType m_osipctype = OsIpcType.Unknown;
		OsIpcEvent m_osipceventDelegate = null;
		object m_objLock = new object();
		string m_strFile = null;
		Encoding m_encoding = null;
		int m_iRetry = -1;
		DateTime m_datetimeLast = DateTime.MinValue;

		OsFile.Monitor _monitor = new OsFile.Monitor();

		////////////////
		/// externals
		////////////////

		public OsIpc ()
		{
		}

		/// <summary>
		/// Stops the file monitor when the object is collected without an explicit Stop.
		/// </summary>
		~OsIpc ()
		{
			Stop();
		}

		/// <summary>Configure as a reader inter process communication object.</summary>
		/// <param name="a_osipceventDelegate">Callback for notification when a message is received.  Mandatory.</param>
		/// <param name="a_strFile">File of the inter process communication object.  Mandatory.</param>
		/// <param name="a_encoding">Encoding to convert persistence to/from a string.  Optional, defaults to UTF8.</param>
		/// <param name="a_iRetry">Number of seconds to retry at 100 millisecond intervals to read the data.  Optional, defaults to five.</param>
		/// <returns>True if configured, false otherwise.</returns>
		public bool StartReader ( OsIpcEvent a_osipceventDelegate, string a_strFile, Encoding a_encoding=null, int a_iRetry=-1 )
		{
			if ( a_osipceventDelegate == null || String.IsNullOrEmpty(a_strFile) )
			{
				OsLog.WriteMessage("invalid args");
				return false;
			}
			if ( m_osipctype != OsIpcType.Unknown )
			{
				OsLog.WriteMessage("unable to start - already configured");
				return false;
			}

			m_osipceventDelegate = a_osipceventDelegate;
			m_strFile = a_strFile;
			if ( a_encoding == null )
			{
				m_encoding = System.Text.Encoding.UTF8;
			}
			else
			{
				m_encoding = a_encoding;
			}
			m_iRetry = a_iRetry;
			m_datetimeLast = DateTime.MinValue;

			// If the monitor fails to start, the type stays Unknown, so StartReader can be called
			// again.
			if ( !_monitor.Start(new OsFile.MonitorEvent(MonitorEventDelegate), m_strFile, true) )
			{
				OsLog.WriteMessage("Unable to start");
				return false;
			}

			// The type is set last, so Write and a second start see the object as configured only
			// after the monitor is running.
			m_osipctype = OsIpcType.ReaderFile;

			// return success
			return true;
		}

		/// <summary>Configure as a writer inter process communication object.</summary>
		/// <param name="a_strFile">File of the inter process communication object.  Mandatory.</param>
		/// <param name="a_encoding">Encoding to convert persistence to/from a string.  Optional, defaults to UTF8.</param>
		/// <returns>True if configured, false otherwise.</returns>
		public bool StartWriter ( string a_strFile, Encoding a_encoding=null )
		{
			if ( String.IsNullOrEmpty(a_strFile) )
			{
				OsLog.WriteMessage("invalid args");
				return false;
			}
			if ( m_osipctype != OsIpcType.Unknown )
			{
				OsLog.WriteMessage("unable to start - already configured");
				return false;
			}

			m_strFile = a_strFile;
			if ( a_encoding == null )
			{
				m_encoding = System.Text.Encoding.UTF8;
			}
			else
			{
				m_encoding = a_encoding;
			}

			m_osipctype = OsIpcType.WriterFile;

			// return success
			return true;
		}

		/// <summary>Stop it</summary>
		public void Stop ()
		{
			// Shares the lock with event handling so the delegate is not cleared while a callback
			// is running.
			lock ( m_objLock )
			{
				m_osipceventDelegate = null;
				_monitor.Stop();
				m_osipctype = OsIpcType.Unknown;
			}
		}

		/// <summary>Write or append data</summary>
		/// <returns>True if written, false otherwise.</returns>
		public bool Write ( string a_strData, int a_iStale=0, int a_iRetry=-1 )
		{
			OsLog.WriteDebugMessage("Enter method");
			switch ( m_osipctype )
			{
				case OsIpcType.Unknown:
				case OsIpcType.ReaderFile:
					OsLog.WriteMessage("Not started yet or not a writer: " + m_osipctype.ToString());
					return false;

				case OsIpcType.WriterFile:
					break;

				default:
					throw new NotSupportedException("missing case statement: " + m_osipctype.ToString());
			}
			// A retry of -1 means the default of five seconds.
			return WriteFile(a_strData, a_iStale, a_iRetry==-1?5:a_iRetry);
		}

		/***********************************************************/

		void MonitorEventDelegate ( OsFile.MonitorEventType a_monitoreventtype, string a_strFile )
		{
			OsLog.WriteDebugMessage("ipc file changed detected: " + a_monitoreventtype.ToString() + " <" + a_strFile + ">");
			// The callback runs while holding the lock, so Stop on another thread waits until a
			// callback in progress returns, and no callback starts after Stop clears the delegate.
			lock ( m_objLock )
			{
				// Events can still arrive after Stop until the monitor has shut down.
				if ( m_osipceventDelegate == null )
				{
					OsLog.WriteMessage("Delegate not set");
					return;
				}

				// convert rename to created/deleted
				if ( a_monitoreventtype == OsFile.MonitorEventType.Renamed )
				{
					// File names are compared without regard to case. A rename onto the watched
					// name counts as a create, and a rename to any other name counts as a delete.
					if ( Path.GetFileName(a_strFile).ToUpperInvariant() != Path.GetFileName(m_strFile).ToUpperInvariant() )
					{
						// rename to anything else is a delete
						a_monitoreventtype = OsFile.MonitorEventType.Deleted;
					}
					else
					{
						// rename from anything else is a create
						a_monitoreventtype = OsFile.MonitorEventType.Created;
					}
				}

				switch ( a_monitoreventtype )
				{
					case OsFile.MonitorEventType.Init:
					case OsFile.MonitorEventType.Created:
					{
						string strData = ReadFile(a_monitoreventtype);
						// Created and Init always notify, with an empty string when the file could
						// not be read or parsed. Changed notifies only when a message was
						// accepted.
						if ( strData == null )
							strData = "";
						m_osipceventDelegate(OsIpcEventType.Created, strData);
						break;
					}

					case OsFile.MonitorEventType.Changed:
					{
						string strData = ReadFile(a_monitoreventtype);
						if ( strData != null )
							m_osipceventDelegate(OsIpcEventType.Changed, strData);
						break;
					}

					case OsFile.MonitorEventType.Deleted:
					{
						m_osipceventDelegate(OsIpcEventType.Deleted, "");
						break;
					}

					default:
					{
						OsLog.WriteMessage("Unhandled event type");
						break;
					}
				}
			}
		}

		/// <summary>Read XML document and convert into inner text.</summary>
		/// <returns>Inner text of tag data, or null if not valid.</returns>
		string ReadFile ( OsFile.MonitorEventType a_monitoreventtype )
		{
			OsLog.WriteDebugMessage("Enter method");
			int iRetryMillisecond = m_iRetry;
			if ( iRetryMillisecond < 0 )
				iRetryMillisecond = 5;
			// Converts seconds into attempts at 100 milliseconds each, so the default of 5 gives
			// 50 attempts, about five seconds. A stored retry of zero makes no attempt at all, and
			// the read returns null.
			iRetryMillisecond *= 1000/100;
			for ( ; iRetryMillisecond > 0; iRetryMillisecond-- )
			{
				try
				{
					string strData;
					// FileShare.Read lets other readers open the file but keeps a writer out
					// during the read.
					using ( FileStream fs = new FileStream(m_strFile, FileMode.Open, FileAccess.Read, FileShare.Read) )
					{
						using ( StreamReader sr = new StreamReader(fs, m_encoding) )
						{
							strData = sr.ReadToEnd();
						}
					}
					strData = ParseData(a_monitoreventtype, strData);
					OsLog.WriteDebugMessage("Exit method");
					return strData;
				}
				catch ( Exception e )
				{
					// Only sharing and access errors are treated as temporary and retried. Any
					// other error ends the read at once.
					if ( e is UnauthorizedAccessException || e is IOException )
					{
						OsLog.WriteDebugMessage("File in use <" + m_strFile + ">" + e.Message);
						if ( iRetryMillisecond <= 1 )
						{
							OsLog.WriteMessage("File in use too long <" + m_strFile + ">: " + e.Message);
							break;
						}
						Thread.Sleep(100);
						continue;
					}
					else
					{
						OsLog.WriteMessage("Unable to read inter process data to <" + m_strFile + ">: " + e.Message);
						break;
					}
				}
			}
			OsLog.WriteDebugMessage("Exit method");
			return null;
		}

		/// <summary>Convert XML string into a valid data string.</summary>
		/// <param name="a_strData">XML string with valid OsIpc format.  Mandatory.</param>
		/// <returns>Converted data or null if not valid.</returns>
		string ParseData ( OsFile.MonitorEventType a_monitoreventtype, string a_strData )
		{
			// parse
			XmlDocument document;
			XmlNode node;
			try
			{
				OsLog.WriteDebugMessage("Enter method: " + a_strData);

				document = new XmlDocument ();
				document.LoadXml(a_strData);
				node = document.DocumentElement;

				if ( node == null )
				{
					OsLog.WriteMessage("Invalid XML data: " + a_strData);
					return null;
				}
			}
			catch ( Exception e )
			{
				OsLog.WriteMessage("Invalid XML data: " + e.Message);
				return null;
			}

			// get outer main tag
			if ( node.Name != "osipc" )
			{
				OsLog.WriteMessage("Invalid outer tag: " + node.Name);
				return null;
			}
			// get outer first tag
			if ( !node.HasChildNodes || node.FirstChild == null )
			{
				OsLog.WriteMessage("Missing tags");
				return null;
			}

			// get inner main tag
			node = node.FirstChild;
			if ( node == null || node.Name != "message" || !node.HasChildNodes || node.FirstChild == null )
			{
				OsLog.WriteMessage("Invalid message tag: " + node.Name);
				return null;
			}

			// get inner first tag
			int iStale = 0;
			bool bParsed = false;
			string strData = null;
			node = node.FirstChild;
			while ( node != null )
			{
				switch ( node.Name )
				{
					case "data":
					{
						strData = node.InnerText;
						break;
					}

					case "stale":
					{
						if ( !Int32.TryParse(node.InnerText, out iStale) )
						{
							OsLog.WriteMessage("Invalid stale <" + node.InnerText + ">");
							iStale = 0;
						}
						// The stale check runs when the time tag is seen, so stale must come
						// before time. The writer emits them in that order.
						if ( bParsed )
						{
							// can no longer use this for validation
							OsLog.WriteMessage("Too late to check stale");
						}
						break;
					}

					case "time":
					{
						// convert time string to DateTime
						DateTime datetimeStart;
						// Must match the format and invariant culture the writer uses, and is
						// compared against UtcNow.
						if ( !DateTime.TryParseExact(node.InnerText, "yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture, DateTimeStyles.None, out datetimeStart) )
						{
							OsLog.WriteMessage("Invalid date format: " + node.InnerText);
							return null;
						}

						// ignore stale data
						if ( a_monitoreventtype == OsFile.MonitorEventType.Init )
						{
							// on start just use newest file (which is what ever is in the file)
							if ( iStale == 0 || datetimeStart.AddMilliseconds(iStale) <= DateTime.UtcNow )
							{
								OsLog.WriteDebugMessage("data is from before we started or too old");
								return null;
							}
							OsLog.WriteDebugMessage("process stale message: " + node.InnerText);
						}

						// if written too fast, make sure not to process it again
						if ( m_datetimeLast == datetimeStart )
						{
							OsLog.WriteDebugMessage("already processed this message");
							return null;
						}
						m_datetimeLast = datetimeStart;

						bParsed = true;
						break;
					}

					default:
					{
						OsLog.WriteDebugMessage("not a supported tag: " + node.Name);
						break;
					}
				}
				node = node.NextSibling;
			}
			// A message needs both a time and a data tag. Other tags are ignored.
			if ( !bParsed || strData == null )
			{
				OsLog.WriteMessage("Incomplete data: " + bParsed.ToString() + "," + (strData==null?"null":strData.ToString()));
				return null;
			}

			OsLog.WriteDebugMessage("Exit method: " + strData);
			return strData;
		}

		bool WriteFile ( string a_strData, int a_iStale, int a_iRetry )
		{
			try
			{
				// The directory is created first because opening the file with OpenOrCreate does
				// not create missing folders.
				if ( !OsFile.CreateDirectory(Path.GetDirectoryName(m_strFile)) )
				{
					OsLog.WriteMessage("Unable to create directory: " + Path.GetDirectoryName(m_strFile));
					return false;
				}
			}
			catch ( Exception e )
			{
				OsLog.WriteMessage("Unable to create directory for <" + m_strFile + ">: " + e.Message);
				return false;
			}

			// data must consist only of characters allowed in XML
			try
			{
				XmlConvert.VerifyXmlChars(a_strData ?? "");
			}
			catch ( XmlException e )
			{
				OsLog.WriteMessage("Invalid characters in data for <" + m_strFile + ">: " + e.Message);
				return false;
			}

			// build data to write
			string strMessage =
				"<?xml version='1.0' ?>\r\n" +
				"<osipc>\r\n" +
					"\t<message>\r\n" +
						"\t\t<stale>" + a_iStale.ToString(CultureInfo.InvariantCulture) + "</stale>\r\n" +
						"\t\t<time>" + DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture) + "</time>\r\n" +
						"\t\t<data><![CDATA[" + (a_strData ?? "").Replace("]]>", "]]]]><![CDATA[>") + "]]></data>\r\n" +
					"\t</message>\r\n" +
				"</osipc>\r\n";

			// Same conversion as the reader: seconds times 10 attempts at 100 milliseconds. A
			// retry of zero, or any negative value other than -1, makes no attempt and returns
			// false.
			for ( int iRetryMillisecond = a_iRetry * 1000/100; iRetryMillisecond > 0; iRetryMillisecond-- )
			{
				try
				{
					// FileShare.None makes a reader's open fail with IOException while the write
					// is in progress, and the reader then retries.
					using ( FileStream fs = new FileStream(m_strFile, FileMode.OpenOrCreate, FileAccess.Write, FileShare.None) )
					{
						using ( StreamWriter sw = new StreamWriter(fs, m_encoding) )
						{
							sw.Write(strMessage);
							sw.Flush();
							// OpenOrCreate does not truncate, so without this a shorter message
							// would leave the tail of the previous, longer one after it and the
							// XML would no longer parse.
							fs.SetLength(fs.Position);
						}
					}
					OsLog.WriteDebugMessage("Exit method");
					return true;
				}
				catch ( Exception e )
				{
					if ( e is UnauthorizedAccessException || e is IOException )
					{
						OsLog.WriteDebugMessage("File in use <" + m_strFile + ">" + e.Message);
						if ( iRetryMillisecond <= 1 )
						{
							OsLog.WriteMessage("File in use too long <" + m_strFile + ">: " + e.Message);
							break;
						}
						Thread.Sleep(100);
						continue;
					}
					else
					{
						OsLog.WriteMessage("Unable to write data to <" + m_strFile + ">: " + e.Message);
						break;
					}
				}
			}
			OsLog.WriteDebugMessage("Exit method");
			return false;
		}
	} // OsIpc
}
