/*
 * Lets an Entity Framework entity configuration declare indexes by column name. The internal
 * interface exposes the entity type and the column list without the generic parameter, so
 * IndexInjector can pick these configurations out of the context's set and create their indexes.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity.ModelConfiguration;

namespace ApplicationFramework.DAL
{
    /// <summary>
    /// Entity configuration that can also declare single-column indexes; IndexInjector creates
    /// them once the database exists.
    /// </summary>
    public abstract class ExtendedEntityTypeConfiguration<T> : EntityTypeConfiguration<T>, IIndexedEntityTypeConfiguration
        where T : class
    {
        /// <summary>
        /// Duplicates are kept, but IndexInjector checks by index name, so adding the same column
        /// twice still yields one index.
        /// </summary>
        private readonly List<string> _indexes = new List<string>();

        protected void AddIndex(string columnName)
        {
            _indexes.Add(columnName);
        }

        /// <summary>
        /// Explicit implementation keeps EntityType and Indexes off the public surface of derived
        /// configurations.
        /// </summary>
        Type IIndexedEntityTypeConfiguration.EntityType
        {
            get { return typeof(T); }
        }

        IEnumerable<string> IIndexedEntityTypeConfiguration.Indexes
        {
            get { return _indexes; }
        }
    }

    internal interface IIndexedEntityTypeConfiguration
    {
        Type EntityType { get; }

        IEnumerable<string> Indexes { get; }
    }
}
