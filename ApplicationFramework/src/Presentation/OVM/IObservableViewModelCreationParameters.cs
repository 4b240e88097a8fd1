using velneNex.Umbrella.Concurrency;
using velneNex.Umbrella.Presentation.Light;
using System;
using System.Reactive;

namespace ApplicationFramework.Presentation.OVM
{
    /// <summary>
    /// Inputs needed to build an observable view model.
    /// </summary>
    public interface IObservableViewModelCreationParameters<TSource>
    {
        /// <summary>
        /// Scheduler used for dispatching values over UI thread.
        /// </summary>
        ISchedulers Schedulers { get; }

        /// <summary>
        /// Name of the OVM
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Owner of this OVM
        /// </summary>
        ViewModelBase Owner { get; }

        /// <summary>
        /// Function to generate a IObservable to subscribe to
        /// </summary>
        Func<IObservable<TSource>> SourceSelector { get; }

        /// <summary>
        /// Function to customize how to subscribe to the custom IObservable
        /// </summary>
        Func<Func<IObservable<TSource>>, IObserver<IValueContext<TSource>>, IDisposable> SubscribeBehavior { get; }

        /// <summary>
        /// Function that determines the state of the 
        /// IObservableViewModel based on the latest 
        /// IValueContext 
        /// </summary>
        Func<Notification<IValueContext<TSource>>, string> StateSelector { get; }
    }
}
