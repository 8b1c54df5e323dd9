namespace Velneto.LorsaTix.UI.DriverForms
{
    using System;
    using System.Management;
    using System.Runtime.InteropServices;
    using System.Threading;
    using Velneto.LorsaTix.OS;
    using Velneto.LorsaTix.OS.Logging;
    using Velneto.LorsaTix.OS.Xml;

    [ComVisible(true)]
    public class TaskInDispatcher
    {
        private OsSocket m_ossocket;
        private ITaskExecutor m_itaskexecutor;
        private Object m_objectTaskExecutorLock;

        private const int TASK_Q_SIZE = 16;

        private String[] m_astrTasks = new String[TASK_Q_SIZE];
        private AutoResetEvent[] m_aautoreseteventGotTask;
        private int m_iNextTaskFromQ = 0;

        private String m_strExitCloseTask = null;
        private Thread m_threadSocket;
        private Thread m_threadDispatch;

        private TimeSpan m_timespan = TimeSpan.Zero;
        private bool m_blFirstPass = true;

        public TaskInDispatcher()
        {
            for (int i = 0; i < TASK_Q_SIZE; i++)
            {
                this.m_astrTasks[i] = null;
            }

            m_aautoreseteventGotTask = new AutoResetEvent[TASK_Q_SIZE];
            for (int i = 0; i < TASK_Q_SIZE; i++)
            {
                m_aautoreseteventGotTask[i] = new AutoResetEvent(false);
            }

            m_objectTaskExecutorLock = new Object();
        }

        ~TaskInDispatcher()
        {
            this.Stop();
        }

     	public bool Start(String a_strAddress, String a_strPort)
        {
            // Connect to the server
            if (null != m_ossocket)
            {
                return (true);
            }

            if(String.IsNullOrEmpty(a_strAddress))
            {
                OsLog.WriteMessage("No address", OsLog.SeverityLevel.Emergency);
                return (false);
            }
            
            if (String.IsNullOrEmpty(a_strPort))
            {
                OsLog.WriteMessage("No port", OsLog.SeverityLevel.Emergency);
                return (false);
            }

            // Connect to the server
            m_ossocket = new OsSocket();
            if (null == m_ossocket)
            {
                OsLog.WriteMessage("Failed to new OsSocket", OsLog.SeverityLevel.Emergency);
                return (false);
            }

            if (OsStatus.OsSts.Success != m_ossocket.Connect(a_strAddress, a_strPort))
            {
                OsLog.WriteMessage("Can't connect to the socket " + a_strAddress + ":" + a_strPort, OsLog.SeverityLevel.Emergency);
                m_ossocket = null;
                return (false);
            }

            // Create and start the thread
            try
            {
                m_threadSocket = new Thread(this.SocketThread);
                m_threadSocket.Name = this.GetType().Name + " - SocketThread";
                m_threadSocket.IsBackground = true;
                m_threadSocket.Priority = ThreadPriority.Normal;
                m_threadSocket.Start();
            }
            catch (System.Exception e)
            {
                OsLog.WriteMessage("Unable to start SocketThread", OsLog.SeverityLevel.Emergency);
                OsLog.WriteMessage(e.Message, OsLog.SeverityLevel.Emergency);
                return (false);
            }

            // Start the dispatch thread
            try
            {
                m_threadDispatch = new Thread(this.DispatchThread);
                m_threadDispatch.Name = this.GetType().Name + " - DispatchThread";
                m_threadDispatch.IsBackground = true;
                m_threadDispatch.Priority = ThreadPriority.Normal;
                m_threadDispatch.Start();
            }
            catch (System.Exception e)
            {
                OsLog.WriteMessage("Unable to start DispatchThread", OsLog.SeverityLevel.Emergency);
                OsLog.WriteMessage(e.Message, OsLog.SeverityLevel.Emergency);
                return (false);
            }

            return (true);
        }
        public void Stop()
        {
            // Kill the thread and join it...we will cleanup when it exits
            if (null != m_threadSocket)
            {
                if (m_threadSocket.IsAlive)
                {
                    // Kill the thread
                    m_threadSocket.Abort();
                    // ...and wait for it to exit
                    m_threadSocket.Join();
                }
                m_threadSocket = null;
            }
	
            if (null != m_threadDispatch)
            {
                if (m_threadDispatch.IsAlive)
                {
                    // Kill the thread
                    m_threadDispatch.Abort();
                    // ...and wait for it to exit
                    m_threadDispatch.Join();
                }
                m_threadDispatch = null;
            }

            if (null != m_ossocket)
            {
                m_ossocket.Close();
                m_ossocket = null;
            }
        }

        // Blocks until task QUEUE is ready
        public OsXmlTask ReceiveTask()
        {
            OsXmlTask task;

            if (null == m_ossocket)
            {
                OsLog.WriteMessage("Must call Start before RecieveTask", OsLog.SeverityLevel.Emergency);
                return (null);
            }

            do
            {
                // Check to make sure socket thread is alive --
                //  if it's dead and we got a uiexit or interfaceclose 
                //  then let out remaining package. Otherwise goodbye.
                //  Tasks it queued before it ended are handed out first.
                if (((null == m_threadSocket) || (false == m_threadSocket.IsAlive)) && (null == m_astrTasks[m_iNextTaskFromQ]))
                {
                    OsLog.WriteDebugMessage("m_threadsocket is null or !alive; which should be ok", OsLog.SeverityLevel.Error);
                    if ((String.IsNullOrEmpty(m_strExitCloseTask) == false))
                    {
                        OsLog.WriteDebugMessage("Socket thread is null and we didn't process uiexit or interfaceclose yet", OsLog.SeverityLevel.Error);
                        OsLog.WriteDebugMessage(this.m_strExitCloseTask, OsLog.SeverityLevel.Error);
                        task = new OsXmlTask();
                        // Covert the tasks to objects that can be monitored
                        if (false == (task.FromXml(m_strExitCloseTask)))
                        {
                            OsLog.WriteMessage ("Task Error: " + m_strExitCloseTask, OsLog.SeverityLevel.Error);
                        }
                        this.m_strExitCloseTask = "";
                        return (task);
                    }

                    return (null);
                }
            }
            // Wait for a task or check if socket thread is alive
            while (false == m_aautoreseteventGotTask[m_iNextTaskFromQ].WaitOne(250, false));

            // If we got here then there is a task
            #region DEBUG
			OsLog.WriteDebugMessage(m_astrTasks[m_iNextTaskFromQ], OsLog.SeverityLevel.Debug);
            #endregion

            // Covert the tasks to objects that can be monitored
            task = new OsXmlTask();
            if (false == task.FromXml(m_astrTasks[m_iNextTaskFromQ]) && null != m_astrTasks[m_iNextTaskFromQ] )
            {
                OsLog.WriteMessage ("Task Error: " + m_astrTasks[m_iNextTaskFromQ], OsLog.SeverityLevel.Error);
            }

            // We processed the Q[i]
            //  Make sure if termination has occured the dispatch thread
            //  will exit.
            String strHeader = m_astrTasks[m_iNextTaskFromQ].Substring(0, (m_astrTasks[m_iNextTaskFromQ].Length > 256) ? 256 : m_astrTasks[m_iNextTaskFromQ].Length);
            if(strHeader.Contains("<uiexit>") || strHeader.Contains("<interfaceclose>"))
            {
                this.m_strExitCloseTask = "";
                OsLog.WriteDebugMessage("Already processed uiexit or interfaceclose", OsLog.SeverityLevel.Debug);
            }

            // We processed the Q[i] no need to store it around...let's clean up we could maintain a buffer
            // of tasks inside here for backtracking...
            m_astrTasks[m_iNextTaskFromQ] = null;
            if (++m_iNextTaskFromQ >= TASK_Q_SIZE) m_iNextTaskFromQ = 0;

            return (task);
        }

        public ITaskExecutor TaskExecutor
        {
            get
            {
                lock (m_objectTaskExecutorLock)
                {
                    return (m_itaskexecutor);
                }
            }
            set
            {
                lock (m_objectTaskExecutorLock)
                {
                    m_itaskexecutor = value;
                }
            }
        }

        public TimeSpan Timeout
        {
            set
            {
                m_timespan = value; ;
            }

        }

        private void SocketThread()
        {
            // Need to manually manage the Q since the AutoResetEvent.Set implements .NET queuing
            int i32ReceiveIntoTaskQ = 0;

            const int I32_READ_BUFFER_SIZE = 131072;
            const int I32_READ_TIMEOUT_MS = -1;

         // Receive chunks into this buffer
            byte[] ai8BufferSmall = new byte[I32_READ_BUFFER_SIZE];
            // Contstruct a task from all the chunks into this buffer
            byte[] ai8BufferMega = new byte[I32_READ_BUFFER_SIZE];

            const int I32_READ_RETRIES = 3;

            ai8BufferSmall.Initialize();
            ai8BufferMega.Initialize();

         // Total of all received bytes
            int i32BytesReceivedTotal = 0;

            while (true)
            {
                Int32 i32BytesReceived = 0;
                int i32Timeout = (int)m_timespan.TotalMilliseconds;

                // Convert invalid timespan to -1
                if (0 == i32Timeout)
                {
                    i32Timeout = I32_READ_TIMEOUT_MS;
                    if (m_blFirstPass)
                    {
                        i32Timeout = 60 * 1000; // 60 sec
                    }
                } // i32Timeout==0

                #region ReceiveBytes
                int i;
                for (i = 0; i < I32_READ_RETRIES; i++)
                {
                    OsStatus.OsSts oss = m_ossocket.Read(ai8BufferSmall, 0, I32_READ_BUFFER_SIZE, ref i32BytesReceived, i32Timeout);
                    if (OsStatus.OsSts.Success == oss)
                    {
                        m_blFirstPass = false;
                        break;
                    }
                    if (OsStatus.OsSts.Timeout == oss)
                    {
                        if (!m_blFirstPass)
                        {
                            continue;
                        }
                        OsLog.WriteMessage("First pass timeout...", OsLog.SeverityLevel.Error);
                    }

                    OsLog.WriteMessage("Failed to read...", OsLog.SeverityLevel.Emergency);
                    Environment.Exit(-88);
                } // Read retry

                if (i == I32_READ_RETRIES)
                {
                    OsLog.WriteMessage("Failed to read, index=" + i.ToString()
                        + ", iRetry=" + I32_READ_RETRIES.ToString() + ", i32Timeout="
                        + i32Timeout.ToString(), OsLog.SeverityLevel.Emergency);
                    Environment.Exit(-88);
                }

                if ((i32BytesReceived + i32BytesReceivedTotal) >= ai8BufferMega.Length)
                {
                    // Grow the buffer
                    Array.Resize(ref ai8BufferMega, ai8BufferMega.Length + I32_READ_BUFFER_SIZE);
                }

                Array.Copy(ai8BufferSmall, 0, ai8BufferMega, i32BytesReceivedTotal,
                    Math.Min(i32BytesReceived, ai8BufferMega.Length - i32BytesReceivedTotal));
                i32BytesReceivedTotal += i32BytesReceived;
                #endregion

                while (i32BytesReceivedTotal > 0)
                {
                    // Find the task
                    // We get a full task, or multiple, or a partial...do a full blown search
                    string strHeader = System.Text.Encoding.UTF8.GetString(ai8BufferMega, 0, 100);
                    string strBodySize;
                    try
                    {
                        strBodySize = strHeader.Substring( strHeader.IndexOf("bytes='") ).Substring( 7, 20);
                    } // try
                    catch (ArgumentOutOfRangeException)
                    {
                        break;
                    } // catch (ArgumentOutOfRangeException)

                    int i32TaskSize;
                    if (!Int32.TryParse(strBodySize, out i32TaskSize) || (i32TaskSize <= 0))
                    {
                        // The size can't be used, so drop what we have buffered
                        OsLog.WriteMessage("Invalid task size: " + strBodySize, OsLog.SeverityLevel.Error);
                        i32BytesReceivedTotal = 0;
                        break;
                    }

                    // Check if we got more than 1 task or partial...if partial;
                    // we already made sure buffer bigger than max size
                    // fill it up some more

                    string strTask;
                    if (i32TaskSize == i32BytesReceivedTotal)
                    {
                        strTask = System.Text.Encoding.UTF8.GetString(ai8BufferMega, 0, i32TaskSize);
                        i32BytesReceivedTotal = 0;
                    }
                    else if (i32TaskSize < i32BytesReceivedTotal)
                    {
                        // Pop the task
                        strTask = System.Text.Encoding.UTF8.GetString(ai8BufferMega, 0, i32TaskSize);
                        // Move the buffer
                        Array.Copy(ai8BufferMega, i32TaskSize, ai8BufferMega, 0, i32BytesReceivedTotal - i32TaskSize);
                        i32BytesReceivedTotal -= i32TaskSize;
                    }
                    else
                    {
                        // Need more bytes...we will spin around again since we will get >= 0
                        break;
                    }

                    // Add if there is room...else spin til there is room
                    // The exit task is noted before it is queued, so that taking it from the queue
                    // clears the note for good and it is handed out once.
                    String strHeaderDebug = strTask.Substring(0, (strTask.Length > 256) ? 256 : strTask.Length);
                    if (strHeaderDebug.Contains("<uiexit>") || strHeaderDebug.Contains("<interfaceclose>")) this.m_strExitCloseTask = strTask;
                    while (null != m_astrTasks[i32ReceiveIntoTaskQ]) ;  // Spin until there is room
                    m_astrTasks[i32ReceiveIntoTaskQ] = strTask;
                    // There is  a task to dequeue
                    m_aautoreseteventGotTask[i32ReceiveIntoTaskQ].Set();
                    // Incremnet the next one
                    if (++i32ReceiveIntoTaskQ >= TASK_Q_SIZE) i32ReceiveIntoTaskQ = 0;
                    Thread.Sleep(0);

                    if (strHeaderDebug.Contains("<uiexit>") || strHeaderDebug.Contains("<interfaceclose>"))
                    {
                        OsLog.WriteDebugMessage("SocketThread <uiexit> or <interfaceclose> found. Exiting...", OsLog.SeverityLevel.Debug);
                        return;
                    }
                } // while(i32BytesReceivedTotal > 0)
            } // while (true)
        } // SocketThread

        private void DispatchThread()
        {
            try
            {
                while (true)
                {
                    int i32delay = 0;
                    if (null != TaskExecutor)
                    {
                        OsXmlTask osxmlTask = this.ReceiveTask();
                        if (null != osxmlTask)
                        {
                            TaskExecutor.ExecuteTask(osxmlTask);
                        }
                        else
                        {
                            i32delay = 250;
                        }
                    }
                    Thread.Sleep(i32delay);
                }
            }
            catch (Exception e)
            {
                if (!(e is ThreadAbortException || e is ThreadInterruptedException))
                {
                    OsLog.WriteMessage(e.Message, OsLog.SeverityLevel.Emergency);
                    OsLog.WriteMessage("VERY BAD: EXITING DISPATCH THREAD AND APP...", OsLog.SeverityLevel.Emergency);
                    Environment.Exit(-11);
                }
                else
                {
                    OsLog.WriteDebugMessage("Gracefully exiting dispatch thread...", OsLog.SeverityLevel.Debug);
                }
            }
        }

    } // TaskInDispatcher
} // namespace
