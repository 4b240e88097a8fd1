using System;

namespace velneNex.Umbrella.Async
{
    /// <summary>
    /// Runs a Begin/End call pair and reports its result or failure to the observer.
    /// </summary>
    public interface IAsyncService
    {
        void Invoke<T>(Func<AsyncCallback, object, IAsyncResult> begin, Func<IAsyncResult, T> end, IObserver<T> callback);
    }
}
