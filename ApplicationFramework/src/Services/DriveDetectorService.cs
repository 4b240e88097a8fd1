/*
 * Turns WMI notifications about logical disks appearing or disappearing into observable streams of
 * drive root paths. Both public methods share one private pipeline that differs only in the WMI
 * event class it watches. Each subscription builds and starts its own watcher, polled at
 * one-second intervals, and delivers items on the caller's scheduler. Each event's target instance
 * is reduced to its device ID, given a trailing backslash, passed through a helper and cut to its
 * path root.
 */
using System;
using System.IO;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using ApplicationFramework.Utils;
using velneNex.Umbrella.Extensions;
using System.Management;

namespace ApplicationFramework.Services
{
    public class DriveDetectorService : IDriveDetectorService
    {
        /// <summary>
        /// These are WMI's intrinsic event classes for instance creation and deletion, used as the
        /// event class of the query.
        /// </summary>
        private const string _creation = "__InstanceCreationEvent";
        private const string _deletion = "__InstanceDeletionEvent";

        public IObservable<string> ObserveDriveCreations(IScheduler scheduler)
        {
            // Each call returns a cold stream, so no watcher exists until something subscribes.
            return ObserveDiskEvent(_creation, scheduler);
        }

        public IObservable<string> ObserveDriveDeletions(IScheduler scheduler)
        {
            return ObserveDiskEvent(_deletion, scheduler);
        }

        /// <summary>
        /// Defer creates a new WMI watcher for each subscription, and Finally stops it when that
        /// subscription ends.
        /// </summary>
        private IObservable<string> ObserveDiskEvent(string eventClassName, IScheduler scheduler)
        {
            return Observable.Defer(() =>
                                    {
                                        var connection = new ConnectionOptions()
                                                         {
                                                             EnablePrivileges = true
                                                         };
                                        // The event query runs in the root\CIMV2 namespace, where
                                        // Win32_LogicalDisk is found.
                                        var scope = new ManagementScope(@"root\CIMV2", connection);
                                        // WMI checks for changes within the one-second interval,
                                        // and the condition keeps only events whose target is a
                                        // logical disk.
                                        var query = new WqlEventQuery()
                                                    {
                                                        EventClassName = eventClassName,
                                                        WithinInterval = new TimeSpan(0, 0, 1),
                                                        Condition = @"TargetInstance ISA 'Win32_LogicalDisk'"
                                                    };

                                        var watcher = new ManagementEventWatcher(scope, query);
                                        // The watcher is started before the handler is attached,
                                        // so an event raised in between can be missed.
                                        watcher.Start();

                                        // Finally runs Stop when the subscription is disposed,
                                        // completes or fails. For example, a device ID of "E:"
                                        // becomes "E:\" before reaching the helper, and
                                        // Path.GetPathRoot keeps only the root of its result.
                                        return Observable.FromEventPattern<EventArrivedEventHandler, EventArrivedEventArgs>(h => watcher.EventArrived += h, h => watcher.EventArrived -= h)
                                                         .ObserveOn(scheduler)
                                                         .Finally(() => watcher.Stop())
                                                         .Select(args => args.EventArgs.NewEvent.Properties["TargetInstance"])
                                                         .Trim()
                                                         .Select(p => ((ManagementBaseObject)p.Value).Properties["DeviceId"].Value)
                                                         .Trim()
                                                         .Select(deviceId => Path.GetPathRoot(FullQualifiedPathHelper.GetFullyQualifiedPath(deviceId.ToString() + @"\")));
                                    });
        }
    }
}
