/*
 * Holds four queue counters and raises PropertyChanged when one changes value. TotalCount is
 * derived from them and raises no event of its own. DeferUpdate calls nest: events resume only
 * when the last open deferral is disposed, and each counter changed meanwhile is then reported
 * once. The lock guards only the deferral state; the counter fields are written outside it, so
 * compound updates must be serialized by callers, as UpdateStats does by locking the instance.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reactive.Disposables;
using ApplicationFramework.Contracts.BackgroundTransfer;

namespace ApplicationFramework.Services.BackgroundTransfer
{
    /// <summary>
    /// Settable queue counters. While an update is deferred, PropertyChanged is held back and raised
    /// once per changed counter when the last deferral is disposed.
    /// </summary>
    public class BackgroundTransferStats : IBackgroundTransferStats
    {
        /// <summary>
        /// Private lock for the deferral state. It is separate from the instance lock UpdateStats
        /// holds around the setters, which then take this one inside it.
        /// </summary>
        private readonly object _gate = new object();
        /// <summary>
        /// A set, so a counter changed several times during a deferral is reported only once.
        /// </summary>
        private readonly HashSet<string> _deferredProperties = new HashSet<string>();
        private int _deferCount;

        private int _inQueueCount;
        private int _errorCount;
        private int _completedCount;
        private int _canceledCount;

        public event PropertyChangedEventHandler PropertyChanged;

        public int InQueueCount
        {
            get { return _inQueueCount; }
            set { SetCount(ref _inQueueCount, value, "InQueueCount"); }
        }

        public int ErrorCount
        {
            get { return _errorCount; }
            set { SetCount(ref _errorCount, value, "ErrorCount"); }
        }

        public int CompletedCount
        {
            get { return _completedCount; }
            set { SetCount(ref _completedCount, value, "CompletedCount"); }
        }

        public int CanceledCount
        {
            get { return _canceledCount; }
            set { SetCount(ref _canceledCount, value, "CanceledCount"); }
        }

        public int TotalCount
        {
            get { return InQueueCount + ErrorCount + CompletedCount + CanceledCount; }
        }

        public IDisposable DeferUpdate()
        {
            lock (_gate)
                _deferCount += 1;

            // Disposing the returned object undoes one DeferUpdate. With two nested deferrals, the
            // first dispose brings the count to 1 and raises nothing; the second flushes.
            return Disposable.Create(() =>
                                     {
                                         string[] changedProperties;
                                         lock (_gate)
                                         {
                                             _deferCount -= 1;
                                             // Outer deferrals are still open, so pending names
                                             // wait for them.
                                             if (_deferCount > 0) return;

                                             // Copied and cleared under the lock, then raised
                                             // outside it, so handlers may set counters or defer
                                             // again without touching the set mid-iteration.
                                             changedProperties = _deferredProperties.ToArray();
                                             _deferredProperties.Clear();
                                         }

                                         foreach (var propertyName in changedProperties)
                                             RaisePropertyChanged(propertyName);
                                     });
        }

        private void SetCount(ref int field, int value, string propertyName)
        {
            // A same-value set records nothing. Within a deferral, InQueueCount going 0, 1, 0
            // still reports InQueueCount once, even though the net value is unchanged.
            if (field == value) return;
            field = value;

            lock (_gate)
            {
                if (_deferCount > 0)
                {
                    _deferredProperties.Add(propertyName);
                    return;
                }
            }

            // Raised on the thread that set the counter.
            RaisePropertyChanged(propertyName);
        }

        private void RaisePropertyChanged(string propertyName)
        {
            // Read into a local so a handler removed between the check and the call cannot cause a
            // null call.
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
