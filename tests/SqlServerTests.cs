using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using NorriZo.Framework.Basis.Connector;
using NorriZo.Framework.Basis.Extensions;
using NorriZo.Framework.Basis.Forms;
using NorriZo.Framework.Basis.Utilities;
using NorriZo.Lib.Phantasy;
using Xunit;

namespace NorriZo.Tests
{
    /// <summary>
    /// The SQL connectors, FormCustomDb and PhantasyDBAccess on the stand-in SQL Server that
    /// build.sh starts on 127.0.0.1:14330; the code's own server names (127.0.0.1\SQLEXPRESS)
    /// reach it through the instance look-up on UDP 1434.
    /// </summary>
    public class SqlServerTests : IDisposable
    {
        private const string Instance = @"127.0.0.1\SQLEXPRESS";
        private readonly string dir;

        public SqlServerTests()
        {
            dir = Path.Combine(Path.GetTempPath(), "sqltests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            // Environment variables are process-wide; clearing this one keeps later tests from
            // reading a deleted folder.
            Environment.SetEnvironmentVariable("PHANTASY_STANDIN_DIR", null);
            Directory.Delete(dir, true);
        }

        /// <summary>Fills a database directly, without the code under test.</summary>
        private static void Fill(string database)
        {
            // Connects by port rather than instance name, so filling does not depend on the
            // instance look-up.
            using (var connection = new SqlConnection("Server=127.0.0.1,14330;Database=" + database + ";User ID=sa;Password=x"))
            {
                connection.Open();
                // Dropping first resets the table to the two rows (1,'a') and (2,'b') that the
                // assertions expect, whatever an earlier test left.
                foreach (string sql in new[] { "DROP TABLE IF EXISTS person", "CREATE TABLE person (id INT, name NVARCHAR(50))", "INSERT INTO person VALUES (1, 'a'), (2, 'b')" })
                    new SqlCommand(sql, connection).ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Fills the dialog's boxes, shows it and presses OK. MessageBox blocks under Mono, so a
        /// timer closes every other form that opens meanwhile; their captions are returned.
        /// </summary>
        private static List<string> Confirm(FormCustomDb form, string server)
        {
            // Values and box names pair by index.
            string[] values = { server, "SQLEXPRESS", "customdb", "sa", "secret" };
            string[] boxes = { "dbServerNameTextBox", "serverInstanceTextBox", "dbNameTextBox", "customDbUserIdTextBox", "passwordTextBox" };
            for (int i = 0; i < boxes.Length; i++)
                form.Controls[boxes[i]].Text = values[i];
            var shown = new List<string>();
            // A Windows Forms timer ticks on the UI thread, including inside a blocking message
            // box loop, which is how it can close those forms.
            using (var timer = new Timer { Interval = 100 })
            {
                timer.Tick += (s, e) =>
                {
                    // ToList copies the forms first, because Close changes OpenForms while it is
                    // being enumerated.
                    foreach (Form other in Application.OpenForms.Cast<Form>().Where(f => f != form).ToList())
                    {
                        shown.Add(other.Text);
                        other.Close();
                    }
                };
                timer.Start();
                // The click runs the connection test before it returns, so the caption list is
                // complete when it is returned.
                form.Show();
                ((Button)form.Controls["okBttn"]).PerformClick();
            }
            return shown;
        }

        [Fact]
        public void FormCustomDb_RightSettings_AreTestedSavedEncryptedAndRestored()
        {
            string ini = Path.Combine(dir, "ZalsalorCustomDB.ini");
            using (var form = new FormCustomDb(dir))
            {
                // No other form opened, so no message was shown for the right settings.
                Assert.Empty(Confirm(form, "127.0.0.1"));
                Assert.Equal(DialogResult.OK, form.DialogResult);
                Assert.Equal("customdb", form.Connection.Database);
                form.Connection.Dispose();
            }
            // The password is stored AES-encrypted under the box's name in the PARAMETER section,
            // never as plain text.
            Assert.DoesNotContain("secret", File.ReadAllText(ini));
            Assert.Equal("secret", new IniReader(ini) { Section = "PARAMETER" }.ReadString("passwordTextBox").DecryptAES128("KSC-7"));
            // A new form in the same folder reads the saved settings back; server and instance are
            // joined with a backslash.
            using (var again = new FormCustomDb(dir))
                Assert.Equal("Server=" + Instance + ";Database=customdb;User ID=sa;Password=secret;Integrated Security=False", again.ConnectionString);
        }

        [Fact]
        public void FormCustomDb_WrongServer_ShowsTheErrorAndSavesNothing()
        {
            using (var form = new FormCustomDb(dir))
            {
                // Exactly one form, the error message, opened.
                Assert.Single(Confirm(form, "nosuchhost.invalid"));
                Assert.NotEqual(DialogResult.OK, form.DialogResult);
                Assert.False(form.SqlConnectionAvailable);
            }
            // A failed connection test writes no settings file.
            Assert.False(File.Exists(Path.Combine(dir, "ZalsalorCustomDB.ini")));
        }

        [Fact]
        public void SqlConnector_SettingsStoredEncrypted_QueriesLogged()
        {
            // SqlConnector keeps its settings in a fixed per-user file outside the test folder, so
            // finally deletes it.
            string ini = Path.Combine(Application.LocalUserAppDataPath, "SqlConnect.ini");
            Fill("connector");
            try
            {
                // Setting the properties alone writes the file; the object is not used afterwards.
                new SqlConnector { Server = "127.0.0.1", Instance = "SQLEXPRESS", Database = "connector", Username = "sa", Password = "secret", TrustedConnection = false };
                Assert.DoesNotContain("secret", File.ReadAllText(ini));

                // A connector with nothing set reads back the saved settings.
                var connector = new SqlConnector { LogSql = true };
                Assert.Equal(@"Server=127.0.0.1\SQLEXPRESS;Database=connector;User Id =sa;Password=secret;Trusted_Connection = False", connector.ConnectionString);
                Assert.Equal("sa", connector.DBUser);
                Assert.Contains("connector", connector.Databases);
                DataTable table = connector.GetSqlAsDataTable("SELECT id, name FROM person ORDER BY id", "person");
                Assert.Equal(new object[] { "person", 2, "b" }, new object[] { table.TableName, table.Rows.Count, table.Rows[1]["name"] });
                Assert.Equal(2, connector.GetSqlAsInt("SELECT COUNT(*) FROM person"));
                Assert.Equal(0, connector.GetSqlAsInt("SELECT id FROM person WHERE id = 99"));
                // Only the three queries are logged: the data table, the count, then id 99. The
                // database list is not.
                Assert.Equal(3, connector.SqlHistoryLog.Count);
                Assert.Equal("SELECT COUNT(*) FROM person", connector.SqlHistoryLog[1]);
                connector.Connection.Dispose();
            }
            finally
            {
                File.Delete(ini);
            }
        }

        [Fact]
        public void SQLFlexibleConnection_EachQueryMethod()
        {
            Fill("flexible");
            var flexible = new SQLFlexibleConnection(@"Server=" + Instance + ";Database=flexible;User ID=sa;Password=x");
            Assert.Equal(1, flexible.ExecuteSql("UPDATE person SET name = 'c' WHERE id = 2"));
            Assert.Equal(2, flexible.GetSqlAsInt("SELECT COUNT(*) FROM person"));
            Assert.Equal(0, flexible.GetSqlAsInt("SELECT id FROM person WHERE id = 99"));
            Assert.Equal("c", flexible.GetSqlAsString("SELECT name FROM person WHERE id = 2"));
            // Unlike GetSqlAsInt, which gives 0, no row here gives null.
            Assert.Null(flexible.GetSqlAsString("SELECT name FROM person WHERE id = 99"));
            Assert.Equal("2", flexible.executeSQLwithOutput("SELECT MAX(id) FROM person"));
            Assert.Equal(new[] { new[] { "1", "a" }, new[] { "2", "c" } }, flexible.getSQLAsStringArray("SELECT id, name FROM person ORDER BY id"));
            Assert.Equal(new[] { "1", "a" }, flexible.getSQLAsStringList("SELECT id, name FROM person ORDER BY id")[0]);
            Assert.Equal(new[] { "a", "c" }, flexible.getSQLAsStringListReturnFirstValueOnly("SELECT name FROM person ORDER BY id"));
            DataTable table = flexible.GetSqlAsDataTable("SELECT * FROM person", "person");
            Assert.Equal(new object[] { "person", 2 }, new object[] { table.TableName, table.Rows.Count });

            // All statements run in one transaction, and the blank entry does not stop them.
            flexible.ExecuteTransactionSql(new List<string> { "INSERT INTO person VALUES (3, 'd')", " ", "DELETE FROM person WHERE id = 1" });
            Assert.Equal(new[] { "2", "3" }, flexible.getSQLAsStringListReturnFirstValueOnly("SELECT id FROM person ORDER BY id"));

            // The connection that checks the string goes back to the pool.
            string single = @"Server=" + Instance + ";Database=flexible;User ID=sa;Password=x;Max Pool Size=1;Connect Timeout=3";
            // With Max Pool Size=1 and a 3-second timeout, the next open would time out if the
            // constructor kept its checking connection.
            new SQLFlexibleConnection(single);
            Assert.Equal("c", new SQLFlexibleConnection(single).GetSqlAsString("SELECT name FROM person WHERE id = 2"));
        }

        [Fact]
        public void SQLFlexibleConnection_FailuresRollBackOrThrowFromTheConstructor()
        {
            Fill("flexible");
            var flexible = new SQLFlexibleConnection(@"Server=" + Instance + ";Database=flexible;User ID=sa;Password=x");
            // The DELETE ran before the failing INSERT but is rolled back, so the count stays 2.
            // The SqlException reaches the caller.
            Assert.Throws<SqlException>(() => flexible.ExecuteTransactionSql(new List<string> { "DELETE FROM person", "INSERT INTO nosuch VALUES (1)" }));
            Assert.Equal("2", flexible.GetSqlAsString("SELECT COUNT(*) FROM person"));
            // An unknown keyword is rejected already in the constructor.
            Assert.Throws<ArgumentException>(() => new SQLFlexibleConnection("Server=" + Instance + ";Nonsense=1"));
        }

        [Fact]
        public void PhantasyDBAccess_QueriesTheDatabaseTheOdbcSettingsName()
        {
            // Init reads db.txt and the settings file from the folder this variable names. The
            // ODBC fields below are static and shared.
            Environment.SetEnvironmentVariable("PHANTASY_STANDIN_DIR", dir);
            File.WriteAllLines(Path.Combine(dir, "db.txt"), new[] { "path=" + dir + "/", "name=" + Instance });
            PhantasyWrapper.ODBC_SERVER = "127.0.0.1";
            PhantasyWrapper.ODBC_INSTANCE = "SQLEXPRESS";
            PhantasyWrapper.ODBC_ACCOUNT = "sa";
            // The database name comes from the ODBC section; Fill creates that database.
            new IniReader(Path.Combine(dir, PhantasyWrapper.INI_FILE)) { Section = "ODBC" }.Write("Database", "akten");
            Fill("akten");

            PhantasyDBAccess.Init();
            Assert.Equal(new[] { new[] { "2", "b" } }, PhantasyDBAccess.GetSqlAsStringArray("SELECT id, name FROM person WHERE id = 2"));
            // A failing query gives null here instead of throwing.
            Assert.Null(PhantasyDBAccess.GetSQLAsString("SELECT * FROM nosuch"));
        }
    }
}
