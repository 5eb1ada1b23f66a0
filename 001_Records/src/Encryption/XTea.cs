using System;
using System.Linq;
using System.Text;

namespace Encryption
{
    /// <summary>
    /// The XTea class contains methods to encrypt and decrypt data 
    /// using the XTEA encryption algorithm.
    /// </summary>
    public class XTea
    {
        /// <summary>
        /// Encrypt a string using XTEA encryption. The string is null byte padded to an even  
        /// length in bytes before encryption.
        /// </summary>
        /// <param name="Data">Data to be Encrypted</param>
        /// <param name="Key">The Key to Encrypt the Data With</param>
        /// <returns>An Encrypted String</returns>
        public string Encrypt(string Data, string Key)
        {
            if (Data.Length == 0) throw new ArgumentException("No Data");

            uint[] Sub_Keys = FormatKey(Key);

            //  Null pad the end of the data if its length in bytes is odd.

            if ((System.Text.Encoding.Default.GetByteCount(Data) % 2) != 0)
                Data = Data + "\0";

            //  Convert the data into a Byte array
            byte[] ByteArray = System.Text.Encoding.Default.GetBytes(Data);

            string EncryptedData = string.Empty;

            uint[] TempData = new uint[2];

            // Get the encrypted string
            //   Each pass reads in 2 bytes, one per 32bit half of the block to encrypt

            for (int Counter = 0; Counter < ByteArray.Length; Counter = Counter + 2)
            {
                // Odd byte counts were padded above, so Counter + 1 is always in range. Each
                // 32-bit half carries only one byte, so every 2 input bytes become 8 output
                // characters: 10 bytes give 5 blocks and 40 characters.
                TempData[0] = ByteArray[Counter];
                TempData[1] = ByteArray[Counter + 1];
                EncryptDataBlock(TempData, Sub_Keys);
                // Each uint becomes four characters in the range 0 to 255, which Decrypt reads
                // back with ConvertStringToUInt.
                EncryptedData = EncryptedData + Util.ConvertUIntToString(TempData[0]) + Util.ConvertUIntToString(TempData[1]);
            }

            return EncryptedData;
        }


        /// <summary>
        /// Dencrypt an XTEA encrypted string
        /// </summary>
        /// <param name="Data">Data to be Decrypted</param>
        /// <param name="Key">The Key to be used to Decrypt the Data</param>
        /// <returns>A Decrypted String</returns>
        public string Decrypt(string Data, string Key)
        {
            uint[] Sub_Keys = FormatKey(Key);

            int Current = 0;

            uint[] TempData = new uint[2];

            // Every 8 characters decode to 2 bytes. A length that is not a multiple of 8 makes
            // Substring throw on the last block. Empty Data gives an empty string, and the
            // trailing-null check then throws. Data that itself ends in a null loses that null.
            byte[] ByteArray = new byte[Data.Length / 8 * 2];

            //  Decrypt the data and place it into the byte array

            // For Each pass of the loop an 8 character block of data to be decrypted is read from the 
            // Data input string.
            for (int Counter = 0; Counter < Data.Length; Counter = Counter + 8)
            {
                TempData[0] = Util.ConvertStringToUInt(Data.Substring(Counter, 4));
                TempData[1] = Util.ConvertStringToUInt(Data.Substring(Counter + 4, 4));
                DecryptDataBlock(TempData, Sub_Keys);
                // The cast keeps the low byte. Blocks from Encrypt only ever held one byte per
                // half.
                ByteArray[Current++] = (byte)TempData[0];
                ByteArray[Current++] = (byte)TempData[1];
            }

            //  Convert the byte array into a string
            string Val = System.Text.Encoding.Default.GetString(ByteArray, 0, ByteArray.Length);

            //  Remove a trailing Null from the string and return the result
            if (Val[Val.Length - 1] == '\0')
                Val = Val.Substring(0, Val.Length - 1);

            return Val;
        }


        /// <summary>
        /// Creates a four digit unsigned integer array from a 16 character key string.
        /// This array is used as the keys by the encryption algorithm.
        /// </summary>
        /// <param name="Key">16 Character key</param>
        /// <returns>A four digit unsigned integer array</returns>
        public uint[] FormatKey(string Key)
        {
            if (Key.Length == 0) throw new ArgumentException("No Key");

            //  Make sure that the key is at least 16 bytes and only 16 bytes.
            Key = Key.PadRight(16, ' ').Substring(0, 16);

            //  Create an 4 uint array from the key string

            uint[] uiArray = new uint[4];
            // The key was space-padded or cut to 16 characters above, so the four uints always
            // fill exactly: "abc" becomes "abc" plus 13 spaces.
            int Index = 0;
            for (int Counter = 0; Counter < Key.Length; Counter = Counter + 4)
                uiArray[Index++] = Util.ConvertStringToUInt(Key.Substring(Counter, 4));

            return uiArray;
        }

        /// <summary>
        /// Encrypts 64 bits using the Extended TEA algorithm
        /// </summary>
        /// <param name="v">64 Bit array of data to encrypt</param>
        /// <param name="k">The encryption sub-keys </param>
        private void EncryptDataBlock(uint[] v, uint[] k)
        {
            // 32 cycles of two half-rounds each. The uint arithmetic wraps modulo 2^32. Changing
            // delta, the cycle count or the key indexing makes existing data undecryptable.
            uint v0 = v[0];
            uint v1 = v[1];
            uint sum = 0;

            // This is delta a key schedule constant  
            uint delta = 0x9e3779b9;

            // Number of cycles 
            uint cnt = 32;

            // Basic cycle start  
            while (cnt-- > 0)
            {
                v0 += (((v1 << 4) ^ (v1 >> 5)) + v1) ^ (sum + k[sum & 3]);
                sum += delta;
                v1 += (((v0 << 4) ^ (v0 >> 5)) + v0) ^ (sum + k[(sum >> 11) & 3]);
            }

            v[0] = v0;
            v[1] = v1;
        }

        /// <summary>
        /// Decrypts 64 bits using the Extended TEA algorithm
        /// </summary>
        /// <param name="v">64 Bit array of data to Decrypt</param>
        /// <param name="k">The Decryption sub-keys </param>
        private void DecryptDataBlock(uint[] v, uint[] k)
        {
            uint v0 = v[0];
            uint v1 = v[1];
            // 0xC6EF3720 is delta * 32 modulo 2^32, the sum after 32 encryption cycles. The rounds
            // run backwards, with v1 undone before v0.
            uint sum = 0xC6EF3720;
            uint delta = 0x9e3779b9;

            // Number of cycles

            uint cnt = 32;

            // Basic cycle start
            while (cnt-- > 0)
            {
                v1 -= (((v0 << 4) ^ (v0 >> 5)) + v0) ^ (sum + k[(sum >> 11) & 3]);
                sum -= delta;
                v0 -= (((v1 << 4) ^ (v1 >> 5)) + v1) ^ (sum + k[sum & 3]);
            }
            v[0] = v0;
            v[1] = v1;
        }
    }
}
