/*
 * Calls Helpers directly, in the test process, against a Kotor.sdf that Fixture.NewDatabase
 * rebuilds from the shipped script. The tests check which definitions UpdateTaskDef accepts, what
 * LoadTasks returns per host and flag, the host and operation lists, and that a server connection
 * string fails only when connecting.
 */
using System;
using System.Data;
using System.Linq;
using Telnetix.Kotor;
using Xunit;

namespace Kotor.Tests
{
    /// <summary>The calls a task editor makes on Telnetix.Kotor.Helpers.</summary>
    public class EditorTests
    {
        [Fact]
        public void EditorMarksARowAndLoadsItBack()
        {
            Fixture.NewDatabase();
            // Two rows on hostB and one on hostA sharing the first row's path and name, all with
            // Crud 0.
            int id = Fixture.AddRow("hostB", @"\Backup", "Full", 0);
            Fixture.AddRow("hostB", @"\Backup", "Other", 0);
            Fixture.AddRow("hostA", @"\Backup", "Full", 0);

            Assert.True(Helpers.UpdateTaskDef(id, 1, "Copy", @"\Backup\New"));
            // hostB has two rows, but with true only the row just marked comes back.
            DataRow row = Assert.Single(Helpers.LoadTasks("hostB", true).Rows.Cast<DataRow>());

            // FirstCommand joins ExecCommand and ExecArgument from AddRow with a space; User comes
            // from ExecutingUser. The values follow the column order checked next.
            Assert.Equal(new object[] { 1, "Copy", @"\Backup\New", true, 0, "backup.sh --all", "operator", "hostB", id }, row.ItemArray);
            Assert.Equal(new[] { "CrudOperation", "Name", "Path", "IsActive", "Result", "FirstCommand", "User", "Machine", "Id" },
                row.Table.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
            // AllHostsToken with false returns every row, here all three.
            Assert.Equal(3, Helpers.LoadTasks(Helpers.AllHostsToken, false).Rows.Count);
            // The all-hosts entry comes first, then each machine once.
            Assert.Equal(new object[] { " --- All ---", "hostA", "hostB" }, Helpers.Hosts().Rows.Cast<DataRow>().Select(r => r[0]));
            Assert.Equal(new[] { "0 None", "1 Add", "8 Delete" }, Helpers.GetOperations().Select(o => o.Code + " " + o.Caption));
        }

        [Fact]
        public void UpdateTaskDefRefusesAnInvalidDefinition()
        {
            Fixture.NewDatabase();
            int id = Fixture.AddRow("host", @"\Backup", "Full", 0);

            // These are refused: id 0, an empty name, an empty path, a path without a leading
            // backslash and one with a trailing backslash.
            Assert.False(Helpers.UpdateTaskDef(0, 1, "Copy", @"\Backup"));
            Assert.False(Helpers.UpdateTaskDef(id, 1, "", @"\Backup"));
            Assert.False(Helpers.UpdateTaskDef(id, 1, "Copy", ""));
            Assert.False(Helpers.UpdateTaskDef(id, 1, "Copy", "Backup"));
            Assert.False(Helpers.UpdateTaskDef(id, 1, "Copy", @"\Backup\"));
            // An id with no row still returns true, yet the query below shows that no row changed.
            Assert.True(Helpers.UpdateTaskDef(id + 1, 1, "Copy", @"\Backup"));
            Assert.Equal("Full 0", Fixture.Sql("SELECT group_concat(Name || ' ' || Crud) FROM ScheduledTasks"));
        }

        [Fact]
        public void AServerConnectionStringLoadsTheModelAndFailsOnlyAtConnecting()
        {
            // Connect Timeout=1 keeps the failed connection attempt short.
            string result = Fixture.WithConfiguration(
                c => c.Element("connectionStrings").Element("add").SetAttributeValue("connectionString", "Data Source=localhost;Initial Catalog=Kotor;Connect Timeout=1"),
                null, () =>
                {
                    try
                    {
                        Helpers.LoadTasks(Helpers.AllHostsToken, false);
                        Fixture.Result("connected");
                    }
                    catch (Exception e)
                    {
                        // The outer and inner exception type names are recorded. EntityException
                        // wrapping SqlException shows that the model loaded and only the
                        // connection failed.
                        Fixture.Result(e.GetType().Name + " " + e.InnerException.GetType().Name);
                    }
                });

            Assert.Equal("EntityException SqlException", result);
        }
    }
}
