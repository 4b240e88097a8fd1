// Test doubles for the parts that Bradatro.App.Module.Init builds from WPF (the dispatcher, message boxes, popups,
// balloons, the status line and the navigation frame). Each records what the product asked of it.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Windows;
using ApplicationFramework.Contracts.Messaging;
using Bradatro.Presentation;
using HarmonyLib;
using velneNex.Umbrella;
using velneNex.Umbrella.Concurrency;
using velneNex.Umbrella.Presentation.Light;
using velneNex.Umbrella.Presentation.Navigation;
using velneNex.Umbrella.Services.Messaging;
using IAsyncMessagingService = ApplicationFramework.Contracts.Messaging.IAsyncMessagingService;

namespace Bradatro.Tests
{
    /// <summary>
    /// Real schedulers: the thread pool (its errors are recorded instead of ending the process, as GenericSchedulers
    /// does), one event-loop thread standing for the UI dispatcher, and the immediate scheduler.
    /// </summary>
    public sealed class TestSchedulers : ISchedulers, IDisposable
    {
        readonly EventLoopScheduler _dispatcher = new EventLoopScheduler(start => new Thread(start) { Name = "Dispatcher", IsBackground = true });

        public TestSchedulers()
        {
            ThreadPool = ThreadPoolScheduler.Instance.Catch<Exception>(e =>
            {
                Errors.Enqueue(e);
                return true;
            });
        }

        /// <summary>Exceptions thrown by work on the thread pool (the product's ShowError shows nothing).</summary>
        public ConcurrentQueue<Exception> Errors { get; } = new ConcurrentQueue<Exception>();

        public IScheduler ThreadPool { get; }

        public IScheduler Dispatcher => _dispatcher;

        public IScheduler Immediate => Scheduler.Immediate;

        public DisposableScheduler CreateEventLoop(Action<Exception> errorCallback = null, string schedulerName = null)
        {
            var eventLoop = new EventLoopScheduler(start => new Thread(start) { Name = schedulerName, IsBackground = true });
            var scheduler = errorCallback == null ? (IScheduler)eventLoop : eventLoop.Catch<Exception>(e =>
            {
                errorCallback(e);
                return true;
            });
            return new DisposableScheduler(scheduler, eventLoop);
        }

        public void Dispose() => _dispatcher.Dispose();
    }

    /// <summary>
    /// Test-only, while it lives: Mono's WPF Dispatcher leaves BeginInvoke(Delegate, DispatcherPriority, object[])
    /// unimplemented, which Rx's DispatcherScheduler calls (the manual-upload list raises its change events through it).
    /// The scheduler itself is patched, as Mono may have inlined that method into it; the work runs on the fixture's
    /// dispatcher thread instead.
    /// </summary>
    public sealed class DispatcherOnMono : IDisposable
    {
        static IScheduler _dispatcher;
        readonly Harmony _harmony = new Harmony("Bradatro.Tests.DispatcherOnMono");

        public DispatcherOnMono(IScheduler dispatcher)
        {
            _dispatcher = dispatcher;
            var schedule = typeof(DispatcherScheduler).GetMethods()
                .Single(m => m.Name == "Schedule" && m.GetParameters().Length == 2)
                .MakeGenericMethod(typeof(Action));
            _harmony.Patch(schedule, prefix: new HarmonyMethod(typeof(DispatcherOnMono), nameof(Schedule)));
        }

        static bool Schedule(IScheduler __instance, Action state, Func<IScheduler, Action, IDisposable> action, ref IDisposable __result)
        {
            __result = _dispatcher.Schedule(() => action(__instance, state));
            return false;
        }

        public void Dispose() => _harmony.UnpatchAll(_harmony.Id);
    }

    /// <summary>Records what was shown, in order, and lets a test wait for an item.</summary>
    public class Recorder<T>
    {
        readonly List<T> _items = new List<T>();

        public T[] Items
        {
            get { lock (_items) return _items.ToArray(); }
        }

        /// <summary>Forgets what was recorded (and a test's answers).</summary>
        public virtual void Clear()
        {
            lock (_items) _items.Clear();
        }

        protected virtual string Describe(T item) => Convert.ToString(item);

        protected void Add(T item)
        {
            lock (_items)
            {
                _items.Add(item);
                Monitor.PulseAll(_items);
            }
        }

        /// <summary>The first recorded item that matches, waiting up to the timeout for it.</summary>
        public T WaitFor(Func<T, bool> match, int seconds = 20)
        {
            var until = DateTime.UtcNow.AddSeconds(seconds);
            lock (_items)
            {
                while (true)
                {
                    foreach (var item in _items)
                        if (match(item))
                            return item;
                    var left = until - DateTime.UtcNow;
                    if (left <= TimeSpan.Zero || !Monitor.Wait(_items, left))
                        throw new TimeoutException("Not shown within " + seconds + " s; shown: " + string.Join(" | ", _items.Select(Describe)));
                }
            }
        }
    }

    /// <summary>The message boxes (IMessagingService): records the texts and answers <see cref="Answer"/>.</summary>
    public sealed class TestMessaging : Recorder<string>, IMessagingService
    {
        public MessageBoxResult Answer { get; set; } = MessageBoxResult.OK;

        public override void Clear()
        {
            base.Clear();
            Answer = MessageBoxResult.OK;
        }

        public MessageBoxResult Show(string text, string caption, MessageBoxButton buttons = MessageBoxButton.OK)
        {
            Add(text);
            return Answer;
        }

        public void Show(string text) => Show(text, string.Empty);
    }

    /// <summary>
    /// A messaging channel (IAsyncMessagingService: popups, "Standard" windows, "Notification" balloons, "Status" line):
    /// records each view model shown and ends its display with what <see cref="Answer"/> says (Cancel, as when a
    /// window is closed, unless a test answers otherwise; it may also fill the view model in, like a user).
    /// </summary>
    public sealed class TestAsyncMessaging : Recorder<object>, IAsyncMessagingService
    {
        public Func<object, MessaggingResult> Answer { get; set; } = _ => MessaggingResult.Cancel;

        public override void Clear()
        {
            base.Clear();
            Answer = _ => MessaggingResult.Cancel;
        }

        protected override string Describe(object item) => TextOf(item) ?? item.GetType().Name;

        public IAsyncValue<MessaggingResult> ShowAsync<TViewModel>(ISchedulers schedulers, TViewModel viewModel)
        {
            Add(viewModel);
            return Observable.Start(() => Answer(viewModel), schedulers.ThreadPool).AsAsyncValue();
        }

        public IAsyncMessagingService Register<TViewModel, TView>(Func<TView> viewFactory, Func<TViewModel, IAsyncValue<Unit>> complete, Func<TViewModel, IAsyncValue<Unit>> cancel)
            where TView : FrameworkElement
        {
            return this;
        }

        /// <summary>The Text of each shown view model that has one (status lines, notifications, prompts).</summary>
        public string[] Texts => Items.Select(TextOf).Where(t => t != null).ToArray();

        /// <summary>Waits until a view model with this Text is shown.</summary>
        public void WaitForText(string text, int seconds = 20) => WaitFor(i => TextOf(i) == text, seconds);

        static string TextOf(object viewModel) => viewModel.GetType().GetProperty("Text")?.GetValue(viewModel) as string;
    }

    /// <summary>The navigation frame: records the pages asked for.</summary>
    public sealed class TestNavigation : Recorder<ApplicationPages>, IExtendedNavigationController<ApplicationPages>
    {
        readonly List<PageRegistration<ApplicationPages>> _registrations = new List<PageRegistration<ApplicationPages>>();
        readonly Subject<NavigatingEventArgs<ApplicationPages>> _onNavigating = new Subject<NavigatingEventArgs<ApplicationPages>>();

        public void Register(ApplicationPages name, string pageUri) => _registrations.Add(new PageRegistration<ApplicationPages>(name, pageUri));

        public IEnumerable<PageRegistration<ApplicationPages>> Registrations => _registrations;

        public void NavigateTo(Uri uri) { }

        public void NavigateTo(Uri uri, object entity, params KeyValuePair<string, string>[] parameters) { }

        public void NavigateTo(ApplicationPages name, object entity = null, params KeyValuePair<string, string>[] parameters) => Add(name);

        public void NavigateTo(ApplicationPages name, BackStrategy backStrategy, object entity, params KeyValuePair<string, string>[] parameters) => Add(name);

        public IObservable<NavigatingToEventArgs<ApplicationPages>> ObserveNavigating => Observable.Never<NavigatingToEventArgs<ApplicationPages>>();

        public IObservable<NavigatedToEventArgs<ApplicationPages>> ObserveNavigated => Observable.Never<NavigatedToEventArgs<ApplicationPages>>();

        public IObservable<NavigatingEventArgs<ApplicationPages>> OnNavigating => _onNavigating;

        public void GoBack() { }

        void INavigationController<ApplicationPages>.RemovePrevious() { }

        public bool RemovePrevious() => false;

        public NavigationRequest CurrentRequest { get; set; }

        public NavigationRequest PreviousRequest => null;

        public IObservable<Unit> AsPageLeftHistory(NavigationRequest navigationRequest) => Observable.Never<Unit>();

        public IObservable<Unit> AsPageLeftHistory(ApplicationPages page) => Observable.Never<Unit>();

        public NavigationRequest CreateNavigationRequest(ApplicationPages name, params KeyValuePair<string, string>[] parameters) => new NavigationRequest(name.ToString(), null, parameters);

        public NavigationRequest CreateNavigationRequest(ApplicationPages name, object entity, params KeyValuePair<string, string>[] parameters) => new NavigationRequest(name.ToString(), null, parameters);

        public NavigationHistory History => null;

        public IObservable<bool> CanGoBack => Observable.Return(false);

#pragma warning disable 67
        public event EventHandler<NavigatedToEventArgs<ApplicationPages>> NavigatedTo;
        public event EventHandler<EventArgs> Navigating;
        public event EventHandler<EventArgs> Navigated;
        public event EventHandler<EventArgs> NavigationFailed;
        public event EventHandler<EventArgs> FragmentNavigation;
        public event EventHandler<EventArgs> NavigationStopped;
#pragma warning restore 67
    }

    /// <summary>The page a view model is shown on; <see cref="Load"/> raises Loaded as WPF does.</summary>
    public sealed class TestView : IView
    {
        readonly Subject<Unit> _loaded = new Subject<Unit>();
        readonly Subject<Unit> _unloaded = new Subject<Unit>();

        public void Load() => _loaded.OnNext(Unit.Default);

        public IObservable<Unit> Loaded => _loaded;

        public IObservable<Unit> Unloaded => _unloaded;

        public IObservable<Unit> GetLoadedForElementName(string name) => _loaded;

        public IObservable<Unit> GetUnLoadedForElementName(string name) => _unloaded;

        public IDictionary<object, object> Resources { get; } = new Dictionary<object, object>();

        public ViewModelBase ViewModel => null;
    }
}
