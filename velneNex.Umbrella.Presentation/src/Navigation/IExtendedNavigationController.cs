using System;

namespace velneNex.Umbrella.Presentation.Navigation
{
    /// <summary>
    /// Navigation controller that also exposes its history, tells of each navigation before it
    /// happens and whether it can go back.
    /// </summary>
    public interface IExtendedNavigationController<TPage> : INavigationController<TPage>
    {
        NavigationHistory History { get; }

        IObservable<NavigatingEventArgs<TPage>> OnNavigating { get; }

        IObservable<bool> CanGoBack { get; }

        /// <summary>
        /// Tells whether a back entry was removed.
        /// </summary>
        new bool RemovePrevious();
    }
}
