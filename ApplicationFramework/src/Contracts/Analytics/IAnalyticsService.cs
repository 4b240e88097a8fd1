/*
 * Declares how a usage action is recorded; the asynchronous result carries only Unit.
 */
using System.Reactive;
using velneNex.Umbrella;

namespace ApplicationFramework.Contracts.Analytics
{
    /// <summary>
    /// Records usage actions.
    /// </summary>
    public interface IAnalyticsService
    {
        IAsyncValue<Unit> LogAction(IAnalyticsEntry entry);
    }
}
