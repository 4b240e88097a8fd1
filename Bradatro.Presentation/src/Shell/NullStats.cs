/*
 * Supplies background transfer statistics whose every count is a constant zero, so it can stand
 * where a stats source is expected but nothing is tracked.
 */
using System.ComponentModel;
using ApplicationFramework.Contracts.BackgroundTransfer;

namespace Bradatro.Presentation.Shell
{
    class NullStats : IBackgroundTransferStats, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;
        public int InQueueCount
        {
            get { return 0; }
        }

        public int ErrorCount
        {
            get { return 0; }
        }

        public int CompletedCount
        {
            get { return 0; }
        }

        public int CanceledCount
        {
            get { return 0; }
        }

        /// <summary>
        /// Stays zero, matching the four other counts, which also read zero.
        /// </summary>
        public int TotalCount
        {
            get { return 0; }
        }
    }
}
