/*
 * Passes on source values only while the view model's page is still the current navigation
 * request.
 */
using System;
using System.Reactive.Linq;
using ApplicationFramework.Extensions;
using velneNex.Umbrella.Presentation.Light;
using velneNex.Umbrella.Presentation.Navigation;

namespace Bradatro.Presentation.Privacy
{
    public static class ViewModelBaseExtensions
    {
        public static IObservable<T> CombineIsOnPage<T>(this IObservable<T> source, ViewModelBase viewModel)
        {
            var navigation = viewModel.Services().Navigation;
            // Captured once at call time; after each navigation the current request is compared
            // with it using ==.
            var currentPageRequestInstance = navigation.CurrentRequest;
            var isOnPage = navigation.ObserveNavigated()
                .Select(_ => navigation.CurrentRequest == currentPageRequestInstance)
                .StartWith(viewModel.ThreadPoolScheduler, true);

            // CombineLatest re-emits the last source value on returning to the page;
            // DistinctUntilChanged drops it if it equals the value last forwarded.
            return source.CombineLatest(isOnPage, (settings, isCurrent) => new {Value = settings, IsCurrent = isCurrent})
                .Where(x=>x.IsCurrent)
                .Select(x=>x.Value)
                .DistinctUntilChanged();
        }
    }
}
