using System;
using System.Windows.Input;

namespace velneNex.Umbrella.Presentation.Light.Extensions
{
    public interface IAsyncValueViewModel : IDisposable
    {
        /// <summary>
        /// Moves through the AsyncValueDataState values as loading proceeds.
        /// </summary>
        IObservable<AsyncValueDataState> State { get; }

        /// <summary>
        /// Throws on error
        /// </summary>
        ICommand Fetch { get; }

        /// <summary>
        /// Emits each loaded value together with its context.
        /// </summary>
        IObservable<ValueContext> Value { get; }

        IObservable<Exception> Error { get; }


        /// <summary>
        /// Called once the view is ready, so loading can begin where the loading mode makes it wait
        /// for the view.
        /// </summary>
        void ViewInitialized();

        string Name { get; }

        bool IsDisposed { get; }

        /// <summary>
        /// Drops the current value.
        /// </summary>
        void Clear();
    }

    /// <summary>
    /// An async value view model whose values are of type T.
    /// </summary>
    public interface IAsyncValueViewModel<out T> : IAsyncValueViewModel
    {
    }
}
