using System.Diagnostics;
using System.Windows.Forms;
using System.Reflection;
using System.IO.Compression;
using System.Security.Cryptography;
using Encryption;

namespace Records
{
    [System.Diagnostics.DebuggerNonUserCode()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    internal class MessageResources {
    
        private static global::System.Resources.ResourceManager resourceMan;
    
        private static global::System.Globalization.CultureInfo resourceCulture;
    
        internal MessageResources() {
        }
    
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager(Strings.ec(28687), typeof(MessageResources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
    
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
    
        internal static string MsgHtmlAttachmentFoot {
            get {
                return ResourceManager.GetString(Strings.ec(28694), resourceCulture);
            }
        }
    
        internal static string MsgHtmlAttachmentHead {
            get {
                return ResourceManager.GetString(Strings.ec(28737), resourceCulture);
            }
        }
    
        internal static string MsgHtmlAttachmentLine {
            get {
                return ResourceManager.GetString(Strings.ec(28780), resourceCulture);
            }
        }
    
        internal static string MsgHtmlBCCFoot {
            get {
                return ResourceManager.GetString(Strings.ec(28823), resourceCulture);
            }
        }
    
        internal static string MsgHtmlBCCHead {
            get {
                return ResourceManager.GetString(Strings.ec(28852), resourceCulture);
            }
        }
    
        internal static string MsgHtmlBCCLine {
            get {
                return ResourceManager.GetString(Strings.ec(28881), resourceCulture);
            }
        }
    
        internal static string MsgHtmlBody {
            get {
                return ResourceManager.GetString(Strings.ec(28910), resourceCulture);
            }
        }
    
        internal static string MsgHtmlCCFoot {
            get {
                return ResourceManager.GetString(Strings.ec(28933), resourceCulture);
            }
        }
    
        internal static string MsgHtmlCCHead {
            get {
                return ResourceManager.GetString(Strings.ec(28960), resourceCulture);
            }
        }
    
        internal static string MsgHtmlCCLine {
            get {
                return ResourceManager.GetString(Strings.ec(28987), resourceCulture);
            }
        }
    
        internal static string MsgHtmlHead {
            get {
                return ResourceManager.GetString(Strings.ec(29014), resourceCulture);
            }
        }
    
        internal static string MsgHtmlReceiverFoot {
            get {
                return ResourceManager.GetString(Strings.ec(29037), resourceCulture);
            }
        }
    
        internal static string MsgHtmlReceiverHead {
            get {
                return ResourceManager.GetString(Strings.ec(29076), resourceCulture);
            }
        }
    
        internal static string MsgHtmlReceiverLine {
            get {
                return ResourceManager.GetString(Strings.ec(29115), resourceCulture);
            }
        }
    }
}
