/*
 * Wraps a WPF Frame so that pages are navigated by a registered key of type TPage instead of by
 * URI. Register maps each key to a URI string. NavigateTo turns a key, its parameters and an
 * entity into a NavigationRequest and schedules Frame.Navigate on the supplied scheduler. The
 * Frame's Navigating and Navigated events first feed the two subjects given to NavigationHistory,
 * then go out as the OnNavigating observable and the NavigatedTo and Navigated events. The
 * NavigationHelper captured while navigating carries the source URI and mode over to the navigated
 * step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using velneNex.Umbrella.Extensions;
using velneNex.Umbrella.Views;

namespace velneNex.Umbrella.Presentation.Navigation
{
    public class NavigationController<TPage> : IExtendedNavigationController<TPage>
    {
        private readonly Frame _rootFrame;
        /// <summary>
        /// Starts at false so that subscribers to CanGoBack get a value before the frame reports
        /// one; the constructor's property observer feeds it afterwards.
        /// </summary>
        private readonly BehaviorSubject<bool> _canGoBack = new BehaviorSubject<bool>(false);
        /// <summary>
        /// Maps each key to its page URI string, which may still carry the pack prefix; Register
        /// throws on a duplicate key because Dictionary.Add does.
        /// </summary>
        private readonly Dictionary<TPage, string> _pages = new Dictionary<TPage, string>();

        /// <summary>
        /// Replaced on every Frame.Navigating and read in OnNavigated, so it describes only the
        /// most recent navigation.
        /// </summary>
        private NavigationHelper _navigationHelper;
        private readonly NavigationHistory _history;
        /// <summary>
        /// NavigationHistory receives these two subjects, and they are pushed before any public
        /// notification, so the history is already updated when handlers run.
        /// </summary>
        private Subject<NavigatingCancelEventArgs> _historyNavigating = new Subject<NavigatingCancelEventArgs>();
        private Subject<Unit> _historyNavigated = new Subject<Unit>();


        
        public NavigationController(Frame rootFrame, IScheduler dispatcher,Action bringWindowToFront)
        {
            _rootFrame = rootFrame;
            _history = new NavigationHistory(_historyNavigating, _historyNavigated);
            Scheduler = dispatcher;
            // The lambdas read the event fields when the frame raises, so handlers added after
            // construction are still reached.
            _rootFrame.Navigating += (s, e) => OnFrameNavigating(s, e);
            _rootFrame.Navigated += (s, e) => OnNavigated(s, e);
            _rootFrame.NavigationFailed += (s, e) => NavigationFailed(s, e);
            _rootFrame.FragmentNavigation += (s, e) => FragmentNavigation(s, e);
            _rootFrame.NavigationStopped += (s, e) => NavigationStopped(s, e);
            // Mirrors Frame.CanGoBack into _canGoBack so that CanGoBack follows the back stack
            // without polling.
            DependencyPropertyObserver<Frame, bool>.Observe(_rootFrame, "CanGoBack")
                .NewValuesForObject(_rootFrame)
                .Subscribe(_canGoBack);

        }

        public IEnumerable<PageRegistration<TPage>> Registrations
        {
            // ToArray takes a snapshot, so later registrations do not show up in an array already
            // returned.
            get { return _pages.Select(p => new PageRegistration<TPage>(p.Key, p.Value)).ToArray(); }
        }

        public IObservable<NavigatingToEventArgs<TPage>> ObserveNavigating
        {
            get { throw new NotSupportedException(); }
        }

        public IObservable<NavigatedToEventArgs<TPage>> ObserveNavigated
        {
            get { throw new NotSupportedException(); }
        }

        public NavigationRequest CurrentRequest
        {
            get { return History.Current; }
        }

        public NavigationRequest PreviousRequest
        {
            get { return History.Previous; }
        }

        public NavigationHistory History
        {
            get { return _history; }
        }


        private Subject<NavigatingEventArgs<TPage>> _onNavigating = new Subject<NavigatingEventArgs<TPage>>();

        public IObservable<NavigatingEventArgs<TPage>> OnNavigating
        {
            get
            {
                return _onNavigating;
            }
        }


        [Obsolete("Use OnNavigating")]
        public event EventHandler<EventArgs> Navigating = (_, __) => { };
        public event EventHandler<EventArgs> Navigated = (_, __) => { };

        public event EventHandler<NavigatedToEventArgs<TPage>> NavigatedTo;

        public event EventHandler<EventArgs> NavigationFailed = (_, __) => { };
        public event EventHandler<EventArgs> FragmentNavigation = (_, __) => { };
        public event EventHandler<EventArgs> NavigationStopped = (_, __) => { };

        /// <summary>
        /// Resolves both ends with FindPageByUri, so a URI that matches no registration yields
        /// default(TPage).
        /// </summary>
        private void OnFrameNavigating(object s, NavigatingCancelEventArgs e)
        {
            //Navigation History
            //------------------
            _historyNavigating.OnNext(e);

            // CurrentSource is read here, before the frame changes it, and OnNavigated uses it as
            // the page being left.
            _navigationHelper = new NavigationHelper
            {
                CurrentUri = _rootFrame.CurrentSource,
                NavigationMode = e.NavigationMode,
                TargetUri = e.Uri
            };
            _onNavigating.OnNext(new NavigatingEventArgs<TPage>(e, FindPageByUri(_navigationHelper.CurrentUri), FindPageByUri(_navigationHelper.TargetUri)));
            // The obsolete event is raised last, after the observable.
            Navigating(s, e);
        }
        private void OnNavigated(object s, NavigationEventArgs navigationEventArgs)
        {
            //Navigation History
            //------------------
            _historyNavigated.OnNext(Unit.Default);

            // NavigatedTo has no default handler, so pages are resolved only when something
            // listens.
            if (NavigatedTo != null)
            {
                var toPage = FindPageByUri(navigationEventArgs.Uri);
                var fromPage = _navigationHelper.CurrentUri.SelectOrDefault(FindPageByUri);
                NavigatedTo(this, new NavigatedToEventArgs<TPage>(navigationEventArgs, _navigationHelper.SelectOrDefault(h => h.NavigationMode), toPage, fromPage));
            }
            Navigated(this, navigationEventArgs);
        }

        public IObservable<Unit> AsPageLeftHistory(TPage page)
        {
            // Emits one Unit and completes on the first NavigatedTo after which no history item
            // has this page's name. The name is rebuilt from the registration with the pack prefix
            // stripped, as in CreateNavigationRequest, so the two compare alike. An unregistered
            // page throws inside the filter when the event arrives.
            return Observable.FromEventPattern<NavigatedToEventArgs<TPage>>(h => NavigatedTo += h, h => NavigatedTo -= h)
                .Where(_ => History.Items.None(i => i.PageName == (NavigationRequest.FromUri(new Uri(_pages[page], UriKind.RelativeOrAbsolute)).PageName.Replace("pack://application:,,,/", ""))))
                .Take(1, Scheduler)
                .Select(_ => Unit.Default);
        }

        /// <summary>
        /// Same as the key overload, but it compares against the request's PageName directly.
        /// </summary>
        public IObservable<Unit> AsPageLeftHistory(NavigationRequest navigationRequest)
        {
            return Observable.FromEventPattern<NavigatedToEventArgs<TPage>>(h => NavigatedTo += h, h => NavigatedTo -= h)
                .Where(_ => History.Items.None(i => i.PageName == navigationRequest.PageName))
                .Take(1, Scheduler)
                .Select(_ => Unit.Default);
        }

        public IScheduler Scheduler { get; private set; }

        public void Register(TPage name, string pageUri)
        {
            _pages.Add(name, pageUri);
        }

        public void NavigateTo(Uri uri)
        {
            throw new NotSupportedException();
        }

        public void NavigateTo(Uri uri, object entity, params KeyValuePair<string, string>[] parameters)
        {
            throw new NotSupportedException();
        }

        public void NavigateTo(Uri uri, object entity)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// The interface member drops the result.
        /// </summary>
        void INavigationController<TPage>.RemovePrevious()
        {
            RemovePrevious();
        }
        /// <summary>
        /// Removes the frame's newest back entry and, only if one existed, the matching history
        /// entry, keeping both in step; returns false when the back stack is empty.
        /// </summary>
        public bool RemovePrevious()
        {
            var didRemove = _rootFrame.RemoveBackEntry() != null;
            if (didRemove) _history.RemovePrevious();
            return didRemove;
        }

        public void NavigateTo(TPage name, object entity)
        {
            NavigateTo(name, entity, new KeyValuePair<string, string>[0]);
        }

        public void NavigateTo(TPage name, object entity, params KeyValuePair<string, string>[] parameters)
        {
            NavigateTo(name,BackStrategy.KeepBackStackIntact, entity, parameters);
        }

        /// <summary>
        /// Throws for an unregistered key. If the request equals the last history item apart from
        /// its fragment, no navigation happens, and OnNavigating emits with null frame arguments
        /// and the same key as source and target.
        /// </summary>
        public void NavigateTo(TPage name, BackStrategy backStrategy, object entity ,params KeyValuePair<string, string>[] parameters)
        {
            string pageUri;
            if (_pages.TryGetValue(name, out pageUri))
            {
                NavigationRequest request = CreateNavigationRequest(name, entity, parameters);

                var previousRequest = History.Items.LastOrDefault();
                if (previousRequest == null || request.CompareWithoutFragment(previousRequest) != 0)
                {
                    // Parameters ("id","5") and ("mode","edit") give "?id=5&mode=edit"; with no
                    // parameters the query is a bare "?".
                    string query = "?" + String.Join("&", parameters.Select(p => p.Key + "=" + p.Value).ToArray());
                    string source = pageUri + query;

                    // The prefix is stripped so the URI has the same form FindPageByUri compares
                    // against.
                    var finalUri = new Uri(source.Replace("pack://application:,,,/",""), UriKind.RelativeOrAbsolute);
                    var finalRequest = NavigationRequest.FromUri(finalUri);
                    finalRequest.SetEntity(entity);

                    // The frame is touched only through the scheduler; the request rides along as
                    // navigation state for the target page.
                    Scheduler.Schedule(()=>_rootFrame.Navigate(finalUri, finalRequest));
                }
                else
                {
                    Scheduler.Schedule(()=>_onNavigating.OnNext(new NavigatingEventArgs<TPage>(null, name, name)));
                }
            }
            else
            {
                throw new Exception("Navigation failed to {0}".InvariantCultureFormat(name));
            }
        }
        public void Refresh()
        {
            _rootFrame.NavigationService.Refresh();
        }
        public NavigationRequest CreateNavigationRequest(TPage name, params KeyValuePair<string, string>[] parameters)
        {
            return CreateNavigationRequest(name, null, parameters);
        }

        public NavigationRequest CreateNavigationRequest(TPage name, object entity, params KeyValuePair<string, string>[] parameters)
        {

            string pageUri;
            if (_pages.TryGetValue(name, out pageUri))
            {
                // The request's page name comes from the stripped registration URI; the entity is
                // attached only when one is given.
                NavigationRequest request = NavigationRequest.FromUri(new Uri(pageUri.Replace("pack://application:,,,/", ""), UriKind.RelativeOrAbsolute));
                request.Parameters.AddRange(parameters);
                if (entity != null)
                {
                    request.SetEntity(entity);
                }
                return request;
            }
            else
            {
                throw new Exception("Navigation fetch request failed to {0}".InvariantCultureFormat(name));
            }

        }


        public void GoBack()
        {
            // Scheduled like forward navigation; with an empty back stack the Frame call is made
            // regardless.
            Scheduler.Schedule(() => _rootFrame.GoBack());
        }

        public IObservable<bool> CanGoBack
        {
            get
            {
                // Repeated equal values from the frame are suppressed.
                return _canGoBack.DistinctUntilChanged();
            }
        }

        /// <summary>
        /// Matches by ordinal prefix, so "/Pages/A.xaml?id=1" resolves to the key registered as
        /// "/Pages/A.xaml". SingleOrDefault gives default(TPage) when nothing matches and throws
        /// when two registrations are both prefixes, e.g. "/Pages/A" and "/Pages/A.xaml".
        /// </summary>
        private TPage FindPageByUri(Uri uri)
        {
            var mappedUri = uri.SelectOrDefault(u => u.OriginalString, "");

            return _pages
                    .Where(p => mappedUri.StartsWith(p.Value.Replace("pack://application:,,,/", ""), StringComparison.Ordinal))
                    .Select(p => p.Key)
                    .SingleOrDefault();
        }


        /// <summary>
        /// A fixed identifier that goes with SaveState and LoadState.
        /// </summary>
        public string Id
        {
            get { return "NavigationHistory"; }
        }

        public object SaveState()
        {
            return History.SaveState();
        }

        public void LoadState(object state)
        {
            // A null state is ignored, leaving the current history unchanged.
            if (state != null) History.LoadState(state);
        }

        #region Nested type: NavigationHelper

        /// <summary>
        /// Holds the source and target URIs and the mode of one frame navigation, from Navigating
        /// until Navigated.
        /// </summary>
        internal class NavigationHelper
        {
            public Uri TargetUri { get; set; }

            public Uri CurrentUri { get; set; }

            public NavigationMode NavigationMode { get; set; }
        }

        #endregion
    }
}
