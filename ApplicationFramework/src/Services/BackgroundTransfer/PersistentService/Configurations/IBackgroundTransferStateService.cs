/*
 * Gets and sets the background transfer ServiceState. Each call returns an IAsyncValue and, unlike
 * the service contract, takes no scheduler.
 */
using velneNex.Umbrella;
using System.Reactive;
using System.Reactive.Linq;
using velneNex.Umbrella.Concurrency;
using System.Reactive.Concurrency;
using ApplicationFramework.Contracts.BackgroundTransfer;

namespace ApplicationFramework.Services.BackgroundTransfer.PersistentService.Configurations
{
    public interface IBackgroundTransferStateService
    {
        IAsyncValue<ServiceState> GetServiceState();

        IAsyncValue<Unit> SetServiceState(ServiceState state);
    }
}
