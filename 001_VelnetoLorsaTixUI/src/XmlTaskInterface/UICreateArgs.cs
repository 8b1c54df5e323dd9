/*
 * Reads the name/value argument list used to create the UI into typed settings: mode, modal flag,
 * parent and application window handles, and a debug tab name. The constructor hands the list
 * straight to Parse, which first resets every property to its default and then applies each
 * recognised argument in list order. A repeated name therefore keeps its last value. Problems are
 * logged through OsLog and never thrown to the caller.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.InteropServices;

using OsLog = Velneto.LorsaTix.OS.Logging.OsLog;
using OsXmlTask = Velneto.LorsaTix.OS.Xml.OsXmlTask;

namespace Velneto.LorsaTix.UI.XmlTaskInterface
{
    [ComVisible(true)]
    public class UICreateArgs
    {
        //
        //  Constructor
        //
        public UICreateArgs(List<OsXmlTask.Argument> a_listArgs)
        {
            // A null list is logged as an error but still parsed, which leaves every property at
            // its default.
            if(a_listArgs == null)
            {
                OsLog.WriteMessage("Null argument: a_listArgs", OsLog.Priority.Error);
            }
            Parse(a_listArgs);
        }

        //
        //  C# accessors
        //
        private string m_strUiMode;
        private bool m_blModal;
        private string m_strDebugTab;
        private IntPtr m_intptrAppHandle = IntPtr.Zero;
        private IntPtr m_intptrParentHandle = IntPtr.Zero;
        public string UiMode
        {
            get { return m_strUiMode; }
            set { m_strUiMode = value; }
        }
        public bool Modal
        {
            get { return m_blModal; }
            set { m_blModal = value; }
        }
        public IntPtr ParentHandle
        {
            get { return m_intptrParentHandle; }
            set { m_intptrParentHandle = value; }
        }
        public IntPtr AppHandle
        {
            get { return m_intptrAppHandle; }
            set { m_intptrAppHandle = value; }
        }
        public string DebugTab
        {
            get { return m_strDebugTab; }
            set { m_strDebugTab = value; }
        }

        //
        //  C# trivial methods
        //
        private void Parse(List<OsXmlTask.Argument> a_listArgs)
        {

            // Defaults are set here so that all five properties hold known values, including
            // DebugTab "showall", even when the list is null or empty.
            UiMode = null;
            Modal = false;
            ParentHandle = IntPtr.Zero;
            AppHandle = IntPtr.Zero;
            DebugTab = "showall";

            if (a_listArgs != null)
            {
                foreach (OsXmlTask.Argument arg in a_listArgs)
                {
                    // An argument without a value is logged and skipped, so it never reaches the
                    // switch. This also means the "debugtab" case below only ever sees a non-null
                    // value.
                    if(arg.Value == null)
                    {
                        OsLog.WriteMessage("Missing argument value: " + ((arg.Name == null) ? "null" : arg.Name), OsLog.Priority.Error);
                        continue;
                    }
                    switch (arg.Name)
                    {
                        case "uimode":
                            UiMode = arg.Value;
                            break;
                        case "modal":
                            Modal = arg.FromTrueFalse();
                            break;
                        case "parenthandle":
                            try
                            {
                                // The value is read as bare hexadecimal digits, so "1A2B" becomes
                                // 6699. A "0x" prefix, an empty string, or any other exception
                                // from parsing or conversion drops to the catch and leaves the
                                // handle at zero.
                                ParentHandle = (IntPtr)(long)UInt64.Parse(arg.Value, NumberStyles.HexNumber);
                            }
                            catch
                            {
                                ParentHandle = IntPtr.Zero;
                            }
                            break;
                        case "apphandle":
                            try
                            {
                                AppHandle = (IntPtr)(long)UInt64.Parse(arg.Value, NumberStyles.HexNumber);
                            }
                            catch
                            {
                                AppHandle = IntPtr.Zero;
                            }
                            break;
                        case "debugtab":
                            // An empty string keeps the "showall" default instead of clearing the
                            // tab.
                            if (!String.IsNullOrEmpty(arg.Value))
                            {
                                DebugTab = arg.Value;
                            }
                            break;
                        default:
                            // Unknown names are reported through the debug logging call and are
                            // otherwise ignored.
                            OsLog.WriteDebugMessage("Unexpected argument: " + ((arg.Name == null) ? "null" : arg.Name), OsLog.Priority.Error);
                            break;
                    }
                }
            }
            return;
        }
    }
}
