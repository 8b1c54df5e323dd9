/*
 * Wraps a native shared library export that takes a null-terminated UTF-8 string and returns one,
 * so that callers can exchange XML task strings with it. Load must succeed before any SendTask
 * call: it loads the library through an OsFile, resolves the named export as a Cdecl delegate, and
 * optionally builds tag names that are used only for debug logging. The OsXmlTask overload of
 * SendTask serializes the task, passes it through the string overload, and parses the reply into a
 * new task object. SetEventCallback wraps a managed delegate in a StdCall callback and embeds its
 * function pointer in a task argument for the caller to send. Unload, which the finalizer also
 * runs, frees the library and clears the entry delegate.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Velneto.LorsaTix.OS.Lexicon
{
    /// <summary>
    /// This class provides a .NET interface to a lexicon shared library
    /// </summary>
    [ComVisible(true)]
    public class OsLexiconEntry
    {
        /// <summary>
        /// The native entry receives a pointer to a null-terminated UTF-8 request and returns a
        /// pointer to a null-terminated reply, or zero.
        /// </summary>
        [UnmanagedFunctionPointer (CallingConvention.Cdecl)]
        private delegate IntPtr LexiconEntry (IntPtr a_intptr);

        /// <summary>
        /// This is the signature the native side uses to call back into managed code, and it uses
        /// StdCall rather than the entry point's Cdecl.
        /// </summary>
        [UnmanagedFunctionPointer (CallingConvention.StdCall)]
        private delegate int LexiconCallbackDelegate (string xml, IntPtr userArg);

        public delegate int LexiconEventDelegate (string xml, int userArg);

        private LexiconEntry                m_lexiconentry;
        /// <summary>
        /// Unload sets this to null and Load recreates it, so one instance can be loaded again
        /// after unloading.
        /// </summary>
        private OsFile                      m_osfile = new OsFile ();
        private string                      m_strSendTag;
        private string                      m_strFromTag;
        private LexiconEventDelegate        m_lexiconeventdelegate;
        /// <summary>
        /// Keeping the callback in a field keeps the delegate reachable, because
        /// GetFunctionPointerForDelegate does not keep it alive for native code that holds the
        /// pointer.
        /// </summary>
        private LexiconCallbackDelegate     m_lexiconcallbackdelegate;

        public OsLexiconEntry () { }

        ~OsLexiconEntry ()
        {
            Unload ();
        }
        public bool Load (string a_strLibrary, string a_strEntry, string a_strFromTag = null, string a_strToTag = null)
        {
            Logging.OsLog.WriteDebugMessage ("Enter method: " + a_strLibrary + " " + a_strEntry + " " + a_strFromTag + " " + a_strToTag);
            if (m_osfile == null) {
                m_osfile = new OsFile ();
            }
            if (!m_osfile.SharedLibraryLoad (a_strLibrary, false)) {
                Logging.OsLog.WriteMessage ("unable to load library: " + a_strLibrary);
                return false;
            }
            IntPtr intptrEntry = m_osfile.SharedLibraryGetProc (a_strEntry);
            if (intptrEntry == IntPtr.Zero) {
                Logging.OsLog.WriteMessage ("unable to find entry point: " + a_strEntry);
                // This frees the library that was loaded above, so a failed Load leaves nothing
                // loaded.
                Unload ();
                return false;
            }
            m_lexiconentry = (LexiconEntry)Marshal.GetDelegateForFunctionPointer (intptrEntry, typeof (LexiconEntry));
            if (m_lexiconentry == null) {
                Logging.OsLog.WriteMessage ("unable to create delegate for entry point: " + a_strEntry);
                Unload ();
                return false;
            }
            // Both tags are needed: "app" and "lex" give the send tag "app2lex" and the reply tag
            // "lex2app"; otherwise both are cleared and tagged debug logging stops.
            if (!String.IsNullOrEmpty (a_strFromTag) && !String.IsNullOrEmpty (a_strToTag)) {
                m_strSendTag = a_strFromTag + "2" + a_strToTag;
                m_strFromTag = a_strToTag + "2" + a_strFromTag;
            }
            else {
                m_strSendTag = null;
                m_strFromTag = null;
            }
            Logging.OsLog.WriteDebugMessage ("Exit method");
            return true;
        }

        public void Unload ()
        {
            if (m_osfile != null) {
                m_osfile.SharedLibraryFree ();
                m_osfile = null;
            }
            m_lexiconentry = null;
        }
        public Xml.OsXmlTask SendTask (Xml.OsXmlTask a_task)
        {
            Xml.OsXmlTask ret = new Xml.OsXmlTask ();

            // These failure defaults are what every early return hands back.
            ret.ReplyId = Xml.OsXmlTask.INVALID_TASK_ID;
            ret.ReplyStatus = Xml.OsXmlTask.Status.Fail;

            if (a_task == null) {
                Logging.OsLog.WriteMessage ("task is null");
                return ret;
            }

            String strTask = a_task.ToXml (null);
            if (String.IsNullOrEmpty (strTask)) {
                Logging.OsLog.WriteMessage ("invalid task");
                return ret;
            }

            // From this point ReplyId echoes the request id, even when the reply is missing or
            // cannot be parsed.
            ret.ReplyId = a_task.TaskId;

            String strReply = SendTask (strTask);
            if (String.IsNullOrEmpty (strReply)) {
                Logging.OsLog.WriteMessage ("null reply for task:\r\n" + strTask);
                return ret;
            }

            // The result is returned whether or not parsing succeeds, so callers must check its
            // status and not just test it for null.
            if (!ret.FromXml (strReply)) {
                Logging.OsLog.WriteMessage ("invalid reply task:\r\n" + strReply + "\r\nfor task:\r\n" + strTask);
                return ret;
            }

            return ret;
        }

        public string SendTask (string a_strTask)
        {
            if (String.IsNullOrEmpty (a_strTask)) {
                Logging.OsLog.WriteMessage ("task is empty or null");
                // Every error in this overload returns an empty string, which cannot be told apart
                // from a genuinely empty reply.
                return "";
            }
            if (m_lexiconentry == null) {
                Logging.OsLog.WriteMessage ("no entry point loaded");
                return "";
            }

            if (m_strSendTag != null) {
                Logging.OsLog.WriteDebugMessage ("<" + m_strSendTag + ">" + a_strTask + "</" + m_strSendTag + ">");
            }

            // A terminating zero is appended because the native side reads a C string; for
            // example, "abc" becomes 4 bytes.
            byte[] rgbytesTask = Encoding.UTF8.GetBytes (a_strTask);
            Array.Resize (ref rgbytesTask, rgbytesTask.Length + 1);
            rgbytesTask [rgbytesTask.Length - 1] = 0;
            IntPtr intptrTask = Marshal.AllocHGlobal (rgbytesTask.Length);
            Marshal.Copy (rgbytesTask, 0, intptrTask, rgbytesTask.Length);
            IntPtr intptrRet;
            try
            {
                // The request buffer is freed right after the call on both paths, so the native
                // code must not keep the pointer.
                intptrRet = m_lexiconentry (intptrTask);
                Marshal.FreeHGlobal (intptrTask);
                intptrTask = IntPtr.Zero;
            }
            catch (Exception e)
            {
                Marshal.FreeHGlobal (intptrTask);
                intptrTask = IntPtr.Zero;
                Logging.OsLog.WriteMessage (e.Message);
                if (e.StackTrace != null) {
                    Logging.OsLog.WriteMessage ("Stack Trace: \r\n" + e.StackTrace);
                }
                if (e.InnerException != null) {
                    if (e.InnerException.Message != null) {
                        Logging.OsLog.WriteMessage ("Inner exception: \r\n" + e.InnerException.Message);
                    }
                    if (e.InnerException.StackTrace != null) {
                        Logging.OsLog.WriteMessage ("Inner stack trace: \r\n" + e.InnerException.StackTrace);
                    }
                }
                return "";
            }

            if (intptrRet == IntPtr.Zero) {
                Logging.OsLog.WriteMessage ("ERROR - null returned");
                return "";
            }

            // The reply length is found by counting bytes up to the zero terminator; "ok\0" gives
            // 2.
            int dwRetLen = 0;
            while (Marshal.ReadByte (intptrRet, dwRetLen) != 0) {
                dwRetLen++;
            }                
            string strRet;
            if (dwRetLen == 0) {
                strRet = "";
            }
            else {
                byte[] rgbytesRet = new byte[dwRetLen];
                Marshal.Copy (intptrRet, rgbytesRet, 0, dwRetLen);
                strRet = Encoding.UTF8.GetString (rgbytesRet);
            }

            // Both tags are set or cleared together in Load, so testing the send tag also guards
            // the reply tag.
            if (m_strSendTag != null) {
                Logging.OsLog.WriteDebugMessage ("<" + m_strFromTag + ">" + strRet + "</" + m_strFromTag + ">");
            }
            return strRet;
        }

        public Xml.OsXmlTask.Argument SetEventCallback (LexiconEventDelegate a_delegateCallback, bool a_blMonitorButtonEvents = false, string a_strArgumentName = "registercallback", string a_strCallbackName = "events" , int a_iUserArgument=0)
        {
            // Invalid arguments also clear any earlier registration, so later callbacks only log
            // "missing delegate".
            if ((a_delegateCallback == null) || String.IsNullOrEmpty (a_strArgumentName) || String.IsNullOrEmpty(a_strCallbackName)) {
                Logging.OsLog.WriteMessage ("invalid arguments");
                m_lexiconeventdelegate = null;
                m_lexiconcallbackdelegate = null;
                return null;
            }
            m_lexiconeventdelegate = a_delegateCallback;
            m_lexiconcallbackdelegate = new LexiconCallbackDelegate (LexiconCallbackMethod);
            IntPtr ptrFunction = Marshal.GetFunctionPointerForDelegate (m_lexiconcallbackdelegate);
            // The integer user argument travels as a pointer and is turned back into an int by
            // ToInt32 in LexiconCallbackMethod.
            Xml.OsXmlTask.Argument argCallback = Xml.OsXmlTask.Argument.CreateCallback (a_strArgumentName, a_strCallbackName, ptrFunction, new IntPtr (a_iUserArgument), a_blMonitorButtonEvents);
            return argCallback;
        }

        private int LexiconCallbackMethod (string xml, IntPtr userArg)
        {
            // This returns 0 to the native caller when no managed delegate is registered.
            if (m_lexiconeventdelegate == null) {
                Logging.OsLog.WriteMessage ("missing delegate");
                return 0;
            }
            int argUser = 0;
            argUser = userArg.ToInt32 ();
            return m_lexiconeventdelegate (xml, argUser);
        }
}
}
