using System;
using System.Text;
using Xunit;
using Aes001 = global::Encryption.AES128;
using Util001 = global::Encryption.Util;
using Wire = global::Extensions.Extensions;
using XTea001 = global::Encryption.XTea;

namespace Tests
{
    /// <summary>
    /// How the device server puts text on the wire (001 Extensions, Encryption).
    /// </summary>
    public class WireEncodingTests
    {
        [Fact]
        public void TextWithoutKeyGoesOverAsOneBytePerCharacter()
        {
            byte[] sent = Wire.ToByteArray("Akte 82703-30 für Müller");
            // The buffer is larger than the message; only the given length is read back.
            byte[] buffer = new byte[1024];
            Array.Copy(sent, buffer, sent.Length);

            // 24 characters give 24 bytes, so ü takes one byte, not two as in UTF-8.
            Assert.Equal(24, sent.Length);
            Assert.Equal("Akte 82703-30 für Müller", Wire.ToString(buffer, sent.Length));
        }

        [Fact]
        public void ReceivedTextWithoutKeyTurnsItsEscapesBack()
        {
            byte[] sent = Wire.ToByteArray("§äa§öb§üc§Äd§Öe§Üf§ß");

            // Each § pair decodes to one character: §ä to &, §ö to >, §ü to <, §Ä to ", §Ö to ',
            // §Ü to ), §ß to (. An empty key decodes the same way.
            Assert.Equal("&a>b<c\"d'e)f(", Wire.ToString(sent, sent.Length));
            Assert.Equal("&a>b<c\"d'e)f(", Wire.ToString(sent, sent.Length, ""));
        }

        [Fact]
        public void AnEmptyKeySendsThePlainText()
        {
            Assert.Equal(Wire.ToByteArray("a&b"), Wire.ToByteArray("a&b", ""));
        }

        [Fact]
        public void CharactersBeyondOneByteGoAsQuestionMarks()
        {
            Assert.Equal(Encoding.ASCII.GetBytes("5 ?"), Wire.ToByteArray("5 €"));
        }

        [Fact]
        public void ReceivedTextThatIsNotCipherTextIsReturnedAsItCame()
        {
            byte[] received = Encoding.ASCII.GetBytes("LOGIN 42 ?");

            // Input that is not cipher text under the key comes back unchanged.
            Assert.Equal("LOGIN 42 ?", Wire.ToString(received, received.Length, "schluessel"));
        }

        [Fact]
        public void Aes128StringRoundTrip()
        {
            string cipher = Aes001.EncryptString("Akte 82703-30/3235-51", "schluessel");

            Assert.NotEqual("Akte 82703-30/3235-51", cipher);
            Assert.Equal("Akte 82703-30/3235-51", Aes001.DecryptString(cipher, "schluessel"));
            // Characters beyond ASCII, such as the wire's escape mark, come back as they were.
            Assert.Equal("Grüße §(5 €)", Aes001.DecryptString(Aes001.EncryptString("Grüße §(5 €)", "schluessel"), "schluessel"));
        }

        [Fact]
        public void Aes128DataRoundTrip()
        {
            // 1000 is not a multiple of 16, so the last block is partial; values wrap modulo 256.
            byte[] data = new byte[1000];
            for (int i = 0; i < data.Length; i++)
                data[i] = (byte)(i * 7 + 1);

            byte[] cipher = Aes001.EncryptData(data, "schluessel");

            Assert.Equal(data, Aes001.DecryptData(cipher, "schluessel"));
        }

        [Theory]
        [InlineData("Akte12")]
        [InlineData("Akte123")]
        [InlineData("Müller")]
        public void XTeaRoundTrip(string text)
        {
            XTea001 xtea = new XTea001();

            string cipher = xtea.Encrypt(text, "schluessel");

            Assert.NotEqual(text, cipher);
            Assert.Equal(text, xtea.Decrypt(cipher, "schluessel"));
        }

        [Fact]
        public void XTeaKeyIsMadeSixteenCharactersLong()
        {
            XTea001 xtea = new XTea001();

            // Short keys count as padded with spaces to 16 characters, and longer keys are cut
            // after 16.
            Assert.Equal(xtea.Encrypt("Akte", "kurz"), xtea.Encrypt("Akte", "kurz            "));
            Assert.Equal(xtea.Encrypt("Akte", "0123456789abcdef"), xtea.Encrypt("Akte", "0123456789abcdefXYZ"));
        }

        [Fact]
        public void XTeaRefusesEmptyDataAndEmptyKey()
        {
            XTea001 xtea = new XTea001();

            Assert.Equal("No Data", Assert.Throws<ArgumentException>(() => xtea.Encrypt("", "schluessel")).Message);
            Assert.Equal("No Key", Assert.Throws<ArgumentException>(() => xtea.Encrypt("Akte", "")).Message);
            Assert.Equal("No Key", Assert.Throws<ArgumentException>(() => xtea.Decrypt("12345678", "")).Message);
        }

        [Fact]
        public void UtilPacksFourCharactersLowByteFirst()
        {
            string packed = Util001.ConvertUIntToString(0x12345678);

            // The lowest byte comes first: 0x12345678 becomes 0x78, 0x56, 0x34, 0x12.
            Assert.Equal("\x78\x56\x34\x12", packed);
            Assert.Equal(0x12345678u, Util001.ConvertStringToUInt(packed));
        }

        [Fact]
        public void UtilSha1IsUpperCaseHexWithoutDashes()
        {
            // This is the standard SHA-1 test value for "abc": 40 upper-case hex digits with no
            // separators.
            Assert.Equal("A9993E364706816ABA3E25717850C26C9CD0D89D", Util001.CalculateSHA1("abc", Encoding.ASCII));
        }
    }
}
