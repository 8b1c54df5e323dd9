using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Velneto.LorsaTix.OS.Xml;
using Velneto.LorsaTix.UI.DriverForms;
using Velneto.LorsaTix.UI.XmlTaskInterface;
using Xunit;
using Argument = Velneto.LorsaTix.OS.Xml.OsXmlTask.Argument;

namespace Velneto.LorsaTix.Tests
{
    /// <summary>
    /// The socket side of the driver UI against a loopback peer playing the driver: negotiation,
    /// tasks out, tasks in (framed by their byte count) and raw data in.
    /// </summary>
    public class DriverSocketTests
    {
        private sealed class Executor : ITaskExecutor
        {
            public readonly BlockingCollection<OsXmlTask> Tasks = new BlockingCollection<OsXmlTask>();
            public void ExecuteTask(OsXmlTask a_osxmltask) { Tasks.Add(a_osxmltask); }
        }

        private static TcpListener Listen()
        {
            TcpListener tcplistener = new TcpListener(IPAddress.Loopback, 0);
            tcplistener.Start();
            return tcplistener;
        }

        private static string Port(TcpListener a_tcplistener)
        {
            return ((IPEndPoint)a_tcplistener.LocalEndpoint).Port.ToString(CultureInfo.InvariantCulture);
        }

        private static TcpClient Accept(TcpListener a_tcplistener)
        {
            TcpClient tcpclient = a_tcplistener.AcceptTcpClient();
            tcpclient.ReceiveTimeout = 10000;
            return tcpclient;
        }

        private static byte[] Frame(long a_lTaskId, string a_strCommand)
        {
            OsXmlTask osxmltask = new OsXmlTask(new Argument(a_strCommand, new List<Argument> { new Argument("id", "n" + a_lTaskId) })) { TaskId = a_lTaskId };
            return Encoding.UTF8.GetBytes(osxmltask.ToXml(null));
        }

        private static void ReadExactly(Stream a_stream, byte[] a_ab, int a_iOffset, int a_iCount)
        {
            while (a_iCount > 0)
            {
                int iRead = a_stream.Read(a_ab, a_iOffset, a_iCount);
                Assert.True(iRead > 0, "peer closed");
                a_iOffset += iRead;
                a_iCount -= iRead;
            }
        }

        /// <summary>
        /// One task as the driver reads it: the header up to the byte count, then the rest.
        /// </summary>
        private static OsXmlTask ReadTask(Stream a_stream)
        {
            byte[] abHead = new byte[64];
            ReadExactly(a_stream, abHead, 0, abHead.Length);
            string strHead = Encoding.UTF8.GetString(abHead);
            int iBytes = Int32.Parse(strHead.Substring(strHead.IndexOf("bytes='") + 7, 20), CultureInfo.InvariantCulture);
            byte[] abTask = new byte[iBytes];
            Array.Copy(abHead, abTask, abHead.Length);
            ReadExactly(a_stream, abTask, abHead.Length, iBytes - abHead.Length);
            OsXmlTask osxmltask = new OsXmlTask();
            Assert.True(osxmltask.FromXml(Encoding.UTF8.GetString(abTask)));
            return osxmltask;
        }

        [Fact]
        public void NegotiationAndTaskOutConnectToTheDriverAndSendTasksWithIncreasingIds()
        {
            TcpListener tcplistener = Listen();
            try
            {
                Environment.SetEnvironmentVariable("KDS_UIIP", null);
                Assert.False(new SocketNegotiation().Start());

                Environment.SetEnvironmentVariable("KDS_UIIP", "127.0.0.1");
                Environment.SetEnvironmentVariable("KDS_UIPORT", Port(tcplistener));
                SocketNegotiation socketnegotiation = new SocketNegotiation();
                Assert.True(socketnegotiation.Start());
                using (TcpClient tcpclient = Accept(tcplistener))
                {
                    socketnegotiation.Stop();
                    OsXmlTask osxmltask = ReadTask(tcpclient.GetStream());
                    Assert.NotNull(osxmltask.FindCommand("requestsocketclose"));
                }

                TaskOutDispatcher taskoutdispatcher = new TaskOutDispatcher();
                Assert.True(taskoutdispatcher.Start("127.0.0.1", Port(tcplistener)));
                using (TcpClient tcpclient = Accept(tcplistener))
                {
                    long lFirst = taskoutdispatcher.SendTask(new OsXmlTask(new UserInputArgs("accept").ToCommand()));
                    long lSecond = taskoutdispatcher.SendTask(new OsXmlTask(new ReportStatusArgs("success").ToCommand()));
                    long lThird = taskoutdispatcher.SendTaskPassThroughHippo(new OsXmlTask(new GetLabelsArgs(new List<string> { "da_m_help" }).ToCommand()));
                    Assert.True(lFirst > OsXmlTask.INVALID_TASK_ID && lSecond == lFirst + 1 && lThird == lSecond + 1);

                    Stream stream = tcpclient.GetStream();
                    OsXmlTask osxmltaskFirst = ReadTask(stream);
                    Assert.Equal(lFirst, osxmltaskFirst.TaskId);
                    Assert.Equal("accept", new UserInputArgs(osxmltaskFirst.FindCommand("userinput").Arguments).UserAction);
                    Assert.Equal(lSecond, ReadTask(stream).TaskId);
                    // the pass-through task travels under its own root element
                    byte[] abHead = new byte[18];
                    ReadExactly(stream, abHead, 0, abHead.Length);
                    Assert.StartsWith("<passthroughhippo ", Encoding.UTF8.GetString(abHead));
                    taskoutdispatcher.Stop();
                }
                Assert.Equal(OsXmlTask.INVALID_TASK_ID, taskoutdispatcher.SendTask(new OsXmlTask(new UserInputArgs("stop").ToCommand())));
            }
            finally
            {
                tcplistener.Stop();
            }
        }

        [Fact]
        public void TaskInFramesTasksAndHandsThemToTheExecutorInOrder()
        {
            TcpListener tcplistener = Listen();
            TaskInDispatcher taskindispatcher = new TaskInDispatcher();
            Executor executor = new Executor();
            try
            {
                taskindispatcher.TaskExecutor = executor;
                Assert.True(taskindispatcher.Start("127.0.0.1", Port(tcplistener)));
                using (TcpClient tcpclient = Accept(tcplistener))
                {
                    Stream stream = tcpclient.GetStream();
                    // one task alone, two in one write, one in two halves, then the exit
                    byte[] abOne = Frame(1, "showbegin");
                    stream.Write(abOne, 0, abOne.Length);
                    byte[] abTwo = Frame(2, "reportvalues").Concat(Frame(3, "reportlabels")).ToArray();
                    stream.Write(abTwo, 0, abTwo.Length);
                    byte[] abFour = Frame(4, "reportimage");
                    stream.Write(abFour, 0, 10);
                    stream.Flush();
                    Thread.Sleep(300);
                    stream.Write(abFour, 10, abFour.Length - 10);
                    byte[] abExit = Frame(5, "uiexit");
                    stream.Write(abExit, 0, abExit.Length);

                    List<string> listTasks = new List<string>();
                    OsXmlTask osxmltask;
                    while (executor.Tasks.TryTake(out osxmltask, listTasks.Count < 5 ? 10000 : 1000))
                    {
                        listTasks.Add(osxmltask.TaskId + ":" + osxmltask.Commands.Single().Name + ":" + osxmltask.Commands[0].FindArgument("id").Value);
                    }
                    Assert.Equal(new[] { "1:showbegin:n1", "2:reportvalues:n2", "3:reportlabels:n3", "4:reportimage:n4", "5:uiexit:n5" }, listTasks);
                }
                // tasks and the exit in one burst: the socket thread has ended before they are taken, and all come in order
                taskindispatcher.Stop();
                taskindispatcher = new TaskInDispatcher();
                executor = new Executor();
                taskindispatcher.TaskExecutor = executor;
                Assert.True(taskindispatcher.Start("127.0.0.1", Port(tcplistener)));
                using (TcpClient tcpclient = Accept(tcplistener))
                {
                    byte[] abBurst = Frame(1, "showbegin").Concat(Frame(2, "reportvalues")).Concat(Frame(3, "reportlabels")).Concat(Frame(4, "uiexit")).ToArray();
                    tcpclient.GetStream().Write(abBurst, 0, abBurst.Length);
                    List<string> listTasks = new List<string>();
                    OsXmlTask osxmltask;
                    while (executor.Tasks.TryTake(out osxmltask, listTasks.Count < 4 ? 10000 : 1000))
                    {
                        listTasks.Add(osxmltask.TaskId + ":" + osxmltask.Commands.Single().Name);
                    }
                    Assert.Equal(new[] { "1:showbegin", "2:reportvalues", "3:reportlabels", "4:uiexit" }, listTasks);
                }
            }
            finally
            {
                taskindispatcher.Stop();
                tcplistener.Stop();
            }
        }

        [Fact]
        public void DataInReadsExactByteCounts()
        {
            TcpListener tcplistener = Listen();
            DataInDispatcher dataindispatcher = new DataInDispatcher();
            try
            {
                Assert.Null(dataindispatcher.ReceiveData(4));
                Assert.True(dataindispatcher.Start("127.0.0.1", Port(tcplistener)));
                using (TcpClient tcpclient = Accept(tcplistener))
                {
                    byte[] abData = Enumerable.Range(0, 300001).Select(i => (byte)(i * 7)).ToArray();
                    Thread threadPeer = new Thread(() =>
                    {
                        // the driver writes in pieces of its own size
                        for (int iOffset = 0; iOffset < abData.Length; iOffset += 70000)
                        {
                            tcpclient.GetStream().Write(abData, iOffset, Math.Min(70000, abData.Length - iOffset));
                            Thread.Sleep(20);
                        }
                    });
                    threadPeer.Start();
                    Assert.Empty(dataindispatcher.ReceiveData(0));
                    Assert.Equal(abData.Take(100000), dataindispatcher.ReceiveData(100000));
                    Assert.Equal(abData.Skip(100000), dataindispatcher.ReceiveData(200001));
                    threadPeer.Join();
                    dataindispatcher.Stop();
                }
            }
            finally
            {
                dataindispatcher.Stop();
                tcplistener.Stop();
            }
        }
    }
}
