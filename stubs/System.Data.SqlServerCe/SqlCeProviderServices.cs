// Replaces System.Data.Entity.SqlServerCompact.SqlCeProviderServices (EntityFramework.SqlServerCompact), the EF6 provider
// for "System.Data.SqlServerCe.4.0". SQLite's EF6 provider does the work on the SQLite objects inside the SqlCe wrappers; the
// database (the tables of EF's store model), which SQLite's provider cannot create, is made here.
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.Entity.Core.Common;
using System.Data.Entity.Core.Common.CommandTrees;
using System.Data.Entity.Core.Metadata.Edm;
using System.Data.SQLite;
using System.Data.SQLite.EF6;
using System.Linq;
using System.Text;

namespace System.Data.SqlServerCe
{
    /// <summary>
    /// DbDeleteDatabase is not overridden, so deleting a database throws from the base
    /// DbProviderServices, where SQL Server Compact's provider deletes the database file.
    /// </summary>
    public sealed class SqlCeProviderServices : DbProviderServices
    {
        // Read by EF for the type named in the entityFramework/providers configuration.
        public static readonly SqlCeProviderServices Instance = new SqlCeProviderServices();

        private readonly DbProviderServices _inner =
            (DbProviderServices)SQLiteProviderFactory.Instance.GetService(typeof(DbProviderServices));

        private readonly ConcurrentDictionary<string, SqlCeProviderManifest> _manifests = new ConcurrentDictionary<string, SqlCeProviderManifest>();

        private SqlCeProviderServices()
        {
        }

        protected override DbProviderManifest GetDbProviderManifest(string manifestToken)
        {
            return _manifests.GetOrAdd(manifestToken, token => new SqlCeProviderManifest(_inner.GetProviderManifest(token)));
        }

        protected override string GetDbProviderManifestToken(DbConnection connection)
        {
            // The token is the one SQLite's provider gives for the inner connection, not SQL
            // Server Compact's "4.0". GetDbProviderManifest passes it back to SQLite's provider
            // unchanged.
            return _inner.GetProviderManifestToken(Unwrap(connection));
        }

        protected override DbCommandDefinition CreateDbCommandDefinition(DbProviderManifest providerManifest, DbCommandTree commandTree)
        {
            // EF gives the commands of a definition its SqlCeConnection, so they must be SqlCeCommands.
            var manifest = ((SqlCeProviderManifest)providerManifest).Inner;
            var command = (SQLiteCommand)_inner.CreateCommandDefinition(manifest, commandTree).CreateCommand();
            return CreateCommandDefinition(new SqlCeCommand(command, null));
        }

        /// <summary>
        /// Opening makes the file, so a database counts as existing once it holds a table.
        /// </summary>
        protected override bool DbDatabaseExists(DbConnection connection, int? commandTimeout, StoreItemCollection storeItemCollection)
        {
            return WithOpen(connection, commandTimeout, command =>
            {
                command.CommandText = "SELECT COUNT(*) FROM sqlite_master WHERE type = 'table' AND name NOT LIKE 'sqlite%'";
                return Convert.ToInt64(command.ExecuteScalar()) > 0;
            });
        }

        protected override void DbCreateDatabase(DbConnection connection, int? commandTimeout, StoreItemCollection storeItemCollection)
        {
            var script = DbCreateDatabaseScript(null, storeItemCollection);

            WithOpen(connection, commandTimeout, command =>
            {
                using (var transaction = command.Connection.BeginTransaction())
                {
                    command.Transaction = transaction;
                    command.CommandText = script;
                    command.ExecuteNonQuery();
                    transaction.Commit();
                }

                return true;
            });
        }

        protected override string DbCreateDatabaseScript(string providerManifestToken, StoreItemCollection storeItemCollection)
        {
            var script = new StringBuilder();

            foreach (var container in storeItemCollection.GetItems<EntityContainer>())
            {
                var foreignKeys = container.BaseEntitySets.OfType<AssociationSet>()
                    .Where(a => a.ElementType.ReferentialConstraints.Any())
                    .ToLookup(a => a.AssociationSetEnds[a.ElementType.ReferentialConstraints[0].ToRole.Name].EntitySet);

                foreach (var entitySet in container.BaseEntitySets.OfType<EntitySet>())
                {
                    AppendCreateTable(script, entitySet, foreignKeys[entitySet]);
                }
            }

            return script.ToString();
        }

        private static void AppendCreateTable(StringBuilder script, EntitySet entitySet, IEnumerable<AssociationSet> foreignKeys)
        {
            var table = TableName(entitySet);
            var lines = new List<string>();

            foreach (var property in entitySet.ElementType.Properties)
            {
                var line = Quote(property.Name) + " " + property.TypeName + (property.Nullable ? "" : " NOT NULL");

                if (IsRowVersion(property))
                {
                    // The value is 8 random bytes, also on every update through the trigger below.
                    // SQL Server Compact's rowversion is a counter that rises with each write in
                    // the database, so here values do not show the order of writes.
                    line += " DEFAULT (randomblob(8))";
                }

                lines.Add(line);
            }

            lines.Add("PRIMARY KEY (" + QuoteAll(entitySet.ElementType.KeyMembers.Select(k => k.Name)) + ")");

            foreach (var association in foreignKeys)
            {
                var constraint = association.ElementType.ReferentialConstraints[0];
                var principal = association.AssociationSetEnds[constraint.FromRole.Name].EntitySet;
                var cascade = ((AssociationEndMember)constraint.FromRole).DeleteBehavior == OperationAction.Cascade;

                lines.Add("FOREIGN KEY (" + QuoteAll(constraint.ToProperties.Select(p => p.Name)) + ") REFERENCES " + Quote(TableName(principal))
                    + " (" + QuoteAll(constraint.FromProperties.Select(p => p.Name)) + ")" + (cascade ? " ON DELETE CASCADE" : ""));
            }

            script.Append("CREATE TABLE ").Append(Quote(table)).Append(" (\n    ").Append(string.Join(",\n    ", lines)).Append("\n);\n");

            // A rowversion changes with every write of its row, as SQL Server Compact does it.
            foreach (var property in entitySet.ElementType.Properties.Where(IsRowVersion))
            {
                script.Append("CREATE TRIGGER ").Append(Quote(table + "_" + property.Name)).Append(" AFTER UPDATE ON ").Append(Quote(table))
                    .Append(" FOR EACH ROW BEGIN UPDATE ").Append(Quote(table)).Append(" SET ").Append(Quote(property.Name))
                    .Append(" = randomblob(8) WHERE rowid = NEW.rowid; END;\n");
            }
        }

        private static bool IsRowVersion(EdmProperty property)
        {
            return string.Equals(property.TypeName, "rowversion", StringComparison.OrdinalIgnoreCase);
        }

        private static string TableName(EntitySet entitySet)
        {
            return entitySet.Table ?? entitySet.Name;
        }

        private static string Quote(string name)
        {
            return "[" + name.Replace("]", "]]") + "]";
        }

        private static string QuoteAll(IEnumerable<string> names)
        {
            return string.Join(", ", names.Select(Quote));
        }

        private static T WithOpen<T>(DbConnection connection, int? commandTimeout, Func<DbCommand, T> action)
        {
            var wasClosed = connection.State == ConnectionState.Closed;

            if (wasClosed)
            {
                connection.Open();
            }

            try
            {
                using (var command = connection.CreateCommand())
                {
                    if (commandTimeout.HasValue)
                    {
                        command.CommandTimeout = commandTimeout.Value;
                    }

                    return action(command);
                }
            }
            finally
            {
                if (wasClosed)
                {
                    connection.Close();
                }
            }
        }

        private static SQLiteConnection Unwrap(DbConnection connection)
        {
            return ((SqlCeConnection)connection).Inner;
        }
    }
}
