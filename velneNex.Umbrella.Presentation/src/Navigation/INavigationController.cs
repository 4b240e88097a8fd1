/*
 * Declares page navigation keyed by a page type TPage. Pages are registered against URI strings,
 * then reached by page or by URI with an optional entity and string key-value parameters. Progress
 * is reported through observables and through events, and three of those events are marked
 * obsolete in favour of the observables. The controller also exposes the current and previous
 * requests, back-stack operations, and builders for NavigationRequest values.
 */
using System;
using System.Collections.Generic;
using System.Reactive;


namespace velneNex.Umbrella.Presentation.Navigation
{
    public interface INavigationController<TPage>
    {
        void Register(TPage name, String pageUri);

        IEnumerable<PageRegistration<TPage>> Registrations { get; }

        /// <summary>
        /// Navigates to media described by a URI.  
        /// </summary>
        /// <param name="uri"></param>
        void NavigateTo(Uri uri);

        
        void NavigateTo(Uri uri, Object entity, params KeyValuePair<String, string>[] parameters);

        /// <summary>
        /// Navigates to media described by a page enum. 
        /// This navigation will allow for the back button to take user to the the previous one.
        /// </summary>
        /// <param name="name"></param>
        void NavigateTo(TPage name, Object entity = null, params KeyValuePair<String, string>[] parameters);

        /// <summary>
        /// The BackStrategy values are Standard (also named KeepBackStackIntact), NoParameters and
        /// NoBack.
        /// </summary>
        void NavigateTo(TPage name, BackStrategy backStrategy, Object entity, params KeyValuePair<String, string>[] parameters);

        IObservable<NavigatingToEventArgs<TPage>> ObserveNavigating { get; }

        IObservable<NavigatedToEventArgs<TPage>> ObserveNavigated { get; }

        void GoBack();

        void RemovePrevious();

        NavigationRequest CurrentRequest { get; }

        NavigationRequest PreviousRequest { get; }

        /// <summary>
        /// Both overloads return IObservable&lt;Unit&gt;, a signal that carries no data: one
        /// identifies the page by its request and the other by TPage.
        /// </summary>
        IObservable<Unit> AsPageLeftHistory(NavigationRequest navigationRequest);

        IObservable<Unit> AsPageLeftHistory(TPage page);
        
        NavigationRequest CreateNavigationRequest(TPage name, params KeyValuePair<String, string>[] parameters);

        NavigationRequest CreateNavigationRequest(TPage name, Object entity, params KeyValuePair<String, string>[] parameters);

        [Obsolete("Use ObserveNavigated")]
        event EventHandler<NavigatedToEventArgs<TPage>> NavigatedTo;

        [Obsolete("Use ObserveNavigating")]
        event EventHandler<EventArgs> Navigating;

        [Obsolete("Use ObserveNavigated")]
        event EventHandler<EventArgs> Navigated;

        event EventHandler<EventArgs> NavigationFailed;
        
        event EventHandler<EventArgs> FragmentNavigation;
        
        event EventHandler<EventArgs> NavigationStopped;
    }
}
