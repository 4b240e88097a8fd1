/*
 * Reports whether the album server can be reached. A shared stream reads local network
 * availability one second after subscription, then every ten minutes and on each network
 * availability change event, and passes on only changes. MonitorConnection turns each change into
 * a server test or a plain false.
 */
namespace Bradatro.Business.Services
{
    using System;
    using System.Net.NetworkInformation;
    using System.Reactive.Linq;
    using Client.Contracts;
    using Business.Contracts;
    using velneNex.Umbrella;
    using velneNex.Umbrella.Concurrency;
    using velneNex.Umbrella.Extensions;
    using IScheduler = System.Reactive.Concurrency.IScheduler;

    public class NetworkMonitoringService : INetworkMonitoringService
    {
        private readonly IAlbumService _albumService;
        private readonly ISchedulers _schedulers;
        private readonly IObservable<bool> _connectionMonitor;

        public NetworkMonitoringService(IAlbumService albumService, ISchedulers schedulers)
        {
            _albumService = albumService;
            _schedulers = schedulers;
            // Built once in the constructor, so every MonitorConnection caller shares the same
            // timer and event subscription.
            _connectionMonitor = InitializeMonitoring();
        }

        /// <summary>
        /// Tests the server connection.
        /// </summary>
        public IAsyncValue<bool> TestServerConnection()
        {
            // The server counts as reachable only if the root album id can be resolved and a
            // one-item page of that album loads. A failed album fetch becomes false instead of an
            // error; a failure to get the root id also becomes false.
            return _albumService.GetRootAlbumIdentifier()
                                .SelectMany(rootAlbum => _albumService.GetAlbum(rootAlbum, first: 0, resultsPerPage: 1)
                                                                        .Select(_ => true)
                                                                        .Catch(AsyncValue.Return(false, _schedulers.ThreadPool)))
                                .Catch(AsyncValue.Return(false, _schedulers.ThreadPool))
                                .AsAsyncValue();
        }

        private IObservable<bool> InitializeMonitoring()
        {
            // The first tick comes after one second, then every ten minutes. SelectUnit drops the
            // tick number so that both sources have the same element type and can be merged.
            var timer = Observable.Timer(System.TimeSpan.FromSeconds(1), System.TimeSpan.FromMinutes(10), _schedulers.ThreadPool).SelectUnit();
            var events = Observable.FromEventPattern<NetworkAvailabilityChangedEventHandler, NetworkAvailabilityEventArgs>(
                            handler => NetworkChange.NetworkAvailabilityChanged += handler,
                            handler => NetworkChange.NetworkAvailabilityChanged -= handler).SelectUnit();

            // DistinctUntilChanged suppresses repeated readings, so a tick that finds the same
            // state emits nothing. Publish with RefCount connects on the first subscriber and
            // detaches from the timer and the event when the last subscriber leaves.
            return Observable.Merge(timer, events, _schedulers.ThreadPool)
                .Select(_ => NetworkInterface.GetIsNetworkAvailable())
                .DistinctUntilChanged()
                .Publish()
                .RefCount();
        }

        public IObservable<bool> MonitorConnection()
        {
            // A true reading starts a full server check, so a machine that has a network but
            // cannot reach the server still yields false.
            return _connectionMonitor.SelectMany(connected => connected
                                                                ? TestServerConnection()
                                                                : Observable.Return(false, _schedulers.ThreadPool));
        }
    }
}
