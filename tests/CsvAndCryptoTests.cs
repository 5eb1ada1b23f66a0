using System;
using System.IO;
using System.Text;
using System.Xml;
using NorriZo.Framework.Basis.Extensions;
using NorriZo.Framework.Basis.Utilities;
using NorriZo.Framework.Basis.Utilities.CsvHelper;
using NorriZo.Framework.Encryption;
using Xunit;

namespace Tests
{
    /// <summary>
    /// CSV files (002 CsvFile) and the library's encryption (002 AES128, HASH, Encrypt, XmlFile).
    /// </summary>
    public class CsvAndCryptoTests : IDisposable
    {
        /// <summary>
        /// Header plus two records. Blank lines are skipped, quotes protect a comma and a line
        /// break, and "" is an escaped quote. The second record has only two fields.
        /// </summary>
        private const string Csv = "Name,Ort,Betrag\r\nMüller,\"Bonn, Rhein\",12\r\n\r\n\"Sa\"\"ge\",\"Köln\nSüd\"\r\n\r\n";

        /// <summary>
        /// GetTempFileName already creates the empty file, and Dispose removes it after each test.
        /// </summary>
        private readonly string _file = Path.GetTempFileName();

        public void Dispose()
        {
            File.Delete(_file);
        }

        [Fact]
        public void CsvFileWithHeaderIsReadByIndexAndByName()
        {
            File.WriteAllText(_file, Csv, Encoding.UTF8);
            CsvFile csv = new CsvFile();

            csv.Populate(_file, true);

            Assert.Equal(new[] { "Name", "Ort", "Betrag" }, csv.Headers);
            Assert.Equal(2, csv.RecordCount);
            Assert.Equal("Müller", csv[0, 0]);
            Assert.Equal("Bonn, Rhein", csv[0, "Ort"]);
            Assert.Equal("12", csv[0, "Betrag"]);
            Assert.Equal("Sa\"ge", csv[1, "Name"]);
            Assert.Equal("Köln\nSüd", csv[1, 1]);
        }

        [Fact]
        public void CsvFileWithoutHeaderNamesTheColumnsAndKeepsTheFirstRow()
        {
            CsvFile csv = new CsvFile();
            csv.Populate(true, "a,b\r\n1,2\r\n");

            // A second Populate replaces the first data. Fields come back trimmed: " x " as "x".
            csv.Populate(false, " x , y \n 3 ,4", true);

            Assert.Equal(new[] { "ColName0", "ColName1" }, csv.Headers);
            Assert.Equal(2, csv.RecordCount);
            Assert.Equal("x", csv[0, "ColName0"]);
            Assert.Equal("3", csv[1, 0]);
        }

        [Fact]
        public void CsvFileIndexErrors()
        {
            CsvFile csv = new CsvFile();
            csv.Populate(true, Csv);

            Assert.Throws<IndexOutOfRangeException>(() => csv[2]);
            Assert.Throws<IndexOutOfRangeException>(() => csv[2, 0]);
            Assert.Throws<IndexOutOfRangeException>(() => csv[0, 3]);
            // A negative row gives ArgumentOutOfRangeException, not IndexOutOfRangeException, and
            // column names are case-sensitive.
            Assert.Throws<ArgumentOutOfRangeException>(() => csv[-1, 0]);
            Assert.Throws<ArgumentException>(() => csv[0, "ort"]);
            // Record 1 has no third field.
            Assert.Throws<IndexOutOfRangeException>(() => csv[1, "Betrag"]);
            Assert.Throws<IndexOutOfRangeException>(() => csv[1, 2] = "3");
        }

        [Fact]
        public void Aes128RoundTripKeepsUmlauts()
        {
            string text = "Müller & Söhne, Größe ÄÖÜ: 5 € § 3 ° µ";

            string cipher = AES128.EncryptString(text, "Kanzleischluessel");

            Assert.DoesNotContain("Müller", cipher);
            Assert.Equal(text, AES128.DecryptString(cipher, "Kanzleischluessel"));
            // A null cipher decrypts to an empty string rather than throwing.
            Assert.Equal(string.Empty, AES128.DecryptString(null, "Kanzleischluessel"));
        }

        [Fact]
        public void Sha1IsUpperCaseHexOfTheEncodedText()
        {
            // Uppercase hex of the 20-byte digest, 40 characters.
            Assert.Equal("A9993E364706816ABA3E25717850C26C9CD0D89D", HASH.GetSHA1("abc", Encoding.ASCII));
            Assert.Equal("DA39A3EE5E6B4B0D3255BFEF95601890AFD80709", HASH.GetSHA1("", Encoding.UTF8));
        }

        [Fact]
        public void EncryptWithNumberRoundTripsAndLeavesOtherCharactersAlone()
        {
            string text = "Kennwort {42} für ~Zugang zur Kanzlei";

            string coded = text.Encrypt(4711, false);

            Assert.NotEqual(text, coded);
            Assert.Equal(text, coded.Encrypt(4711, true));
            for (int i = 0; i < text.Length; i++)
            {
                // Characters outside 32..122 pass through unchanged: '{' is 123, '~' 126 and 'ü'
                // 252.
                if (text[i] < 32 || text[i] > 122)
                    Assert.Equal(text[i], coded[i]);
                else
                    Assert.InRange(coded[i], ' ', 'z');
            }
        }

        [Fact]
        public void XmlFileIsWrittenEncryptedAndReadBack()
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml("<Einstellungen><Kanzlei>Müller &amp; Söhne</Kanzlei></Einstellungen>");

            Assert.True(doc.writeEncryptedFile(_file, "geheim"));

            Assert.DoesNotContain("Kanzlei", File.ReadAllText(_file));
            Assert.Equal(doc.InnerXml, XmlFile.readEncryptedFile(_file, "geheim").InnerXml);
        }

        [Fact]
        public void XmlFileThatCannotBeReadGivesAnEmptyDocument()
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml("<Einstellungen><Kanzlei>Müller</Kanzlei></Einstellungen>");
            doc.writeEncryptedFile(_file, "geheim");

            // No password, a wrong password and a missing file all give an empty document instead
            // of an exception.
            Assert.Equal("", XmlFile.readEncryptedFile(_file).InnerXml);
            Assert.Equal("", XmlFile.readEncryptedFile(_file, "anderes").InnerXml);
            Assert.Equal("", XmlFile.readEncryptedFile(_file + ".fehlt", "geheim").InnerXml);
            // Writing into a folder that does not exist returns false.
            Assert.False(doc.writeEncryptedFile(Path.Combine(_file + ".fehlt", "x.xml"), "geheim"));
        }
    }
}
