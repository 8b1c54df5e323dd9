/*
 * Runs the PC-inspection helper that the setup ships beside the wizard folder (helper64.exe, else
 * helper.exe) and answers from its report.
 *
 * Run writes the helper's XML ($HELPERXML$ in the command) to the log folder:
 *   <helper><root>media root</root><wizardxml>data XML</wizardxml><media>1 when run from the
 *   media</media><pcroot>root of the PC's folders</pcroot><programfiles/><system/>
 *   <report>report file</report> + the caller's extra elements (path0.., ovrzip64, ...)</helper>
 * starts "helper __DOIT__ <verb> <xml>" (default verb: inspect), waits for it, and reads and keeps
 * the report it wrote: root <setuphelper>, one section per Section (lower case), in the layouts that
 * WizardXml.ReadSection reads: General = Value, InUse = InUse, Overrides = Normal, the rest
 * PathAndInstall.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;
using System.Threading;
using Velneto.LorsaTix.OS;
using Velneto.LorsaTix.OS.Logging;

namespace Velneto.LorsaTix.Wizard
{
    [ComVisible(true)]
    public class SetupHelper
    {
        public enum Section { Applications, Documentation, DriverApps, Drivers, DrvletInsts, Drvlets, General, InUse, Overrides }

        private const string HELPER32 = "helper.exe";
        private const string HELPER64 = "helper64.exe";
        private const string HELPERXML = "$HELPERXML$";

        private Dictionary<Section, List<List<string>>> _report = null;

        /// <summary>
        /// Runs the helper and waits for its report; null when it ran and reported, else the error.
        /// </summary>
        public WizardData.WizardError Run(bool notInstalledCopy = false, string command = null, List<string> extraXml = null)
        {
            _report = null;
            string mediaRoot = MediaRoot();
            string helper = null;
            if (!string.IsNullOrEmpty(mediaRoot))
            {
                helper = OsFile.PathAppend(mediaRoot, HELPER64);
                if (!OsFile.Exists(helper))
                {
                    helper = OsFile.PathAppend(mediaRoot, HELPER32);
                }
            }
            if (helper == null || !OsFile.Exists(helper))
            {
                OsLog.WriteMessage("no helper next to the wizard: " + mediaRoot);
                return new WizardData.WizardError(WizardData.WizardError.Codes.MissingFile, WizardData.GetStringApp("Error_InstallFile") ?? "{0}", HELPER32, "", "");
            }

            string xmlFile = OsCfg.GetLogFile("setuphelperargs.xml", true);
            string reportFile = OsCfg.GetLogFile("setuphelper.xml", true);
            StringBuilder xml = new StringBuilder();
            xml.Append("<helper>\r\n");
            xml.Append("  <root>" + SecurityElement.Escape(mediaRoot) + "</root>\r\n");
            xml.Append("  <wizardxml>" + SecurityElement.Escape(Helper.WizardXml ?? "") + "</wizardxml>\r\n");
            xml.Append("  <media>" + (notInstalledCopy ? "1" : "0") + "</media>\r\n");
            xml.Append("  <pcroot>" + SecurityElement.Escape(OsFile.PathSet(OsCfg.IsWindows() ? Path.GetPathRoot(Environment.SystemDirectory) : OsCfg.GetRoot())) + "</pcroot>\r\n");
            xml.Append("  <programfiles>" + SecurityElement.Escape(OsFile.GetPathProgramFiles()) + "</programfiles>\r\n");
            xml.Append("  <system>" + SecurityElement.Escape(OsCfg.GetSpecialFolder(Environment.SpecialFolder.System)) + "</system>\r\n");
            xml.Append("  <report>" + SecurityElement.Escape(reportFile) + "</report>\r\n");
            if (extraXml != null)
            {
                foreach (string item in extraXml)
                {
                    xml.Append("  " + item + "\r\n");
                }
            }
            xml.Append("</helper>\r\n");
            OsFile.Delete(reportFile);
            if (!OsFile.Write(xmlFile, xml.ToString()))
            {
                OsLog.WriteMessage("unable to write the helper xml: " + xmlFile);
                return new WizardData.WizardError(WizardData.WizardError.Codes.Unexpected, WizardData.GetStringApp("Error_InstallFile") ?? "{0}", xmlFile, "", "");
            }

            if (string.IsNullOrEmpty(command))
            {
                command = "__DOIT__ inspect \"" + HELPERXML + "\"";
            }
            command = command.Replace(HELPERXML, xmlFile);

            int exitCode;
            try
            {
                using (Process process = new Process())
                {
                    // Off Windows an .exe is started through mono, which runs the helper's assembly.
                    if (OsCfg.IsWindows())
                    {
                        process.StartInfo = new ProcessStartInfo(OsFile.PathSet(helper), command);
                    }
                    else
                    {
                        process.StartInfo = new ProcessStartInfo("mono", "\"" + OsFile.PathSet(helper) + "\" " + command);
                    }
                    process.StartInfo.UseShellExecute = false;
                    process.StartInfo.CreateNoWindow = true;
                    OsLog.WriteDebugMessage("run helper: " + process.StartInfo.FileName + " " + process.StartInfo.Arguments);
                    process.Start();
                    process.WaitForExit();
                    exitCode = process.ExitCode;
                }
            }
            catch (Exception e)
            {
                OsLog.WriteMessage("unable to run the helper: " + helper + " " + e.Message);
                return new WizardData.WizardError(WizardData.WizardError.Codes.Unexpected, WizardData.GetStringApp("Error_InstallFile") ?? "{0}", OsFile.PathSplit(helper), "", "");
            }

            if (exitCode != 0 || !OsFile.Exists(reportFile))
            {
                OsLog.WriteMessage("the helper failed: " + exitCode.ToString() + " " + reportFile);
                return new WizardData.WizardError(WizardData.WizardError.Codes.Unexpected, WizardData.GetStringApp("Error_InstallFile") ?? "{0}", OsFile.PathSplit(reportFile), "", "");
            }
            // The report is read now: the next run of any SetupHelper writes the same file over.
            _report = new Dictionary<Section, List<List<string>>>();
            foreach (Section section in Enum.GetValues(typeof(Section)))
            {
                _report[section] = WizardXml.ReadSection(reportFile, section.ToString().ToLowerInvariant(), SectionType(section), true);
            }
            return null;
        }

        /// <summary>
        /// An attribute of an item of the report (names without regard to case); an empty
        /// attribute asks for the item's text. Null when there is no such item or no report.
        /// </summary>
        public string GetItemValue(Section section, string item, string attribute)
        {
            WizardXml.WizardXmlType type = SectionType(section);
            List<string> info = FindReportItem(section, item);
            if (info == null)
            {
                return null;
            }
            if (string.IsNullOrEmpty(attribute))
            {
                return (type == WizardXml.WizardXmlType.Normal) ? WizardXml.GetSectionTagValue(type, info) : null;
            }
            return WizardXml.GetSectionAttribute(type, info, attribute);
        }

        /// <summary>
        /// The full path of an item of the report that is there on the media, else null.
        /// </summary>
        public string FindItem(Section section, string name)
        {
            bool recommended = false;
            return FindItem(section, name, ref recommended);
        }

        /// <summary>
        /// As FindItem; recommended tells whether the report marks the item for install.
        /// </summary>
        public string FindItem(Section section, string name, ref bool recommended)
        {
            recommended = false;
            string path = GetItemValue(section, name, "Path");
            if (string.IsNullOrEmpty(path))
            {
                OsLog.WriteDebugMessage("item not found: " + section.ToString() + " " + name);
                return null;
            }
            if (!Path.IsPathRooted(OsFile.PathSet(path)))
            {
                path = OsFile.PathAppend(MediaRoot(), path);
            }
            path = OsFile.PathSet(path);
            if (!File.Exists(path) && !Directory.Exists(path))
            {
                OsLog.WriteDebugMessage("item not on the media: " + path);
                return null;
            }
            recommended = GetItemValue(section, name, "Install") == "1";
            return path;
        }

        /// <summary>
        /// An image of the data folder, in the UI language's folder when there is one (zh-CN looks
        /// in zh-CHS, zh-TW in zh-CHT); null when missing, which unless quiet is also added to the
        /// wizard's missing-file errors.
        /// </summary>
        public string FindImage(string file, bool quiet)
        {
            string data = Helper.DataDirectory;
            string culture = Thread.CurrentThread.CurrentUICulture.Name;
            if (culture == "zh-CN") culture = "zh-CHS";
            if (culture == "zh-TW") culture = "zh-CHT";
            List<string> folders = new List<string>();
            if (!string.IsNullOrEmpty(culture))
            {
                folders.Add(OsFile.PathAppend(data, culture));
                folders.Add(OsFile.PathAppend(data, culture.Split('-')[0]));
            }
            folders.Add(data);
            foreach (string folder in folders)
            {
                string path = OsFile.PathAppend(folder, file);
                if (OsFile.Exists(path))
                {
                    return OsFile.PathSet(path);
                }
            }
            if (!quiet)
            {
                OsLog.WriteMessage("image not found: " + file);
                WizardXml.AddError(OsFile.PathAppend(data, file));
            }
            return null;
        }

        /// <summary>
        /// The media root: the folder that holds the wizard folder (and the helper).
        /// </summary>
        private static string MediaRoot()
        {
            if (string.IsNullOrEmpty(Helper.RootDirectory))
            {
                return "";
            }
            return OsFile.PathBase(OsFile.PathSet(Helper.RootDirectory));
        }

        private static WizardXml.WizardXmlType SectionType(Section section)
        {
            switch (section)
            {
                case Section.General: return WizardXml.WizardXmlType.Value;
                case Section.InUse: return WizardXml.WizardXmlType.InUse;
                case Section.Overrides: return WizardXml.WizardXmlType.Normal;
                default: return WizardXml.WizardXmlType.PathAndInstall;
            }
        }

        private List<string> FindReportItem(Section section, string item)
        {
            if (_report == null || string.IsNullOrEmpty(item))
            {
                return null;
            }
            string name = item.ToLowerInvariant();
            foreach (List<string> info in _report[section])
            {
                if (info[0] == name)
                {
                    return info;
                }
            }
            return null;
        }
    }
}
