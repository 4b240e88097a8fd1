using System;
using System.Collections.Generic;
using velneNex.Umbrella.Data.Contract;
using velneNex.Umbrella.Entities;
using velneNex.Umbrella.Events;

namespace velneNex.Umbrella.Client.Data.Mapping
{
    /// <summary>
    /// Cache class that provides a layer of class that ensure that for a given Rehuqest, 
    /// only instance per Data/Entity are loaded and present on the client. Otherwise we would
    /// have situation of multiple instance with the same value for a given class.
    /// </summary>
    public interface IUnitOfWorkCache
    {
        void Clear();
        /// <summary>
        /// Links this cache to a parent cache.
        /// </summary>
        void Attach(IUnitOfWorkCache parent);

        /// <summary>
        /// Finds a ComponentData in the cache with the given id. (AbstractData.Id)
        /// </summary>
        ComponentData FindData(Guid id);

        /// <summary>
        /// Finds a Entity in the cache with the given id. (Entity.Id)
        /// </summary>
        Entity FindEntity(Guid id);

        /// <summary>
        /// Renvoie la liste du cache qui la clé '<id><id>'
        /// </summary>
        IEnumerable<TEntity> Get<TEntity>(Guid id, String key) where TEntity: Entity;

        /// <summary>
        /// Stores an entity together with its data under the same id.
        /// </summary>
        void Add(Guid id, Entity entity, ComponentData data);
        /// <summary>
        /// Stores a list under an id and key pair, the pair that Get reads.
        /// </summary>
        void Add<TEntity>(Guid id, String key, IEnumerable<TEntity> entity) where TEntity: Entity;

        /// <summary>
        /// Raises ItemAdded for the given item.
        /// </summary>
        void OnAdded(Object item);
        event EventHandler<EventArgs<Object>> ItemAdded;
    }
}
