/*
 * Exposes observable streams of drive name strings for creations and deletions, each on a given
 * scheduler.
 */
using System;
using System.Reactive.Concurrency;

namespace ApplicationFramework.Services
{
    public interface IDriveDetectorService
    {
        IObservable<string> ObserveDriveCreations(IScheduler scheduler);

        IObservable<string> ObserveDriveDeletions(IScheduler scheduler);
    }
}
