using System;
using System.Reactive.Concurrency;

namespace velneNex.Umbrella.Presentation.Navigation
{
    /// <summary>
    /// Navigation controller that also exposes its history, its scheduler and whether it can go
    /// back.
    /// </summary>
    public interface IExtendedNavigationController<TPage> : INavigationController<TPage>
    {
        NavigationHistory History { get; }

        IObservable<NavigatingEventArgs<TPage>> OnNavigating { get; }

        /// <summary>
        /// The scheduler navigation runs on.
        /// </summary>
        IScheduler Scheduler { get; }

        IObservable<bool> CanGoBack { get; }

        void NavigateTo(Uri uri, Object entity);

        void NavigateTo(TPage name, Object entity);

        /// <summary>
        /// Tells whether a back entry was removed.
        /// </summary>
        new bool RemovePrevious();

        void Refresh();

        string Id { get; }

        object SaveState();

        void LoadState(object state);
    }
}
