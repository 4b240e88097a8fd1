/*
 * Provides a base for per-entity client caches that hold loaded records and turn them into
 * entities on demand. Derived classes supply the Load command and pass raw records to
 * Add(IEnumerable<EntityData<TData>>). The first read of Items converts those records through the
 * unit of work, keeps the entity array and registers each entity by Id in the shared entity cache.
 * Invalidate drops the service, the entity array and the unit of work's cache.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Practices.Composite.Presentation.Commands;
using CommonServiceLocator;
using Unity;
using velneNex.Umbrella.Client.Commands;
using velneNex.Umbrella.Client.Data.Mapping;
using velneNex.Umbrella.Data.Contract;
using velneNex.Umbrella.Entities;
using velneNex.Umbrella.Extensions;

namespace velneNex.Umbrella.Client.Cache
{
    public abstract class ClientServiceCache<TEntity, TService, TData> : Injectable, IClientServiceCache<TEntity>, IClientServiceCache
        where TEntity : Entity
    {
        private IUnitOfWork unitOfWork;
        private TService service;

        public abstract IAsyncCommand Load { get; }

        public TService Service
        {
            get
            {
                return Lazy.Get(ref service, () => ServiceLocator.GetInstance<TService>());
            }
        }
        [Dependency]
        public IEntityCache Cache { get; set; }

        [Dependency]
        public ICommandProvider CommandProvider { get; set; }

        [Dependency]
        public IUnitOfWorkFactory UnitOfWorkFactory { get; set; }

        public IUnitOfWork UnitOfWork
        {
            get
            {
                return Lazy.Get(ref unitOfWork, UnitOfWorkFactory.Create);
            }
        }

        public void Invalidate()
        {
            // Resetting the field makes the next Service access go through Lazy.Get again;
            // dataItems is left as it is.
            service = default(TService);
            items = null;
            UnitOfWork.Cache.Clear();
        }
        private EntityData<TData>[] dataItems;
        private TEntity[] items;

        IEnumerable<object> IClientServiceCache.Items { get { return Items.Cast<object>(); } }

        public virtual IEnumerable<TEntity> Items
        {
            get
            {
                // Conversion happens only once, and later reads reuse the entity array; reading
                // before any records were added or converted throws.
                if (items == null)
                {
                    if (dataItems == null)
                        throw new InvalidOperationException("Items not loaded");

                    // The lazy Select is enumerated by ToArray inside the entity overload of Add,
                    // so every record is converted before dataItems is released.
                    Add(dataItems.Select(x => UnitOfWork.ToEntity<TEntity, TData>(x)));
                    dataItems = null;
                }
                return items;
            }
        }

        protected virtual void Add(IEnumerable<EntityData<TData>> items)
        {
            this.dataItems = items.ToArray();
        }

        protected virtual void Add(IEnumerable<TEntity> items)
        {
            this.items = items.ToArray();
            this.items.ForEach(x => Add(x));
        }

        protected virtual void Add(TEntity item)
        {
            this.AddEntity(item);
        }

        protected void AddEntity<T>(T item)
            where T : Entity
        {
            this.Cache.Items[item.Id] = item;
        }
    }
}
