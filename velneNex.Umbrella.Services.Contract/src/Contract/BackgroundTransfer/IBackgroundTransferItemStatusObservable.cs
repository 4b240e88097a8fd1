/*
 * Pairs a transfer item with the observable stream of its states.
 */
using System;

namespace velneNex.Umbrella.Services.Contract.BackgroundTransfer
{
  public interface IBackgroundTransferItemStatusObservable : IObservable< BackgroundTransferState >
  {
    IBackgroundTransferItem Item { get; }
  }
}
