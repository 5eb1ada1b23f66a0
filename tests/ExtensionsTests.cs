using System;
using System.ComponentModel;
using System.Data;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading;
using NorriZo.Framework.Basis.Extensions;
using Xunit;

namespace NorriZo.Tests
{
    /// <summary>
    /// The string, date, enum and DataTable extensions (002 Framework/Basis/Extensions).
    /// </summary>
    public class ExtensionsTests
    {
        public class Party
        {
            public string Name { get; set; }
            public int Number { get; set; }
        }

        public enum Level
        {
            [Description("Grundlizenz")]
            Basic,
            Extended
        }

        [Fact]
        public void StringConversionsReadNumbersAndDates()
        {
            Assert.Equal(42, " 42 ".ToInt32());
            // "2,5" reads as 2.5; the German-culture test below shows that comma and point both
            // work there.
            Assert.Equal(2.5, "2,5".ToDouble());
            Assert.Equal(new DateTime(2021, 3, 14), "14.03.2021".ToDateTime());
            Assert.Equal(new DateTime(2021, 3, 14), "2021-03-14".ToDateTime("yyyy-MM-dd"));
        }

        [Fact]
        public void StringConversionsFallBackOnBadInput()
        {
            Assert.Equal(7, ((string)null).ToInt32(7));
            Assert.Equal(7, "4x".ToInt32(7));
            Assert.Equal(-1.0, "n/a".ToDouble(-1));
            Assert.Null("".ToDateTime());
            // A day that does not exist gives null rather than rolling over into March.
            Assert.Null("31.02.2021".ToDateTime());
            // The earliest date counts as no date.
            Assert.Null("01.01.0001".ToDateTime());
        }

        [Fact]
        public void ToDoubleReadsCommaAndPointUnderGermanCulture()
        {
            // The culture belongs to the thread and the thread may run later tests, so it is
            // restored in finally even when an assertion fails.
            CultureInfo before = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                Assert.Equal(1.5, "1,5".ToDouble());
                Assert.Equal(1.5, "1.5".ToDouble());
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = before;
            }
        }

        [Fact]
        public void TrimConstLengthCutsOrPads()
        {
            Assert.Equal("abc  ", "abc".TrimConstLength(5));
            Assert.Equal("ab", "abcdef".TrimConstLength(2));
            // The padding character goes on the right, so "7" padded to 4 with '0' becomes "7000".
            Assert.Equal("7000", "7".TrimConstLength(4, '0'));
            Assert.Null(((string)null).TrimConstLength(3));
        }

        [Fact]
        public void RightAndLeftTakeTheEnds()
        {
            Assert.Equal("cde", "abcde".Right(3));
            Assert.Equal("ab", "abcde".Left(2));
            // Left takes the absolute length and clamps it to the string; Right does neither and
            // throws past the end.
            Assert.Equal("ab", "abcde".Left(-2));
            Assert.Equal("abc", "abc".Left(10));
            Assert.Throws<ArgumentOutOfRangeException>(() => "abc".Right(4));
        }

        [Fact]
        public void ReplaceWithComparisonReplacesEveryMatch()
        {
            Assert.Equal("b-b-b", "a-A-a".Replace("a", "b", StringComparison.OrdinalIgnoreCase));
            Assert.Equal("b-A", "a-A".Replace("a", "b", StringComparison.Ordinal));
            // New text that itself matches the old text is not replaced again.
            Assert.Equal("SELECT a FROM t", "Select a From t".Replace("select", "SELECT", StringComparison.OrdinalIgnoreCase)
                .Replace("from", "FROM", StringComparison.OrdinalIgnoreCase));
            // The search goes on after the inserted text, so "a" to "aa" stops after one
            // replacement.
            Assert.Equal("aa", "a".Replace("a", "aa", StringComparison.Ordinal));
            // An empty old text is not replaced.
            var empty = System.Threading.Tasks.Task.Run(() => "a-A".Replace("", "x", StringComparison.Ordinal));
            // The call runs on a task with a five-second limit, so a Replace that never returns
            // fails the test instead of hanging the run.
            Assert.True(empty.Wait(5000));
            Assert.Equal("a-A", empty.Result);
        }

        [Fact]
        public void XmlSerializeRoundTrip()
        {
            // The ampersand and umlauts check that the text is escaped and read back unchanged.
            string xml = new Party { Name = "Müller & Söhne", Number = 12 }.XmlSerializeToString();

            Party back = xml.XmlDeserializeFromString<Party>();

            Assert.Equal("Müller & Söhne", back.Name);
            Assert.Equal(12, back.Number);
            // XML whose root is not Party throws; ThrowsAny also accepts subclasses of
            // InvalidOperationException.
            Assert.ThrowsAny<InvalidOperationException>(() => "<Other />".XmlDeserializeFromString<Party>());
        }

        [Fact]
        public void NormalizeFileNameReplacesForbiddenCharacters()
        {
            // Each of / \ : * % ? < > | becomes one underscore, and the dot stays.
            Assert.Equal("a_b_c_d_e_f_g_h_i_j.txt", @"a/b\c:d*e%f?g<h>i|j.txt".NormalizeFileName());
            Assert.Equal("Akte-12-2021", "Akte/12/2021".NormalizeFileName("-"));
        }

        [Fact]
        public void MonthsBetweenDates()
        {
            var jan15 = new DateTime(2021, 1, 15);
            var mar14 = new DateTime(2021, 3, 14);
            var mar15 = new DateTime(2021, 3, 15);

            // 15 January to 14 March is one month because the 14th comes before the 15th; the
            // order of the two dates does not matter.
            Assert.Equal(1, jan15.GetTotalMonthsFrom(mar14));
            Assert.Equal(2, mar15.GetTotalMonthsFrom(jan15));
            // Only whole billing months: counting starts on 1 February.
            Assert.Equal(1, jan15.GetTotalMonthsFrom(mar15, true));
            // From 1 January, January itself counts, so January and February give 2.
            Assert.Equal(2, new DateTime(2021, 1, 1).GetTotalMonthsFrom(mar15, true));

            Assert.Equal(2.0, jan15.GetMonthsDifferenceDecimal(mar15), 6);
            Assert.Equal(2.0, mar15.GetMonthsDifferenceDecimal(jan15), 6);
            // 1 to 16 April is 15 of 30 days: 15 / 30 = 0.5.
            Assert.Equal(0.5, new DateTime(2021, 4, 1).GetMonthsDifferenceDecimal(new DateTime(2021, 4, 16)), 6);
        }

        [Fact]
        public void YearsBetweenDates()
        {
            var start = new DateTime(2019, 7, 1);

            Assert.Equal(2.0, start.GetDecimalYearTimeSpan(new DateTime(2021, 7, 1)), 6);
            // Before the anniversary the year is not yet complete.
            Assert.Equal(1 + 184 / 365.0, new DateTime(2021, 1, 1).GetDecimalYearTimeSpan(start), 6);
        }

        [Fact]
        public void EnumNameComesFromItsDescription()
        {
            Assert.Equal("Grundlizenz", Level.Basic.ToName());
            // Without a Description attribute the member name is used.
            Assert.Equal("Extended", Level.Extended.ToName());
            Assert.Null(Level.Extended.GetAttribute<DescriptionAttribute>());
        }

        [Fact]
        public void ToCsvWritesHeaderAndRows()
        {
            var table = new DataTable();
            table.Columns.Add("Name");
            table.Columns.Add("Betrag", typeof(int));
            table.Rows.Add("Meier \"jun.\"", 10);
            table.Rows.Add(null, 20);
            string file = Path.GetTempFileName();
            try
            {
                table.ToCsv(file);

                // Every field is quoted, inner quotes are doubled, null becomes an empty quoted
                // field, and ';' separates by default.
                Assert.Equal(new[] { "\"Name\";\"Betrag\"", "\"Meier \"\"jun.\"\"\";\"10\"", "\"\";\"20\"" }, File.ReadAllLines(file, Encoding.Default));

                table.ToCsv(file, "'", ",");
                Assert.Equal("'Name','Betrag'", File.ReadAllLines(file, Encoding.Default)[0]);

                ((DataTable)null).ToCsv(file);
                // A null table still overwrites the file and leaves it empty.
                Assert.Equal("", File.ReadAllText(file, Encoding.Default));
            }
            finally
            {
                File.Delete(file);
            }
        }
    }
}
