// Stand-in for the case-file host's document management object (COM interop namespace Kanzlei):
// where a document is kept comes from dms.txt (docId=path) in the stand-in data folder (see
// Host/HostData.cs).
namespace Kanzlei
{
    public class DMSClass
    {
        /// <summary>
        /// The path of the document; empty when the store does not know it. The host's second
        /// argument (version) has one value here.
        /// </summary>
        public string GetDocPath(string docId, int version)
        {
            return Akte.HostData.Value("dms.txt", docId);
        }
    }
}
