/*
 * Opens a URL by handing its original string to Process.Start, then returns an already completed
 * value, so callers never wait on the program that was launched.
 */
namespace Bradatro.Business.Services.Browser
{
    using System.Diagnostics;
    using System.Reactive;
    using Business.Contracts;
    using velneNex.Umbrella;
    using IScheduler = System.Reactive.Concurrency.IScheduler;

    public class BrowserService : IBrowserService
    {
        public IAsyncValue<Unit> NavigateTo(System.Uri url, IScheduler scheduler)
        {
            Process.Start(url.OriginalString);
            return AsyncValue.Return(Unit.Default);
        }
    }
}
