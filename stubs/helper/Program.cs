/*
 * Stand-in for the PC-inspection helper (helper64.exe / helper.exe) that the setup ships beside its
 * wizard folder and that SetupHelper.Run starts as:  helper __DOIT__ <verb> "<helper xml>".
 *
 * The helper xml (written by SetupHelper) names the media root, the wizard's data XML, the PC's
 * folders (pcroot, programfiles, system) and the report file to write; checkinuse adds the paths to
 * check (path0, path1, ...), the wizard may add ovrzip64 (base64 path of an override zip).
 *
 * Verb "checkinuse": report section <inuse>: InUse<i> File/App/Pid/Title for every open file of a
 *   running process (Linux: /proc/<pid>/fd) that is one of the paths or lies under one of them.
 * Any other verb (the wizard's "inspect"): the media items the data XML lists in its drivers,
 *   documentation, applications, driverapps, drvlets and drvletinsts sections (attributes CdPath or
 *   Path relative to the media root, Install, Name, PcPath, PcFile with %ProgramFiles%, %System%,
 *   %PcRoot%) with the media path only when it is there on the media and IsOnPc when PcFile exists;
 *   <general> free space of the disk holding pcroot and the .NET 6 state (installed runtimes under
 *   <programfiles>/dotnet/shared/Microsoft.NETCore.App, an installer under <media>/dotnet); and
 *   <overrides> from override.ini in the media root or in the override zip.
 * Exit code 0 when the report was written, 2 on bad arguments, 1 on any other failure.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;

namespace Velneto.LorsaTix.Stubs.Helper
{
    public static class Program
    {
        [DllImport("libc", SetLastError = true)]
        private static extern int readlink(string path, byte[] buffer, int size);

        private static readonly string[] MediaSections = { "drivers", "documentation", "applications", "driverapps", "drvlets", "drvletinsts" };

        public static int Main(string[] args)
        {
            if (args.Length < 3 || args[0] != "__DOIT__")
            {
                Console.Error.WriteLine("usage: helper __DOIT__ <verb> <helper xml>");
                return 2;
            }
            try
            {
                XmlDocument input = new XmlDocument();
                input.XmlResolver = null;
                input.Load(args[2]);
                XmlElement root = input.DocumentElement;
                string report = Text(root, "report");
                if (string.IsNullOrEmpty(report))
                {
                    Console.Error.WriteLine("no report file named");
                    return 2;
                }
                XmlWriterSettings settings = new XmlWriterSettings { Indent = true, Encoding = new UTF8Encoding(false) };
                using (XmlWriter writer = XmlWriter.Create(report, settings))
                {
                    writer.WriteStartElement(Path.GetFileNameWithoutExtension(report));
                    if (args[1] == "checkinuse")
                    {
                        WriteInUse(writer, root);
                    }
                    else
                    {
                        WriteInspect(writer, root);
                    }
                    writer.WriteEndElement();
                }
                return 0;
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("helper failed: " + e.Message);
                return 1;
            }
        }

        private static string Text(XmlElement root, string name)
        {
            XmlNode node = root.SelectSingleNode(name);
            return (node == null) ? "" : node.InnerText.Trim();
        }

        private static string Native(string path)
        {
            return path.Replace('\\', Path.DirectorySeparatorChar).Replace('/', Path.DirectorySeparatorChar);
        }

        #region checkinuse
        private static void WriteInUse(XmlWriter writer, XmlElement root)
        {
            List<string> paths = new List<string>();
            for (int i = 0; root.SelectSingleNode("path" + i) != null; i++)
            {
                paths.Add(Path.GetFullPath(Native(Text(root, "path" + i))).TrimEnd(Path.DirectorySeparatorChar));
            }
            writer.WriteStartElement("inuse");
            int index = 0;
            int self = Process.GetCurrentProcess().Id;
            foreach (string dir in Directory.Exists("/proc") ? Directory.GetDirectories("/proc") : new string[0])
            {
                int pid;
                if (!int.TryParse(Path.GetFileName(dir), out pid) || pid == self)
                {
                    continue;
                }
                string[] fds;
                try { fds = Directory.GetFiles(Path.Combine(dir, "fd")); }
                catch { continue; }
                HashSet<string> seen = new HashSet<string>();
                foreach (string fd in fds)
                {
                    string file = ReadLink(fd);
                    if (file == null || !file.StartsWith("/") || !seen.Add(file))
                    {
                        continue;
                    }
                    if (!paths.Any(p => file == p || file.StartsWith(p + "/")))
                    {
                        continue;
                    }
                    string title = "";
                    try { title = File.ReadAllText(Path.Combine(dir, "comm")).Trim(); } catch { }
                    writer.WriteStartElement("InUse" + index++);
                    writer.WriteAttributeString("File", file);
                    writer.WriteAttributeString("App", ReadLink(Path.Combine(dir, "exe")) ?? "");
                    writer.WriteAttributeString("Pid", pid.ToString());
                    writer.WriteAttributeString("Title", title);
                    writer.WriteEndElement();
                }
            }
            writer.WriteEndElement();
        }

        private static string ReadLink(string path)
        {
            byte[] buffer = new byte[4096];
            int length = readlink(path, buffer, buffer.Length);
            return (length <= 0) ? null : Encoding.UTF8.GetString(buffer, 0, length);
        }
        #endregion

        #region inspect
        private static void WriteInspect(XmlWriter writer, XmlElement root)
        {
            string media = Native(Text(root, "root"));
            string wizardXml = Native(Text(root, "wizardxml"));
            Dictionary<string, string> folders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            {
                { "%ProgramFiles%", Native(Text(root, "programfiles")) },
                { "%System%", Native(Text(root, "system")) },
                { "%PcRoot%", Native(Text(root, "pcroot")) },
            };

            XmlDocument data = new XmlDocument();
            data.XmlResolver = null;
            if (File.Exists(wizardXml))
            {
                data.Load(wizardXml);
            }
            bool drvletOnMedia = false;
            foreach (string section in MediaSections)
            {
                writer.WriteStartElement(section);
                XmlNode node = (data.DocumentElement == null) ? null : data.DocumentElement.SelectSingleNode(section);
                if (node != null)
                {
                    foreach (XmlElement item in node.ChildNodes.OfType<XmlElement>())
                    {
                        string cdPath = item.HasAttribute("CdPath") ? item.GetAttribute("CdPath") : item.GetAttribute("Path");
                        string onMedia = string.IsNullOrEmpty(cdPath) ? "" : Path.Combine(media, Native(cdPath));
                        if (!File.Exists(onMedia) && !Directory.Exists(onMedia))
                        {
                            onMedia = "";
                        }
                        string pcPath = Expand(item.GetAttribute("PcPath"), folders);
                        string pcFile = Expand(item.GetAttribute("PcFile"), folders);
                        if (section == "drvlets" && onMedia != "")
                        {
                            drvletOnMedia = true;
                        }
                        writer.WriteStartElement(item.Name);
                        writer.WriteAttributeString(section == "drivers" || section == "documentation" || section == "applications" || section == "driverapps" ? "Path" : "CdPath", onMedia);
                        writer.WriteAttributeString("Install", item.HasAttribute("Install") ? item.GetAttribute("Install") : "0");
                        writer.WriteAttributeString("Name", item.GetAttribute("Name"));
                        writer.WriteAttributeString("PcFile", pcFile);
                        writer.WriteAttributeString("PcPath", pcPath);
                        writer.WriteAttributeString("IsOnPc", (pcFile != "" && File.Exists(pcFile)) ? "1" : "0");
                        writer.WriteEndElement();
                    }
                }
                writer.WriteEndElement();
            }

            writer.WriteStartElement("general");
            long free = FreeSpace(folders["%PcRoot%"]);
            Value(writer, "WinFreeSpaceBytes", free.ToString());
            Value(writer, "WinFreeSpaceGB", (free / (1L << 30)).ToString());
            Value(writer, "WinAtLeast1GB", free >= (1L << 30) ? "1" : "0");
            Value(writer, "WinAtLeast2GB", free >= (2L << 30) ? "1" : "0");
            Value(writer, "WinAtLeast10GB", free >= (10L << 30) ? "1" : "0");
            string installed = HighestVersion(Directory.Exists(Path.Combine(folders["%ProgramFiles%"], "dotnet/shared/Microsoft.NETCore.App"))
                ? Directory.GetDirectories(Path.Combine(folders["%ProgramFiles%"], "dotnet/shared/Microsoft.NETCore.App")).Select(Path.GetFileName) : new string[0]);
            Value(writer, "Net6Version", installed);
            if (drvletOnMedia && installed == "")
            {
                string onCd = HighestVersion(Directory.Exists(Path.Combine(media, "dotnet"))
                    ? Directory.GetFiles(Path.Combine(media, "dotnet")).Select(f => Regex.Match(Path.GetFileName(f), @"runtime-(\d+\.\d+\.\d+)").Groups[1].Value) : new string[0]);
                if (onCd != "")
                {
                    Value(writer, "Net6InstallFromCd", "1");
                    Value(writer, "Net6InstallFromCdVersion", onCd);
                }
                else
                {
                    Value(writer, "Net6NeededButMissing", "6.0");
                }
            }
            writer.WriteEndElement();

            writer.WriteStartElement("overrides");
            foreach (KeyValuePair<string, string> pair in Overrides(media, Text(root, "ovrzip64")))
            {
                writer.WriteElementString(pair.Key, pair.Value);
            }
            writer.WriteEndElement();
        }

        private static void Value(XmlWriter writer, string name, string value)
        {
            writer.WriteStartElement(name);
            writer.WriteAttributeString("Value", value);
            writer.WriteEndElement();
        }

        private static string Expand(string path, Dictionary<string, string> folders)
        {
            if (string.IsNullOrEmpty(path))
            {
                return "";
            }
            foreach (KeyValuePair<string, string> pair in folders)
            {
                int at = path.IndexOf(pair.Key, StringComparison.OrdinalIgnoreCase);
                if (at >= 0)
                {
                    path = path.Substring(0, at) + pair.Value + path.Substring(at + pair.Key.Length);
                }
            }
            return Native(path);
        }

        /// <summary>
        /// The free bytes of the mounted disk whose mount point is the longest prefix of the folder.
        /// </summary>
        private static long FreeSpace(string folder)
        {
            string full = Path.GetFullPath(string.IsNullOrEmpty(folder) ? "/" : folder);
            DriveInfo best = null;
            foreach (DriveInfo drive in DriveInfo.GetDrives())
            {
                string mount = drive.RootDirectory.FullName;
                if ((full == mount.TrimEnd('/') || full.StartsWith(mount.EndsWith("/") ? mount : mount + "/")) && (best == null || mount.Length > best.RootDirectory.FullName.Length))
                {
                    try { long unused = drive.AvailableFreeSpace; best = drive; } catch { }
                }
            }
            return (best == null) ? 0 : best.AvailableFreeSpace;
        }

        /// <summary>
        /// The highest version of 6 or later among the names, "" when none.
        /// </summary>
        private static string HighestVersion(IEnumerable<string> names)
        {
            Version best = null;
            foreach (string name in names)
            {
                Version version;
                if (Version.TryParse(name, out version) && version.Major >= 6 && (best == null || version > best))
                {
                    best = version;
                }
            }
            return (best == null) ? "" : best.ToString();
        }

        private static Dictionary<string, string> Overrides(string media, string zip64)
        {
            Dictionary<string, string> values = new Dictionary<string, string>();
            List<string> lines = new List<string>();
            string ini = Path.Combine(media, "override.ini");
            if (File.Exists(ini))
            {
                lines.AddRange(File.ReadAllLines(ini));
            }
            if (!string.IsNullOrEmpty(zip64))
            {
                string zip = Native(Encoding.UTF8.GetString(Convert.FromBase64String(zip64)));
                using (ZipArchive archive = ZipFile.OpenRead(zip))
                {
                    ZipArchiveEntry entry = archive.GetEntry("override.ini");
                    if (entry != null)
                    {
                        using (StreamReader reader = new StreamReader(entry.Open()))
                        {
                            lines.AddRange(reader.ReadToEnd().Split('\n'));
                        }
                    }
                }
            }
            foreach (string line in lines)
            {
                int equals = line.IndexOf('=');
                string key = (equals > 0) ? line.Substring(0, equals).Trim().ToLowerInvariant() : "";
                if (key != "" && !line.TrimStart().StartsWith(";") && XmlConvert.EncodeLocalName(key) == key)
                {
                    values[key] = line.Substring(equals + 1).Trim();
                }
            }
            return values;
        }
        #endregion
    }
}
