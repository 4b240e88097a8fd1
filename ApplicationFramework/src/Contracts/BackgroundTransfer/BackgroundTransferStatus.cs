/*
 * Immutable snapshot of one transfer's progress that can only be built through the static
 * factories, each of which fixes the state together with the values that fit it. A waiting status
 * leaves both percentages at 0 and StatusCode null. Only the download and complete statuses carry
 * a status code.
 */
namespace ApplicationFramework.Contracts.BackgroundTransfer
{
    public class BackgroundTransferStatus
    {
        public static BackgroundTransferStatus CreateWaiting()
        {
            return new BackgroundTransferStatus
                   {
                       State = TransferState.Waiting
                   };
        }

        public static BackgroundTransferStatus CreateUpload(double uploadPercentage)
        {
            return new BackgroundTransferStatus
                   {
                       State = TransferState.Transferring,
                       UploadPercentage = uploadPercentage,
                   };
        }

        /// <summary>
        /// Reaching the download phase means the upload is over, so UploadPercentage is pinned at 1
        /// whatever was reported before.
        /// </summary>
        public static BackgroundTransferStatus CreateDownload(long? statusCode, double downloadPercentage)
        {
            return new BackgroundTransferStatus
                   {
                       State = TransferState.Transferring,
                       UploadPercentage = 1,
                       DownloadPercentage = downloadPercentage,
                       StatusCode = statusCode
                   };
        }

        /// <summary>
        /// Both percentages are forced to 1, so a finished transfer reads as fully done even when
        /// no progress was ever reported.
        /// </summary>
        public static BackgroundTransferStatus CreateComplete(long? statusCode)
        {
            return new BackgroundTransferStatus
                   {
                       State = TransferState.Complete,
                       StatusCode = statusCode,
                       UploadPercentage = 1,
                       DownloadPercentage = 1,
                   };
        }

        /// <summary>
        /// Private, so the factories are the only way to set State and the percentages together.
        /// </summary>
        private BackgroundTransferStatus()
        {
        }

        public double UploadPercentage { get; private set; }

        public double DownloadPercentage { get; private set; }

        public long? StatusCode { get; private set; }

        public TransferState State { get; private set; }
    }
}
