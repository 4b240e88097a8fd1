/*
 * Settings keys and defaults for synchronization: auto-sync defaults to on and the My Pictures
 * opt-out to false, while the photo upload resolution key has no default here.
 */
namespace Bradatro.Business.Contracts.Synchronization
{
    public static class SynchronizationSettings
    {
        public const string AutoSyncState = "SynchronizationService.AutoSyncState";
        public const bool AutoSyncStateDefaultValue = true;

        public const string PhotoUploadResolution = "SynchronizationService.PhotoUploadResolution";

        public const string AutoPopulateMyPicturesOptOut = "SynchronizationService.AutoPopulateMyPicturesOptOut";
        public const bool AutoPopulateMyPicturesOptOutDefault = false;
    }
}
