/*
 * Keeps, for each entity id, the entity built in this unit of work, the data it came from and
 * named collections of related entities. Entity conversion stores the entity and data pair with
 * Add, and status checks read the data back through FindData. The unit of work uses the keyed Add
 * and Get for collections. An attached parent cache is consulted only by FindEntity. OnAdded lets
 * converters raise ItemAdded for mapped components or collections.
 */
namespace velneNex.Umbrella.Client.Data.Mapping
{
    using System.Collections.Generic;
    using System.Linq;

    using velneNex.Umbrella.Events;
    using velneNex.Umbrella.Data.Contract;
    using velneNex.Umbrella.Entities;
    using System;

    public class UnitOfWorkCache : IUnitOfWorkCache
    {
        #region Members
        private IUnitOfWorkCache parent { get; set; }
        #endregion Members

        /// <summary>
        /// There is one entry per id, and both Add overloads update that same entry, so an entity
        /// and data pair and its related collections can live side by side.
        /// </summary>
        private IDictionary<Guid, UnitOfWorkCacheItem> items = new Dictionary<Guid, UnitOfWorkCacheItem>();

        public virtual void Clear()
        {
            this.items.Clear();
        }

        private class UnitOfWorkCacheItem
        {
            public Entity Entity { get; set; }

            public Dictionary<string, IEnumerable<Entity>> RelatedEntites { get; set; }

            public ComponentData Data { get; set; }
        }

        public event EventHandler<velneNex.Umbrella.Events.EventArgs<object>> ItemAdded;

        public void Add(Guid id, Entity entity, ComponentData data)
        {
            UnitOfWorkCacheItem item;
            this.items.TryGetValue(id, out item);

            if (item == null)
            {
                item = new UnitOfWorkCacheItem();
            }

            // Replaces the entity and data but keeps any related collections already stored under
            // this id.
            item.Entity = entity;
            item.Data = data;

            this.items[id] = item;
        }

        public void Add<TEntity>(Guid id, string key, IEnumerable<TEntity> entities)
            where TEntity : Entity
        {
            UnitOfWorkCacheItem item;
            this.items.TryGetValue(id, out item);

            if (item == null)
            {
                item = new UnitOfWorkCacheItem();
                this.items[id] = item;
            }

            if (item.RelatedEntites == null)
            {
                item.RelatedEntites = new Dictionary<string, IEnumerable<Entity>>();
            }

            if (entities != null)
            {
                // The sequence is copied into an Entity array, so later changes to the caller's
                // collection do not change what Get returns. A repeated key replaces the earlier
                // array.
                item.RelatedEntites[key] = entities.OfType<Entity>().ToArray();
            }
            else
            {
                // A null sequence still records the key, as an empty array.
                item.RelatedEntites[key] = new Entity[0];
            }

            this.items[id] = item;
        }

        public void OnAdded(object item)
        {
            if (this.ItemAdded != null)
            {
                // Handlers receive this cache as the sender and the mapped object as Value.
                this.ItemAdded(this, new velneNex.Umbrella.Events.EventArgs<object> { Value = item });
            }
        }

        public void Attach(IUnitOfWorkCache parentCache)
        {
            this.parent = parentCache;
        }

        public ComponentData FindData(Guid id)
        {
            UnitOfWorkCacheItem item;
            this.items.TryGetValue(id, out item);

            return item != null ? item.Data : null;
        }

        public Entity FindEntity(Guid id)
        {
            UnitOfWorkCacheItem item;
            this.items.TryGetValue(id, out item);

            if (item == null)
            {
                // A miss here with no parent gives null. If the id is present but holds only
                // related collections, its Entity is null and the parent is not asked.
                return parent != null ? this.parent.FindEntity(id) : null;
            }

            return item.Entity;
        }

        public IEnumerable<TEntity> Get<TEntity>(Guid id, string key)
            where TEntity : Entity
        {
            UnitOfWorkCacheItem item;
            this.items.TryGetValue(id, out item);

            // A missing id, a missing key or a null array each give an empty array, so callers
            // never receive null.
            if (item == null || item.RelatedEntites == null || !item.RelatedEntites.ContainsKey(key) || item.RelatedEntites[key] == null)
            {
                return new TEntity[0];
            }

            // OfType filters as it is enumerated and skips stored items that are not TEntity.
            return item.RelatedEntites[key].OfType<TEntity>();
        }
    }
}
