using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using Records;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The record rows the device server imports (001 Records): the file number and the
    /// parsing of detail, summary and item rows. Amounts are read the German way, as on the
    /// server's machines.
    /// </summary>
    public class RecordsTests : IDisposable
    {
        /// <summary>
        /// Captured before the constructor switches the culture, so Dispose can restore it. xUnit
        /// builds a new instance for each test, so every test starts from and returns to the
        /// original culture.
        /// </summary>
        private readonly CultureInfo _culture = Thread.CurrentThread.CurrentCulture;

        public RecordsTests()
        {
            // The stored amount text follows this culture: the insert test expects "1250,75" with
            // a decimal comma.
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
        }

        public void Dispose()
        {
            Thread.CurrentThread.CurrentCulture = _culture;
        }

        /// <summary>
        /// The suffix goes in front of a six-digit number part. "82703-30" gives 130082703 (130
        /// then 082703) and "00417-87" gives 87000417, so 100 is added to suffix 30 but not to 87.
        /// An unreadable location or number reads as 0 and drops out of, or zeroes, the written
        /// form.
        /// </summary>
        [Theory]
        [InlineData("82703-30/3235-51", 130082703, 323551, "82703-30/3235-51")]
        [InlineData(" 82703-30 ", 130082703, 0, "82703-30")]
        [InlineData("00417-87", 87000417, 0, "00417-87")]
        [InlineData("82703-30/xx", 130082703, 0, "82703-30")]
        [InlineData("Akte", 0, 0, "00000-00")]
        public void FormattedNumberIsReadAndWrittenBack(string number, int registerNr, int location, string expected)
        {
            FileRef fileRef = new FileRef();

            fileRef.FormattedNumber = number;

            Assert.Equal(registerNr, fileRef.RegisterNr);
            Assert.Equal(location, fileRef.StandortO);
            Assert.Equal(expected, fileRef.FormattedNumber);
        }

        [Fact]
        public void DetailRowIsParsed()
        {
            // Exactly 17 fields. "T" at index 13 gives IsActive and "F" at index 14 gives
            // IsFlagged; the "x" fields and the empty field at index 6 are not asserted.
            DetailRecord record = new DetailRecord(new List<string>
            {
                "4711", "12", "82703-30", "Meier ./. Schulz", "3", "1250.75", "", "2", "7",
                "Notiz", "Ref-1", "x", "x", "T", "F", "Kommentar", "x"
            });

            Assert.False(record.HasError);
            Assert.Equal(4711, record.RecordId);
            Assert.Equal(12, record.ParentId);
            Assert.Equal("82703-30", record.Code);
            Assert.Equal("Meier ./. Schulz", record.Title);
            Assert.Equal(3, record.Quantity);
            Assert.Equal(1250.75, record.Amount);
            Assert.Equal(2, record.StatusCode);
            Assert.Equal(7, record.Category);
            Assert.Equal("Notiz", record.Note);
            Assert.Equal("Ref-1", record.Reference);
            Assert.True(record.IsActive);
            Assert.False(record.IsFlagged);
            Assert.Equal("Kommentar", record.Comment);
        }

        [Fact]
        public void DetailRowIsInsertedAndFoundInTheStore()
        {
            // GetTempFileName creates an empty file, which SQLite opens as a new, empty database.
            string file = System.IO.Path.GetTempFileName();
            try
            {
                NorriZo.ZalsalorCenter.Data.SQLiteConnector.InitSQLiteConnector(file, "");
                // Only NDX_BASE has a type, so the other columns keep values exactly as the insert
                // supplies them. That is why the amount comes back as the text "1250,75".
                NorriZo.ZalsalorCenter.Data.SQLiteConnector.ExecSQL("CREATE TABLE FAL (NDX_BASE TEXT, FNR, AKTENZEICHEN, S_AKTEN, STANDORTORD, GEGENSTANDSWERT, EDATUM, MANDANT, STufe1, NETZZEICHEN, SENDER, ARCHIVIERT, ERLEDIGT, NBEM)");
                DetailRecord record = new DetailRecord(new List<string>
                {
                    "4711", "12", "82703-30", "Meier", "3", "1250.75", "", "2", "7", "Notiz", "Ref-1", "x", "x", "T", "F", "Kommentar", "x"
                }) { Date = new DateTime(2023, 3, 15) };

                NorriZo.ZalsalorCenter.Data.SQLiteConnector.ExecSQL(record.InsertStatement);
                // The flag is static and shared across tests; the finally block sets it back to
                // false.
                TcpServer.useOleDb = true;

                Assert.True(record.RecordExists);
                Assert.Equal("1250,75", NorriZo.ZalsalorCenter.Data.SQLiteConnector.ExecSQLstring("SELECT GEGENSTANDSWERT FROM FAL"));
            }
            finally
            {
                TcpServer.useOleDb = false;
                System.IO.File.Delete(file);
            }
        }

        [Fact]
        public void DetailRowWithUnreadableNumbersTakesZero()
        {
            // Every field unreadable: numbers fall back to 0 and flags to false, and the row is
            // still not an error.
            List<string> row = new List<string>(new string[17]);
            for (int i = 0; i < row.Count; i++)
                row[i] = "abc";

            DetailRecord record = new DetailRecord(row);

            Assert.False(record.HasError);
            Assert.Equal(0, record.RecordId);
            Assert.Equal(0, record.Quantity);
            Assert.Equal(0, record.Amount);
            Assert.False(record.IsActive);
        }

        [Fact]
        public void SummaryRowIsParsed()
        {
            // "1.5" and "2,25" both read as decimals. "x" in the Penalty position reads as 0, and
            // the empty field at index 5 is not asserted.
            SummaryRecord record = new SummaryRecord(new List<string>
            {
                "STANDORT1", "5", "6", "7", "8", "", "1.5", "2,25", "x", "Bemerkung", "9"
            });

            Assert.False(record.HasError);
            Assert.Equal("STANDORT1", record.Key);
            Assert.Equal(5, record.Quantity);
            Assert.Equal(6, record.Count);
            Assert.Equal(7, record.Rank);
            Assert.Equal(8, record.Units);
            Assert.Equal(1.5, record.Score);
            Assert.Equal(2.25, record.Bonus);
            Assert.Equal(0, record.Penalty);
            Assert.Equal("Bemerkung", record.Remark);
            Assert.Equal(9, record.Flag);
            Assert.False(record.IsChecked);
        }

        [Fact]
        public void ItemRowIsParsed()
        {
            // Four fields; the empty last one does not make the row an error.
            ItemRecord record = new ItemRecord(new List<string> { "31", "2", "Schriftsatz", "" });

            Assert.False(record.HasError);
            Assert.Equal(31, record.ItemId);
            Assert.Equal(2, record.Sequence);
            Assert.Equal("Schriftsatz", record.Label);
        }

        [Fact]
        public void RowsOfTheWrongLengthAreFlagged()
        {
            // The valid lengths are exactly 17, 11 and 4; these rows are one field off.
            Assert.True(new DetailRecord(new List<string>(new string[16])).HasError);
            Assert.True(new SummaryRecord(new List<string>(new string[12])).HasError);
            Assert.True(new ItemRecord(new List<string> { "31", "2", "Schriftsatz" }).HasError);
        }
    }
}
