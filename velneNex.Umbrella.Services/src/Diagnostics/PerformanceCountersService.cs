/*
 * Measure looks up or creates the Counter for a name, marks it running and returns a disposable
 * that records the elapsed time when disposed. Counters live in a concurrent dictionary shared by
 * all threads, and each Counter locks itself for every read and write. GenerateReport reads locked
 * copies, so each row reflects a consistent state. After Reset, a measurement already begun still
 * ends on its old counter, which no longer appears in reports.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using velneNex.Umbrella.Concurrency;
using velneNex.Umbrella.Extensions;
using velneNex.Umbrella.Services.Contract.Diagnostics;

namespace velneNex.Umbrella.Services.Diagnostics
{
    /// <summary>
    /// Counts the calls and sums the elapsed time of each named measurement. Work on a foreground
    /// thread counts as main thread work: the UI thread is one, pool and scheduler threads are not.
    /// </summary>
    public class PerformanceCountersService : IPerformanceCountersService
    {
        private readonly ConcurrentDictionary<string, Counter> _counters = new ConcurrentDictionary<string, Counter>();

        public bool IsEnabled { get; set; }

        /// <summary>
        /// The measurement ends when the result is disposed.
        /// </summary>
        public IDisposable Measure(string name)
        {
            var counter = _counters.GetOrAdd(name, _ => new Counter());
            // Taken when the measurement starts, so it reflects the starting thread even if the
            // result is disposed on another thread.
            var onMainThread = !Thread.CurrentThread.IsBackground;
            counter.Begin();
            var stopwatch = Stopwatch.StartNew();
            return new DisposableAction(() => counter.End(stopwatch.Elapsed, onMainThread));
        }

        public void Measure(string name, Action action)
        {
            // Disposal also runs when action throws, so failed calls are counted and timed too.
            using (Measure(name))
            {
                action();
            }
        }

        public void Reset()
        {
            _counters.Clear();
        }

        /// <summary>
        /// One entry per name, the longest total time first; measurements still running are
        /// counted apart.
        /// </summary>
        public CounterReport[] GenerateReport()
        {
            return _counters
                .Select(p => new { Name = p.Key, Counter = p.Value.Snapshot() })
                .OrderByDescending(c => c.Counter.Total)
                .Select(c => new CounterReport
                {
                    Name = c.Name,
                    Details = "Count={0}, Running={1}, Total={2:0} ms, Average={3:0.00} ms, Max={4:0} ms"
                        .InvariantCultureFormat(
                            c.Counter.Count,
                            c.Counter.Running,
                            c.Counter.Total.TotalMilliseconds,
                            c.Counter.Count == 0 ? 0 : c.Counter.Total.TotalMilliseconds / c.Counter.Count,
                            c.Counter.Max.TotalMilliseconds),
                    MainThreadRatio = c.Counter.Total == TimeSpan.Zero ? 0 : c.Counter.MainThread.TotalMilliseconds / c.Counter.Total.TotalMilliseconds
                })
                .ToArray();
        }

        private class Counter
        {
            public int Count;
            public int Running;
            public TimeSpan Total;
            public TimeSpan Max;
            public TimeSpan MainThread;

            public void Begin()
            {
                lock (this) Running++;
            }

            public void End(TimeSpan elapsed, bool onMainThread)
            {
                lock (this)
                {
                    Running--;
                    Count++;
                    Total += elapsed;
                    if (elapsed > Max) Max = elapsed;
                    if (onMainThread) MainThread += elapsed;
                }
            }

            public Counter Snapshot()
            {
                // Copying under the lock means a report never reads the five fields halfway
                // through an End.
                lock (this) return (Counter)MemberwiseClone();
            }
        }
    }
}
