/*
 * Exposes read-only transfer counters, and through INotifyPropertyChanged lets bound views learn
 * when a count changes.
 */
using System.ComponentModel;

namespace ApplicationFramework.Contracts.BackgroundTransfer
{
    public interface IBackgroundTransferStats : INotifyPropertyChanged
    {
        int InQueueCount
        {
            get;
        }

        int ErrorCount
        {
            get;
        }

        int CompletedCount
        {
            get;
        }

        int CanceledCount
        {
            get;
        }

        int TotalCount
        {
            get;
        }
    }
}
