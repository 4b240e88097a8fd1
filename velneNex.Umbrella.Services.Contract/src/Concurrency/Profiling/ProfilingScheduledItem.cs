/*
 * Tracks the timing and outcome of one item queued on a named scheduler for profiling. An item
 * starts in StillWaiting with the time it was scheduled. ReportBegin stamps the start from the
 * scheduler's own clock. ReportEndNormally, ReportEndWithException and ReportCanceled stamp the
 * end or the cancellation, set the final status and pass the item to the reporter. Delay and
 * Duration are computed from these timestamps on each read, and ToString prints the origin context
 * chain, the scheduler, both timings and the status across two lines.
 */
#region

using System;
using System.Globalization;
using System.Reactive;
using System.Reactive.Concurrency;
using velneNex.Umbrella.Concurrency;

#endregion

namespace velneNex.Umbrella.Services.Concurrency.Profiling
{
  public class ProfilingScheduledItem
  {
    private readonly IProfilingReporter _reporter;
    private readonly SchedulerContext _context;
    private readonly INamedScheduler _scheduler;

    public ProfilingScheduledItem( IProfilingReporter reporter,
                                   SchedulerContext context,
                                   INamedScheduler scheduler,
                                   DateTimeOffset scheduled )
    {
      _reporter = reporter;
      _context = context;
      _scheduler = scheduler;
      Scheduled = scheduled;
      // Every item starts as waiting; only the Report methods move it on.
      Status = ScheduledItemStatus.StillWaiting;
    }

    public SchedulerContext OriginContext
    {
      get { return _context != null ? _context.Origin : null; }
    }

    public INamedScheduler Scheduler
    {
      get { return _scheduler; }
    }

    public DateTimeOffset Scheduled { get; private set; }
    public DateTimeOffset? Executed { get; private set; }
    public DateTimeOffset? Terminated { get; private set; }

    public DateTimeOffset? Canceled { get; private set; }

    public ScheduledItemStatus Status { get; private set; }

    public Exception Exception { get; private set; }

    public TimeSpan? Delay
    {
      // Delay is the time spent queued: scheduled at 10:00:00 and executed at 10:00:02 gives 2
      // seconds, and it stays null until ReportBegin runs.
      get { return Executed.HasValue ? Executed.Value - Scheduled : (TimeSpan?) null; }
    }

    public TimeSpan? Duration
    {
      // Duration runs from the start stamp to the end stamp, so it relies on ReportBegin having
      // set Executed before an end is reported.
      get { return Terminated.HasValue ? Terminated.Value - Executed.Value : (TimeSpan?) null; }
    }

    public void ReportCanceled()
    {
      // A cancel that arrives after a normal finish is ignored, so the finished status and the
      // single reporter call are kept.
      if (Status == ScheduledItemStatus.TerminatedNormally)
        return;

      Canceled = Scheduler.Now;
      // Whether ReportBegin has already stamped Executed decides between a cancel before the run
      // and a cancel during it.
      Status = Executed.HasValue ? ScheduledItemStatus.CanceledAfterBegin : ScheduledItemStatus.Canceled;

      _reporter.ItemCompleted(this);
    }

    public void ReportBegin()
    {
      Executed = Scheduler.Now;
      Status = ScheduledItemStatus.CurrentlyExecuting;
    }


    public void ReportEndWithException(Exception exception)
    {
      Terminated = Scheduler.Now;
      Status = ScheduledItemStatus.Exception;
      Exception = exception;

      _reporter.ItemCompleted(this);
    }

    public void ReportEndNormally()
    {
      Terminated = Scheduler.Now;

      // A run that was cancelled after it began keeps CanceledAfterBegin even when its body ends
      // normally, but the reporter is still notified again.
      if (Status != ScheduledItemStatus.CanceledAfterBegin)
        Status = ScheduledItemStatus.TerminatedNormally;

      _reporter.ItemCompleted(this);
    }

    public override string ToString()
    {
      return string.Format(CultureInfo.InvariantCulture,
                           "{1}==>>[{2}]{0}\t Duration={3}, Delay={4}, Status={5}", Environment.NewLine, OriginContext,
                           Scheduler, Duration, Delay, Status);
    }
  }
}
