/*
 * Drives synchronization: it starts on a given scheduler, builds SynchronizationJob arrays from
 * storage items, a default folder and an upload mode, and runs a job. It can also resolve a job
 * automatically, in two variants. It exposes the auto-sync on or off state with a setter, plus a
 * stream of the upload modes of sessions that start, and is disposable.
 */
using System;
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Concurrency;
using ApplicationFramework.Storage;
using velneNex.Umbrella;
using Bradatro.Business.Services;

namespace Bradatro.Business.Contracts.Synchronization
{
    public interface ISynchronizationService : IDisposable
    {
        IAsyncValue<Unit> Start(IScheduler scheduler);
        IAsyncValue<SynchronizationJob[]> BuildSynchronizationJob(IEnumerable<IStorageItem> items, IFolderDescriptor defaultFolder, Constants.UploadMode mode, IEnumerable<FolderSynchronization> folderPrivacies = null);
        IAsyncValue<Unit> Synchronize(SynchronizationJob job);

        IObservable<Boolean> AutosyncState { get; }
        void SetAutosyncState(Boolean enabled);

        IAsyncValue<SynchronizationJob> AutoResolve(SynchronizationJob job);
        IAsyncValue<SynchronizationJob> AutoResolveNonDefault(SynchronizationJob job);

        IObservable<Constants.UploadMode> UploadSessionStarted { get; }
    }
}
