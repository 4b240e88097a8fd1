/*
 * Tracks the app's back stack of navigation requests by pairing each navigating event with the
 * navigated event that follows it. The stack is updated only once navigation has completed: new
 * and forward navigations push the request carried in ExtraData, and back navigations pop.
 * IgnoreNext lets a caller exempt exactly one navigation. SaveState and LoadState round-trip the
 * stack as request URIs plus the entity of the bottom entry.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Windows.Navigation;
using System.Xml.Linq;
using velneNex.Umbrella.Binding;
using velneNex.Umbrella.Extensions;
using System.Reflection;
using velneNex.Umbrella.Logging;

namespace velneNex.Umbrella.Presentation.Navigation
{
    public class NavigationHistory : Bindable, IDisposable
    {
        private readonly List<NavigationRequest> _navigationStack = new List<NavigationRequest>();

        private IDisposable _navigationSubscription;

        public NavigationHistory(IObservable<NavigatingCancelEventArgs> navigating, IObservable<Unit> navigated)
        {
            // A navigating event followed by another navigating before any navigated is dropped by
            // TakeUntil, so canceled navigations leave the stack untouched. OnErrorResumeNext
            // confines a failure to that one navigation so later ones are still tracked.
            _navigationSubscription = navigating
                .SelectMany(args => navigated.Take(1, Scheduler.Immediate).TakeUntil(navigating).Do(_ => UpdateStack(args)).OnErrorResumeNext(Observable.Empty<Unit>(Scheduler.Immediate)))
                .Subscribe(_ => { }, e => _log.Error("[CRITICAL] Navigation process failed. Navigation stack might be out of sync.", e));
        }

        public void RemovePrevious()
        {
            // This removes the entry beneath Current and throws ArgumentOutOfRangeException with
            // fewer than two entries.
            _navigationStack.RemoveAt(_navigationStack.Count - 2);
        }

        public bool IgnoreNext { get; set; }

        public NavigationRequest Current
        {
            get { return _navigationStack.Count == 0 ? null : _navigationStack.Last(); }
        }

        public NavigationRequest Previous
        {
            get { return _navigationStack.Count < 2 ? null : _navigationStack[_navigationStack.Count - 2]; }
        }

        public bool HasPrevious
        {
            get { return Previous != null; }
        }

        public ReadOnlyCollection<NavigationRequest> Items
        {
            // The collection is a read-only view over the live list rather than a snapshot, so it
            // reflects later changes.
            get { return new ReadOnlyCollection<NavigationRequest>(_navigationStack); }
        }

        private void UpdateStack(NavigatingCancelEventArgs e)
        {
            if (IgnoreNext)
            {
                // The flag resets itself, so a single set skips exactly one completed navigation.
                IgnoreNext = false;
                return;
            }

            // Other modes, such as Refresh or Reset, leave the stack unchanged.
            switch (e.NavigationMode)
            {
                case NavigationMode.Back:
                    if (_navigationStack.None())
                    {
                        _log.Error("[CRITICAL] Cannot navigate back with an empty stack. You may need to register the service for tombstoning support.");
                        return;
                    }
                    _navigationStack.RemoveAt(_navigationStack.Count - 1);
                    break;

                case NavigationMode.Forward:
                case NavigationMode.New:
                    // ExtraData must hold a NavigationRequest; any other non-null object throws
                    // InvalidCastException.
                    _navigationStack.Add((NavigationRequest)e.ExtraData);
                    break;
            }
        }

        public object SaveState()
        {
            return new Tuple<XElement, object>
            {
                First = new XElement("navigationHistory", _navigationStack.Select(request => new XElement("navigationRequest", request.AsUri()))),
                Second = _navigationStack.FirstOrDefault().SelectOrDefault(nr => nr.GetEntity()),
            };
        }

        public void LoadState(object state)
        {
            // States of any other type are ignored and the current stack is kept.
            var history = state as Tuple<XElement, object>;
            if (history != null)
            {
                _navigationStack.Clear();

                var requests = history.First.Elements("navigationRequest")
                    .Select(el => NavigationRequest.FromUri(new Uri(el.Value, UriKind.Relative)));

                requests.ForEach(req => _navigationStack.Add(req));

                // The saved entity is reattached to the bottom entry, mirroring what SaveState
                // stored.
                history.Second.Maybe(entity => _navigationStack.First().SetEntity(entity));
            }
        }

        public void Dispose()
        {
            _navigationSubscription.SafeDispose();
            _navigationSubscription = null;
        }

        private static readonly ILog _log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
    }
}
