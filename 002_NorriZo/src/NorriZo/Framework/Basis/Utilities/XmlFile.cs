/*
 * Reads and writes XmlDocument files, optionally passing the whole text through the AES128 string
 * extensions with a password. Reading returns an empty document if the file is missing, cannot be
 * decrypted or is not valid XML. Writing reports any failure as false. Both sides use
 * Encoding.Default, and a file must be read with the same password it was written with, or null
 * for plain text.
 */
using System.IO;
using System.Text;
using System.Xml;
using NorriZo.Framework.Basis.Extensions;

namespace NorriZo.Framework.Basis.Utilities
{
    public static class XmlFile
    {
        /// <summary>
        /// liest Datei gegebenenfalls verschlüsselt ein
        /// </summary>
        public static XmlDocument readEncryptedFile(string FileName, string password = null)
        {
            XmlDocument xmlRet = new XmlDocument();
            // With no resolver, external resources referenced by the document are not fetched
            // during LoadXml.
            xmlRet.XmlResolver = null;

            try
            {
                if (File.Exists(FileName))
                {
                    using (StreamReader sr = new StreamReader(FileName, Encoding.Default))
                    {
                        if (password == null)
                            xmlRet.LoadXml(sr.ReadToEnd());
                        else
                            xmlRet.LoadXml(sr.ReadToEnd().DecryptAES128(password));
                    }
                }
            }
            catch
            {
            }

            return xmlRet;
        }

        /// <summary>
        /// schreibt Datei gegebenenfalls verschlüsselt auf die Platte
        /// </summary>
        public static bool writeEncryptedFile(this XmlDocument xmlDoc, string FileName, string password = null)
        {
            try
            {
                using (StreamWriter sw = new StreamWriter(FileName, false, Encoding.Default))
                {
                    if (password == null)
                        sw.Write(xmlDoc.InnerXml);
                    else
                        sw.Write(xmlDoc.InnerXml.EncryptAES128(password));
                }
            }
            catch
            {
                return false;
            }

            return true;
        }
    }
}
