/*
 * Stand-in for the Windows Task Scheduler, which the real Microsoft.Win32.TaskScheduler library reaches
 * only through Windows' COM service. It keeps the scheduler the way Windows keeps it on disk: under the
 * directory named by the environment variable TASKSCHEDULER_ROOT a folder is a directory and a task is a
 * file named as the task, holding its XML definition. Paths are the scheduler's: "\" is the root and
 * "\Foo\Bar" a subfolder. It never runs a task. Only the members that Importer and Creator call are here.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace Microsoft.Win32.TaskScheduler
{
    public enum TaskState { Disabled = 1, Ready = 3 }

    public enum TaskCreation { Create = 2 }

    public enum TaskLogonType { Password = 1 }

    public class TaskService : IDisposable
    {
        private readonly TaskFolder _root = new TaskFolder(Environment.GetEnvironmentVariable("TASKSCHEDULER_ROOT"));

        public TaskFolder RootFolder
        {
            get { return _root; }
        }

        /// <summary>Throws DirectoryNotFoundException when the folder does not exist.</summary>
        public TaskFolder GetFolder(string path)
        {
            TaskFolder folder = new TaskFolder(_root.PathOf(path));
            if (!Directory.Exists(folder.Directory))
                throw new DirectoryNotFoundException("The folder " + path + " does not exist.");
            return folder;
        }

        public void Dispose()
        {
        }
    }

    public class TaskFolder
    {
        internal TaskFolder(string directory)
        {
            Directory = directory;
        }

        internal string Directory { get; private set; }

        public string Name
        {
            get { return Path.GetFileName(Directory); }
        }

        public TaskFolderCollection SubFolders
        {
            get { return new TaskFolderCollection(Sorted(System.IO.Directory.GetDirectories(Directory)).Select(d => new TaskFolder(d))); }
        }

        public TaskCollection Tasks
        {
            get { return GetTasks(null); }
        }

        /// <summary>The tasks of this folder whose name matches filter; all of them when filter is null.</summary>
        public TaskCollection GetTasks(Regex filter)
        {
            return new TaskCollection(Sorted(System.IO.Directory.GetFiles(Directory)).Select(f => new Task(f)).Where(t => filter == null || filter.IsMatch(t.Name)));
        }

        /// <summary>Creates the folder at path below this one, with every folder missing on the way.</summary>
        public TaskFolder CreateFolder(string path)
        {
            return new TaskFolder(System.IO.Directory.CreateDirectory(PathOf(path)).FullName);
        }

        public void DeleteTask(string name)
        {
            string file = PathOf(name);
            if (!File.Exists(file))
                throw new FileNotFoundException("The task " + name + " does not exist.", file);
            File.Delete(file);
        }

        /// <summary>
        /// Stores the definition with userId as its principal, logged on by password, as Windows does;
        /// the password itself is not kept. TaskCreation.Create refuses a name that exists.
        /// </summary>
        public Task RegisterTask(string path, string xmlText, TaskCreation createType, string userId, string password, TaskLogonType logonType)
        {
            XDocument definition = XDocument.Parse(xmlText);
            string file = PathOf(path);
            if (createType == TaskCreation.Create && File.Exists(file))
                throw new IOException("Cannot create a file when that file already exists.");
            XNamespace ns = definition.Root.Name.Namespace;
            XElement principals = Child(definition.Root, ns + "Principals");
            XElement principal = Child(principals, ns + "Principal");
            principal.SetElementValue(ns + "UserId", userId);
            principal.SetElementValue(ns + "LogonType", logonType.ToString());
            definition.Save(file);
            return new Task(file);
        }

        internal string PathOf(string schedulerPath)
        {
            return Path.Combine(Directory, schedulerPath.Trim('\\').Replace('\\', Path.DirectorySeparatorChar));
        }

        private static XElement Child(XElement parent, XName name)
        {
            XElement child = parent.Element(name);
            if (child == null)
                parent.Add(child = new XElement(name));
            return child;
        }

        private static string[] Sorted(string[] paths)
        {
            Array.Sort(paths, StringComparer.OrdinalIgnoreCase);
            return paths;
        }
    }

    public class TaskFolderCollection : ReadOnlyCollection<TaskFolder>
    {
        internal TaskFolderCollection(IEnumerable<TaskFolder> folders) : base(folders.ToList())
        {
        }
    }

    public class TaskCollection : ReadOnlyCollection<Task>
    {
        internal TaskCollection(IEnumerable<Task> tasks) : base(tasks.ToList())
        {
        }
    }

    public class Task
    {
        private readonly string _file;

        internal Task(string file)
        {
            _file = file;
        }

        public string Name
        {
            get { return Path.GetFileName(_file); }
        }

        public string Xml
        {
            get { return File.ReadAllText(_file); }
        }

        /// <summary>Disabled when the definition's Settings/Enabled is false, otherwise Ready.</summary>
        public TaskState State
        {
            get
            {
                XElement root = XDocument.Load(_file).Root;
                XElement settings = root.Element(root.Name.Namespace + "Settings");
                XElement enabled = settings == null ? null : settings.Element(root.Name.Namespace + "Enabled");
                return enabled != null && !(bool)enabled ? TaskState.Disabled : TaskState.Ready;
            }
        }

        /// <summary>The stand-in never runs a task.</summary>
        public DateTime LastRunTime
        {
            get { return DateTime.MinValue; }
        }

        /// <summary>0x41303: the scheduler's "task has not yet run".</summary>
        public int LastTaskResult
        {
            get { return 0x41303; }
        }
    }
}
