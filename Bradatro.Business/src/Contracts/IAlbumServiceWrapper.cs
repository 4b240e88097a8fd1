/*
 * Declares the album operations the business layer calls. They cover finding the root and
 * auto-upload album identifiers, reading an album page by page, creating albums, reading and
 * changing album privacy, and uploading media. Each member returns an IAsyncValue, except
 * AutoUploadTargetAlbum, a plain string, and CreateAlbumIfNotFound, an IObservable of Unit.
 */
using System;
using System.Collections.Generic;
using ApplicationFramework.Storage;
using velneNex.Umbrella;
using Bradatro.Entities;
using Bradatro.Client.Contracts;
using System.Reactive;

namespace Bradatro.Business.Contracts
{
    public interface IAlbumServiceWrapper
    {
        IAsyncValue<string> GetRootAlbumIdentifier();
        IAsyncValue<Album> GetAlbum(string album, int page = 0, int perPage = 20, bool recursive = false, bool flat = false, GetAblumMediaOptions options = GetAblumMediaOptions.None);
        IAsyncValue<BradatroUrl> GetAlbumUrl(string albumIdentifier);
        IAsyncValue<Unit> SavePictureToAlbum(string album, string imageUrl);
        IAsyncValue<Unit> CreateAlbum(string album);
        IAsyncValue<PrivacySetting> GetAlbumPrivacySettings(string rootAlbum, string albumIdentifier);
        /// <summary>
        /// Unlike CreateAlbumIfNotFound, the password parameter here has no default, so every
        /// caller passes it explicitly.
        /// </summary>
        IAsyncValue<Unit> UpdateAlbumPrivacySettings(string rootAlbum, string relativeAlbumIdentifier, PrivacySetting privacySetting, string password);
        IAsyncValue<Unit> UploadMediaToAlbum(string album, IStorageFile file, string targetFileName, MediaType fileType, int size, IDictionary<string, string> extraData);
        IAsyncValue<string> GetAutoUploadAlbumIdentifier();
        string AutoUploadTargetAlbum { get; }
        IObservable<Unit> CreateAlbumIfNotFound(string rootAlbum, string relativeAlbumIdentifier, PrivacySetting privacy = PrivacySetting.Public, string password = null);
        /// <summary>
        /// Takes the same root and relative identifier pair as CreateAlbumIfNotFound, plus
        /// GetAlbum's paging and option parameters; its first page defaults to 0, whereas
        /// GetRecentUploads starts at 1.
        /// </summary>
        IAsyncValue<Album> GetOrCreateAlbum(string rootAlbum, string relativeAlbumIdentifier, int page = 0,
                                            int perPage = 20, bool recursive = false, bool flat = false,
                                            GetAblumMediaOptions options = GetAblumMediaOptions.None);
    }
}
