/*
 * Holds shared settings for uploads and synchronization: attribute and service key names, the
 * media extensions and dialog filters, upload resolutions, album limits with their error codes and
 * messages, and per-mode batch sizes. GetResolutions builds the resolution choices from the size
 * constants. The UploadMode aliases let several mode names share one BatchSizes entry.
 */
namespace Bradatro.Business
{
    using System.Collections.Generic;

    using velneNex.Umbrella.Extensions;

    public static class Constants
    {  
        public const string SynchronizationFullPathAttribute = "Synchronization.FullPath";
        public const string SynchronizationAlbumAttribute = "Synchronization.Album";
        public const string BackgroundTransferState = "BackgroundTransfer.TransferState";
        public const string SynchronizationJobUploadMode = "Synchronization.UploadMode";
        public const string ActivityRollupSinceId = "ActivityRollup.SinceId";
        public const string ActivityRollupStartKey = "ActivityRollup.StartKey";
        public const string RemoteAnalyticsServiceName = "Analytics.RemoteAnalytics";
        
        public const string NotificationMessagingServiceName = "Notification";
        public const string StatusNotificationMessagingServiceName = "Status";

        public const string PopupMessagingServiceName = "Popup";
        public const string StandardWindowServiceName = "Standard";

        /// <summary>
        /// Extensions are stored upper-case with a leading dot, so a caller matching a file's
        /// extension must upper-case it or compare ignoring case, for example with
        /// OrdinalIgnoreCaseComparer.
        /// </summary>
        public static readonly string[] SupportedImageExtensions =
            new[] { ".JPG", ".PNG", ".JPEG", ".BMP", ".GIF" };

        public static readonly string[] SupportedVideoExtensions ={
            ".3G2", ".3GP", ".3GP2", ".3GPP", ".3P",
            ".ASF", ".AVI",
            ".DIVX", ".DV", ".DVX",
            ".FLV", ".GIF",
            ".MOOV", ".MOV", ".MP4",
            ".MPEG4", ".MPG4",
            ".MPE", ".MPEG", ".MPG",
            ".QT",
            ".WMV",
            ".XVID", ".RM"};

        /// <summary>
        /// Lazy iterator that yields Small, Medium, Large and Original in that order, and only
        /// Original depends on isPremium. Each enumeration builds new items, so setting IsAvailable
        /// on one item does not carry into the next enumeration.
        /// </summary>
        public static IEnumerable<ResolutionItem> GetResolutions(bool isPremium)
        {
            yield return new ResolutionItem(Small, true);
            yield return new ResolutionItem(Medium, true);
            yield return new ResolutionItem(Large, true);
            yield return new ResolutionItem(Original, isPremium);
        }

        public class ResolutionItem
        {
            public ResolutionItem(int resolution, bool isAvailable)
            {
                Resolution = resolution;
                IsAvailable = isAvailable;
            }

            public int Resolution { get; private set; }
            public bool IsAvailable { get; set; }
        }

        /// <summary>
        /// Original is 0, unlike the three size constants, and it is the default; GetResolutions
        /// offers it as available only to premium callers.
        /// </summary>
        public const int DefaultPhotoUploadResolution = Original;

        public const int Small = 640;
        public const int Medium = 1024;
        public const int Large = 2048;
        public const int Original = 0;
        public const string SupportedImageFilesFilter = "*.JPG; *.PNG; *.JPEG;*.BMP;*.GIF";
        public const string SupportedVideoFilesFilter = "*.3G2; *.3GP; *.3GP2; *.3GPP; *.3P;*.ASF; *.AVI; *.DIVX; *.DV; *.DVX;*.FLV; *.GIF; *.MOOV; *.MOV; *.MP4;*.MPEG4; *.MPG4; *.MPE; *.MPEG; *.MPG;*.QT; *.WMV; *.XVID; *.RM";
        public const string SupportedMediaFilesFilter = "*.JPG; *.PNG; *.JPEG;*.BMP;*.GIF*.3G2; *.3GP; *.3GP2; *.3GPP; *.3P;*.ASF; *.AVI; *.DIVX; *.DV; *.DVX;*.FLV; *.GIF; *.MOOV; *.MOV; *.MP4;*.MPEG4; *.MPG4; *.MPE; *.MPEG; *.MPG;*.QT; *.WMV; *.XVID; *.RM";
        /// <summary>
        /// Dialog filter made of description|pattern pairs separated by pipes: media files first,
        /// then image files, then video files. The image and video lists repeat the two extension
        /// arrays, so keep them in step.
        /// </summary>
        public const string SupportedFilesFilter = @"Media Files(*.JPG; *.PNG; *.JPEG;*.BMP;*.GIF*.3G2; *.3GP; *.3GP2; *.3GPP; *.3P;*.ASF; *.AVI; *.DIVX; *.DV; *.DVX;*.FLV; *.GIF; *.MOOV; *.MOV; *.MP4;*.MPEG4; *.MPG4; *.MPE; *.MPEG; *.MPG;*.QT; *.WMV; *.XVID; *.RM)|*.JPG; *.PNG; *.JPEG;*.BMP;*.GIF*.3G2; *.3GP; *.3GP2; *.3GPP; *.3P;*.ASF; *.AVI; *.DIVX; *.DV; *.DVX;*.FLV; *.GIF; *.MOOV; *.MOV; *.MP4;*.MPEG4; *.MPG4; *.MPE; *.MPEG; *.MPG;*.QT; *.WMV; *.XVID; *.RM|Image Files(*.JPG; *.PNG; *.JPEG;*.BMP;*.GIF)|*.JPG; *.PNG; *.JPEG;*.BMP;*.GIF|Video Files(*.3G2; *.3GP; *.3GP2; *.3GPP; *.3P;*.ASF; *.AVI; *.DIVX; *.DV; *.DVX;*.FLV; *.GIF; *.MOOV; *.MOV; *.MP4;*.MPEG4; *.MPG4; *.MPE; *.MPEG; *.MPG;*.QT; *.WMV; *.XVID; *.RM)|*.3G2; *.3GP; *.3GP2; *.3GPP; *.3P;*.ASF; *.AVI; *.DIVX; *.DV; *.DVX;*.FLV; *.GIF; *.MOOV; *.MOV; *.MP4;*.MPEG4; *.MPG4; *.MPE; *.MPEG; *.MPG;*.QT; *.WMV; *.XVID; *.RM";

        /// <summary>
        /// Numeric codes for album failures; each one pairs with a message in
        /// BradatroErrorMessages.
        /// </summary>
        public static class BradatroErrorCode
        {
            public const int InvalidAlbumName           = 115;
            public const int InvalidAlbum               = 107;
            public const int AlbumTooDeep               = 166;
        }

        public static class BradatroErrorMessages
        {
            public const string InvalidAlbumNameErrorMessage = "One or more of your albums have an invalid name.\nAlbum name must be between 2 and 50 alphanumeric characters.";
            /// <summary>
            /// The message repeats a limit in prose: its 5 levels matches MaxLevelSubFolder, so
            /// changing one needs the other.
            /// </summary>
            public const string AlbumTooDeepErrorMessage = "One or more album(s) are being uploaded to a level too deep.\nPlease make sure all albums and sub albums are not more than 5 levels deep.";
            public const string InvalidAlbumErrorMessage = "Failed to create an album on the Bradatro server.";
        }

        public const int MaxLevelSubFolder = 5;
        public const int MaxMediaItemsInFolder = 2500;
        public const int MaxSubFoldersAllowed = 200;
        public const int MaxFilePathLength = 260;

        /// <summary>
        /// Built once during static initialization from the template and MaxFilePathLength, so it
        /// follows that constant, unlike the album messages.
        /// </summary>
        public static string IgnoreMessage = "Certain files have been ignored as they have paths that exceed {0} characters".
            InvariantCultureFormat(MaxFilePathLength);

        /// <summary>
        /// Aliases share values: FromAutoBackupService and Photos equal AutoUpload, while Videos
        /// and Desynchronization equal ManualUpload. The enum therefore has only two distinct
        /// values, and a switch or dictionary sees an alias as its base member.
        /// </summary>
        public enum UploadMode
        {
            ManualUpload,
            AutoUpload,
            FromAutoBackupService = AutoUpload,
            Photos = AutoUpload,
            Videos = ManualUpload,
            Desynchronization = ManualUpload
        }

        /// <summary>
        /// Keyed by the two distinct UploadMode values, so BatchSizes[UploadMode.Photos] gives 5
        /// and BatchSizes[UploadMode.Videos] gives int.MaxValue.
        /// </summary>
        public static Dictionary<UploadMode, int> BatchSizes = new Dictionary<UploadMode, int>
            {
                {UploadMode.AutoUpload, 5},
                {UploadMode.ManualUpload, int.MaxValue}
            };
    }
}
