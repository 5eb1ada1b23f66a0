/*
 * Encrypts and decrypts strings with AES-128 in CBC mode with PKCS7 padding, producing and
 * accepting Base64 text. Both directions derive the same 16-byte key from the pass phrase. The
 * phrase is passed to TrimConstLength with a multiple-of-16 length, turned into bytes with
 * Encoding.Default, and cycled by ArrayFromKey inside CreateAESProvider. The IV is fixed at zero
 * bytes, so decryption needs nothing but the phrase. Before encryption the characters in Umlauts
 * are swapped for entity-like ASCII text, and DecryptString swaps them back.
 */
namespace NorriZo.Framework.Encryption
{
    using System.Collections.Generic;
    using System.IO;
    using System.Security.Cryptography;
    using System.Text;
    using NorriZo.Framework.Basis.Extensions;

    /// <summary>
    /// Encoding AES128 mit PKCS7
    /// </summary>
    public static partial class AES128
    {
        /// <summary>
        /// The plain text is UTF-8 encoded after the replacements, and the result is Base64 of the
        /// cipher bytes alone, with no IV stored alongside.
        /// </summary>
        public static string EncryptString(string plainSourceStringToEncrypt, string passPhrase)
        {
            // in einen der berechenbaren Zustände bringen
            var laenge = passPhrase.Length + (16 - (passPhrase.Length % 16));
            // laenge is always the next multiple of 16 above the phrase length: 5 gives 5 + 11 =
            // 16, 16 gives 16 + 16 = 32, and 0 gives 16.
            passPhrase = passPhrase.TrimConstLength(laenge);

            // Eleven fixed replacements from the Umlauts table, applied in index order 0 to 10.
            plainSourceStringToEncrypt = plainSourceStringToEncrypt.Replace(Umlauts[0].String, Umlauts[0].Replacement)
                                                                   .Replace(Umlauts[1].String, Umlauts[1].Replacement)
                                                                   .Replace(Umlauts[2].String, Umlauts[2].Replacement)
                                                                   .Replace(Umlauts[3].String, Umlauts[3].Replacement)
                                                                   .Replace(Umlauts[4].String, Umlauts[4].Replacement)
                                                                   .Replace(Umlauts[5].String, Umlauts[5].Replacement)
                                                                   .Replace(Umlauts[6].String, Umlauts[6].Replacement)
                                                                   .Replace(Umlauts[7].String, Umlauts[7].Replacement)
                                                                   .Replace(Umlauts[8].String, Umlauts[8].Replacement)
                                                                   .Replace(Umlauts[9].String, Umlauts[9].Replacement)
                                                                   .Replace(Umlauts[10].String, Umlauts[10].Replacement);


            // The key bytes depend on Encoding.Default, so encryption and decryption must run with
            // the same default encoding for phrases containing non-ASCII characters to yield the
            // same key.
            using (AesCryptoServiceProvider AesProvider = CreateAESProvider(Encoding.Default.GetBytes(passPhrase)))
            {
                byte[] plainSource = Encoding.UTF8.GetBytes(plainSourceStringToEncrypt);
                ICryptoTransform aesEncryptor = AesProvider.CreateEncryptor();

                MemoryStream ms = new MemoryStream();
                using (CryptoStream cs = new CryptoStream(ms, aesEncryptor, CryptoStreamMode.Write)) {
                    cs.Write(plainSource, 0, plainSource.Length);
                    // FlushFinalBlock writes the PKCS7-padded last block into ms; without it
                    // ToArray would lack the final block.
                    cs.FlushFinalBlock();
                    // The cipher length is the plain byte count rounded up to the next multiple of
                    // 16, with a full extra block when already aligned: 5 bytes give 16 cipher
                    // bytes (24 Base64 characters), and 16 bytes give 32.
                    byte[] CipherBytes = ms.ToArray();
                    return System.Convert.ToBase64String(CipherBytes);
                }
            }
        }

        public static string DecryptString(string base64StringToDecrypt, string passPhrase)
        {
            // A null input returns an empty string before the pass phrase is touched; invalid
            // Base64 makes Convert.FromBase64String throw a FormatException.
            if (base64StringToDecrypt == null)
            {
                return string.Empty;
            }
            // in einen der berechenbaren Zustände bringen
            var laenge = passPhrase.Length + (16 - (passPhrase.Length % 16));
            // Must be prepared exactly as in EncryptString, or a different key results.
            passPhrase = passPhrase.TrimConstLength(laenge);

            using (AesCryptoServiceProvider AesProvider = AES128.CreateAESProvider(Encoding.Default.GetBytes(passPhrase)))
            {
                byte[] CipherString = System.Convert.FromBase64String(base64StringToDecrypt);
                using ICryptoTransform aesDecryptor = AesProvider.CreateDecryptor();

                MemoryStream ms = new MemoryStream(CipherString, 0, CipherString.Length);
                using CryptoStream cs = new CryptoStream(ms, aesDecryptor, CryptoStreamMode.Read);

                // StreamReader reads UTF-8 by default, matching the encoding EncryptString used
                // for the plain bytes.
                var s = new StreamReader(cs).ReadToEnd();

                // Reverses the replacements of EncryptString, walking the table in the same index
                // order.
                return s.Replace(Umlauts[0].Replacement, Umlauts[0].String)
                        .Replace(Umlauts[1].Replacement, Umlauts[1].String)
                        .Replace(Umlauts[2].Replacement, Umlauts[2].String)
                        .Replace(Umlauts[3].Replacement, Umlauts[3].String)
                        .Replace(Umlauts[4].Replacement, Umlauts[4].String)
                        .Replace(Umlauts[5].Replacement, Umlauts[5].String)
                        .Replace(Umlauts[6].Replacement, Umlauts[6].String)
                        .Replace(Umlauts[7].Replacement, Umlauts[7].String)
                        .Replace(Umlauts[8].Replacement, Umlauts[8].String)
                        .Replace(Umlauts[9].Replacement, Umlauts[9].String)
                        .Replace(Umlauts[10].Replacement, Umlauts[10].String);
            }
        }

        /// <summary>
        /// A character that Encoding.ASCII can't carry and the ASCII text that stands for it
        /// while the string is encrypted.
        /// </summary>
        private struct Umlaut
        {
            public string String;
            public string Replacement;

            public Umlaut(string s, string replacement)
            {
                String = s;
                Replacement = replacement;
            }
        }

        /// <summary>
        /// Both methods address these eleven entries by fixed index 0 to 10, so adding an entry
        /// also means adding a Replace call in each method.
        /// </summary>
        private static readonly Umlaut[] Umlauts =
        {
            new Umlaut("ä", "&auml;"), new Umlaut("ö", "&ouml;"), new Umlaut("ü", "&uuml;"),
            new Umlaut("Ä", "&Auml;"), new Umlaut("Ö", "&Ouml;"), new Umlaut("Ü", "&Uuml;"),
            new Umlaut("ß", "&szlig;"), new Umlaut("€", "&euro;"), new Umlaut("§", "&sect;"),
            new Umlaut("°", "&deg;"), new Umlaut("µ", "&micro;")
        };

        private static AesCryptoServiceProvider CreateAESProvider(byte[] keyBytes)
        {
            AesCryptoServiceProvider AesProvider = new AesCryptoServiceProvider();
            // BlockSize and KeySize are set before Key, so the 16-byte array from ArrayFromKey
            // matches the configured key size.
            AesProvider.BlockSize = 128;
            AesProvider.KeySize = 128;
            AesProvider.Mode = CipherMode.CBC;
            AesProvider.Padding = PaddingMode.PKCS7;
            AesProvider.GenerateIV();
            // The IV generated above is replaced at once by 16 zero bytes, which both methods
            // share; equal plain text under the same phrase therefore gives equal cipher text.
            AesProvider.IV = new byte[16];
            byte[] key = ArrayFromKey(keyBytes, AesProvider); // dynamisches Key-Array generieren
            AesProvider.Key = key;
            return AesProvider;
        }

        private static byte[] ArrayFromKey(byte[] keyBytes, SymmetricAlgorithm aesProvider)
        {
            var tmpKeyByteArray = new List<byte>();

            // LegalKeySizes[0].MinSize is 128 bits for AES, so the loop runs 16 times, with i
            // going 0, 8, …, 120 and i / 8 indexing bytes 0 to 15.
            for (int i = 0; i < aesProvider.LegalKeySizes[0].MinSize; i = i + 8)
            {
                // The modulo cycles short inputs: with 10 key bytes the key is bytes 0 to 9
                // followed by bytes 0 to 5, while with 20 only the first 16 are used; an empty
                // array makes the modulo throw a DivideByZeroException.
                tmpKeyByteArray.Add(keyBytes[(i / 8) % keyBytes.Length]);
            }
            var keyByteArray = tmpKeyByteArray.ToArray();
            return keyByteArray;
        }
    }
}
