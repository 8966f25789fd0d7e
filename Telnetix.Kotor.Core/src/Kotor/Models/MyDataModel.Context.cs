/*
 * Entity Framework ObjectContext for the KotorEntities container. Its three constructors take the
 * named connection string, a given connection string or an existing EntityConnection, and all of
 * them turn on lazy loading.
 */
using System.Data.Entity.Core.Objects;
using System.Data.Entity.Core.EntityClient;
namespace Telnetix.Kotor.Models
{
    public partial class KotorEntities : ObjectContext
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
        private ObjectSet<ScheduledTask> _ScheduledTasks;

        public ObjectSet<ScheduledTask> ScheduledTasks
        {
            // The ScheduledTasks object set is created on first access and reused after that.
            get { return _ScheduledTasks  ?? (_ScheduledTasks = CreateObjectSet<ScheduledTask>("ScheduledTasks")); }
        }
    
        public void AddToScheduledTasks(ScheduledTask scheduledTask)
        {
            // Has the same effect as ScheduledTasks.AddObject; nothing is written until
            // SaveChanges.
            base.AddObject("ScheduledTasks", scheduledTask);
        }
    }
}
