/*
 * Creates and caches async-value view models for one owner view model, keyed by name. FindOrCreate
 * seeds a Builder with the static defaults and DefaultSchedulers, adds a loading gate and the
 * provider's Gate, and lets the caller's callback configure it. It then calls ToSource and
 * publishes the result on RegisteredViewModels. The loading mode picks the gate: one shared by all
 * models and driven by the view's Loaded and Unloaded events, a private gate opened when the owner
 * starts the model in sequence, or none. Dispose disposes every cached model.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Windows;
using velneNex.Umbrella.Concurrency;
using velneNex.Umbrella.Extensions;
using velneNex.Umbrella.Web.Query.Cache;

namespace velneNex.Umbrella.Presentation.Light.Extensions
{
	public class AsyncValueViewModelProvider : IViewModelExtension
	{
	    /// <summary>
	    /// Completed through the owner's Subscriptions, so subscribers get OnCompleted when those
	    /// are disposed.
	    /// </summary>
	    private Subject<IAsyncValueViewModel> _registeredViewModels = new Subject<IAsyncValueViewModel>();

        /// <summary>
        /// Created on first need in ViewLoaded mode and reused for every later model, so one Loaded
        /// or Unloaded event opens or closes all of them.
        /// </summary>
        private BasicInitializationGate _commonGate;

        public AsyncValueViewModelProvider(ViewModelBase owner)
        {
            Owner = owner;
            owner.Subscriptions.Add(Actions.ToDisposable(() => _registeredViewModels.OnCompleted()));
        }

        readonly Dictionary<string, IAsyncValueViewModel> _cache = new Dictionary<string, IAsyncValueViewModel>();

        public ISchedulers DefaultSchedulers { get; set; }
        public static TimeSpan? DefaultAutoFetch { get; set; }
        public static TimeSpan? DefaultAutoRefresh { get; set; }
        public static TimeSpan? DefaultCacheOnlyMaxAge { get; set; }
		public static bool DefaultStartFromCache { get; set; }

		public ViewModelBase Owner { get; private set; }
        public IInitializationGate Gate { get; set; }

        public IObservable<IAsyncValueViewModel> RegisteredViewModels { get { return _registeredViewModels; } }

        /// <summary>
        /// These defaults are static, so a change affects every provider. It only reaches builders
        /// created after the change, since FindOrCreate copies the values into each new Builder.
        /// </summary>
        static AsyncValueViewModelProvider()
        {
            DefaultStartFromCache = true;
            DefaultAutoFetch = TimeSpan.FromMilliseconds(175);
            DefaultAutoRefresh = TimeSpan.FromSeconds(1);
            DefaultCacheOnlyMaxAge = TimeSpan.FromDays(7);
        }

        public IAsyncValueViewModel<T> Get<T>(string selector, Func<IAsyncValueViewModelBuilder<T, T>, IAsyncValueViewModelBuilder<T, T>> vmFactory) where T : class
        {
            var name = selector;
            // vmFactory runs inside the creation callback. After it returns, ToResult is forced to
            // identity and Name to the selector, overriding any Select call or name set in the
            // callback.
            return FindOrCreate<T, T>(name, initial =>
            {
                var configured = vmFactory(initial);
                configured.ToResult = x => x;
                configured.Name = name;
                return configured;
            });
        }

        public IAsyncValueViewModel<TResult> Get<TSource, TResult>(string selector, Func<IAsyncValueViewModelBuilder<TSource, TResult>, IAsyncValueViewModelBuilder<TSource, TResult>> vmFactory)
            where TSource : class
        {
            return FindOrCreate(selector, vmFactory);
        }

		public IAsyncValueViewModel<TResult> GetDecorator<TSource, TResult>(string selector, 
			IAsyncValueViewModel<TSource> source, 
			Func<TSource, TResult> toResult,
			Func<TResult, bool> emptyPredicate = null)
		{
			// Unlike the builder overloads, these factories bypass gates, defaults and
			// RegisteredViewModels. The created object is only cached under the selector.
			return FindOrCreate(selector, () => new AsyncValueViewModelAdapter<TSource, TResult>(selector, source, toResult, emptyPredicate));
		}

	    public IAsyncValueViewModel<TResult> GetSourceDecorator<TSource1, TSource2, TResult>(string selector, 
			IAsyncValueViewModel<TSource1> avvm,
			Func<IAsyncValue<TSource2>> source, 
			Func<TSource1, TSource2, TResult> toResult,
			Func<TResult, bool> emptyPredicate = null)
		{
			return FindOrCreate(selector, () => new AsyncValueViewModelSourceDecorator<TSource1, TSource2, TResult>(
					selector,
					avvm,
					source, toResult, emptyPredicate));
		}

	    public IAsyncValueViewModel<TResult> GetSourceDecorator<TSource, TResult>(string selector, 
			IAsyncValueViewModel<TSource> avvm,
			Func<IAsyncValueViewModel<TSource>, IAsyncValueViewModel<TResult>> builder)
	    {
	        var name = selector;
	        return FindOrCreate(name, () => builder(avvm));
	    }

		private IAsyncValueViewModel<TResult> FindOrCreate<TSource, TResult>(string name, Func<IAsyncValueViewModelBuilder<TSource, TResult>, IAsyncValueViewModelBuilder<TSource, TResult>> vmFactory) where TSource : class
        {
            return FindOrCreate(name, () =>
            {
                IAsyncValueViewModelBuilder<TSource, TResult> builder = new Builder<TSource, TResult>
                {
                    Schedulers = DefaultSchedulers,
                    AutoFetchDelay = AsyncValueViewModelProvider.DefaultAutoFetch,
                    AutoRefreshDelay = AsyncValueViewModelProvider.DefaultAutoRefresh,
					StartFromCache = AsyncValueViewModelProvider.DefaultStartFromCache,
					CacheOnlyMaxAge = AsyncValueViewModelProvider.DefaultCacheOnlyMaxAge,
                    Owner = Owner,
                    Name = name,
                };

                // Gate order: the loading gate comes first, then the provider-wide Gate, then
                // whatever the callback adds or clears.
                var loadingGate = CreateInitialLoadingGate();
				if (loadingGate != null)
				{
                    builder.InitGates.Add(loadingGate);
				}
                if (Gate != null)
                {
                    builder.InitGates.Add(Gate);
                }

                builder = vmFactory(builder);

                var toSource = builder.ToSource();
	            
                //
                // set up sequential loading
                //
	            var processSerially = GetComputedLoadingModel() == AsyncValueViewModelLoadingMode.Sequential;
                // In Sequential mode, CreateInitialLoadingGate returns a fresh private gate, and
                // DoOnSubscribe opens it only when the owner subscribes to this model's state. The
                // model counts as finished once its state reaches Empty, ValuePresent or Error,
                // and each such state is mapped to a Unit.
                if (processSerially)
                {
                    Owner.RegisterSequentialAsyncValueViewModelInitialization(
                        toSource.State.DoOnSubscribe(() => loadingGate.Open())
                            .Where(s =>
                                s == AsyncValueDataState.Empty ||
                                s == AsyncValueDataState.ValuePresent ||
                                s == AsyncValueDataState.Error)
                            .SelectValueUnit(),
                        builder.SequentialLoadingWeight);
                }

                // The model is announced before it is returned to the caller, so
                // RegisteredViewModels subscribers see it first.
                _registeredViewModels.OnNext(toSource);
                return toSource;
            });
        }

        private AsyncValueViewModelLoadingMode GetComputedLoadingModel()
        {
            // Example: if the owner is Default and ViewModelBase.DefaultRecommendedLoadingMode is
            // also Default, the mode resolves to ViewLoaded. An owner set to Sequential keeps
            // Sequential whatever the static default is.
            var computedLoadingMode = Owner.AsyncValueViewModelLoadingMode;
            if (computedLoadingMode == AsyncValueViewModelLoadingMode.Default)
            {
                computedLoadingMode = GetDefaultLoadingMode();
            }
            return computedLoadingMode;
        }

        private AsyncValueViewModelLoadingMode GetDefaultLoadingMode()
        {
            var defaultRecommendedLoadingMode = ViewModelBase.DefaultRecommendedLoadingMode;
            if (defaultRecommendedLoadingMode == AsyncValueViewModelLoadingMode.Default)
            {
                return AsyncValueViewModelLoadingMode.ViewLoaded;
            }
            return defaultRecommendedLoadingMode;
        }

        private BasicInitializationGate CreateInitialLoadingGate()
        {
            var loadingMode = GetComputedLoadingModel();
            // There is no need to create an initial loading gate if
            // there is no loading intented.
           
            BasicInitializationGate gate = null;

            // Each ViewLoaded call reuses _commonGate but adds its own Loaded and Unloaded
            // subscriptions, all disposed with the owner's Subscriptions.
            if (loadingMode == AsyncValueViewModelLoadingMode.ViewLoaded)
            {
                gate = _commonGate ?? (_commonGate = new BasicInitializationGate());
                // StartWith emits "View" when the view already exists, so the wiring can run
                // without waiting for a change. Take(1) wires the events only once for this call.
                Owner.ObserveProperty("View").StartWith(Owner.View != null ? "View" : default(string)).Trim()
                    .Take(1)
                    .Subscribe(_ =>
                    {
                        var hasName = !string.IsNullOrEmpty(this.Owner.Name);

                        // With a non-empty owner Name, the gate follows the load events of the
                        // element with that name instead of those of the whole view.
                        var loaded = hasName ? this.Owner.View.GetLoadedForElementName(this.Owner.Name) : this.Owner.View.Loaded;
                        var unloaded = hasName ? this.Owner.View.GetUnLoadedForElementName(this.Owner.Name) : this.Owner.View.Unloaded;

                        loaded.Subscribe(l => gate.Open()).DisposeWith(this.Owner.Subscriptions);
                        unloaded.Subscribe(u => gate.Close()).DisposeWith(this.Owner.Subscriptions);
                    })
                    .DisposeWith(this.Owner.Subscriptions);
            }
            else if (loadingMode != AsyncValueViewModelLoadingMode.NoLoadingGate)
            {
                // Every mode other than ViewLoaded and NoLoadingGate gets a gate of its own.
                // NoLoadingGate leaves the gate null, so nothing is added to InitGates.
                gate = new BasicInitializationGate();
            }

            return gate;
        }

		private IAsyncValueViewModel<T> FindOrCreate<T>(string name, Func<IAsyncValueViewModel<T>> factory)
        {
            // The lock covers both the lookup and any creation. The cast throws
            // InvalidCastException if the entry under a name holds a different result type.
            lock (_cache)
            {
                return (IAsyncValueViewModel<T>)_cache.FindOrCreate(name, () => factory());
            }
        }

        /// <summary>
        /// Runs when the owner's Subscriptions is disposed, because BuildProvider registers the
        /// provider there. The cache is emptied, so a later request builds fresh models.
        /// </summary>
        public void Dispose()
        {
            lock (_cache)
            {
                _cache.ForEach(kvp => kvp.Value.Dispose());
                _cache.Clear();
            }
        }

        /// <summary>
        /// Calls compile away outside DEBUG builds, and the check only runs with a debugger
        /// attached. After skipping two frames, it collects the frames whose method is a MethodInfo
        /// not named get_ plus propertyName, and throws when frames.None() reports that there are
        /// none.
        /// </summary>
        [Conditional("DEBUG")]
        private void IsValidProperty(string propertyName)
        {
            if (Debugger.IsAttached)
            {
                var frames = from frame in new StackTrace().GetFrames().Skip(2)
                             select new { frame = frame, method = frame.GetMethod() as System.Reflection.MethodInfo } into scrub
                             where scrub.method != null && "get_" + propertyName != scrub.method.Name
                             select scrub.frame;
                if (frames.None())
                    throw new InvalidOperationException(propertyName + " is not a valid command name for this context");
            }
        }

        /// <summary>
        /// A plain property bag; ToSource turns its final state into one AsyncValueViewModel.
        /// </summary>
        private class Builder<TSource, TResult> : IAsyncValueViewModelBuilder<TSource, TResult>
        where TSource : class
        {
            public Builder()
            {
                // InitGates has a private setter, so callers change the list in place rather than
                // replacing it. New builders start with no gates, the OnlyOnNull refresh policy,
                // and errors hidden when a value is present.
                InitGates = new List<IInitializationGate>();
                RefreshCachePolicy = CachePolicy.OnlyOnNull;
                ShowErrorWhenValuePresent = false;
            }

            public IAsyncValueViewModel Dependency { get; set; }
            public ISchedulers Schedulers { get; set; }
            public Func<object, IAsyncValue<TSource>> AsyncValueFactory { get; set; }
            public Func<TResult, bool> EmptyPredicate { get; set; }
            public Func<TSource> StartingDataSelector { get; set; }
			public bool StartingDataIsFinal { get; set; }
            public TimeSpan? AutoFetchDelay { get; set; }
            public Func<TSource, TResult> ToResult { get; set; }

            public bool StartFromCache { get; set; }
            public TimeSpan? CacheOnlyMaxAge { get; set; }
			public TimeSpan? AutoRefreshDelay { get; set; }
			public CachePolicy RefreshCachePolicy { get; set; }
			public bool ShowErrorWhenValuePresent { get; set; }
            public ICollection<IInitializationGate> InitGates { get; private set; }
            public string Name { get; set; }
            public ViewModelBase Owner { get; set; }
            public IObservable<Unit> RefreshTrigger { get; set; }

            [Obsolete("Sequential Loading feature is to be replaced by a more efficiently integrated feature.", false)]
            public ushort? SequentialLoadingWeight { get; set; }

            public IAsyncValueViewModel<TResult> ToSource()
			{
                // Get<T> sets ToResult after the callback, while Get<TSource, TResult> relies on a
                // Select call made in the callback.
                if (ToResult == null)
                {
                    throw new InvalidOperationException("ToResult is not set on builder");
                }
                // InitGates is copied with ToArray and merged into one composite gate, so later
                // changes to the list do not reach this model.
                var avm = new AsyncValueViewModel<TSource, TResult>(
                    Name,
                    AsyncValueFactory,
                    Dependency,
                    EmptyPredicate,
                    Schedulers,
                    StartingDataSelector,
                    StartingDataIsFinal,
                    AutoFetchDelay,
                    ToResult,
					CompositeInitializationGate.Build(InitGates.ToArray()),
					StartFromCache,
					ShowErrorWhenValuePresent,
					CacheOnlyMaxAge,
					AutoRefreshDelay,
					RefreshCachePolicy,
					RefreshTrigger);
				return avm;
			}
        }

	}
}
