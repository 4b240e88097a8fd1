/*
 * Lists the stages of a single transfer.
 */
namespace velneNex.Umbrella.Services.Contract.BackgroundTransfer
{
  public enum TransferState
  {
    Waiting = 0,
    Paused = 1,
    Transferring = 2,
    Complete = 3
  }
}
