using velneNex.Umbrella.Presentation.Light;
using System;
using System.Reactive;

namespace ApplicationFramework.Presentation.OVM
{
    /// <summary>
    /// Sets up an observable view model, then builds it with ToViewModel.
    /// </summary>
    public interface IObservableViewModelBuilder<TSource>
    {
        /// <summary>
        /// Name of the OVM
        /// </summary>
        string Name { get; set; }

        /// <summary>
        /// Function to generate a IObservable to subscribe to
        /// </summary>
        Func<IObservable<TSource>> SourceSelector { get; set; }

        /// <summary>
        /// Function to customize how to subscribe to the custom IObservable
        /// </summary>
        Func<Func<IObservable<TSource>>, IObserver<IValueContext<TSource>>, IDisposable> SubscribeBehavior { get; set; }
        
        /// <summary>
        /// Creates the view model
        /// </summary>
        IObservableViewModel<TSource> ToViewModel();
    }
}
