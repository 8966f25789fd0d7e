using System;
using System.Data.Entity.Core.EntityClient;
using System.Data.Entity.Core.Objects;
using System.Data.Entity.Core.Objects.DataClasses;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace Telnetix.Kotor.Models
{
    public class KotorEntities : ObjectContext
    {
        public KotorEntities()
            : base("name=KotorEntities", "KotorEntities")
        {
            ContextOptions.LazyLoadingEnabled = true;
        }

        public KotorEntities(string connectionString)
            : base(connectionString, "KotorEntities")
        {
            ContextOptions.LazyLoadingEnabled = true;
        }

        public KotorEntities(EntityConnection connection)
            : base(connection, "KotorEntities")
        {
            ContextOptions.LazyLoadingEnabled = true;
        }

        public ObjectSet<ScheduledTask> ScheduledTasks
        {
            get
            {
                if ((this._ScheduledTasks == null))
                {
                    this._ScheduledTasks = base.CreateObjectSet<ScheduledTask>("ScheduledTasks");
                }
                return this._ScheduledTasks;
            }
        }
        private ObjectSet<ScheduledTask> _ScheduledTasks;

        public void AddToScheduledTasks(ScheduledTask scheduledTask)
        {
            base.AddObject("ScheduledTasks", scheduledTask);
        }
    }

    [EdmEntityTypeAttribute(NamespaceName="Telnetix.Kotor.Models", Name="ScheduledTask")]
    [Serializable()]
    [DataContractAttribute(IsReference=true)]
    public class ScheduledTask : EntityObject
    {
        public static ScheduledTask CreateScheduledTask(int ourId, string machineName, string name, string path, string executingUser, bool isActive, System.DateTime lastRunTime, int lastTaskResult, string xml, string password, string execCommand, string execArgument, int crud)
        {
            ScheduledTask scheduledTask = new ScheduledTask();
            scheduledTask.OurId = ourId;
            scheduledTask.MachineName = machineName;
            scheduledTask.Name = name;
            scheduledTask.Path = path;
            scheduledTask.ExecutingUser = executingUser;
            scheduledTask.IsActive = isActive;
            scheduledTask.LastRunTime = lastRunTime;
            scheduledTask.LastTaskResult = lastTaskResult;
            scheduledTask.Xml = xml;
            scheduledTask.Password = password;
            scheduledTask.ExecCommand = execCommand;
            scheduledTask.ExecArgument = execArgument;
            scheduledTask.Crud = crud;
            return scheduledTask;
        }

        [EdmScalarPropertyAttribute(EntityKeyProperty=true, IsNullable=false)]
        [DataMemberAttribute()]
        public int OurId
        {
            get
            {
                return _OurId;
            }
            set
            {
                if ((_OurId != value))
                {
                    ReportPropertyChanging("OurId");
                    _OurId = StructuralObject.SetValidValue(value);
                    ReportPropertyChanged("OurId");
                }
            }
        }
        private int _OurId;
  
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public string MachineName
        {
            get
            {
                return _MachineName;
            }
            set
            {
                ReportPropertyChanging("MachineName");
                _MachineName = StructuralObject.SetValidValue(value, false);
                ReportPropertyChanged("MachineName");
            }
        }
        private string _MachineName;
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public string Name
        {
            get
            {
                return _Name;
            }
            set
            {
                ReportPropertyChanging("Name");
                _Name = StructuralObject.SetValidValue(value, false);
                ReportPropertyChanged("Name");
            }
        }
        private string _Name;
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public string Path
        {
            get
            {
                return _Path;
            }
            set
            {
                ReportPropertyChanging("Path");
                _Path = StructuralObject.SetValidValue(value, false);
                ReportPropertyChanged("Path");
            }
        }
        private string _Path;
     
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public string ExecutingUser
        {
            get
            {
                return _ExecutingUser;
            }
            set
            {
                ReportPropertyChanging("ExecutingUser");
                _ExecutingUser = StructuralObject.SetValidValue(value, false);
                ReportPropertyChanged("ExecutingUser");
            }
        }
        private string _ExecutingUser;
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public bool IsActive
        {
            get
            {
                return _IsActive;
            }
            set
            {
                ReportPropertyChanging("IsActive");
                _IsActive = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("IsActive");
            }
        }
        private bool _IsActive;
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public System.DateTime LastRunTime
        {
            get
            {
                return _LastRunTime;
            }
            set
            {
                ReportPropertyChanging("LastRunTime");
                _LastRunTime = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("LastRunTime");
            }
        }
        private global::System.DateTime _LastRunTime;
   
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public int LastTaskResult
        {
            get
            {
                return _LastTaskResult;
            }
            set
            {
                ReportPropertyChanging("LastTaskResult");
                _LastTaskResult = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("LastTaskResult");
            }
        }
        private int _LastTaskResult;
     
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public string Xml
        {
            get
            {
                return _Xml;
            }
            set
            {
                ReportPropertyChanging("Xml");
                _Xml = StructuralObject.SetValidValue(value, false);
                ReportPropertyChanged("Xml");
            }
        }
        private string _Xml;
       
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public string Password
        {
            get
            {
                return _Password;
            }
            set
            {
                ReportPropertyChanging("Password");
                _Password = StructuralObject.SetValidValue(value, false);
                ReportPropertyChanged("Password");
            }
        }
        private string _Password;
     
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public string ExecCommand
        {
            get
            {
                return _ExecCommand;
            }
            set
            {
                ReportPropertyChanging("ExecCommand");
                _ExecCommand = StructuralObject.SetValidValue(value, false);
                ReportPropertyChanged("ExecCommand");
            }
        }
        private string _ExecCommand;
    
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public string ExecArgument
        {
            get
            {
                return _ExecArgument;
            }
            set
            {
                ReportPropertyChanging("ExecArgument");
                _ExecArgument = StructuralObject.SetValidValue(value, false);
                ReportPropertyChanged("ExecArgument");
            }
        }
        private string _ExecArgument;
      
        [EdmScalarPropertyAttribute(EntityKeyProperty=false, IsNullable=false)]
        [DataMemberAttribute()]
        public int Crud
        {
            get
            {
                return _Crud;
            }
            set
            {
                ReportPropertyChanging("Crud");
                _Crud = StructuralObject.SetValidValue(value);
                ReportPropertyChanged("Crud");
            }
        }
        private int _Crud;
    }
}
