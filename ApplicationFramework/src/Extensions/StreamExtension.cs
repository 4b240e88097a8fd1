using System;
using System.IO;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;

namespace ApplicationFramework.Extensions
{
    public static class StreamExtension
    {
        private const int BufferSize = 64 * 1024;

        /// <summary>
        /// Copies source into destination on the scheduler, one buffer at a time, reporting the
        /// progress after each buffer. When the length of source is unknown the progress stays at
        /// 0 until the copy ends. The streams are closed when the copy ends, fails or is stopped by
        /// an unsubscribe, as the options say.
        /// </summary>
        public static IObservable<Progress> CopyToWithProgress(this Stream source, IScheduler scheduler, Stream destination, StreamCopyOptions options)
        {
            return Observable.Create<Progress>(observer =>
            {
                var cancel = new BooleanDisposable();
                var copy = scheduler.Schedule(() =>
                {
                    Exception error = null;
                    long done = 0;
                    long total = -1;
                    try
                    {
                        if ((options & StreamCopyOptions.ResetSourcePosition) != 0)
                            source.Position = 0;

                        total = source.CanSeek ? source.Length - source.Position : -1;
                        var buffer = new byte[BufferSize];
                        int read;
                        while (!cancel.IsDisposed && (read = source.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            destination.Write(buffer, 0, read);
                            done += read;
                            observer.OnNext(new Progress(done, total));
                        }

                        if (!cancel.IsDisposed)
                        {
                            destination.Flush();
                            if ((options & StreamCopyOptions.ResetTargetPosition) != 0)
                                destination.Position = 0;
                        }
                    }
                    catch (Exception e)
                    {
                        error = e;
                    }
                    finally
                    {
                        // Closed before the end is reported, so whoever continues after it finds
                        // the streams closed.
                        if ((options & StreamCopyOptions.DisposeSource) != 0)
                            source.Dispose();
                        if ((options & StreamCopyOptions.DisposeTarget) != 0)
                            destination.Dispose();
                    }

                    if (cancel.IsDisposed) return;
                    if (error != null)
                    {
                        observer.OnError(error);
                        return;
                    }

                    if (done != total || done == 0)
                        observer.OnNext(new Progress(done, done));
                    observer.OnCompleted();
                });

                return new CompositeDisposable(cancel, copy);
            });
        }

        /// <summary>
        /// Bytes copied so far out of the total; a total below zero means unknown.
        /// </summary>
        public class Progress
        {
            private readonly long _done;
            private readonly long _total;

            public Progress(long done, long total)
            {
                _done = done;
                _total = total;
            }

            /// <summary>
            /// From 0 to 1; a known total of zero counts as done.
            /// </summary>
            public double Percentage
            {
                get
                {
                    if (_total == 0) return 1;
                    return _total < 0 ? 0 : (double)_done / _total;
                }
            }
        }
    }
}
