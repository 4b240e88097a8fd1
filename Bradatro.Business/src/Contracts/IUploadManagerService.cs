/*
 * Controls uploads through five operations: start monitoring, pause, resume, retry and refresh,
 * each returning an IAsyncValue of Unit. Pause, resume and retry take the IScheduler to use. Two
 * streams report the service state and the account storage status.
 */
using System.Reactive.Concurrency;
using System.Reactive;
using System;
using ApplicationFramework.Contracts.BackgroundTransfer;
using velneNex.Umbrella;
using Bradatro.Business.Services;

namespace Bradatro.Business.Contracts
{
    public interface IUploadManagerService
    {
        IAsyncValue<Unit> StartMonitoringUploads();
        IAsyncValue<Unit> Pause(IScheduler scheduler);
        IAsyncValue<Unit> Resume(IScheduler scheduler);
        IObservable<ServiceState> UploadStatus { get; }
        IObservable<Services.AccountStorageStatus.StorageStatus> StorageState { get; }
        IAsyncValue<Unit> Retry(IScheduler scheduler);
        IAsyncValue<Unit> Refresh();
    }
}
