/*
 * Converts between entities and their data form for one unit of work, passing each conversion to
 * the injected entity-data converter. The keyed overloads work as a pair: ToEntity with an id and
 * key stores the converted collection in the cache, and ToData with the same id and key reads it
 * back, giving an empty result if nothing was stored. Outgoing data takes its status from
 * UnitOfWorkStatus, which compares it with what the cache recorded.
 */
namespace velneNex.Umbrella.Client.Data.Mapping
{
    using System.Collections.Generic;
    using System.Linq;
    using velneNex.Umbrella.Client.Data.Mapping;
    using velneNex.Umbrella.Data.Contract;
    using velneNex.Umbrella.Data.Mapping;
    using velneNex.Umbrella.Entities;
    using velneNex.Umbrella.Loading;
    using global::Unity;
    using velneNex.Umbrella.Unity;
    using System;
    using velneNex.Umbrella.Extensions;

    public class UnitOfWork : Injectable, IUnitOfWork
    {
        [Dependency]
        public UnitOfWorkStatus Status { get; set; }

        [Dependency]
        public IUnitOfWorkCache Cache { get; set; }

        [Dependency]
        public IChangeTracker ChangeTracker { get; set; }

        [Dependency]
        public IEntityDataConverter EntityDataConverter { get; set; }
        
        public IEnumerable<TEntity> ToEntity<TEntity, TData>(Guid id, string key, IEnumerable<EntityData<TData>> data)
            where TEntity : Entity
        {
            // ToArray runs the conversion once, so the cache and the caller share the same entity
            // instances.
            var items = data.Select(x => EntityDataConverter.ToEntity<TEntity, TData>(x)).ToArray();
            // Converted items are registered in the unit-of-work cache before the caller sees
            // them.
            Cache.Add(id, key, items);
            return items;
        }

        public IEnumerable<EntityData<TData>> ToData<TEntity, TData>(Guid id, string key)
            where TEntity : Entity
        {
            var entities = Cache.Get<TEntity>(id, key);
            // ToArray fixes the converted items, so the status loop below sets Status on the same
            // objects that are returned.
            var data = entities.Select(x => EntityDataConverter.ToData<TEntity, TData>(x, LoadSchema<TData>.Default)).ToArray();

            data.ForEach(x => x.Status = Status.GetStatus(x));

            return data;
        }

        public virtual TEntity ToEntity<TEntity, TData>(EntityData<TData> data)
            where TEntity : Entity
        {
            var entity = EntityDataConverter.ToEntity<TEntity, TData>(data);
            // A null conversion result is returned as null; otherwise the container injects the
            // entity's dependencies into it before it is handed out.
            return entity == null ? default(TEntity) : Container.BuildUp(entity);
        }

        public virtual EntityData<TData> ToData<TEntity, TData>(TEntity entity)
            where TEntity : Entity
        {
            var data = EntityDataConverter.ToData<TEntity, TData>(entity, LoadSchema<TData>.Default);
            // Status is set after conversion because it compares the finished data with the
            // previous data the cache holds for its key.
            data.Status = Status.GetStatus(data);
            return data;
        }
    }
}
