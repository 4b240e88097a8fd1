using System;

namespace ApplicationFramework.Presentation.OVM
{
    /// <summary>
    /// A view model over an observable source; disposing it ends its subscriptions.
    /// </summary>
    public interface IObservableViewModel : IDisposable
    {
    }

    public interface IObservableViewModel<TValue> : IObservableViewModel, IObservable<TValue>
    {
    }
}
