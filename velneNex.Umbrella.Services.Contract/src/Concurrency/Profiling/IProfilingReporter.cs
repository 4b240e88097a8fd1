/*
 * Receives each finished profiled item and the name of each completed step.
 */
namespace velneNex.Umbrella.Services.Concurrency.Profiling
{
  public interface IProfilingReporter
  {
    void ItemCompleted( ProfilingScheduledItem item );

    void MarkStepCompleted( string name );
  }
}
