/*
 * Packs four characters into a little-endian 32-bit value and unpacks them again, and turns a
 * string's SHA-1 digest into uppercase hex with no dashes. ConvertUIntToString reverses
 * ConvertStringToUInt when every character is 255 or below.
 */
using System;
using System.Linq;
using System.Text;
using System.Security.Cryptography;

namespace Encryption
{
    public class Util
    {
        public static UInt32 ConvertStringToUInt(string Input)
        {
            // Input needs at least four characters. Each character is shifted by eight times its
            // position, so "ABCD" gives 0x44434241.
            UInt32 uiResult = Input[0];
            uiResult += (UInt32)Input[1] << 8;
            uiResult += (UInt32)Input[2] << 16;
            uiResult += (UInt32)Input[3] << 24;
            return uiResult;
        }

        public static string ConvertUIntToString(UInt32 Input)
        {
            StringBuilder sbResult = new StringBuilder();
            sbResult.Append((char)(Input & 0xFF));
            sbResult.Append((char)((Input >> 8) & 0xFF));
            sbResult.Append((char)((Input >> 16) & 0xFF));
            sbResult.Append((char)((Input >> 24) & 0xFF));
            return sbResult.ToString();
        }

        public static string CalculateSHA1(string text, Encoding enc)
        {
            byte[] buffer = enc.GetBytes(text);
            using SHA1CryptoServiceProvider cryptoTransformSHA1 =
            new SHA1CryptoServiceProvider();
            string hash = BitConverter.ToString(
            cryptoTransformSHA1.ComputeHash(buffer)).Replace("-", "");
            return hash;
        }
    }
}
