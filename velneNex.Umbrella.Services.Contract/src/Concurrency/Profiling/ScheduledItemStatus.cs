/*
 * Lists the states of a profiled item; Terminated is only another name for TerminatedNormally (1).
 */
namespace velneNex.Umbrella.Services.Concurrency.Profiling
{
  public enum ScheduledItemStatus : byte
  {
    StillWaiting = 0,
    TerminatedNormally = 1,
    Terminated = TerminatedNormally,
    Canceled = 100,
    CanceledAfterBegin = 101,
    Exception = 200,
    CurrentlyExecuting = 255
  }
}
