/*
 * Gathers up to four directory paths, for profiles and for installed graphics, user graphics and
 * user stamps, from named task arguments. Parse clears all four to null, then assigns each one
 * from its exact argument name, and the last occurrence wins. Names it does not know are logged at
 * debug level and ignored. A null property therefore means that argument was absent or had no
 * value.
 */
using System.Collections.Generic;
using Velneto.LorsaTix.OS.Xml;
using Velneto.LorsaTix.OS.Logging;
using System.Runtime.InteropServices;



namespace Velneto.LorsaTix.UI.XmlTaskInterface
{
    [ComVisible(true)]
    public class ReportProfilesDirectoryArgs
    {
        /// <summary>
        /// Each field maps to exactly one argument name: directory, directoryinstalledgraphics,
        /// directoryusergraphics and directoryuserstamps.
        /// </summary>
        string m_strDirectory;
        string m_strDirectoryInstalledGraphics;
        string m_strDirectoryUserGraphics;
        string m_strDirectoryUserStamps;


        public ReportProfilesDirectoryArgs(List<OsXmlTask.Argument> a_listArgs)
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


        public string DirectoryInstalledGraphics
        {
            get
            {
                return m_strDirectoryInstalledGraphics;
            }
            set
            {
                m_strDirectoryInstalledGraphics = value;
                return;
            }
        }


        public string DirectoryUserGraphics
        {
            get
            {
                return m_strDirectoryUserGraphics;
            }
            set
            {
                m_strDirectoryUserGraphics = value;
                return;
            }
        }


        public string DirectoryUserStamps
        {
            get
            {
                return m_strDirectoryUserStamps;
            }
            set
            {
                m_strDirectoryUserStamps = value;
                return;
            }
        }


        private void Parse(List<OsXmlTask.Argument> a_listArgs)
        {
            string strName;
            string strValue;

            // The paths are reset before the null check, so a null list leaves every path null.
            Directory = null;
            DirectoryInstalledGraphics = null;
            DirectoryUserGraphics = null;
            DirectoryUserStamps = null;

            if (a_listArgs == null)
            {
                OsLog.WriteMessage("Null argument: a_listArgs");
                return;
            }

            foreach (OsXmlTask.Argument argument in a_listArgs)
            {
                // Valueless entries are skipped, so they cannot clear a path set by an earlier
                // entry.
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

                    case "directoryinstalledgraphics":
                        // The text is stored as given; no path is checked, combined or normalised
                        // here.
                        DirectoryInstalledGraphics = strValue;
                        break;

                    case "directoryusergraphics":
                        DirectoryUserGraphics = strValue;
                        break;

                    case "directoryuserstamps":
                        DirectoryUserStamps = strValue;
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
