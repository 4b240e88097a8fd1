/*
 * Adds a string-URL overload of NavigateTo; new Uri throws UriFormatException unless the string is
 * a valid absolute URI.
 */
using System;
using System.Reactive.Concurrency;

namespace Bradatro.Business.Contracts
{
    using System.Reactive;
    using velneNex.Umbrella;

    public static class BrowserExtensions
    {
        public static IAsyncValue<Unit> NavigateTo(this IBrowserService browser, string url, IScheduler scheduler)
        {
            return browser.NavigateTo(new Uri(url), scheduler);
        }
    }
}
