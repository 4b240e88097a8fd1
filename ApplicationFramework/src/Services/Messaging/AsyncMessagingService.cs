using System;
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reflection;
using System.Windows;
using ApplicationFramework.Contracts.Messaging;
using velneNex.Umbrella;
using velneNex.Umbrella.Concurrency;
using velneNex.Umbrella.Extensions;
using velneNex.Umbrella.Logging;

namespace ApplicationFramework.Services.Messaging
{
    /// <summary>
    /// Shows the view registered for a view-model type through the display strategies of its
    /// factory. The view is built on the dispatcher and the outcome is awaited on the thread pool.
    /// </summary>
    public class AsyncMessagingService : IAsyncMessagingService
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly IAsyncMessaginServiceDisplayStrategyFactory _displayStrategyFactory;
        private readonly IDictionary<Type, Registration> _registeredTypes = new Dictionary<Type, Registration>();

        public AsyncMessagingService(IAsyncMessaginServiceDisplayStrategyFactory displayStrategyFactory)
        {
            _displayStrategyFactory = displayStrategyFactory;
        }

        /// <summary>
        /// The first of the view model's complete, its cancel and the end of the display decides
        /// the result: Complete, Cancel and Cancel. The lookup uses the static type TViewModel; an
        /// unregistered type logs an error and yields no result.
        /// </summary>
        public IAsyncValue<MessaggingResult> ShowAsync<TViewModel>(ISchedulers schedulers, TViewModel viewModel)
        {
            Registration registration;
            lock (_registeredTypes)
            {
                _registeredTypes.TryGetValue(typeof(TViewModel), out registration);
            }

            if (registration == null)
            {
                _log.ErrorFormat("MESSAGING: Cannot find view type for {0}", typeof(TViewModel));
                return AsyncValue.Empty<MessaggingResult>(schedulers.ThreadPool);
            }

            return AsyncValue.DeferredStart(() =>
                {
                    var view = registration.ViewFactory();
                    view.DataContext = viewModel;
                    return view;
                }, schedulers.Dispatcher)
                .ObserveOn(schedulers.ThreadPool)
                .SelectMany(view => Observable.Merge(schedulers.ThreadPool,
                                                     registration.Complete(viewModel).Select(_ => MessaggingResult.Complete),
                                                     registration.Cancel(viewModel).Select(_ => MessaggingResult.Cancel),
                                                     _displayStrategyFactory.Create(schedulers, view).ShowAndWaitForExit().Select(_ => MessaggingResult.Cancel))
                                              .Take(1)
                                              .Finally(() => schedulers.Dispatcher.Schedule(() =>
                                              {
                                                  // A view given its own data context meanwhile keeps it.
                                                  if (Equals(viewModel, view.DataContext))
                                                  {
                                                      view.DataContext = null;
                                                  }
                                              })))
                .AsAsyncValue();
        }

        /// <summary>
        /// Registering a view-model type again replaces the earlier view.
        /// </summary>
        public IAsyncMessagingService Register<TViewModel, TView>(Func<TView> viewFactory, Func<TViewModel, IAsyncValue<Unit>> complete, Func<TViewModel, IAsyncValue<Unit>> cancel)
            where TView : FrameworkElement
        {
            _log.InfoFormat("Register view for view model of type {0}", typeof(TViewModel));
            lock (_registeredTypes)
            {
                _registeredTypes[typeof(TViewModel)] = new Registration(() => viewFactory(), vm => complete((TViewModel)vm), vm => cancel((TViewModel)vm));
            }
            return this;
        }

        private class Registration
        {
            public Registration(Func<FrameworkElement> viewFactory, Func<object, IAsyncValue<Unit>> complete, Func<object, IAsyncValue<Unit>> cancel)
            {
                ViewFactory = viewFactory;
                Complete = complete;
                Cancel = cancel;
            }

            public Func<FrameworkElement> ViewFactory { get; private set; }

            public Func<object, IAsyncValue<Unit>> Complete { get; private set; }

            public Func<object, IAsyncValue<Unit>> Cancel { get; private set; }
        }
    }
}
