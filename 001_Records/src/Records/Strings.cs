using System;
using System.IO;
using System.Windows.Forms;
using System.Reflection;
using System.Text;

namespace Records
{
    internal partial class Strings
    {
        internal static readonly byte[] ResourceBytes;

        /// <summary>
        /// The resource name is stored Base64-encoded and read as UTF-8. A missing resource gives a
        /// null stream, and fv then leaves ResourceBytes empty.
        /// </summary>
        static Strings()
        {
            if (ResourceBytes == null)
            {
                string s = "QWR2b0RldmljZVNlcnZlciQ=";
                byte[] bi = Convert.FromBase64String(s);
                s = Encoding.UTF8.GetString(bi, 0, bi.Length);

                Stream z = Assembly.GetExecutingAssembly().GetManifestResourceStream(s);

                ResourceBytes = BufferPool.fv(97L, z);
            }
        }

        /// <summary>
        /// The text stored at an offset of the resource table; the table is not part of this
        /// code base, so every text is empty.
        /// </summary>
        internal static string ec(int offset)
        {
            return string.Empty;
        }
    }
}
