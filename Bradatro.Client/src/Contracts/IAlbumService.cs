/*
 * Contract for album operations: finding the root and auto-upload albums, reading an album page by
 * page, saving or uploading media into an album, creating albums, and reading or changing an
 * album's privacy settings.
 */
using System.Collections.Generic;
using ApplicationFramework.Storage;
using Bradatro.Entities;
using velneNex.Umbrella;
using System.Reactive;

namespace Bradatro.Client.Contracts
{
    public interface IAlbumService
    {
        IAsyncValue<string> GetRootAlbumIdentifier();
        /// <summary>
        /// With the defaults, a call returns up to 20 entries from offset 0, without recursion or
        /// flattening, and includes all media kinds.
        /// </summary>
        IAsyncValue<Album> GetAlbum(string album, int first = 0, int resultsPerPage = 20, bool recursive = false, bool flat = false, GetAblumMediaOptions options = GetAblumMediaOptions.All);
        IAsyncValue<BradatroUrl> GetAlbumUrl(string albumIdentifier);
        IAsyncValue<Unit> SavePictureToAlbum(string album, string imageUrl);
        IAsyncValue<Unit> CreateAlbum(string album);
        IAsyncValue<PrivacySetting> GetAlbumPrivacySettings(string rootAlbum, string albumIdentifier);
        IAsyncValue<Unit> UpdateAlbumPrivacySettings(string rootAlbum, string relativeAlbumIdentifier, PrivacySetting privacySetting, string password);
        IAsyncValue<Unit> UploadMediaToAlbum(string album, IStorageFile file, string targetFileName, MediaType fileType, int size, IDictionary<string, string> extraData);
        IAsyncValue<string> GetAutoUploadAlbumIdentifier();
        string AutoUploadTargetAlbum { get; }
    }

    /// <summary>
    /// Chooses which media kinds GetAlbum includes; All is its default.
    /// </summary>
    public enum GetAblumMediaOptions
    {
        All,
        None,
        Videos,
        Images
    }
}
