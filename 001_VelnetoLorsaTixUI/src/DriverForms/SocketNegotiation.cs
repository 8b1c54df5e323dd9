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
        public enum SocketType
        {
            TaskUIToDriver = 1,
            TaskDriverToUI,
            DataDriverToUI,
        };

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
                m_ossocket = null;
                return (false);
            }

            return (true);
        }

        public void Stop()
        {
            if (null == m_ossocket)
            {
                return;
            }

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
                return (OsXmlTask.INVALID_TASK_ID);
            }

            return (a_task.TaskId);
        }

        private static long ms_lNextTaskId = 1; // 0 reserved for INVALID_TASK_ID
    } // SocketNegotiation
} // namespace
