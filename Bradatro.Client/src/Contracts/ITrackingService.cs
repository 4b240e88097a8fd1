/*
 * Declares the analytics logging contract, along with the settings key and the default value,
 * true, for the automatic update setting.
 */
using System.Collections.Generic;
using System.Reactive;
using velneNex.Umbrella;
using Bradatro.Client.Services;

namespace Bradatro.Client.Contracts
{
    public static class UpdateSetting
    {
        public const string AutoUpdateState = "UpgradeService.AutoUpdateState";
        public const bool AutoUpdateDefaultState = true;
    }
    public interface ITrackingService
    {
        IAsyncValue<Unit> LogAction(BradatroAnalyticsActions action, IDictionary<BradatroAnalyticsParameters, int> parameters);
    }
}
