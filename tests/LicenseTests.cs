using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using NorriZo.Framework.Basis.Forms.Licensing;
using NorriZo.Framework.Basis.Forms.Licensing.LicenseCheck;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The licence dialog and its check (002 FormLicense). No valid key is made: every serial
    /// here is one the check refuses.
    /// </summary>
    public class LicenseTests : IDisposable
    {
        private const string Product = "Pruefprodukt";

        /// <summary>
        /// A fresh folder for each test instance keeps the tests from sharing one licence file;
        /// Dispose removes it.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "license-" + Guid.NewGuid().ToString("N"));

        public LicenseTests()
        {
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            Directory.Delete(_dir, true);
        }

        private string LicenseFile => Path.Combine(_dir, Product + ".LZB");

        private void WriteLicenseFile(string company, string serial)
        {
            // The values go into the XML unescaped, so they must not contain markup characters.
            File.WriteAllText(LicenseFile,
                "<?xml version=\"1.0\"?>\n<License><CompanyName>" + company + "</CompanyName>" +
                "<LicenseCount>2</LicenseCount><LicenseSN>" + serial + "</LicenseSN></License>");
        }

        /// <summary>
        /// Shows the dialog through LicenseInput; once it is up, <paramref name="onShown"/> runs
        /// and the dialog closes with <paramref name="result"/>.
        /// </summary>
        private static bool RunLicenseInput(FormLicense form, DialogResult result, Action onShown, ref int level,
            Dictionary<string, int> levels = null)
        {
            // Setting DialogResult on a modal form closes it, so the dialog ends right after
            // onShown.
            form.Shown += (s, e) =>
            {
                onShown();
                form.DialogResult = result;
            };
            return form.LicenseInput(Product, "1.0", "User", ref level, levels);
        }

        [Fact]
        public void LicenseFileIsLoadedAndSavedBackWithItsBak()
        {
            WriteLicenseFile("Kanzlei Alt", "1234-56789");
            int level = 0;

            using (FormLicense form = new FormLicense(_dir + "\\", null, Product))
            {
                Assert.Equal("Kanzlei Alt", form.textBox_Kanzleiname.Text);
                Assert.Equal("1234-56789", form.textBoxLizenznummer.Text);

                bool saved = RunLicenseInput(form, DialogResult.OK, () => form.textBox_Kanzleiname.Text = "Kanzlei Neu", ref level);

                Assert.True(saved);
            }
            // Before writing, the old file is copied to the .BAK, which still holds the old
            // company.
            Assert.Contains("<CompanyName>Kanzlei Alt</CompanyName>", File.ReadAllText(Path.Combine(_dir, Product + ".BAK")));
            string written = File.ReadAllText(LicenseFile);
            Assert.Contains("<CompanyName>Kanzlei Neu</CompanyName>", written);
            Assert.Contains("<LicenseSN>1234-56789</LicenseSN>", written);
            // The count is not edited in the dialog; it is carried over from the loaded file.
            Assert.Contains("<LicenseCount>2</LicenseCount>", written);
        }

        [Fact]
        public void CancelledInputLeavesTheFileAlone()
        {
            WriteLicenseFile("Kanzlei Alt", "1234-56789");
            int level = 0;

            using (FormLicense form = new FormLicense(_dir, null, Product))
            {
                Assert.False(RunLicenseInput(form, DialogResult.Cancel, () => form.textBox_Kanzleiname.Text = "Kanzlei Neu", ref level));
            }
            Assert.Contains("Kanzlei Alt", File.ReadAllText(LicenseFile));
            // Cancelling writes neither the licence file nor a .BAK.
            Assert.False(File.Exists(Path.Combine(_dir, Product + ".BAK")));
        }

        [Theory]
        [InlineData("123456789")]
        [InlineData("17-123456789")]
        [InlineData("morgen-123456789")]
        public void WrongOrExpiredSerialIsRefused(string serial)
        {
            using (FormLicense form = new FormLicense(_dir, null, Product))
            {
                License license = new License { CompanyName = "Kanzlei", LicenseCount = 1, LicenseSN = serial };

                Assert.False(form.CheckLicense(Product, "1.0.0.0", "User", license));
            }
        }

        [Fact]
        public void SerialWithLevelIsCheckedFromTheFileAndReportsItsLevel()
        {
            WriteLicenseFile("Kanzlei", "12345678-005");
            Levels levels = new Levels();

            using (FormLicense form = new FormLicense(_dir, levels, Product))
            {
                // The serial is refused, yet its suffix 005 is read as level 5 and handed to both
                // members of ILicenseLevel.
                Assert.False(form.CheckLicense(Product, "1.0", "User"));
            }
            Assert.Equal(5, levels.Current);
            Assert.Equal(5, levels.Asked);
        }

        [Fact]
        public void NoLicenseFileIsRefused()
        {
            using (FormLicense form = new FormLicense(_dir, null, Product))
            {
                Assert.False(form.IsValid);
            }
        }

        [Fact]
        public void LicenseInputShowsOneCheckBoxPerLevel()
        {
            WriteLicenseFile("Kanzlei", "AB-CD-5");
            int level = 0;
            List<CheckBox> boxes = null;

            using (FormLicense form = new FormLicense(_dir, null, Product))
            {
                RunLicenseInput(form, DialogResult.Cancel,
                    () => boxes = form.Controls.OfType<GroupBox>().SelectMany(g => g.Controls.OfType<CheckBox>()).ToList(),
                    ref level, new Dictionary<string, int> { { "Basis", 1 }, { "Plus", 2 }, { "Premium", 4 } });
            }

            // Level 5 from "AB-CD-5" is 1 + 4, so Basis and Premium are ticked and Plus (2) is
            // not; the disabled boxes only show the level.
            Assert.Equal(5, level);
            Assert.Equal(new[] { "Basis", "Plus", "Premium" }, boxes.Select(b => b.Text));
            Assert.Equal(new[] { true, false, true }, boxes.Select(b => b.Checked));
            Assert.All(boxes, b => Assert.False(b.Enabled));
        }

        /// <summary>
        /// The product's licence levels as a program hands them to the dialog.
        /// </summary>
        private class Levels : ILicenseLevel
        {
            /// <summary>
            /// Both start at -1, so the assertions prove that the dialog set them.
            /// </summary>
            public int Current = -1;

            public int Asked = -1;

            public int CurrentLicenseLevel
            {
                set { Current = value; }
            }

            public string GetLizensStufe(int lizenzStufe)
            {
                Asked = lizenzStufe;
                return "Stufe" + lizenzStufe;
            }
        }
    }
}
