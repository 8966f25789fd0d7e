/*
 * Checks Telnetix.Lib's helpers, mostly through plain input-to-output assertions: file-name and
 * path rewriting, file saving and loading, configuration reading, XSLT and XML escaping, mail
 * parsing, input conversion, assembly listing and filling a DataTable. Tests that depend on
 * settings run through Fixture.WithConfiguration. It takes a lambda that edits the configuration
 * XML, an optional input and the code to run, and returns what that code passes to Fixture.Result.
 */
using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using Telnetix.Lib;
using Telnetix.Lib.Data;
using Telnetix.Lib.Xml;
using Xunit;

namespace Kotor.Tests
{
    /// <summary>Telnetix.Lib's own calls.</summary>
    public class LibTests
    {
        [Fact]
        public void FixFileNameFiltersCharactersAndCapsTheStemKeepingTheExtension()
        {
            Assert.Equal("myreport_v1.2-final.txt", IOHelper.FixFileName("my report_v1.2-final (é).txt"));
            // The cap counts the extension: 10 minus the five characters of ".xlsx" leaves a
            // five-letter stem.
            Assert.Equal("abcde.xlsx", IOHelper.FixFileName("abcdefghijkl.xlsx", 10));
            // Without a cap the whole name is limited to 32 characters: 27 stem letters plus
            // ".xlsx".
            Assert.Equal(new string('x', 27) + ".xlsx", IOHelper.FixFileName(new string('x', 40) + ".xlsx"));
            // A cap above 255 is lowered to 255.
            Assert.Equal(255, IOHelper.FixFileName(new string('x', 300) + ".txt", 300).Length);
            // An extension longer than the whole cap throws instead of being cut.
            Assert.Throws<PathTooLongException>(() => IOHelper.FixFileName("a.verylongextension", 5));
        }

        [Fact]
        public void ExpandPathResolvesItsMetaCharactersAgainstTheBase()
        {
            // A leading tilde and its backslash are replaced by the base folder.
            Assert.Equal("/srv/app/logs", IOHelper.ExpandPath(@"~\logs", "/srv/app/"));
            Assert.Equal("/var/log/", IOHelper.ExpandPath("/var/log/", "/srv/app/"));
            // Each leading ".." strips one folder from the base, then the rest is appended as
            // written, backslash included; a ".." inside a name is left alone.
            Assert.Equal("/srv" + Path.DirectorySeparatorChar + @"\logs", IOHelper.ExpandPath(@"..\logs", "/srv/app/"));
            Assert.Equal("/srv" + Path.DirectorySeparatorChar + @"\logs..old", IOHelper.ExpandPath(@"..\..\logs..old", "/srv/app/bin/"));
            Assert.Equal(@"\\server\app\logs", IOHelper.ExpandPath(@"~\logs", @"\\server\app\"));
            // A base that itself starts with a tilde, or an empty base for a tilde path, throws
            // IOException.
            Assert.Throws<IOException>(() => IOHelper.ExpandPath("logs", "~/app"));
            Assert.Throws<IOException>(() => IOHelper.ExpandPath(@"~\logs", ""));
        }

        [Fact]
        public void PathHelpersFollowTheirSeparatorRules()
        {
            // Runs of mixed separators collapse to one backslash, or to the separator passed as
            // second argument.
            Assert.Equal(@"a\b\c", IOHelper.FixPath(@"a//b\\\c"));
            Assert.Equal(@"\\server\share\c", IOHelper.FixPath(@"\\server\share//c"));
            Assert.Equal("a/b/c", IOHelper.FixPath(@"a\\b//c", "/"));
            // A leading backslash or drive prefix on the second part is dropped, so the result
            // stays under the first part.
            Assert.Equal("/srv/app/logs", IOHelper.Combine("/srv/app", @"\logs"));
            Assert.Equal("/srv/app/logs", IOHelper.Combine("/srv/app", @"C:\logs"));
            Assert.Equal("logs", IOHelper.Combine(null, "logs"));
            // An underscore and a token of eight word characters, a dot and three more go in
            // before the extension.
            Assert.Matches(@"^/srv/report_\w{8}\.\w{3}\.txt$", IOHelper.MakeFileNameUnique("/srv/report.txt"));
            // The drive and first folder, or a UNC server and share, become "...".
            Assert.Equal(@"...\report.txt", IOHelper.RemoveTopLevelDirectory(@"C:\Users\report.txt"));
            Assert.Equal(@"...\dir\report.txt", IOHelper.RemoveTopLevelDirectory(@"\\server\share\dir\report.txt"));
        }

        [Fact]
        public void FilesAreSavedLoadedAndTheirFoldersMade()
        {
            string folder = Fixture.NewFolder();
            string file = folder + "/a/b/c/d/notes.txt";

            // On a path ending in a file name only the folders are made, four levels here.
            IOHelper.VerifyPath(file);
            IOHelper.SaveTextFile(file, "first");
            IOHelper.SaveTextFile(file, "second");
            // A last segment without an extension is created as a folder itself.
            IOHelper.VerifyPath(folder + "/e/2024");
            // The current directory is process-wide, so it is changed only around the relative
            // call and restored in finally even if that call throws.
            string current = Environment.CurrentDirectory;
            Environment.CurrentDirectory = folder;
            try
            {
                IOHelper.VerifyPath("f/g/notes.txt");
            }
            finally
            {
                Environment.CurrentDirectory = current;
            }

            // The second save replaced the first text rather than appending to it.
            Assert.Equal("second", IOHelper.LoadTextFromFile(file));
            Assert.True(Directory.Exists(folder + "/e/2024"));
            Assert.True(Directory.Exists(folder + "/f/g"));
            Assert.Throws<FileNotFoundException>(() => IOHelper.LoadTextFromFile(folder + "/missing.txt"));
        }

        [Fact]
        public void SaveDebugTextFileWritesOnlyAboveTheLiveLevel()
        {
            string logs = Fixture.NewFolder() + "/";
            // The same save is run under each configuration below.
            CrossAppDomainDelegate save = () => IOHelper.SaveDebugTextFile("dump.xml", "<a/>");

            // Without tnlDebugLevel set, the save writes nothing.
            Fixture.WithConfiguration(c => Fixture.Setting(c, "tnlLogsFolder", logs), null, save);
            Assert.False(File.Exists(logs + "debug/dump.xml"));

            // At debug level 64 the same call writes under the logs folder's debug subfolder.
            Fixture.WithConfiguration(c => { Fixture.Setting(c, "tnlLogsFolder", logs); Fixture.Setting(c, "tnlDebugLevel", "64"); }, null, save);
            Assert.Equal("<a/>", File.ReadAllText(logs + "debug/dump.xml"));
        }

        [Fact]
        public void ConfigReadsTheProgramsSettings()
        {
            string result = Fixture.WithConfiguration(c =>
            {
                c.Element("connectionStrings").Add(XElement.Parse("<add name='phMachineDefault' connectionString='Data Source=server;Integrated Security=true;;' />"),
                    XElement.Parse("<add name='Db' connectionString='Initial Catalog=Kotor' />"));
                Fixture.Setting(c, "tnlSecureTransport", "Supported or Required");
                Fixture.Setting(c, "tnlApplicationId", "none");
                Fixture.Setting(c, "tnlDebugLevel", "64");
            }, null, () => Fixture.Result(string.Join("|", Config.GetConnectionString("Db"), Config.GetConnectionString("Kotor"), Config.GetConnectionString("none"),
                Config.SecureTransport, Config.ApplicationId, Config.CurrentDebugLevel, Config.GetApplicationSettingValue("ImportRootTasks", "true"), Config.GetApplicationSettingValue("none", "default"))));

            // Db is appended to the phMachineDefault string with the doubled semicolon collapsed;
            // the undefined name Kotor falls back to Kotor.sdf in the data directory, and none
            // gives an empty string. "Supported or Required" reads as Required, application id
            // none as 1 and level 64 as Debug; ImportRootTasks yields false over the passed
            // default.
            Assert.Equal("Data Source=server;Integrated Security=true;Initial Catalog=Kotor|Data Source=|DataDirectory|Kotor.sdf||Required|1|Debug|false|default", result);

            result = Fixture.WithConfiguration(c => c.Element("connectionStrings").Add(XElement.Parse("<add name='Db' connectionString='Initial Catalog=Kotor' />")),
                null, () => Fixture.Result(Config.GetConnectionString("Db")));

            // Without phMachineDefault, Db is returned as written.
            Assert.Equal("Initial Catalog=Kotor", result);
        }

        [Fact]
        public void TransformXmlAppliesAStylesheetFileOrText()
        {
            string stylesheet = Path.Combine(Fixture.NewFolder(), "list.xsl");
            // AddXslHeader turns the bare template into the stylesheet text written to the file.
            File.WriteAllText(stylesheet, XmlHelper.AddXslHeader("<xsl:template match='/'><ul><xsl:for-each select='tasks/task'><li><xsl:value-of select='.' /></li></xsl:for-each></ul></xsl:template>"));
            XmlDocument tasks = new XmlDocument();
            tasks.LoadXml("<tasks><task>Backup</task><task>Caf\u00e9</task><task>Gr\u00fcn</task></tasks>");

            // Non-ASCII output comes back as decimal character references, é as &#233;.
            Assert.Equal("<ul><li>Backup</li><li>Caf&#233;</li><li>Gr&#252;n</li></ul>", XmlHelper.TransformXML(tasks, stylesheet));
            Assert.Equal("<p>Backup</p>", XmlHelper.TransformXML("<tasks><task>Backup</task></tasks>", "<xsl:template match='/'><p><xsl:value-of select='tasks/task' /></p></xsl:template>"));
            // An empty stylesheet returns the input untransformed.
            Assert.Equal("<tasks />", XmlHelper.TransformXML("<tasks />", ""));
            Assert.Equal("<xsl:stylesheet />", XmlHelper.AddXslHeader("<xsl:stylesheet />"));
            Assert.ThrowsAny<XmlException>(() => XmlHelper.TransformXML("<tasks>", "<xsl:template match='/' />"));
        }

        [Fact]
        public void XmlTextIsEscapedAndTypographicCharactersMadePlain()
        {
            // <, > and & become entities and a double quote becomes &#x22;, but a single quote
            // stays.
            Assert.Equal("a &lt;b&gt; &amp; &#x22;c&#x22; 'd'", XmlHelper.FixString("a <b> & \"c\" 'd'"));
            Assert.Equal("", XmlHelper.FixString(null));
            // Curly quotes become straight ones, and en and em dashes become hyphens.
            Assert.Equal("'a' \"b\" - - &amp;#160; &amp;#233;", XmlHelper.FixCharacters("\u2018a\u2019 \u201cb\u201d \u2013 \u2014 \u2026 \u00e9"));
        }

        [Fact]
        public void MailAddressesAndHeadersAreRead()
        {
            Assert.True(MailHelper.IsValidAddress("support.team@example.com", false));
            // A display-name form passes only when the second argument allows it.
            Assert.False(MailHelper.IsValidAddress("Support <support@example.com>", false));
            Assert.True(MailHelper.IsValidAddress("Support <support@example.com>", true));
            Assert.False(MailHelper.IsValidAddress("support@example", true));
            Assert.False(MailHelper.IsValidAddress(null, true));

            Assert.Equal(new[] { "Received=a", "Received_2=b", "Subject=Re: x", "Received_5=c" },
                MailHelper.ExtractHeaders("Received: a\nReceived: b\nSubject: Re: x\n folded\nReceived: c").Select(h => h.Key + "=" + h.Value));
            // CRLF line ends work, and a trailing line end adds no empty header.
            Assert.Equal(new[] { "Subject=x", "To=y" }, MailHelper.ExtractHeaders("Subject: x\r\nTo: y\r\n").Select(h => h.Key + "=" + h.Value));
        }

        [Fact]
        public void UserInputFallsBackAndTrims()
        {
            Assert.Equal(12, UserInput.ToInt32("12"));
            // Unparseable text gives the fallback; null with no fallback gives 0.
            Assert.Equal(7, UserInput.ToInt32("twelve", 7));
            Assert.Equal(0, UserInput.ToInt32(null));
            // Every trailing repeat is removed, not just one.
            Assert.Equal("/this/folder", UserInput.RemoveTrailingCharacters("/this/folder///", "/"));
            Assert.Equal("end", UserInput.RemoveTrailingCharacters("end..", "."));
            // RemoveLastCharacter strips one trailing occurrence and leaves a string not ending in
            // it unchanged.
            Assert.Equal("a,b", UserInput.RemoveLastCharacter("a,b,", ","));
            Assert.Equal("a,b", UserInput.RemoveLastCharacter("a,b", ","));
            Assert.Equal("he", UserInput.Left("he", 5));
        }

        [Fact]
        public void AssembliesXmlListsTheLoadedAssembliesButTheFrameworks()
        {
            XElement assemblies = XElement.Parse(RuntimeEnvironment.AssembliesXML());

            Assert.Equal(Environment.Version.ToString(3), (string)assemblies.Attribute("dotnetversion"));
            // Telnetix.Lib is listed with its version, while System* assemblies and mscorlib are
            // left out.
            Assert.Contains(assemblies.Elements("assembly"), a => (string)a.Attribute("name") == "Telnetix.Lib" && (string)a.Attribute("version") == "1.0.0.0");
            Assert.DoesNotContain(assemblies.Elements("assembly"), a => ((string)a.Attribute("name")).StartsWith("System") || (string)a.Attribute("name") == "mscorlib");
        }

        [Fact]
        public void AssemblyLocationIsUnescaped()
        {
            // The copy's folder name holds a space, which a URI-style location would escape.
            string file = Path.Combine(Directory.CreateDirectory(Path.Combine(Fixture.NewFolder(), "with space")).FullName, "Telnetix.Lib.dll");
            File.Copy(typeof(RuntimeEnvironment).Assembly.Location, file);

            // Reading the property by reflection on the copy loaded with LoadFile makes it report
            // the copy's own location; the copy's path goes in as the fixture's input.
            string location = Fixture.WithConfiguration(c => { }, file, () => Fixture.Result((string)System.Reflection.Assembly.LoadFile(Fixture.Input)
                .GetType("Telnetix.Lib.RuntimeEnvironment").GetProperty("AssemblyLocation").GetValue(null)));

            Assert.EndsWith("with space/Telnetix.Lib.dll", location);
        }

        [Fact]
        public void LoadSequenceFillsAGivenTable()
        {
            DataTable table = new DataTable();
            table.Columns.Add("Note", typeof(string));

            // A column is added per property after the existing Note, typed after the property.
            new[] { new { Name = "Backup", Crud = 1 }, new { Name = "Copy", Crud = 8 } }.LoadSequence(table, LoadOption.Upsert);

            Assert.Equal(new[] { "Note", "Name", "Crud" }, table.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
            Assert.Equal(typeof(int), table.Columns["Crud"].DataType);
            // Note gets DBNull in each loaded row.
            Assert.Equal(new object[] { DBNull.Value, "Copy", 8 }, table.Rows[1].ItemArray);
            Assert.Equal(DataRowState.Added, table.Rows[1].RowState);
            Assert.Throws<ArgumentNullException>(() => new[] { 1 }.LoadSequence(null, null));
        }
    }
}
