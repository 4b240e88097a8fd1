/*
 * Runs a begin/end asynchronous call pair and posts the outcome to an observer through a WPF
 * Dispatcher. The end function runs on whatever thread fires the completion callback; only the
 * observer's OnNext or OnError is queued onto the dispatcher's thread.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using velneNex.Umbrella.Async;
using velneNex.Umbrella.Extensions;

namespace velneNex.Umbrella.Views
{
    public class DispatcherAsyncService : IAsyncService
    {
        public DispatcherAsyncService()
        {
            Dispatcher = DefaultDispatcher;
        }

        public static Dispatcher DefaultDispatcher
        {
            get
            {
                // Without a running Application, this falls back to the calling thread's
                // dispatcher, which WPF creates on demand.
                return Application.Current != null
                    ? Application.Current.Dispatcher
                    : Dispatcher.CurrentDispatcher;
            }
        }

        /// <summary>
        /// Invokes a service method asynchronously.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="begin">The command to start execution.</param>
        /// <param name="end">Completes the command</param>
        /// <param name="callback">Notifies (possibly fails) upon serivce completion.</param>
        public void Invoke<T>(Func<AsyncCallback, object, IAsyncResult> begin, Func<IAsyncResult, T> end, IObserver<T> callback)
        {
            begin
                .Invoke(ar =>
                {
					// A null IAsyncResult is ignored, so the observer is never notified.
					if(ar == null) return;
                    Action notify = null, error = null;
                    try
                    {
                        // An exception from end is caught and delivered as OnError on the
                        // dispatcher, rather than escaping on the completion thread.
                        var value = end(ar);
                        notify = () => callback.OnNext(value);
                    }
                    catch(Exception ex)
                    {
                        error = () => callback.OnError(ex);
                    }
                    if (notify != null)
                        Dispatcher.BeginInvoke(notify);
                    if (error != null)
                        Dispatcher.BeginInvoke(error);
                }, null);
        }

		public Dispatcher Dispatcher { get; set; }
    }
}
