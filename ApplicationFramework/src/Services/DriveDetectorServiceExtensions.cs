/*
 * Turns drive arrivals and removals into folder watching scoped to each drive.
 * ObserveDriveCreationsWithInialValues yields one normalised root per drive that is present now or
 * appears later. For each root, SelectMany starts a watcher over only the requested paths on that
 * root, and TakeUntil stops it when ObserveDriveDeletion sees the same root removed. Requested
 * paths and roots both pass through FullQualifiedPathHelper.GetFullyQualifiedPath, so the prefix
 * match compares like with like. The last two methods only swap which service is the extension
 * receiver.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using ApplicationFramework.Contracts;
using ApplicationFramework.Storage;
using ApplicationFramework.Utils;
using velneNex.Umbrella;
using velneNex.Umbrella.Extensions;

namespace ApplicationFramework.Services
{
  public static class DriveDetectorServiceExtensions
  {
    public static IObservable<string> ObserveDriveCreationsWithInialValues(this IDriveDetectorService service, IScheduler scheduler)
    {
      // Drives present at subscription are emitted on the scheduler alongside the detector's
      // arrivals, so callers need no separate query for drives that already exist.
      return Observable.Merge(
        DriveInfo.GetDrives().ToObservable(scheduler).Select(driveInfo => Path.GetPathRoot(FullQualifiedPathHelper.GetFullyQualifiedPath(driveInfo.Name))),
        service.ObserveDriveCreations(scheduler),
        scheduler
      );
    }

    public static IAsyncValue<Unit> ObserveDriveDeletion(this IDriveDetectorService service, string path, IScheduler scheduler)
    {
      // Normalised the same way as the roots emitted above, so that the equality check below can
      // match a root from ObserveDriveCreationsWithInialValues.
      path = Path.GetPathRoot(FullQualifiedPathHelper.GetFullyQualifiedPath(path));

      return service.ObserveDriveDeletions(scheduler).Where(p => Path.GetPathRoot(p) == path).SelectValueUnit();
    }

    public static IObservable<IStorageItem> GetFolderWatcher(this IStorageService storageService, IDriveDetectorService driveService,
      IEnumerable<string> paths, IScheduler scheduler)
    {
      // ToArray runs the native path lookups once here rather than again on every per-volume
      // Where.
      paths = paths.Select(FullQualifiedPathHelper.GetFullyQualifiedPath).ToArray();

      // Only paths starting with the root, ignoring case, are watched; a root of E:\ selects
      // e:\Photos but not F:\Docs.
      return ObserveDriveCreationsWithInialValues(driveService, scheduler)
        .SelectMany(volumeName =>
          storageService.GetFolderWatcher(paths.Where(path => path.StartsWith(volumeName, StringComparison.OrdinalIgnoreCase)), null)
          .TakeUntil(ObserveDriveDeletion(driveService, volumeName, scheduler))
        );
    }

    public static IObservable<IStorageItem> GetFolderWatcherWithStartingFolder(this IStorageService storageService, IDriveDetectorService driveService,
      IEnumerable<string> paths, IScheduler scheduler)
    {
      paths = paths.Select(FullQualifiedPathHelper.GetFullyQualifiedPath).ToArray();

      return ObserveDriveCreationsWithInialValues(driveService, scheduler)
        .SelectMany(
          volumeName => {
            var validPaths = paths.Where(path => path.StartsWith(volumeName, StringComparison.OrdinalIgnoreCase)).ToArray();

            // Each matching folder is fetched once as a starting item, and the watcher is appended
            // as one more source. Merge subscribes to all of these together, so starting items and
            // watch events can interleave. Only the watcher is ended by the drive's deletion.
            return ((IEnumerable<IObservable<IStorageItem>>)validPaths
              .Select(path => storageService.GetFolder(path, null))).Concat(
              storageService.GetFolderWatcher(validPaths, scheduler)
                .TakeUntil(ObserveDriveDeletion(driveService, volumeName, scheduler))
            ).Merge(scheduler);
          }
        );
    }

    public static IObservable<IStorageItem> GetFolderWatcher(this IDriveDetectorService driveService, IStorageService storageService,
      IEnumerable<string> paths, IScheduler scheduler)
    {
      return GetFolderWatcher(storageService, driveService, paths, scheduler);
    }

    public static IObservable<IStorageItem> GetFolderWatcherWithStartingFolder(this IDriveDetectorService driveService, IStorageService storageService,
      IEnumerable<string> paths, IScheduler scheduler)
    {
      return GetFolderWatcherWithStartingFolder(storageService, driveService, paths, scheduler);
    }
  }
}
