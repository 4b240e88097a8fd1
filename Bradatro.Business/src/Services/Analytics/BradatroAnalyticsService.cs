using System.Linq;
using System.Reactive;
using System.Reflection;
using ApplicationFramework.Contracts.Analytics;
using Bradatro.Client.Contracts;
using Bradatro.Client.Services;
using velneNex.Umbrella;
using velneNex.Umbrella.Extensions;
using velneNex.Umbrella.Logging;

namespace Bradatro.Business.Services.Analytics
{
    /// <summary>
    /// Sends analytics entries to the Bradatro tracking service. Entry and parameter names are the
    /// ActionNames of BradatroAnalyticsActions and BradatroAnalyticsParameters.
    /// </summary>
    public class BradatroAnalyticsService : IAnalyticsService
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly ITrackingService _trackingService;

        public BradatroAnalyticsService(ITrackingService trackingService)
        {
            _trackingService = trackingService;
        }

        /// <summary>
        /// An action the tracking service does not know is dropped, and so is an unknown parameter.
        /// </summary>
        public IAsyncValue<Unit> LogAction(IAnalyticsEntry entry)
        {
            var action = BradatroAnalyticsActions.Find(entry.Name);
            if (action == null)
            {
                _log.Warn("Unknown analytics action '{0}' was not sent.".InvariantCultureFormat(entry.Name));
                return AsyncValue.Return(Unit.Default);
            }

            var parameters = entry.Parameters
                .Select(p => new { Parameter = BradatroAnalyticsParameters.Find(p.Key), p.Value })
                .Where(p => p.Parameter != null)
                .ToDictionary(p => p.Parameter, p => p.Value);

            return _trackingService.LogAction(action, parameters);
        }
    }
}
