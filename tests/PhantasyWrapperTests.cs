using System;
using System.IO;
using NorriZo.Framework.Basis.Extensions;
using NorriZo.Framework.Basis.Utilities;
using Xunit;

namespace NorriZo.Tests
{
    /// <summary>
    /// PhantasyWrapper's jobs on the stand-in case-file host: each test fills a fresh stand-in
    /// data folder (PHANTASY_STANDIN_DIR) and reads the results back.
    /// </summary>
    public class PhantasyWrapperTests : IDisposable
    {
        private const string Header = "FTCI_ARTBUCHUNG;FTCI_BRT_ID;FTCD_DATUM;FTCS_AUFBUCH;FTCD_ZINS;FTCD_ERHOEH_FF;FTCD_FORD_FF;FTCD_DISKONTIERUNG;FTCD_ZINS_HF;FTCD_ERHOEH_FF_NF;FTCD_ZINS_NF;FTCD_KZINS_BIS;FTCD_FORD_FF_NF;FTCI_BURO_NR";
        private static readonly DateTime Calculation = new DateTime(2023, 6, 30);
        private readonly string dir;
        /// <summary>
        /// The earlier value is kept so that Dispose can restore it, because the variable is
        /// process-wide.
        /// </summary>
        private readonly string before = Environment.GetEnvironmentVariable("PHANTASY_STANDIN_DIR");

        public PhantasyWrapperTests()
        {
            dir = Path.Combine(Path.GetTempPath(), "standin-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            Environment.SetEnvironmentVariable("PHANTASY_STANDIN_DIR", dir);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("PHANTASY_STANDIN_DIR", before);
            Directory.Delete(dir, true);
        }

        private void Write(string file, params string[] lines)
        {
            File.WriteAllLines(Path.Combine(dir, file), lines);
        }

        private static string Amount(double value)
        {
            // Amounts are compared as text with two decimals in the current culture.
            return value.ToString("0.00");
        }

        /// <summary>
        /// Matter 123456789 at location 100, sub account 1: an opening block (rows 1-3, with a
        /// payment-like row inside), a payment of 100 (row 4) whose rows lower the principal by 80
        /// and the interest by 20, then a later increase of the principal.
        /// </summary>
        private void WriteAccount()
        {
            // The file name carries location 100, 23456789 for matter 123456789, and sub account
            // 1. After the payment row, FTCD_FORD_FF falls from 1000 to 920 (80) and
            // FTCD_ERHOEH_FF from 50 to 30 (20). The last row raises FTCD_FORD_FF to 1200.
            Write("foko_100_23456789_1.csv", Header,
                  ";;01.01.2023;;;0;1000;1000;0;0;0;;0;1",
                  "20;5;01.01.2023;;999;0;1000;500;0;0;0;;0;1",
                  "1;1;01.02.2023;;0;50;1000;1000;0;0;0;;0;1",
                  "20;5;15.03.2023;;100;50;1000;1000;0;0;0;;0;1",
                  "20;5;15.03.2023;;0;50;920;1000;0;0;0;;0;1",
                  "20;5;15.03.2023;;0;30;920;1000;0;0;0;;0;1",
                  "2;1;01.04.2023;;0;30;1200;1200;0;0;0;;0;1");
        }

        [Fact]
        public void MatterNumbers_RoundTripThroughTextAndXml()
        {
            string text = null;
            PhantasyWrapper.MatterIntToStr(123456789, 100, ref text);
            int nr = 0, location = 0;
            PhantasyWrapper.MatterStrToInt(text, ref nr, ref location);
            Assert.Equal(new[] { 123456789, 100 }, new[] { nr, location });
            Assert.Equal(123456789, PhantasyWrapper.MatterNrStrToInt(text));

            nr = location = 0;
            PhantasyWrapper.MatterXmlAsInt(PhantasyWrapper.MatterIntToXml(45012345, 200), ref nr, ref location);
            Assert.Equal(new[] { 45012345, 200 }, new[] { nr, location });
        }

        [Fact]
        public void MatterNumbers_CenturyRuleAndShortNumbers()
        {
            // Below 40,000,000 the century digit is added; from there on the number stays.
            int nr = 0, location = 0;
            // 39 gives 100,000,000 + 39,000,000 + 56,789 = 139,056,789; 40 gives 40,000,000 +
            // 56,789 = 40,056,789.
            PhantasyWrapper.MatterStrToInt("56789-39/100", ref nr, ref location);
            Assert.Equal(139056789, nr);
            PhantasyWrapper.MatterStrToInt("56789-40/100", ref nr, ref location);
            Assert.Equal(40056789, nr);

            Assert.Equal("56789 / 23", PhantasyWrapper.MatterNrIntToStr(123456789));
            // The seven-digit 1234567 gives empty text.
            Assert.Equal("", PhantasyWrapper.MatterNrIntToStr(1234567));
        }

        [Fact]
        public void GetFokoData_SplitsPaymentAndSkipsOpeningBlock()
        {
            WriteAccount();

            // With the trailing 0 the call returns payments; without it, as further down, it
            // returns booking rows.
            string[][] payments = PhantasyWrapper.GetFokoData(123456789, 100, 1, Calculation, 0);
            // Each call gives its account back to the host, which holds 64 at a time.
            for (int n = 0; n < 64; n++)
                payments = PhantasyWrapper.GetFokoData(123456789, 100, 1, Calculation, 0);

            // After 65 calls the single payment still comes back, and the payment-like row of the
            // opening block (01.01.2023, 999) is not listed.
            Assert.Single(payments);
            Assert.Equal(new[] { "15.03.2023", Amount(100), Amount(80), Amount(20), Amount(0), Amount(0), Amount(0), Amount(20), Amount(100) }, payments[0]);
        }

        [Fact]
        public void FokoViews_ListPrincipalPaymentsAndBookings()
        {
            WriteAccount();

            // Principal payments come out negative, keyed by FTCI_BRT_ID 5.
            Assert.Equal(new[] { new[] { "5", Amount(-80) } }, PhantasyWrapper.GetZahlungenHF(123456789, 100, 1, Calculation));
            // Interest payments are never listed, whatever the flags ask for.
            Assert.Equal(new[] { new[] { "5", Amount(-80), "15.03.2023" } },
                         PhantasyWrapper.GetZahlungenDetail(123456789, 100, 1, Calculation, PhantasyWrapper.fokoArt.HF | PhantasyWrapper.fokoArt.ZHF));

            string[][] rows = PhantasyWrapper.GetFokoData(123456789, 100, 1, Calculation);
            // The opening block yields no rows. The payment gives a heading row and three rows of
            // -100, -80 and -20, and the increase comes last.
            Assert.Equal(5, rows.Length);
            Assert.Equal("Forderungserfassung 15.03.2023", rows[0][3]);
            Assert.Equal(new[] { Amount(-100), Amount(-80), Amount(-20) }, new[] { rows[1][9], rows[2][9], rows[3][9] });
            Assert.Equal("Erhöhung Hauptforderung", rows[4][2]);

            // Sub account 2 has no account: its result is empty.
            string[][][] fokos = PhantasyWrapper.GetFokosFromMatter(123456789, 100, Calculation, new[] { 1, 2 }, 0);
            // The results follow the order of the sub accounts asked for.
            Assert.Equal(new[] { 1, 0 }, new[] { fokos[0].Length, fokos[1].Length });
        }

        [Fact]
        public void RefreshFoko_FlagsOnlyTheAccountWithoutBookings()
        {
            WriteAccount();
            Write("foko_100_23456789_3.csv", Header);

            PhantasyWrapper.RefreshFoko(123456789, 100, 1, Calculation);
            PhantasyWrapper.RefreshFoko(123456789, 100, 3, Calculation);

            // Only sub account 3, whose file holds just a header, leads to an UPDATE; executed.sql
            // holds that single statement.
            Assert.Equal(new[] { "UPDATE Sonderbetreffzeile SET ArLohnfall_0=1, ArLohnfallDat_0='1899-12-30' WHERE Nr=123456789 AND L1_K0=100 AND Unterkontonr=3" },
                         File.ReadAllLines(Path.Combine(dir, "executed.sql")));
        }

        [Fact]
        public void OdbcSettings_AreKeptCipheredInTheIni()
        {
            Write("db.txt", "path=" + dir + "/", "name=HOSTDB");
            PhantasyWrapper.ODBC_ACCOUNT = "sa";
            PhantasyWrapper.ODBC_INSTANCE = "inst";
            PhantasyWrapper.ODBC_SERVER = "dbhost";
            var ini = new IniReader(Path.Combine(dir, PhantasyWrapper.INI_FILE)) { Section = "ODBC" };

            Assert.Equal("sa", PhantasyWrapper.ODBC_ACCOUNT);
            // The INI does not hold the account as plain text.
            Assert.NotEqual("sa", ini.ReadString("Account_CryptKey"));
            // GetDBInstance gives the instance upper-cased.
            Assert.Equal(new[] { "inst", "dbhost", "INST" }, new[] { PhantasyWrapper.ODBC_INSTANCE, PhantasyWrapper.ODBC_SERVER, PhantasyWrapper.GetDBInstance() });
            // The database falls back to the host's name until the INI names one.
            Assert.Equal("HOSTDB", PhantasyWrapper.ODBC_DATABASE);
            ini.Write("Database", "Akten");
            Assert.Equal("Akten", PhantasyWrapper.ODBC_DATABASE);
            // The account is kept under Account_CryptKey, the password under a key of its own.
            PhantasyWrapper.ODBC_ACCOUNT = "admin";
            PhantasyWrapper.ODBC_PASSWORD = "geheim";
            Assert.Equal(new[] { "admin", "geheim" }, new[] { PhantasyWrapper.ODBC_ACCOUNT, PhantasyWrapper.ODBC_PASSWORD });
            // Without Account_CryptKey the account is read from Account, which the password leaves alone.
            ini.Write("Account_CryptKey", "");
            // Account is written ciphered with the Encrypt extension, so the getter can read it
            // back.
            ini.Write("Account", "root".Encrypt(312211, false));
            PhantasyWrapper.ODBC_PASSWORD = "neu";
            Assert.Equal(new[] { "root", "neu" }, new[] { PhantasyWrapper.ODBC_ACCOUNT, PhantasyWrapper.ODBC_PASSWORD });
        }

        [Fact]
        public void GetSQLServerInstance_TakesServerFromDbNameOrIni()
        {
            Write("db.txt", "path=" + dir + "/", "name=tcp:DBHOST\\SQL1");
            // The server comes from the part before the backslash, with "tcp:" dropped; the
            // instance is the argument, or else DatevDBInstance.
            Assert.Equal("DBHOST\\INST2", PhantasyWrapper.GetSQLServerInstance("INST2"));
            Assert.Equal("DBHOST\\" + PhantasyWrapper.DatevDBInstance, PhantasyWrapper.GetSQLServerInstance());
            PhantasyWrapper.ODBC_INSTANCE = "inst3";
            PhantasyWrapper.ODBC_SERVER = "SRV";
            // Server and instance from the INI win over db.txt and the argument, and the instance
            // is upper-cased.
            Assert.Equal("SRV\\INST3", PhantasyWrapper.GetSQLServerInstance("INST2"));

            // A database name without a server part gives this machine.
            Write("db.txt", "path=" + dir + "/", "name=localdb");
            // With the INI server cleared, the server comes from the database name again, while
            // the INI instance still applies.
            PhantasyWrapper.ODBC_SERVER = "";
            Assert.Equal(Environment.MachineName + "\\INST3", PhantasyWrapper.GetSQLServerInstance("INST2"));
        }

        [Fact]
        public void Login_SetsAndClearsTheActiveUser()
        {
            // Without user.txt no user is active.
            Assert.False(PhantasyWrapper.LoginPhantasy());
            Write("user.txt", "user=7", "location=100");
            int id = -1, location = -1;

            Assert.True(PhantasyWrapper.LoginPhantasy());
            PhantasyWrapper.GetActiveUser(ref id, ref location);
            Assert.Equal(new[] { 7, 100 }, new[] { id, location });

            PhantasyWrapper.LogoffPhantasy();
            PhantasyWrapper.GetActiveUser(ref id, ref location);
            Assert.Equal(new[] { 0, 0 }, new[] { id, location });
        }

        [Fact]
        public void Dialogs_ReturnTheHostsChoice()
        {
            int nr = -1, location = -1;
            // Without dialog.txt the dialog returns 0 and leaves the refs as they were.
            Assert.Equal(0, PhantasyWrapper.ShowMatterSelectDialog(ref nr, ref location));
            Assert.Equal(new[] { -1, -1 }, new[] { nr, location });

            // Each entry gives the location first, then the number.
            Write("dialog.txt", "akte=100 123456789", "adresse=200 4711", "adresstext=MD.3");
            Assert.Equal(1, PhantasyWrapper.ShowMatterSelectDialog(ref nr, ref location));
            Assert.Equal(new[] { 123456789, 100 }, new[] { nr, location });
            Assert.Equal(1, PhantasyWrapper.OpenAdressDialog(ref nr, ref location));
            Assert.Equal(new[] { 4711, 200 }, new[] { nr, location });

            // The picker starts at the current matter; without a new one that matter comes back.
            string betArt = null, lfdNr = null;
            int matter = 123456789, matterLocation = 100;
            Assert.Equal(1, PhantasyWrapper.OpenAktAdrDialog(ref nr, ref location, ref betArt, ref lfdNr, ref matter, ref matterLocation));
            // The address text is split at the dot into betArt and lfdNr.
            Assert.Equal(new[] { "MD", "3" }, new[] { betArt, lfdNr });
            Assert.Equal(new[] { 123456789, 100 }, new[] { matter, matterLocation });

            // An address text without a dot fails and clears the address.
            Write("dialog.txt", "adresstext=MD");
            Assert.ThrowsAny<Exception>(() => PhantasyWrapper.OpenAktAdrDialog(ref nr, ref location, ref betArt, ref lfdNr, ref matter, ref matterLocation));
            // nr and location are zeroed before the exception.
            Assert.Equal(new[] { 0, 0 }, new[] { nr, location });
        }

        [Fact]
        public void HostFolders_ActiveMatterTextFolderAndFileNames()
        {
            Assert.Equal("", PhantasyWrapper.GetActiveMatter());
            Write("active.txt", "56789-23/100");
            Assert.Equal("56789-23/100", PhantasyWrapper.GetActiveMatter());

            Write("params.txt", "1001=x", "1002=T:\\Texte");
            // For 123456789 the folder under entry 1002 gets the subfolders 23 and 89; a
            // seven-digit number gives no folder.
            Assert.Equal("T:\\Texte\\23\\89\\", PhantasyWrapper.GetPhantasyTextFolder(123456789, 100));
            Assert.Equal("", PhantasyWrapper.GetPhantasyTextFolder(1234567, 100));

            // Each of ü, \, Ö and ß becomes one underscore; plain letters and the dot stay.
            Assert.Equal("M_ller___.txt", PhantasyWrapper.NormaizeFileName("Müller\\Öß.txt"));

            PhantasyWrapper.OpenMatter(123456789, 100);
            // The opened line spells the number as 456789-23, not 56789-23 as in the active-matter
            // text.
            Assert.Equal(new[] { "akte 456789-23/100" }, File.ReadAllLines(Path.Combine(dir, "opened.txt")));
        }
    }
}
