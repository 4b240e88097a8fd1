/*
 * Lists transfer states; Pending, Started and Transfering are aliases sharing the values of
 * Waiting and Transferring.
 */
namespace ApplicationFramework.Contracts.BackgroundTransfer
{
    public enum TransferState
    {
        Waiting,

        Paused,

        Transferring,

        Complete,

        Pending = Waiting,

        Started = Transferring,

        Transfering = Transferring
    }
}
