/*
 * Exposes read-only queries over one entity type as asynchronous Begin/End pairs, each handing its
 * work to the injected action service. Each query opens a local unit of work, whose service
 * locator supplies the converter and business object stored in shared properties. It then reads
 * entities through the business layer and converts each one to a data contract under a load
 * schema. Injection must finish before any call, because OnInjected copies the caller's Windows
 * identity into the action service.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Security.Principal;
using System.ServiceModel;
using Unity;
using velneNex.Umbrella.Async;
using velneNex.Umbrella.Data;
using velneNex.Umbrella.Data.Contract;
using velneNex.Umbrella.Data.Mapping;
using velneNex.Umbrella.DAL;
using velneNex.Umbrella.Entities;
using velneNex.Umbrella.Business;
using velneNex.Umbrella.Loading;
using velneNex.Umbrella.Services.Contract;

namespace velneNex.Umbrella.Services
{
    public class EntityQueryService<TBusiness, TEntity, TData> : Injectable, IEntityQueryService<TData>
        where TBusiness : IBusiness<TEntity>
        where TEntity : Entity, new()
    {
        /// <summary>
        /// Falls back to the process's own Windows identity when no WCF security context exists,
        /// for example outside a service call.
        /// </summary>
        protected WindowsIdentity ServiceIdentity
        {
            get { return ServiceSecurityContext.Current == null ? WindowsIdentity.GetCurrent(false) : ServiceSecurityContext.Current.WindowsIdentity; }
        }

        /// <summary>
        /// Find runs inside the action service. Its result is collected by EndFind with the
        /// returned IAsyncResult, so the type given to End must match what Find returns.
        /// </summary>
        public IAsyncResult BeginFind(Guid id, AsyncCallback callback, object asyncState)
        {
            return ActionService
                .Begin(callback, asyncState, () => Find(id));
        }

        public EntityData<TData> EndFind(IAsyncResult result)
        {
            return ActionService.End<EntityData<TData>>(result);
        }

        public IAsyncResult BeginGetAll(AsyncCallback callback, object asyncState)
        {
            return ActionService.Begin(callback, asyncState, GetAll);
        }

        public EntityData<TData>[] EndGetAll(IAsyncResult result)
        {
            return ActionService.End<EntityData<TData>[]>(result);
        }

        public IAsyncResult BeginGet(PaginatedRequestData options, AsyncCallback callback, object asyncState)
        {
            return ActionService.Begin(callback, asyncState, () => Get(options));
        }

        public PaginatedResponseData<TData> EndGet(IAsyncResult result)
        {
            return ActionService.End<PaginatedResponseData<TData>>(result);
        }

        [Dependency]
        public IActionService ActionService { get; set; }

        [Dependency]
        public IUnitOfWorkFactory UnitOfWorkFactory { get; set; }

        protected override void OnInjected()
        {
            base.OnInjected();

            ActionService.Identity = ServiceIdentity;
        }

        /// <summary>
        /// This and Business are reassigned on every CreateUnitOfWork call. They therefore reflect
        /// the most recent unit of work, and concurrent calls on one instance share them.
        /// </summary>
        public IEntityDataConverter EntityDataConverter { get; private set; }

        public TBusiness Business { get; private set; }

        public virtual LoadSchema DefaultLoadSchema
        {
            get { return LoadSchema.Default; }
        }

        /// <summary>
        /// Defaults to the load schema, so overriding only DefaultLoadSchema changes both mapping
        /// and fetching.
        /// </summary>
        public virtual LoadSchema DefaultFetchSchema
        {
            get { return DefaultLoadSchema; }
        }

        protected virtual EntityData<TData>[] Read(Expression<Func<TEntity, bool>> expression, LoadSchema mappingSchema, LoadSchema fetchSchema)
        {
            return Read(q => q.Where(expression), mappingSchema, fetchSchema);
        }

        /// <summary>
        /// fetchSchema controls what the business layer loads, while mappingSchema controls what
        /// gets converted. ToArray forces conversion inside the using block, before the unit of
        /// work is disposed.
        /// </summary>
        protected virtual EntityData<TData>[] Read(Func<IQueryable<TEntity>, IEnumerable<TEntity>> query, LoadSchema mappingSchema, LoadSchema fetchSchema)
        {
            using (var uow = CreateUnitOfWork())
            {
                var options = new LoadOptions
                              {
                                  Criteria = query,
                                  Schema = fetchSchema
                              };

                var entities = Business.Read(options);

                return entities
                    .Select(x => EntityDataConverter.ToData<TEntity, TData>(x, mappingSchema))
                    .ToArray();
            }
        }

        protected virtual EntityData<TData> Find(Guid id)
        {
            // SingleOrDefault yields null when no entity has the id and throws if more than one
            // does.
            return Read(q => q.Where(e => e.Id == id), DefaultLoadSchema, DefaultFetchSchema).SingleOrDefault();
        }

        protected virtual EntityData<TData>[] GetAll()
        {
            return Read(e => e, DefaultLoadSchema, DefaultFetchSchema);
        }

        protected virtual PaginatedResponseData<TData> Get(PaginatedRequestData options)
        {
            // Without a page size, the whole set is loaded and converted only to count it. For
            // example, 42 entities give Count = 42, and no items are set on the response.
            if (options.PageSize == null)
            {
                var all = GetAll();
                return new PaginatedResponseData<TData> {Count = all.Length};
            }

            using (var uow = CreateUnitOfWork())
            {
                // A missing Page becomes 0; PageSize is known to be non-null at this point.
                var paginationOptions = new PaginationOptions
                {
                    Page = options.Page.GetValueOrDefault(),
                    PageSize = options.PageSize.GetValueOrDefault()
                };
                var result = Business.Read(paginationOptions);
                return ToPaginatedData(result, DefaultLoadSchema);
            }
        }

        private PaginatedResponseData<TData> ToPaginatedData(PaginatedResult<TEntity> result, LoadSchema schema)
        {
            return new PaginatedResponseData<TData>
            {
                Count = result.TotalCount,
            };
        }

        /// <summary>
        /// The order matters: the converter and business object must be resolved from the new
        /// unit's locator before Read or Get uses them.
        /// </summary>
        protected virtual IUnitOfWork CreateUnitOfWork()
        {
            var uow = UnitOfWorkFactory.Create(WorkMode.Local);
            InitEntityDataConverter(uow);
            InitBusiness(uow);
            return uow;
        }

        private void InitEntityDataConverter(IUnitOfWork uow)
        {
            EntityDataConverter = uow.ServiceLocator.GetInstance<IEntityDataConverter>();
        }

        private void InitBusiness(IUnitOfWork uow)
        {
            Business = uow.ServiceLocator.GetInstance<TBusiness>();
        }

        /// <summary>
        /// A helper for derived services to convert related entities with the same converter. A
        /// unit of work must already have been created so that EntityDataConverter is set.
        /// </summary>
        protected virtual EntityData<TRelatedData> ToData<TRelatedEntity, TRelatedData>(TRelatedEntity entity, LoadSchema schema)
            where TRelatedEntity : Entity
        {
            return EntityDataConverter.ToData<TRelatedEntity, TRelatedData>(entity, schema);
        }

        protected virtual EntityData<TRelatedData>[] ToData<TRelatedEntity, TRelatedData>(IEnumerable<TRelatedEntity> entities, LoadSchema schema)
            where TRelatedEntity : Entity
        {
            return entities
                .Select(x => EntityDataConverter.ToData<TRelatedEntity, TRelatedData>(x, schema))
                .ToArray();
        }
    }
}
