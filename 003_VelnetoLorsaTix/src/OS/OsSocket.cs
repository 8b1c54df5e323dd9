using System;
using System.Runtime.CompilerServices;
using System.Net;
using System.Net.Sockets;
using System.IO;
using System.Diagnostics;
using System.Runtime.InteropServices;

using Velneto.LorsaTix.OS.Logging;

namespace Velneto.LorsaTix.OS
{
	/// <summary>
	/// ClassLibrary containing OS socket functionality.
	/// </summary>
	[ComVisible(true)]

	public class OsSocket
	{
		enum OsSocketType : int
		{
			Undefined = 0,
			Tcpip,
			/// <summary>
			/// The enum values are used as array indexes. Last sizes every per-type array, so new
			/// types must go before Last.
			/// </summary>
			SharedMemoryReadOnly = 3,
			SharedMemoryWriteOnly,
			SharedMemoryReadWrite,
			MessageQueueReadOnly,
			MessageQueueWriteOnly,
			MessageQueueReadWrite,
			Last
		};

		OsRingBuffer[] m_aosringbuffer;
		OsSync[] m_aossyncOkToRead;
		OsSync[] m_aossyncOkToWrite;
		OsSocketType m_ossockettype;
		Socket m_socket;
		string[] m_astrFilename;
		int m_i32Timeout;
		int m_i32Retry;
		bool[] m_ablCancel;
		int[]  m_amqdt;
		int m_pidt;
		static int s_iKaNetwork = -1;
		static int s_iKaNetworkDev = -1;
		private const string m_szCompanyDomain = ".corp.example";

		private const int O_RDONLY = 0x0000;    /* open for reading only */
		private const int O_WRONLY = 0x0001;    /* open for writing only */
		private const int CLOCK_REALTIME = 0;

		/// <summary>
		/// Explicit offsets fix this struct's layout for passing by ref to mq_getattr: four longs
		/// and reserved room, 64 bytes on 64-bit Linux; each field reads the low half of its long.
		/// </summary>
		[StructLayout(LayoutKind.Explicit, Pack = 8, Size = 64)]
		private struct mq_attr
		{
			[FieldOffset(0)]
			public uint mq_flags;
			[FieldOffset(8)]
			public uint mq_maxmsg;
			[FieldOffset(16)]
			public uint mq_msgsize;
			[FieldOffset(24)]
			public uint mq_curmsgs;
		};
		#pragma warning disable

		[StructLayout(LayoutKind.Explicit, Pack = 4)]
		private struct TimeVal
		{
			[FieldOffset(0)]
			public uint tv_sec;
			[FieldOffset(4)]
			public uint tv_usec;
		};
		#pragma warning restore
		/// <summary>
		/// Passed by ref as the absolute deadline to clock_gettime and to the timed queue calls.
		/// </summary>
		[StructLayout(LayoutKind.Explicit, Pack = 8)]
		private struct Timespec
		{
			[FieldOffset(0)]
			public long tv_sec;
			[FieldOffset(8)]
			public long tv_nsec;
		};

		private enum errno : int
		{
			ECHILD   = 10,
			ETIMEDOUT = 110,
		};

		/// <summary>
		/// Process ids of the creator and the connector of a shared memory socket
		/// </summary>
		public struct	ProcessId
		{
			/// <summary>
			/// Process id of the creator
			/// </summary>
			public ulong u64CreatePid;
			/// <summary>
			/// Process id of the connector
			/// </summary>
			public ulong u64ConnectPid;
		}
		[DllImport("librt.so.1", SetLastError = true)]
		static extern private int mq_open(string name, int oflag);

		[DllImport("librt.so.1", SetLastError = true)]
		static extern private int mq_close(int mqdes);

		[DllImport("librt.so.1", SetLastError = true)]
		static extern private int mq_unlink(string name);
			
		[DllImport("librt.so.1", SetLastError = true)]
		static extern private int mq_timedreceive(int mqdes, [Out, MarshalAs(UnmanagedType.LPArray,SizeParamIndex=2)]byte[] msg_ptr, uint msg_len, ref uint msg_prio, ref Timespec abs_timeout);

		[DllImport("librt.so.1", SetLastError = true)]
		static extern private int mq_timedsend(int mqdes, [In, MarshalAs(UnmanagedType.LPArray, SizeParamIndex=2)]byte[] msg_ptr, uint msg_len, uint msg_prio, ref Timespec abs_timeout);

		[DllImport("libc", SetLastError = true)]
		static extern private int kill(int pid, int sig);

		[DllImport("librt.so.1", SetLastError = true)]
		static extern private int mq_getattr(int mqdes, ref mq_attr attr);

		[DllImport("librt.so.1", SetLastError = true)]
		static extern private int clock_gettime(int clk_id, ref Timespec tp);

		[DllImport("libc", SetLastError = true)]
		static extern private int gettimeofday(ref TimeVal tp, IntPtr tz);

		/// <summary>
		/// Constructor
		/// </summary>
		public OsSocket()
		{
			m_aosringbuffer = new OsRingBuffer[(int)OsSocketType.Last];
			m_aossyncOkToRead = new OsSync[(int)OsSocketType.Last];
			m_aossyncOkToWrite = new OsSync[(int)OsSocketType.Last];
			m_ossockettype = OsSocketType.Undefined;
			m_i32Timeout = 10;
			// The retry count is derived from the sleep step. Each retry sleeps m_i32Timeout (10
			// ms), so 5000 / 10 = 500 retries is about 5 seconds of busy waiting.
			m_i32Retry = 5000/m_i32Timeout;
			m_astrFilename = new string[(int)OsSocketType.Last];
			m_amqdt = new int[(int)OsSocketType.Last];
			m_ablCancel = new bool[(int)OsSocketType.Last];
			// -1 marks a queue that is not open, and Close skips those. Close stores 0 after
			// closing.
			m_amqdt[(int)OsSocketType.MessageQueueReadOnly] = -1;
			m_amqdt[(int)OsSocketType.MessageQueueWriteOnly] = -1;
		}

		///<summary>
		///  Destructor
		///</summary> 
		~OsSocket()
		{
			Close();
		}

		/// <summary>
		/// Closes the socket, the shared memory and the message queues
		/// </summary>
		public void Close() 
		{
			if (m_socket != null)
			{
				try
				{
					// Shutdown before Close ends both directions of the stream. A failure is
					// logged, and the socket is then closed as well.
					m_socket.Shutdown(SocketShutdown.Both);
					m_socket.Close();
					m_socket = null;
				}
				catch (Exception e)
				{
					OsLog.WriteMessage(e.Message, 0);
					m_socket.Close();
					m_socket = null;
				}
			}

			if (m_aosringbuffer != null)
			{
				if (m_aosringbuffer[(int)OsSocketType.SharedMemoryReadOnly] != null)
				{
					m_aosringbuffer[(int)OsSocketType.SharedMemoryReadOnly].Close();
					m_aosringbuffer[(int)OsSocketType.SharedMemoryReadOnly] = null;
				}

				if (m_aosringbuffer[(int)OsSocketType.SharedMemoryWriteOnly] != null)
				{
					m_aosringbuffer[(int)OsSocketType.SharedMemoryWriteOnly].Close();
					m_aosringbuffer[(int)OsSocketType.SharedMemoryWriteOnly] = null;
				}

				m_aosringbuffer = null;
			}

			if (m_aossyncOkToRead != null)
			{
				if (m_aossyncOkToRead[(int)OsSocketType.SharedMemoryReadOnly] != null) // note: both will be non-null
				{
					m_aossyncOkToRead[(int)OsSocketType.SharedMemoryReadOnly].EventClose();
					m_aossyncOkToRead[(int)OsSocketType.SharedMemoryReadOnly] = null;
				}

				if (m_aossyncOkToRead[(int)OsSocketType.SharedMemoryWriteOnly] != null) // note: both will be non-null
				{
					m_aossyncOkToRead[(int)OsSocketType.SharedMemoryWriteOnly].EventClose();
					m_aossyncOkToRead[(int)OsSocketType.SharedMemoryWriteOnly] = null;
				}

				m_aossyncOkToRead = null;
			}

			if (m_aossyncOkToWrite != null)
			{
				if (m_aossyncOkToWrite[(int)OsSocketType.SharedMemoryReadOnly] != null) // note: both will be non-null
				{
					m_aossyncOkToWrite[(int)OsSocketType.SharedMemoryReadOnly].EventClose();
					m_aossyncOkToWrite[(int)OsSocketType.SharedMemoryReadOnly] = null;
				}

				if (m_aossyncOkToWrite[(int)OsSocketType.SharedMemoryWriteOnly] != null) // note: both will be non-null
				{
					m_aossyncOkToWrite[(int)OsSocketType.SharedMemoryWriteOnly].EventClose();
					m_aossyncOkToWrite[(int)OsSocketType.SharedMemoryWriteOnly] = null;
				}

				m_aossyncOkToWrite = null;
			}
 
			// close the message queue
			if (m_amqdt != null)
			{
				//close the message_read_q  if it is opened
				if (m_amqdt[(int)OsSocketType.MessageQueueReadOnly] != -1)
				{
					// The name is unlinked again before closing, in case Connect failed before its
					// own unlink.
					if (m_astrFilename[(int)OsSocketType.MessageQueueReadOnly] != null && m_astrFilename[(int)OsSocketType.MessageQueueReadOnly].Length > 0)
					{
						mq_unlink(m_astrFilename[(int)OsSocketType.MessageQueueReadOnly]);
						m_astrFilename[(int)OsSocketType.MessageQueueReadOnly] = null;
					}

					mq_close(m_amqdt[(int)OsSocketType.MessageQueueReadOnly]);
					m_amqdt[(int)OsSocketType.MessageQueueReadOnly] = 0; //closed
					
				}

				//close the message_write_q  if it is opened
				if (m_amqdt[(int)OsSocketType.MessageQueueWriteOnly] != -1)
				{
					if (m_astrFilename[(int)OsSocketType.MessageQueueWriteOnly] != null && m_astrFilename[(int)OsSocketType.MessageQueueWriteOnly].Length > 0)
					{
						mq_unlink(m_astrFilename[(int)OsSocketType.MessageQueueWriteOnly]);
						m_astrFilename[(int)OsSocketType.MessageQueueWriteOnly] = null;
					}

					mq_close(m_amqdt[(int)OsSocketType.MessageQueueWriteOnly]);
					m_amqdt[(int)OsSocketType.MessageQueueWriteOnly] = 0; //closed
				}

				m_amqdt = null;
				m_ablCancel = null;
			}
		}

		/// <summary>
		/// Connects the OsSocket with the server
		/// </summary>
		/// <param name="a_strAddress">Network address to connect with.  Use "@SHAREDMEMORY" for memory mapped files.</param>
		/// <param name="a_strPort">Network port to connect on.  If using memory mapped files, this is the path on where to create the connetion</param>
		/// <returns>
		/// Success, if the connection was a success
		/// otherwise Fail
		/// </returns>
		public OsStatus.OsSts Connect(string a_strAddress, string a_strPort)
		{
			// set socket type based on parameters
			switch (a_strAddress)
			{
				case "@MESSAGEQUEUE": // message queue
					{
						// read/write
						string[] aszTokens = a_strPort.Split(new Char[] {';'});

						if (aszTokens == null || aszTokens.Length < 2)
						{
							string szName = System.IO.Path.GetFileName(a_strPort);
							// With a single path, a file name starting with 'r' makes this side
							// the writer. Any other name makes it the reader.
							if (szName[0] == 'r')
								m_ossockettype = OsSocketType.MessageQueueWriteOnly;
							else
								m_ossockettype = OsSocketType.MessageQueueReadOnly;

							m_astrFilename[(int)m_ossockettype] = a_strPort;
						}
						else
						{
							m_ossockettype = OsSocketType.MessageQueueReadWrite;
							// A two-part port string is "write;read". The first token names the
							// queue this side writes to.
							m_astrFilename[(int)OsSocketType.MessageQueueWriteOnly] = aszTokens[0];
							m_astrFilename[(int)OsSocketType.MessageQueueReadOnly] = aszTokens[1];
						}
						break;
					}
				case "@SHAREDMEMORY": // memory mapped files
					{
						// read/write
						string[] aszTokens = a_strPort.Split(new Char[] {';'});

						if (aszTokens == null || aszTokens.Length < 2)
						{
							string szName = System.IO.Path.GetFileName(a_strPort);
							if (szName[0] == 'r')
								m_ossockettype = OsSocketType.SharedMemoryWriteOnly;
							else
								m_ossockettype = OsSocketType.SharedMemoryReadOnly;

							m_astrFilename[(int)m_ossockettype] = a_strPort;
						}
						else
						{
							m_ossockettype = OsSocketType.SharedMemoryReadWrite;
							// Same "write;read" order as for message queues.
							m_astrFilename[(int)OsSocketType.SharedMemoryWriteOnly] = aszTokens[0];
							m_astrFilename[(int)OsSocketType.SharedMemoryReadOnly] = aszTokens[1];
						}
						
						break;
					}
				default: // tcp/ip
					{
						m_ossockettype = OsSocketType.Tcpip;
						break;
					}
			}

			switch (m_ossockettype)
			{
				case OsSocketType.Tcpip: // tcp/ip
					{
						if (string.IsNullOrEmpty(a_strAddress))
						{
							OsLog.WriteMessage("Null argument: a_strAddress", 0);
							return OsStatus.OsSts.Fail;
						}

						if (string.IsNullOrEmpty(a_strPort))
						{
							OsLog.WriteMessage("Null argument: a_strPort", 0);
							return OsStatus.OsSts.Fail;
						}

						try
						{
                            // Create a TCP/IP  socket.
                            m_socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
							m_socket.Connect(a_strAddress, Convert.ToInt32(a_strPort));
						}
						catch (Exception e)
						{
							OsLog.WriteMessage("Unable to connect to socket: " + a_strAddress + ":" + a_strPort, 0);
							OsLog.WriteMessage(e.Message, 0);
							if (m_socket != null)
								m_socket.Close();
							m_socket = null;
							return OsStatus.OsSts.Fail;
						}
						
						break;
					}
				case OsSocketType.SharedMemoryReadOnly: // shared memory
				case OsSocketType.SharedMemoryWriteOnly:
					{
						// Read-write shared memory opens the read half first. If that fails, the
						// write half is never opened.
						return SharedMemoryConnect(m_ossockettype);
					}
				case OsSocketType.SharedMemoryReadWrite: // shared memory
					{
						OsStatus.OsSts ststatus = SharedMemoryConnect(OsSocketType.SharedMemoryReadOnly);

						if (ststatus != OsStatus.OsSts.Success)
							return ststatus;

						return SharedMemoryConnect(OsSocketType.SharedMemoryWriteOnly);
					}
				case OsSocketType.MessageQueueReadOnly: // message queue
					{
						string szName = "/" + OsFile.PathSplit(m_astrFilename[(int)OsSocketType.MessageQueueReadOnly]);

						try 
						{
							// don't expose clientcertification_pidXXXXX.mq to processes who has the knowledge of pid
							// about ourself
							string szFilename = m_astrFilename[(int)OsSocketType.MessageQueueReadOnly];
							// Takes the digits between "_pid" and the next '.'. For example,
							// "x_pid1234.mq" yields 1234. Any parse failure leaves m_pidt at 0,
							// which turns off the liveness check in Read.
							szFilename = szFilename.Remove(0,szFilename.IndexOf("_pid")+4);
							szFilename = szFilename.Remove(szFilename.IndexOf('.')); // trim ".mq"
							m_pidt = int.Parse(szFilename);
						}
						catch
						{
							m_pidt = 0;
						}

						if (OsLog.IsDebug())
						{
							OsLog.WriteDebugMessage("a_szAddr............................................" + a_strAddress, 0);
							OsLog.WriteDebugMessage("a_szPort............................................" + a_strPort, 0);
							OsLog.WriteDebugMessage("m_aszFilename[OsSocketType.MessageQueueReadOnly]...." + szName, 0);
							OsLog.WriteDebugMessage("pid................................................." + m_pidt, 0);
						}
					
						try
						{
							m_amqdt[(int)OsSocketType.MessageQueueReadOnly] = mq_open(szName, O_RDONLY);
						}
						catch(System.DllNotFoundException eDLLException)
						{
							OsLog.WriteMessage("mq_open read threw DllNotFoundException exception...", 0);
							OsLog.WriteMessage(eDLLException.Message, 0);
							m_amqdt[(int)OsSocketType.MessageQueueReadOnly] = -1;
						}
						catch(Exception e)
						{
							OsLog.WriteMessage(e.Message, 0);
							OsLog.WriteMessage("mq_open read threw exception...", 0);
							OsLog.WriteMessage("Confirm that message queues are available for this kernel, and then reboot...", 0);
							m_amqdt[(int)OsSocketType.MessageQueueReadOnly] = -1;
						}
							
						if (m_amqdt[(int)OsSocketType.MessageQueueReadOnly] == -1)
						{
							OsLog.WriteMessage("mq_open read failed...", 0);
							OsLog.WriteMessage("Confirm that message queues are available for this kernel, and then reboot...", 0);
							Close();
							return OsStatus.OsSts.Fail;
						}

						try
						{
							// The name is unlinked right after opening. The open descriptor stays
							// usable, but no other process can open the queue by name afterwards.
							mq_unlink(szName);
						}
						catch
						{
						}

						break;
					}
				case OsSocketType.MessageQueueWriteOnly: // message queue
					{
						string szName = "/" + OsFile.PathSplit(m_astrFilename[(int)OsSocketType.MessageQueueWriteOnly]);

						try 
						{
							// don't expose clientcertification_pidXXXXX.mq to processes who has the knowledge of pid
							// about ourself
							string szFilename = m_astrFilename[(int)OsSocketType.MessageQueueReadOnly];
							szFilename = szFilename.Remove(0,szFilename.IndexOf("_pid")+4);
							szFilename = szFilename.Remove(szFilename.IndexOf('.')); // trim ".mq"
							m_pidt = int.Parse(szFilename);
						}
						catch
						{
							m_pidt = 0;
						}
					
						if (OsLog.IsDebug())
						{
							OsLog.WriteDebugMessage("a_szAddr............................................" + a_strAddress, 0);
							OsLog.WriteDebugMessage("a_szPort............................................" + a_strPort, 0);
							OsLog.WriteDebugMessage("m_aszFilename[OsSocketType.MessageQueueWriteOnly]..." + szName, 0);
							OsLog.WriteDebugMessage("pid................................................." + m_pidt, 0);
						}

						try
						{
							m_amqdt[(int)OsSocketType.MessageQueueWriteOnly] = mq_open(szName, O_WRONLY);
						}
						catch(Exception e)
						{
							OsLog.WriteMessage(e.Message, 0);
							OsLog.WriteMessage("mq_open write threw exception...", 0);
							OsLog.WriteMessage("Confirm that message queues are available for this kernel, and then reboot...", 0);
							m_amqdt[(int)OsSocketType.MessageQueueWriteOnly] = -1;
						}
				
						if (m_amqdt[(int)OsSocketType.MessageQueueWriteOnly] == -1)
						{
							OsLog.WriteMessage("mq_open write failed...", 0);
							OsLog.WriteMessage("Confirm that message queues are available for this kernel, and then reboot...", 0);
							Close();
							return OsStatus.OsSts.Fail;
						}

						try
						{
							mq_unlink(szName);
						}
						catch
						{
						}

						break;
					}
				case OsSocketType.MessageQueueReadWrite: // message queue
					{
						string szNameRead  = "/" + OsFile.PathSplit(m_astrFilename[(int)OsSocketType.MessageQueueReadOnly]);
						string szNameWrite = "/" + OsFile.PathSplit(m_astrFilename[(int)OsSocketType.MessageQueueWriteOnly]);

						try 
						{
							// don't expose clientcertification_pidXXXXX.mq to processes who has the knowledge of pid
							// about ourself
							string szFilename = m_astrFilename[(int)OsSocketType.MessageQueueReadOnly];
							szFilename = szFilename.Remove(0,szFilename.IndexOf("_pid")+4);
							szFilename = szFilename.Remove(szFilename.IndexOf('.')); // trim ".mq"
							m_pidt = int.Parse(szFilename);
						}
						catch
						{
							m_pidt = 0;
						}

						if (OsLog.IsDebug())
						{
							OsLog.WriteDebugMessage("a_szAddr............................................" + a_strAddress, 0);
							OsLog.WriteDebugMessage("a_szPort............................................" + a_strPort, 0);
							OsLog.WriteDebugMessage("m_aszFilename[OsSocketType.MessageQueueReadOnly]...." + szNameRead, 0);
							OsLog.WriteDebugMessage("m_aszFilename[OsSocketType.MessageQueueWriteOnly]..." + szNameWrite, 0);
							OsLog.WriteDebugMessage("pid................................................." + m_pidt, 0);
						}
					
						try
						{
							m_amqdt[(int)OsSocketType.MessageQueueReadOnly] = mq_open(szNameRead, O_RDONLY);
						}
						catch(Exception e)
						{
							OsLog.WriteMessage(e.Message, 0);
							OsLog.WriteMessage("mq_open read threw exception...", 0);
							OsLog.WriteMessage("Confirm that message queues are available for this kernel, and then reboot...", 0);
							m_amqdt[(int)OsSocketType.MessageQueueReadOnly] = -1;
						}
							
						if (m_amqdt[(int)OsSocketType.MessageQueueReadOnly] == -1)
						{
							OsLog.WriteMessage("mq_open read failed...", 0);
							OsLog.WriteMessage("Confirm that message queues are available for this kernel, and then reboot...", 0);
							Close();
							return OsStatus.OsSts.Fail;
						}

						try
						{
							mq_unlink(szNameRead);
						}
						catch
						{
						}
			
						try
						{
							m_amqdt[(int)OsSocketType.MessageQueueWriteOnly] = mq_open(szNameWrite, O_WRONLY);
						}
						catch(Exception e)
						{
							OsLog.WriteMessage(e.Message, 0);
							OsLog.WriteMessage("mq_open write threw exception...", 0);
							OsLog.WriteMessage("Confirm that message queues are available for this kernel, and then reboot...", 0);
							m_amqdt[(int)OsSocketType.MessageQueueWriteOnly] = -1;
						}
				
						if (m_amqdt[(int)OsSocketType.MessageQueueWriteOnly] == -1)
						{
							OsLog.WriteMessage("mq_open write failed...", 0);
							OsLog.WriteMessage("Confirm that message queues are available for this kernel, and then reboot...", 0);
							Close();
							return OsStatus.OsSts.Fail;
						}

						try
						{
							mq_unlink(szNameWrite);
						}
						catch
						{
						}

						break;
					}
				default:
					{
						OsLog.WriteMessage("Unsupported..." + m_ossockettype.ToString(), 0);
						return OsStatus.OsSts.Fail;
					}

			} // switch statement

			return OsStatus.OsSts.Success;
		}

		/// <summary>
		/// Reads data from the socket
		/// </summary>
		/// <param name="a_abData">Byte buffer of data to receive data</param>
		/// <param name="a_i32Offset">Defines the location in abData to start writing, incoming data will be put into abData starting here.</param>
		/// <param name="a_i32Size">
		/// Number of bytes expected to received.
		/// If there is a timeout and A_i32Size was a larger number than the amount received,
		/// the number of bytes actually received will be found in pi32Bytes.
		/// </param>
		/// <param name="a_pi32Bytes">Number of bytes actually received.</param>
		/// <param name="a_i32Timeout">
		/// Timeout time in milliseconds.
		/// To never timeout pass -1.
		/// To not wait if there is nothing to read pass 0.
		/// </param>
		public OsStatus.OsSts Read(
			byte[] a_abData,
			int a_i32Offset,
			int a_i32Size,
			ref int a_pi32Bytes,
			int a_i32Timeout)
		{
			uint u32MsgPrio = 0;
			mq_attr attr     = default(mq_attr);
			Timespec timespecTimeout = default(Timespec);

			switch (m_ossockettype)
			{
				case OsSocketType.Tcpip:
					{
						if (m_socket == null)
						{
							OsLog.WriteMessage("Must connect a socket first before read", 0);
							return OsStatus.OsSts.Fail;
						}

						// Unix specific code...using Poll() and Available()

						try
						{
							// Poll() returns false for Timeout(result=false) and Success(result=true and available>0).
							// If the result is true, but available is 0,
							// there is no data and the connection is disconnected or closed.
							// Note: A GetSocketOption will return stale data, i.e. a connection that is already disconnected
							bool blTimeout = m_socket.Poll(a_i32Timeout * 1000, SelectMode.SelectRead);
							int i32Available = m_socket.Available;

							// Poll reporting readable while Available is 0 means the peer closed.
							// So does a failed zero-byte probe. Only the remaining cases count as
							// a timeout.
							if (i32Available == 0)
							{
								// Poll() true without data, a disconnected socket or a failed zero byte send mean a lost connection,
								// anything else is a timeout
								if (!m_socket.Connected || blTimeout || !IsSocketConnected())
									throw new Exception("Lost socket connection. (m_socket.Connected=" + m_socket.Connected + " blPollRet=" + blTimeout + " IsSocketConnected()=" + IsSocketConnected());

								return OsStatus.OsSts.Timeout;
							}
							else if (i32Available > a_i32Size)
							{
								// Receive below will read and throw out the overflow
								// from the Socket.Receive documentation, "If the received datagram is larger than buffer..."
								i32Available = a_i32Size;
							}

							SocketError errorReceive;
							a_pi32Bytes = m_socket.Receive(a_abData, a_i32Offset, i32Available, SocketFlags.Partial, out errorReceive);

							switch (errorReceive)
							{
							case SocketError.Success:
							case SocketError.WouldBlock:
								// A count different from what Available reported is only logged.
								// The call still returns Success with the smaller count in
								// a_pi32Bytes.
								if (a_pi32Bytes != i32Available) // something worked, but not what we expected
									OsLog.WriteMessage("LOST DATA: Receive() didn't match Poll()", 0);
								// normal case
								break;

							default:
								// Should never happen, but we can get InProgress, NetworkReset, ConnectionAborted, ConnectionReset, ConnectionRefused
								throw new Exception("Lost socket connection: " + errorReceive.ToString());
							}
						}
						catch (Exception e)
						{
							// log what we know before throwing
							OsLog.WriteMessage(e.Message, 0);
							OsLog.WriteMessage("VERY BAD: EXITING SOCKET THREAD AND APP...", 0);
							return OsStatus.OsSts.ProcessExited;
						}

						break;
					}
				case OsSocketType.SharedMemoryReadOnly:
				case OsSocketType.SharedMemoryReadWrite:
					{
						return SharedMemoryRead(a_abData, a_i32Offset, a_i32Size, ref a_pi32Bytes, a_i32Timeout);
					}
				case OsSocketType.MessageQueueReadOnly:
				case OsSocketType.MessageQueueReadWrite:
					{
						// The remaining time only counts down in one-second steps, however long
						// each receive actually took.
						int iTimeoutRemain;
						if (a_i32Timeout < 0)
							iTimeoutRemain = Int32.MaxValue;
						else 
							iTimeoutRemain = (a_i32Timeout < 10000) ? 10000 : a_i32Timeout; // min 10 seconds

						int iret;
						byte[] abBufTmp = null;
						while(true) {
							//If the canceled flag is on, break and return...
							if (m_ablCancel[(int)OsSocketType.MessageQueueReadOnly]) {
								OsLog.WriteMessage("Socket read canceled...", 0);
								m_ablCancel[(int)OsSocketType.MessageQueueReadOnly] = false;
								return OsStatus.OsSts.Cancel;
							}

							//check the process of app exists, kill returns zero if it exists.
							if (m_pidt != 0 && kill(m_pidt,0) != 0){
								OsLog.WriteMessage("Our parent process has died...", 0);
								return OsStatus.OsSts.ProcessExited;
							}

							//Exit if the timeout is reached...
							if (iTimeoutRemain < 1000) // in milliseconds
							{
								//Return a timeout error...
								OsLog.WriteMessage("mq_timedsend timeout..." + a_i32Timeout, 0);
								return OsStatus.OsSts.Timeout;
							}
	
							// update timeout
							iTimeoutRemain -= 1000; // in milliseconds

							// get the message size held in the attribute structure
							iret = mq_getattr(m_amqdt[(int)OsSocketType.MessageQueueReadOnly], ref attr);
							if (iret == -1)
							{
								// Log message
								OsLog.WriteMessage("mq_getattr failed...", 0);
								return OsStatus.OsSts.Fail;
							}

							// Recalculate the timeout...
							CalculateTimeSpec(ref timespecTimeout, 1000);
							abBufTmp = null;
							try 
							{
								// HACK: Certain kernels return exception from mq_timedrecieve() and this seems to 
								// be the only way to get around it
								uint u32abBufTmpSize = (attr.mq_msgsize > a_i32Size) ? attr.mq_msgsize : (uint)a_i32Size;
								abBufTmp = new byte[u32abBufTmpSize];	//It has to be byte[mq_msgsize];
								iret = mq_timedreceive(m_amqdt[(int)OsSocketType.MessageQueueReadOnly], abBufTmp, u32abBufTmpSize, ref u32MsgPrio, ref timespecTimeout);
							}
							catch(Exception e)
							{
								OsLog.WriteMessage(e.Message, 0);
								OsLog.WriteMessage("mq_timedreceive threw an exception...", 0);
								iret = -1;
							}
							
							if (iret == -1)
							{
								//In this case, we could return before the full timeout period.
								if (Marshal.GetLastWin32Error() == (int)errno.ETIMEDOUT){
									continue;	//Retry
								}

								// Log message
								OsLog.WriteMessage("mq_timedreceive failed...", 0);
								
								return OsStatus.OsSts.Fail;
							}
							else
								break;
						}

						if (abBufTmp != null) 
						{
							Array.ConstrainedCopy(abBufTmp,0,a_abData,a_i32Offset,iret);
						}

						a_pi32Bytes = iret;
					}
					break;
				default:
					{
						OsLog.WriteMessage("Unsupported..." + m_ossockettype.ToString(), 0);
						return OsStatus.OsSts.Fail;
					}
			}

			return OsStatus.OsSts.Success;
		}

		/// <summary>
		/// Writes data to the socket
		/// </summary>
		/// <param name="a_abData">Byte buffer of data to send data</param>
		/// <param name="a_i32Offset">Defines the location in abData to start writing, outgoing data will be put into abData starting here.</param>
		/// <param name="a_i32Size">Number of bytes expected to send.</param>
		/// <param name="a_pi32Bytes">Number of bytes actually sent.</param>
		public OsStatus.OsSts Write(
			byte[] a_abData,
			int a_i32Offset,
			int a_i32Size,
			ref int a_pi32Bytes)
		{
			mq_attr attr    = default(mq_attr);;
			Timespec timespecTimeout = default(Timespec);

			switch (m_ossockettype)
			{
				case OsSocketType.Tcpip:
				{
					if (m_socket == null)
					{
						OsLog.WriteMessage("Must connect a socket first before write", 0);
						return OsStatus.OsSts.Fail;
					}

					try
					{
						a_pi32Bytes = m_socket.Send(a_abData, a_i32Offset, a_i32Size, SocketFlags.None);
					}
					catch(SocketException eSocket)
					{
						int nativeErroCode = eSocket.NativeErrorCode;
						// A would-block failure is only logged. It falls through to Success, and
						// a_pi32Bytes keeps its earlier value.
						if(nativeErroCode.Equals(10035))
						{
							// Still Connected, but the Send would block
							OsLog.WriteMessage("Still Connected, but the Send would block", 0);
						}
						else
						{
							// Disconnected
							OsLog.WriteMessage("Disconnected: error code " + nativeErroCode, 0);
							return OsStatus.OsSts.ProcessExited;
						}
					}
					break;
				}
				case OsSocketType.SharedMemoryWriteOnly:
				case OsSocketType.SharedMemoryReadWrite:
				{
					return SharedMemoryWrite(a_abData, a_i32Offset, a_i32Size, ref a_pi32Bytes, m_i32Timeout);
				}
				case OsSocketType.MessageQueueWriteOnly:
				case OsSocketType.MessageQueueReadWrite:
				{
					// get the message size held in the attribute structure 
					int iret = mq_getattr(m_amqdt[(int)OsSocketType.MessageQueueWriteOnly], ref attr);
					if (iret == -1)
					{
						// Log message
						OsLog.WriteMessage("mq_getattr failed...", 0);
						return OsStatus.OsSts.Fail;
					}

					// One deadline, about a year ahead, is computed once and shared by every chunk
					// of this write.
					CalculateTimeSpec(ref timespecTimeout, UInt32.MaxValue);
					byte[] abBufTmp = new byte[a_i32Size];

					long cbQBuf = 0;
					while (cbQBuf < a_i32Size)
					{
						long cbBufToSend;
						// The payload is cut into pieces of at most mq_msgsize. For example, 10000
						// bytes with mq_msgsize 8192 go as 8192 and then 1808. The offset always
						// advances by mq_msgsize, which overshoots on the last piece and ends the
						// loop.
						if ((a_i32Size - cbQBuf) <= attr.mq_msgsize) 
							cbBufToSend = a_i32Size-cbQBuf;
						else
							cbBufToSend = attr.mq_msgsize;
							
						try
						{
							Array.ConstrainedCopy(a_abData,a_i32Offset + (int)cbQBuf,abBufTmp,0,(int)cbBufToSend);
							// Priority 1 is used for every piece. POSIX queues deliver equal
							// priorities in FIFO order, so the pieces arrive in sequence.
							iret = mq_timedsend(m_amqdt[(int)OsSocketType.MessageQueueWriteOnly], abBufTmp, (uint)cbBufToSend, (uint)1, ref timespecTimeout);
						}
						catch(Exception e)
						{
							OsLog.WriteMessage(e.Message, 0);
							OsLog.WriteMessage("mq_timedsend threw an exception...", 0);
							iret = -1;
						}
				
						if (iret == -1)
						{
							//In this case, we could return before the full timeout period.
							if (Marshal.GetLastWin32Error() == (int)errno.ETIMEDOUT)
							{
								OsLog.WriteMessage("mq_timedsend timeout...0xFFFFFFFF", 0);
								return OsStatus.OsSts.Timeout;
							}
								
							// Log message
							else
								OsLog.WriteMessage("mq_timedsend failed...", 0);
							
							return OsStatus.OsSts.Fail;
						}
						else
							cbQBuf += attr.mq_msgsize;
					}
					
					a_pi32Bytes = a_i32Size;
					break;
				}

				default:
				{
					OsLog.WriteMessage("Unsupported..." + m_ossockettype.ToString(), 0);
					return OsStatus.OsSts.Fail;
				}

			} // switch statement

			return OsStatus.OsSts.Success;
		}

		/// <summary>
		/// Determines if the machine is on the company network or not
		/// </summary>
		/// <param name="a_blDeveloper">True to check the developer network instead of the company network</param>
		/// <returns>Returns true if the requested network is reachable.</returns>
		static public bool IsVelnetoZalmelioNetwork(bool a_blDeveloper)
		{
			if (a_blDeveloper) 
			{
				// s_iKaNetworkDev==-1 means connection was unknown; >=0 means connection was tested
				if (s_iKaNetworkDev != -1) // tested
					return s_iKaNetworkDev == 1;
				// else fall below and check now..
			} 
			else 
			{
				if (s_iKaNetwork != -1) // tested
					return s_iKaNetwork == 1;
			}

			string szKaRootedAddress;
			
			if (a_blDeveloper) 
			{
				// the company network is tested first
				if (s_iKaNetwork == -1)
					IsVelnetoZalmelioNetwork(false); // default network test

				// no company network means cannot be on the developer network
				if (s_iKaNetwork == 0) 
				{
					return false;
				}

				// a developer has the depot folder on drive U
				string szDevIp = "U:\\";			// U:  ; windows drive location for P4
				szDevIp = OsFile.PathAppend(szDevIp, @"P4D");			// depot ; change directory
				szDevIp += @"ev";
				szDevIp = OsFile.PathAppend(szDevIp, "sw-"); // root projects
				szDevIp += @"host";
				szDevIp += @"_w_dev"; // sub directory
				// A missing directory or an unresolvable host caches "no" for the rest of the
				// process.
				if (!OsFile.DirectoryExists(szDevIp))
				{
					s_iKaNetworkDev = 0;
					return false;
				}

				// the developer host must resolve by name
				szKaRootedAddress = "dev";
				szKaRootedAddress += "bld";
				szKaRootedAddress += "srv";
				szKaRootedAddress += "0";
				szKaRootedAddress += "1";
				szKaRootedAddress += m_szCompanyDomain;
				if (string.IsNullOrEmpty(OsSocket.GetIPAddress(szKaRootedAddress))) // not on the developer network
				{
					s_iKaNetworkDev = 0;
					return false;
				}

				s_iKaNetworkDev = 1;
				return true;
			} 
			else 
			{
				// on the company network if any of these hosts resolves
				string[] aszAddr = { "dc00", "dc01", "dc02", "dc03", "dc04" };
				
				// The first host that resolves settles the answer. Only if all five fail is "no"
				// cached.
				foreach (string szAddr in aszAddr)
				{
					szKaRootedAddress = szAddr + m_szCompanyDomain;

					if (!string.IsNullOrEmpty(OsSocket.GetIPAddress(szKaRootedAddress)))
					{
						s_iKaNetwork = 1;
						return true;
					}
				}

				s_iKaNetwork = 0;
				return false;
			}
		}
		/// <summary>
		/// Finds the associated IP address for a name
		/// </summary>
		/// <param name="a_szDns">Name to look up.</param>
		/// <returns>Returns IPAddress
		/// Empty string if unable to find address
		/// </returns>
		static public string GetIPAddress(string a_szDns)
		{
			try 
			{
				IPAddress[] addrIpv4 = Dns.GetHostAddresses(a_szDns);

				// Failure returns null instead of an empty string, so callers test with
				// IsNullOrEmpty.
				if (addrIpv4.Length < 1)
					return null;

				// Returns only the first address the resolver gives.
				return addrIpv4[0].ToString(); // "IN address" is "192.168.1.2" in example output from this call
			}
			catch(Exception e)
			{
				OsLog.WriteMessage("sockect expection: " + e.Message, 0);
				return null; // host not found within domain!
			}
		}

		private OsStatus.OsSts SharedMemoryConnect(OsSocketType a_ossockettype)
		{
			int i32BytesRead = 0;

			if (a_ossockettype != OsSocketType.SharedMemoryReadOnly
				&& a_ossockettype != OsSocketType.SharedMemoryWriteOnly)
			{
				OsLog.WriteMessage("This only create either readonly or writeonly shared memory socket type", 0);
				return OsStatus.OsSts.Fail;
			}

			// Each direction owns its own ring buffer, sync events and file name, all at the index
			// of its type.
			m_aosringbuffer[(int)a_ossockettype] = new OsRingBuffer();
			if (m_aosringbuffer[(int)a_ossockettype] == null)
			{
				OsLog.WriteMessage("Failed to create ringbuffer...", 0);
				return OsStatus.OsSts.Fail;
			}

			OsStatus.OsSts ststatus = m_aosringbuffer[(int)a_ossockettype].Connect(m_astrFilename[(int)a_ossockettype], (a_ossockettype == OsSocketType.SharedMemoryWriteOnly));
			if (ststatus != OsStatus.OsSts.Success)
			{
				OsLog.WriteMessage("RingBuffer.Connect failed: " + ststatus, 0);
				Close();
				return OsStatus.OsSts.Fail;
			}

			// get UserArea containts
			ProcessId oProcessId = new ProcessId();
			object objUa = new object();
			// Busy is retried up to m_i32Retry times, 10 ms apart. Any other non-success status,
			// or Busy after the retries are spent, closes everything and fails.
			int iRetry = m_i32Retry;
			while (iRetry >= 0)
			{
				ststatus = m_aosringbuffer[(int)a_ossockettype].UserAreaRead(ref objUa, typeof(ProcessId), ref i32BytesRead);
				if (ststatus == OsStatus.OsSts.Busy && iRetry > 0)
				{
					--iRetry;
					System.Threading.Thread.Sleep(m_i32Timeout);
					continue;
				}

				if (ststatus != OsStatus.OsSts.Success)
				{
					OsLog.WriteMessage("RingBuffer.UserAreaRead failed: " + ststatus, 0);
					Close();
					return OsStatus.OsSts.Fail;
				}

				break;
			}
			// After the retry loop, objUa holds whatever the last successful UserAreaRead
			// produced.
			oProcessId = (ProcessId)objUa;

			// update UserArea
			oProcessId.u64ConnectPid = (UInt64)Process.GetCurrentProcess().Id;
			iRetry = m_i32Retry;
			while (iRetry >= 0)
			{
				ststatus = m_aosringbuffer[(int)a_ossockettype].UserAreaWrite((object)oProcessId, OsMem.SizeOf(oProcessId), ref i32BytesRead);
				if (ststatus == OsStatus.OsSts.Busy && iRetry > 0)
				{
					--iRetry;
					System.Threading.Thread.Sleep(m_i32Timeout);
					continue;
				}

				if (ststatus != OsStatus.OsSts.Success)
				{
					OsLog.WriteMessage("RingBuffer.UserAreaWrite failed: " + ststatus, 0);
					Close();
					return OsStatus.OsSts.Fail;
				}

				break;
			}

			m_aossyncOkToRead[(int)a_ossockettype] = new OsSync();
			if (m_aossyncOkToRead[(int)a_ossockettype] == null)
			{
				OsLog.WriteMessage("Failed to create OsSync...", 0);
				return OsStatus.OsSts.Fail;
			}

			string szFilename = Path.GetFileName(m_astrFilename[(int)a_ossockettype]);
			// Both events are named after the file name up to its first '.'. The creating side
			// must derive the same names.
			string[] aszTokens = szFilename.Split(new Char[] { '.' });

			ststatus = m_aossyncOkToRead[(int)a_ossockettype].EventOpen(aszTokens[0] + "EventOkToRead");
			if (ststatus != OsStatus.OsSts.Success)
			{
				OsLog.WriteMessage("OsSync.EventOpen failed: " + ststatus, 0);
				Close();
				return OsStatus.OsSts.Fail;
			}

			m_aossyncOkToWrite[(int)a_ossockettype] = new OsSync();
			if (m_aossyncOkToWrite[(int)a_ossockettype] == null)
			{
				OsLog.WriteMessage("Failed to create OsSync...", 0);
				return OsStatus.OsSts.Fail;
			}

			ststatus = m_aossyncOkToWrite[(int)a_ossockettype].EventOpen(aszTokens[0] + "EventOkToWrite");
			if (ststatus != OsStatus.OsSts.Success)
			{
				OsLog.WriteMessage("OsSync.EventOpen failed: " + ststatus, 0);
				Close();
				return OsStatus.OsSts.Fail;
			}

			// include the client inside the OsSync group
			if (a_ossockettype == OsSocketType.SharedMemoryWriteOnly)
				ststatus = m_aossyncOkToWrite[(int)a_ossockettype].EventIncludeProcessId(oProcessId.u64CreatePid);
			else
				ststatus = m_aossyncOkToRead[(int)a_ossockettype].EventIncludeProcessId(oProcessId.u64CreatePid);

			if (ststatus != OsStatus.OsSts.Success)
			{
				OsLog.WriteMessage("OsSync.EventIncludeProcessId failed: " + ststatus, 0);
				Close();
				return OsStatus.OsSts.Fail;
			}

			// signalize server is ready to write
			if (a_ossockettype == OsSocketType.SharedMemoryWriteOnly)
				ststatus = m_aossyncOkToRead[(int)a_ossockettype].EventSet();
			else
				ststatus = m_aossyncOkToWrite[(int)a_ossockettype].EventSet();

			if (ststatus != OsStatus.OsSts.Success)
			{
				OsLog.WriteMessage("OsSync.EventSet failed: " + ststatus, 0);
				Close();
				return OsStatus.OsSts.Fail;
			}

			return OsStatus.OsSts.Success;
		}

		private OsStatus.OsSts SharedMemoryRead(
			byte[] a_abData, int a_i32Offset, int a_i32Size, ref int a_pi32Bytes, int a_i32Timeout)
		{
			int i32Retry = m_i32Retry;
			int i32BytesRead = 0;

			if (m_aosringbuffer[(int)OsSocketType.SharedMemoryReadOnly] == null)
			{
				OsLog.WriteMessage("Must connect a shared memory first before write", 0);
				return OsStatus.OsSts.Fail;
			}

			// Use tickcount to calculate the remaining time
			DateTime dtTickCount = System.DateTime.Now;

			while (i32Retry >= 0)
			{
				OsStatus.OsSts ststatus = m_aosringbuffer[(int)OsSocketType.SharedMemoryReadOnly].Read(
					a_abData, a_i32Offset, a_i32Size,
					ref a_pi32Bytes, ref i32BytesRead);

				switch (ststatus)
				{
					case OsStatus.OsSts.Success:
						// When the read leaves nothing more in the buffer, the writer is signalled
						// that there is room.
						if (i32BytesRead == 0) // signal if more to read
							// signalize server is ready to write
							m_aossyncOkToWrite[(int)OsSocketType.SharedMemoryReadOnly].EventSet();
							
						return OsStatus.OsSts.Success;
					case OsStatus.OsSts.NoData:
					{
						// No data is not a busy retry, so the retry budget is reset. The remaining
						// time is measured from the start of the call and can be zero or negative
						// once it is used up.
						i32Retry = m_i32Retry;
						int i32RemainingTimeout;

						// Use tickcount to calculate the remaining time
						if (a_i32Timeout == -1)
							i32RemainingTimeout = a_i32Timeout;
						else
						{
							// Uses wall-clock time, so changing the system clock shifts the
							// remaining timeout.
							TimeSpan ts = DateTime.Now - dtTickCount;
							i32RemainingTimeout = a_i32Timeout - (int)ts.TotalMilliseconds;
						}

						ststatus = m_aossyncOkToRead[(int)OsSocketType.SharedMemoryReadOnly].EventWait(i32RemainingTimeout);
						if (ststatus == OsStatus.OsSts.Success)
							continue;

						if (ststatus == OsStatus.OsSts.Timeout)
							return OsStatus.OsSts.Timeout;
					
						if (ststatus != OsStatus.OsSts.ProcessExited)
							OsLog.WriteMessage("Event Failed " + ststatus, 0);

						return OsStatus.OsSts.Fail;
					}
					case OsStatus.OsSts.Busy:
						break;
					default:
						OsLog.WriteMessage("RingBuffer.Read failed...", 0);
						return OsStatus.OsSts.Fail;
				}

				// Only Busy reaches this point. A buffer still busy after the retries makes the
				// call fail.
				if (i32Retry <= 0) // backup retry
				{
					OsLog.WriteMessage("Retry " + i32Retry + " for the busy RingBuffer.Read()", 0);
					return OsStatus.OsSts.Fail;
				}

				--i32Retry;
				System.Threading.Thread.Sleep(m_i32Timeout);
			}

			return OsStatus.OsSts.Fail;
		}

		private OsStatus.OsSts SharedMemoryWrite(
			byte[] a_abData, int a_i32Offset, int a_i32Size, ref int a_pi32Bytes, int a_i32Timeout)
		{
			int i32Retry = m_i32Retry;
			int i32BytesWritten = 0;
			int i32TotalBytesWritten = 0;

			if (m_aosringbuffer[(int)OsSocketType.SharedMemoryWriteOnly] == null)
			{
				OsLog.WriteMessage("Must connect a shared memory first before write", 0);
				return OsStatus.OsSts.Fail;
			}

			// Use tickcount to calculate the remaining time
			DateTime dtTickCount = System.DateTime.Now;

			while (i32Retry >= 0)
			{
				// The offset and size follow the bytes already written, so a partly written buffer
				// resumes where it stopped.
				OsStatus.OsSts ststatus = m_aosringbuffer[(int)OsSocketType.SharedMemoryWriteOnly].Write(a_abData, (a_i32Offset + i32TotalBytesWritten),
					(a_i32Size - i32TotalBytesWritten), ref i32BytesWritten);

				switch (ststatus)
				{
					case OsStatus.OsSts.Success:
					// NoData from a write means no progress, so the call waits for the reader's
					// OkToWrite. After Success with bytes still left, it also waits before writing
					// the next chunk.
					case OsStatus.OsSts.NoData:
					{
						i32Retry = m_i32Retry;

						if (ststatus == OsStatus.OsSts.Success)
						{
							// signalize something is in the buffer...
							m_aossyncOkToRead[(int)OsSocketType.SharedMemoryWriteOnly].EventSet();

							// Move on to the next chunk...
							i32TotalBytesWritten += i32BytesWritten;
							if (i32TotalBytesWritten >= a_i32Size)
							{
								a_pi32Bytes = i32TotalBytesWritten;
								return OsStatus.OsSts.Success;
							}
							// write more
						}

						int i32RemainingTimeout;

						// Use tickcount to calculate the remaining time
						if (a_i32Timeout == -1)
							i32RemainingTimeout = a_i32Timeout;
						else
						{
							TimeSpan ts = DateTime.Now - dtTickCount;
							i32RemainingTimeout = a_i32Timeout - (int)ts.TotalMilliseconds;
						}
						
						ststatus = m_aossyncOkToWrite[(int)OsSocketType.SharedMemoryWriteOnly].EventWait(i32RemainingTimeout);
						if (ststatus == OsStatus.OsSts.Success)
							continue;

						if (ststatus == OsStatus.OsSts.Timeout)
							return OsStatus.OsSts.Timeout;
					
						if (ststatus != OsStatus.OsSts.ProcessExited)
							OsLog.WriteMessage("Event Failed " + ststatus, 0);

						return OsStatus.OsSts.Fail;
					}
					case OsStatus.OsSts.Busy:
						break;
					default:
						OsLog.WriteMessage("RingBuffer.Write failed...", 0);
						return OsStatus.OsSts.Fail;
				}

				if (i32Retry <= 0) // backup retry
				{
					OsLog.WriteMessage("Retry " + i32Retry + " for the busy RingBuffer.Write()", 0);
					return OsStatus.OsSts.Fail;
				}

				--i32Retry;
				System.Threading.Thread.Sleep(m_i32Timeout);
			}

			return OsStatus.OsSts.Fail;
		}

		private bool IsSocketConnected()
		{
			bool blSuccess = true;
			switch (m_ossockettype)
			{
				case OsSocketType.Tcpip:
				{
					if (m_socket == null)
					{
						OsLog.WriteMessage("Null argument: m_socket", 0);
						return false;
					}

					// The caller's blocking mode is saved and restored in finally, so the probe
					// leaves the socket as it found it.
					bool blBlocking = m_socket.Blocking;
					byte[] abData = new byte[1];

					try
					{
						// Set the socket to non blocking so the Send doesn't wait.
						m_socket.Blocking = false;

						SocketError serror;
						// A zero-byte send on a non-blocking socket probes the connection without
						// sending any payload. Success and WouldBlock both mean the socket is
						// still connected.
						m_socket.Send(abData, 0, 0, SocketFlags.None, out serror);
						switch (serror)
						{
							case SocketError.Success:
								// Still Connected and the Send text was 0 length
								break;
							case SocketError.WouldBlock:
								// Still Connected, but the Send would block
								break;
							default:
								// Disconnected
								OsLog.WriteMessage("Socket error: " + serror, 0);
								blSuccess = false;
								break;
						}
					}
					catch(SocketException eSocket)
					{
						int nativeErroCode = eSocket.NativeErrorCode;
						// 10035 is the Winsock would-block code, so the socket is treated as still
						// connected.
						if(nativeErroCode.Equals(10035))
						{
							// Still Connected, but the Send would block
							OsLog.WriteMessage("Still Connected, but the Send would block", 0);
							blSuccess = true;
						}
						else
						{
							// Disconnected
							OsLog.WriteMessage("Disconnected: error code  " + nativeErroCode, 0);
							blSuccess = false;
						}
					}
					finally
					{
						// Restore the socket back to blocking.
						m_socket.Blocking = blBlocking;
					}

					break;
				}
				case OsSocketType.SharedMemoryReadOnly:
				case OsSocketType.SharedMemoryWriteOnly:
				case OsSocketType.SharedMemoryReadWrite:
				{
					// can't test if everything is alive
					return true;
				}
				default:
				{
					OsLog.WriteMessage("Unrecognized m_eossockettype: " + m_ossockettype, 0);
					return false;
				}
			}

			return blSuccess;
		}

		private void
		CalculateTimeSpec(ref Timespec a_timespecResult, uint a_u32Delta)
		{
			// On this path and for an unknown OS the result is left untouched, so the caller keeps
			// whatever deadline it already held.
			if (OsCfg.IsWindows())
			{
				OsLog.WriteMessage("Unsupported OS...", 0);
				return;
			}

			if (OsCfg.IsLinux())
			{
				Timespec res = default(Timespec);

				res.tv_sec = 0; res.tv_nsec = 0;
				clock_gettime(CLOCK_REALTIME, ref res);

				// UInt32.MaxValue is a sentinel for "practically no timeout". The deadline becomes
				// now plus 31,536,000 seconds, which is 365 days.
				if (a_u32Delta == UInt32.MaxValue)
				{
					// timeout in about 1 year 
					a_timespecResult.tv_sec = res.tv_sec + (31536000);
					a_timespecResult.tv_nsec = 0;
					return;
				}

				// Absolute deadline on CLOCK_REALTIME, which is the clock mq_timedreceive and
				// mq_timedsend measure against.
				a_timespecResult = res;

				int i32Sec = (int)(a_u32Delta / 1000);
				// Splits the delta into whole seconds and leftover nanoseconds. For example, 2500
				// ms gives 2 s and 500,000,000 ns. If the nanosecond sum reaches 1,000,000,000,
				// the else branch carries one second into tv_sec.
				int i32NSec = (int)(((long)a_u32Delta - (i32Sec * 1000)) * 1000000);

				if ((long)a_timespecResult.tv_nsec + (long)i32NSec < 1000000000)
				{
					a_timespecResult.tv_sec += (uint)i32Sec;
					a_timespecResult.tv_nsec += (uint)i32NSec;
				}
				else
				{
					a_timespecResult.tv_sec += (uint)(i32Sec + 1);
					a_timespecResult.tv_nsec = a_timespecResult.tv_nsec + (uint)i32NSec - (uint)(1000000000);
				}

				return;
			}

			if (OsCfg.IsMacOsX())
			{
				TimeVal res = default(TimeVal);

				res.tv_sec = 0; res.tv_usec = 0;
				gettimeofday(ref res, IntPtr.Zero);

				if (a_u32Delta == UInt32.MaxValue)
				{
					// timeout in about 1 year 
					a_timespecResult.tv_sec = res.tv_sec + (31536000);
					a_timespecResult.tv_nsec = 0;
					return;
				}

				a_timespecResult.tv_sec = res.tv_sec;
				// gettimeofday gives microseconds, so they are scaled by 1000 into the nanosecond
				// field before the delta is added.
				a_timespecResult.tv_nsec = res.tv_usec * 1000;

				int i32Sec = (int)(a_u32Delta / 1000);
				int i32NSec = (int)(((long)a_u32Delta - (i32Sec * 1000)) * 1000000);

				if ((long)a_timespecResult.tv_nsec + (long)i32NSec < 1000000000)
				{
					a_timespecResult.tv_sec += (uint)i32Sec;
					a_timespecResult.tv_nsec += (uint)i32NSec;
				}
				else
				{
					a_timespecResult.tv_sec += (uint)(i32Sec + 1);
					a_timespecResult.tv_nsec = a_timespecResult.tv_nsec + (uint)i32NSec - (uint)(1000000000);
				}

				return;
			}

			OsLog.WriteMessage("Unsupported OS...", 0);
			return;
		}
	}
}
