#region Using Directives

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Windows;

using velneNex.Umbrella.Logging;

#endregion

namespace velneNex.Umbrella.Presentation.Light
{
    /// <summary>
    /// GenericView that can be used to represent any element.
    /// </summary>
    public class GenericView : IView
    {
        /// <summary>
        /// Logger.
        /// </summary>
        // ReSharper disable InconsistentNaming
        private static readonly ILog _log =
            // ReSharper restore InconsistentNaming
            LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// UI control attached with this view. It can be any control.
        /// </summary>
        private readonly FrameworkElement _control;

        /// <summary>
        /// Private view resources.
        /// </summary>
        private IDictionary<object, object> _resources;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="control">Specify an element to associate with the view.</param>
        public GenericView(FrameworkElement control)
        {
            if (control == null)
            {
                throw new ArgumentNullException("control");
            }

            _control = control;
        }

        /// <summary>
        /// Resources within the view.
        /// </summary>
        public IDictionary<object, object> Resources
        {
            // Built once on first read from the control's resources at that moment; entries added
            // to the control later do not appear here, and edits to this dictionary do not reach
            // the control.
            get { return Lazy.Get(ref _resources, () => _control.Resources.OfType<DictionaryEntry>().ToDictionary(e => e.Key, e => e.Value)); }
        }

        /// <summary>
        /// The view model held as the control's data context, or null when it holds none.
        /// </summary>
        public ViewModelBase ViewModel
        {
            get { return _control.DataContext as ViewModelBase; }
        }

        /// <summary>
        /// Observe the event raised when the view is completly realized and loaded.
        /// </summary>
        public IObservable<Unit> Loaded
        {
            get
            {
                // Logs only when the property is read, not when the event fires.
                if (_log.IsDebugEnabled)
                    _log.DebugFormat("Hook on loaded.");

                // Cold observable: each subscription attaches its own handler to the control and
                // disposing it detaches the handler, so an undisposed subscription keeps the
                // handler attached. Each event is mapped to a Unit so callers see only that it
                // happened.
                return Observable.FromEventPattern<RoutedEventHandler, RoutedEventArgs>(x => new RoutedEventHandler(x), h => _control.Loaded += h, h => _control.Loaded -= h).Select(_ => new Unit());
            }
        }

        /// <summary>
        /// Observe the event raised when the view is destroyed or removed from the active form
        /// </summary>
        public IObservable<Unit> Unloaded
        {
            get
            {
                // Same shape as Loaded: subscribing attaches, disposing detaches, and the event
                // arguments are dropped.
                return Observable.FromEventPattern<RoutedEventHandler, RoutedEventArgs>(x => new RoutedEventHandler(x), h => _control.Unloaded += h, h => _control.Unloaded -= h).Select(_ => new Unit());
            }
        }

        /// <summary>
        /// Obversee the event raised when the view is completely realized and loaded for a element named within the view.
        /// </summary>
        /// <param name="name">Name of the element</param>
        /// <returns></returns>
        public IObservable<Unit> GetLoadedForElementName(string name)
        {
            // The name is looked up now, in the control's name scope, not at subscription time; an
            // element added later under this name will not be found by this call.
            var element = _control.FindName(name) as FrameworkElement;
            // A missing name, or a named object that is not a FrameworkElement, fails here rather
            // than yielding an observable that never fires.
            if (element == null)
                throw new ArgumentOutOfRangeException("name", "Control not found");

            return Observable.FromEventPattern<RoutedEventHandler, RoutedEventArgs>(e => new RoutedEventHandler(e), h => element.Loaded += h, h => element.Loaded -= h).Select(_ => new Unit());
        }

        /// <summary>
        /// Observe the event raised when the view is destroyed or removed from the active form for a element named within the view.
        /// </summary>
        /// <param name="name">Name of the element</param>
        /// <returns></returns>
        public IObservable<Unit> GetUnLoadedForElementName(string name)
        {
            // Same lookup and failure rule as GetLoadedForElementName.
            var element = _control.FindName(name) as FrameworkElement;
            if (element == null)
                throw new ArgumentOutOfRangeException("name", "Control not found");

            return Observable.FromEventPattern<RoutedEventHandler, RoutedEventArgs>(e => new RoutedEventHandler(e), h => element.Unloaded += h, h => element.Unloaded -= h).Select(_ => new Unit());
        }
    }
}
