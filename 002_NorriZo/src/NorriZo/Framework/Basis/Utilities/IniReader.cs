using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace NorriZo.Framework.Basis.Utilities
{
    /// <summary>
    /// Reads and writes INI files ([Section] headers, key=value lines). Section and key names are
    /// compared without case. A missing file, section or key reads as an empty string.
    /// </summary>
    public class IniReader
    {
        private readonly string filename;

        public IniReader(string file)
        {
            filename = file;
        }

        /// <summary>
        /// The section that ReadString(key) and Write(key, value) use.
        /// </summary>
        public string Section { get; set; }

        public string Filename
        {
            get { return filename; }
        }

        public string ReadString(string key)
        {
            return ReadString(Section, key);
        }

        public string ReadString(string section, string key)
        {
            if (!File.Exists(filename))
                return "";

            string current = null;
            foreach (string raw in File.ReadAllLines(filename, Encoding.Default))
            {
                string line = raw.Trim();
                if (line.StartsWith("[") && line.EndsWith("]"))
                    current = line.Substring(1, line.Length - 2).Trim();
                else if (Same(current, section) && line.IndexOf('=') > 0 && Same(line.Substring(0, line.IndexOf('=')).Trim(), key))
                    return line.Substring(line.IndexOf('=') + 1).Trim();
            }
            return "";
        }

        /// <summary>
        /// 1, true, yes and on (any case) read as true; everything else, a missing key too, as false.
        /// </summary>
        public bool ReadBoolean(string section, string key)
        {
            string value = ReadString(section, key).ToLowerInvariant();
            return value == "1" || value == "true" || value == "yes" || value == "on";
        }

        /// <summary>
        /// Writes the key into Section, replacing its value where it stands; the file and the
        /// section are created where missing.
        /// </summary>
        public void Write(string key, string value)
        {
            List<string> lines = File.Exists(filename) ? new List<string>(File.ReadAllLines(filename, Encoding.Default)) : new List<string>();
            string current = null;
            int sectionEnd = -1;
            for (int i = 0; i < lines.Count; i++)
            {
                string line = lines[i].Trim();
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    current = line.Substring(1, line.Length - 2).Trim();
                    continue;
                }
                if (!Same(current, Section))
                    continue;
                if (line.Length > 0)
                    sectionEnd = i;
                if (line.IndexOf('=') > 0 && Same(line.Substring(0, line.IndexOf('=')).Trim(), key))
                {
                    lines[i] = key + "=" + value;
                    File.WriteAllLines(filename, lines, Encoding.Default);
                    return;
                }
            }

            if (sectionEnd < 0)
            {
                sectionEnd = lines.FindIndex(l => l.Trim().StartsWith("[") && Same(l.Trim().Trim('[', ']').Trim(), Section));
                if (sectionEnd < 0)
                {
                    lines.Add("[" + Section + "]");
                    sectionEnd = lines.Count - 1;
                }
            }
            lines.Insert(sectionEnd + 1, key + "=" + value);
            File.WriteAllLines(filename, lines, Encoding.Default);
        }

        private static bool Same(string a, string b)
        {
            return a != null && b != null && string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
        }
    }
}
