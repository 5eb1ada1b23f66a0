using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Resources;

namespace Support
{
    [GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [DebuggerNonUserCode]
    internal class MessageTexts
    {
        private static ResourceManager resourceMan;
        private static CultureInfo resourceCulture;

        internal MessageTexts()
        {
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new ResourceManager(typeof(MessageTexts).FullName, typeof(MessageTexts).Assembly);
                }
                return resourceMan;
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static CultureInfo Culture
        {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        internal static string MsgHtmlAttachmentFoot
        {
            get { return ResourceManager.GetString(nameof(MsgHtmlAttachmentFoot), resourceCulture); }
        }

        internal static string MsgHtmlAttachmentHead
        {
            get { return ResourceManager.GetString(nameof(MsgHtmlAttachmentHead), resourceCulture); }
        }

        internal static string MsgHtmlAttachmentLine
        {
            get { return ResourceManager.GetString(nameof(MsgHtmlAttachmentLine), resourceCulture); }
        }

        internal static string MsgHtmlBCCFoot
        {
            get { return ResourceManager.GetString(nameof(MsgHtmlBCCFoot), resourceCulture); }
        }

        internal static string MsgHtmlBCCHead
        {
            get { return ResourceManager.GetString(nameof(MsgHtmlBCCHead), resourceCulture); }
        }

        internal static string MsgHtmlBCCLine
        {
            get { return ResourceManager.GetString(nameof(MsgHtmlBCCLine), resourceCulture); }
        }

        internal static string MsgHtmlBody
        {
            get { return ResourceManager.GetString(nameof(MsgHtmlBody), resourceCulture); }
        }

        internal static string MsgHtmlCCFoot
        {
            get { return ResourceManager.GetString(nameof(MsgHtmlCCFoot), resourceCulture); }
        }

        internal static string MsgHtmlCCHead
        {
            get { return ResourceManager.GetString(nameof(MsgHtmlCCHead), resourceCulture); }
        }

        internal static string MsgHtmlCCLine
        {
            get { return ResourceManager.GetString(nameof(MsgHtmlCCLine), resourceCulture); }
        }

        internal static string MsgHtmlHead
        {
            get { return ResourceManager.GetString(nameof(MsgHtmlHead), resourceCulture); }
        }

        internal static string MsgHtmlReceiverFoot
        {
            get { return ResourceManager.GetString(nameof(MsgHtmlReceiverFoot), resourceCulture); }
        }

        internal static string MsgHtmlReceiverHead
        {
            get { return ResourceManager.GetString(nameof(MsgHtmlReceiverHead), resourceCulture); }
        }

        internal static string MsgHtmlReceiverLine
        {
            get { return ResourceManager.GetString(nameof(MsgHtmlReceiverLine), resourceCulture); }
        }
    }
}
