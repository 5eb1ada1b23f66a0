using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using NorriZo.Basis;
using NorriZo.Framework.Basis.Forms.ExceptionMessenger;
using NorriZo.Framework.Basis.Utilities;
using NorriZo.Framework.FileConvert;
using NorriZo.ZalsalorCenter.Data;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;
using Records;
using Xunit;

/// <summary>
/// The parts the device server and the library stand on: INI settings, the local SQLite store,
/// TIFF to PDF, the zip transfer and the error report dialog.
/// </summary>
public class ServerPartsTests : IDisposable
{
    /// <summary>
    /// A new folder per instance; xUnit makes one instance per test, so tests never share files.
    /// </summary>
    private readonly string folder = Path.Combine(Path.GetTempPath(), "serverparts-" + Guid.NewGuid().ToString("N"));

    public ServerPartsTests()
    {
        Directory.CreateDirectory(folder);
    }

    public void Dispose()
    {
        Directory.Delete(folder, true);
    }

    [Fact]
    public void IniReader_WritesIntoSections_AndReadsMissingAsEmpty()
    {
        string file = Path.Combine(folder, "settings.ini");
        IniReader ini = new IniReader(file) { Section = "CMC" };
        // A missing file reads as an empty string, not an exception.
        Assert.Equal("", ini.ReadString("Port"));

        ini.Write("Port", "12350");
        ini.Write("LogSQL", "1");
        ini.Section = "ODBC";
        ini.Write("Server", "db1");
        // Section and key names match case-insensitively, so "cmc"/"PORT" overwrite CMC/Port. The
        // file then holds 5 non-empty lines: [CMC], Port, LogSQL, [ODBC], Server.
        ini.Section = "cmc";
        ini.Write("PORT", "12351");

        IniReader other = new IniReader(file);
        Assert.Equal("12351", other.ReadString("CMC", "Port"));
        Assert.Equal("db1", other.ReadString("ODBC", "Server"));
        // "1" reads as true; a key missing from the section reads as false.
        Assert.True(other.ReadBoolean("CMC", "LogSQL"));
        Assert.False(other.ReadBoolean("ODBC", "LogSQL"));
        Assert.Equal("", other.ReadString("Missing", "Port"));
        Assert.Equal(5, File.ReadAllLines(file).Count(l => l.Length > 0));
    }

    [Fact]
    public void SQLiteConnector_RunsTheServersStatements_AndLogsWithParameters()
    {
        // The connector is static; this points it at a database in this test's own folder.
        SQLiteConnector.InitSQLiteConnector(Path.Combine(folder, "server.db"), "");
        SQLiteConnector.ExecSQL("CREATE TABLE FAL (NDX_BASE TEXT, TITEL TEXT)");
        SQLiteConnector.ExecSQL("INSERT INTO FAL VALUES ('7', 'Erste'), ('8', 'Zweite'), ('8', 'Dritte')");

        Assert.Equal(3, SQLiteConnector.ExecSQLint("SELECT COUNT(*) FROM FAL"));
        // For a query that is not a count, ExecSQLint gives the number of rows: 2 for '8', 0 for
        // '9'.
        Assert.Equal(2, SQLiteConnector.ExecSQLint("SELECT * FROM FAL WHERE NDX_BASE = '8'"));
        Assert.Equal(0, SQLiteConnector.ExecSQLint("SELECT * FROM FAL WHERE NDX_BASE = '9'"));
        Assert.Equal("Erste", SQLiteConnector.ExecSQLstring("SELECT TITEL FROM FAL WHERE NDX_BASE = '7'"));
        // No matching row gives "" rather than null.
        Assert.Equal("", SQLiteConnector.ExecSQLstring("SELECT TITEL FROM FAL WHERE NDX_BASE = '9'"));

        // With true, the column names form the first row, so the data starts at index 1.
        List<List<string>> rows = SQLiteConnector.GetSqlAsStringArray("SELECT NDX_BASE, TITEL FROM FAL ORDER BY TITEL", true);
        Assert.Equal(new[] { "NDX_BASE", "TITEL" }, rows[0]);
        Assert.Equal(new[] { "8", "Dritte" }, rows[1]);

        // The record row asks the store whether it is there.
        Assert.True(new DetailRecord(Enumerable.Repeat("7", 17).ToList()).RecordExists);
        Assert.False(new DetailRecord(Enumerable.Repeat("9", 17).ToList()).RecordExists);

        // The test creates neither log table; the SELECTs below rely on these calls writing them.
        // The quote in the message must come back unchanged.
        SQLiteConnector.InsertErrorLog("Client 'x' refused");
        SQLiteConnector.InsertConnectLog("connected");
        Assert.Equal("Client 'x' refused", SQLiteConnector.ExecSQLstring("SELECT MELDUNG FROM ERRORLOG"));
        Assert.Equal(1, SQLiteConnector.ExecSQLint("SELECT COUNT(*) FROM CONNECTLOG"));
    }

    [Fact]
    public void ConvertToPdf_MakesOnePagePerTiffPage()
    {
        string tiffFolder = Path.Combine(folder, "scan");
        Directory.CreateDirectory(tiffFolder);
        foreach (string name in new[] { "b.tif", "c.tif" })
        {
            using (Bitmap page = new Bitmap(40, 60))
                page.Save(Path.Combine(tiffFolder, name), ImageFormat.Tiff);
        }
        // Files ending in .tiff count as well as .tif, and note.txt is ignored, so the combined
        // PDF has 3 pages.
        WriteGrayTiff(Path.Combine(tiffFolder, "a.tiff"), 600, 300, 300);
        File.WriteAllText(Path.Combine(tiffFolder, "note.txt"), "not a page");

        string single = Path.Combine(folder, "single.pdf");
        ConvertToPdf.Tiff2Pdf(Path.Combine(tiffFolder, "a.tiff"), single);
        PdfDocument read = PdfReader.Open(single, PdfDocumentOpenMode.Import);
        Assert.Equal(1, read.PageCount);
        // 600 px at 300 dpi is 2 in = 144 pt; 300 px is 1 in = 72 pt.
        Assert.Equal(144, read.Pages[0].Width.Point, 1);
        Assert.Equal(72, read.Pages[0].Height.Point, 1);

        // A folder without a page gives no file for the server to send.
        string empty = Path.Combine(folder, "empty.pdf");
        // This folder holds only single.pdf and the scan subfolder, so the pages in the subfolder
        // are not picked up.
        Assert.ThrowsAny<Exception>(() => ConvertToPdf.CombineTiff2Pdf(folder, empty));
        Assert.False(File.Exists(empty));

        string combined = Path.Combine(folder, "combined.pdf");
        ConvertToPdf.CombineTiff2Pdf(tiffFolder, combined);
        Assert.Equal(3, PdfReader.Open(combined, PdfDocumentOpenMode.Import).PageCount);
    }

    /// <summary>
    /// A white one-page TIFF that states its resolution (Mono's Bitmap.Save writes none).
    /// </summary>
    private static void WriteGrayTiff(string file, int width, int height, int dpi)
    {
        // Layout: 8-byte header, the pixel bytes from offset 8, two resolution rationals of 8
        // bytes each, then the directory. For 600×300 that is 180000 pixels, resolutions at 180008
        // and the directory at 180024.
        int pixels = width * height, resolutions = 8 + pixels, directory = resolutions + 16;
        // Each entry is tag, field type and value, with a count of 1. TIFF requires the entries in
        // ascending tag order.
        int[][] tags =
        {
            new[] { 256, 3, width }, new[] { 257, 3, height }, new[] { 258, 3, 8 }, new[] { 259, 3, 1 },
            new[] { 262, 3, 1 }, new[] { 273, 4, 8 }, new[] { 277, 3, 1 }, new[] { 278, 3, height },
            new[] { 279, 4, pixels }, new[] { 282, 5, resolutions }, new[] { 283, 5, resolutions + 8 }, new[] { 296, 3, 2 }
        };
        using (BinaryWriter writer = new BinaryWriter(File.Create(file)))
        {
            // "II" marks little-endian, which matches BinaryWriter; 42 is the TIFF marker.
            writer.Write(new byte[] { (byte)'I', (byte)'I', 42, 0 });
            writer.Write(directory);
            writer.Write(Enumerable.Repeat((byte)255, pixels).ToArray());
            // Two rationals, dpi/1 each: horizontal first, then vertical.
            foreach (int value in new[] { dpi, 1, dpi, 1 })
                writer.Write(value);
            writer.Write((short)tags.Length);
            foreach (int[] tag in tags)
            {
                writer.Write((short)tag[0]);
                writer.Write((short)tag[1]);
                writer.Write(1);
                writer.Write(tag[2]);
            }
            // A next-directory offset of zero ends the file after one page.
            writer.Write(0);
        }
    }

    [Fact]
    public void ZipFile_AddsEntriesUnderPassword()
    {
        string zip = Path.Combine(folder, "transfer.zip");
        string first = Path.Combine(folder, "first.txt");
        string second = Path.Combine(folder, "second.txt");
        File.WriteAllText(first, "Akte 1");
        File.WriteAllText(second, "Akte 2");

        NorriZo.ZipFile.AddToZip(first, zip, "a.txt", "yek");
        // The second call adds to the existing archive instead of replacing it.
        NorriZo.ZipFile.AddToZip(second, zip, "b.txt", "yek");

        using (Ionic.Zip.ZipFile read = Ionic.Zip.ZipFile.Read(zip))
        {
            Assert.Equal(new[] { "a.txt", "b.txt" }, read.EntryFileNames.OrderBy(n => n));
            // Extracting without the password fails, which shows the entry is encrypted.
            Assert.Throws<Ionic.Zip.BadPasswordException>(() => read["b.txt"].Extract(new MemoryStream()));
            MemoryStream content = new MemoryStream();
            read["b.txt"].ExtractWithPassword(content, "yek");
            Assert.Equal("Akte 2", System.Text.Encoding.UTF8.GetString(content.ToArray()));
        }
    }

    [Fact]
    public void FBHandler_ShowsTheLogThatLoggerWrites()
    {
        // The GUID makes the message unique, so the assertion cannot match an older log line.
        string message = "Fehler " + Guid.NewGuid();
        Logger.Log(message);

        using (FBHandler handler = new FBHandler { ApplicationName = "NorriZo" })
        {
            handler.Show();
            Assert.Contains(message, handler.Controls.OfType<TextBox>().Single().Text);
        }
    }
}
