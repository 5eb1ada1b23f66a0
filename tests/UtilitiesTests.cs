using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Data;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Windows.Forms;
using NorriZo.Basis;
using NorriZo.Framework.Basis;
using NorriZo.Framework.Basis.Utilities;
using Xunit;

namespace NorriZo.Tests
{
    /// <summary>
    /// Form state, conversion, configuration, logging and system helpers.
    /// </summary>
    public class UtilitiesTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "utilities-" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// Client adds a string property only known at runtime, so the converter must read each
        /// object's actual type. Age is an int and is dropped.
        /// </summary>
        public class Person
        {
            public string Name { get; set; }
            public int Age { get; set; }
        }

        public class Client : Person
        {
            public string City { get; set; }
        }

        public UtilitiesTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// The same controls each time, as a form opened again.
        /// </summary>
        private static Form BuildForm()
        {
            var form = new Form { Name = "frmSettings" };
            var panel = new Panel { Name = "pnlInner" };
            panel.Controls.Add(new TextBox { Name = "txtInner" });
            var combo = new ComboBox { Name = "cboLevel", DropDownStyle = ComboBoxStyle.DropDownList };
            combo.Items.AddRange(new object[] { "Basis", "Profi", "Kanzlei" });
            var view = new ListView { Name = "lvwFiles", CheckBoxes = true };
            view.Items.Add(new ListViewItem(new[] { "a.txt", "1 KB" }));
            // Without the new-row line, the grid holds exactly the two restored rows, which gives
            // the four cell values asserted.
            var grid = new DataGridView { Name = "dgvRates", AllowUserToAddRows = false };
            grid.Columns.Add("colYear", "Jahr");
            grid.Columns.Add("colRate", "Satz");
            var tabs = new TabControl { Name = "tabMain" };
            tabs.TabPages.Add(new TabPage { Name = "tpOne" });
            tabs.TabPages.Add(new TabPage { Name = "tpTwo" });
            form.Controls.AddRange(new Control[]
            {
                new TextBox { Name = "txtName" }, new CheckBox { Name = "chkActive" }, panel, combo, view, grid, tabs
            });
            return form;
        }

        /// <summary>
        /// A saved state as Serialise writes it.
        /// </summary>
        private string SavedState(string controls)
        {
            File.WriteAllText(dir + "/form.xml", "<?xml version=\"1.0\"?><EasySerialisor>" + controls + "</EasySerialisor>");
            return dir + "/form.xml";
        }

        private static string Saved(string type, string name, string content, bool visible = true)
        {
            // bool.ToString writes "True" or "False", as Serialise does.
            return "<Control Type=\"System.Windows.Forms." + type + "\" Name=\"" + name + "\">" + content
                + "<Visibility>" + visible + "</Visibility></Control>";
        }

        [Fact]
        public void FormSerialisorRestoresControlsIntoANewForm()
        {
            string file = SavedState(
                Saved("TextBox", "txtName", "<Content>Meier</Content>")
                + Saved("CheckBox", "chkActive", "<Check>True</Check>")
                + Saved("Panel", "pnlInner", Saved("TextBox", "txtInner", "<Content>inner</Content>", false))
                + Saved("ComboBox", "cboLevel", "<Content>Profi</Content><SelectedIndex>1</SelectedIndex>")
                + Saved("ListView", "lvwFiles",
                    "<Item Check=\"True\" Content=\"a.txt\" SubItemCount=\"2\"><SubItem><Index>1</Index><Content>1 KB</Content></SubItem></Item>"
                    + "<Item Check=\"False\" Content=\"b.txt\" SubItemCount=\"2\"><SubItem><Index>1</Index><Content>2 KB</Content></SubItem></Item>")
                + Saved("DataGridView", "dgvRates", "<DataGrid cols=\"2\" rows=\"2\"><Row><Field Value=\"2020\" ColName=\"colYear\" Index=\"0\" />"
                    + "<Field Value=\"5\" ColName=\"colRate\" Index=\"0\" /></Row><Row><Field Value=\"2021\" ColName=\"colYear\" Index=\"1\" /></Row></DataGrid>")
                + Saved("TabControl", "tabMain", "<SelectedIndex>1</SelectedIndex>"));

            using (Form form = BuildForm())
            {
                FormSerialisor.Deserialise(form, file);

                Assert.Equal("Meier", form.Controls["txtName"].Text);
                Assert.True(((CheckBox)form.Controls["chkActive"]).Checked);
                Assert.Equal("inner", form.Controls["pnlInner"].Controls["txtInner"].Text);
                Assert.False(form.Controls["pnlInner"].Controls["txtInner"].Visible);
                Assert.Equal(1, ((ComboBox)form.Controls["cboLevel"]).SelectedIndex);
                // a.txt was already listed: only its check mark is taken over.
                Assert.Equal(new[] { "a.txt|1 KB|True", "b.txt|2 KB|False" }, ((ListView)form.Controls["lvwFiles"]).Items.Cast<ListViewItem>()
                    .Select(i => i.SubItems[0].Text + "|" + i.SubItems[1].Text + "|" + i.Checked));
                // The second saved row has only colYear, so its colRate cell stays null.
                Assert.Equal(new object[] { "2020", "5", "2021", null }, ((DataGridView)form.Controls["dgvRates"]).Rows.Cast<DataGridViewRow>()
                    .SelectMany(r => r.Cells.Cast<DataGridViewCell>().Select(c => c.Value)));
                Assert.Equal(1, ((TabControl)form.Controls["tabMain"]).SelectedIndex);
            }
        }

        [Fact]
        public void FormSerialisorSkipsWhatNoLongerFits()
        {
            string file = SavedState(Saved("ComboBox", "cboLevel", "<Content>Profi</Content><SelectedIndex>1</SelectedIndex>")
                + Saved("ListBox", "lstYears", "<SelectedIndex>5</SelectedIndex>")
                + Saved("TextBox", "txtName", "<Content>Meier</Content>") + Saved("TextBox", "txtGone", "<Content>x</Content>"));

            using (var form = new Form())
            {
                // The item list changed: only the text comes back.
                var combo = new ComboBox { Name = "cboLevel" };
                combo.Items.AddRange(new object[] { "Profi", "Basis" });
                form.Controls.Add(combo);
                // Fewer items than when saved: the index is skipped.
                var years = new ListBox { Name = "lstYears" };
                years.Items.AddRange(new object[] { "2020", "2021" });
                form.Controls.Add(years);
                // Same name, other type: left as it is.
                form.Controls.Add(new CheckBox { Name = "txtName", Text = "unchanged" });

                FormSerialisor.Deserialise(form, file);
                // A missing file leaves the form unchanged and throws nothing.
                FormSerialisor.Deserialise(form, Path.Combine(dir, "missing.xml"));

                Assert.Equal("Profi", combo.Text);
                // The text "Profi" wins: it now sits at index 0, and the saved index 1 is ignored.
                Assert.Equal(0, combo.SelectedIndex);
                Assert.Equal("unchanged", form.Controls["txtName"].Text);
                // The saved index 5 is beyond the two items, so nothing is selected.
                Assert.Equal(-1, years.SelectedIndex);
            }
        }

        [Fact]
        public void DataTableConverterTakesStringProperties()
        {
            DataTable table = DataTableConverter.convertObjectToDataTable(new List<Person>
            {
                new Person { Name = "Meier", Age = 40 },
                new Client { Name = "Schulz", Age = 50, City = "Köln" }
            });

            // Only string properties become columns, taken from all objects. City is null in the
            // Person row.
            Assert.Equal(new[] { "Name", "City" }, table.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
            Assert.Equal("Meier", table.Rows[0]["Name"]);
            Assert.True(table.Rows[0].IsNull("City"));
            Assert.Equal("Köln", table.Rows[1]["City"]);
            // An empty list and null both give null, not an empty table.
            Assert.Null(DataTableConverter.convertObjectToDataTable(new List<Person>()));
            Assert.Null(DataTableConverter.convertObjectToDataTable<Person>(null));
        }

        [Fact]
        public void FitStringLineLengthBreaksLongLines()
        {
            // Width 10 breaks at the last space within the first 10 characters.
            Assert.Equal("Die Akte\nist neu", new FitStringLineLength("Die Akte ist neu", 10).ContentString);
        }

        [Fact]
        public void FitStringLineLengthBreakChoices()
        {
            Assert.Equal("kurz", new FitStringLineLength("kurz", 10).ContentString);
            // Last space within the line, even far to the left.
            Assert.Equal("aaa\nbbbbbbbbb\ncc", new FitStringLineLength("aaa bbbbbbbbb cc", 10).ContentString);
            // No break character: cut hard at the line length.
            Assert.Equal("abcde\nfghij\nklmno\np", new FitStringLineLength("abcdefghijklmnop", 5).ContentString);
            // An existing line break is used as the break.
            Assert.Equal("ab\ncdefg\nhij", new FitStringLineLength("ab\ncdefghij", 5).ContentString);
        }

        [Fact]
        public void ReadConfigurationsBuildsDictionaryAndRejectsMalformedValues()
        {
            // Each entry is "key;value" with exactly one semicolon.
            var sc = new StringCollection { "KEY1;Wert 1", "KEY2;Wert 2" };
            StringDictionary dict = ReadConfigurations.ermitteleStringDictionary(sc);
            Assert.Equal("Wert 2", dict["KEY2"]);
            Assert.Equal(new[] { "KEY1;Wert 1", "KEY2;Wert 2" }, ReadConfigurations.ermitteleListOfStrings(sc));
            // An empty collection gives null, not an empty list.
            Assert.Null(ReadConfigurations.ermitteleListOfStrings(new StringCollection()));

            // No semicolon, two semicolons and a repeated key each throw FormatException.
            foreach (var bad in new[] { new[] { "KEY1" }, new[] { "KEY1;a;b" }, new[] { "KEY1;a", "KEY1;b" } })
            {
                var badSc = new StringCollection();
                badSc.AddRange(bad);
                Assert.Throws<FormatException>(() => ReadConfigurations.ermitteleStringDictionary(badSc));
            }
        }

        [Fact]
        public void LoggerAppendsEntriesAndSwallowsErrors()
        {
            // The "sub" folder does not exist yet; Log creates it.
            string file = Path.Combine(dir, "sub", "app.log");

            Logger.Log("first", file);
            Logger.Log("second", file);
            // The target is a directory, so the write fails; Log swallows the error and adds
            // nothing.
            Logger.Log("lost", dir);

            string[] lines = File.ReadAllLines(file).Where(l => l.Length > 0).ToArray();
            Assert.Equal(2, lines.Length);
            Assert.EndsWith(": first", lines[0]);
            Assert.EndsWith(": second", lines[1]);
        }

        [Fact]
        public void PrintFileOfAMissingFileThrowsFileNotFound()
        {
            Assert.Throws<FileNotFoundException>(() => PrintMethods.PrintFile(Path.Combine(dir, "missing.pdf")));
        }

        [Fact]
        public void SystemInfoOnThisMachine()
        {
            Assert.False(SystemInfo.ExistsRegistryKey(@"HKEY_CURRENT_USER\Software\NorriZo.Tests\Missing"));
            // An unknown hive and a missing hive are both ArgumentException.
            Assert.Throws<ArgumentException>(() => SystemInfo.ExistsRegistryKey(@"HKEY_NOWHERE\Software"));
            Assert.Throws<ArgumentException>(() => SystemInfo.ExistsRegistryKey(@"Software"));
            // Mono counts root as the administrator.
            Assert.Equal(Environment.UserName == "root", SystemInfo.IsUserAdministrator);
        }

        [Fact]
        public void DatevDrivesAreReadFromTheRegistry()
        {
            using (var key = Microsoft.Win32.Registry.LocalMachine.CreateSubKey(@"SOFTWARE\DATEV\Organizer\Common"))
            {
                key.SetValue("Datenverzeichnis", @"D:\");
                key.SetValue("Installationsverzeichnis", @"E:\");
            }
            try
            {
                // Only the drive and colon are kept; the trailing backslash is dropped.
                Assert.Equal("D:", GlobalParameters.DatevDataDrive);
                Assert.Equal("E:", GlobalParameters.DatevInstallDrive);
            }
            finally
            {
                // Deletes the whole tree this test created, not just the Common key.
                Microsoft.Win32.Registry.LocalMachine.DeleteSubKeyTree(@"SOFTWARE\DATEV");
            }
        }

        [Fact]
        public void WorkstationGuidIsEmptyForNamedNetworkCards()
        {
            // Mono on Linux names its cards (lo, eth0) instead of giving them GUIDs.
            Assert.False(Guid.TryParse(NetworkInterface.GetAllNetworkInterfaces().First().Id, out _));
            // Only the first card's id is checked above; with no GUID id, WorkstationGuid is
            // Guid.Empty.
            Assert.Equal(Guid.Empty, GlobalParameters.WorkstationGuid);
        }
    }
}
