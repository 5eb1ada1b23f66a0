// Stand-in for the case-file host's automation objects for matters (COM interop namespace Akte):
// matter data and history, opening a matter or address in the host, and the matter number tools.
// The host's store is the stand-in data folder (see HostData.cs); the matter XML is a DataSet
// with table akte (columns l1_k0 = location, nr = number), the matter text SERIAL-YY/LOCATION,
// the form the native stand-in's StringToAktNrBuff reads.
using System;
using System.Data;
using System.IO;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Xml;

namespace Akte
{
    /// <summary>
    /// The interface of the matter data object; as in the interop assembly, new AkteDaten()
    /// creates its class.
    /// </summary>
    [ComImport]
    [Guid("211d8895-b254-4bc2-89f1-e2ccecce7ec7")]
    [CoClass(typeof(AkteDatenClass))]
    public interface AkteDaten
    {
        int GetAkte(string matterXml);

        string GetHistorie(string label);

        string CopyToSdd(string message);
    }

    public class AkteDatenClass : AkteDaten
    {
        /// <summary>
        /// The number of the given matter, or with null of the active matter (active.txt); 0 when
        /// there is none.
        /// </summary>
        public int GetAkte(string matterXml)
        {
            int nr, location;
            if (matterXml == null)
            {
                HostData.ParseMatter(HostData.ReadText("active.txt"), out nr, out location);
                return nr;
            }
            AkteTools.ReadMatter(matterXml, out nr, out location);
            return nr;
        }

        /// <summary>
        /// The history XML of the matter with this label (historie_LABEL.xml, characters other
        /// than letters, digits and - as _); an empty history when there is none.
        /// </summary>
        public string GetHistorie(string label)
        {
            string history = HostData.ReadText("historie_" + Regex.Replace(label ?? "", @"[^\w-]", "_") + ".xml");
            return history.Length > 0 ? history : "<historie />";
        }

        /// <summary>
        /// Hands a message over to the host's exchange (one line in sdd.txt) and returns where it
        /// went.
        /// </summary>
        public string CopyToSdd(string message)
        {
            HostData.Append("sdd.txt", message.Replace("\r", "").Replace("\n", ""));
            return HostData.PathOf("sdd.txt");
        }
    }

    public class AkteAutomation
    {
        /// <summary>
        /// Opens the matter in the host: here the matter text is recorded in opened.txt.
        /// </summary>
        public void Open(string matterXml)
        {
            int nr, location;
            AkteTools.ReadMatter(matterXml, out nr, out location);
            HostData.Append("opened.txt", "akte " + HostData.MatterText(nr, location));
        }

        /// <summary>
        /// Opens the address with this key (recorded in opened.txt); 1 when opened, 0 without a
        /// key.
        /// </summary>
        public int OpenAdresse(string key)
        {
            if (string.IsNullOrEmpty(key))
            {
                return 0;
            }
            HostData.Append("opened.txt", "adresse " + key);
            return 1;
        }
    }

    public class AkteTools
    {
        /// <summary>
        /// The matter XML of a matter text; with null the empty matter (one row without values).
        /// The XML carries its schema, so the columns are there even when empty.
        /// </summary>
        public string StringToAktNr(string matterText)
        {
            DataSet ds = new DataSet();
            DataTable akte = ds.Tables.Add("akte");
            akte.Columns.Add("l1_k0", typeof(int));
            akte.Columns.Add("nr", typeof(int));
            DataRow row = akte.Rows.Add();
            if (matterText != null)
            {
                int nr, location;
                if (!HostData.ParseMatter(matterText, out nr, out location))
                {
                    throw new ArgumentException("No matter: " + matterText);
                }
                row["l1_k0"] = location;
                row["nr"] = nr;
            }
            StringWriter sw = new StringWriter();
            ds.WriteXml(sw, XmlWriteMode.WriteSchema);
            return sw.ToString();
        }

        /// <summary>
        /// The matter's display text; the host's format arguments choose other forms, the
        /// stand-in knows only this one.
        /// </summary>
        public string AktNrToString(string matterXml, int format, int options)
        {
            int nr, location;
            ReadMatter(matterXml, out nr, out location);
            return HostData.MatterText(nr, location);
        }

        /// <summary>
        /// Number and location of the first akte element (names in any case); throws when it
        /// has no number.
        /// </summary>
        internal static void ReadMatter(string matterXml, out int nr, out int location)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(matterXml);
            nr = location = 0;
            XmlNodeList akten = doc.SelectNodes("//*[translate(local-name(), 'AKTE', 'akte')='akte' and namespace-uri()='']");
            if (akten.Count == 0)
            {
                throw new ArgumentException("No matter in the XML.");
            }
            foreach (XmlNode child in akten[0].ChildNodes)
            {
                if (string.Equals(child.LocalName, "nr", StringComparison.OrdinalIgnoreCase))
                {
                    nr = int.Parse(child.InnerText);
                }
                else if (string.Equals(child.LocalName, "l1_k0", StringComparison.OrdinalIgnoreCase))
                {
                    location = int.Parse(child.InnerText);
                }
            }
        }
    }
}
