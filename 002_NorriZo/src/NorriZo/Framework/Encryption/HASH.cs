namespace NorriZo.Framework.Encryption
{
    using System;
    using System.Text;
    using System.Security.Cryptography;

    /// <summary>
    /// Enthält alle Methoden für die Erzeugung von Hashwerten
    /// </summary>
    public static class HASH
    {
        /// <summary>
        /// Erzeugt SHA1 Hash
        /// </summary>
        /// <param name="text">Klartext</param>
        /// <param name="enc">Encoding</param>
        /// <returns>Hash-String (OHNE gejointe RAW-Bytes (-)</returns>
        public static string GetSHA1(string text, Encoding enc)
        {
            // enc decides which bytes are hashed, so the same text under another encoding gives
            // another hash.
            byte[] buffer = enc.GetBytes(text);
            using SHA1CryptoServiceProvider cryptoTransformSHA1 = new SHA1CryptoServiceProvider();
            // The 20 SHA1 bytes become 40 uppercase hex characters once the dashes are removed.
            string hash = BitConverter.ToString(cryptoTransformSHA1.ComputeHash(buffer)).Replace("-", "");
            return hash;
        }
    }
}
