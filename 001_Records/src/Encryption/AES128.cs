using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace Encryption
{
    /// <summary>
    /// Passphrase-based AES-128 in CBC mode with PKCS7 padding. Every call builds its own provider
    /// through NewAesProvider, so encryption and decryption with the same passphrase use the same
    /// key and IV.
    /// </summary>
    public class AES128
    {

        public static string EncryptString(string plainSourceStringToEncrypt, string passPhrase)
        {
            // The key bytes come from Encoding.Default, so the decrypting side must use the same
            // default encoding for a passphrase with non-ASCII characters.
            using (var aesAlg = NewAesProvider(System.Text.Encoding.Default.GetBytes(passPhrase)))
            {
                //convert the string into an array of bytes so that the encryption 
                //function can work with it
                byte[] plainText = System.Text.Encoding.UTF8.GetBytes(plainSourceStringToEncrypt);

                //create an encryptor
                ICryptoTransform encryptor = aesAlg.CreateEncryptor();

                //a memory stream to hold the encrypted bytes
                using (MemoryStream memoryStream = new MemoryStream())
                {
                    //a stream which wraps the memorystream.
                    //the encryptor is added, and is specified that we will 
                    //be using this stream for writing
                    using (CryptoStream cryptoStream =
                   new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write))
                    {

                        // FlushFinalBlock writes the last padded block. Reading memoryStream
                        // before it would lose up to 16 bytes. The output is always a multiple of
                        // 16: 5 bytes become 16, and 16 bytes become 32.
                        cryptoStream.Write(plainText, 0, plainText.Length);
                        cryptoStream.FlushFinalBlock();

                        //the encrypted result in bytes
                        byte[] encryptedBytes = memoryStream.ToArray();

                        //Convert the encrypted bytes to a base64 encoded string
                        return Convert.ToBase64String(encryptedBytes);
                    }
                }
            }
        }
        /// <summary>
        /// The StreamReader reads UTF-8 unless it finds a byte order mark, which matches
        /// EncryptString. Input that is not Base64 throws FormatException. A wrong passphrase
        /// usually fails the padding check with a CryptographicException.
        /// </summary>
        public static string DecryptString(string base64StringToDecrypt, string passphrase)
        {
            using (var aesAlg = NewAesProvider(System.Text.Encoding.Default.GetBytes(passphrase)))
            {
                //convert the base64 encoded string into bytes
                byte[] encryptedBytes = Convert.FromBase64String(base64StringToDecrypt);

                //create a decryptor
                ICryptoTransform decryptor = aesAlg.CreateDecryptor();

                //wrap the encrypted bytes into a memory stream
                using (MemoryStream memoryStream =
               new MemoryStream(encryptedBytes, 0, encryptedBytes.Length))
                {
                    //wrap it in a crypostream to perform the decryption
                    using (CryptoStream cryptoStream =
                       new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Read))
                    {
                        //use a stream reader to return a string rather than bytes
                        return new StreamReader(cryptoStream).ReadToEnd();
                    }
                }
            }
        }

        public static byte[] EncryptData(byte[] sourceBytes, string passPhrase)
        {
            using (var aesAlg = NewAesProvider(System.Text.Encoding.Default.GetBytes(passPhrase)))
            {
                //create an encryptor
                ICryptoTransform encryptor = aesAlg.CreateEncryptor();

                //a memory stream to hold the encrypted bytes
                using (MemoryStream memoryStream = new MemoryStream())
                {
                    //a stream which wraps the memorystream.
                    //the encryptor is added, and is specified that we will 
                    //be using this stream for writing
                    using (CryptoStream cryptoStream =
                   new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write))
                    {
                        cryptoStream.Write(sourceBytes, 0, sourceBytes.Length);
                        cryptoStream.FlushFinalBlock();
                        byte[] encryptedBytes = memoryStream.ToArray();
                        return encryptedBytes;
                    }
                }
            }
        }



        public static byte[] DecryptData(byte[] RawBytes, string passphrase)
        {
            using (var aesAlg = NewAesProvider(System.Text.Encoding.Default.GetBytes(passphrase)))
            {
                //create a decryptor
                ICryptoTransform decryptor = aesAlg.CreateDecryptor();

                //wrap the encrypted bytes into a memory stream
                using (MemoryStream memoryStream =
               new MemoryStream(RawBytes, 0, RawBytes.Length))
                {
                    //wrap it in a crypostream to perform the decryption
                    using (CryptoStream cryptoStream =
                       new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Read))
                    {

                        // PKCS7 adds 1 to 16 bytes, so the ciphertext length is always enough room
                        // for the plaintext. For example, 32 cipher bytes holding 20 plain bytes
                        // fill 20 bytes, and the resize cuts the array to 20.
                        byte[] decryptedBytes = new byte[memoryStream.Length];
                        int decryptedByteCount = 0, read;
                        // Read may return fewer bytes than asked, so keep reading until it returns
                        // 0.
                        while ((read = cryptoStream.Read(decryptedBytes,
                       decryptedByteCount, decryptedBytes.Length - decryptedByteCount)) > 0)
                            decryptedByteCount += read;
                        Array.Resize(ref decryptedBytes, decryptedByteCount);

                        return decryptedBytes;
                    }
                }
            }
        }

        /// <summary>
        /// Every setting here must be the same for encryption and decryption, or old data can no
        /// longer be read.
        /// </summary>
        private static AesCryptoServiceProvider NewAesProvider(byte[] passPhrase)
        {
            var aesAlg = new AesCryptoServiceProvider();
            aesAlg.BlockSize = 128;
            aesAlg.KeySize = 128;
            aesAlg.Mode = CipherMode.CBC;
            aesAlg.Padding = PaddingMode.PKCS7;
            aesAlg.GenerateIV();
            aesAlg.IV = new byte[16];
            

            // The key is assigned after KeySize, so its 16 bytes match the configured size.
            var key = DeriveKeyFromPassword(passPhrase, aesAlg);
            aesAlg.Key = key;
            return aesAlg;
        }

        /// <summary>
        /// Repeats the password bytes in a cycle until there are MinSize bits of the first legal
        /// key size; for AES that is 128 bits, or 16 bytes. "abc" gives a,b,c,a,b,c,... up to 16
        /// bytes. An empty password throws DivideByZeroException at the modulo.
        /// </summary>
        private static byte[] DeriveKeyFromPassword(byte[] password, SymmetricAlgorithm algorithm)
        {
            var holder = new System.Collections.Generic.List<byte>();
            for (int i = 0; i < algorithm.LegalKeySizes[0].MinSize; i += 8)
            {
                holder.Add(password[(i / 8) % password.Length]);
            }
            byte[] retVal = holder.ToArray();
            return retVal;
        }
    }
}
