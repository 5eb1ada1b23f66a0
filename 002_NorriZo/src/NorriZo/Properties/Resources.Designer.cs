using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Resources;

namespace NorriZo.Properties
{
    [GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [DebuggerNonUserCode]
    internal class Resources
    {
        private static ResourceManager resourceMan;

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new ResourceManager("NorriZo.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static CultureInfo Culture { get; set; }

        /// <summary>
        /// The app.config template that DatevConnection.RunOnce writes.
        /// </summary>
        internal static string DefaultAppConfig
        {
            get { return ResourceManager.GetString("DefaultAppConfig", Culture); }
        }

        /// <summary>
        /// The source template that DatevConnection.RunOnce writes.
        /// </summary>
        internal static string DatevEntitlement
        {
            get { return ResourceManager.GetString("DatevEntitlement", Culture); }
        }
    }
}
