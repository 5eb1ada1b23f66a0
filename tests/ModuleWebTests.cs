using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using NorriZo.Framework.Basis.Connector;
using NorriZo.Framework.Basis.Forms;
using Xunit;

namespace NorriZo.Tests
{
    /// <summary>
    /// ZalsalorModuleWeb and the about dialog's update check against the module stand-in
    /// (stubs/ModuleServer, started by build.sh on app.config's URL); each test first writes the
    /// stand-in's modules file (STANDIN_MODULES_FILE).
    /// </summary>
    public class ModuleWebTests
    {
        private const string ServiceSetting = "Basis_ZalsalorModuleWebApi_ZalsalorModuleService";
        private const string NoNews = "No compatible NEWS found";

        /// <summary>
        /// Mono's Application.ProductName/ProductVersion, called from NorriZo's code under the
        /// runner (no entry assembly), are NorriZo's own product and informational version.
        /// </summary>
        private static readonly string Product = typeof(FormInfo).Assembly.GetCustomAttribute<AssemblyProductAttribute>().Product;
        private static readonly string Version = typeof(FormInfo).Assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>().InformationalVersion;

        private readonly string file = Environment.GetEnvironmentVariable("STANDIN_MODULES_FILE");

        /// <summary>
        /// Under the runner, Mono's settings provider does not read Tests.dll.config: the service URL
        /// is taken from that file (app.config) by hand.
        /// </summary>
        public ModuleWebTests()
        {
            XmlDocument config = new XmlDocument();
            config.Load(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile);
            // The URL is reset for every test instance, so the closed port set by the
            // stopped-server test does not carry over.
            Properties.Settings.Default[ServiceSetting] = config.SelectSingleNode("//setting[@name='" + ServiceSetting + "']/value").InnerText;
        }

        /// <summary>
        /// Writes the modules file, one module per (name, version, change log).
        /// </summary>
        private void WriteModules(params string[][] modules)
        {
            // Disposing the writer closes the Modules element that is left open.
            using (XmlWriter w = XmlWriter.Create(file))
            {
                w.WriteStartElement("Modules");
                foreach (string[] m in modules)
                {
                    w.WriteStartElement("Modul");
                    w.WriteElementString("Modulname", m[0]);
                    w.WriteElementString("CurrentVersion", m[1]);
                    w.WriteElementString("UpdateUrl", "http://127.0.0.1/" + m[0] + ".msi");
                    w.WriteElementString("ChangeLog", m[2]);
                    w.WriteEndElement();
                }
            }
        }

        [Fact]
        public void ModuleList_IsTheServersList_AndLookupTakesTheExactName()
        {
            // "Alpha" and "alpha" are separate entries; the lookup tells them apart by case and
            // does not match a prefix.
            WriteModules(new[] { "Alpha", "1.10.0", "Alpha news" }, new[] { "alpha", "9.0", "" }, new[] { "Beta", "1.2.1", "" });

            var modules = ZalsalorModuleWeb.ZalsalorModule;

            // The list keeps the server's order.
            Assert.Equal(new[] { "Alpha", "alpha", "Beta" }, modules.Select(m => m.Name));
            Assert.Equal(new[] { "1.10.0", "Alpha news", "http://127.0.0.1/Alpha.msi" }, new[] { modules[0].LastVersion, modules[0].ChangeLog, modules[0].UpdateUrl });
            Assert.Equal("9.0", ZalsalorModuleWeb.GetLastVersionForModule("alpha"));
            Assert.Null(ZalsalorModuleWeb.GetLastVersionForModule("Alph"));
        }

        /// <summary>
        /// 1.4.2 is older than 1.10.0 because the parts compare as numbers (4 &lt; 10), not as
        /// text. An installed 1.2 against the server's 1.2.1 gives null, as do an equal version, a
        /// newer one and an unknown module.
        /// </summary>
        [Theory]
        [InlineData("Alpha", "1.4.2", "1.10.0")]
        [InlineData("Beta", "1.2", null)]
        [InlineData("Alpha", "1.10.0", null)]
        [InlineData("Alpha", "1.11", null)]
        [InlineData("Gamma", "1.0", null)]
        public void CheckNewerVersion_ComparesPartsAsNumbers(string module, string installed, string expected)
        {
            WriteModules(new[] { "Alpha", "1.10.0", "" }, new[] { "Beta", "1.2.1", "" });

            Assert.Equal(expected, ZalsalorModuleWeb.CheckNewerVersion(module, installed));
        }

        [Fact]
        public void UpdateZalsalorModul_ChangesTheServersEntry()
        {
            WriteModules(new[] { "Alpha", "1.10.0", "old" });

            string answer = ZalsalorModuleWeb.UpdateZalsalorModul(new ZalsalorModulInfo { Name = "Alpha", LastVersion = "1.11.0", ChangeLog = "new", UpdateUrl = "http://127.0.0.1/Alpha.msi" });

            Assert.Contains("1.11.0", answer);
            Assert.Contains("<CurrentVersion>1.11.0</CurrentVersion>", File.ReadAllText(file));
            Assert.Equal("new", ZalsalorModuleWeb.ZalsalorModule.Single().ChangeLog);
        }

        [Fact]
        public void ServerStopped_GivesEmptyListNullAndEmptyAnswer()
        {
            WriteModules(new[] { "Alpha", "1.10.0", "" });
            // Binding port 0 and releasing it gives a port nothing listens on, so every call meets
            // a refused connection.
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            Properties.Settings.Default[ServiceSetting] = "http://127.0.0.1:" + port + "/api/services/Module.php";

            // A failed call gives an empty list, null or an empty string instead of throwing.
            Assert.Empty(ZalsalorModuleWeb.ZalsalorModule);
            Assert.Null(ZalsalorModuleWeb.CheckNewerVersion("Alpha", "1.0"));
            Assert.Equal(string.Empty, ZalsalorModuleWeb.UpdateZalsalorModul(new ZalsalorModulInfo { Name = "Alpha", LastVersion = "2.0" }));
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void FormInfo_ShowsUpdateButtonOnlyForNewerVersion(bool newer)
        {
            // The newer version is the installed major plus one, e.g. 3.4.1 becomes 4.0; otherwise
            // the server offers exactly the installed version.
            WriteModules(new[] { Product, newer ? (int.Parse(Version.Split('.')[0]) + 1) + ".0" : Version, "" });

            using (FormInfo form = new FormInfo())
            {
                form.Show();
                Control button = form.Controls.Find("buttonStartMSInstaller", true).Single();
                Control label = form.Controls.Find("labelNoNews", true).Single();
                Stopwatch watch = Stopwatch.StartNew();
                // The message loop is pumped until the button shows or the label reports no news,
                // for at most 10 s, so either outcome ends the wait.
                while (!button.Visible && label.Text != NoNews && watch.ElapsedMilliseconds < 10000)
                {
                    Application.DoEvents();
                    System.Threading.Thread.Sleep(20);
                }

                Assert.Equal(newer, button.Visible);
                // The label has to be visible and also carry the no-news text.
                Assert.Equal(!newer, label.Visible && label.Text == NoNews);
            }
        }

        [Fact]
        public void FormUpdateNews_ShowsTheProductsChangeLog()
        {
            // Only the entry named like the product is shown; the other module's change log must
            // stay out.
            WriteModules(new[] { "Other", "5.0", "not this" }, new[] { Product, "99.1", "Faster search" });

            using (FormUpdateNews form = new FormUpdateNews())
            {
                form.Show();
                string text = form.Controls.OfType<TextBox>().Single().Text;

                Assert.Contains("99.1", text);
                Assert.Contains("Faster search", text);
                Assert.DoesNotContain("not this", text);
            }
        }
    }
}
