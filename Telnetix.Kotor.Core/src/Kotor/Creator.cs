/*
 * Carries out pending create and delete requests stored in the ScheduledTasks table against the
 * Windows task scheduler. Sync reads every row whose Crud is above zero and sends Crud 1 to
 * CreateOneTask and Crud 8 to DeleteOneTask. Each of these opens its own TaskService, finds the
 * folder and the task with that exact name, and on success calls ResetCrud to set the row's Crud
 * back to 0. Set WhatIf, ReplaceExistingTasks, UseSavedCredentials, User and Password before
 * calling Sync.
 */
using System;
using System.Text;
using System.Linq;
using Microsoft.Win32.TaskScheduler;
using Telnetix.Kotor.Models;
namespace Telnetix.Kotor
{
    /// <summary>Creates tasks According to requested data operation (CRUD)</summary>
    public class Creator
    {
        /// <summary>Initializes a new instance of the <see cref="Creator" /> class.</summary>
        public Creator()
        {
            // The defaults make a real run that refuses to overwrite tasks and takes credentials
            // from the User and Password properties rather than from each row.
            WhatIf = false;
            ReplaceExistingTasks = false;
            UseSavedCredentials = false;
        }

        // handles StringBuilder
        StringBuilder _log = new StringBuilder();

        /// <summary>gets the structured log from All iterations and operations.</summary>
        /// <value>The log.</value>
        public String Log
        {
            get { return _log.ToString(); }
        }
        string password;
        /// <summary>Gets or sets the password.</summary>
        /// <value>The password.</value>
        public string Password
        {
            get { return password; }
            set { password = value; }
        }
        string user;
        /// <summary>Gets or sets the user.</summary>
        /// <value>The user.</value>
        public string User
        {
            get { return user; }
            set { user = value; }
        }
        bool replaceExistingTasks;
        /// <summary>Gets or sets a value indicating whether [replace existing tasks].</summary>
        /// <value><c>true</c> if [replace existing tasks]; otherwise, <c>false</c>.</value>
        public bool ReplaceExistingTasks
        {
            get { return replaceExistingTasks; }
            set { replaceExistingTasks = value; }
        }
        bool useSavedCredentials;
        /// <summary>Gets or sets a value indicating whether [use saved credentials].</summary>
        /// <value><c>true</c> if [use saved credentials]; otherwise, <c>false</c>.</value>
        public bool UseSavedCredentials
        {
            get { return useSavedCredentials; }
            set { useSavedCredentials = value; }
        }
        bool whatIf;
        /// <summary>Gets or sets a value indicating whether [what if].</summary>
        /// <value><c>true</c> if [what if]; otherwise, <c>false</c>.</value>
        public bool WhatIf
        {
            get { return whatIf; }
            set { whatIf = value; }
        }

        /// <summary>Synchronizes this instance to scheduler.</summary>
        public void Sync()
        {
            using (var c = Helpers.GetContext())
            {
                // The query is deferred, so each Count() and the foreach below run it against the
                // database again. Rows are not filtered by machine name.
                var q = from t in c.ScheduledTasks where t.Crud > 0 select t;
                if (q.Count() == 0)
                    _log.AppendLine("No tasks with an operation request found.");
                else if (q.Count() == 1) _log.AppendLine("One task with an operation request:");
                else _log.AppendLine(q.Count() + " tasks with an operation request found:");
                foreach (var task in q)
                {
                    // Crud 1 means create and 8 means delete; any other positive value is counted in
                    // the log line above but gets no action and stays pending.
                    if (task.Crud == (int)Helpers.Crud.Create) CreateOneTask(task, task.OurId);
                    if (task.Crud == (int)Helpers.Crud.Delete) DeleteOneTask(task, task.OurId);
                }
            }
        }

        /// <summary>
        /// Deletes the scheduler task in task.Path whose name is exactly task.Name; id is the row's
        /// OurId, used to clear the request. A missing task or a caught error is only logged, which
        /// leaves Crud unchanged so the next Sync tries the request again.
        /// </summary>
        void DeleteOneTask(ScheduledTask task, int id)
        {
            using (TaskService ts = new TaskService())
            {
                // initialize fullname
                string fullname=task.Path+"\\"+task.Name;
                try
                {
                    TaskFolder tf = ts.GetFolder(task.Path);
                    // use regex syntax
                    TaskCollection tc=tf.GetTasks(new System.Text.RegularExpressions.Regex("^" + System.Text.RegularExpressions.Regex.Escape(task.Name) + "$"));
                    if (tc.Count==0)
                    {
                        _log.AppendLine("Task not found: "+fullname);
                        return;
                    }
                    if (WhatIf)
                        _log.AppendLine("WhatIf: Deleted task: "+fullname);
                    else
                    {
                        tf.DeleteTask(task.Name);
                        // Crud is cleared only after DeleteTask has returned without an exception.
                        ResetCrud(id);
                        _log.AppendLine("Deleted task: " + fullname);
                    }
                }
                catch (System.IO.FileNotFoundException fnfe)
                {
                    Telnetix.Lib.Exceptions.Log(fnfe);
                    _log.AppendLine("Error, task not found: "+fullname);
                }
                catch (Exception excp)
                {
                    Telnetix.Lib.Exceptions.Log(excp);
                    _log.AppendLine("Error: " + excp.Message);
                }
            }
        }
        /// <summary>
        /// Loads the row with this OurId through a context from Helpers.GetContext and saves its
        /// Crud as 0, which marks the request as done.
        /// </summary>
        void ResetCrud(int id)
        {
            using (KotorEntities c = Helpers.GetContext())
            {
                var st=c.ScheduledTasks.FirstOrDefault(p=>p.OurId==id);
                // reset crud
                st.Crud = 0;
                c.SaveChanges();
            }
        }

        /// <summary>
        /// Registers task.Xml as a scheduler task named task.Name in the folder task.Path, and
        /// creates the folder if it is missing. An existing task is replaced only when
        /// ReplaceExistingTasks is set; otherwise the request is logged and left pending.
        /// </summary>
        void CreateOneTask(ScheduledTask task, int id)
        {
            using (TaskService ts = new TaskService())
            {
                TaskFolder tf = null;
                // The outer catch also takes a failure to create the missing folder, so it is
                // logged and the remaining rows are still processed.
                try
                {
                    try
                    {
                        tf = ts.GetFolder(task.Path);
                    }
                    catch (System.IO.FileNotFoundException)
                    {
                        _log.AppendLine("created folder: " + task.Path);
                        ts.RootFolder.CreateFolder(task.Path);
                        tf = ts.GetFolder(task.Path);
                    }
                    catch (System.IO.DirectoryNotFoundException)
                    {
                        _log.AppendLine("created folder: " + task.Path);
                        ts.RootFolder.CreateFolder(task.Path);
                        tf = ts.GetFolder(task.Path);
                    }
                }
                catch (Exception excp)
                {
                    Telnetix.Lib.Exceptions.Log(excp);
                    _log.AppendLine("Error: " + excp.Message);
                    return;
                }
                if (tf == null)
                {
                    _log.AppendLine("Error: Unable to access path: "+ task.Path);
                    return;
                }
                try
                {
                    string taskresult = "Task created: ";
                    // use regex on name
                    var nameRegex = new System.Text.RegularExpressions.Regex("^" + System.Text.RegularExpressions.Regex.Escape(task.Name) + "$");
                    TaskCollection tc = tf.GetTasks(nameRegex);
                    if (tc.Count > 0)
                    {
                        // With replacing on, the old task is deleted just before registering
                        // below, so that TaskCreation.Create does not meet an existing task and a
                        // request without credentials keeps it. Under WhatIf the old task is left
                        // in place and only the log label changes.
                        if (ReplaceExistingTasks)
                        {
                            taskresult = "Task updated: ";
                        }
                        else
                        {
                            _log.AppendLine("Task already exists: " + task.Path + "\\" + task.Name);
                            return;
                        }
                    }
                    // Credentials come from the User and Password properties by default and from
                    // the row when UseSavedCredentials is set. Under WhatIf they come from fixed
                    // non-empty values, so the check below passes and the dry run reaches its log
                    // line.
                    string executingUser = User;
                    string password = Password;
                    if (UseSavedCredentials)
                    {
                        executingUser = task.ExecutingUser;
                        password = task.Password;
                    }
                    if (WhatIf)
                    {
                        executingUser = "foo";
                        password = "bar";
                    }
                    // A null or empty user or password skips registration and leaves Crud set, so
                    // the request stays pending. Outside WhatIf, rows as written by Importer store
                    // an empty Password, so UseSavedCredentials on them always ends here.
                    if (String.IsNullOrEmpty(executingUser) || String.IsNullOrEmpty(password))
                        _log.AppendLine("Credentials not given for task: " + task.Path + "\\" + task.Name);
                    else
                    {
                        if (!WhatIf)
                        {
                            if (tc.Count > 0)
                                tf.DeleteTask(task.Name);
                            // Registers with TaskLogonType.Password, so the task runs as
                            // executingUser with the given password.
                            tf.RegisterTask(task.Name, task.Xml, TaskCreation.Create,
                                executingUser, password, TaskLogonType.Password);
                            // reset crud
                            ResetCrud(id);
                            _log.AppendLine(taskresult + task.Path + "\\" + task.Name);
                        }
                        else // whatif
                        {
                            _log.AppendLine("WhatIf: " + taskresult + task.Path + "\\" + task.Name);
                        }
                    }
                }
                catch (Exception excp)
                {
                    Telnetix.Lib.Exceptions.Log(excp);
                    _log.AppendLine("Error: " + excp.Message);
                }
            } // end task service
        }

    }
}
