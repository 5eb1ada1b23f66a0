using System.CodeDom.Compiler;
using System.Configuration;
using System.Diagnostics;

namespace NorriZo.Properties
{
    [GeneratedCode("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "14.0.0.0")]
    internal sealed class Settings : ApplicationSettingsBase
    {
        private static Settings defaultInstance = (Settings)Synchronized(new Settings());

        public static Settings Default
        {
            get { return defaultInstance; }
        }

        [ApplicationScopedSetting]
        [DebuggerNonUserCode]
        [DefaultSettingValue("C:\\Programme\\NorriZo\\Lizenzen\\")]
        public string Lizensierungspfad
        {
            get { return (string)this[nameof(Lizensierungspfad)]; }
        }

        [ApplicationScopedSetting]
        [DebuggerNonUserCode]
        [SpecialSetting(SpecialSetting.WebServiceUrl)]
        [DefaultSettingValue("https://services.example:443/api/license/Licenses.php")]
        public string Basis_NorriZoWebApi_ZalsalorModuleService
        {
            get { return (string)this[nameof(Basis_NorriZoWebApi_ZalsalorModuleService)]; }
        }

        [ApplicationScopedSetting]
        [DebuggerNonUserCode]
        [SpecialSetting(SpecialSetting.WebServiceUrl)]
        [DefaultSettingValue("https://modules.example:443/api/services/Module.php")]
        public string Basis_ZalsalorModuleWebApi_ZalsalorModuleService
        {
            get { return (string)this[nameof(Basis_ZalsalorModuleWebApi_ZalsalorModuleService)]; }
        }
    }
}
