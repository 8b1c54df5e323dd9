using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace Velneto.LorsaTix.OS.Logging
{
    public enum LogOutput { None }
    public enum OsLogMessageLevel { Error }
    public enum LogCategoriesInternal { UI }
    public enum LogMessageType { kiERROR }
    public enum LogOptions { WarningEntryId }

    /// <summary>
    /// The file logger: OsCfg.OsServicesStart opens it as &lt;logdir&gt;/&lt;uniquename&gt;.log and
    /// OsCfg.OsServicesStop closes it.  Messages are always written; debug messages only while the
    /// log level is above zero (the level of a message, when given, must not exceed it).
    /// </summary>
    public static class OsLog
    {
        public const int LOG_VERBOSE = 2;

        public enum SeverityLevel { Emergency, Error, Warning, Debug }
        public enum Priority { Error }

        private static readonly object ms_objectLock = new object();
        private static StreamWriter ms_streamwriter;
        private static int ms_iLogLevel;
        private static string ms_strEntity = "";

        public static string LogFile { get; private set; }

        internal static void Open(string a_strFile, string a_strEntity, int a_iLogLevel)
        {
            lock (ms_objectLock)
            {
                Close();
                ms_iLogLevel = a_iLogLevel;
                ms_strEntity = a_strEntity ?? "";
                try
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(a_strFile));
                    ms_streamwriter = new StreamWriter(new FileStream(a_strFile, FileMode.OpenOrCreate, FileAccess.Write, FileShare.ReadWrite | FileShare.Delete), new UTF8Encoding(false));
                    ms_streamwriter.AutoFlush = true;
                    LogFile = a_strFile;
                }
                catch (Exception exception)
                {
                    System.Console.Error.WriteLine("log not opened: " + a_strFile + ": " + exception.Message);
                }
            }
        }

        internal static void Close()
        {
            lock (ms_objectLock)
            {
                if (ms_streamwriter != null)
                {
                    ms_streamwriter.Dispose();
                    ms_streamwriter = null;
                }
            }
        }

        public static bool IsDebug()
        {
            return ms_iLogLevel > 0;
        }

        public static void UpdateDebugSettings(int a_iLogLevel)
        {
            ms_iLogLevel = a_iLogLevel;
        }

        public static void Flush()
        {
            lock (ms_objectLock)
            {
                if (ms_streamwriter != null)
                {
                    ms_streamwriter.Flush();
                }
            }
        }

        public static void WriteMessage(string a_strMessage) { Write("", a_strMessage, false); }
        public static void WriteMessage(string a_strMessage, int a_iLevel)
        {
            if (a_iLevel <= Math.Max(1, ms_iLogLevel)) Write("", a_strMessage, false);
        }
        public static void WriteMessage(string a_strMessage, Enum a_enumCategory) { Write(Tag(a_enumCategory), a_strMessage, false); }

        public static void WriteDebugMessage(string a_strMessage) { WriteDebugMessage(a_strMessage, 0); }
        public static void WriteDebugMessage(string a_strMessage, int a_iLevel)
        {
            if (IsDebug() && (a_iLevel <= ms_iLogLevel)) Write("DEBUG ", a_strMessage, false);
        }
        public static void WriteDebugMessage(string a_strMessage, Enum a_enumCategory)
        {
            if (IsDebug()) Write("DEBUG " + Tag(a_enumCategory), a_strMessage, false);
        }

        public static void WriteDebugMessageAlways(string a_strMessage) { WriteDebugMessageAlways(a_strMessage, 0, false); }
        public static void WriteDebugMessageAlways(string a_strMessage, int a_iLevel, bool a_blCaller = false)
        {
            Write("DEBUG ", a_strMessage, a_blCaller);
        }

        /// <summary>
        /// Masks IPv4 addresses and host names in a text that goes to the log.
        /// </summary>
        public static string OsStrRedactIpDns(string a_strText)
        {
            if (String.IsNullOrEmpty(a_strText))
            {
                return a_strText;
            }
            string strText = Regex.Replace(a_strText, @"\b\d{1,3}(\.\d{1,3}){3}\b", "x.x.x.x");
            return Regex.Replace(strText, @"\b([A-Za-z0-9-]+\.)+[A-Za-z]{2,}\b", "***");
        }

        private static string Tag(Enum a_enumCategory)
        {
            return a_enumCategory.ToString().ToUpperInvariant() + " ";
        }

        private static void Write(string a_strTag, string a_strMessage, bool a_blCaller)
        {
            string strLine = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture) + " " + ms_strEntity + " " + a_strTag;
            if (a_blCaller)
            {
                StackFrame stackframe = new StackFrame(3, true);
                if (stackframe.GetMethod() != null)
                {
                    strLine += stackframe.GetMethod().DeclaringType + "." + stackframe.GetMethod().Name + ": ";
                }
            }
            strLine += a_strMessage;
            lock (ms_objectLock)
            {
                if (ms_streamwriter != null)
                {
                    try
                    {
                        // another process may have written to the file since: write at its end as it is now
                        ms_streamwriter.BaseStream.Seek(0, SeekOrigin.End);
                        ms_streamwriter.WriteLine(strLine);
                    }
                    catch (Exception)
                    {
                        // a log that can't be written is no reason to stop the program
                    }
                }
            }
        }

        /// <summary>
        /// The console of the console modes: while started, its messages are shown there as well as logged.
        /// </summary>
        public static class Console
        {
            private static bool ms_blStarted;

            public static void Start() { ms_blStarted = true; }
            public static void Stop() { ms_blStarted = false; }

            public static ConsoleKeyInfo GetKey(bool a_blIntercept)
            {
                return System.Console.ReadKey(a_blIntercept);
            }

            public static void WriteMessage(string a_strMessage, bool a_blLogOnly = false)
            {
                Show(a_strMessage, a_blLogOnly, () => OsLog.WriteMessage(a_strMessage));
            }

            public static void WriteDebugMessage(string a_strMessage, bool a_blLogOnly)
            {
                Show(IsDebug() ? a_strMessage : null, a_blLogOnly, () => OsLog.WriteDebugMessage(a_strMessage));
            }

            public static void WriteDebugMessageAlways(string a_strMessage, bool a_blLogOnly)
            {
                Show(a_strMessage, a_blLogOnly, () => OsLog.WriteDebugMessageAlways(a_strMessage));
            }

            private static void Show(string a_strMessage, bool a_blLogOnly, Action a_actionLog)
            {
                a_actionLog();
                if (ms_blStarted && !a_blLogOnly && (a_strMessage != null))
                {
                    System.Console.WriteLine(a_strMessage.TrimEnd('\r', '\n'));
                }
            }
        }
    }
}
