/*
 * Declares a messaging service where each view model type is registered with a view factory plus
 * complete and cancel callbacks. ShowAsync later yields a MessaggingResult for a view model.
 */
using System;
using System.Windows;
using velneNex.Umbrella;
using velneNex.Umbrella.Concurrency;
using System.Reactive;

namespace ApplicationFramework.Contracts.Messaging
{
    public enum MessaggingResult
    {
        Complete,
        Cancel,
        /// <summary>
        /// Ok and OK share the value of Complete.
        /// </summary>
        Ok = Complete,
        OK = Complete
    }
    
    public interface IAsyncMessagingService
    {
        IAsyncValue<MessaggingResult> ShowAsync<TViewModel>(ISchedulers schedulers, TViewModel viewModel);

        /// <summary>
        /// Returns the service type, so registrations can be chained.
        /// </summary>
        IAsyncMessagingService Register<TViewModel, TView>(
            Func<TView> viewFactory, 
            Func<TViewModel, IAsyncValue<Unit>> complete, 
            Func<TViewModel, IAsyncValue<Unit>> cancel)
            where TView : FrameworkElement;
    }
}
