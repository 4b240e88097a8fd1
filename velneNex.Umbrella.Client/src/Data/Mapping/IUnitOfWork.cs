/*
 * Converts between EntityData wrappers and client Entity objects, either one at a time or as a
 * list under an id and a string key. ToData with an id and key takes no data, so it must draw on
 * what the unit of work already holds. A cache and a replaceable change tracker are exposed
 * alongside.
 */
using System;
using System.Collections.Generic;
using velneNex.Umbrella.Data.Contract;
using velneNex.Umbrella.Entities;

namespace velneNex.Umbrella.Client.Data.Mapping
{
    public interface IUnitOfWork : IServiceLocatorProvider
    {
        /// <summary>
        /// Avec l'add on peut monitorer l'arrivée des données.
        /// </summary>
        IUnitOfWorkCache Cache { get; }
        IChangeTracker ChangeTracker { get; set; }

        IEnumerable<TEntity> ToEntity<TEntity, TData>(Guid id, String key, IEnumerable<EntityData<TData>> data) where TEntity : Entity;
        IEnumerable<EntityData<TData>> ToData<TEntity, TData>(Guid id, String key) where TEntity : Entity;

        TEntity ToEntity<TEntity, TData>(EntityData<TData> data) where TEntity : Entity;
        EntityData<TData> ToData<TEntity, TData>(TEntity entity) where TEntity : Entity;
    }
}
