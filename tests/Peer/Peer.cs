using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using Velneto.LorsaTix.OS;
using Velneto.LorsaTix.OS.Logging;

namespace Velneto.LorsaTix.Tests.Peer
{
    /// <summary>
    /// The other process of the OS layer tests. It plays the side the driver plays for OsSocket
    /// (it creates the ring buffers, events and queues) and the second user of an event or mutex.
    /// Each mode prints its steps on standard output and exits on its own after at most 20 s.
    /// </summary>
    public static class Program
    {
        [DllImport("librt.so.1", SetLastError = true)]
        private static extern int mq_open(string name, int oflag, uint mode, IntPtr attr);
        [DllImport("librt.so.1", SetLastError = true)]
        private static extern long mq_timedreceive(int mqdes, byte[] msg, UIntPtr len, IntPtr prio, ref Timespec abs);
        [DllImport("librt.so.1", SetLastError = true)]
        private static extern int mq_send(int mqdes, byte[] msg, UIntPtr len, uint prio);
        [DllImport("librt.so.1", SetLastError = true)]
        private static extern int mq_close(int mqdes);
        [DllImport("librt.so.1", SetLastError = true)]
        private static extern int mq_unlink(string name);

        private struct Timespec { public long tv_sec; public long tv_nsec; }
        private const int O_RDWR = 2, O_CREAT = 0x40;

        public static int Main(string[] a_astrArgs)
        {
            switch (a_astrArgs[0])
            {
                case "event": return Event(a_astrArgs[1]);
                case "mutex": return Mutex(a_astrArgs[1]);
                case "shm": return SharedMemory(a_astrArgs[1], a_astrArgs[2]);
                case "mq": return MessageQueue(a_astrArgs[1]);
                case "log": return Log(a_astrArgs[1]);
            }
            return 2;
        }

        private static void Say(string a_str)
        {
            Console.WriteLine(a_str);
            Console.Out.Flush();
        }

        /// <summary>
        /// A second writer of the log &lt;name&gt;.log: one line, then it exits.
        /// </summary>
        private static int Log(string a_strName)
        {
            OsCfg.OsServicesStart("<arguments><uniquename>" + a_strName + "</uniquename><entity>peer</entity><loglevel>0</loglevel></arguments>");
            OsLog.WriteMessage("line of the peer");
            OsCfg.OsServicesStop();
            return 0;
        }

        private static int Event(string a_strName)
        {
            OsSync ossync = new OsSync();
            if (ossync.EventOpen(a_strName) != OsStatus.OsSts.Success) return 1;
            OsStatus.OsSts sts = ossync.EventSet();
            ossync.EventClose();
            return sts == OsStatus.OsSts.Success ? 0 : 1;
        }

        /// <summary>
        /// Tries the mutex briefly (the test holds it), then waits for it, holds it until a line
        /// arrives on standard input, and releases it.
        /// </summary>
        private static int Mutex(string a_strName)
        {
            OsSync ossync = new OsSync();
            if (ossync.MutexOpen(a_strName) != OsStatus.OsSts.Success) return 1;
            string strName;
            Say(ossync.MutexClaim(300, out strName).ToString());
            Say(ossync.MutexClaim(10000, out strName).ToString() + " " + strName);
            Console.ReadLine();
            ossync.MutexRelease(a_strName);
            ossync.MutexClose();
            Say("released");
            return 0;
        }

        /// <summary>
        /// Creates the two ring buffers of a "write;read" pair, with the ProcessId user area and
        /// the OkToRead/OkToWrite events, then echoes what arrives in the first, upper-cased, into
        /// the second until "quit".
        /// </summary>
        private static int SharedMemory(string a_strIn, string a_strOut)
        {
            OsRingBuffer osringbufferIn, osringbufferOut;
            OsSync[] aossyncIn = Side(a_strIn, false, out osringbufferIn);
            OsSync[] aossyncOut = Side(a_strOut, true, out osringbufferOut);
            if (aossyncIn == null || aossyncOut == null) return 1;
            Say("ready");
            byte[] abData = new byte[4096];
            DateTime datetimeEnd = DateTime.Now.AddSeconds(20);
            while (DateTime.Now < datetimeEnd)
            {
                int iBytes = 0, iLeft = 0;
                OsStatus.OsSts sts = osringbufferIn.Read(abData, 0, abData.Length, ref iBytes, ref iLeft);
                if (sts == OsStatus.OsSts.NoData)
                {
                    aossyncIn[0].EventWait(200);
                    continue;
                }
                if (sts != OsStatus.OsSts.Success)
                {
                    Thread.Sleep(10);
                    continue;
                }
                aossyncIn[1].EventSet();
                string str = Encoding.UTF8.GetString(abData, 0, iBytes);
                if (str == "quit") break;
                byte[] abReply = Encoding.UTF8.GetBytes(str.ToUpperInvariant());
                int iWritten = 0;
                while (osringbufferOut.Write(abReply, 0, abReply.Length, ref iWritten) != OsStatus.OsSts.Success)
                {
                    aossyncOut[1].EventWait(200);
                }
                aossyncOut[0].EventSet();
            }
            osringbufferIn.Close();
            osringbufferOut.Close();
            foreach (OsSync ossync in new OsSync[] { aossyncIn[0], aossyncIn[1], aossyncOut[0], aossyncOut[1] }) ossync.EventClose();
            Say("done");
            return 0;
        }

        private static OsSync[] Side(string a_strFile, bool a_blWriter, out OsRingBuffer a_osringbuffer)
        {
            a_osringbuffer = new OsRingBuffer();
            int iBytes = 0;
            OsSocket.ProcessId processid = new OsSocket.ProcessId();
            processid.u64CreatePid = (ulong)OsThread.GetProcessId();
            if (a_osringbuffer.Create(a_strFile, a_blWriter, 8192) != OsStatus.OsSts.Success ||
                a_osringbuffer.UserAreaWrite(processid, Marshal.SizeOf(processid), ref iBytes) != OsStatus.OsSts.Success)
            {
                return null;
            }
            string strPrefix = System.IO.Path.GetFileName(a_strFile).Split('.')[0];
            OsSync[] aossync = new OsSync[] { new OsSync(), new OsSync() };
            if (aossync[0].EventCreate(strPrefix + "EventOkToRead") != OsStatus.OsSts.Success ||
                aossync[1].EventCreate(strPrefix + "EventOkToWrite") != OsStatus.OsSts.Success)
            {
                return null;
            }
            return aossync;
        }

        /// <summary>
        /// Creates the queues "/&lt;tag&gt;_w" (the test writes) and "/&lt;tag&gt;_r_pid&lt;pid&gt;.mq"
        /// (the test reads), prints their names and echoes, upper-cased, until "quit".
        /// </summary>
        private static int MessageQueue(string a_strTag)
        {
            string strIn = "/" + a_strTag + "_w";
            string strOut = "/" + a_strTag + "_r_pid" + OsThread.GetProcessId() + ".mq";
            int iIn = mq_open(strIn, O_RDWR | O_CREAT, 384, IntPtr.Zero);
            int iOut = mq_open(strOut, O_RDWR | O_CREAT, 384, IntPtr.Zero);
            if (iIn == -1 || iOut == -1) return 1;
            Say("ready " + strIn + " " + strOut);
            byte[] abData = new byte[65536];
            Timespec timespec = new Timespec { tv_sec = DateTimeOffset.UtcNow.ToUnixTimeSeconds() + 20 };
            while (true)
            {
                long lBytes = mq_timedreceive(iIn, abData, (UIntPtr)abData.Length, IntPtr.Zero, ref timespec);
                if (lBytes < 0) break;
                string str = Encoding.UTF8.GetString(abData, 0, (int)lBytes);
                if (str == "quit") break;
                byte[] abReply = Encoding.UTF8.GetBytes(str.ToUpperInvariant());
                mq_send(iOut, abReply, (UIntPtr)abReply.Length, 1);
            }
            mq_close(iIn);
            mq_close(iOut);
            mq_unlink(strIn);
            mq_unlink(strOut);
            Say("done");
            return 0;
        }
    }
}
