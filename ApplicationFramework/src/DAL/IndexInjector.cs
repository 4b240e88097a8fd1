/*
 * Wraps another database initializer. After that initializer runs, it walks every context
 * configuration that declares indexes and resolves the entity type to its store table through the
 * metadata workspace. For each declared column it then creates an index named IX_<table>_<column>
 * unless INFORMATION_SCHEMA already lists one by that name.
 */
using System;
using System.Data.Entity;
using System.Data.Entity.Core.Mapping;
using System.Data.Entity.Core.Metadata.Edm;
using System.Linq;
using velneNex.Umbrella.Extensions;

namespace ApplicationFramework.DAL
{
    /// <summary>
    /// Decorates a database initializer: after the inner one has run, the indexes declared by the
    /// ExtendedEntityTypeConfiguration classes of the context are created where they are missing.
    /// </summary>
    public class IndexInjector : IDatabaseInitializer<Context>
    {
        private readonly IDatabaseInitializer<Context> _inner;

        public IndexInjector(IDatabaseInitializer<Context> inner)
        {
            _inner = inner;
        }

        public void InitializeDatabase(Context context)
        {
            // Runs first, so the tables exist before any index is created on them.
            _inner.InitializeDatabase(context);

            foreach (var configuration in context.ConfigurationInstances.OfType<IIndexedEntityTypeConfiguration>())
            {
                var tableName = GetTableName(context, configuration.EntityType);
                foreach (var columnName in configuration.Indexes)
                {
                    // For example, table Items with column Name gives IX_Items_Name. Because the
                    // name is fixed, a rerun finds the index and skips it.
                    var indexName = "IX_{0}_{1}".InvariantCultureFormat(tableName, columnName);
                    // The {0} and {1} here become query parameters. The CREATE INDEX below is
                    // built by string formatting instead, with bracketed identifiers, because
                    // identifiers cannot be passed as parameters.
                    var exists = context.Database.SqlQuery<string>("SELECT INDEX_NAME FROM INFORMATION_SCHEMA.INDEXES WHERE TABLE_NAME = {0} AND INDEX_NAME = {1}", tableName, indexName)
                                        .Any();
                    if (!exists)
                        context.Database.ExecuteSqlCommand("CREATE INDEX [{0}] ON [{1}] ([{2}])".InvariantCultureFormat(indexName, tableName, columnName));
                }
            }
        }

        /// <summary>
        /// The store table the model maps the entity type to.
        /// </summary>
        private static string GetTableName(Context context, Type entityType)
        {
            var metadata = context.ObjectContext.MetadataWorkspace;
            // Each Single throws unless exactly one item matches at that step. The entity set is
            // matched by the type's simple name only, without its namespace.
            var entitySet = metadata.GetItems<EntityContainer>(DataSpace.CSpace)
                                    .Single()
                                    .EntitySets
                                    .Single(s => s.ElementType.Name == entityType.Name);
            var table = metadata.GetItems<EntityContainerMapping>(DataSpace.CSSpace)
                                .Single()
                                .EntitySetMappings
                                .Single(m => m.EntitySet == entitySet)
                                .EntityTypeMappings
                                .Single()
                                .Fragments
                                .Single()
                                .StoreEntitySet;

            // Table is null when no explicit table name is mapped; the store entity set name is
            // then used.
            return table.Table ?? table.Name;
        }
    }
}
