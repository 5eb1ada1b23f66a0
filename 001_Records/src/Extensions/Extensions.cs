/*
 * Converts strings to arrays with one byte per character and back, optionally adding AES128 string
 * encryption. ToByteArray puts "§" before certain characters, encrypts the text, adds "$" and
 * narrows each character to a byte. ToString widens the bytes back to characters, decrypts them
 * and removes the same escapes. Without a key, ToString instead maps a separate set of "§"
 * sequences back to the same punctuation.
 */
using System;
using Encryption;
using System.Dynamic;

namespace Extensions
{
    public static class Extensions
    {
        public static byte[] ToByteArray(string s)
        {
            return Extensions.ToByteArray(s, null);
        }

        /// <summary>
        /// TryParse overwrites i, so any failed parse, such as null or "12a", returns iDefault.
        /// </summary>
        public static int ToInt32(this string s, int iDefault = 0)
        {
            int i = iDefault;
            bool b = Int32.TryParse(s, out i);
            if (!b)
                return iDefault;
            return i;
        }

        public static byte[] ToByteArray(string s, string Key)
        {
            if (Key != null && Key.Length > 0)
            {
                // Each escape puts "§" before the character, so "a&b" becomes "a§&b". ToString
                // removes the escapes in the same pairs after it decrypts.
                s = s.Replace("&", "§&").Replace(">", "§>");
                s = s.Replace("<", "§<").Replace("\"", "§\"");
                s = s.Replace("'", "§'").Replace(")", "§)");
                s = s.Replace("(", "§(").Replace(Records.Strings.ec(23575), Records.Strings.ec(23578));
                s = s.Replace(Records.Strings.ec(23595), Records.Strings.ec(23598)).Replace(Records.Strings.ec(23615), Records.Strings.ec(23618));
                s = s.Replace(Records.Strings.ec(23631), Records.Strings.ec(23634));

                s = Encryption.AES128.EncryptString(s, Key);
                // "$" is not a Base64 character. ToString passes every received byte to the
                // decryption, so a "$" left in the data makes decoding fail, and the catch then
                // returns the text undecrypted.
                s += "$";
            }

            byte[] bytes = new byte[s.Length];
            for (int i = 0; i < s.Length; i++)
            {
                // One byte a character: a character beyond one byte goes as a question mark.
                bytes[i] = s[i] <= 255 ? Convert.ToByte(s[i]) : (byte)'?';
            }
            return bytes;
        }

        public static string ToString(byte[] data, int received)
        {
            return Extensions.ToString(data, received, null);
        }

        public static string ToString(byte[] data, int received, string Key)
        {
            string s = "";
            try
            {
                // Each byte becomes the character with the same code, which reverses the narrowing
                // in ToByteArray. Only the first received bytes are read, so data may be a larger
                // buffer.
                for (Int32 i = 0; i < received; i++)
                {
                    s += ((Char)data[i]).ToString();
                }
                if (Key != null && Key.Length > 0)
                {
                    return Encryption.AES128.DecryptString(s, Key).Replace("§&", "&").Replace("§>", ">")
                                                                  .Replace("§<", "<").Replace("§\"", "\"")
                                                                  .Replace("§'", "'").Replace("§)", ")")
                                                                  .Replace("§(", "(").Replace(Records.Strings.ec(23578), Records.Strings.ec(23575))
                                                                  .Replace(Records.Strings.ec(23598), Records.Strings.ec(23595)).Replace(Records.Strings.ec(23618), Records.Strings.ec(23615))
                                                                  .Replace(Records.Strings.ec(23634), Records.Strings.ec(23631));
                }
                else
                {
                    s = s.Replace("§ä", "&").Replace("§ö", ">")
                          .Replace("§ü", "<").Replace("§Ä", "\"")
                          .Replace("§Ö", "'").Replace("§Ü", ")")
                          .Replace("§ß", "(");
                    return s;
                }
            }
            catch
            {
                // Any failure while decoding or decrypting returns the text built so far, without
                // unescaping.
                return s;
            }
        }

        public static void DBAccess()
        {
        }

        public static string ToAES128(this string s, string key)
        {
            return AES128.EncryptString(s, key);
        }
    }
}
