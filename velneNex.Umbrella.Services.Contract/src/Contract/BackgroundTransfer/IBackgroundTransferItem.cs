/*
 * Describes one transfer: its target Uri, method, headers, extra data, scope and timestamps, plus
 * the providers for upload and download content. Enqueue yields an observable of its transfer
 * states. Enqueue, Cancel and Remove are all asynchronous and run on the scheduler they are given.
 */
#region

using System;
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Concurrency;

#endregion

namespace velneNex.Umbrella.Services.Contract.BackgroundTransfer
{
  public interface IBackgroundTransferItem
  {
    string Id { get; }
    string Uri { get; }
    DateTime? EnqueuedDate { get; }
    DateTime? LastUpdateDate { get; }
    string Scope { get; }
    string Method { get; set; }
    IDictionary< string, string > ExtraData { get; }
    TransferPreference TransferPreference { get; set; }
    IDictionary< string, string > Headers { get; }
    IStreamProvider UploadContent { get; set; }
    IStreamProvider DownloadContent { get; set; }
    IAsyncValue< IObservable< BackgroundTransferState > > Enqueue( IScheduler scheduler );
    IAsyncValue< Unit > Cancel( IScheduler scheduler );
    IAsyncValue< Unit > Remove( IScheduler scheduler );
  }
}
