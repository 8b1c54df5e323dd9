/*
 * Copies version and support strings from a list of named arguments into nine string properties.
 * The constructor runs Parse once. Parse first sets every property to an empty string, then
 * assigns each recognised argument by its exact name, so a missing or null-valued argument leaves
 * "" rather than null. Two names are accepted and ignored, and any other name only produces a
 * debug log entry.
 */
using System.Collections.Generic;
using Velneto.LorsaTix.OS.Logging;
using static Velneto.LorsaTix.OS.Xml.OsXmlTask;

namespace Velneto.LorsaTix.UI.XmlTaskInterface
{
    [System.Runtime.InteropServices.ComVisible(true)]
    public class ReportAllVersionsArgs
    {
        /// <summary>
        /// These fields are written only through their properties; after construction each holds
        /// either an argument value or an empty string.
        /// </summary>
        private string m_strDriverVersion;
        private string m_strFirmwareVersionAdf;
        private string m_strFirmwareVersionFlatbed;
        private string m_strHippoVersionAdf;
        private string m_strHippoVersionFlatbed;
        private string m_strAllVersions;
        private string m_strCdTitle;
        private string m_strCdVersion;
        private string m_strUrlSupportModel;

        public ReportAllVersionsArgs(List<Argument> a_listArgs)
        {
            Parse(a_listArgs);
        }

        public string DriverVersion
        {
            get { return m_strDriverVersion; }
            set { m_strDriverVersion = value; }
        }

        public string FirmwareVersionAdf
        {
            get { return m_strFirmwareVersionAdf; }
            set { m_strFirmwareVersionAdf = value; }
        }

        public string FirmwareVersionFlatbed
        {
            get { return m_strFirmwareVersionFlatbed; }
            set { m_strFirmwareVersionFlatbed = value; }
        }

        public string HippoVersionAdf
        {
            get { return m_strHippoVersionAdf; }
            set { m_strHippoVersionAdf = value; }
        }

        public string HippoVersionFlatbed
        {
            get { return m_strHippoVersionFlatbed; }
            set { m_strHippoVersionFlatbed = value; }
        }

        public string AllVersions
        {
            get { return m_strAllVersions; }
            set { m_strAllVersions = value; }
        }

        public string CdTitle
        {
            get { return m_strCdTitle; }
            set { m_strCdTitle = value; }
        }

        public string CdVersion
        {
            get { return m_strCdVersion; }
            set { m_strCdVersion = value; }
        }

        public string UrlSupportModel
        {
            get { return m_strUrlSupportModel; }
            set { m_strUrlSupportModel = value; }
        }

        private void Parse(List<Argument> a_listArgs)
        {
            // The defaults are set before the null check, so a null list still yields empty
            // strings for all nine properties.
            DriverVersion = "";
            FirmwareVersionAdf = "";
            FirmwareVersionFlatbed = "";
            HippoVersionAdf = "";
            HippoVersionFlatbed = "";
            AllVersions = "";
            CdTitle = "";
            CdVersion = "";
            UrlSupportModel = "";

            // With a null list the method logs and returns, leaving every property at "".
            if (a_listArgs == null)
            {
                OsLog.WriteMessage("Null argument: a_listArgs");
                return;
            }

            foreach (Argument arg in a_listArgs)
            {
                // A null value is skipped, so the property keeps its default or an earlier value
                // given under the same name.
                if (arg.Value == null)
                {
                    OsLog.WriteMessage("Missing argument value: " + (arg.Name == null ? "null" : arg.Name));
                    continue;
                }

                // Names are matched case-sensitively, and when a name appears more than once the
                // last non-null value wins. A null Name matches no case and falls through to
                // default.
                switch (arg.Name)
                {
                    // These two names are recognised so they are not reported as unexpected, but
                    // their values are not stored anywhere.
                    case "drvassistui":
                        break;

                    case "driverlexexe":
                        break;
    
                    case "driver":
                        DriverVersion = arg.Value;
                        break;

                    case "firmwareadf":
                        FirmwareVersionAdf = arg.Value;
                        break;

                    case "firmwareflatbed":
                        FirmwareVersionFlatbed = arg.Value;
                        break;

                    case "hippoadf":
                        HippoVersionAdf = arg.Value;
                        break;

                    case "hippoflatbed":
                        HippoVersionFlatbed = arg.Value;
                        break;

                    case "allversions":
                        AllVersions = arg.Value;
                        break;

                    case "cdtitle":
                        CdTitle = arg.Value;
                        break;

                    case "cdversion":
                        CdVersion = arg.Value;
                        break;

                    case "urlsupportmodel":
                        UrlSupportModel = arg.Value;
                        break;


                    // Unknown names are logged at debug level only, and parsing continues with the
                    // next argument.
                    default:
                        OsLog.WriteDebugMessage("Unexpected argument: " + (arg.Name == null ? "null" : arg.Name));
                        break;
                }
            }
        }

    }

}
