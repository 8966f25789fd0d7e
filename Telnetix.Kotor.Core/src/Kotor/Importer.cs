/*
 * Rebuilds this machine's rows in the ScheduledTasks table from the Windows task scheduler. Import
 * first deletes every row whose MachineName equals RuntimeEnvironment.ServerName and can import
 * the tasks in the root folder. It then walks the root's subfolders, filtering only the first
 * level by TopLevelFolderFilter. ImportTasksInFolder turns each task into a row with Crud 0 and
 * pulls the user, command and arguments out of the task XML.
 */
using System;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Win32.TaskScheduler;
using Telnetix.Kotor.Models;
using Telnetix.Lib;
namespace Telnetix.Kotor
{
    /// <summary>Allows importing from Windows Scheduler to local application database model</summary>
    public class Importer
    {
        /// <summary>Initializes a new instance of the <see cref="Importer" /> class.</summary>
        public Importer()
        {
            ImportRootTasks = false;
            // The default pattern . matches any folder name with at least one character, so every
            // top-level folder is imported; an empty filter also turns filtering off.
            TopLevelFolderFilter = ".";
        }


        // handles StringBuilder
        StringBuilder _log = new StringBuilder();

        /// <summary>gets the structured log from All iterations and operations.</summary>
        /// <value>The log.</value>
        public String Log
        {
            get { return _log.ToString(); }
        }
        /// <summary>Imports this instance.</summary>
        public void Import()
        {
            // Rows are deleted before importing and each task is saved as it is read, so an
            // exception midway leaves this machine only partly imported. The catch logs it and
            // returns normally.
            try
            {
                using (TaskService ts = new TaskService())
                {
                    TaskFolder rf = ts.RootFolder;
                    // delete all tasks for machine
                    DeleteTasks(RuntimeEnvironment.ServerName);
                    // this might be complicated to allow root tasks to be included, so you might just set ImportRootTasks to false
                    if (ImportRootTasks)
                    {
                        int count = ImportTasksInFolder(rf, "\\");
                        _log.AppendLine("imported " + count + " tasks from \\");
                    }
                    ProcessFolder(rf, "", TopLevelFolderFilter);
                }
            }
            catch (Exception excp)
            {
                Telnetix.Lib.Exceptions.Log(excp);
                _log.AppendLine("Error: " + excp.Message);
            }

        }

        bool importRootTasks;
        /// <summary>True/false = import or do not import tasks that run from the Root Folder path</summary>
        /// <value><c>true</c> if [import root tasks]; otherwise, <c>false</c>.</value>
        public bool ImportRootTasks
        {
            get { return importRootTasks; }
            set { importRootTasks = value; }
        }
        string topLevelFolderFilter;
        /// <summary>
        /// Filter the initial subfolder list from the root folder using the C#’s regular expressions engine
        /// </summary>
        /// <remarks>
        /// This is useful if you need to import specific subfolders or a range of subfolders that have common
        /// naming patterns.  Recursion will occur for this top-level folder.  This is the general starting
        /// point for importing/organizing tasks.
        /// 
        /// 
        /// @"(Company A.*|Company B.*)"
        /// 
        /// You can filter multiple folders using the Regular Expression pattern
        /// "(Full_Folder_Path_1|Full_Folder_Path_2)"
        /// to search for names that contain the word Company
        /// "Company.*"
        /// </remarks>
        public string TopLevelFolderFilter
        {
            get { return topLevelFolderFilter; }
            set { topLevelFolderFilter = value; }
        }
        /// <summary>
        /// Imports each subfolder of folder whose name matches filter, then recurses into it with
        /// an empty filter. Matching ignores case and need not cover the whole name. parentPath is
        /// the path of folder: for folder Foo holding Bar, the paths become \Foo and then \Foo\Bar.
        /// </summary>
        void ProcessFolder(TaskFolder folder, string parentPath, string filter)
        {
            foreach (TaskFolder sf in folder.SubFolders)
            {
                // filter
                if (filter != "" && !Regex.IsMatch(sf.Name, filter, RegexOptions.IgnoreCase))
                    continue;

                string segment = @"\" + sf.Name;
                // import tasks in folder
                int count = ImportTasksInFolder(sf, parentPath + segment);
                _log.AppendLine("imported " + count + " tasks from " + parentPath + segment);
                // execute recursion
                ProcessFolder(sf, parentPath + segment, "");
            }

        }
        /// <summary>
        /// Removes all rows stored for machineName with one SaveChanges call; rows for other
        /// machines are kept.
        /// </summary>
        void DeleteTasks(string machineName)
        {
            using (var c = Helpers.GetContext())
            {
                var q = from t in c.ScheduledTasks where t.MachineName == machineName select t;
                foreach (var task in q)
                {
                    c.DeleteObject(task);
                }
                c.SaveChanges();
            }

        }

        /// <summary>
        /// Adds one row for each task directly in folder, not in its subfolders, and calls
        /// SaveChanges after each row. Returns how many rows were added; path becomes the row's
        /// Path.
        /// </summary>
        int ImportTasksInFolder(TaskFolder folder, string path)
        {
            using (var c = Helpers.GetContext())
            {
                int i = 0;
                foreach (Task task in folder.Tasks)
                {
                    ScheduledTask row = new ScheduledTask();
                    row.MachineName = RuntimeEnvironment.ServerName;
                    row.Name = task.Name;
                    // Only the Disabled state counts as inactive; any other state is stored as active.
                    if (task.State == TaskState.Disabled)
                    {
                        row.IsActive = false;
                    }
                    else
                    {
                        row.IsActive = true;
                    }
                    row.Path = path;
                    // dates before the first supported date are stored as the first supported date
                    if (task.LastRunTime < Helpers.FirstSupportedDate)
                    {
                        row.LastRunTime = Helpers.FirstSupportedDate;
                    }
                    else
                    {
                        row.LastRunTime = task.LastRunTime;
                    }
                    row.LastTaskResult = task.LastTaskResult;

                    row.Xml = task.Xml;
                    // Values missing from the XML come back as empty strings, which the non-nullable
                    // string properties accept where null would be rejected.
                    row.ExecutingUser = GetExecutingUser(row.Xml);
                    row.ExecCommand = GetNodeValue(row.Xml, "Command");
                    row.ExecArgument = GetNodeValue(row.Xml, "Arguments");
                    row.Password = "";
                    row.Crud = 0;
                    // save Data
                    c.ScheduledTasks.AddObject(row);
                    c.SaveChanges();
                    // counter
                    i++;
                }
                return i;
            }
        }


        string GetExecutingUser(string xml)
        {
            // <UserId>SYSTEM</UserId>
            RegexOptions options = RegexOptions.None;
            Regex regex = new Regex("<UserId>([^<]+)<", options);
            // execute
            Match m = regex.Match(xml);
            // With no match, Groups[1].Value is an empty string. Only the first UserId element is
            // read.
            return m.Groups[1].Value;
        }
        string GetNodeValue(string xml, string nodeName)
        {
            RegexOptions options = RegexOptions.None;
            // nodeName is used as written, so Command reads the first <Command> element:
            // <Command>cmd.exe</Command> gives cmd.exe. An empty element gives no match, because
            // [^<]+ needs at least one character.
            Regex regex = new Regex("<" + nodeName + ">([^<]+)<", options);
            // execute
            Match m = regex.Match(xml);
            return m.Groups[1].Value;
        }
    }
}
