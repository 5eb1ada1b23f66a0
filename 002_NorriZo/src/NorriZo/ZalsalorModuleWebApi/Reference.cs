using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml.Serialization;

namespace NorriZo.ZalsalorModuleWebApi
{
    [DebuggerStepThrough]
    [GeneratedCode("System.Web.Services", "4.6.1586.0")]
    [WebServiceBinding(Namespace = "http://modules.example/soap/ZalsalorModuleService", Name = "ZalsalorModuleServiceBinding")]
    [DesignerCategory("code")]
    public class ZalsalorModuleService : SoapHttpClientProtocol
    {
        private SendOrPostCallback getZalsalorModulesOperationCompleted;
        private SendOrPostCallback updateZalsalorModuleOperationCompleted;
        private bool useDefaultCredentialsSetExplicitly;

        public ZalsalorModuleService()
        {
            Url = NorriZo.Properties.Settings.Default.Basis_ZalsalorModuleWebApi_ZalsalorModuleService;
            if (IsLocalFileSystemWebService(Url))
            {
                UseDefaultCredentials = true;
                useDefaultCredentialsSetExplicitly = false;
            }
            else
            {
                useDefaultCredentialsSetExplicitly = true;
            }
        }

        public new string Url
        {
            get { return base.Url; }
            set
            {
                if (IsLocalFileSystemWebService(base.Url) && !useDefaultCredentialsSetExplicitly && !IsLocalFileSystemWebService(value))
                {
                    base.UseDefaultCredentials = false;
                }
                base.Url = value;
            }
        }

        public new bool UseDefaultCredentials
        {
            get { return base.UseDefaultCredentials; }
            set
            {
                base.UseDefaultCredentials = value;
                useDefaultCredentialsSetExplicitly = true;
            }
        }

        public event GetZalsalorModulesCompletedEventHandler GetZalsalorModulesCompleted;

        public event UpdateZalsalorModuleCompletedEventHandler UpdateZalsalorModuleCompleted;

        [SoapRpcMethod("https://modules.example/api/services/Module.php/GetZalsalorModules", RequestNamespace = "http://www.services.example/api/Services", ResponseNamespace = "http://www.services.example/api/Services")]
        [return: SoapElement("return")]
        public ModuleRequestResult GetZalsalorModules(ModuleRequestType Request)
        {
            object[] results = Invoke(nameof(GetZalsalorModules), new object[] { Request });
            return (ModuleRequestResult)results[0];
        }

        public void GetZalsalorModulesAsync(ModuleRequestType Request)
        {
            GetZalsalorModulesAsync(Request, null);
        }

        public void GetZalsalorModulesAsync(ModuleRequestType Request, object userState)
        {
            if (getZalsalorModulesOperationCompleted == null)
            {
                getZalsalorModulesOperationCompleted = new SendOrPostCallback(OnGetZalsalorModulesOperationCompleted);
            }
            InvokeAsync(nameof(GetZalsalorModules), new object[] { Request }, getZalsalorModulesOperationCompleted, userState);
        }

        private void OnGetZalsalorModulesOperationCompleted(object arg)
        {
            if (GetZalsalorModulesCompleted != null)
            {
                InvokeCompletedEventArgs invokeArgs = (InvokeCompletedEventArgs)arg;
                GetZalsalorModulesCompleted(this, new GetZalsalorModulesCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        [SoapRpcMethod("https://modules.example/api/services/Module.php/UpdateZalsalorModule", RequestNamespace = "http://www.services.example/api/Services", ResponseNamespace = "http://www.services.example/api/Services")]
        [return: SoapElement("return")]
        public UpdateModuleRequestResult UpdateZalsalorModule(ModuleRequestType Request)
        {
            object[] results = Invoke(nameof(UpdateZalsalorModule), new object[] { Request });
            return (UpdateModuleRequestResult)results[0];
        }

        public void UpdateZalsalorModuleAsync(ModuleRequestType Request)
        {
            UpdateZalsalorModuleAsync(Request, null);
        }

        public void UpdateZalsalorModuleAsync(ModuleRequestType Request, object userState)
        {
            if (updateZalsalorModuleOperationCompleted == null)
            {
                updateZalsalorModuleOperationCompleted = new SendOrPostCallback(OnUpdateZalsalorModuleOperationCompleted);
            }
            InvokeAsync(nameof(UpdateZalsalorModule), new object[] { Request }, updateZalsalorModuleOperationCompleted, userState);
        }

        private void OnUpdateZalsalorModuleOperationCompleted(object arg)
        {
            if (UpdateZalsalorModuleCompleted != null)
            {
                InvokeCompletedEventArgs invokeArgs = (InvokeCompletedEventArgs)arg;
                UpdateZalsalorModuleCompleted(this, new UpdateZalsalorModuleCompletedEventArgs(invokeArgs.Results, invokeArgs.Error, invokeArgs.Cancelled, invokeArgs.UserState));
            }
        }

        public new void CancelAsync(object userState)
        {
            base.CancelAsync(userState);
        }

        private bool IsLocalFileSystemWebService(string url)
        {
            if (url == null || url == string.Empty)
            {
                return false;
            }
            Uri uri = new Uri(url);
            return uri.Port >= 1024 && string.Compare(uri.Host, "localhost", StringComparison.OrdinalIgnoreCase) == 0;
        }
    }

    [Serializable]
    [GeneratedCode("System.Xml", "4.6.1586.0")]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [SoapType(Namespace = "http://modules.example/soap/ZalsalorModuleService")]
    public class ModuleRequestType
    {
        private AuthenticationType authenticationField;
        private ZalsalorModul modulField;

        public AuthenticationType Authentication
        {
            get { return authenticationField; }
            set { authenticationField = value; }
        }

        public ZalsalorModul Modul
        {
            get { return modulField; }
            set { modulField = value; }
        }
    }

    [Serializable]
    [GeneratedCode("System.Xml", "4.6.1586.0")]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [SoapType(Namespace = "http://modules.example/soap/ZalsalorModuleService")]
    public class AuthenticationType
    {
        private string usernameField;
        private string passwordField;

        public string Username
        {
            get { return usernameField; }
            set { usernameField = value; }
        }

        public string Password
        {
            get { return passwordField; }
            set { passwordField = value; }
        }
    }

    [Serializable]
    [GeneratedCode("System.Xml", "4.6.1586.0")]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [SoapType(Namespace = "http://modules.example/soap/ZalsalorModuleService")]
    public class UpdateModuleRequestResult
    {
        private ZalsalorModul zalsalorModulField;
        private string serverResponseField;
        private bool errorOccuredField;

        public ZalsalorModul ZalsalorModul
        {
            get { return zalsalorModulField; }
            set { zalsalorModulField = value; }
        }

        public string ServerResponse
        {
            get { return serverResponseField; }
            set { serverResponseField = value; }
        }

        public bool ErrorOccured
        {
            get { return errorOccuredField; }
            set { errorOccuredField = value; }
        }
    }

    [Serializable]
    [GeneratedCode("System.Xml", "4.6.1586.0")]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [SoapType(Namespace = "http://modules.example/soap/ZalsalorModuleService")]
    public class ZalsalorModul
    {
        private string modulnameField;
        private string currentVersionField;
        private string updateUrlField;
        private string changeLogField;

        public string Modulname
        {
            get { return modulnameField; }
            set { modulnameField = value; }
        }

        public string CurrentVersion
        {
            get { return currentVersionField; }
            set { currentVersionField = value; }
        }

        public string UpdateUrl
        {
            get { return updateUrlField; }
            set { updateUrlField = value; }
        }

        public string ChangeLog
        {
            get { return changeLogField; }
            set { changeLogField = value; }
        }
    }

    [Serializable]
    [GeneratedCode("System.Xml", "4.6.1586.0")]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    [SoapType(Namespace = "http://modules.example/soap/ZalsalorModuleService")]
    public class ModuleRequestResult
    {
        private ZalsalorModul[] zalsalorModuleField;
        private string serverResponseField;
        private bool errorOccuredField;

        public ZalsalorModul[] ZalsalorModule
        {
            get { return zalsalorModuleField; }
            set { zalsalorModuleField = value; }
        }

        public string ServerResponse
        {
            get { return serverResponseField; }
            set { serverResponseField = value; }
        }

        public bool ErrorOccured
        {
            get { return errorOccuredField; }
            set { errorOccuredField = value; }
        }
    }

    [GeneratedCode("System.Web.Services", "4.6.1586.0")]
    public delegate void GetZalsalorModulesCompletedEventHandler(object sender, GetZalsalorModulesCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.6.1586.0")]
    public delegate void UpdateZalsalorModuleCompletedEventHandler(object sender, UpdateZalsalorModuleCompletedEventArgs e);

    [GeneratedCode("System.Web.Services", "4.6.1586.0")]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    public class GetZalsalorModulesCompletedEventArgs : AsyncCompletedEventArgs
    {
        private object[] results;

        internal GetZalsalorModulesCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState)
            : base(exception, cancelled, userState)
        {
            this.results = results;
        }

        public ModuleRequestResult Result
        {
            get
            {
                RaiseExceptionIfNecessary();
                return (ModuleRequestResult)results[0];
            }
        }
    }

    [GeneratedCode("System.Web.Services", "4.6.1586.0")]
    [DebuggerStepThrough]
    [DesignerCategory("code")]
    public class UpdateZalsalorModuleCompletedEventArgs : AsyncCompletedEventArgs
    {
        private object[] results;

        internal UpdateZalsalorModuleCompletedEventArgs(object[] results, Exception exception, bool cancelled, object userState)
            : base(exception, cancelled, userState)
        {
            this.results = results;
        }

        public UpdateModuleRequestResult Result
        {
            get
            {
                RaiseExceptionIfNecessary();
                return (UpdateModuleRequestResult)results[0];
            }
        }
    }
}
