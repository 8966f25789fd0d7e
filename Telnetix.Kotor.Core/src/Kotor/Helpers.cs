/*
 * Static helpers for a UI over stored scheduled-task records: they list hosts, load and edit rows
 * of the ScheduledTasks set, check the OS version and administrator role, and report whether the
 * Windows "Schedule" service is running. Hosts puts a sentinel row first, and passing that same
 * sentinel to LoadTasks turns off host filtering. Every data method opens and disposes its own
 * entity context through GetContext, which builds an Entity Framework connection string from the
 * configured "Kotor" connection.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Security.Principal;

using Telnetix.Kotor.Models;
using Telnetix.Lib.Data;
using System.ServiceProcess;

namespace Telnetix.Kotor {
    public static class Helpers {
        private static string _connectionName = "Kotor";
        /// <summary>
        /// LoadTasks compares against this exact text, leading space included, so a trimmed copy
        /// would be treated as a real host name.
        /// </summary>
        public static string AllHostsToken { get { return " --- All ---"; } }
        public static List<Operation> GetOperations() {
            return new List<Operation>() { new Operation() { Code = (int)Crud.None, Caption = "None" }, new Operation() { Code = (int)Crud.Create, Caption = "Add" }, new Operation() { Code = (int)Crud.Delete, Caption = "Delete" } };
        }
        /// <summary>
        /// LoadTasks treats any stored value above zero as a pending operation, whether Create,
        /// Delete or both combined (9).
        /// </summary>
        [Flags]
        public enum Crud { None=0, Create=1, Delete=8 }
        /// <summary>
        /// Only the major version is checked: 5.1 gives false, while 6.0 and 10.0 give true.
        /// </summary>
        public static bool IsOsSupported { get { if (Environment.OSVersion.Version.Major < 6) return false; else return true; } }
        /// <summary>
        /// True only on version 6.0 when the process lacks the Administrator role; every other
        /// version gives false whatever the role.
        /// </summary>
        public static bool IsOsWithAdminRequiredButNoAdminUser { get { if (Environment.OSVersion.Version.Major == 6 && Environment.OSVersion.Version.Minor == 0) if (IsAdmin) return false; else return true; else return false; } }
        public static DateTime FirstSupportedDate { get { return new DateTime(1993, 1, 1); } }
        public static bool IsAdmin { get { WindowsPrincipal principal = new WindowsPrincipal(WindowsIdentity.GetCurrent()); return principal.IsInRole(WindowsBuiltInRole.Administrator); } }
        public static DataTable Hosts() {
            using (var context = GetContext()) {
                // Yields one column, Host, holding each distinct machine name in ascending order.
                var query = context.ScheduledTasks.Select(a => new { Host = a.MachineName }).Distinct().OrderBy(a => a.Host);
                var dt = query.ToDataTable();
                var newRow = dt.NewRow();
                newRow[0] = AllHostsToken;
                // Inserting at index 0 keeps the sentinel above the sorted host names.
                dt.Rows.InsertAt(newRow, 0);
                return dt;
            }
        }
        public static DataTable LoadTasks(string host, bool crudOnly) {
            using (var context = GetContext()) {
                var query = context.ScheduledTasks.Select(a => new {
                    CrudOperation = a.Crud,
                    Name = a.Name,
                    Path = a.Path,
                    IsActive = a.IsActive,
                    Result = a.LastTaskResult,
                    FirstCommand = a.ExecCommand + " " + a.ExecArgument,
                    User = a.ExecutingUser,
                    Machine = a.MachineName,
                    Id = a.OurId,
                });

                // Any other value, null included, keeps only rows whose machine equals it exactly.
                if (host != AllHostsToken)
                    query = query.Where(p => p.Machine == host);

                if(crudOnly)
                    query = query.Where(p => p.CrudOperation > 0);

                return query.ToDataTable();
            }
        }
        /// <summary>
        /// Returns true when the input passes validation even if no row has that id. For example,
        /// "\Tasks\Backup" passes, while "Tasks\Backup" and "\Tasks\" fail.
        /// </summary>
        public static bool UpdateTaskDef(int id, int crud, string name, string path) {
            if (id < 1) return false;
            if (String.IsNullOrEmpty(name)) return false;
            if (String.IsNullOrEmpty(path)) return false;
            // The bare root "\" both starts and ends with a backslash, so it fails the next check.
            if (!(path.StartsWith("\\"))) return false;
            if (path.EndsWith("\\")) return false;
            using (var context = GetContext()) {
                var task = context.ScheduledTasks.Where(p => p.OurId == id).FirstOrDefault();
                if (task != null) {
                    task.Crud = crud;
                    task.Name = name;
                    task.Path = path;
                    context.SaveChanges();
                }
                return true;
            }
        }
        /// <summary>
        /// Each call returns a new context that the caller must dispose, as the methods here do
        /// with using.
        /// </summary>
        internal static KotorEntities GetContext() {
            return new KotorEntities(GetEntityConnectionString());
        }
        private static string GetEntityConnectionString() {
            var connStr = Lib.Config.GetConnectionString(_connectionName);
            var qualifiedContextName = "*/";
            string result = string.Empty;
            string context;
            // ".sdf" anywhere in the string, in any letter case, selects SQL Server Compact, with
            // all three metadata parts from Telnetix.Kotor.Core and trailing semicolons removed
            // from the embedded store string.
            if (connStr.ToLower().IndexOf(".sdf") > -1) {
                qualifiedContextName = "Telnetix.Kotor.Core,Culture=neutral,PublicKeyToken=null/";
                context = "KotorSCE";
                result = "metadata=res://" + qualifiedContextName + context + ".csdl|res://" + qualifiedContextName + context + ".ssdl|res://" + qualifiedContextName + context + ".msl;provider=System.Data.SqlServerCe.4.0;provider connection string=\"" + Lib.UserInput.RemoveTrailingCharacters(connStr, ";") + "\"";
            }
            else {
                // Otherwise SqlClient is used, the storage model comes from a different assembly,
                // and MultipleActiveResultSets=true is appended after the configured string.
                qualifiedContextName = "Telnetix.Kotor.Core,Culture=neutral,PublicKeyToken=null/";
                context = "KotorSCE";
                result = "metadata=res://" + qualifiedContextName + context + ".csdl|res://Telnetix.Kotor.Model.Sql,Culture=neutral,PublicKeyToken=null/Model.ssdl|res://" + qualifiedContextName + context + ".msl;provider=System.Data.SqlClient;provider connection string=\"";
                result = Lib.UserInput.RemoveTrailingCharacters(result, ";");
                result += connStr + ";MultipleActiveResultSets=true\"";
            }
            return result;
        }
        public static bool IsServiceRunning {
            get {
                // "Schedule" is the Windows Task Scheduler service. Pending states such as
                // StartPending give false, and reading Status throws InvalidOperationException if
                // the service does not exist.
                using (ServiceController serviceController = new ServiceController("Schedule")) {
                    return serviceController.Status == ServiceControllerStatus.Running;
                }
            }
        }
    }
}
