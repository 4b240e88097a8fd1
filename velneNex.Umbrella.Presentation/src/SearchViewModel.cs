/*
 * Runs an entity search and presents its results as a collection of view models. The abstract base
 * keeps an ObservableCollection of entities behind a CollectionViewModel that maps each entity to
 * a view model. Load clears the unit of work cache, replaces the entities with ones converted from
 * the returned data, and invalidates the dependency the collection's source is tied to. The
 * derived classes build Command from a query service's BeginSearch/EndSearch pair, passing the
 * criteria after PrepareCriteria has filled them. The paginated variant also writes page and page
 * size into the criteria, records the total count and pages with NextPage and PreviousPage.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Unity;
using Unity.Injection;
using velneNex.Umbrella.Client;
using velneNex.Umbrella.Client.Commands;
using velneNex.Umbrella.Client.Data.Mapping;
using velneNex.Umbrella.Data.Contract;
using velneNex.Umbrella.Dependencies;
using velneNex.Umbrella.Entities;
using velneNex.Umbrella.Extensions;
using velneNex.Umbrella.Services.Contract;

namespace velneNex.Umbrella.Presentation
{
    /// <summary>
    /// Holds the criteria, the result entities and their view collection, with Command left
    /// abstract. Both subclasses below route the data that Command returns into Load. TCriteriaData
    /// needs a parameterless constructor because the constructor and ClearCriteria create fresh
    /// criteria.
    /// </summary>
    public abstract class SearchViewModel<TViewModel, TModel, TCriteriaData, TData> : ViewModel, ICollectionViewModelProvider
        where TViewModel : IViewModel<TModel> where TModel : Entity where TCriteriaData : new()
    {
        /// <summary>
        /// Unity fills this property when it builds the instance. UnitOfWork reads it on first
        /// access, so it must be set before then.
        /// </summary>
        [Dependency]
        public IUnitOfWorkFactory UnitOfWorkFactory { get; set; }

        /// <summary>
        /// Backing field that Lazy.Get receives by ref.
        /// </summary>
        private IUnitOfWork unitOfWork;

        /// <summary>
        /// Created from UnitOfWorkFactory on first use; the entities of every search are converted
        /// in it.
        /// </summary>
        public IUnitOfWork UnitOfWork
        {
            get { return Lazy.Get(ref unitOfWork, () => UnitOfWorkFactory.Create()); }
        }
        /// <summary>
        /// Readonly, so the collection Items reads through its value dependency is always this
        /// instance. Load swaps the contents with ReplaceWith instead of assigning a new
        /// collection.
        /// </summary>
        private readonly ObservableCollection<TModel> results = new ObservableCollection<TModel>();
        /// <summary>
        /// Paired with the results provider in the ValueDependency behind Items; Load invalidates
        /// it after replacing the entities.
        /// </summary>
        private readonly Dependency resultsDependency = new Dependency();

        /// <summary>
        /// Set only by the constructors. With the parameterless constructor, From is vm =&gt;
        /// vm.Model and To is Create.
        /// </summary>
        public Func<TViewModel, TModel> From { get; private set; }
        public Func<TModel, TViewModel> To { get; private set; }

        private TCriteriaData criteria;

        public virtual TCriteriaData Criteria
        {
            get { return criteria; }
            set { SetValue(() => Criteria, ref criteria, value); }
        }

        public ICommand ClearCriteria
        {
            get
            {
                // Assigns a new TCriteriaData through the Criteria setter, so every value held by
                // the previous criteria object is dropped rather than reset field by field.
                return CommandProvider.Get(() => ClearCriteria, x => x.Execute(() => Criteria = new TCriteriaData()));
            }
        }

        public ICommand LoadCurrent
        {
            get
            {
                return CommandProvider.Get(() => LoadCurrent,
                                           x =>
                                           x.Execute(() =>
                                                         {
                                                             // Navigates only when the current item implements
                                                             // INavigationViewModel. When nothing is current, or
                                                             // the item is of another type, the as cast yields
                                                             // null and the command does nothing.
                                                             var navigator = Items.Current as INavigationViewModel;

                                                             if (navigator != null)
                                                             {
                                                                 navigator.Navigate.Execute();
                                                             }
                                                         }));
            }
        }

        /// <summary>
        /// Each subclass builds this with CommandProvider from a Begin/End pair and a callback that
        /// receives the results.
        /// </summary>
        public abstract IAsyncCommand Command { get; }

        /// <summary>
        /// Explicit implementation returning the typed Items, so code holding only
        /// ICollectionViewModelProvider reaches the same collection.
        /// </summary>
        ICollectionViewModel ICollectionViewModelProvider.Items
        {
            get { return Items; }
        }


        /// <summary>
        /// Built in the constructor over results, with To and From as its conversions.
        /// </summary>
        public CollectionViewModel<TModel, TViewModel> Items { get; set; }

        public IEnumerable<TViewModel> Results
        {
            // Forwards to Items.FilteredItems on every read instead of caching a list.
            get { return Items.FilteredItems; }
        }

        /// <summary>
        /// Passes null for to, so To becomes Create, and uses each view model's Model as its
        /// entity.
        /// </summary>
        public SearchViewModel() : this(null, vm => vm.Model)
        {

        }

        public SearchViewModel(Func<TModel, TViewModel> to, Func<TViewModel, TModel> from)
        {
            From = from;
            // A null to falls back to Create, which resolves TViewModel from the service locator
            // and assigns the entity as its Model.
            To = to ?? Create;

            // Calls the virtual Criteria setter during construction, so an override of Criteria
            // runs before any derived constructor body has executed.
            Criteria = new TCriteriaData();

            var to1 = To;
            // Items reads results through a ValueDependency tied to resultsDependency.
            // Invalidating that dependency, as Load does, is the signal that the source has new
            // contents.
            Items = new CollectionViewModel<TModel, TViewModel>(new ValueDependency<ICollection<TModel>>(() => results, resultsDependency), null, to1, from);
            Items.AttachTo(this);
        }

        /// <summary>
        /// Clears the unit of work cache before converting, then replaces the contents of results,
        /// and only after that invalidates resultsDependency. An empty array empties results. A
        /// null array makes Select throw after the cache has already been cleared, leaving results
        /// unchanged.
        /// </summary>
        protected virtual void Load(EntityData<TData>[] data)
        {
            UnitOfWork.Cache.Clear();
            results.ReplaceWith(ConvertDataToEntity(data));
            resultsDependency.Invalidate();
        }

        /// <summary>
        /// The Select is deferred: each record is converted in UnitOfWork only when the returned
        /// sequence is enumerated.
        /// </summary>
        protected virtual IEnumerable<TModel> ConvertDataToEntity(EntityData<TData>[] data)
        {
            return data.Select(r => UnitOfWork.ToEntity<TModel, TData>(r));
        }

        /// <summary>
        /// Resolves a TViewModel from ServiceLocator and sets its Model; this is the default To
        /// conversion.
        /// </summary>
        protected virtual TViewModel Create(TModel model)
        {
            var viewModel = ServiceLocator.GetInstance<TViewModel>();
            viewModel.Model = model;
            return viewModel;
        }
    }

    /// <summary>
    /// Non-paginated search. Command calls the TQueryService's BeginSearch with the prepared
    /// criteria and passes the EndSearch array directly to Load.
    /// </summary>
    public class SearchViewModel<TViewModel, TQueryService, TModel, TCriteriaData, TData> :
        SearchViewModel<TViewModel, TModel, TCriteriaData, TData>
        where TQueryService : IEntityQueryService<TCriteriaData, TData>
        where TViewModel : IViewModel<TModel> where TModel : Entity where TCriteriaData : new()
    {
        /// <summary>
        /// Unity's InjectionConstructor attribute makes container-built instances use this
        /// constructor, so To falls back to Create and From takes vm.Model.
        /// </summary>
        [InjectionConstructor]
        public SearchViewModel()
        {
        }

        public SearchViewModel(Func<TModel, TViewModel> to, Func<TViewModel, TModel> from)
            : base(to, from)
        {

        }

        /// <summary>
        /// Obtained through GetService rather than through a Dependency-injected property.
        /// </summary>
        public TQueryService QueryService
        {
            get { return GetService(() => QueryService); }
        }

        public override IAsyncCommand Command
        {
            get
            {
                // The criteria are read inside the Begin delegate, so PrepareCriteria runs every
                // time a search starts, not once when the command is built.
                return CommandProvider.Get<EntityData<TData>[]>(() => Command, x => x.Begin((asyncCallback, asyncState) => QueryService.BeginSearch(GetCriteria(), asyncCallback, asyncState))
                                                                .End(asyncResult => QueryService.EndSearch(asyncResult))
                                                                .Callback(Load));
            }
        }

        /// <summary>
        /// Returns the view model's own Criteria object after PrepareCriteria, so changes made
        /// there remain on Criteria.
        /// </summary>
        protected TCriteriaData GetCriteria()
        {
            PrepareCriteria();

            return Criteria;
        }

        /// <summary>
        /// Empty hook that subclasses can override to adjust Criteria just before each search.
        /// </summary>
        protected virtual void PrepareCriteria()
        {

        }
    }

    /// <summary>
    /// Paged search. TCriteriaData must be a PaginatedRequestData so Page and PageSize can be
    /// written. Each response's Items are loaded and its Count becomes TotalItemsCount. It derives
    /// from the abstract base directly, so it declares its own QueryService, GetCriteria and
    /// PrepareCriteria.
    /// </summary>
    public abstract class SearchPaginatedViewModel<TViewModel, TQueryService, TModel, TCriteriaData, TData> : SearchViewModel<TViewModel, TModel, TCriteriaData, TData>
        where TQueryService : IEntityPaginationQueryService<TCriteriaData, TData>
        where TViewModel : IViewModel<TModel> where TModel : Entity where TCriteriaData : PaginatedRequestData, new()
    {
        /// <summary>
        /// One-based page number that starts at 1. NextPage and PreviousPage change this field
        /// directly, bypassing SetValue.
        /// </summary>
        private int currentPage;

        public int CurrentPage
        {
            // Reads 0 whenever TotalItemsCount is 0, whatever the field holds. For example, a
            // field value of 3 reads as 0 with no results and as 3 with 25 results.
            get { return TotalItemsCount == 0 ? 0 : currentPage; }
            set { SetValue(() => CurrentPage, ref currentPage, value); }
        }

        /// <summary>
        /// Defaults to 10 in both constructors; NumberOfPages divides by it.
        /// </summary>
        private int pageSize;

        public int PageSize
        {
            get { return pageSize; }
            set { SetValue(() => PageSize, ref pageSize, value); }
        }

        /// <summary>
        /// Set from the response Count in OnResult.
        /// </summary>
        private int totalItemsCount;

        public int TotalItemsCount
        {
            get { return totalItemsCount; }
            set { SetValue(() => TotalItemsCount, ref totalItemsCount, value); }
        }

        public int NumberOfPages
        {
            // Rounds up: 25 items at 10 per page is 2.5, giving 3 pages, and 0 items gives 0
            // pages.
            get { return (int)Math.Ceiling((double)TotalItemsCount / PageSize); }
        }

        /// <summary>
        /// Same GetService lookup as the non-paginated class, typed to the pagination query
        /// service.
        /// </summary>
        public TQueryService QueryService
        {
            get { return GetService(() => QueryService); }
        }

        public override IAsyncCommand Command
        {
            get
            {
                // Results go to OnResult rather than straight to Load, so the total count is
                // recorded along with the page of items.
                return CommandProvider.Get<PaginatedResponseData<EntityData<TData>>>(() => Command, x => x.Begin((asyncCallback, asyncState) => QueryService.BeginSearch(GetCriteria(), asyncCallback, asyncState))
                                                               .End(asyncResult => QueryService.EndSearch(asyncResult))
                                                               .Callback(OnResult));
            }
        }

        public SearchPaginatedViewModel()
        {
            // Both defaults are written to the fields, bypassing SetValue during construction.
            currentPage = 1;
            pageSize = 10;

            // Registers NumberOfPages and CurrentPage against TotalItemsCount, whose value both
            // getters read.
            Dependencies.Register(() => NumberOfPages, () => TotalItemsCount);
            Dependencies.Register(() => CurrentPage, () => TotalItemsCount);
        }

        /// <summary>
        /// This overload sets the same paging defaults and dependency registration as the
        /// parameterless constructor.
        /// </summary>
        public SearchPaginatedViewModel(Func<TModel, TViewModel> to, Func<TViewModel, TModel> from) : base(to, from)
        {
            currentPage = 1;
            pageSize = 10;

            Dependencies.Register(() => NumberOfPages, () => TotalItemsCount);
            Dependencies.Register(() => CurrentPage, () => TotalItemsCount);
        }

        public ICommand NextPage
        {
            get
            {
                // cmdDependency wraps Command as a dependency. NextPage can execute only when a
                // later page exists and that dependency's value is true, and its CanExecute
                // dependency is built from TotalItemsCount and cmdDependency. On page 2 of 3 the
                // command is enabled; on page 3 it is not.
                var cmdDependency = Command.AsDependency();
                return CommandProvider.Get(() => NextPage, x => x.CanExecute(() =>
                                                                                 new ValueDependency<bool>(() =>
                                                                                                               (CurrentPage < NumberOfPages && cmdDependency.Value), DependencyFactory.Create(() => TotalItemsCount, cmdDependency)))
                                                                 .Execute(() => 
                                                                             {
                                                                                 // Advances the field even when Command cannot
                                                                                 // execute, in which case no search starts. The next
                                                                                 // PrepareCriteria copies the new value into
                                                                                 // Criteria.Page.
                                                                                 currentPage++;
                                                                                 if (Command.CanExecute(null))
                                                                                     Command.Execute();
                                                                             }));
            }
        }

        public ICommand PreviousPage
        {
            get
            {
                var cmdDependency = Command.AsDependency();
                // Mirrors NextPage, except that CanExecute requires CurrentPage to be above 1.
                return CommandProvider.Get(() => PreviousPage, x => x.CanExecute(() =>
                                                                                     new ValueDependency
                                                                                         <bool>(() =>
                                                                                                (CurrentPage > 1 && cmdDependency.Value), DependencyFactory.Create(() => TotalItemsCount, cmdDependency)))
                                                .Execute(() => 
                                                            {
                                                                // Decrements the field directly, bypassing SetValue,
                                                                // and then searches only if Command can execute.
                                                                currentPage--;
                                                                if (Command.CanExecute(null))
                                                                    Command.Execute();
                                                            }));
            }
        }

        /// <summary>
        /// Needed here because this class derives from the abstract base, not the non-paginated
        /// class; it runs this class's PrepareCriteria before returning Criteria.
        /// </summary>
        protected TCriteriaData GetCriteria()
        {
            PrepareCriteria();

            return Criteria;
        }

        /// <summary>
        /// Loads the page's items first, then stores the total. A Count of 0 also sets CurrentPage
        /// to 1 through SetValue, while the CurrentPage getter still reports 0 because the total is
        /// 0.
        /// </summary>
        private void OnResult(PaginatedResponseData<EntityData<TData>> data)
        {
            Load(data.Items);
            TotalItemsCount = data.Count;

            if (TotalItemsCount == 0)
                CurrentPage = 1;

            OnPropertyChanged(() => TotalItemsCount); // Trigger an update of dependencies
        }

        /// <summary>
        /// Uses the currentPage field rather than the CurrentPage getter, so a zero total never
        /// sends page 0 in the criteria.
        /// </summary>
        protected virtual void PrepareCriteria()
        {
            Criteria.Page = currentPage;
            Criteria.PageSize = PageSize;
        }
    }
}
