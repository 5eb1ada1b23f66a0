/*
 * Windows system helpers. They map and unmap network drives by running net.exe, list installed
 * program names from the machine-wide Uninstall registry key, infer an Office release from those
 * names, check membership in the Administrators role and test whether a registry key exists. The
 * drive methods block until net.exe exits and pass every value through CleanArgument first.
 * LatestInstalledMSOffice builds on InstalledProgams, and ExistsRegistryKey relies on ParseKeyName
 * to split the root name from the subkey path.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Security.Principal;
using NorriZo.Framework.Basis.Extensions;

namespace NorriZo.Framework.Basis.Utilities
{
    public static class SystemInfo
    {
        public static void MapNetworkDriveDisconnect(string drive)
        {
            // diese Funktion wird verwendet, um ein mit Map verbundenes Netzlaufwerk zu trennen.
            Process p = new Process();
            // Runs "net use <drive> /delete" without the shell. The exit code is not read, so the
            // method returns normally whatever net.exe reports.
            p.StartInfo.FileName = Environment.SystemDirectory + "\\net.exe";

            // net use z: /delete
            p.StartInfo.Arguments = String.Format(@"use {0} /delete", CleanArgument(drive, false));
            p.StartInfo.UseShellExecute = false;
            p.Start();

            p.WaitForExit();
            p.Close();
        }

        public static void MapNetworkDriveConnect(string drive, string server, string user = null, string password = null)
        {
            Process p = new Process();
            p.StartInfo.FileName = Environment.SystemDirectory + "\\net.exe";
            if (user == null)
            {
                // Example: drive "Z:" and server "srv\share" give: use Z: "\\srv\share".
                p.StartInfo.Arguments = String.Format(@"use {0} ""\\{1}""",
                    CleanArgument(drive, false),
                    CleanArgument(server, true)
                    );
            }
            else
            {
                // With a user, the mapping is persistent and the password is quoted. A null
                // password becomes empty quotes, because CleanArgument returns null and
                // String.Format renders null as nothing.
                p.StartInfo.Arguments = String.Format(@"use {0} ""\\{1}"" /user:{2} ""{3}"" /persistent:yes",
                    CleanArgument(drive, false),
                    CleanArgument(server, true),
                    CleanArgument(user, false),
                    CleanArgument(password, true)
                    );
            }
            p.StartInfo.UseShellExecute = false;
            p.Start();

            p.WaitForExit();
            p.Close();
        }

        private static string CleanArgument(string value, bool quoted)
        {
            if (value == null)
                return null;

            // Double quotes are always removed, so a value cannot close the quotes around it.
            value = value.Replace("\"", "");
            // Unquoted values also lose spaces and tabs so they stay one argument. For example,
            // "my user" becomes "myuser".
            return quoted ? value : value.Replace(" ", "").Replace("\t", "");
        }

        /// <summary>
        /// get a list of installed programs
        /// </summary>
        public static List<String> InstalledProgams
        {
            get
            {
                List<String> InstalledPrograms = new List<string>();

                string registry_key = @"Software\Microsoft\Windows\CurrentVersion\Uninstall";

                // A missing or unreadable Uninstall key leads to the exception below.
                using (Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(registry_key))
                {
                    if (key != null)
                    {
                        foreach (String keyName in key.GetSubKeyNames())
                        {
                            using Microsoft.Win32.RegistryKey subkey = key.OpenSubKey(keyName);

                            // Subkeys without a string DisplayName are skipped. The same name can
                            // appear more than once.
                            if (subkey.GetValue("DisplayName") is String)
                                InstalledPrograms.Add(subkey.GetValue("DisplayName") as string);
                        }
                    }
                    else
                    {
                        throw new Exception("could not open registry: " + Microsoft.Win32.Registry.LocalMachine.Name + @"\" + registry_key + " , check the permission!");
                    }
                }

                InstalledPrograms.Sort();

                return InstalledPrograms;
            }
        }

        /// <summary>
        /// The values grow with the releases so they can be compared. Service packs add 1 or 2 to
        /// their base release.
        /// </summary>
        public enum Programs
        {
            MSOfficeNone = 0,
            MSOfficeXP = 900,
            MSOffice2003 = 1000,
            MSOffice2007 = 1100,
            MSOffice2007SP1 = 1101,
            MSOffice2007SP2 = 1102,
            MSOffice2010 = 1200,
            MSOffice2013 = 1300
        };

        /// <summary>
        /// returns the latest MSOffice Version
        /// </summary>
        public static Programs LatestInstalledMSOffice
        {
            get
            {
                List<String> Programs = SystemInfo.InstalledProgams;

                Programs LatestInstalledMSOffice = SystemInfo.Programs.MSOfficeNone;

                // The tests run in order and each match overwrites the previous result, so the
                // last matching test decides. Matching is a case-sensitive substring search.
                if (Programs.Find(delegate (string tmp) { return tmp.IndexOf("Microsoft Office") > -1 && tmp.IndexOf("Professional") > -1; }) != null)
                    LatestInstalledMSOffice = SystemInfo.Programs.MSOfficeXP;

                if (Programs.Find(delegate (string tmp) { return tmp.IndexOf("Microsoft Office") > -1 && tmp.IndexOf("Standard") > -1; }) != null)
                    LatestInstalledMSOffice = SystemInfo.Programs.MSOffice2003;

                if (Programs.Find(delegate (string tmp) { return tmp.IndexOf("Microsoft Office") > -1 && tmp.IndexOf("Standart") > -1; }) != null)
                    LatestInstalledMSOffice = SystemInfo.Programs.MSOffice2007;

                if (Programs.Find(delegate (string tmp) { return tmp.IndexOf("Microsoft Office") > -1 && tmp.IndexOf("Standart") > -1 && tmp.IndexOf("SP1") > -1; }) != null)
                    LatestInstalledMSOffice = SystemInfo.Programs.MSOffice2007SP1;

                if (Programs.Find(delegate (string tmp) { return tmp.IndexOf("Microsoft Office") > -1 && tmp.IndexOf("Standart") > -1 && tmp.IndexOf("SP2") > -1; }) != null)
                    LatestInstalledMSOffice = SystemInfo.Programs.MSOffice2007SP2;

                if (Programs.Find(delegate (string tmp) { return tmp.IndexOf("Microsoft Office") > -1 && tmp.IndexOf("Professional Plus") > -1; }) != null)
                    LatestInstalledMSOffice = SystemInfo.Programs.MSOffice2010;

                // Example: a list holding a "Microsoft Office Standard" entry and a "Microsoft
                // Office Professional Plus" entry ends here with MSOffice2013.
                if (Programs.Find(delegate (string tmp) { return tmp.IndexOf("Microsoft Office") > -1 && tmp.IndexOf("Professional Plus") > -1; }) != null)
                    LatestInstalledMSOffice = SystemInfo.Programs.MSOffice2013;

                return LatestInstalledMSOffice;
            }
        }

        /// <summary>
        /// check if user is running as an admin
        /// </summary>
        public static bool IsUserAdministrator
        {
            get
            {
                bool isAdmin;

                try
                {
                    WindowsIdentity user = WindowsIdentity.GetCurrent();
                    WindowsPrincipal principal = new WindowsPrincipal(user);

                    isAdmin = principal.IsInRole(WindowsBuiltInRole.Administrator);
                }

                catch (UnauthorizedAccessException)
                {
                    isAdmin = false;
                }

                catch (Exception)
                {
                    isAdmin = false;
                }

                return isAdmin;
            }
        }

        /// <summary>
        /// key must be a full path starting with a root name, such as HKEY_CURRENT_USER\Software.
        /// The opened key is disposed right away.
        /// </summary>
        public static bool ExistsRegistryKey(string key)
        {
            Microsoft.Win32.RegistryKey baseKey;
            string subKey;
            ParseKeyName(key, out baseKey, out subKey);
            using (Microsoft.Win32.RegistryKey opened = baseKey.OpenSubKey(subKey))
                return opened != null;
        }

        private static void ParseKeyName(string keyName, out Microsoft.Win32.RegistryKey baseKey, out string subKey)
        {
            int index = keyName.IndexOf('\\');
            // Rejects paths without a backslash as well as paths that start with one.
            if (index <= 0)
            {
                throw new ArgumentException("keyName does not start with base key name: " + keyName);
            }

            string baseKeyName = keyName.Substring(0, index);
            subKey = keyName.Substring(index + 1);

            // Only the three full root names are accepted, and case must match exactly.
            // Abbreviations such as HKCU throw.
            switch (baseKeyName)
            {
                case "HKEY_CLASSES_ROOT":
                    baseKey = Microsoft.Win32.Registry.ClassesRoot;
                    break;
                case "HKEY_CURRENT_USER":
                    baseKey = Microsoft.Win32.Registry.CurrentUser;
                    break;
                case "HKEY_LOCAL_MACHINE":
                    baseKey = Microsoft.Win32.Registry.LocalMachine;
                    break;
                default:
                    throw new ArgumentException("Invalid base key name: " + keyName);
            }
        }
    }
}
