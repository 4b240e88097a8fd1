namespace Bradatro.Business.Services.BackgroundTransferState
{
    using ApplicationFramework.Contracts.BackgroundTransfer;
    using ApplicationFramework.Services.BackgroundTransfer.PersistentService.Configurations;
    using Contracts;
    using velneNex.Umbrella;
    using velneNex.Umbrella.Extensions;
    using System.Reactive;

    public class TransferStateService : IBackgroundTransferStateService
    {
        /// <summary>
        /// Storage key for the persisted state; renaming it would lose the state already saved
        /// under the old key.
        /// </summary>
        private const string ServiceStateKey = "BackgroundTransfer.TransferState";
        private readonly ISettingsService _settingsService;

        public TransferStateService(ISettingsService settingsService)
        {
            _settingsService = settingsService;
        }

        /// <summary>
        /// Returns the current state of the Background Transfer Service.
        /// </summary>
        /// <returns>The Service state.</returns>
        public IAsyncValue<ServiceState> GetServiceState()
        {
            // When nothing has been stored yet, Unknown is returned, so callers must treat Unknown
            // as "never set", not as an error.
            return _settingsService.GetValue(ServiceStateKey, () => ServiceState.Unknown)
                                    .AsAsyncValue();
        }

        /// <summary>
        /// Sets the current state of Background Transfer Service.
        /// </summary>
        /// <param name="state">The state.</param>
        public IAsyncValue<Unit> SetServiceState(ServiceState state)
        {
            return _settingsService.SetValue(ServiceStateKey, state);
        }
    }
}
