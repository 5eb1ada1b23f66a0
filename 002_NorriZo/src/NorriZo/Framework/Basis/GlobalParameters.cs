/*
 * Reads machine-specific values from the Windows registry, Active Directory and the network
 * adapters, computing each one afresh on every property access without caching. The two drive
 * properties search DATEV Organizer registry keys, trying the WOW6432Node view before the plain
 * one. They reduce the path they find to a drive string by deleting backslashes.
 * DatevDataDirectory builds on DatevDataDrive, while the two GUID properties identify the domain
 * and the workstation.
 */
namespace NorriZo.Framework.Basis
{
    using System.Net.NetworkInformation;
    using System.Linq;
    using System;
    using System.IO;
    using Microsoft.Win32;
    using System.DirectoryServices;

    
    /// <summary>
    /// Globale Parameter. Außerdem für lokalisierbare Einstellungen.
    /// </summary>
    public static class GlobalParameters
    {
        #region Eigenschaften

        /// <summary>
        /// Lokaler DATEV-Daten-Laufwerksbuchstab ohne . z.B. "C:"
        /// </summary>
        public static string DatevDataDrive
        {
            get
            {
                // Stays empty when no key or no string value is found, so the getter then returns
                // an empty string rather than null.
                string strDatevPath = "";
                string rootRegPath = @"SOFTWARE\WOW6432Node\DATEV\Organizer\Common";
                // The WOW6432Node path is the 32-bit registry view; the plain path below is tried
                // only when this key is missing, not when it exists without the value.
                RegistryKey rootRegKey = Registry.LocalMachine.OpenSubKey(rootRegPath);
                if (rootRegKey != null)
                {
                    // The type check keeps a non-string value such as a DWORD from being used, so
                    // the as cast below cannot yield null.
                    if (rootRegKey.GetValue("Datenverzeichnis") is string)
                    {
                        strDatevPath = rootRegKey.GetValue("Datenverzeichnis") as string;
                    }
                }
                else
                {
                    rootRegPath = @"SOFTWARE\DATEV\Organizer\Common";
                    rootRegKey = Registry.LocalMachine.OpenSubKey(rootRegPath);
                    if (rootRegKey != null)
                    {
                        if (rootRegKey.GetValue("Datenverzeichnis") is string)
                        {
                            strDatevPath = rootRegKey.GetValue("Datenverzeichnis") as string;
                        }
                    }
                }

                // At most one key is open here, because each fallback is reached only when the
                // previous open returned null.
                rootRegKey?.Close();
                // Every backslash is removed, not only a trailing one: "D:\" gives "D:", and a
                // longer value such as "D:\DATEV" would give "D:DATEV".
                return strDatevPath.Replace(@"\", "").Trim();
            }

        }

        /// <summary>
        /// Lokaler DATEV-Programm-Laufwerksbuchstab ohne . z.B. "C:"
        /// </summary>
        public static string DatevInstallDrive
        {
            get
            {
                string strDatevPath = "";
                string rootRegPath = @"SOFTWARE\WOW6432Node\DATEV\Organizer";
                // This first lookup reads the value named Datenverzeichnis from the Organizer key
                // itself; if that key exists but lacks the value, the result is empty and the
                // Common keys are never consulted.
                RegistryKey rootRegKey = Registry.LocalMachine.OpenSubKey(rootRegPath);
                if (rootRegKey != null)
                {
                    if (rootRegKey.GetValue("Datenverzeichnis") is string)
                    {
                        strDatevPath = rootRegKey.GetValue("Datenverzeichnis") as string;
                    }
                }
                else
                {
                    // Reached only when the 32-bit Organizer key is missing; the Common keys are
                    // then read for Installationsverzeichnis, 32-bit view first.
                    rootRegPath = @"SOFTWARE\WOW6432Node\DATEV\Organizer\Common";
                    rootRegKey = Registry.LocalMachine.OpenSubKey(rootRegPath);
                    if (rootRegKey != null)
                    {
                        if (rootRegKey.GetValue("Installationsverzeichnis") is string)
                        {
                            strDatevPath = rootRegKey.GetValue("Installationsverzeichnis") as string;
                        }
                    }
                    else
                    {
                        rootRegPath = @"SOFTWARE\DATEV\Organizer\Common";
                        rootRegKey = Registry.LocalMachine.OpenSubKey(rootRegPath);
                        if (rootRegKey != null)
                        {
                            if (rootRegKey.GetValue("Installationsverzeichnis") is string)
                            {
                                strDatevPath = rootRegKey.GetValue("Installationsverzeichnis") as string;
                            }
                        }
                    }
                }

                rootRegKey?.Close();
                return strDatevPath.Replace(@"\", "").Trim();
            }

        }

        /// <summary>
        /// Appends a fixed folder to the data drive, so "D:" becomes D:\DATEV\Datev Mittelstand;
        /// the folder's existence is not checked, and each access creates a new DirectoryInfo.
        /// </summary>
        public static DirectoryInfo DatevDataDirectory
        {
            get
            {
                DirectoryInfo directory = new DirectoryInfo(GlobalParameters.DatevDataDrive + @"\DATEV\Datev Mittelstand");
                return directory;
            }
        }

        /// <summary>
        /// AD-GUID des lokalen Domainnames für Kopplung des Produktes an das System
        /// </summary>
        public static Guid ActiveDirectoryGuid
        {
            get
            {
                string strActiveDirectoryDomainName = Environment.UserDomainName;
                // Environment.UserDomainName names the domain of the current user; reading Guid
                // binds the entry to that LDAP path, so this access needs the directory to be
                // reachable.
                DirectoryEntry entry = new DirectoryEntry("LDAP://" + strActiveDirectoryDomainName);
                return entry.Guid;
            }
        }

        
        /// <summary>
        /// Gibt die GUID der ersten Netzwerkkarte des Rechners zurück.
        /// </summary>
        /// <returns>GUID der Netzwerkkarte</returns>
        public static Guid WorkstationGuid
        {
            get
            {
                Guid guid;

                // Takes the first adapter in the order the system reports; with no adapters
                // FirstOrDefault gives null and reading Id throws a NullReferenceException.
                NetworkInterface[] networkInterfaces = NetworkInterface.GetAllNetworkInterfaces();
                string product_id = networkInterfaces.FirstOrDefault().Id;
                // if succesful: guid should contain the first network card id found on this workstation
                Guid.TryParse(product_id, out guid);

                // If Id is not a valid GUID string, TryParse leaves guid as Guid.Empty, and
                // callers receive that value instead of an exception.
                return guid;
            }
        }

        #endregion
    }
}
