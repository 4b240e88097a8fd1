/*
 * Edits one entity through a unit of work and moves it to and from a service as data objects. The
 * unit of work is created on first use, and its change tracker is published to the context. Load
 * asks the query service for the entity with the current Id. Save sends the current Data to the
 * service. Both commands end by assigning the returned data back through the Data setter, which
 * rebuilds Entity and clears the dirty flag. Cancel and a nested Save publish to the navigation
 * context, and IsNew and IsExisting derive from the entity's own Id.
 */
using System;
using System.Windows.Input;

using Unity;

using velneNex.Umbrella.Client.Commands;
using velneNex.Umbrella.Client.Data.Mapping;
using velneNex.Umbrella.Dependencies;
using velneNex.Umbrella.Presentation.Resources;

namespace velneNex.Umbrella.Presentation
{
    public partial class ManageEntityViewModel<TViewModel, TEntity, TService, TQueryService, TData> : ViewModel<TViewModel>, IManageEntityViewModel, IHeaderViewModel
        where TEntity : Entities.Entity
        where TService : Services.Contract.IEntityService<TData>
        where TQueryService : Services.Contract.IEntityQueryService<TData>
        where TViewModel : IViewModel
    {
        /// <summary>
        /// An Id set explicitly is kept here and takes precedence over the entity's Id in the Id
        /// getter.
        /// </summary>
        private Guid? id;
        private IUnitOfWork unitOfWork;

        [Dependency]
        public IResourceRegistry ResourceRegistry { get; set; }

        [Dependency]
        public IUnitOfWorkFactory UnitOfWorkFactory { get; set; }

        /// <summary>
        /// This runs after injection, so ResourceRegistry and UnitOfWorkFactory are already set.
        /// IsNew and the model are registered as dependencies for TViewModel.
        /// </summary>
        protected override void OnInjected()
        {
            base.OnInjected();

            Dependencies.Register<TViewModel>(() => IsNew, () => Model);
        }

        #region " Meta Information "

        public virtual string Title
        {
            get { return null; }
        }

        public System.Windows.Media.Imaging.BitmapImage Icon
        {
            get
            {
                // The icon is looked up by entity type, so every view model for the same entity
                // type shows the same image.
                return ResourceRegistry.FindImage(typeof(TEntity));
            }
        }

        #endregion

        public IUnitOfWork UnitOfWork
        {
            get
            {
                // The unit of work comes from the factory, and its change tracker is published to
                // the context before the unit of work is returned.
                return Lazy.Get(ref unitOfWork, () =>
                {
                    IUnitOfWork uow = UnitOfWorkFactory.Create();

                    Context.Publish(uow.ChangeTracker);

                    return uow;
                });
            }
        }

        public Client.IChangeTracker ChangeTracker
        {
            get { return UnitOfWork.ChangeTracker; }
        }

        Entities.Entity IManageEntityViewModel.Entity
        {
            get { return Entity; }
            // A value that is not a TEntity makes the cast throw an InvalidCastException.
            set { Entity = (TEntity)value; }
        }

        public TEntity Entity
        {
            get
            {
                if (Model != null)
                    return (TEntity)Model.Model;

                return default(TEntity);
            }
            set
            {
                // This calls base.New() rather than the override below, so assigning an entity
                // does not generate a fresh Id.
                if (Model == null)
                    base.New();

                Model.Model = value;

                // The dirty flag is reset after each assignment, so an entity that has just been
                // loaded or saved does not count as an unsaved change.
                ChangeTracker.IsDirty = false;
            }
        }

        public Guid Id
        {
            // Example: with no explicit Id and no model content the result is Guid.Empty; once New
            // has stored a Guid, that Guid is returned even while the entity's own Id is still
            // empty.
            get { return id ?? (Model.Model == null ? Guid.Empty : Entity.Id); }
            set
            {
                id = value;
                this.OnPropertyChanged(() => Id);
            }
        }

        #region " Basic Workflow Logic "

        public override void New()
        {
            base.New();

            // IsNew and IsExisting read Entity.Id, not this property, so the Guid assigned here
            // does not by itself make the view model count as existing.
            Id = Guid.NewGuid();
            ChangeTracker.IsDirty = false;
        }

        #region " Data "

        public virtual Data.Contract.EntityData<TData> Data
        {
            // The data is built from the current Entity on every read, so Save sends whatever
            // state the entity has at that moment.
            get { return UnitOfWork.ToData<TEntity, TData>(Entity); }
            set
            {
                // The cache is cleared before conversion, so each incoming data object from Load
                // or Save is converted against an empty cache.
                UnitOfWork.Cache.Clear();
                Entity = UnitOfWork.ToEntity<TEntity, TData>(value);
            }
        }

        #endregion

        #region " Save "

        public virtual IDependency<bool> CanSave
        {
            get
            {
                // The two inner dependencies name the values that EvaluateCanSave reads: the
                // change tracker's flag and the overridable IsDirty property.
                return
                    new ValueDependency<bool>(
                        EvaluateCanSave,
                        this.DependencyFactory.Create(
                            this.DependencyFactory.Create(() => this.ChangeTracker.IsDirty),
                            this.DependencyFactory.Create(() => this.IsDirty)));
            }
        }

        protected virtual bool IsDirty
        {
            get { return ChangeTracker.IsDirty; }
        }

        /// <summary>
        /// Saving is allowed while there are unsaved changes.
        /// </summary>
        protected virtual bool EvaluateCanSave()
        {
            // A subclass can override IsDirty or this method to add conditions. The
            // ChangeTracker.IsDirty dependency is still part of the chain.
            return IsDirty;
        }

        public virtual Client.Commands.IAsyncCommand Save
        {
            get
            {
                return CommandProvider.Get<Data.Contract.EntityData<TData>>(() => Save,
                                           x =>
                                               {
                                                   x.CanExecute(() => CanSave)
                                                       .Begin((asyncCallback, asyncState) =>
                                                              Service.BeginSave(Data, asyncCallback, asyncState)).End(
                                                           asyncResult => Service.EndSave(asyncResult))
                                                       .Callback(data =>
                                                                     {
                                                                         // Assigning the data returned by the service
                                                                         // replaces Entity and resets the dirty flag, which
                                                                         // disables Save again until something changes.
                                                                         Data = data;
                                                                         OnSaved();
                                                                     });
                                               }
                               );
            }
        }

        public void OnSaved()
        {
            // Only a nested view model publishes its model back through the navigation context
            // after a save.
            if (IsNested)
                NavigationContext.Publish(Model);
        }

        #endregion

        #region " Cancel "

        public virtual ICommand Cancel
        {
            // Publishing null on the navigation context is how cancelling is signalled, and no
            // save is attempted.
            get { return CommandProvider.Get(() => Cancel, x => x.Execute(() => NavigationContext.Publish(null))); }
        }

        #endregion

        #region " Load "

        public virtual Client.Commands.IAsyncCommand Load
        {
            get
            {
                // Find uses the Id property, so an explicit Id set before Load selects which
                // entity is fetched.
                return CommandProvider.Get<Data.Contract.EntityData<TData>>(() => Load,
                                           x => x.Begin((asyncCallback, asyncState) => QueryService.BeginFind(Id, asyncCallback, asyncState)).End(
                                               ar => QueryService.EndFind(ar))
                                                     .Callback(data => Data = data)
                               );
            }
        }

        #endregion

        #endregion

        #region " Service Locator/Depenedency Injection "

        [Dependency]
        public override global::CommonServiceLocator.IServiceLocator ServiceLocator
        {
            // Reading the service locator goes through UnitOfWork, so the first read also creates
            // the unit of work. The setter stores the injected value in the base class.
            get { return UnitOfWork.ServiceLocator; }
            set { base.ServiceLocator = value; }
        }

        public TService Service
        {
            // Service and QueryService are both requested through GetService, keyed by their own
            // property expressions.
            get { return GetService(() => Service); }
        }

        public TQueryService QueryService
        {
            get { return GetService(() => QueryService); }
        }

        #endregion


        #region IManageEntityViewModel Members

        public IDependency<bool> IsNew
        {
            // The entity counts as new when it is missing or its Id is Guid.Empty. The inner
            // dependency on Model.Model ties the value to model changes.
            get { return GetValue(() => IsNew, () => this.DependencyFactory.Create(() => (Entity == null || Entity.Id == Guid.Empty), this.DependencyFactory.Create(() => Model.Model))); }
        }

        public IDependency<bool> IsExisting
        {
            // This is the exact opposite of IsNew and is keyed to the same Model.Model dependency.
            get { return GetValue(() => IsExisting, () => this.DependencyFactory.Create(() => (Entity != null && Entity.Id != Guid.Empty),
                                                                              this.DependencyFactory.Create(() => Model.Model))); }
        }

        #endregion
    }
}
