/*
 * Reads the type, total size and file name of a log report from named task arguments into
 * properties that COM callers can read. Parse sets empty-string and zero defaults, then each known
 * name overwrites its property in argument order.
 */
using System;
using System.Collections.Generic;
using Velneto.LorsaTix.OS.Xml;
using Velneto.LorsaTix.OS.Logging;
using System.Runtime.InteropServices;



namespace Velneto.LorsaTix.UI.XmlTaskInterface
{
    [ComVisible(true)]
    public class ReportLogArgs
    {
        private string m_strLogType;
        private int m_iTotalBytes;
        private string m_strLogFilename;





        public ReportLogArgs(List<OsXmlTask.Argument> a_listArgs)
        {
            Parse(a_listArgs);
            return;
        }


        public string LogType
        {
            get
            {
                return m_strLogType;
            }
            set
            {
                m_strLogType = value;
                return;
            }
        }


        /// <summary>
        /// This holds a 32-bit signed value, so a size above Int32.MaxValue cannot be represented.
        /// </summary>
        public int TotalBytes
        {
            get
            {
                return m_iTotalBytes;
            }
            set
            {
                m_iTotalBytes = value;
                return;
            }
        }


        public string LogFilename
        {
            get
            {
                return m_strLogFilename;
            }
            set
            {
                m_strLogFilename = value;
                return;
            }
        }




        private void Parse(List<OsXmlTask.Argument> a_listArgs)
        {
            string strName;
            string strValue;

            // The strings default to empty rather than null, so callers get "" for any name that
            // is absent.
            LogType = "";
            TotalBytes = 0;
            LogFilename = "";

            if (a_listArgs == null)
            {
                OsLog.WriteMessage("Null argument: a_listArgs");
                return;
            }

            foreach (OsXmlTask.Argument argument in a_listArgs)
            {
                if (argument.Value == null)
                {
                    OsLog.WriteMessage("Missing argument value: " + (argument.Name == null ? "null" : argument.Name));
                    // A valueless entry is skipped and leaves an earlier value of the same name in
                    // place.
                    continue;
                }
                strName = argument.Name;
                strValue = argument.Value;

                switch (strName)
                {
                    case "logtype":
                        LogType = strValue;
                        break;

                    case "totalbytes":
                        // Int32.Parse is called directly. Non-numeric text throws FormatException
                        // and a value outside the int range throws OverflowException, and both
                        // leave the constructor. Leading or trailing white space and a sign are
                        // accepted under the default number style.
                        TotalBytes = Int32.Parse(strValue);
                        break;

                    case "logfilename":
                        LogFilename = strValue;
                        break;

                    default:
                        OsLog.WriteDebugMessage("Unexpected argument: " + (argument.Name == null ? "null" : argument.Name));
                        break;
                }
            }
            return;
        }

    }
}
