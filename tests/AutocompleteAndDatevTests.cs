using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using System.Windows.Forms;
using System.Xml.Linq;
using NorriZo.Basis.Helper.DatevAnwalt;
using NorriZo.Framework.Basis.Components;
using NorriZo.Framework.Basis.Connector;
using Xunit;

namespace NorriZo.Tests
{
    /// <summary>
    /// Autocomplete items on the stand-in text box, the DATEV text SQL and the DATEV connection's
    /// signature check and RunOnce.
    /// </summary>
    public class AutocompleteAndDatevTests : IDisposable
    {
        /// <summary>
        /// A fresh folder per test instance. xUnit builds a new instance for each test, so the
        /// constructor and Dispose run around every test.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "datev-" + Guid.NewGuid().ToString("N"));
        private readonly string dataHomeBefore = Environment.GetEnvironmentVariable("XDG_DATA_HOME");

        public AutocompleteAndDatevTests()
        {
            Directory.CreateDirectory(dir);
            // Mono puts Application.LocalUserAppDataPath, where RunOnce writes, under XDG_DATA_HOME.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", dir);
        }

        public void Dispose()
        {
            // The variable is restored before the folder goes, so later tests see it as it was.
            // The recursive delete also removes the emitted host program and whatever RunOnce
            // wrote there.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", dataHomeBefore);
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// Chooses the item for the fragment from..to of line 0 as the menu does.
        /// </summary>
        private static AutocompleteTextBox Choose(AutocompleteItem item, string text, int from, int to, bool autoIndent)
        {
            var tb = new AutocompleteTextBox(text) { AutoIndent = autoIndent };
            // The selection is anchored at to and extended left to from, so InsertText replaces
            // exactly the fragment, as the menu does before it calls OnSelected.
            tb.Selection.Start = new Place(to, 0);
            while (tb.Selection.Start.iChar > from)
                tb.Selection.GoLeft(true);
            tb.InsertText(item.GetTextForReplace());
            var menu = new AutocompleteMenu { Fragment = new TextRange(tb, new Place(from, 0), new Place(to, 0)) };
            item.OnSelected(menu, new SelectedEventArgs { Item = item, Tb = tb });
            return tb;
        }

        [Theory]
        [InlineData(true, "x = if ()\n{\n    foo;\n}\nend")]
        [InlineData(false, "x = if ()\n{\nfoo;\n}\nend")]
        public void SnippetPutsTheCaretAtItsMark(bool autoIndent, string expected)
        {
            // Fragment 4..6 is "if". The caret must land where the ^ mark was, after "x = if (": 4
            // + 4 = character 8. The mark itself is removed.
            AutocompleteTextBox tb = Choose(new SnippetAutocompleteItem("if (^)\n{\nfoo;\n}"), "x = if\nend", 4, 6, autoIndent);

            Assert.Equal(expected, tb.Text);
            Assert.Equal(new Place(8, 0), tb.Selection.Start);
            // Selecting must close every update block it opened.
            Assert.False(tb.IsUpdating || tb.Selection.IsUpdating);
        }

        [Fact]
        public void ItemsCompareAndReplaceText()
        {
            var snippet = new SnippetAutocompleteItem("while (^)");
            // Snippets match by case-insensitive prefix and hide once the fragment is the whole
            // text.
            Assert.Equal(CompareResult.Visible, snippet.Compare("WHI"));
            Assert.Equal(CompareResult.Hidden, snippet.Compare("while (^)"));
            Assert.Equal(CompareResult.Hidden, snippet.Compare("if"));

            var method = new MethodAutocompleteItem("Dispose()");
            // Method items match on the part after the last dot, so a fragment without a dot hides
            // them.
            Assert.Equal(CompareResult.Hidden, method.Compare("Dispose"));
            Assert.Equal(CompareResult.Visible, method.Compare("conn."));
            Assert.Equal(CompareResult.Visible, method.Compare("conn.POS"));
            Assert.Equal(CompareResult.Hidden, method.Compare("conn.Close"));
            // GetTextForReplace keeps the prefix up to the last dot from the most recent Compare.
            Assert.Equal(CompareResult.VisibleAndSelected, method.Compare("db.conn.dis"));
            Assert.Equal("db.conn.Dispose()", method.GetTextForReplace());

            var suggest = new SuggestItem("SELECT", 2);
            // A suggest item is shown whatever the fragment.
            Assert.Equal(CompareResult.Visible, suggest.Compare("xyz"));
            Assert.Equal("SELECT", suggest.GetTextForReplace());
        }

        [Fact]
        public void LangtextSqlQuotesTextAndLineBreaks()
        {
            // Single quotes are doubled and Environment.NewLine becomes a single \r.
            Assert.Equal("EXEC dbo.LT_ALTA_Text_Save @TEXT='Meier''s\rAkte', @ID=5, @REGISTER=2, @STANDORTO=1;",
                Functions.langtextSQLForText("Meier's" + Environment.NewLine + "Akte", 5, 2, 1));
            // Register and STANDORTO default to 0.
            Assert.Equal("EXEC dbo.LT_ALTA_Text_Save @TEXT='x', @ID=7, @REGISTER=0, @STANDORTO=0;", Functions.langtextSQLForText("x", 7));
            // Empty or null text gives no statement at all.
            Assert.Null(Functions.langtextSQLForText("", 7));
            Assert.Null(Functions.langtextSQLForText(null, 7));
        }

        /// <summary>
        /// Runs the call in a new AppDomain whose entry assembly is an empty unsigned program
        /// (the test domain has none); returns what the call stored as "result".
        /// </summary>
        private object InHost(CrossAppDomainDelegate call, string configFile = null)
        {
            // The host program only returns, but running it makes it the host domain's entry
            // assembly. It is written into the temp folder, which Dispose deletes.
            AssemblyBuilder ab = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName("DatevHost"), AssemblyBuilderAccess.Save, dir);
            TypeBuilder type = ab.DefineDynamicModule("DatevHost", "DatevHost.exe").DefineType("DatevHost.Program", TypeAttributes.Public);
            MethodBuilder main = type.DefineMethod("Main", MethodAttributes.Public | MethodAttributes.Static, typeof(void), Type.EmptyTypes);
            main.GetILGenerator().Emit(OpCodes.Ret);
            type.CreateType();
            ab.SetEntryPoint(main);
            ab.Save("DatevHost.exe");

            // ApplicationBase is the test's own folder, so the host domain can load the test and
            // library assemblies.
            var setup = new AppDomainSetup { ApplicationBase = AppDomain.CurrentDomain.BaseDirectory, ConfigurationFile = configFile };
            AppDomain host = AppDomain.CreateDomain("DatevHost", null, setup);
            try
            {
                host.ExecuteAssembly(Path.Combine(dir, "DatevHost.exe"));
                // The callbacks are static, so the delegate carries no target object across the
                // domain boundary. Results come back through SetData as strings or string arrays.
                host.DoCallBack(call);
                return host.GetData("result");
            }
            finally
            {
                // The host domain is unloaded even when the call throws.
                AppDomain.Unload(host);
            }
        }

        private static void AskSelectedInHost()
        {
            string refusal = null;
            try
            {
                new DatevConnection();
            }
            catch (Exception e)
            {
                refusal = e.GetType().Name;
            }
            // A null property value concatenates as empty and gives "Name=". The refusal entry
            // goes last.
            AppDomain.CurrentDomain.SetData("result", typeof(DatevConnection).GetProperties(BindingFlags.Public | BindingFlags.Static)
                .Select(p => p.Name + "=" + p.GetValue(null)).Concat(new[] { "refusal=" + refusal }).ToArray());
        }

        [Fact]
        public void SignatureCheckRefusesThisBuildSoSelectedDatabasesAreNull()
        {
            var answers = (string[])InHost(AskSelectedInHost);

            // 16 public static properties plus the refusal entry.
            Assert.Equal(16, answers.Length - 1);
            Assert.All(answers.Take(16), a => Assert.Matches(@"^(Selected\w+=|CurrentPhantasyUser(SO|ID)=0)$", a));
            // The unsigned entry program has no signer certificate to read.
            Assert.Equal("refusal=CryptographicException", answers[16]);
        }

        private static void RunOnceInHost()
        {
            DatevConnection.RunOnce(AppDomain.CurrentDomain.SetupInformation.ConfigurationFile.EndsWith("block.config"));
            AppDomain.CurrentDomain.SetData("result", Application.LocalUserAppDataPath);
        }

        [Fact]
        public void RunOnceWritesConfigAndSourceFromTheTemplates()
        {
            // RunOnce runs in the host domain, so this domain's APP_CONFIG_FILE must come out
            // unchanged.
            object configBefore = AppDomain.CurrentDomain.GetData("APP_CONFIG_FILE");

            var appData = (string)InHost(RunOnceInHost);

            string src = appData + @"\datev.src.cs";
            XDocument config = XDocument.Load(Path.Combine(appData, "DatevHost.exe.datev.config"));
            Assert.Equal(src, config.Root.Element("appSettings").Element("add").Attribute("value").Value);
            Assert.StartsWith("namespace DatevHost\n{", File.ReadAllText(Path.Combine(appData, "datev.src.cs")).Replace("\r\n", "\n"));
            Assert.Equal(configBefore, AppDomain.CurrentDomain.GetData("APP_CONFIG_FILE"));
        }

        [Theory]
        [InlineData("{0}")]
        [InlineData("<configuration><appSettings />{0}</configuration>")]
        public void RunOnceMergesTheDatevBlockOfTheCurrentConfig(string config)
        {
            string block = Path.Combine(dir, "block.config");
            // In one case the block is the root; in the other it sits in a configuration beside an
            // empty appSettings. Both must merge to appSettings followed by connectionStrings.
            File.WriteAllText(block, "<?xml version=\"1.0\"?>" + string.Format(config, "<datev.block><connectionStrings><add name=\"Datev\" connectionString=\"Server=127.0.0.1\" />"
                + "</connectionStrings></datev.block>"));

            var appData = (string)InHost(RunOnceInHost, block);

            XElement root = XDocument.Load(Path.Combine(appData, "DatevHost.exe.datev.config")).Root;
            Assert.Equal(new[] { "appSettings", "connectionStrings" }, root.Elements().Select(e => e.Name.LocalName));
            Assert.Equal("Datev", root.Element("connectionStrings").Element("add").Attribute("name").Value);
        }

        [Fact]
        public void RunOnceWithoutEntryAssemblyReportsTheResolvedPaths()
        {
            object configBefore = AppDomain.CurrentDomain.GetData("APP_CONFIG_FILE");
            // Precondition: the test domain has no entry assembly. That makes RunOnce fail with a
            // NullReferenceException wrapped in a message naming the resolved paths.
            Assert.Null(Assembly.GetEntryAssembly());

            Exception e = Assert.Throws<Exception>(() => DatevConnection.RunOnce());

            Assert.StartsWith("AppData-Path: " + Application.LocalUserAppDataPath + Environment.NewLine + "Friendly AppDomain Name: ", e.Message);
            Assert.IsType<NullReferenceException>(e.InnerException);
            Assert.Equal(configBefore, AppDomain.CurrentDomain.GetData("APP_CONFIG_FILE"));
        }
    }
}
