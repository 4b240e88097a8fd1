/*
 * Holds an immutable snapshot of a transfer's progress and can only be built through its
 * factories. Waiting leaves both percentages at 0. Upload sets only the upload share. Download
 * marks the upload as fully done with 1 and records the status code. Complete sets both shares to
 * 1.
 */
#region


#endregion

namespace velneNex.Umbrella.Services.Contract.BackgroundTransfer
{
  public class BackgroundTransferState
  {
    public static BackgroundTransferState CreateWaiting()
    {
      return new BackgroundTransferState
             {
               State = TransferState.Waiting
             };
    }

    public static BackgroundTransferState CreateUpload(double uploadPercentage)
    {
      return new BackgroundTransferState
             {
               State = TransferState.Transferring,
               UploadPercentage = uploadPercentage,
             };
    }

    public static BackgroundTransferState CreateDownload(long? statusCode, double downloadPercentage)
    {
      return new BackgroundTransferState
             {
               State = TransferState.Transferring,
               UploadPercentage = 1,
               DownloadPercentage = downloadPercentage,
               StatusCode = statusCode
             };
    }

    public static BackgroundTransferState CreateComplete(long? statusCode)
    {
      return new BackgroundTransferState
             {
               State = TransferState.Complete,
               StatusCode = statusCode,
               UploadPercentage = 1,
               DownloadPercentage = 1,
             };
    }

    /// <summary>
    /// The private constructor forces callers through the factories, so every state has a matching
    /// set of fields.
    /// </summary>
    private BackgroundTransferState()
    {
    }

    public double UploadPercentage { get; private set; }

    public double DownloadPercentage { get; private set; }

    public long? StatusCode { get; private set; }

    public TransferState State { get; private set; }
  }
}
