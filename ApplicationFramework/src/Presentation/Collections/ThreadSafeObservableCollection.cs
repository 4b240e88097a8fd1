/*
 * Extends ObservableCollection so that its change notifications are raised through a
 * caller-supplied IScheduler. If that scheduler is a DispatcherScheduler and the calling thread
 * already owns its dispatcher, events are raised inline; otherwise they are queued on the
 * scheduler. DeferRefresh suppresses collection-changed events until the returned object ends the
 * deferral, which then raises one Reset so listeners rebuild from the current contents.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Collections.Specialized;
using System.Reactive.Concurrency;
using System;
using velneNex.Umbrella.Extensions;

namespace ApplicationFramework.Presentation.Collections
{
    public class ThreadSafeObservableCollection<T> : ObservableCollection<T>
    {
        private readonly IScheduler _scheduler;

        public ThreadSafeObservableCollection(IScheduler scheduler)
        {
            _scheduler = scheduler;
        }

        bool _isDeferred;
        public IDisposable DeferRefresh()
        {
            _isDeferred = true;
            return new Action(() =>
            {
                _isDeferred = false;
                OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
            }).ToDisposable();
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {                         
            // Events raised during a deferral are dropped, not queued, so the Reset at the end of
            // DeferRefresh is the only signal listeners get for those changes.
            if (!_isDeferred)
            {
                if (_scheduler is DispatcherScheduler && ((DispatcherScheduler)_scheduler).Dispatcher.CheckAccess())
                {
                    base.OnCollectionChanged(e);
                }
                else
                {
                    // Any scheduler other than a DispatcherScheduler always goes through Schedule,
                    // even when the caller is already on a suitable thread.
                    _scheduler.Schedule(() => base.OnCollectionChanged(e));
                }                
            }
        }

        /// <summary>
        /// Property notifications such as Count are never held back by DeferRefresh; they only
        /// follow the same inline-or-schedule rule.
        /// </summary>
        protected override void OnPropertyChanged(PropertyChangedEventArgs e)
        {           
            if (_scheduler is DispatcherScheduler && ((DispatcherScheduler)_scheduler).Dispatcher.CheckAccess())
            {
                base.OnPropertyChanged(e);
            }
            else
            {
                _scheduler.Schedule(() => base.OnPropertyChanged(e));
            }            
        }
    }
}
