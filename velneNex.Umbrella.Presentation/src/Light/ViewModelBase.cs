/*
 * Keeps a view model's property values in one dictionary that also serves as its persisted state,
 * and raises PropertyChanged for changes on the dispatcher scheduler. Setting View hooks that
 * view's Loaded and Unloaded streams and hands the same view to each registered child; injecting
 * the service locator sets the schedulers and passes the locator on to the children. Async
 * initializers registered by children climb to the topmost parent, which queues them until its
 * first load and then runs them one after another, highest weight first. Name must be set before
 * View, and LoadState expects the dispatcher scheduler to be set already.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using velneNex.Umbrella.Concurrency;
using velneNex.Umbrella.Extensions;
using velneNex.Umbrella.Services.Diagnostics;
using velneNex.Umbrella.Services.Contract;
using velneNex.Umbrella.Patterns;
using CommonServiceLocator;
using velneNex.Umbrella.Logging;
using System.Reflection;
using System.Runtime.CompilerServices;
using velneNex.Umbrella.Presentation.Light.Extensions;
using System.Collections.Generic;

namespace velneNex.Umbrella.Presentation.Light
{
	public class ViewModelBase : Injectable, IDisposable, IPersistableState, INotifyPropertyChanged, IViewModelExtensionProvider
	{
		private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
		private IView _view;

		/// <summary>
		/// Weight and initializer pairs queued before the first load; set back to null once they
		/// have been started.
		/// </summary>
		private List<KeyValuePair<ushort, IAsyncValue<Unit>>> _sequentialLoadingItems;
		private IDictionary<Type, IViewModelExtension> _extensions = new Dictionary<Type, IViewModelExtension>();
		private CompositeDisposable _subscriptions = new CompositeDisposable();
		private List<ViewModelBase> _childViewModels = new List<ViewModelBase>();
		/// <summary>
		/// A weak reference, so a child never keeps its parent alive; the getter returns null once
		/// the parent is collected.
		/// </summary>
		private WeakReference _parentViewModel;
		/// <summary>
		/// Keys that SaveState leaves out of the saved dictionary.
		/// </summary>
		private List<string> _nonPersistableItems = new List<string>();
		/// <summary>
		/// Guards _items for GetValue and SetValue, which may run on different threads.
		/// </summary>
		private object _itemsLock = new object();

		private string _name;

		public event PropertyChangedEventHandler PropertyChanged;

		private static bool IsInDesignMode
		{
			get { return false; }
		}

		protected virtual void OnUnloaded()
		{
		}

		private void OnLoadedPerf(bool firstLoad)
		{
			// Sorting by descending weight and then using Concat means each initializer is
			// subscribed only after the previous one ends. For example, weights 5, 0 and 2 run in
			// the order 5, 2, 0.
			if (firstLoad && _sequentialLoadingItems != null)
			{
                _sequentialLoadingItems
                    .OrderByDescending(i => i.Key)
                    .Select(i => i.Value)
                    .ToArray()
                    .Select(ProcessAsyncValueViewModelInitialization)
                    .Concat()
                    .Subscribe(_ =>
                    { },  e =>
                    {
                        this.Log().Error("Error occured in Sequential loading observable.", e);
                    }
                    )
                    .DisposeWith(Subscriptions);
				// Dropping the list lets later registrations run at once instead of being queued
				// again.
				_sequentialLoadingItems = null;
			}

			using (velneNex.Umbrella.Services.Diagnostics.Performance.Measure("ViewModelBase.Loaded"))
			{
				OnLoaded(firstLoad);
			}
		}

		/// <summary>
		/// _firstLoad is cleared only here, so an override that skips the base call keeps reporting
		/// every later load as a first load.
		/// </summary>
		protected virtual void OnLoaded(bool firstLoad)
		{
			if (firstLoad)
			{
				_firstLoad = false;
			}
		}

		private bool _firstLoad = true;

		private void RegisterViewEvents(IView view)
		{
			// Without a Name the whole view's events are used; with one, only the events of the
			// element with that name.
			if (!Name.HasValue())
			{
				view
					.Loaded
					.Do(_ => _log.DebugFormat("Page {0} Loaded", GetType().Name))
					.Subscribe(_ => OnLoadedPerf(_firstLoad))
					.DisposeWith(_subscriptions);

				view
					.Unloaded
					.Do(_ => _log.DebugFormat("Page {0} Unloaded", GetType().Name))
					.Subscribe(_ => OnUnloaded())
					.DisposeWith(_subscriptions);
			}
			else
			{
				view
					.GetLoadedForElementName(Name)
					.Do(_ => _log.DebugFormat("Loaded [{0}] on {1}", Name, GetType().Name))
					.Subscribe(_ => OnLoadedPerf(_firstLoad))
					.DisposeWith(_subscriptions);

				view
					.GetUnLoadedForElementName(Name)
					.Do(_ => _log.DebugFormat("Loaded [{0}] on {1}", Name, GetType().Name))
					.Subscribe(_ => OnUnloaded())
					.DisposeWith(_subscriptions);
			}
		}

		protected void RegisterChildViewModels(params ViewModelBase[] models)
		{
			// Each child's parent is set as it is added, so its later registrations go to this
			// model.
			_childViewModels.AddRange(models.Do(childVm => { childVm.ParentViewModel = this; }));
		}

		public ViewModelBase()
		{
		}

		public ViewModelBase(string name)
			: this()
		{
			Name = name;
			NumberofCreatedViewModels++;
		}

		#region Tracking GC destroyed objects
		protected static long NumberofCreatedViewModels;

		protected static long NumberofDestroyedViewModels;

		protected static long NumberofDisposedViewModels;

		/// <summary>
		/// Counts finalized instances next to the created and disposed counters.
		/// </summary>
		~ViewModelBase()
		{
			NumberofDestroyedViewModels++;
		}
		#endregion

        [Obsolete("Sequential Loading feature is to be replaced by a more efficiently integrated feature.")]
        internal ViewModelBase ParentViewModel
        {
            get { return _parentViewModel != null && _parentViewModel.IsAlive ? _parentViewModel.Target as ViewModelBase : null; }
            private set
            {
                if (value == null)
                {
                    _parentViewModel = null;
                }

                _parentViewModel = new WeakReference(value);
            }
        }

        /// <summary>
        /// Gets or sets the loading mode of the AsyncValueViewModel.
        /// </summary>
        /// <value>The async value view model loading mode.</value>
        [Obsolete("Sequential Loading feature is to be replaced by a more efficiently integrated feature.")]
        public AsyncValueViewModelLoadingMode AsyncValueViewModelLoadingMode { get; set; }

        [Obsolete("Sequential Loading feature is to be replaced by a more efficiently integrated feature.")]
        public ushort? SequentialLoadingWeight { get; set; }

        [Obsolete("Sequential Loading feature is to be replaced by a more efficiently integrated feature.")]
        public static AsyncValueViewModelLoadingMode DefaultRecommendedLoadingMode { get; set; }

        [Obsolete("Sequential Loading feature is to be replaced by a more efficiently integrated feature.")]
        public static TimeSpan DefaultSequentialLoadingTimeout { get; set; }

        [Obsolete("Sequential Loading feature is to be replaced by a more efficiently integrated feature.")]
        public static TimeSpan DefaultSequentialLoadingDelay { get; set; }

		static ViewModelBase()
		{
			// Defaults used by ProcessAsyncValueViewModelInitialization for every instance.
			DefaultRecommendedLoadingMode = AsyncValueViewModelLoadingMode.ViewLoaded;
			DefaultSequentialLoadingDelay = TimeSpan.FromMilliseconds(100);
			DefaultSequentialLoadingTimeout = TimeSpan.FromMilliseconds(250);
		}

		public IView View
		{
			get
			{
				return _view;
			}
			set
			{
				// The view can be assigned only once, because a second assignment would hook a
				// second set of event subscriptions.
				if (_view != null)
				{
					throw new InvalidOperationException("Cannot set the view twice");
				}

				_view = value;
				OnPropertyChanged("View");
				// RegisterViewEvents reads Name, which is why the Name setter refuses changes
				// after this point.
				RegisterViewEvents(_view);

				// Each child then hooks the same view using its own Name.
				_childViewModels.ForEach(m => m.View = _view);
			}
		}

		public CompositeDisposable Subscriptions
		{
			get { return _subscriptions; }
		}

		public override IServiceLocator ServiceLocator
		{
			get
			{
				if (IsInDesignMode)
				{
					return global::CommonServiceLocator.ServiceLocator.Current;
				}

				return base.ServiceLocator;
			}
			set
			{
				base.ServiceLocator = value;
			}
		}

		protected override void OnInjected()
		{
			base.OnInjected();

			// Until this runs, DispatcherScheduler is null and OnPropertyChanged raises events on
			// the calling thread.
			var schedulers = ServiceLocator.GetInstance<ISchedulers>();

			DispatcherScheduler = schedulers.Dispatcher;
			ThreadPoolScheduler = schedulers.ThreadPool;

			// Each child gets this locator, and each assignment is timed under a measurement named
			// after the child's type.
			_childViewModels.ForEach(m => Performance.Measure(m.GetType() + ".Inject", () => m.ServiceLocator = ServiceLocator));
		}

		protected virtual void OnPropertyChanged(string propertyName)
		{
			// When called off the dispatcher thread, the call reschedules itself on the dispatcher
			// and then takes this branch there.
			if (DispatcherScheduler == null || System.Reactive.Concurrency.DispatcherScheduler.Instance.Dispatcher.CheckAccess())
			{
				if (PropertyChanged != null)
				{
					PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
				}
			}
			else
			{
				DispatcherScheduler.Schedule(() => OnPropertyChanged(propertyName));
			}
		}

		protected virtual void SetValue<T>(string selector, T value)
		{
			SetValue(selector, value, false, null);
		}

		protected virtual void SetValue<T>(string propertyName, T value, bool asDependency, Action onChanged)
		{
			if (_items == null)
			{
				throw new InvalidOperationException("Cannot set a propery value before the persistence store has been initialized.");
			}

			bool signalChange = false;

			IsValidProperty(propertyName);

			lock (_itemsLock)
			{
				// A missing key reads as default(T), so setting an int property to 0 for the first
				// time neither stores the value nor raises a notification.
				var current = (T)_items.GetValueOrDefault(propertyName, default(T));

				if (!Equals(value, current))
				{
					signalChange = true;
					_items[propertyName] = value;
				}
			}

			// The event is raised outside the lock, so handlers can call GetValue or SetValue
			// without blocking.
			if (signalChange)
			{
				OnPropertyChanged(propertyName);
			}
		}

		/// <summary>
		/// Sets the calling property. The name is of type object so that SetValue("Name", text)
		/// keeps calling the overload that takes the name first.
		/// </summary>
		protected void SetValue<T>(T value, [CallerMemberName] object propertyName = null)
		{
			// The name arrives as object and is cast back to string before the call.
			SetValue((string)propertyName, value);
		}

		protected virtual T GetValue<T>([CallerMemberName] string propertyName = null)
		{
			lock (_itemsLock)
			{
				return (T)_items.GetValueOrDefault(propertyName, default(T));
			}
		}

		protected T GetValue<T>(Func<T> factory, [CallerMemberName] string propertyName = null)
		{
			return GetValue(propertyName, factory);
		}

		protected virtual T GetValue<T>(string propertyName, Func<T> factory)
		{
			lock (_itemsLock)
			{
				// The factory runs only when the key is missing; its result is stored, so later
				// calls return the same instance.
				return (T)_items.FindOrCreate(propertyName, () => factory());
			}
		}


		public IScheduler DispatcherScheduler { get; private set; }
		public IScheduler ThreadPoolScheduler { get; private set; }

		/// <summary>
		/// Children are disposed first, then the subscriptions, which ends the view event handlers
		/// and any queued loading chain, and then the store is cleared. Any exception is only
		/// logged, and only when debug logging is on.
		/// </summary>
		public virtual void Dispose()
		{
			NumberofDisposedViewModels++;
			try
			{
				_childViewModels.ForEach(m => m.Dispose());
				_subscriptions.Dispose();

				_items.Maybe(i => i.Clear());
			}
			catch (Exception ex)
			{
				if (_log.IsDebugEnabled)
				{
					_log.Debug(ex);
				}
			}
		}

		public string Name
		{
			get
			{
				return _name;
			}
			set
			{
				if (_view != null)
				{
					throw new InvalidOperationException("Cannot set name after view has been assigned.");
				}

				_name = value;
			}
		}

		public virtual string Id
		{
			// Defaults to the runtime type's full name, so instances of the same type share an Id.
			get { return GetType().FullName; }
		}

		protected void PersistanceIgnoreMember(string propertyName)
		{
			_nonPersistableItems.Add(propertyName);
		}

		public void LoadState(object state)
		{
			// The state must be a string-to-object dictionary such as SaveState returns, or the
			// cast throws; null gives an empty store.
			_items = (IDictionary<string, object>)state;

			if (_items == null)
			{
				_items = new Dictionary<string, object>();
			}

			// A notification is scheduled for every restored key so that bindings reread the
			// values; DispatcherScheduler must already be set by injection.
			DispatcherScheduler.Schedule(() => _items.ForEach(p => OnPropertyChanged(p.Key)));
			OnRestored();
		}

		public object SaveState()
		{
			// Runs before the copy is made, so values that subclasses write here are included.
			OnPersisting();
			// Returns a new dictionary, so later changes to the store do not affect the saved
			// state.
			return _items.Where(item => !_nonPersistableItems.Contains(item.Key)).ToDictionary(kpv => kpv.Key, kpv => kpv.Value);
		}

		protected virtual void OnRestored()
		{
		}

		protected virtual void OnPersisting()
		{
		}

		private IDictionary<string, object> _items = new Dictionary<string, object>();

		/// <summary>
		/// Compiled only in DEBUG builds and checked only with a debugger attached; it throws when
		/// no property of this type has the given name.
		/// </summary>
		[Conditional("DEBUG")]
		private void IsValidProperty(string propertyName)
		{
			if (Debugger.IsAttached)
			{
				var prop = GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy).Where(p => p.Name == propertyName).FirstOrDefault();

				if (prop == null)
				{
					throw new InvalidOperationException(propertyName + " does not exist");
				}
			}
		}

		TExtension IViewModelExtensionProvider.FindOrCreateExtension<TExtension>(Func<TExtension> builder)
		{
			// Keeps at most one extension per extension type; the builder runs only the first
			// time.
			return (TExtension) _extensions.FindOrCreate(typeof(TExtension), () => builder());
		}

		internal void RegisterExtensionBuilderForChildModels(Action<ViewModelBase> registerExtensions)
		{
			_childViewModels.ForEach(registerExtensions);
		}

        internal void RegisterSequentialAsyncValueViewModelInitialization(IAsyncValue<Unit> initObservable, ushort? weight = null)
        {
            // An explicit weight wins over this model's own SequentialLoadingWeight, and it is
            // passed upward so the topmost parent collects every initializer.
            var currentWeight = weight.HasValue ? weight.Value : SequentialLoadingWeight;
            var parent = ParentViewModel;
            if (parent != null)
            {
                parent.RegisterSequentialAsyncValueViewModelInitialization(initObservable, currentWeight);
            }
            else if (_firstLoad)
            {
                var list = _sequentialLoadingItems ?? (_sequentialLoadingItems = new List<KeyValuePair<ushort, IAsyncValue<Unit>>>());
                // A missing weight counts as 0, so such items run after all weighted ones.
                list.Add(new KeyValuePair<ushort, IAsyncValue<Unit>>(currentWeight.HasValue ? currentWeight.Value : (ushort) 0, initObservable));
            }
            else
            {
                // After the first load the initializer starts at once, and its subscription is not
                // added to Subscriptions.
                this.ProcessAsyncValueViewModelInitialization(initObservable)
                    .Subscribe(_ => { }, e => this.Log().Error("Error in Sequential loading observable (after first load).", e));
            }
        }

        private IObservable<Unit> ProcessAsyncValueViewModelInitialization(IObservable<Unit> source)
        {
            // The initializer is subscribed on the thread pool, limited by the timeout (250 ms by
            // default) and delayed (100 ms by default). Any error, including a timeout, becomes a
            // normal completion, so one failing item never stops the Concat chain.
            return source.SubscribeOn(ThreadPoolScheduler)
                         .Timeout(DefaultSequentialLoadingTimeout, ThreadPoolScheduler)
                         .Delay(DefaultSequentialLoadingDelay, ThreadPoolScheduler)
                         .Materialize()
                         .Select(n => n.Exception != null ? Notification.CreateOnCompleted<Unit>() : n)
                         .Dematerialize();
        }
    }
}
