// Stand-in for the scanner driver's side of the DrvAssitUi sockets.  The real driver (a native
// program that is not in this tree) starts the interactive multifeed dialog when several sheets
// feed at once.  This program does that part only: it listens on a loopback port, starts
// DrvAssitUi with KDS_UIIP/KDS_UIPORT, answers the socket negotiation, sends the tasks that open
// the dialog with the two images named on its command line (their bytes go on the data socket),
// prints the user input that comes back and ends the UI with its exit task.
//
//   mono StandInDriver.exe [--ui <DrvAssitUi.exe> | --no-ui] [--rounds N] [--useraction A]
//                          [--title T] <left image> <right image>
//
//   --no-ui          start no UI: print "listening 127.0.0.1:<port>" and wait for one
//   --rounds N       show the dialog N times (N multifeeds), one answer each (default 1)
//   --useraction A   answer each round itself with a userinput task (accept, rescan, endofjob)
//   --title T        the window title the driver reports (default: "Velneto Stand-in Scanner")
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Velneto.LorsaTix.OS;
using Velneto.LorsaTix.OS.Xml;

namespace Velneto.LorsaTix.Stubs.Driver
{
    class StandInDriver
    {
        // The driver's texts for the label ids a UI may ask for.
        static readonly Dictionary<string, string> ms_dictLabels = new Dictionary<string, string>
        {
            { "da_m_message", "More than one sheet was fed at once (multifeed)." },
            { "da_m_button_accept", "Accept" },
            { "da_m_button_rescan", "Rescan" },
            { "da_m_button_stop", "Stop" },
            { "da_m_help", "Accept keeps both images and goes on scanning. Rescan drops them: put the sheets back and they are scanned again. Stop ends the job." },
            { "tooltip_help", "Help" },
        };

        const int REPLY_TIMEOUT_MS = 30000;

        readonly object m_objectSendLock = new object();
        readonly BlockingCollection<OsXmlTask> m_blockingcollectionReplies = new BlockingCollection<OsXmlTask>();
        readonly BlockingCollection<string> m_blockingcollectionUserInputs = new BlockingCollection<string>();
        readonly ManualResetEvent m_manualreseteventConnected = new ManualResetEvent(false);
        readonly Dictionary<string, Socket> m_dictSockets = new Dictionary<string, Socket>();
        long m_lNextTaskId = 1;
        Process m_processUi;

        static int Main(string[] a_astrArgs)
        {
            string strUi = Path.Combine(Path.GetDirectoryName(typeof(StandInDriver).Assembly.Location), "..", "DrvAssitUi", "DrvAssitUi.exe");
            bool blStartUi = true;
            int iRounds = 1;
            string strUserAction = null;
            string strTitle = "Velneto Stand-in Scanner";
            List<string> listImages = new List<string>();
            for (int ii = 0; ii < a_astrArgs.Length; ii++)
            {
                switch (a_astrArgs[ii])
                {
                    case "--ui": strUi = a_astrArgs[++ii]; break;
                    case "--no-ui": blStartUi = false; break;
                    case "--rounds": iRounds = Int32.Parse(a_astrArgs[++ii], CultureInfo.InvariantCulture); break;
                    case "--useraction": strUserAction = a_astrArgs[++ii]; break;
                    case "--title": strTitle = a_astrArgs[++ii]; break;
                    default: listImages.Add(a_astrArgs[ii]); break;
                }
            }
            if (listImages.Count != 2)
            {
                Console.Error.WriteLine("usage: StandInDriver.exe [--ui <DrvAssitUi.exe> | --no-ui] [--rounds N] [--useraction A] [--title T] <left image> <right image>");
                return 2;
            }
            try
            {
                return new StandInDriver().Run(blStartUi ? strUi : null, iRounds, strUserAction, strTitle, listImages);
            }
            catch (Exception exception)
            {
                Console.WriteLine("error: " + exception.Message);
                return 1;
            }
        }

        int Run(string a_strUi, int a_iRounds, string a_strUserAction, string a_strTitle, List<string> a_listImages)
        {
            List<byte[]> listImageBytes = a_listImages.ConvertAll(File.ReadAllBytes);

            TcpListener tcplistener = new TcpListener(IPAddress.Loopback, 0);
            tcplistener.Start();
            string strPort = ((IPEndPoint)tcplistener.LocalEndpoint).Port.ToString(CultureInfo.InvariantCulture);
            Say("listening 127.0.0.1:" + strPort);
            if (a_strUi != null)
            {
                ProcessStartInfo processstartinfo = new ProcessStartInfo(OsCfg.IsWindows() ? a_strUi : "mono", OsCfg.IsWindows() ? "" : "\"" + a_strUi + "\"");
                processstartinfo.UseShellExecute = false;
                processstartinfo.EnvironmentVariables["KDS_UIIP"] = "127.0.0.1";
                processstartinfo.EnvironmentVariables["KDS_UIPORT"] = strPort;
                m_processUi = Process.Start(processstartinfo);
                Say("ui started " + m_processUi.Id);
            }

            // The UI connects back and asks for its three sockets.
            Socket socketNegotiation = Accept(tcplistener, 60000);
            tcplistener.Stop();
            if (socketNegotiation == null)
            {
                throw new Exception("the UI did not connect");
            }
            new Thread(() => Negotiate(socketNegotiation)) { IsBackground = true }.Start();
            if (!m_manualreseteventConnected.WaitOne(30000))
            {
                throw new Exception("the UI did not ask for its sockets");
            }
            new Thread(ReadTasksFromUi) { IsBackground = true }.Start();

            Send(new OsXmlTask.Argument("uicreate", new List<OsXmlTask.Argument>
            {
                new OsXmlTask.Argument("uimode", "showinteractivemultifeed"),
                new OsXmlTask.Argument("modal", "false"),
            }));

            OsXmlTask osxmltaskReply = Send(new OsXmlTask.Argument("interfaceopen", new OsXmlTask.Argument("reportinquiry", new List<OsXmlTask.Argument>
            {
                new OsXmlTask.Argument("model", "stand-in"),
                new OsXmlTask.Argument("supported", new OsXmlTask.Argument("id", "interactivemultifeed")),
            })));

            // Only the labels the UI asked for are reported, with the driver's texts.
            List<OsXmlTask.Argument> listLabels = new List<OsXmlTask.Argument>();
            OsXmlTask.Argument argumentReport = osxmltaskReply.FindCommand("reportinterfaceopen");
            OsXmlTask.Argument argumentGetLabels = (argumentReport == null) ? null : argumentReport.FindArgument("getlabels");
            if (argumentGetLabels != null)
            {
                foreach (OsXmlTask.Argument argument in argumentGetLabels.Arguments)
                {
                    string strText;
                    if (ms_dictLabels.TryGetValue(argument.Value, out strText))
                    {
                        listLabels.Add(new OsXmlTask.Argument("label", argument.Value));
                        listLabels.Add(new OsXmlTask.Argument("text", strText, true));
                        Say("label " + argument.Value + ": " + strText);
                    }
                }
            }
            Send(new OsXmlTask.Argument("sessionbegin", new List<OsXmlTask.Argument>
            {
                new OsXmlTask.Argument("mainform", a_strTitle, true),
                new OsXmlTask.Argument("model", "stand-in"),
                new OsXmlTask.Argument("reportlabels", listLabels),
            }));

            for (int iRound = 0; iRound < a_iRounds; iRound++)
            {
                Send(new OsXmlTask.Argument("showbegin", new OsXmlTask.Argument("useraction", "showinteractivemultifeed")));
                for (int ii = 0; ii < 2; ii++)
                {
                    string strExtension = Path.GetExtension(a_listImages[ii]).TrimStart('.').ToLowerInvariant();
                    Send(new OsXmlTask.Argument("reportimage", new List<OsXmlTask.Argument>
                    {
                        new OsXmlTask.Argument("cameraid", (ii == 0) ? "front" : "rear"),
                        new OsXmlTask.Argument("imageformat", (strExtension == "jpg") ? "jpeg" : strExtension),
                        new OsXmlTask.Argument("imagesize", listImageBytes[ii].Length.ToString(CultureInfo.InvariantCulture)),
                        new OsXmlTask.Argument("imagefilename", Path.GetFileName(a_listImages[ii]), true),
                    }), listImageBytes[ii]);
                }
                Send(new OsXmlTask.Argument("showend", new List<OsXmlTask.Argument>()));
                if (a_strUserAction != null)
                {
                    Send(new OsXmlTask.Argument("userinput", new OsXmlTask.Argument("useraction", a_strUserAction)));
                }
                // The user's answer; it is printed when it arrives.
                string strUserInput;
                if (!m_blockingcollectionUserInputs.TryTake(out strUserInput, Timeout.Infinite))
                {
                    throw new Exception("the UI went away without an answer");
                }
            }

            Send(new OsXmlTask.Argument("uiexit", new List<OsXmlTask.Argument>()));
            if (m_processUi != null)
            {
                if (!m_processUi.WaitForExit(30000))
                {
                    throw new Exception("the UI did not exit");
                }
                Say("ui exited " + m_processUi.ExitCode);
                return (m_processUi.ExitCode == 0) ? 0 : 1;
            }
            return 0;
        }

        /// <summary>
        /// Answers the UI's requestsocket tasks: each socket type gets a listener of its own, whose
        /// address the reportsocket reply names, and the UI's connection to it becomes that socket.
        /// </summary>
        void Negotiate(Socket a_socket)
        {
            TaskReader taskreader = new TaskReader(a_socket);
            OsXmlTask osxmltask;
            while ((osxmltask = taskreader.Read()) != null)
            {
                if (osxmltask.FindCommand("requestsocketclose") != null)
                {
                    Say("requestsocketclose");
                    break;
                }
                OsXmlTask.Argument argumentRequest = osxmltask.FindCommand("requestsocket");
                OsXmlTask.Argument argumentType = (argumentRequest == null) ? null : argumentRequest.FindArgument("sockettype");
                string strType = (argumentType == null) ? "" : argumentType.Value;
                if ((strType != "taskuitodriver") && (strType != "taskdrivertoui") && (strType != "datadrivertoui"))
                {
                    Say("unexpected negotiation task: " + osxmltask.ToXml());
                    Reply(a_socket, osxmltask, OsXmlTask.Status.Fail);
                    continue;
                }
                TcpListener tcplistener = new TcpListener(IPAddress.Loopback, 0);
                tcplistener.Start();
                string strPort = ((IPEndPoint)tcplistener.LocalEndpoint).Port.ToString(CultureInfo.InvariantCulture);
                Reply(a_socket, osxmltask, OsXmlTask.Status.Success, new OsXmlTask.Argument("reportsocket", new List<OsXmlTask.Argument>
                {
                    new OsXmlTask.Argument("sockettype", strType),
                    new OsXmlTask.Argument("ipaddressv4", "127.0.0.1"),
                    new OsXmlTask.Argument("ipport", strPort),
                }));
                Socket socket = Accept(tcplistener, 30000);
                tcplistener.Stop();
                if (socket == null)
                {
                    Say("no connection to the " + strType + " socket");
                    continue;
                }
                Say("socket " + strType + " 127.0.0.1:" + strPort);
                lock (m_dictSockets)
                {
                    m_dictSockets[strType] = socket;
                    if (m_dictSockets.Count == 3)
                    {
                        m_manualreseteventConnected.Set();
                    }
                }
            }
            a_socket.Close();
        }

        /// <summary>
        /// Reads what the UI sends: replies to the driver's tasks, and tasks of its own (the
        /// user's input, the question for the log directory), which get a reply here.
        /// </summary>
        void ReadTasksFromUi()
        {
            TaskReader taskreader = new TaskReader(m_dictSockets["taskuitodriver"]);
            OsXmlTask osxmltask;
            while ((osxmltask = taskreader.Read()) != null)
            {
                if (osxmltask.ReplyId != OsXmlTask.INVALID_TASK_ID)
                {
                    m_blockingcollectionReplies.Add(osxmltask);
                    continue;
                }
                foreach (OsXmlTask.Argument argument in osxmltask.Commands)
                {
                    switch (argument.Name)
                    {
                        case "userinput":
                            OsXmlTask.Argument argumentAction = argument.FindArgument("useraction");
                            string strAction = (argumentAction == null) ? "" : argumentAction.Value;
                            Say("userinput " + strAction);
                            Reply(m_dictSockets["taskdrivertoui"], osxmltask, OsXmlTask.Status.Success);
                            m_blockingcollectionUserInputs.Add(strAction);
                            break;
                        case "getlogdirectory":
                            Reply(m_dictSockets["taskdrivertoui"], osxmltask, OsXmlTask.Status.Success,
                                new OsXmlTask.Argument("reportlogdirectory", new OsXmlTask.Argument("directory", OsCfg.GetLogDirectory(), true)));
                            break;
                        default:
                            Say("unexpected task: " + argument.Name);
                            Reply(m_dictSockets["taskdrivertoui"], osxmltask, OsXmlTask.Status.Fail);
                            break;
                    }
                }
            }
            m_blockingcollectionReplies.CompleteAdding();
            m_blockingcollectionUserInputs.CompleteAdding();
        }

        /// <summary>
        /// Sends one task to the UI (and its data, if any, on the data socket) and waits for the
        /// UI's reply, which is returned.
        /// </summary>
        OsXmlTask Send(OsXmlTask.Argument a_argumentCommand, byte[] a_abData = null)
        {
            OsXmlTask osxmltask = new OsXmlTask(a_argumentCommand);
            osxmltask.TaskId = m_lNextTaskId++;
            Write(m_dictSockets["taskdrivertoui"], osxmltask);
            if (a_abData != null)
            {
                m_dictSockets["datadrivertoui"].Send(a_abData);
            }
            DateTime datetimeEnd = DateTime.UtcNow.AddMilliseconds(REPLY_TIMEOUT_MS);
            OsXmlTask osxmltaskReply;
            do
            {
                int iWait = Math.Max(0, (int)(datetimeEnd - DateTime.UtcNow).TotalMilliseconds);
                if (!m_blockingcollectionReplies.TryTake(out osxmltaskReply, iWait))
                {
                    throw new Exception("no reply to " + a_argumentCommand.Name);
                }
            } while (osxmltaskReply.ReplyId != osxmltask.TaskId);
            Say("reply " + a_argumentCommand.Name + " " + osxmltaskReply.ReplyStatus.ToString().ToLowerInvariant());
            return osxmltaskReply;
        }

        void Reply(Socket a_socket, OsXmlTask a_osxmltask, OsXmlTask.Status a_status, OsXmlTask.Argument a_argument = null)
        {
            OsXmlTask osxmltaskReply = new OsXmlTask(a_argument);
            osxmltaskReply.TaskId = m_lNextTaskId++;
            osxmltaskReply.ReplyId = a_osxmltask.TaskId;
            osxmltaskReply.ReplyStatus = a_status;
            Write(a_socket, osxmltaskReply);
        }

        void Write(Socket a_socket, OsXmlTask a_osxmltask)
        {
            byte[] abTask = Encoding.UTF8.GetBytes(a_osxmltask.ToXml());
            lock (m_objectSendLock)
            {
                a_socket.Send(abTask);
            }
        }

        static Socket Accept(TcpListener a_tcplistener, int a_iTimeoutMs)
        {
            return a_tcplistener.Server.Poll(a_iTimeoutMs * 1000, SelectMode.SelectRead) ? a_tcplistener.AcceptSocket() : null;
        }

        static void Say(string a_strLine)
        {
            Console.WriteLine(a_strLine);
            Console.Out.Flush();
        }

        /// <summary>
        /// Cuts the byte stream of a socket into tasks: each one starts with its whole length in
        /// the 20 digits after bytes='.
        /// </summary>
        class TaskReader
        {
            readonly Socket m_socket;
            byte[] m_abBuffer = new byte[65536];
            int m_iCount;

            public TaskReader(Socket a_socket)
            {
                m_socket = a_socket;
            }

            /// <summary>
            /// The next task, null when the socket is closed.
            /// </summary>
            public OsXmlTask Read()
            {
                while (true)
                {
                    string strHeader = Encoding.UTF8.GetString(m_abBuffer, 0, Math.Min(m_iCount, 100));
                    int iIndex = strHeader.IndexOf("bytes='");
                    int iSize = 0;
                    if ((iIndex >= 0) && (strHeader.Length >= iIndex + 27) && (!Int32.TryParse(strHeader.Substring(iIndex + 7, 20), out iSize) || (iSize <= 0)))
                    {
                        throw new InvalidDataException("bad task header: " + strHeader);
                    }
                    if ((iSize > 0) && (m_iCount >= iSize))
                    {
                        string strTask = Encoding.UTF8.GetString(m_abBuffer, 0, iSize);
                        Buffer.BlockCopy(m_abBuffer, iSize, m_abBuffer, 0, m_iCount - iSize);
                        m_iCount -= iSize;
                        OsXmlTask osxmltask = new OsXmlTask();
                        if (!osxmltask.FromXml(strTask))
                        {
                            throw new InvalidDataException("bad task: " + strTask);
                        }
                        return osxmltask;
                    }
                    if (m_iCount == m_abBuffer.Length)
                    {
                        Array.Resize(ref m_abBuffer, m_abBuffer.Length * 2);
                    }
                    int iRead;
                    try
                    {
                        iRead = m_socket.Receive(m_abBuffer, m_iCount, m_abBuffer.Length - m_iCount, SocketFlags.None);
                    }
                    catch (SocketException)
                    {
                        return null;
                    }
                    catch (ObjectDisposedException)
                    {
                        return null;
                    }
                    if (iRead <= 0)
                    {
                        return null;
                    }
                    m_iCount += iRead;
                }
            }
        }
    }
}
