using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text;
using System.Xml;
using Velneto.LorsaTix.OS.Logging;

namespace Velneto.LorsaTix.OS.Xml
{
    /// <summary>
    /// The XML task that every part exchanges with the scanner driver:
    ///   &lt;task bytes='00000000000000000123' taskid='5' replyid='0' status='success'&gt;&lt;command&gt;...&lt;/command&gt;&lt;/task&gt;
    /// bytes holds the UTF-8 length of the whole text in a fixed field of 20 digits, so a reader
    /// can frame tasks on a stream; the commands are the direct children of the root.
    /// </summary>
    [ComVisible(true)]
    public class OsXmlTask
    {
        public const long INVALID_TASK_ID = 0;
        private const string TASK_TAG = "task";

        public enum Status
        {
            Success,
            Fail,
            Busy,
            NoImageReady,
            BadValue,
            NotConfigured,
            NotOwner,
            Uninstall,
            Cancel
        }

        public long TaskId { get; set; }
        public long ReplyId { get; set; }
        public Status ReplyStatus { get; set; }
        public List<Argument> Commands { get; private set; }

        public OsXmlTask()
        {
            TaskId = INVALID_TASK_ID;
            ReplyId = INVALID_TASK_ID;
            ReplyStatus = Status.Success;
            Commands = new List<Argument>();
        }

        public OsXmlTask(Argument a_argument) : this()
        {
            if (a_argument != null)
            {
                Commands.Add(a_argument);
            }
        }

        public OsXmlTask(long a_lTaskId, Command a_command) : this(a_command)
        {
            TaskId = a_lTaskId;
        }

        public Argument FindCommand(string a_strName)
        {
            return Commands.Find(a => a.Name == a_strName);
        }

        /// <summary>
        /// The task as text; a_strTag names the root element (task when null).
        /// </summary>
        public string ToXml(string a_strTag = null)
        {
            string strTag = String.IsNullOrEmpty(a_strTag) ? TASK_TAG : a_strTag;
            StringBuilder sb = new StringBuilder();
            foreach (Argument argument in Commands)
            {
                argument.Write(sb);
            }
            string strHead = "<" + strTag + " bytes='";
            string strTail = "' taskid='" + TaskId.ToString(CultureInfo.InvariantCulture) +
                "' replyid='" + ReplyId.ToString(CultureInfo.InvariantCulture) +
                "' status='" + ReplyStatus.ToString().ToLowerInvariant() + "'>" + sb + "</" + strTag + ">";
            int iBytes = Encoding.UTF8.GetByteCount(strHead + strTail) + 20;
            return strHead + iBytes.ToString("D20", CultureInfo.InvariantCulture) + strTail;
        }

        public bool FromXml(string a_strXml)
        {
            Commands = new List<Argument>();
            if (String.IsNullOrEmpty(a_strXml))
            {
                return false;
            }
            XmlDocument xmldocument = new XmlDocument();
            try
            {
                xmldocument.LoadXml(a_strXml.TrimEnd('\0'));
            }
            catch (XmlException exception)
            {
                OsLog.WriteMessage("bad task xml: " + exception.Message);
                return false;
            }
            XmlElement xmlelementRoot = xmldocument.DocumentElement;
            long lValue;
            TaskId = Int64.TryParse(xmlelementRoot.GetAttribute("taskid"), out lValue) ? lValue : INVALID_TASK_ID;
            ReplyId = Int64.TryParse(xmlelementRoot.GetAttribute("replyid"), out lValue) ? lValue : INVALID_TASK_ID;
            Status status;
            ReplyStatus = Enum.TryParse(xmlelementRoot.GetAttribute("status"), true, out status) ? status : Status.Success;
            foreach (XmlNode xmlnode in xmlelementRoot.ChildNodes)
            {
                if (xmlnode is XmlElement)
                {
                    Commands.Add(Argument.FromElement((XmlElement)xmlnode));
                }
            }
            return true;
        }

        /// <summary>
        /// A command is the argument that names what the task asks for.
        /// </summary>
        public class Command : Argument
        {
            public Command(string a_strName) : base(a_strName, "", false, new List<Argument>()) { }
            public Command(string a_strName, Argument a_argument) : base(a_strName, a_argument) { }
        }

        /// <summary>
        /// An element: a name, a text value (null when missing), the CDATA flag and the children.
        /// </summary>
        public class Argument
        {
            public string Name { get; private set; }
            public string Value { get; private set; }
            public bool CData { get; private set; }
            public List<Argument> Arguments { get; private set; }
            private string m_strXmlText;

            public Argument(string a_strName, string a_strValue) : this(a_strName, a_strValue, false, null) { }
            public Argument(string a_strName, string a_strValue, bool a_blCData) : this(a_strName, a_strValue, a_blCData, null) { }
            public Argument(string a_strName, List<Argument> a_listargument) : this(a_strName, "", false, a_listargument) { }
            public Argument(string a_strName, Argument a_argument) : this(a_strName, "", false, new List<Argument>())
            {
                if (a_argument != null)
                {
                    Arguments.Add(a_argument);
                }
            }
            public Argument(string a_strName, string a_strValue, bool a_blCData, List<Argument> a_listargument)
            {
                Name = a_strName;
                Value = a_strValue;
                CData = a_blCData;
                Arguments = a_listargument ?? new List<Argument>();
            }

            /// <summary>
            /// The XML of this element, as read or as it would be written.
            /// </summary>
            public string XmlText
            {
                get
                {
                    if (m_strXmlText != null)
                    {
                        return m_strXmlText;
                    }
                    StringBuilder sb = new StringBuilder();
                    Write(sb);
                    return sb.ToString();
                }
            }

            public Argument FindArgument(string a_strName)
            {
                return Arguments.Find(a => a.Name == a_strName);
            }

            public int FromInt(int a_iDefault)
            {
                int iValue;
                return Int32.TryParse(Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out iValue) ? iValue : a_iDefault;
            }

            public long FromLong(long a_lDefault)
            {
                long lValue;
                return Int64.TryParse(Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out lValue) ? lValue : a_lDefault;
            }

            public bool FromTrueFalse(bool a_blDefault = false)
            {
                if (Value == "true") return true;
                if (Value == "false") return false;
                return a_blDefault;
            }

            public bool FromOnOff(bool a_blDefault)
            {
                if (Value == "on") return true;
                if (Value == "off") return false;
                return a_blDefault;
            }

            /// <summary>
            /// A resolution as the driver reports it, a number with an optional dpi suffix.
            /// </summary>
            public int FromResolution(int a_iDefault)
            {
                if (Value == null)
                {
                    return a_iDefault;
                }
                int iValue;
                string strValue = Value.Trim().ToLowerInvariant().Replace("dpi", "").Trim();
                return Int32.TryParse(strValue, NumberStyles.Integer, CultureInfo.InvariantCulture, out iValue) ? iValue : a_iDefault;
            }

            public static string ToTrueFalse(bool a_bl)
            {
                return a_bl ? "true" : "false";
            }

            public static string ToOnOff(bool a_bl)
            {
                return a_bl ? "on" : "off";
            }

            public static Argument FromXml(string a_strXml)
            {
                try
                {
                    XmlDocument xmldocument = new XmlDocument();
                    xmldocument.LoadXml(a_strXml);
                    return FromElement(xmldocument.DocumentElement);
                }
                catch (Exception exception)
                {
                    OsLog.WriteMessage("bad argument xml: " + exception.Message);
                    return null;
                }
            }

            /// <summary>
            /// A datafile argument: the file holding data, its size and where the data starts.
            /// </summary>
            public static Argument CreateDataFile(string a_strName, string a_strFile, int a_iSize, int a_iOffset)
            {
                return new Argument(a_strName, new List<Argument>
                {
                    new Argument("filename", a_strFile, true),
                    new Argument("datasize", a_iSize.ToString(CultureInfo.InvariantCulture)),
                    new Argument("dataoffset", a_iOffset.ToString(CultureInfo.InvariantCulture))
                });
            }

            /// <summary>
            /// A callback that a native library calls: the function's address and the user
            /// argument it hands back, as decimal numbers.
            /// </summary>
            public static Argument CreateCallback(string a_strArgumentName, string a_strCallbackName, IntPtr a_intptrFunction, IntPtr a_intptrUser, bool a_blMonitorButtonEvents)
            {
                return new Argument(a_strArgumentName, new List<Argument>
                {
                    new Argument(a_strCallbackName, new List<Argument>
                    {
                        new Argument("function", a_intptrFunction.ToInt64().ToString(CultureInfo.InvariantCulture)),
                        new Argument("userargument", a_intptrUser.ToInt64().ToString(CultureInfo.InvariantCulture))
                    }),
                    new Argument("monitorbuttonevents", ToTrueFalse(a_blMonitorButtonEvents))
                });
            }

            internal static Argument FromElement(XmlElement a_xmlelement)
            {
                List<Argument> listargument = new List<Argument>();
                StringBuilder sbValue = new StringBuilder();
                bool blCData = false;
                foreach (XmlNode xmlnode in a_xmlelement.ChildNodes)
                {
                    if (xmlnode is XmlElement)
                    {
                        listargument.Add(FromElement((XmlElement)xmlnode));
                    }
                    else if (xmlnode is XmlCharacterData && !(xmlnode is XmlComment))
                    {
                        blCData |= xmlnode is XmlCDataSection;
                        sbValue.Append(xmlnode.Value);
                    }
                }
                Argument argument = new Argument(a_xmlelement.Name, sbValue.ToString(), blCData, listargument);
                argument.m_strXmlText = a_xmlelement.OuterXml;
                return argument;
            }

            internal void Write(StringBuilder a_sb)
            {
                a_sb.Append('<').Append(Name).Append('>');
                if (!String.IsNullOrEmpty(Value))
                {
                    if (CData)
                    {
                        a_sb.Append("<![CDATA[").Append(Value.Replace("]]>", "]]]]><![CDATA[>")).Append("]]>");
                    }
                    else
                    {
                        a_sb.Append(System.Security.SecurityElement.Escape(Value));
                    }
                }
                foreach (Argument argument in Arguments)
                {
                    argument.Write(a_sb);
                }
                a_sb.Append("</").Append(Name).Append('>');
            }
        }
    }
}
