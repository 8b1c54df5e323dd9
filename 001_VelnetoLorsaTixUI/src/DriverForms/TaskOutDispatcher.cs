/*
 * Sends tasks to the driver over one socket as UTF-8 XML and stamps each with a new id from a
 * static counter. Start must connect before SendTask or SendTaskPassThroughHippo can write; both
 * return INVALID_TASK_ID while m_ossocket is null. Stop and the finalizer close the socket, and
 * Start can then connect again.
 */
namespace Velneto.LorsaTix.UI.DriverForms
{
    using System.Runtime.InteropServices;
    using Velneto.LorsaTix.OS;
    using Velneto.LorsaTix.OS.Logging;
    using Velneto.LorsaTix.OS.Xml;

   

    [ComVisible(true)]
    public class TaskOutDispatcher
    {
        /// <summary>
        /// Shared by every TaskOutDispatcher but separate from SocketNegotiation's counter, so ids
        /// from the two classes can match each other.
        /// </summary>
        private static long ms_lNextTaskId = 1; // 0 reserved for INVALID_TASK_ID
        private OsSocket m_ossocket;

        ~TaskOutDispatcher()
        {
            this.Stop();
        }

        public bool Start(string a_strAddress, string a_strPort)
        {
            // Connect to the server
            if (null != m_ossocket)
            {
                // Already connected: returns true without looking at the arguments, so a second
                // Start with another address keeps the first connection.
                return(true);
            }

            if (string.IsNullOrEmpty(a_strAddress))
            {
                OsLog.WriteMessage("No address", OsLog.SeverityLevel.Emergency);
                return(false);
            }

            if (string.IsNullOrEmpty(a_strPort))
            {
                OsLog.WriteMessage("No port", OsLog.SeverityLevel.Emergency);
                return(false);
            }

            // Connect to the server
            m_ossocket = new OsSocket();
            if (null == m_ossocket)
            {
                OsLog.WriteMessage("Failed to new OsSocket", OsLog.SeverityLevel.Emergency);
                return(false);
            }
            if (OsStatus.OsSts.Success != m_ossocket.Connect(a_strAddress, a_strPort))
            {
                OsLog.WriteMessage("Can't connect to the socket " + a_strAddress + ":" + a_strPort, OsLog.SeverityLevel.Emergency);
                // Left null so that a later Start can try again and sends fail early instead of
                // writing.
                m_ossocket = null;
                return(false);
            }
            return(true);
        }

        public void Stop()
        {
            // Once the socket is null, repeated calls do nothing; this includes the finalizer's
            // call after an explicit Stop.
            if (null != m_ossocket)
            {
                m_ossocket.Close();
                m_ossocket = null;
            }
        }

        public long SendTask(OsXmlTask a_task)
        {
            int i32BytesWritten = 0;

            if (null == a_task)
            {
                OsLog.WriteMessage("Null argument: a_task", OsLog.SeverityLevel.Error);
                return(OsXmlTask.INVALID_TASK_ID);
            }

            if (null == m_ossocket)
            {
                OsLog.WriteMessage("Cannot send task because OsSocket is null", OsLog.SeverityLevel.Error);
                return(OsXmlTask.INVALID_TASK_ID);
            }

            // The id is assigned before serialization, so a send that fails afterward still uses
            // it up; the first id handed out is 1.
            a_task.TaskId = ms_lNextTaskId++;

            string strTask = a_task.ToXml(null);
            if (null == strTask)
            {
                OsLog.WriteMessage("Could not convert Task to XML", OsLog.SeverityLevel.Error);
                return(OsXmlTask.INVALID_TASK_ID);
            }

            OsLog.WriteDebugMessage(strTask, OsLog.SeverityLevel.Debug);

            byte[] ai8Buffer = System.Text.Encoding.UTF8.GetBytes(strTask);
            // Success is judged by the returned status alone; i32BytesWritten is not examined.
            if (OsStatus.OsSts.Success != m_ossocket.Write(ai8Buffer, 0, ai8Buffer.Length, ref i32BytesWritten))
            {
                OsLog.WriteMessage("Unable to write to socket", OsLog.SeverityLevel.Error);
                return(OsXmlTask.INVALID_TASK_ID);
            }
            return(a_task.TaskId);
        }

        /// <summary>
        /// Differs from SendTask only in passing "passthroughhippo" to ToXml instead of null; it
        /// uses the same id counter, logging and write.
        /// </summary>
        public long SendTaskPassThroughHippo(OsXmlTask a_task)
        {
            int i32BytesWritten = 0;

            if (null == a_task)
            {
                OsLog.WriteMessage("Null argument: a_task", OsLog.SeverityLevel.Error);
                return(OsXmlTask.INVALID_TASK_ID);
            }

            if (null == m_ossocket)
            {
                OsLog.WriteMessage("Cannot send task because OsSocket is null", OsLog.SeverityLevel.Error);
                return(OsXmlTask.INVALID_TASK_ID);
            }

            a_task.TaskId = ms_lNextTaskId++;

            string strTask = a_task.ToXml("passthroughhippo");
            if (null == strTask)
            {
                OsLog.WriteMessage("Could not convert Task to XML", OsLog.SeverityLevel.Error);
                return(OsXmlTask.INVALID_TASK_ID);
            }

            OsLog.WriteDebugMessage(strTask, OsLog.SeverityLevel.Debug);

            byte[] ai8Buffer = System.Text.Encoding.UTF8.GetBytes(strTask);
            if (OsStatus.OsSts.Success != m_ossocket.Write(ai8Buffer, 0, ai8Buffer.Length, ref i32BytesWritten))
            {
                OsLog.WriteMessage("Unable to write to socket", OsLog.SeverityLevel.Error);
                return(OsXmlTask.INVALID_TASK_ID);
            }
            return(a_task.TaskId);
        }
   } // TaskOutDispatcher
} // namespace
