/*
 * Uses the ZalsalorModuleService proxy for three tasks: listing published modules with their
 * latest versions, comparing a local version with the published one, and sending a module's
 * details back. Each call builds a fresh service object through getService and a request carrying
 * the fixed credentials through getAuth. Service failures are caught and turned into an empty
 * list, null or an empty string instead of exceptions.
 */
using NorriZo.Framework.Basis.Extensions;
using System;
using System.Collections.Generic;
using System.Net;

namespace NorriZo.Framework.Basis.Connector
{
    public static class ZalsalorModuleWeb
    {
        private static string ADVOWEB_UserName = "<USERNAME>";
        private static string ADVOWEB_Password = "<PASSWORD>";

        private static NorriZo.ZalsalorModuleWebApi.ZalsalorModuleService getService()
        {
            NorriZo.ZalsalorModuleWebApi.ZalsalorModuleService service = new NorriZo.ZalsalorModuleWebApi.ZalsalorModuleService();

            // This is a process-wide setting on ServicePointManager, so it turns off the Expect:
            // 100-continue handshake for every later HTTP request the process makes, not just this
            // service.
            System.Net.ServicePointManager.Expect100Continue = false;
            // Requests go through the system proxy and authenticate to it with the default
            // credentials of the current security context.
            service.Proxy = WebRequest.GetSystemWebProxy();
            service.Proxy.Credentials = CredentialCache.DefaultCredentials;

            return service;
        }

        private static NorriZo.ZalsalorModuleWebApi.ModuleRequestType getAuth()
        {
            NorriZo.ZalsalorModuleWebApi.ModuleRequestType request = new NorriZo.ZalsalorModuleWebApi.ModuleRequestType();

            request.Authentication = new NorriZo.ZalsalorModuleWebApi.AuthenticationType();
            request.Authentication.Username = ADVOWEB_UserName;
            request.Authentication.Password = ADVOWEB_Password;

            return request;
        }

        /// <summary>
        /// Uses the same credentials as getAuth() and adds the module's data; LastVersion is sent
        /// as CurrentVersion.
        /// </summary>
        private static NorriZo.ZalsalorModuleWebApi.ModuleRequestType getAuth(ZalsalorModulInfo modul)
        {
            NorriZo.ZalsalorModuleWebApi.ModuleRequestType request = new NorriZo.ZalsalorModuleWebApi.ModuleRequestType();

            request.Authentication = new NorriZo.ZalsalorModuleWebApi.AuthenticationType();
            request.Authentication.Username = ADVOWEB_UserName;
            request.Authentication.Password = ADVOWEB_Password;

            request.Modul = new NorriZo.ZalsalorModuleWebApi.ZalsalorModul()
            {
                UpdateUrl = modul.UpdateUrl,
                ChangeLog = modul.ChangeLog,
                CurrentVersion = modul.LastVersion,                
                Modulname = modul.Name                
            };

            return request;
        }

        /// <summary>
        /// Every read calls the service again; nothing is cached. Any exception, including one
        /// raised by a null module list in the result, is swallowed. The caller then gets whatever
        /// had been added so far, often an empty list.
        /// </summary>
        public static List<ZalsalorModulInfo> ZalsalorModule
        {
            get
            {
                List<ZalsalorModulInfo> erg = new List<ZalsalorModulInfo>();

                try
                {
                    NorriZo.ZalsalorModuleWebApi.ZalsalorModuleService service = getService();
                    NorriZo.ZalsalorModuleWebApi.ModuleRequestType request = getAuth();

                    NorriZo.ZalsalorModuleWebApi.ModuleRequestResult result = service.GetZalsalorModules(request);

                    foreach (var item in result.ZalsalorModule)
                    {
                        erg.Add(new ZalsalorModulInfo() { Name = item.Modulname, LastVersion = item.CurrentVersion, ChangeLog = item.ChangeLog, UpdateUrl = item.UpdateUrl });
                    }
                }
                catch
                {
                    
                }

                return erg;
            }
        }

        /// <summary>
        /// Returns the LastVersion of the first module whose name matches exactly, including case.
        /// Returns null when no name matches or the service call failed. Each lookup makes a fresh
        /// service request.
        /// </summary>
        public static string GetLastVersionForModule(string ProductName)
        {
            foreach (var item in ZalsalorModule)
            {
                if (item.Name == ProductName)
                    return item.LastVersion;
            }
            return null;
        }        

        /// <summary>
        /// Returns the published version when it is higher than productVersion, otherwise null.
        /// Both strings are split on '.', and the parts are compared as integers from left to right
        /// up to the shorter length; the first unequal pair decides. Example: local "1.2.3" against
        /// published "1.10" gives 2 &lt; 10 at index 1, so "1.10" is returned. Local "1.2" against
        /// published "1.2.5" compares two equal parts, so the result is null.
        /// </summary>
        public static string CheckNewerVersion(string productName, string productVersion)
        {
            string erg = null;            

            string LastVersion = GetLastVersionForModule(productName);
            if (LastVersion == null)
                return erg;

            for (int i = 0; i < LastVersion.Split('.').Length && i < productVersion.Split('.').Length; i++)
            {
                if (productVersion.Split('.')[i].ToInt32() < LastVersion.Split('.')[i].ToInt32())
                {
                    return LastVersion;
                }
                else if (productVersion.Split('.')[i].ToInt32() > LastVersion.Split('.')[i].ToInt32())
                {
                    return null;
                }
            }

            return erg;
        }

        /// <summary>
        /// Returns the server's response text, or an empty string when the call throws, so a
        /// failure looks the same as an empty reply.
        /// </summary>
        public static string UpdateZalsalorModul(ZalsalorModulInfo modul)
        {
            string erg = string.Empty;

            try
            {
                NorriZo.ZalsalorModuleWebApi.ZalsalorModuleService service = getService();
                NorriZo.ZalsalorModuleWebApi.ModuleRequestType request = getAuth(modul);

                NorriZo.ZalsalorModuleWebApi.UpdateModuleRequestResult result = service.UpdateZalsalorModule(request);


                erg = result.ServerResponse;
            }
            catch
            {

            }

                return erg;
        }
    }

    /// <summary>
    /// Plain data holder that the static class maps to and from the service's module type.
    /// </summary>
    public class ZalsalorModulInfo
    {
        private string _LastVersion, _Name, _UpdateUrl, _ChangeLog;

        public ZalsalorModulInfo()
        {            
        }


        public string LastVersion
        {
            get
            {
                return _LastVersion;
            }
            set
            {
                _LastVersion = value;
            }
        }
        public string Name
        {
            get
            {
                return _Name;
            }
            set
            {
                _Name = value;
            }
        }
        public string UpdateUrl
        {
            get
            {
                return _UpdateUrl;
            }
            set
            {
                _UpdateUrl = value;
            }
        }
        public string ChangeLog
        {
            get
            {
                return _ChangeLog;
            }
            set
            {
                _ChangeLog = value;
            }
        }
    }
}
