// Stand-in for the scanner's driver installer (the Windows "drivers\setup.exe" of the setup media)
// that the setup wizard runs silently: setup.exe [<setup.exe>] /S /M="<variables file>".
// The variables file names the setup ini (SETUPINIPATH=); its [SILENT] section names the status
// file (REPORTSTATUS=) and the codes to skip (ERRORSTOSKIP=), its [Install] section the items to
// install (TWAIN=1, USERGUIDE=2, ..., 0 = no). Each chosen item is the folder of that name beside
// this program; its files are copied to <Windows>\twain_32\<MFGDIR>\<MODELDIR>\<item>, which
// install\install.log lists; with a driver (TWAIN, ISIS or WIA) the scanner's native driver library
// (the lib folder beside this program) goes to <System>\<MFGDIR>\<MODELDIR>\lib. Progress goes to
// the status file (ITEM/NUMITEMS/ID/TEXT), the result to the [SILENT] keys ERRORCODE/ERROR1/ERROR2/
// REBOOT of the setup ini: 2 when the same or a newer version is installed (setup.ini [Setup]
// VERSION= beside this program against install\version.txt), 14 when a chosen item is missing from
// the media, 17 when a file it would copy over is held open by a running program (ERROR1 the file,
// ERROR2 the program; with 17 in ERRORSTOSKIP that file is left as it is and the rest goes on).
// Off Windows the PC's folders lie under $LORSATIX_ROOT (default ~/.local/share/lorsatix), as in the
// wizard's OS layer.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

static class Setup
{
    static Dictionary<string, Dictionary<string, string>> ReadIni(string path)
    {
        var ini = new Dictionary<string, Dictionary<string, string>>(StringComparer.OrdinalIgnoreCase);
        var section = "";
        ini[section] = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        foreach (var raw in File.ReadAllLines(path))
        {
            var line = raw.Trim();
            if (line.StartsWith("[") && line.EndsWith("]"))
            {
                section = line.Substring(1, line.Length - 2);
                if (!ini.ContainsKey(section)) ini[section] = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            }
            else if (line.Contains("="))
            {
                var kv = line.Split(new[] { '=' }, 2);
                ini[section][kv[0].Trim()] = kv[1].Trim();
            }
        }
        return ini;
    }

    static string Get(Dictionary<string, Dictionary<string, string>> ini, string section, string key, string def = "")
    {
        Dictionary<string, string> s; string v;
        return ini.TryGetValue(section, out s) && s.TryGetValue(key, out v) ? v : def;
    }

    static string PcRoot()
    {
        if (Environment.OSVersion.Platform == PlatformID.Win32NT) return Path.GetDirectoryName(Environment.SystemDirectory);
        var root = Environment.GetEnvironmentVariable("LORSATIX_ROOT");
        return string.IsNullOrEmpty(root) ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "lorsatix") : root;
    }

    [DllImport("libc")]
    static extern int readlink(string path, byte[] buffer, int size);

    // the program that holds the file open (off Windows: a /proc/<pid>/fd link to it), else null
    static string Holder(string file)
    {
        if (!File.Exists(file)) return null;
        if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            try { using (File.Open(file, FileMode.Open, FileAccess.ReadWrite, FileShare.None)) return null; } catch (IOException) { return ""; }
        var buffer = new byte[4096];
        foreach (var pid in Directory.GetDirectories("/proc").Where(d => Path.GetFileName(d).All(char.IsDigit)))
            try
            {
                if (Directory.GetFileSystemEntries(pid + "/fd").Any(fd => { int n = readlink(fd, buffer, buffer.Length); return n > 0 && Encoding.UTF8.GetString(buffer, 0, n) == Path.GetFullPath(file); }))
                    return File.ReadAllText(pid + "/comm").Trim();
            }
            catch (Exception) { }  // a process of another user, or one that has ended
        return null;
    }

    // copies the file into the folder unless a program holds the copy there open: then 17 is the
    // result (false), or with 17 to skip the copy is left as it is
    static bool Copy(string file, string to, List<string> log, string[] skip, string iniFile)
    {
        var target = Path.Combine(to, Path.GetFileName(file));
        var holder = Holder(target);
        if (holder != null && !skip.Contains("17")) Result(iniFile, "17", target, holder, false);
        if (holder != null) return skip.Contains("17");
        File.Copy(file, target, true);
        log.Add("File Copy: " + target);
        return true;
    }

    static void Status(string file, int item, int count, string id, string text)
    {
        if (string.IsNullOrEmpty(file)) return;
        // written whole under another name and then moved in, so that a reader never sees half of it
        File.WriteAllText(file + ".new", "[STATUS]\r\nITEM=" + item + "\r\nNUMITEMS=" + count + "\r\nID=" + id + "\r\nTEXT=" + text + "\r\n");
        File.Delete(file);
        File.Move(file + ".new", file);
    }

    static void Result(string iniFile, string code, string error1, string error2, bool reboot)
    {
        var lines = File.ReadAllLines(iniFile).ToList();
        int at = lines.FindIndex(l => l.Trim().Equals("[SILENT]", StringComparison.OrdinalIgnoreCase));
        if (at < 0) { lines.Insert(0, "[SILENT]"); at = 0; }
        lines.RemoveAll(l => Regex.IsMatch(l, @"^\s*(ERRORCODE|ERROR1|ERROR2|REBOOT)\s*=", RegexOptions.IgnoreCase));
        lines.InsertRange(at + 1, new[] { "ERRORCODE=" + code, "ERROR1=" + error1, "ERROR2=" + error2, "REBOOT=" + (reboot ? "1" : "0") });
        File.WriteAllLines(iniFile, lines);
    }

    static int Main(string[] args)
    {
        var m = args.Select(a => Regex.Match(a, "^/M=\"?(.*?)\"?$", RegexOptions.IgnoreCase)).FirstOrDefault(x => x.Success);
        if (m == null || !args.Any(a => a.Equals("/S", StringComparison.OrdinalIgnoreCase)))
        {
            Console.Error.WriteLine("usage: setup.exe /S /M=\"<variables file>\"");
            return 1;
        }
        var here = AppDomain.CurrentDomain.BaseDirectory;
        var iniFile = Get(ReadIni(m.Groups[1].Value), "", "SETUPINIPATH");
        var ini = ReadIni(iniFile);
        var own = File.Exists(Path.Combine(here, "setup.ini")) ? ReadIni(Path.Combine(here, "setup.ini")) : ReadIni("/dev/null");
        var statusFile = Get(ini, "SILENT", "REPORTSTATUS");
        var skip = Get(ini, "SILENT", "ERRORSTOSKIP").Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        var version = Get(own, "Setup", "VERSION", "1.0.0.0");
        var dest = Path.Combine(PcRoot(), "twain_32", Get(own, "Setup", "MFGDIR", "mfg"), Get(own, "Setup", "MODELDIR", "model"));
        var installDir = Path.Combine(dest, "install");
        var items = ini.ContainsKey("Install") ? ini["Install"].Where(kv => kv.Value != "0" && kv.Value != "").Select(kv => kv.Key).ToList() : new List<string>();

        // the same or a newer version already on the PC
        var versionFile = Path.Combine(installDir, "version.txt");
        if (File.Exists(versionFile) && !skip.Contains("2"))
        {
            var installed = File.ReadAllText(versionFile).Trim();
            Version a, b;
            if (Version.TryParse(installed, out a) && Version.TryParse(version, out b) && a >= b)
            {
                Status(statusFile, items.Count, items.Count, "RUNSETUP", "checked the installed version");
                Result(iniFile, "2", installed, version, false);
                return 0;
            }
        }

        Directory.CreateDirectory(installDir);
        var log = new List<string> { "Made Dir: " + dest };
        for (int i = 0; i < items.Count; i++)
        {
            // guides come as 2, and report as the documentation
            var id = Get(ini, "Install", items[i]) == "2" ? "DOCUMENTATION" : items[i].ToUpperInvariant();
            Status(statusFile, i + 1, items.Count, id, "Installing " + items[i]);
            var from = Path.Combine(here, items[i].ToLowerInvariant());
            if (!Directory.Exists(from))
            {
                Result(iniFile, "14", items[i], from, false);
                return 0;
            }
            var to = Path.Combine(dest, items[i].ToLowerInvariant());
            Directory.CreateDirectory(to);
            foreach (var file in Directory.GetFiles(from))
            {
                if (!Copy(file, to, log, skip, iniFile)) return 0;
            }
            Thread.Sleep(300);
        }
        var lib = Path.Combine(here, "lib");
        if (Directory.Exists(lib) && items.Any(k => new[] { "TWAIN", "ISIS", "WIA" }.Contains(k.ToUpperInvariant())))
        {
            var system = Path.Combine(PcRoot(), Environment.OSVersion.Platform == PlatformID.Win32NT ? Path.GetFileName(Environment.SystemDirectory) : "System");
            var to = Path.Combine(system, Get(own, "Setup", "MFGDIR", "mfg"), Get(own, "Setup", "MODELDIR", "model"), "lib");
            Directory.CreateDirectory(to);
            foreach (var file in Directory.GetFiles(lib))
            {
                if (!Copy(file, to, log, skip, iniFile)) return 0;
            }
        }
        File.WriteAllText(versionFile, version);
        File.WriteAllLines(Path.Combine(installDir, "install.log"), log);
        Status(statusFile, items.Count, items.Count, "RUNSETUP", "done");
        Result(iniFile, "0", "", "", false);
        return 0;
    }
}
