/*
 * Logs each completed scheduled item, and each named step, on a logging scheduler, picking the log
 * level from how long the item waited and how long it ran. Items that did not terminate normally
 * are logged as warnings. Terminated items are logged as errors when the delay or the duration is
 * above the error limit, as warnings when either is above the warning limit, and as info
 * otherwise.
 */
using System;
using System.Globalization;
using System.Reactive.Concurrency;
using velneNex.Umbrella.Extensions;

namespace velneNex.Umbrella.Services.Concurrency.Profiling
{
    public class DebugOutputProfilingReporter : IProfilingReporter
    {
        private readonly IScheduler _loggingScheduler;
        private readonly TimeSpan _maxDurationWarning;
        private readonly TimeSpan _maxDurationError;

        public DebugOutputProfilingReporter(IScheduler loggingScheduler, TimeSpan? maxDurationWarning = null, TimeSpan? maxDurationError = null)
        {
            if (loggingScheduler == null) throw new ArgumentNullException("loggingScheduler");

            _loggingScheduler = loggingScheduler;
            // The defaults are 0.5 seconds for a warning and 1 second for an error.
            _maxDurationWarning = maxDurationWarning ?? TimeSpan.FromSeconds(0.5);
            _maxDurationError = maxDurationError ?? TimeSpan.FromSeconds(1);
        }

        public void ItemCompleted(ProfilingScheduledItem item)
        {
            if (item == null) return;
            Scheduler.Schedule(_loggingScheduler, () =>
            {
                var message = "PR: " + item;
                var log = this.Log();
                // When no logger is available the item is dropped without logging.
                if (log == null) return;
                if (item.Status == ScheduledItemStatus.Terminated)
                {
                    // Both comparisons are strict: a delay of 0.2 s with a duration of 0.7 s is a
                    // warning, a duration of 1.2 s is an error, and exactly 0.5 s is still info.
                    if (item.Delay.Value > _maxDurationWarning || item.Duration.Value > _maxDurationWarning)
                    {
                        if (item.Delay.Value > _maxDurationError || item.Duration.Value > _maxDurationError)
                        {
                            log.Error(message);
                        }
                        else
                        {
                            log.Warn(message);
                        }
                    }
                    else log.Info(message);
                }
                else log.Warn(message);
            });
        }

        public void MarkStepCompleted(string name)
        {
            Scheduler.Schedule(_loggingScheduler, () =>
            {
                var message = string.Format(CultureInfo.InvariantCulture, "================= >>>> PROFILING STEP \"{0}\" REACHED", name);

                this.Log().Info(message);
            });
        }
    }
}
