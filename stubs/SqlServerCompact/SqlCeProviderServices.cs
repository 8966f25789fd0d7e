/*
 * Stand-in for Entity Framework's provider of SQL Server Compact 4.0 (invariant name
 * System.Data.SqlServerCe.4.0), a Windows-only engine. SQLite stands in for the engine: the
 * configuration maps the invariant name to SQLite's provider factory, and this class hands manifest
 * and command generation to SQLite's provider services.
 */
using System.Data.Common;
using System.Data.Entity.Core.Common;
using System.Data.Entity.Core.Common.CommandTrees;
using System.Data.SQLite.EF6;

namespace System.Data.Entity.SqlServerCompact
{
    public sealed class SqlCeProviderServices : DbProviderServices
    {
        public static readonly SqlCeProviderServices Instance = new SqlCeProviderServices();

        private static readonly DbProviderServices SQLite = (DbProviderServices)((IServiceProvider)SQLiteProviderFactory.Instance).GetService(typeof(DbProviderServices));

        protected override DbCommandDefinition CreateDbCommandDefinition(DbProviderManifest providerManifest, DbCommandTree commandTree)
        {
            DbCommand command = SQLite.CreateCommandDefinition(providerManifest, commandTree).CreateCommand();
            // last_rows_affected() is defined only by SQLite's own native interop build; changes() is core SQLite.
            command.CommandText = command.CommandText.Replace("last_rows_affected()", "changes()");
            return CreateCommandDefinition(command);
        }

        protected override string GetDbProviderManifestToken(DbConnection connection)
        {
            return "4.0";
        }

        protected override DbProviderManifest GetDbProviderManifest(string manifestToken)
        {
            return SQLite.GetProviderManifest("ISO8601");
        }
    }
}
