/*
 * Reads the wizard's ini file (<root>\<name>.ini): key=value lines, optionally under [section]
 * headers, ';' or '#' comments. Keys are matched without regard to case, in any section; the first
 * one wins. A missing or unreadable file answers every key with its default.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using Velneto.LorsaTix.OS;
using Velneto.LorsaTix.OS.Logging;

namespace Velneto.LorsaTix.Wizard
{
    [ComVisible(true)]
    public class Ini
    {
        private Dictionary<string, string> _values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public Ini(string file)
        {
            if (string.IsNullOrEmpty(file) || !OsFile.Exists(file))
            {
                OsLog.WriteDebugMessage("no ini file: " + file);
                return;
            }
            try
            {
                foreach (string line in File.ReadAllLines(OsFile.PathSet(file)))
                {
                    string text = line.Trim();
                    int equals = text.IndexOf('=');
                    if (text.StartsWith(";") || text.StartsWith("#") || text.StartsWith("[") || equals <= 0)
                    {
                        continue;
                    }
                    string key = text.Substring(0, equals).Trim();
                    if (!_values.ContainsKey(key))
                    {
                        _values[key] = text.Substring(equals + 1).Trim();
                    }
                }
            }
            catch (Exception e)
            {
                OsLog.WriteMessage("unable to read ini file: " + file + " " + e.Message);
            }
        }

        public string GetString(string key, string defaultValue)
        {
            string value;
            return _values.TryGetValue(key, out value) ? value : defaultValue;
        }
    }
}
