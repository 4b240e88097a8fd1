/*
 * Extension methods that turn upload, album and error events into analytics entries. Each picks an
 * action name from BradatroAnalyticsActions, sometimes by a flag or enum value, and builds the
 * entry with Log. It adds a Param where a count goes along, and ends with Send.
 */
namespace Bradatro.Business.Extensions.Analytics
{
    using ApplicationFramework.Contracts.Analytics;
    using Bradatro.Client.Services;
    using Bradatro.Entities;


    public static class BradatroAnalyticsExtensions
    {
        public static void LogAutoUploadSetting(this IAnalyticsService analytics, bool setting)
        {
            // true logs AutoUploadActivated and false logs AutoUploadDeactivated, so every call
            // sends exactly one entry.
            analytics.Log(setting ? BradatroAnalyticsActions.AutoUploadActivated.ActionName : BradatroAnalyticsActions.AutoUploadDeactivated.ActionName).Send();
        }

        public static void LogManualUploadSessionStarted(this IAnalyticsService analytics)
        {
            analytics
                .Log(BradatroAnalyticsActions.ManualUploadSessionStarted.ActionName).Send();
        }

        public static void LogAutoUploadSessionStarted(this IAnalyticsService analytics)
        {
            analytics
                .Log(BradatroAnalyticsActions.AutoUploadSessionStarted.ActionName).Send();
        }

        public static void LogAutoUploadMyPicturesFolderAdded(this IAnalyticsService analytics)
        {
            analytics.Log(BradatroAnalyticsActions.MyPicturesAddedToAutoUpload.ActionName).Send();
        }

        /// <summary>
        /// Both branches send an entry; isFirstUx only chooses the first-run variant of the action.
        /// </summary>
        public static void LogAutoUploadMyPicturesFolderRemoved(this IAnalyticsService analytics, bool isFirstUx = false)
        {
            if (isFirstUx)
            {
                analytics.Log(BradatroAnalyticsActions.MyPicturesRemovedFromAutoUploadFirstUx.ActionName).Send();
            }

            else
            {
                analytics.Log(BradatroAnalyticsActions.MyPicturesRemovedFromAutoUpload.ActionName).Send();
            }
        }

        /// <summary>
        /// Sends only when isFirstUx is true; a call with the default false logs nothing.
        /// </summary>
        public static void LogAutoUploadFolderAdded(this IAnalyticsService analytics, bool isFirstUx = false)
        {
            if (isFirstUx)
            {
                analytics.Log(BradatroAnalyticsActions.FolderAddedToAutoUploadFirstUx.ActionName).Send();;
            }
        }

        /// <summary>
        /// As with LogAutoUploadFolderAdded, nothing is sent unless isFirstUx is true.
        /// </summary>
        public static void LogAutoUploadFolderRemoved(this IAnalyticsService analytics, bool isFirstUx = false)
        {
            if (isFirstUx)
            {
                analytics.Log(BradatroAnalyticsActions.FolderRemovedFromAutoUploadFirstUx.ActionName).Send();
            }
        }

        /// <summary>
        /// Only ManualUpload picks the manual action. Because Videos and Desynchronization alias
        /// ManualUpload, they count as manual, while AutoUpload, Photos and FromAutoBackupService
        /// go to the auto action. The count goes in a parameter named by FileCount.ActionName.
        /// </summary>
        public static void LogUploadFileCount(this IAnalyticsService analytics, int fileCount, Constants.UploadMode mode)
        {
            analytics
                .Log(mode == Constants.UploadMode.ManualUpload ? BradatroAnalyticsActions.ManualUploadSessionFileCount.ActionName : BradatroAnalyticsActions.AutoUploadSessionFileCount.ActionName)
                .Param(BradatroAnalyticsParameters.FileCount.ActionName, fileCount)
                .Send();
        }

        /// <summary>
        /// Public and Private map to their own actions; any other PrivacySetting value falls
        /// through to AlbumSetToShared.
        /// </summary>
        public static void LogAlbumPrivacySetting(this IAnalyticsService analytics, PrivacySetting privacy)
        {
            analytics.Log(privacy == PrivacySetting.Public ? BradatroAnalyticsActions.AlbumSetToPublic.ActionName :
                privacy == PrivacySetting.Private ? BradatroAnalyticsActions.AlbumSetToPrivate.ActionName :
                BradatroAnalyticsActions.AlbumSetToShared.ActionName).Send();
        }

        public static void LogFilenameError(this IAnalyticsService analytics)
        {
            analytics.Log(BradatroAnalyticsActions.FilenameError.ActionName).Send();
        }

        /// <summary>
        /// FolderSynchronizationErrorHelper calls this once for each folder path whose album name
        /// differs from its source folder name.
        /// </summary>
        public static void LogAlbumNameError(this IAnalyticsService analytics)
        {
            analytics.Log(BradatroAnalyticsActions.AlbumNameError.ActionName).Send();
        }

        /// <summary>
        /// This and LogMaxNumberOfSubalbumsPerAlbumExceededError are sent by
        /// FolderSynchronizationErrorHelper.LogError, chosen by the error definition's type name.
        /// </summary>
        public static void LogMaxNumberOfFilesPerAlbumExceededError(this IAnalyticsService analytics)
        {
            analytics.Log(BradatroAnalyticsActions.MaxNumberOfFilesPerAlbumExceeded.ActionName).Send();
        }

        public static void LogMaxNumberOfSubalbumsPerAlbumExceededError(this IAnalyticsService analytics)
        {
            analytics.Log(BradatroAnalyticsActions.MaxNumberOfSubalbumsPerAlbumExceeded.ActionName).Send();
        }
    }
}
