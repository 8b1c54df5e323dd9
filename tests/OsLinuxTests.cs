using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading.Tasks;
using Velneto.LorsaTix.OS;
using Velneto.LorsaTix.OS.Logging;
using Xunit;

namespace Velneto.LorsaTix.Tests
{
    /// <summary>
    /// The OS layer's transports on Linux: OsSync, OsRingBuffer and OsSocket, with a second
    /// process (tests/Peer) where the job crosses processes.
    /// </summary>
    public class OsLinuxTests
    {
        static OsLinuxTests()
        {
            // Env's constructor points OsCfg's root (where OsSync keeps its files) at the test run.
            Assert.True(Directory.Exists(Env.Root));
        }

        private static Process StartPeer(string a_strArgs)
        {
            string strPeer = Path.Combine(Path.GetDirectoryName(typeof(OsLinuxTests).Assembly.Location), "..", "Peer", "Peer.exe");
            ProcessStartInfo psi = new ProcessStartInfo("mono", "\"" + strPeer + "\" " + a_strArgs)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardInput = true,
            };
            psi.EnvironmentVariables[OsCfg.ROOT_VARIABLE] = Env.Root;
            return Process.Start(psi);
        }

        private static string ReadLine(Process a_process)
        {
            Task<string> task = a_process.StandardOutput.ReadLineAsync();
            Assert.True(task.Wait(20000), "the peer did not answer");
            return task.Result;
        }

        private static void Stop(Process a_process)
        {
            if (!a_process.WaitForExit(10000))
            {
                a_process.Kill();
            }
            a_process.Dispose();
        }

        private static string Unique(string a_strPrefix)
        {
            return a_strPrefix + Guid.NewGuid().ToString("N").Substring(0, 8);
        }

        [Fact]
        public void NamedEventIsSetFromAnotherProcessAndAWaitTimesOut()
        {
            string strName = Unique("ev");
            OsSync ossync = new OsSync();
            Assert.Equal(OsStatus.OsSts.Success, ossync.EventCreate(strName));
            string strFile = Path.Combine(OsCfg.GetRootCommonDirectory(), "event_" + strName);
            try
            {
                Assert.True(File.Exists(strFile));
                Stopwatch stopwatch = Stopwatch.StartNew();
                Assert.Equal(OsStatus.OsSts.Timeout, ossync.EventWait(300));
                Assert.InRange(stopwatch.ElapsedMilliseconds, 250, 3000);

                Process process = StartPeer("event " + strName);
                string strWoke;
                Assert.Equal(OsStatus.OsSts.Success, ossync.EventWait(15000, out strWoke));
                Assert.Equal(strName, strWoke);
                Assert.True(process.WaitForExit(10000));
                Assert.Equal(0, process.ExitCode);
                Stop(process);

                // A set before the wait is kept for it, and consumed by it.
                Assert.Equal(OsStatus.OsSts.Success, ossync.EventSet());
                Assert.Equal(OsStatus.OsSts.Success, ossync.EventWait(0));
                Assert.Equal(OsStatus.OsSts.Timeout, ossync.EventWait(50));
                Assert.Equal(OsStatus.OsSts.Fail, new OsSync().EventOpen(Unique("nobody")));
            }
            finally
            {
                ossync.EventClose();
            }
            // the last one to close removes the event's file
            Assert.False(File.Exists(strFile));
        }

        [Fact]
        public void LogLinesOfTwoProcessesOfOneProgramAreAllKept()
        {
            string strName = Unique("logtwo");
            OsCfg.OsServicesStart("<arguments><uniquename>" + strName + "</uniquename><entity>application</entity><loglevel>0</loglevel></arguments>");
            try
            {
                OsLog.WriteMessage("line before the peer");
                Process process = StartPeer("log " + strName);
                Assert.True(process.WaitForExit(20000));
                Assert.Equal(0, process.ExitCode);
                Stop(process);
                OsLog.WriteMessage("line after the peer");
            }
            finally
            {
                OsCfg.OsServicesStop();
            }
            string strLog = File.ReadAllText(OsCfg.GetLogFile(strName + ".log"));
            // the peer's lines follow the first line and are not written over by the later ones
            Assert.Contains("line before the peer", strLog);
            Assert.Contains("peer services started: " + strName, strLog);
            Assert.Contains("line of the peer", strLog);
            Assert.Contains("line after the peer", strLog);
        }

        [Fact]
        public void NamedMutexIsClaimedAndReleasedAcrossProcesses()
        {
            string strName = Unique("mx");
            string strOwner;
            OsSync ossync = new OsSync();
            Assert.Equal(OsStatus.OsSts.Success, ossync.MutexCreate(strName));
            Process process = null;
            try
            {
                Assert.Equal(OsStatus.OsSts.Success, ossync.MutexClaim(0, out strOwner));
                process = StartPeer("mutex " + strName);
                Assert.Equal("Timeout", ReadLine(process));
                ossync.MutexRelease(strName);
                Assert.Equal("Success " + strName, ReadLine(process));
                Assert.Equal(OsStatus.OsSts.Timeout, ossync.MutexClaim(300, out strOwner));
                process.StandardInput.WriteLine("go");
                Assert.Equal("released", ReadLine(process));
                Assert.Equal(OsStatus.OsSts.Success, ossync.MutexClaim(5000, out strOwner));
                Assert.Equal(strName, strOwner);
                ossync.MutexRelease(strName);

                // an opener's release frees it, and so does closing an opener that holds it, also once another one takes its place
                OsSync ossyncOpener = new OsSync(), ossyncNext = new OsSync();
                Assert.Equal(OsStatus.OsSts.Success, ossyncOpener.MutexOpen(strName));
                Assert.Equal(OsStatus.OsSts.Success, ossyncOpener.MutexClaim(0, out strOwner));
                ossyncOpener.MutexRelease(strName);
                Assert.Equal(OsStatus.OsSts.Success, ossync.MutexClaim(0, out strOwner));
                ossync.MutexRelease(strName);
                Assert.Equal(OsStatus.OsSts.Success, ossyncOpener.MutexClaim(0, out strOwner));
                ossyncOpener.MutexClose();
                Assert.Equal(OsStatus.OsSts.Success, ossyncNext.MutexOpen(strName));
                Assert.Equal(OsStatus.OsSts.Success, ossync.MutexClaim(0, out strOwner));
                ossync.MutexRelease(strName);
                ossyncNext.MutexClose();
            }
            finally
            {
                if (process != null) Stop(process);
                ossync.MutexClose();
            }
        }

        [Fact]
        public void MutexHeldByAProcessThatDiesIsClaimedAgain()
        {
            string strName = Unique("mx");
            string strOwner;
            OsSync ossync = new OsSync();
            Assert.Equal(OsStatus.OsSts.Success, ossync.MutexCreate(strName));
            Process process = StartPeer("mutex " + strName);
            try
            {
                // Nobody holds it, so the peer's first claim already succeeds and its second one
                // finds it owned.
                Assert.Equal("Success", ReadLine(process));
                Assert.Equal("Success " + strName, ReadLine(process));
                Assert.Equal(OsStatus.OsSts.Timeout, ossync.MutexClaim(100, out strOwner));
                process.Kill();
                Assert.True(process.WaitForExit(10000));
                Assert.Equal(OsStatus.OsSts.Success, ossync.MutexClaim(5000, out strOwner));
                Assert.Equal(strName, strOwner);
            }
            finally
            {
                Stop(process);
                ossync.MutexClose();
            }
        }

        [Fact]
        public void RingBufferCarriesBytesInOrderAndTheUserArea()
        {
            string strFile = Path.Combine(Env.NewDir("ring"), "ring.shm");
            OsRingBuffer osringbufferReader = new OsRingBuffer();
            OsRingBuffer osringbufferWriter = new OsRingBuffer();
            Assert.Equal(OsStatus.OsSts.Success, osringbufferReader.Create(strFile, false, 64));
            Assert.Equal(OsStatus.OsSts.Success, osringbufferWriter.Connect(strFile, true));
            try
            {
                int iBytes = 0, iLeft = 0;
                OsSocket.ProcessId processid = new OsSocket.ProcessId { u64CreatePid = 11, u64ConnectPid = 22 };
                Assert.Equal(OsStatus.OsSts.Success, osringbufferReader.UserAreaWrite(processid, Marshal.SizeOf(processid), ref iBytes));
                object objectUserArea = null;
                Assert.Equal(OsStatus.OsSts.Success, osringbufferWriter.UserAreaRead(ref objectUserArea, typeof(OsSocket.ProcessId), ref iBytes));
                Assert.Equal(22UL, ((OsSocket.ProcessId)objectUserArea).u64ConnectPid);
                Assert.Equal(11UL, ((OsSocket.ProcessId)objectUserArea).u64CreatePid);

                // Several rounds through a 64-byte buffer, so writes and reads wrap past its end.
                byte[] abRead = new byte[64];
                for (int iRound = 0; iRound < 12; iRound++)
                {
                    byte[] abFirst = Encoding.ASCII.GetBytes("round" + iRound + "-a");
                    byte[] abSecond = Encoding.ASCII.GetBytes("b" + iRound);
                    Assert.Equal(OsStatus.OsSts.Success, osringbufferWriter.Write(abFirst, 0, abFirst.Length, ref iBytes));
                    Assert.Equal(OsStatus.OsSts.Success, osringbufferWriter.Write(abSecond, 0, abSecond.Length, ref iBytes));
                    Assert.Equal(abFirst.Length + abSecond.Length, osringbufferReader.AvailableBytes() + abSecond.Length);
                    Assert.Equal(OsStatus.OsSts.Success, osringbufferReader.Read(abRead, 0, 3, ref iBytes, ref iLeft));
                    Assert.Equal(abFirst.Length - 3, iLeft);
                    Assert.Equal(OsStatus.OsSts.Success, osringbufferReader.Read(abRead, 3, 64, ref iBytes, ref iLeft));
                    Assert.Equal(0, iLeft);
                    Assert.Equal("round" + iRound + "-a", Encoding.ASCII.GetString(abRead, 0, abFirst.Length));
                    Assert.Equal(OsStatus.OsSts.Success, osringbufferReader.Read(abRead, 0, 64, ref iBytes, ref iLeft));
                    Assert.Equal("b" + iRound, Encoding.ASCII.GetString(abRead, 0, iBytes));
                    Assert.Equal(OsStatus.OsSts.NoData, osringbufferReader.Read(abRead, 0, 64, ref iBytes, ref iLeft));
                }

                // A full buffer takes what fits, then answers NoData until the reader makes room;
                // a second writer is refused.
                byte[] abBig = new byte[200];
                Assert.Equal(OsStatus.OsSts.Success, osringbufferWriter.Write(abBig, 0, abBig.Length, ref iBytes));
                Assert.InRange(iBytes, 1, 64);
                Assert.Equal(OsStatus.OsSts.NoData, osringbufferWriter.Write(abBig, 0, abBig.Length, ref iBytes));
                Assert.Equal(OsStatus.OsSts.Success, osringbufferReader.Read(abRead, 0, 64, ref iBytes, ref iLeft));
                Assert.Equal(OsStatus.OsSts.Success, osringbufferWriter.Write(abBig, 0, 8, ref iBytes));
                Assert.Equal(OsStatus.OsSts.Fail, new OsRingBuffer().Connect(strFile, true));
            }
            finally
            {
                osringbufferWriter.Close();
                osringbufferReader.Close();
            }
        }

        [Fact]
        public void SocketOverTcpConnectsWritesReadsAndCloses()
        {
            TcpListener tcplistener = new TcpListener(IPAddress.Loopback, 0);
            tcplistener.Start();
            OsSocket ossocket = new OsSocket();
            try
            {
                string strPort = ((IPEndPoint)tcplistener.LocalEndpoint).Port.ToString();
                Task<TcpClient> taskAccept = tcplistener.AcceptTcpClientAsync();
                Assert.Equal(OsStatus.OsSts.Success, ossocket.Connect("127.0.0.1", strPort));
                Assert.True(taskAccept.Wait(5000));
                using (TcpClient tcpclient = taskAccept.Result)
                {
                    NetworkStream networkstream = tcpclient.GetStream();
                    int iBytes = 0;
                    byte[] abData = Encoding.ASCII.GetBytes("ping");
                    Assert.Equal(OsStatus.OsSts.Success, ossocket.Write(abData, 0, abData.Length, ref iBytes));
                    Assert.Equal(4, iBytes);
                    byte[] abServer = new byte[16];
                    Assert.Equal(4, networkstream.Read(abServer, 0, 16));
                    Assert.Equal("ping", Encoding.ASCII.GetString(abServer, 0, 4));

                    byte[] abRead = new byte[16];
                    Assert.Equal(OsStatus.OsSts.Timeout, ossocket.Read(abRead, 0, 16, ref iBytes, 100));
                    networkstream.Write(Encoding.ASCII.GetBytes("pong"), 0, 4);
                    Assert.Equal(OsStatus.OsSts.Success, ossocket.Read(abRead, 2, 14, ref iBytes, 5000));
                    Assert.Equal("pong", Encoding.ASCII.GetString(abRead, 2, iBytes));
                }
                byte[] abAfter = new byte[16];
                int iAfter = 0;
                Assert.Equal(OsStatus.OsSts.ProcessExited, ossocket.Read(abAfter, 0, 16, ref iAfter, 5000));
                Assert.Equal(OsStatus.OsSts.Fail, new OsSocket().Connect("127.0.0.1", ""));
            }
            finally
            {
                ossocket.Close();
                tcplistener.Stop();
            }
        }

        private static void Exchange(OsSocket a_ossocket, string a_strSend, string a_strExpect)
        {
            int iBytes = 0;
            byte[] abData = Encoding.UTF8.GetBytes(a_strSend);
            Assert.Equal(OsStatus.OsSts.Success, a_ossocket.Write(abData, 0, abData.Length, ref iBytes));
            Assert.Equal(abData.Length, iBytes);
            if (a_strExpect == null) return;
            byte[] abRead = new byte[4096];
            Assert.Equal(OsStatus.OsSts.Success, a_ossocket.Read(abRead, 0, abRead.Length, ref iBytes, 10000));
            Assert.Equal(a_strExpect, Encoding.UTF8.GetString(abRead, 0, iBytes));
        }

        [Fact]
        public void SocketOverSharedMemoryExchangesBytesWithAPeer()
        {
            string strDir = Env.NewDir("shm");
            string strWrite = Path.Combine(strDir, "rdrv.shm");
            string strRead = Path.Combine(strDir, "wdrv.shm");
            Process process = StartPeer("shm \"" + strWrite + "\" \"" + strRead + "\"");
            OsSocket ossocket = new OsSocket();
            try
            {
                Assert.Equal("ready", ReadLine(process));
                Assert.Equal(OsStatus.OsSts.Success, ossocket.Connect("@SHAREDMEMORY", strWrite + ";" + strRead));
                Exchange(ossocket, "hello driver", "HELLO DRIVER");
                Exchange(ossocket, new string('x', 3000), new string('X', 3000));
                Exchange(ossocket, "quit", null);
                Assert.Equal("done", ReadLine(process));
            }
            finally
            {
                ossocket.Close();
                Stop(process);
            }
        }

        [Fact]
        public void SocketOverMessageQueuesExchangesBytesWithAPeer()
        {
            Process process = StartPeer("mq " + Unique("lorsatix"));
            OsSocket ossocket = new OsSocket();
            try
            {
                string[] astrReady = ReadLine(process).Split(' ');
                Assert.Equal("ready", astrReady[0]);
                Assert.Equal(OsStatus.OsSts.Success, ossocket.Connect("@MESSAGEQUEUE", astrReady[1] + ";" + astrReady[2]));
                Exchange(ossocket, "hello driver", "HELLO DRIVER");
                Exchange(ossocket, "quit", null);
                Assert.Equal("done", ReadLine(process));
                int iBytes = 0;
                Assert.Equal(OsStatus.OsSts.ProcessExited, ossocket.Read(new byte[16], 0, 16, ref iBytes, 1000));
            }
            finally
            {
                ossocket.Close();
                Stop(process);
            }
        }
    }
}
