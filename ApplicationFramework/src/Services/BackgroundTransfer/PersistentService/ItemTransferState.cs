/*
 * Lists internal per-item transfer states, including Error, which the public TransferState lacks.
 */
namespace ApplicationFramework.Services.BackgroundTransfer.PersistentService
{
    internal enum ItemTransferState
    {
        Waiting,

        Transfering,

        Completed,

        Error
    }
}
