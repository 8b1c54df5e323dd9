/*
 * Negotiates with the driver over one socket whose address and port come from the KDS_UIIP and
 * KDS_UIPORT environment variables. Start must connect before RequestSocket or Stop do anything
 * useful. RequestSocket writes a requestsocket task through SendTask and then blocks while it
 * reads the reply. Stop sends requestsocketclose before closing. All three share m_ossocket, which
 * stays null until Start connects and goes back to null after a failed connect or after Stop. Task
 * ids come from a static counter shared by every instance of this class.
 */
namespace Velneto.LorsaTix.UI.DriverForms
{
    using System;
    using System.Management;
    using System.Runtime.InteropServices;
    using Velneto.LorsaTix.OS;
    using Velneto.LorsaTix.OS.Logging;
    using Velneto.LorsaTix.OS.Xml;

    [ComVisible(true)]
    public class SocketNegotiation
    {
        /// <summary>
        /// Sent by its lowercased name, not by number: TaskDriverToUI goes out as "taskdrivertoui".
        /// </summary>
        public enum SocketType
        {
            TaskUIToDriver = 1,
            TaskDriverToUI,
            DataDriverToUI,
        };

        /// <summary>
        /// Null until Start connects, and null again after a failed connect or Stop; SendTask and
        /// Stop test it for null.
        /// </summary>
        private OsSocket m_ossocket;

        public bool Start()
        {
            string strAddress = null;
            string strPort = null;

            strAddress = Environment.GetEnvironmentVariable("KDS_UIIP");
            strPort = Environment.GetEnvironmentVariable("KDS_UIPORT");

            if (String.IsNullOrEmpty(strAddress))
            {
                OsLog.WriteMessage("Could not find environment variable KDS_UIIP", OsLog.SeverityLevel.Emergency);
                return (false);
            }
            if (String.IsNullOrEmpty(strPort))
            {
                OsLog.WriteMessage("Could not find environment variable KDS_UIPORT", OsLog.SeverityLevel.Emergency);
                return (false);
            }

            // Connect to the server
            m_ossocket = new OsSocket();
            if (null == m_ossocket)
            {
                OsLog.WriteMessage("Failed to new OsSocket", OsLog.SeverityLevel.Emergency);
                return (false);
            }

            if (OsStatus.OsSts.Success != m_ossocket.Connect(strAddress, strPort))
            {
                OsLog.WriteMessage("Can't connect to the driver negotiation socket", OsLog.SeverityLevel.Emergency);
                // Cleared so that SendTask and Stop treat a failed connection as if Start never
                // ran.
                m_ossocket = null;
                return (false);
            }

            return (true);
        }

        public void Stop()
        {
            // Makes Stop do nothing before Start, after a failed Start, or on a second call.
            if (null == m_ossocket)
            {
                return;
            }

            // The close request goes out while the socket is still open; the id SendTask returns
            // is not checked.
            OsXmlTask task = new OsXmlTask(new OsXmlTask.Argument("requestsocketclose", (string)null));
            SendTask(task);

            m_ossocket.Close();
            m_ossocket = null;
        }

        private long SendTask(OsXmlTask a_task)
        {
            int i32BytesWritten = 0;

            if (null == a_task)
            {
                OsLog.WriteMessage("Null argument: a_task", OsLog.SeverityLevel.Error);
                return (OsXmlTask.INVALID_TASK_ID);
            }

            if (null == m_ossocket)
            {
                OsLog.WriteMessage("Cannot send task because Socket is null", OsLog.SeverityLevel.Error);
                return (OsXmlTask.INVALID_TASK_ID);
            }

            // Post-increment, so the first task sent gets id 1. The id is taken before
            // serialization, so a task that later fails to convert or write still uses up a
            // number.
            a_task.TaskId = ms_lNextTaskId++;

            string strTask = a_task.ToXml(null);
            if (null == strTask)
            {
                OsLog.WriteMessage("Could not convert Task to XML", OsLog.SeverityLevel.Error);
                return (OsXmlTask.INVALID_TASK_ID);
            }

            OsLog.WriteDebugMessage(strTask, OsLog.SeverityLevel.Debug);

            Byte[] ai8Buffer = System.Text.Encoding.UTF8.GetBytes(strTask);
            if (OsStatus.OsSts.Success != m_ossocket.Write(ai8Buffer, 0, ai8Buffer.Length, ref i32BytesWritten))
            {
                // A failed write returns INVALID_TASK_ID without writing a log entry.
                return (OsXmlTask.INVALID_TASK_ID);
            }

            return (a_task.TaskId);
        }

        private static long ms_lNextTaskId = 1; // 0 reserved for INVALID_TASK_ID

        /// <summary>
        /// Asks the driver for the socket of one type.  The driver answers with a reportsocket
        /// task (sockettype, ipaddressv4, ipport) that names where to connect it; null when it
        /// does not answer within a minute.
        /// </summary>
        public Velneto.LorsaTix.UI.XmlTaskInterface.ReportSocketArgs RequestSocket(SocketType a_sockettype)
        {
            System.Collections.Generic.List<OsXmlTask.Argument> listArgs = new System.Collections.Generic.List<OsXmlTask.Argument>();
            listArgs.Add(new OsXmlTask.Argument("sockettype", a_sockettype.ToString().ToLowerInvariant()));
            long lTaskId = SendTask(new OsXmlTask(new OsXmlTask.Argument("requestsocket", listArgs)));
            if (OsXmlTask.INVALID_TASK_ID == lTaskId)
            {
                return (null);
            }

            // The answer is one task, as long as the bytes='' field of its header says
            Byte[] ai8Buffer = new Byte[4096];
            int i32BytesTotal = 0;
            int i32TaskSize = 0;
            // Loops until the size is known and at least that many bytes are held; while no
            // bytes=' field has been seen the size stays 0 and reading goes on.
            while ((0 == i32TaskSize) || (i32BytesTotal < i32TaskSize))
            {
                int i32BytesReceived = 0;
                if (i32BytesTotal == ai8Buffer.Length)
                {
                    // Doubles the buffer when it is full, e.g. from 4096 to 8192 bytes once 4096
                    // are held, so the next Read always has room.
                    Array.Resize(ref ai8Buffer, ai8Buffer.Length * 2);
                }
                // Each read waits up to 60 seconds; a timeout or any other failure ends the
                // request with null.
                if (OsStatus.OsSts.Success != m_ossocket.Read(ai8Buffer, i32BytesTotal, ai8Buffer.Length - i32BytesTotal, ref i32BytesReceived, 60 * 1000))
                {
                    OsLog.WriteMessage("No answer to requestsocket " + a_sockettype.ToString(), OsLog.SeverityLevel.Emergency);
                    return (null);
                }
                i32BytesTotal += i32BytesReceived;
                // Only the first 100 bytes, or fewer if fewer have arrived, are searched for the
                // size field.
                string strHeader = System.Text.Encoding.UTF8.GetString(ai8Buffer, 0, Math.Min(i32BytesTotal, 100));
                int iIndex = strHeader.IndexOf("bytes='");
                // Parsed only once. The header must hold the 7 characters of bytes=' plus 20 more,
                // e.g. a match at index 10 needs at least 37 characters. Those 20 characters must
                // parse as a positive Int32, or the request fails.
                if ((0 == i32TaskSize) && (iIndex >= 0) && (strHeader.Length >= iIndex + 27)
                    && (!Int32.TryParse(strHeader.Substring(iIndex + 7, 20), out i32TaskSize) || (i32TaskSize <= 0)))
                {
                    OsLog.WriteMessage("Invalid task size: " + strHeader, OsLog.SeverityLevel.Error);
                    return (null);
                }
            }

            OsXmlTask task = new OsXmlTask();
            // Only the first i32TaskSize bytes are parsed; any bytes read past them are dropped.
            task.FromXml(System.Text.Encoding.UTF8.GetString(ai8Buffer, 0, i32TaskSize));
            OsXmlTask.Argument argument = task.FindCommand("reportsocket");
            // The reply counts only if it answers this request's id, reports success and carries a
            // reportsocket command.
            if ((task.ReplyId != lTaskId) || (task.ReplyStatus != OsXmlTask.Status.Success) || (null == argument))
            {
                OsLog.WriteMessage("The driver did not report the socket " + a_sockettype.ToString(), OsLog.SeverityLevel.Error);
                return (null);
            }
            return (new Velneto.LorsaTix.UI.XmlTaskInterface.ReportSocketArgs(argument.Arguments));
        }
    } // SocketNegotiation
} // namespace
