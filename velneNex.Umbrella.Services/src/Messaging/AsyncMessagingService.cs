/*
 * Shows a view model as a message and yields an async value carrying OK or Cancel. View factories
 * are registered per view model type. ShowAsync builds the view on the dispatcher scheduler and
 * binds the view model as its DataContext. Then, on the background scheduler, it hands the view to
 * a display strategy and gives the view model a fresh controller. Completing through the
 * controller maps to OK, while cancelling or the display exiting maps to Cancel. When the sequence
 * ends, the DataContext is cleared on the dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Windows;
using velneNex.Umbrella.Extensions;
using velneNex.Umbrella.Logging;

namespace velneNex.Umbrella.Services.Messaging
{
    public class AsyncMessagingService : IAsyncMessagingService
    {
        private readonly Func<FrameworkElement, IAsyncMessaginServiceDisplayStrategy> _displayStrategyFactory;
        private readonly IScheduler _dispatcherScheduler;
        private readonly IScheduler _backgroundScheduler;
        private readonly IDictionary<Type, Func<FrameworkElement>> _regiteredTypes = new Dictionary<Type, Func<FrameworkElement>>();

        public AsyncMessagingService(Func<FrameworkElement, IAsyncMessaginServiceDisplayStrategy> displayStrategyFactory, IScheduler dispatcherScheduler, IScheduler backgroundScheduler)
        {
            _displayStrategyFactory = displayStrategyFactory;
            _dispatcherScheduler = dispatcherScheduler;
            _backgroundScheduler = backgroundScheduler;
        }

        public IAsyncValue<MessagingResult> ShowAsync<TViewModel>(TViewModel vm) where TViewModel : IMessagingViewModel
        {
            // Because TViewModel is constrained to IMessagingViewModel, this cast is null only
            // when vm is null. That error is returned as a failing async value rather than thrown.
            var viewModel = vm as IMessagingViewModel;
            if (viewModel == null)
                return Observable.Throw<MessagingResult>(new ArgumentNullException("vm", "ViewModel must not be null, and must implement IMessagingViewModel")).AsAsyncValue();

        
            var modelType = typeof(TViewModel);
            // The lookup uses the static type argument, not the runtime type. A view model
            // registered under its concrete class is therefore not found when passed through an
            // interface or base type.
            Func<FrameworkElement> viewFactory = _regiteredTypes.GetValueOrDefault(modelType);
            if (viewFactory == null)
            {
                this.Log().ErrorFormat("MESSAGING: Cannot find view type for {0}", modelType);
                // An unregistered type is logged and produces an empty result instead of an error.
                return AsyncValue.Empty<MessagingResult>(_backgroundScheduler);
            }
            var viewObservable = AsyncValue
                .DeferredStart(() =>
                {
                    // This runs on the dispatcher scheduler because creating a WPF element and
                    // setting its DataContext need the UI thread.
                    var view = viewFactory();
                    view.DataContext = viewModel;
                    return view;
                }, _dispatcherScheduler)
                .ObserveOn(_backgroundScheduler);

           var observable = viewObservable.SelectMany((FrameworkElement view) =>
           {
                IAsyncMessaginServiceDisplayStrategy displayStrategy = _displayStrategyFactory(view);
                // A new controller for each show, so completing or cancelling one message does not
                // reach another.
                MessagingController controller = new MessagingController();
                viewModel.Controller = controller;

                return Observable
                    .Merge(_backgroundScheduler,
                           controller.CompleteSubject.Select(_ => MessagingResult.OK),
                           controller.CancelSubject.Select(_ => MessagingResult.Cancel),
                           displayStrategy.ShowAndWaitForExit().Select(_ => MessagingResult.Cancel)
                    ).Finally(() =>
                    {
                        //Called on back.. should Schedule on dispatche to avoid racework conditions on viewModel.DataContext
                        _dispatcherScheduler.Schedule(() =>
                        {

                            //Only Clear the DataContext if the DataContext of this view is still the viewModel..  if user set set his own datacontext after the view is shown

                            if (viewModel.Equals(view.DataContext))
                                view.DataContext = null;
                        });
                    });
               

            });
            return observable.AsAsyncValue();
        }

        public AsyncMessagingService Register<TViewModel, TView>(Func<TView> viewFactory) where TViewModel : IMessagingViewModel where TView : FrameworkElement
        {
            var modelType = typeof(TViewModel);
            this.Log().InfoFormat("Register view for view model of type {0}", modelType);
            // Registering the same view model type again replaces the earlier factory. The lambda
            // adapts Func<TView> to Func<FrameworkElement>.
            _regiteredTypes[modelType] = () => viewFactory();
            return this;
        }
    }
}
