/*
 * Wraps a scheduler in a ProfilingScheduler only while profiling is switched on, and otherwise
 * returns the same scheduler unchanged.
 */
using velneNex.Umbrella.Concurrency;

namespace velneNex.Umbrella.Services.Concurrency.Profiling
{
    public static class ProfilingSchedulerExtensions
    {
        public static INamedScheduler Profile(this INamedScheduler scheduler, IProfilingReporter reporter, string name)
        {
            if (!ProfilingScheduler.IsProfilingActive) return scheduler;

            return new ProfilingScheduler(scheduler, reporter, name);
        }
    }
}
