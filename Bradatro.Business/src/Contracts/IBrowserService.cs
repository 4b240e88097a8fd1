/*
 * Declares navigation to a URI, with the caller supplying the IScheduler to use.
 */
using System;
using System.Reactive.Concurrency;
using System.Reactive;
using velneNex.Umbrella;

namespace Bradatro.Business.Contracts
{
    public interface IBrowserService
    {
        IAsyncValue<Unit> NavigateTo(Uri url, IScheduler scheduler);
    }
}
