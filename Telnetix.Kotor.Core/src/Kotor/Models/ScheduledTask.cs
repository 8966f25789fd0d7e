/*
 * Entity Framework entity for one ScheduledTasks row: a scheduler task recorded for one machine.
 * It holds the folder path, name, run-as user, state, last run, full XML definition, extracted
 * command and arguments, and a Crud request code. Each setter reports the change to the context so
 * that SaveChanges writes it. Every string property is declared non-nullable, so setting one to
 * null makes StructuralObject.SetValidValue throw. Importer fills these rows from the scheduler,
 * and Creator reads Crud, Path, Name, Xml and the credentials to act on them.
 */
using System;
using System.Data.Entity.Core.EntityClient;
using System.Data.Entity.Core.Objects;
using System.Data.Entity.Core.Objects.DataClasses;
using System.Runtime.Serialization;
namespace Telnetix.Kotor.Models {
    [EdmEntityTypeAttribute(NamespaceName="Telnetix.Kotor.Models", Name="ScheduledTask")]
    [Serializable()]
    [DataContractAttribute(IsReference=true)]
    public partial class ScheduledTask : EntityObject {
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        public static ScheduledTask CreateScheduledTask(int ourId, string machineName, string name, string path, string executingUser, bool isActive, global::System.DateTime lastRunTime, int lastTaskResult, string password, string execCommand, string execArgument, string xml, int crud) {
            // Builds a detached entity with all thirteen values set; it joins no context until
            // AddObject or AddToScheduledTasks is called.
            ScheduledTask scheduledTask = new ScheduledTask();
            scheduledTask.OurId = ourId;
            scheduledTask.MachineName = machineName;
            scheduledTask.Name = name;
            scheduledTask.Path = path;
            scheduledTask.ExecutingUser = executingUser;
            scheduledTask.IsActive = isActive;
            scheduledTask.LastRunTime = lastRunTime;
            scheduledTask.LastTaskResult = lastTaskResult;
            scheduledTask.Password = password;
            scheduledTask.ExecCommand = execCommand;
            scheduledTask.ExecArgument = execArgument;
            scheduledTask.Xml = xml;
            scheduledTask.Crud = crud;
            return scheduledTask;
        }
    
        #region Primitive Properties
    
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public int OurId {
            get {
                return _OurId;
            }
            set {
                // OurId is the entity key. Unlike the other setters, this one reports a change
                // only when the value differs. Creator passes it to ResetCrud to find the row
                // again.
                if (_OurId != value) {
                    ReportPropertyChanging("OurId");
                    _OurId = StructuralObject.SetValidValue(value);
                    ReportPropertyChanged("OurId");
                }
            }
        }
        private int _OurId;
        private global::System.String _MachineName;
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.String MachineName {
            get {
                return _MachineName;
            }
            set {
                ReportPropertyChanging("MachineName");
                // MachineName holds the RuntimeEnvironment.ServerName value at import time.
                // Importer's DeleteTasks removes rows by it, while Creator.Sync does not filter on
                // it.
                _MachineName = StructuralObject.SetValidValue(value, false);
                ReportPropertyChanged("MachineName");
            }
        }
        private global::System.String _Name;
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.String Name {
            get {
                return _Name;
            }
            set {
                ReportPropertyChanging("Name");
                // Name is compared through an escaped, anchored regex, so it must equal a task
                // name in the folder given by Path exactly.
                _Name = StructuralObject.SetValidValue(value, false);
                ReportPropertyChanged("Name");
            }
        }
        private global::System.String _Path;
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.String Path {
            get {
                return _Path;
            }
            set {
                ReportPropertyChanging("Path");
                // Importer builds Path from backslash-joined folder names such as \Foo\Bar.
                // Creator joins it to Name with another backslash for its log lines.
                _Path = StructuralObject.SetValidValue(value, false);
                ReportPropertyChanged("Path");
            }
        }
        private global::System.String _ExecutingUser;
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.String ExecutingUser {
            get {
                return _ExecutingUser;
            }
            set {
                ReportPropertyChanging("ExecutingUser");
                // ExecutingUser is the first UserId value in Xml, or an empty string when there is
                // none. Creator registers with it only when UseSavedCredentials is set.
                _ExecutingUser = StructuralObject.SetValidValue(value, false);
                ReportPropertyChanged("ExecutingUser");
            }
        }
        private bool _IsActive;
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public bool IsActive {
            get {
                return _IsActive;
            }
            set {
                ReportPropertyChanging("IsActive");
                // IsActive is false only for tasks the scheduler reported as Disabled.
                _IsActive = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("IsActive");
            }
        }
        private global::System.DateTime _LastRunTime;
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.DateTime LastRunTime {
            get {
                return _LastRunTime;
            }
            set {
                ReportPropertyChanging("LastRunTime");
                // LastRunTime is never earlier than Helpers.FirstSupportedDate for imported rows,
                // because Importer moves earlier times up to that date.
                _LastRunTime = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("LastRunTime");
            }
        }
        private int _LastTaskResult;
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public int LastTaskResult {
            get {
                return _LastTaskResult;
            }
            set {
                ReportPropertyChanging("LastTaskResult");
                // LastTaskResult is copied unchanged from the scheduler's last result code.
                _LastTaskResult = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("LastTaskResult");
            }
        }
        private global::System.String _Password;
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.String Password {
            get {
                return _Password;
            }
            set {
                ReportPropertyChanging("Password");
                // Password is stored as an empty string on import. Creator uses it only with
                // UseSavedCredentials, and an empty one makes Creator skip registration.
                _Password = StructuralObject.SetValidValue(value, false);
                ReportPropertyChanged("Password");
            }
        }
        private global::System.String _ExecCommand;
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.String ExecCommand {
            get {
                return _ExecCommand;
            }
            set {
                ReportPropertyChanging("ExecCommand");
                // ExecCommand is read from the first Command element of Xml and plays no part in
                // registration, since Creator registers Xml alone.
                _ExecCommand = StructuralObject.SetValidValue(value, false);
                ReportPropertyChanged("ExecCommand");
            }
        }
        private global::System.String _ExecArgument;
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.String ExecArgument {
            get {
                return _ExecArgument;
            }
            set {
                ReportPropertyChanging("ExecArgument");
                // ExecArgument is an empty string for a task whose XML has no Arguments element
                // with text.
                _ExecArgument = StructuralObject.SetValidValue(value, false);
                ReportPropertyChanged("ExecArgument");
            }
        }
        private global::System.String _Xml;
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public global::System.String Xml {
            get {
                return _Xml;
            }
            set {
                ReportPropertyChanging("Xml");
                // Xml is the whole task definition as the scheduler gave it; Creator passes it
                // unchanged to RegisterTask.
                _Xml = StructuralObject.SetValidValue(value, false);
                ReportPropertyChanged("Xml");
            }
        }
        private int _Crud;
        /// <summary>
        /// No Metadata Documentation available.
        /// </summary>
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public int Crud {
            get {
                return _Crud;
            }
            set {
                ReportPropertyChanging("Crud");
                // Crud is 0 when no request is pending, 1 to create the task and 8 to delete it.
                // Creator sets it back to 0 after a successful operation, and Importer always
                // writes 0.
                _Crud = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("Crud");
            }
        }
    
        #endregion
    
    
    }
}
