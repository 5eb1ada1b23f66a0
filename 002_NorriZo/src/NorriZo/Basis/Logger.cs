/*
 * Appends timestamped messages to a log file. By default the file is named after the executing
 * assembly and sits in the application-data folder; a given path is used instead, after its
 * directory is created. Log picks the path, WriteEntry writes under a lock, and any failure is
 * swallowed.
 */
using System;
using System.IO;
using System.Reflection;

namespace NorriZo.Basis
{
    public static class Logger
    {
        /// <summary>
        /// Serializes appends from threads within this process.
        /// </summary>
        private static readonly object SyncRoot = new object();

        public static void Log(string logMessage, string logPath = "")
        {
            try
            {
                string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), Assembly.GetExecutingAssembly().GetName().Name + ".log");
                if (!string.IsNullOrWhiteSpace(logPath))
                {
                    string directory = Path.GetDirectoryName(logPath);
                    if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
                    {
                        Directory.CreateDirectory(directory);
                    }
                    path = logPath;
                }
                WriteEntry(logMessage, path);
            }
            catch (Exception)
            {
            }
        }

        private static void WriteEntry(string message, string path)
        {
            lock (SyncRoot)
            {
                // Each entry starts with a newline, so the file opens with a blank line and the
                // last entry has no line end.
                File.AppendAllText(path, string.Format("{0}{1} {2}: {3}", Environment.NewLine, DateTime.Now.ToShortDateString(), DateTime.Now.ToShortTimeString(), message));
            }
        }
    }
}
