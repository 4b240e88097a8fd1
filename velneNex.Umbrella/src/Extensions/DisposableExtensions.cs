using System;
using System.Reactive.Disposables;

namespace velneNex.Umbrella.Extensions
{
    public static class DisposableExtensions
    {
        /// <summary>
        /// Adds the item to the composite, so it is disposed with it, and returns the item.
        /// </summary>
        public static T DisposeWith<T>(this T disposable, CompositeDisposable disposables) where T : IDisposable
        {
            disposables.Add(disposable);
            return disposable;
        }

        /// <summary>
        /// Disposes the item when it is not null.
        /// </summary>
        public static void SafeDispose(this IDisposable disposable)
        {
            if (disposable != null)
                disposable.Dispose();
        }

        /// <summary>
        /// A handle that runs the action on its first Dispose.
        /// </summary>
        public static IDisposable ToDisposable(this Action action)
        {
            return Disposable.Create(action);
        }
    }
}
