/*
 * Serves entity saves as service operations. BeginSave hands Save to the injected ActionService,
 * and EndSave collects the result. Save picks Create, Delete or Update from the data's status.
 * Each of these opens its own unit of work from UnitOfWorkFactory and resolves the business object
 * and data converter from that unit's service locator. Business exceptions leave Save as
 * FaultException<ErrorData[]>. Injection must finish before use, because OnInjected is what hands
 * the caller's Windows identity to ActionService.
 */
using System;
using System.Security.Principal;
using System.ServiceModel;
using Unity;
using velneNex.Umbrella.Async;
using velneNex.Umbrella.Business;
using velneNex.Umbrella.Business.Exceptions;
using velneNex.Umbrella.Data.Contract;
using velneNex.Umbrella.Data.Contract.Errors;
using velneNex.Umbrella.Data.Mapping;
using velneNex.Umbrella.DAL;
using velneNex.Umbrella.Entities;
using velneNex.Umbrella.Loading;
using velneNex.Umbrella.Services.Contract;

namespace velneNex.Umbrella.Services
{
    public class EntityService<TBusiness, TEntity, TData> : Injectable, IEntityService<TData>
        where TBusiness : IBusiness<TEntity>
        where TEntity : Entity, new()
    {
        /// <summary>
        /// Static and shared by every instance: each constructor increments it, so instNum numbers
        /// instances 1, 2, 3 in creation order, while instId is a random Guid per instance.
        /// </summary>
        private static int instCount;
        private readonly int instNum;
        private readonly Guid instId;

        protected WindowsIdentity ServiceIdentity
        {
            get
            {
                // Outside a secured service call there is no ServiceSecurityContext, so the
                // identity comes from WindowsIdentity.GetCurrent instead of the caller.
                if( ServiceSecurityContext.Current == null )
                {
                    return WindowsIdentity.GetCurrent(false);
                }
                return ServiceSecurityContext.Current.WindowsIdentity;
            }
        }

        public EntityService()
        {
            instNum = ++instCount;
            instId = Guid.NewGuid();
        }

        /// <summary>
        /// Save runs through ActionService; the same IAsyncResult must be passed to EndSave to get
        /// the saved data back.
        /// </summary>
        public virtual IAsyncResult BeginSave(EntityData<TData> data, AsyncCallback callback, object asyncState)
        {
            return ActionService.Begin(callback, asyncState, () => Save(data));
        }

    	public virtual EntityData<TData> EndSave(IAsyncResult result)
    	{
            return ActionService.End<EntityData<TData>>(result);
    	}

        /// <summary>
        /// Both dependencies are set by Unity property injection after construction, so they are
        /// still null inside the constructor.
        /// </summary>
        [Dependency]
        public IActionService ActionService { get; set; }

        [Dependency]
        public IUnitOfWorkFactory UnitOfWorkFactory { get; set; }

        // this is the right place to set initial Identity.
        protected override void OnInjected()
        {
            base.OnInjected();
            // The identity is read when injection completes, so ActionService gets whichever
            // caller or process identity is current when the instance is built.
            ActionService.Identity = ServiceIdentity;
        }
        
        

        public virtual LoadSchema DefaultLoadSchema
        {
			get { return LoadSchema.Default; }
        }

        /// <summary>
        /// Defaults to the load schema; overriding it changes only how the stored entity is read
        /// before an update.
        /// </summary>
        public virtual LoadSchema DefaultFetchSchema
        {
            get { return DefaultLoadSchema; }
        }

        protected virtual EntityData<TData> Save(
            EntityData<TData> data,
            Action<TEntity> afterSave = null)
        {
            EntityData<TData> updatedData = null;
            try
            {
                // Created goes to Create, Deleted to Delete, and any other status to Update;
                // Delete returns nothing, so a deletion makes Save return null.
                if( data.Status == DataStatus.Created )
                {
                    updatedData = Create(data, DefaultLoadSchema, afterSave);
                }
                else if( data.Status == DataStatus.Deleted )
                {
                    Delete(data.Key, afterSave);
                }
                else
                {
                    updatedData = Update(data, DefaultLoadSchema, DefaultFetchSchema, afterSave);
                }
            }
            catch( BusinessException ex )
            {
                ErrorData[] errors = ex.ToData();
                throw new FaultException<ErrorData[]>(errors, "ERROR");
            }
            catch( CompositeBusinessException ex )
            {
                ErrorData[] errors = ex.ToData();
                throw new FaultException<ErrorData[]>(errors, "ERROR");
            }
            return updatedData;
        }

        /// <summary>
        /// Reads the entity by key id and deletes it in one unit; afterSave receives the deleted
        /// entity, and if it throws, IsCompleted is never set.
        /// </summary>
        protected virtual void Delete(EntityKeyData key, Action<TEntity> afterSave = null)
        {
            using( IUnitOfWork uow = CreateUnitOfWork() )
            {
                TBusiness bus = CreateBusiness(uow);
                var entity = bus.Read( key.Id );
                bus.Delete(entity);
                if( afterSave != null )
                {
                    afterSave(entity);
                }
                // Reached only when every earlier step, including afterSave, returned without
                // throwing, so the unit is disposed with the flag set only on success.
                uow.IsCompleted = true;
            }
        }

        protected virtual EntityData<TData> Create(
            EntityData<TData> data,
            LoadSchema schema,
            Action<TEntity> afterSave = null)
        {
            EntityData<TData> updatedData = null;
            using( IUnitOfWork uow = CreateUnitOfWork() )
            {
                TBusiness bus = CreateBusiness(uow);
                IEntityDataConverter dataConverter = CreateEntityDataConverter(uow);
                var entity = dataConverter.ToEntity<TEntity, TData>(data);
                bus.Create(entity);
                // Flushing before ToData means the returned data is built from the entity after
                // its changes were flushed.
                uow.Flush();
                updatedData = dataConverter.ToData<TEntity, TData>(entity, schema);
                if( afterSave != null )
                {
                    afterSave(entity);
                }
                uow.IsCompleted = true;
            }
            return updatedData;
        }

        /// <summary>
        /// Uses the same schema both to read the stored entity and to shape the returned data.
        /// </summary>
        protected virtual EntityData<TData> Update(
            EntityData<TData> data,
            LoadSchema loadSchema,
            Action<TEntity> afterSave = null) 
        {
            return Update(data, loadSchema, loadSchema, afterSave);
        }

        protected virtual EntityData<TData> Update(
            EntityData<TData> data,
            LoadSchema loadSchema,
            LoadSchema fetchSchema,
            Action<TEntity> afterSave = null) 
        {
            using( IUnitOfWork uow = CreateUnitOfWork(WorkMode.AutoFlush) )
            {
                TBusiness bus = CreateBusiness(uow);
                // The stored version is read straight from the database with fetchSchema in an
                // AutoFlush unit, which stays open while the inner Update runs in a second,
                // read-write unit.
                var previousEntity = bus.Read( data.Key.Id, fetchSchema, LoadStrategy.DatabaseOnly );
                return Update(data, previousEntity, loadSchema, afterSave);
            }
        }

        protected EntityData<TData> Update(EntityData<TData> data, TEntity previousEntity, LoadSchema schema,
                                           Action<TEntity> afterSave = null)
        {
            EntityData<TData> updatedData = null;
            using( IUnitOfWork uow = CreateUnitOfWork() )
            {
                
                TBusiness bus = CreateBusiness(uow);
                IEntityDataConverter dataConverter = CreateEntityDataConverter(uow);
                var entity = dataConverter.ToEntity<TEntity, TData>(data);
                // The entity built from the incoming data is paired with the stored version, and
                // the business layer's return value replaces it, so the result reflects what
                // Update produced.
                entity = bus.Update(entity, previousEntity);
                uow.Flush();
                updatedData = dataConverter.ToData<TEntity, TData>(entity, schema);
                if( afterSave != null )
                {
                    afterSave(entity);
                }
                uow.IsCompleted = true;
            }
            return updatedData;
        }

        protected virtual IUnitOfWork CreateUnitOfWork()
        {
            // Without an explicit mode, units of work can write.
            return CreateUnitOfWork(WorkMode.ReadWrite);
        }

        protected virtual IUnitOfWork CreateUnitOfWork( WorkMode mode )
        {
            return UnitOfWorkFactory.Create(mode);
        }

        private IEntityDataConverter CreateEntityDataConverter( IUnitOfWork uow )
        {
            // The cast requires the unit of work to implement IServiceLocatorProvider; resolving
            // from it ties the converter and business object to that unit.
            return ((IServiceLocatorProvider)uow).ServiceLocator.GetInstance<IEntityDataConverter>();
        }

        private TBusiness CreateBusiness( IUnitOfWork uow )
        {
            return ((IServiceLocatorProvider)uow).ServiceLocator.GetInstance<TBusiness>();
        }
    }
}
