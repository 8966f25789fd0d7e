using System;
using System.Data.SQLite;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

// The tests share the process's environment (TASKSCHEDULER_ROOT) and the database beside the program.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Kotor.Tests
{
    /// <summary>What the tests make: scheduler folders, a fresh database, runs of kotorcli.exe.</summary>
    static class Fixture
    {
        public static readonly string BaseDirectory = AppDomain.CurrentDomain.BaseDirectory;

        static readonly string Database = Path.Combine(BaseDirectory, "Kotor.sdf");

        public static string NewFolder()
        {
            return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "kotor-tests", Guid.NewGuid().ToString("N"))).FullName;
        }

        /// <summary>A new, empty scheduler folder that the stand-in (and so the Schedule service) uses.</summary>
        public static string NewScheduler()
        {
            string root = NewFolder();
            Environment.SetEnvironmentVariable("TASKSCHEDULER_ROOT", root);
            return root;
        }

        /// <summary>Writes a task definition into the scheduler folder at path (\Folder\Name).</summary>
        public static void AddTask(string root, string path, bool enabled = true, string command = "backup.sh", string arguments = "--all")
        {
            string file = Path.Combine(root, path.Trim('\\').Replace('\\', '/'));
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            XNamespace ns = "http://schemas.microsoft.com/windows/2004/02/mit/task";
            new XElement(ns + "Task", new XAttribute("version", "1.2"),
                new XElement(ns + "Principals", new XElement(ns + "Principal", new XElement(ns + "UserId", "operator"))),
                new XElement(ns + "Settings", new XElement(ns + "Enabled", enabled ? "true" : "false")),
                new XElement(ns + "Actions", new XElement(ns + "Exec", new XElement(ns + "Command", command), new XElement(ns + "Arguments", arguments))))
                .Save(file);
        }

        /// <summary>Makes Kotor.sdf beside the program anew from the shipped script.</summary>
        public static void NewDatabase()
        {
            foreach (string file in new[] { "", "-wal", "-shm" })
                File.Delete(Database + file);
            Sql(File.ReadAllText(Path.Combine(BaseDirectory, "Kotor.sql")));
        }

        public static object Sql(string sql, params object[] values)
        {
            using (SQLiteConnection connection = new SQLiteConnection("Data Source=" + Database))
            {
                connection.Open();
                using (SQLiteCommand command = new SQLiteCommand(sql, connection))
                {
                    for (int i = 0; i < values.Length; i++)
                        command.Parameters.AddWithValue("@p" + i, values[i]);
                    return command.ExecuteScalar();
                }
            }
        }

        /// <summary>Adds a row as an import would have written it, with the given Crud, and returns its id.</summary>
        public static int AddRow(string machine, string path, string name, int crud, string xml = "<Task />")
        {
            return Convert.ToInt32(Sql("INSERT INTO ScheduledTasks (MachineName, Name, Path, ExecutingUser, IsActive, LastRunTime, LastTaskResult, Password, ExecCommand, ExecArgument, Xml, Crud)"
                + " VALUES (@p0, @p1, @p2, 'operator', 1, '1993-01-01 00:00:00', 0, '', 'backup.sh', '--all', @p3, @p4); SELECT last_insert_rowid();", machine, name, path, xml, crud));
        }

        /// <summary>Runs kotorcli.exe under Mono as a user would; returns what it printed, errors last.</summary>
        public static string Run(params string[] arguments)
        {
            ProcessStartInfo start = new ProcessStartInfo("mono", "kotorcli.exe " + string.Join(" ", arguments))
            {
                WorkingDirectory = BaseDirectory,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            start.EnvironmentVariables.Remove("TASKSCHEDULER_ROOT");
            if (Environment.GetEnvironmentVariable("TASKSCHEDULER_ROOT") != null)
                start.EnvironmentVariables["TASKSCHEDULER_ROOT"] = Environment.GetEnvironmentVariable("TASKSCHEDULER_ROOT");
            using (Process process = Process.Start(start))
            {
                string error = process.StandardError.ReadToEndAsync().Result;
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return output + error;
            }
        }

        /// <summary>
        /// Runs callback in an application domain whose configuration is kotorcli.exe.config as edit
        /// changes it; the callback reads its input from the domain's data "input" and leaves its
        /// answer in "result".
        /// </summary>
        public static string WithConfiguration(Action<XElement> edit, string input, CrossAppDomainDelegate callback)
        {
            XDocument configuration = XDocument.Load(Path.Combine(BaseDirectory, "kotorcli.exe.config"));
            edit(configuration.Root);
            string file = Path.Combine(NewFolder(), "test.config");
            configuration.Save(file);
            AppDomain domain = AppDomain.CreateDomain("configured", null, new AppDomainSetup { ApplicationBase = BaseDirectory, ConfigurationFile = file });
            try
            {
                domain.SetData("input", input);
                domain.DoCallBack(callback);
                return (string)domain.GetData("result");
            }
            finally
            {
                AppDomain.Unload(domain);
            }
        }

        /// <summary>Sets an appSettings key of a configuration.</summary>
        public static void Setting(XElement configuration, string key, string value)
        {
            configuration.Element("appSettings").Add(new XElement("add", new XAttribute("key", key), new XAttribute("value", value)));
        }

        public static string Input
        {
            get { return (string)AppDomain.CurrentDomain.GetData("input"); }
        }

        public static void Result(string value)
        {
            AppDomain.CurrentDomain.SetData("result", value);
        }
    }
}
