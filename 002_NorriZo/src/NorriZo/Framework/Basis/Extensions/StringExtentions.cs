/*
 * String helper extensions, plus two WinForms TreeView helpers. They cover lenient number and date
 * parsing with defaults, fixed-width padding, timestamped log appending, culture-aware Replace and
 * Contains overloads, and XML serialization through XmlSerializer. There are also thin wrappers
 * over the AES128 and HASH helpers and a seeded character-shift cipher. The methods hold no state
 * and do not call one another, except the generic XML deserializer, which delegates to the
 * Type-based overload. Unparsable numeric text yields the supplied default, and an unparsable date
 * yields null.
 */
using NorriZo.Framework.Encryption;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace NorriZo.Framework.Basis.Extensions
{
    public static class StringExtentions
    {
        /// <summary>
        /// Surrounding whitespace is trimmed and the current culture is used. For example, " 42 "
        /// gives 42, while null or "4x" gives iDefault.
        /// </summary>
        public static Int32 ToInt32(this string s, int iDefault = 0)
        {
            if (s == null)
                return iDefault;

            int i = iDefault;

            if (int.TryParse(s.Trim(), out i))
                return i;

            return iDefault;
        }

        /// <summary>
        /// Returns the last Length characters. A Length larger than the string, or a negative one,
        /// makes Substring throw ArgumentOutOfRangeException.
        /// </summary>
        public static string Right(this string s, int Length)
        {
            s = s.Substring(s.Length - Length);
            return s;
        }

        public static Int64 ToInt64(this string s, long iDefault = 0)
        {
            long i = iDefault;

            // s must not be null, since Trim is called on it before parsing.
            if (long.TryParse(s.Trim(), out i))
                return i;

            return iDefault;
        }

        public static double ToDouble(this string s, double dDefault = 0)
        {
            double i = dDefault;

            // Commas become dots before parsing with the invariant culture, so "3,5" and "3.5"
            // both give 3.5. Text such as 1.234,5 turns into 1.234.5, which fails and returns
            // dDefault.
            if (double.TryParse(s.Trim().Replace(',', '.'), System.Globalization.NumberStyles.Float | System.Globalization.NumberStyles.AllowThousands, System.Globalization.CultureInfo.InvariantCulture, out i))
                return i;

            return dDefault;
        }

        public static void ToLog(this string s, string Logfile = null)
        {
            try
            {
                string sLogFile = null;

                // A relative name, so the default log lands in the current working directory and
                // is named after the entry assembly's module.
                if (Logfile == null)
                    sLogFile = Assembly.GetEntryAssembly().ManifestModule.Name + ".log";
                else
                    sLogFile = Logfile;

                // Each call opens the file in append mode, writes one "[yyyy.MM.dd HH:mm:ss] text"
                // line and closes it again. Any failure is swallowed by the empty catch.
                using (StreamWriter sw = new StreamWriter(sLogFile, true, System.Text.Encoding.Default))
                {
                    sw.WriteLine("[" + DateTime.Now.ToString("yyyy.MM.dd HH:mm:ss") + "] " + s);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// immer mit Padding String rausgeben!
        /// </summary>
        public static string TrimConstLength(this string Text, int Zeichenanzahl, char Fuellzeichen = ' ')
        {
            if (Text == null)
                return null;

            // The result is always exactly Zeichenanzahl characters long: longer text is cut,
            // shorter text is padded on the right. For example, "abc" with width 5 and '.' gives
            // "abc..".
            string pFormattedString = Text.Length > Zeichenanzahl ? Text.Substring(0, Zeichenanzahl) : Text;

            for (int i = Text.Length; i < Zeichenanzahl; i++)
            {
                pFormattedString += Fuellzeichen.ToString();
            }
            return pFormattedString;
        }

        public static DateTime? ToDateTime(this string s, string sFormat = "dd.MM.yyyy")
        {
            if (string.IsNullOrEmpty(s))
                return null;

            try
            {
                // A null provider means the current culture. Text that does not match sFormat
                // exactly throws and ends up as null.
                DateTime dtReturn = DateTime.ParseExact(s, sFormat, null);

                // A parse that lands exactly on DateTime.MinValue is reported as null as well.
                if (dtReturn > DateTime.MinValue)
                    return dtReturn;

                return null;
            }
            catch
            {
                return null;
            }
        }

        public static List<TreeNode> GetAllNodes(this TreeView _self)
        {
            List<TreeNode> nodes = new List<TreeNode>();
            // Depth-first pre-order: each root comes first, followed by all of its descendants,
            // before the next root.
            foreach (TreeNode node in _self.Nodes)
            {
                nodes.AddRange(node.GetAllNodes());
            }
            return nodes;
        }

        public static List<TreeNode> GetAllNodes(this TreeNode _self)
        {
            List<TreeNode> nodes = new List<TreeNode>();
            // The node itself is added before its children's subtrees, so the recursion depth
            // equals the tree depth.
            nodes.Add(_self);
            foreach (TreeNode node in _self.Nodes)
            {
                nodes.AddRange(node.GetAllNodes());
            }
            return nodes;
        }

        public static string EncryptAES128(this string s, string sKey)
        {
            // Only forwards the call. Key handling and output format are decided by AES128.
            return AES128.EncryptString(s, sKey);
        }

        public static string DecryptAES128(this string s, string sKey)
        {
            return AES128.DecryptString(s, sKey);
        }

        public static string Sha1Hash(this string s)
        {
            // Passes Encoding.ASCII to HASH.GetSHA1.
            return HASH.GetSHA1(s, Encoding.ASCII);
        }

        /// <summary>
        /// Each character in 32..122 is shifted by a value from a Random seeded with iPassword. The
        /// shift is added when encoding and subtracted when decoding. Other characters pass through
        /// unchanged and draw no number. Decoding therefore needs the same seed and the same draw
        /// order.
        /// </summary>
        public static string Encrypt(this string s, int iPassword, bool bDecode)
        {
            int i = 0;
            int ascii = 0;
            int offset = 0;

            string sReturn = null;

            if (bDecode)
            {
                offset = -1;
            }
            else
            {
                offset = 1;
            }

            Random r = new Random(iPassword);
            sReturn = "";

            for (i = 0; i < s.Length; i++)
            {
                ascii = Convert.ToInt32(s[i]);

                if (ascii >= 32 && ascii <= 122)
                {
                    // Example: encoding 'A' (65) with a draw of 60 gives 125, which lies above
                    // 122.
                    ascii = ascii + (offset * r.Next(90));

                    if (ascii < 32 || ascii > 122)
                    {
                        // This wraps the value back into the range. The example 125 becomes 125-91
                        // = 34. Decoding 34 with the same draw gives -26, and -26+91 = 65 restores
                        // 'A'.
                        ascii = ascii - (offset * 91);
                    }
                }
                sReturn = sReturn + ((char)ascii).ToString();
            }

            return sReturn;
        }

        public static string NormalizeFileName(this string val, string switchTo = "_")
        {
            // Only these nine characters are replaced. Double quotes and control characters are
            // kept.
            return val
                .Replace("/", switchTo)
                .Replace("\\", switchTo)
                .Replace(":", switchTo)
                .Replace("*", switchTo)
                .Replace("%", switchTo)
                .Replace("?", switchTo)
                .Replace("<", switchTo)
                .Replace(">", switchTo)
                .Replace("|", switchTo);
        }

        public static string Left(this string value, int maxLength)
        {
            if (string.IsNullOrEmpty(value)) return value;
            // A negative maxLength is treated as its absolute value, so Left(s, -3) acts like
            // Left(s, 3).
            maxLength = Math.Abs(maxLength);
            return (value.Length <= maxLength ? value : value.Substring(0, maxLength));
        }

        public static string Replace(this string source, string oldString, string newString, StringComparison comp)
        {
            int index = source.IndexOf(oldString, comp);
            // An empty old text matches everywhere and is not replaced.
            bool bFound = index >= 0 && oldString.Length > 0;
            while (bFound)
            {
                // Remove the old text.
                source = source.Remove(index, oldString.Length);

                // Insert the new text.
                source = source.Insert(index, newString);
                // The search resumes after the inserted text, so a newString that contains
                // oldString cannot loop. Example: replacing "a" with "aa" in "aXa" gives "aaXaa".
                index = source.IndexOf(oldString, index + newString.Length, comp);
                bFound = index >= 0;
            }

            return source;
        }

        public static string XmlSerializeToString(this object objectInstance)
        {
            // Uses the runtime type, so members of a derived class are included. A null instance
            // throws on GetType.
            XmlSerializer serializer = new XmlSerializer(objectInstance.GetType());
            StringBuilder sb = new StringBuilder();

            using (TextWriter writer = new StringWriter(sb))
            {
                serializer.Serialize(writer, objectInstance);
            }

            return sb.ToString();
        }

        public static T XmlDeserializeFromString<T>(this string objectData)
        {
            return (T)XmlDeserializeFromString(objectData, typeof(T));
        }        

        public static object XmlDeserializeFromString(this string objectData, Type type)
        {
            // The XML root must match what XmlSerializer expects for the given type, otherwise
            // Deserialize throws.
            XmlSerializer serializer = new XmlSerializer(type);

            object result;

            using (TextReader reader = new StringReader(objectData))
            {
                result = serializer.Deserialize(reader);
            }

            return result;
        }

        public static bool Contains(this string source, string toCheck, StringComparison comp)
        {
            // For a null source, ?. yields null, and null >= 0 is false, so the result is false
            // instead of an exception.
            return source?.IndexOf(toCheck, comp) >= 0;
        }
    }
}
