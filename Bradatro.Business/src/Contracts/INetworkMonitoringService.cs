/*
 * Offers a one-time test of the server connection and an ongoing stream of connection state as
 * booleans.
 */
using System;
using velneNex.Umbrella;

namespace Bradatro.Business.Contracts
{
    public interface INetworkMonitoringService
    {
        IAsyncValue<bool> TestServerConnection();
        IObservable<bool> MonitorConnection();
    }
}
