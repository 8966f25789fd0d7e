/*
 * Tests both directions between a scheduler folder and the ScheduledTasks table: importing this
 * machine's tasks into rows, and syncing rows that carry a request back into tasks.
 * Fixture.NewScheduler gives a root folder where each task is a file under its path, and
 * Fixture.NewDatabase gives a fresh table. Tests run either the program through Fixture.Run or
 * Importer and Creator directly. The Crud column carries the request: 1 to create, 8 to delete,
 * and 0 once the request is carried out.
 */
using System;
using System.IO;
using System.Xml.Linq;
using Telnetix.Kotor;
using Xunit;

namespace Kotor.Tests
{
    public class SchedulerTests
    {
        /// <summary>
        /// Rows are keyed by machine name, so the tests use the real one to be treated as local.
        /// </summary>
        static readonly string Machine = Environment.MachineName;

        /// <summary>This machine's rows, one "Name Path IsActive LastRunTime Command Arguments User Password Crud" line each.</summary>
        static string Rows()
        {
            // Password and Crud are joined without a space, so an empty password and Crud 0 read
            // as "operator 0"; rows come ordered by path, then name.
            return (string)Fixture.Sql("SELECT group_concat(Name || ' ' || Path || ' ' || IsActive || ' ' || LastRunTime || ' ' || ExecCommand || ' ' || ExecArgument || ' ' || ExecutingUser || ' ' || Password || Crud, ';')"
                + " FROM (SELECT * FROM ScheduledTasks WHERE MachineName = @p0 ORDER BY Path, Name)", Machine);
        }

        static int Crud(int id)
        {
            return Convert.ToInt32(Fixture.Sql("SELECT Crud FROM ScheduledTasks WHERE OurId = @p0", id));
        }

        [Fact]
        public void ImportReplacesThisMachinesRowsWithItsTasks()
        {
            string root = Fixture.NewScheduler();
            Fixture.NewDatabase();
            Fixture.AddTask(root, @"\Backup\Full");
            Fixture.AddTask(root, @"\Backup\Nightly\Off", enabled: false, command: "rsync", arguments: "-a /home /backup");
            Fixture.AddTask(root, @"\AtRoot");
            // The stale row for this machine must vanish on import, while the row for another
            // machine must survive.
            Fixture.AddRow(Machine, @"\Backup", "Removed", 0);
            Fixture.AddRow("elsewhere", @"\Backup", "Kept", 1);

            string output = Fixture.Run("-i");

            // Only folders under the root report imports; \AtRoot is not taken by default, and
            // \Backup and \Backup\Nightly each report their one task.
            Assert.Contains(@"imported 1 tasks from \Backup" + Environment.NewLine + @"imported 1 tasks from \Backup\Nightly" + Environment.NewLine, output);
            // The disabled task comes in with IsActive 0, and imported rows carry Crud 0.
            Assert.Equal(@"Full \Backup 1 1993-01-01 00:00:00 backup.sh --all operator 0;Off \Backup\Nightly 0 1993-01-01 00:00:00 rsync -a /home /backup operator 0", Rows());
            Assert.Equal(1L, Fixture.Sql("SELECT count(*) FROM ScheduledTasks WHERE MachineName = 'elsewhere'"));
        }

        [Fact]
        public void SyncCreatesAndDeletesTheRequestedTasks()
        {
            string root = Fixture.NewScheduler();
            Fixture.NewDatabase();
            Fixture.AddTask(root, @"\Backup\Old");
            // The create request reuses an existing task file's XML as its definition; \New\Sub
            // does not exist yet and is made by the sync.
            int create = Fixture.AddRow(Machine, @"\New\Sub", "Copy", 1, File.ReadAllText(Path.Combine(root, "Backup/Old")));
            int delete = Fixture.AddRow(Machine, @"\Backup", "Old", 8);

            // -s syncs using the user and password given by -a and -p.
            string output = Fixture.Run("-s", "-a", "user", "-p", "secret");

            Assert.Contains(@"Task created: \New\Sub\Copy", output);
            Assert.Contains(@"Deleted task: \Backup\Old", output);
            Assert.False(File.Exists(Path.Combine(root, "Backup/Old")));
            string created = File.ReadAllText(Path.Combine(root, "New/Sub/Copy"));
            XNamespace ns = XDocument.Parse(created).Root.Name.Namespace;
            XElement principal = XDocument.Parse(created).Root.Element(ns + "Principals").Element(ns + "Principal");
            Assert.Equal("user", (string)principal.Element(ns + "UserId"));
            Assert.Equal("Password", (string)principal.Element(ns + "LogonType"));
            // The principal names the user with password logon, but the password itself does not
            // appear in the task file.
            Assert.DoesNotContain("secret", created);
            Assert.Equal(0, Crud(create));
            Assert.Equal(0, Crud(delete));
        }

        [Fact]
        public void ImportFiltersTopLevelFoldersAndCanTakeRootTasks()
        {
            string root = Fixture.NewScheduler();
            Fixture.NewDatabase();
            Fixture.AddTask(root, @"\AtRoot");
            Fixture.AddTask(root, @"\Backup\Full");
            Fixture.AddTask(root, @"\Backup\Other\Deep");
            Fixture.AddTask(root, @"\Other\Skipped");
            // The folder filter is a regular expression tested against top-level folder names and
            // here matches \Backup despite case. Deeper folders under a matched one are kept, and
            // ImportRootTasks brings in \AtRoot with path \.
            Importer importer = new Importer { TopLevelFolderFilter = "^back", ImportRootTasks = true };

            importer.Import();

            Assert.Equal(@"imported 1 tasks from \" + Environment.NewLine + @"imported 1 tasks from \Backup" + Environment.NewLine
                + @"imported 1 tasks from \Backup\Other" + Environment.NewLine, importer.Log);
            Assert.Equal(@"AtRoot \ 1;Full \Backup 1;Deep \Backup\Other 1", (string)Fixture.Sql("SELECT group_concat(Name || ' ' || Path || ' ' || IsActive, ';') FROM ScheduledTasks"));
        }

        [Fact]
        public void WhatIfOnlyReports()
        {
            string root = Fixture.NewScheduler();
            Fixture.NewDatabase();
            Fixture.AddTask(root, @"\Backup\Old");
            int create = Fixture.AddRow(Machine, @"\Backup", "Copy", 1, File.ReadAllText(Path.Combine(root, "Backup/Old")));
            int delete = Fixture.AddRow(Machine, @"\Backup", "Old", 8);
            // WhatIf logs each request with a prefix but touches neither task files nor Crud
            // values.
            Creator creator = new Creator { User = "user", Password = "secret", WhatIf = true };

            creator.Sync();

            Assert.Equal("2 tasks with an operation request found:" + Environment.NewLine + @"WhatIf: Task created: \Backup\Copy" + Environment.NewLine
                + @"WhatIf: Deleted task: \Backup\Old" + Environment.NewLine, creator.Log);
            Assert.Equal(new[] { "Old" }, Array.ConvertAll(Directory.GetFiles(Path.Combine(root, "Backup")), Path.GetFileName));
            Assert.Equal(1, Crud(create));
            Assert.Equal(8, Crud(delete));
        }

        [Fact]
        public void SyncLeavesARequestPendingThatItCannotCarryOut()
        {
            string root = Fixture.NewScheduler();
            Fixture.NewDatabase();
            Fixture.AddTask(root, @"\Backup\Full");
            string before = File.ReadAllText(Path.Combine(root, "Backup/Full"));
            // \Backup\Full is a task file, so no folder can be made under it; this request stays
            // pending.
            int blocked = Fixture.AddRow(Machine, @"\Backup\Full\Sub", "Copy", 1, before);
            // Creating over an existing task without ReplaceExistingTasks is refused, and deleting
            // a missing task leaves its request at 8.
            int exists = Fixture.AddRow(Machine, @"\Backup", "Full", 1, "<Task />");
            int missing = Fixture.AddRow(Machine, @"\Backup", "Missing", 8);
            Creator creator = new Creator { User = "user", Password = "secret" };

            creator.Sync();

            Assert.Contains(@"Task already exists: \Backup\Full", creator.Log);
            Assert.Contains(@"Task not found: \Backup\Missing", creator.Log);
            Assert.Equal(before, File.ReadAllText(Path.Combine(root, "Backup/Full")));
            Assert.Equal(1, Crud(blocked));
            Assert.Equal(1, Crud(exists));
            Assert.Equal(8, Crud(missing));

            // Replacing with the imported rows' empty saved password keeps the existing task.
            creator = new Creator { ReplaceExistingTasks = true, UseSavedCredentials = true };
            creator.Sync();

            Assert.Contains(@"Credentials not given for task: \Backup\Full", creator.Log);
            Assert.Equal(before, File.ReadAllText(Path.Combine(root, "Backup/Full")));
            Assert.Equal(1, Crud(exists));

            // Given explicit credentials, the existing task is replaced and its request cleared.
            creator = new Creator { ReplaceExistingTasks = true, User = "user", Password = "secret" };
            creator.Sync();

            Assert.Contains(@"Task updated: \Backup\Full", creator.Log);
            Assert.NotEqual(before, File.ReadAllText(Path.Combine(root, "Backup/Full")));
            Assert.Equal(0, Crud(exists));
        }
    }
}
