// Stand-in for the case-file host's own store, shared by the stand-ins of its automation objects
// (Akte, Kanzlei, Foko): a plain folder named by the environment variable PHANTASY_STANDIN_DIR,
// the same folder the native stand-in (stubs/native) reads. Files used here: active.txt (the
// active matter's text), historie_LABEL.xml (a matter's history), dms.txt (docId=path),
// opened.txt and sdd.txt (what was opened and handed over), foko_LOCATION_NUMBER_SUB.csv.
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace Akte
{
    internal static class HostData
    {
        /// <summary>
        /// The full path of a file in the data folder, to write or open; throws when the folder is
        /// not set, as the automation objects can't be reached without their host.
        /// </summary>
        public static string PathOf(string file)
        {
            string dir = Environment.GetEnvironmentVariable("PHANTASY_STANDIN_DIR");
            if (string.IsNullOrEmpty(dir))
            {
                throw new InvalidOperationException("The case-file host is not available (PHANTASY_STANDIN_DIR is not set).");
            }
            return Path.Combine(dir, file);
        }

        /// <summary>
        /// The file's text; empty when it or the folder is missing (a host that holds nothing).
        /// </summary>
        public static string ReadText(string file)
        {
            string path = Found(file);
            return path != null ? File.ReadAllText(path).Trim() : "";
        }

        /// <summary>
        /// The value of key in a key=value file, or an empty string.
        /// </summary>
        public static string Value(string file, string key)
        {
            string path = Found(file);
            if (path == null)
            {
                return "";
            }
            string line = File.ReadAllLines(path).FirstOrDefault(l => l.StartsWith(key + "="));
            return line == null ? "" : line.Substring(key.Length + 1);
        }

        private static string Found(string file)
        {
            string dir = Environment.GetEnvironmentVariable("PHANTASY_STANDIN_DIR");
            return !string.IsNullOrEmpty(dir) && File.Exists(Path.Combine(dir, file)) ? Path.Combine(dir, file) : null;
        }

        public static void Append(string file, string line)
        {
            File.AppendAllText(PathOf(file), line + Environment.NewLine);
        }

        /// <summary>
        /// The matter text the host shows: SERIAL-YY/LOCATION, without the century digit
        /// (123056789 at 100 gives 56789-23/100).
        /// </summary>
        public static string MatterText(int nr, int location)
        {
            return string.Format("{0:00000}-{1:00}/{2}", nr % 1000000, nr / 1000000 % 100, location);
        }

        /// <summary>
        /// Reads matter text into number (YY * 1,000,000 + SERIAL) and location; false when the
        /// text holds no matter.
        /// </summary>
        public static bool ParseMatter(string text, out int nr, out int location)
        {
            Match m = Regex.Match(text ?? "", @"^\s*(\d+)\s*-\s*(\d+)\s*(?:/([\d\s-]*))?");
            nr = location = 0;
            if (!m.Success)
            {
                return false;
            }
            nr = int.Parse(m.Groups[2].Value) * 1000000 + int.Parse(m.Groups[1].Value);
            string loc = Regex.Replace(m.Groups[3].Value, @"\D", "");
            location = loc.Length > 0 ? int.Parse(loc) : 0;
            return true;
        }
    }
}
