/*
 * Declares two maintenance operations on transfers, removing completed ones and retrying failed
 * ones, each returning an IAsyncValue of Unit.
 */
using System.Reactive.Concurrency;
using velneNex.Umbrella;
using velneNex.Umbrella.Concurrency;
using System.Reactive;

namespace ApplicationFramework.Contracts.BackgroundTransfer
{
    public interface IBackgroundTransferStore
    {
        IAsyncValue<Unit> RemoveCompleted(IScheduler scheduler);

        IAsyncValue<Unit> RetryFailedTransfers(IScheduler scheduler);
    }
}
