/*
 * Extracts a single directory path from the named task arguments. Parse starts Directory at null
 * and sets it from each directory argument, so the last one wins and null means none arrived.
 */
using System;
using System.Collections.Generic;
using Velneto.LorsaTix.OS.Xml;
using Velneto.LorsaTix.OS.Logging;
using System.Runtime.InteropServices;



namespace Velneto.LorsaTix.UI.XmlTaskInterface
{
    [ComVisible(true)]
    public class ReportLogDirectoryArgs : Object
    {
        string m_strDirectory;


        public ReportLogDirectoryArgs(List<OsXmlTask.Argument> a_listArgs)
        {
            Parse(a_listArgs);
            return;
        }


        public string Directory
        {
            get
            {
                return m_strDirectory;
            }
            set
            {
                m_strDirectory = value;
                return;
            }
        }


        private void Parse(List<OsXmlTask.Argument> a_listArgs)
        {
            string strName;
            string strValue;

            Directory = null;

            if (a_listArgs == null)
            {
                OsLog.WriteMessage("Null argument: a_listArgs");
                return;
            }

            foreach (OsXmlTask.Argument argument in a_listArgs)
            {
                // A directory argument without a value is skipped, which leaves any earlier path
                // in place.
                if (argument.Value == null)
                {
                    OsLog.WriteMessage("Missing argument value: " + (argument.Name == null ? "null" : argument.Name));
                    continue;
                }
                strName = argument.Name;
                strValue = argument.Value;

                switch (strName)
                {
                    case "directory":
                        Directory = strValue;
                        break;

                    default:
                        // Any other name is only logged at debug level and does not affect
                        // Directory.
                        OsLog.WriteDebugMessage("Unexpected argument: " + (argument.Name == null ? "null" : argument.Name));
                        break;
                }
            }
            return;
        }

    }
}
