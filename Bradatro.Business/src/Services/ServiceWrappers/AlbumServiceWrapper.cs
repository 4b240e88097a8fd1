namespace Bradatro.Business.Services.ServiceWrappers
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Reactive.Linq;
	using ApplicationFramework.Storage;
	using Business.Contracts;
	using Entities;
	using Client.Contracts;
	using velneNex.Umbrella;
	using velneNex.Umbrella.Concurrency;
	using System.Reactive;

	public class AlbumServiceWrapper : IAlbumServiceWrapper
    {
		private readonly IAlbumService _bradatroAlbumService;
		private readonly ISchedulers _schedulers;

        public AlbumServiceWrapper(IAlbumService albumService, ISchedulers schedulers)
		{
			_bradatroAlbumService = albumService;
			_schedulers = schedulers;
		}

		/// <summary>
		/// Gets the identifier of the root album of the current user
		/// </summary>
		/// <returns>The user's root album</returns>
		public IAsyncValue<string> GetRootAlbumIdentifier()
		{
			return _bradatroAlbumService.GetRootAlbumIdentifier();
		}

		/// <summary>
		/// Gets the specified album from the bradatro service and contains the pagination information
		/// </summary>
		/// <param name="album">The string representation of the album path.</param>
		/// <param name="perPage">The number of items retrieve per page, this is the pagination size</param>
		/// <param name="recursive">if set to <c>true</c> subalbums will be recursed and included.</param>
		/// <param name="flat">if set to <c>true</c> sub albums and thumbs will not be part of the album model, but instead will be part of the subalbums and thumbs part of the return.</param>
		/// <param name="options">The options to use while recursing the album. This implies recursive.</param>
		/// <returns>
		/// The album of the specified criteria.
		/// </returns>
		public IAsyncValue<Album> GetAlbum(string album, int page = 0, int perPage = 20, bool recursive = false, bool flat = false,
		                                   GetAblumMediaOptions options = GetAblumMediaOptions.None)
		{
			return _bradatroAlbumService.GetAlbum(album, page, perPage, recursive, flat, options);
		}

		/// <summary>
		/// Gets the public url of the specified album
		/// </summary>
		/// <param name="albumIdentifier">The album identifier.</param>
		/// <returns>The public facing URL of the specified album</returns>
		public IAsyncValue<BradatroUrl> GetAlbumUrl(string albumIdentifier)
		{
			return _bradatroAlbumService.GetAlbumUrl(albumIdentifier);
		}

		/// <summary>
		/// Adds the picture to an album.
		/// </summary>
		/// <param name="album">The relative album identifier of the album where the photo will be added.</param>
		/// <param name="imageUrl">The URI path of the image to add to the album</param>
		/// <returns>A success/failure unit</returns>
		public IAsyncValue<Unit> SavePictureToAlbum(string album, string imageUrl)
		{
			return _bradatroAlbumService.SavePictureToAlbum(album, imageUrl);
		}
		
		public IAsyncValue<Unit> CreateAlbum(string album)
		{
			return _bradatroAlbumService.CreateAlbum(album);
		}

		/// <summary>
		/// Gets the album privacy.
		/// </summary>
		/// <param name="rootAlbum">The root album.</param>
		/// <param name="albumIdentifier">The album identifier, this should be relative to the rootAlbum.</param>
		/// <returns>The privacy setting of the specificed album</returns>
		public IAsyncValue<PrivacySetting> GetAlbumPrivacySettings(string rootAlbum, string albumIdentifier)
		{
			return _bradatroAlbumService.GetAlbumPrivacySettings(rootAlbum, albumIdentifier);
		}

		/// <summary>
		/// Updates the album privacy settings.
		/// </summary>
		/// <param name="rootAlbum">The root album.</param>
		/// <param name="relativeAlbumIdentifier">The relative album identifier.</param>
		/// <param name="privacySetting">The privacy setting.</param>
		/// <param name="password">The password.</param>
		/// <returns>Success/failure</returns>
		public IAsyncValue<Unit> UpdateAlbumPrivacySettings(string rootAlbum, string relativeAlbumIdentifier, PrivacySetting privacySetting, string password)
		{
			return _bradatroAlbumService.UpdateAlbumPrivacySettings(rootAlbum, relativeAlbumIdentifier, privacySetting, password);
		}

		/// <summary>
		/// Uploads the media file to the specified album.
		/// </summary>
		/// <param name="album">The album to which to upload the file.</param>
		/// <param name="file">The file.</param>
		/// <param name="targetFileName">Name of the file that will the destination file name to be used.</param>
		/// <param name="fileType">Type of the file.</param>
		/// <returns>A success/failure value</returns>
		public IAsyncValue<Unit> UploadMediaToAlbum(string album, IStorageFile file, string targetFileName, MediaType fileType, int size, IDictionary<string, string> extraData)
		{
			return _bradatroAlbumService.UploadMediaToAlbum(album, file, targetFileName, fileType, size, extraData);
		}

		public IAsyncValue<string> GetAutoUploadAlbumIdentifier()
		{
			return _bradatroAlbumService.GetAutoUploadAlbumIdentifier();
		}

		public string AutoUploadTargetAlbum
		{
			get
			{
				return _bradatroAlbumService.AutoUploadTargetAlbum;
			}
		}

		/// <summary>
		/// Creates the album if not found.
		/// </summary>
		/// <param name="rootAlbum">The root album.</param>
		/// <param name="relativeAlbumIdentifier">The fully qualified bradatro album to validate</param>
		/// <param name="privacy">specifies the privacy setting to be applied to the newly created album if it doesn't exist</param>
		/// <returns>Success/failure</returns>
		public IObservable<Unit> CreateAlbumIfNotFound(string rootAlbum, string relativeAlbumIdentifier, PrivacySetting privacy = PrivacySetting.Private, string password = null)
		{
			// The identifier is built as "root/relative", for example "u1" and "Trips" give
			// "u1/Trips".
			var fullyQualifiedAlbumIdentifier = string.Format("{0}/{1}", rootAlbum, relativeAlbumIdentifier);

			// Any failure of the lookup, not only "not found", falls through to creation. The
			// creation observable is built here, before the lookup runs.
			return _bradatroAlbumService.GetAlbum(fullyQualifiedAlbumIdentifier, resultsPerPage: 1)
				.SelectUnit()
				.Catch(CreateAlbum(rootAlbum, relativeAlbumIdentifier, privacy, password));
		}

		/// <summary>
		/// Creates the album.
		/// </summary>
		/// <param name="rootAlbum">The root album.</param>
		/// <param name="relativeAlbumIdentifier">The fully qualified bradatro album to create</param>
		/// <param name="privacy">specifies the privacy setting to be applied to the newly created album if it doesn't exist</param>
		private IAsyncValue<Unit> CreateAlbum(string rootAlbum, string relativeAlbumIdentifier, PrivacySetting privacy = PrivacySetting.Private, string password = null)
		{
			var fullyQualifiedAlbumIdentifier = string.Format("{0}/{1}", rootAlbum, relativeAlbumIdentifier);

			// The server's default privacy is read after creation, and an update is sent only when
			// it differs from the requested setting. This avoids a second call in the common
			// Private case.
			return CreateAlbum(fullyQualifiedAlbumIdentifier)
				.SelectValue(_ => GetAlbumPrivacySettings(rootAlbum, relativeAlbumIdentifier))
				.SelectValue(serverPrivacy => serverPrivacy == privacy
						? AsyncValue.Return(new Unit(), _schedulers.ThreadPool)
						: UpdateAlbumPrivacySettings(rootAlbum, relativeAlbumIdentifier, privacy, password));
		}

		/// <summary>
		/// Gets the album by specified identifier, or creates a new one (and retrieves it) if not found.
		/// </summary>
		/// <param name="rootAlbum">The root album.</param>
		/// <param name="relativeAlbumIdentifier">The album identifier.</param>
		/// <param name="page">The page.</param>
		/// <param name="perPage">The results per page.</param>
		/// <param name="recursive">if set to <c>true</c> recursive.</param>
		/// <param name="flat">if set to <c>true</c> flat.</param>
		/// <param name="options">The options.</param>
		/// <returns>An album</returns>
		public IAsyncValue<Album> GetOrCreateAlbum(string rootAlbum, string relativeAlbumIdentifier,
			int page = 0, int perPage = 20, bool recursive = false, bool flat = false,
			GetAblumMediaOptions options = GetAblumMediaOptions.None)
		{
			// Album creation here always uses Private with no password, and the album is fetched
			// again after creation so the caller gets the new album.
			var fullyQualifiedAlbumIdentifier = string.Format("{0}/{1}", rootAlbum, relativeAlbumIdentifier);

			return GetAlbum(fullyQualifiedAlbumIdentifier, page, perPage, recursive, flat, options)
				.Catch<Album, System.Exception>(_ =>
				  CreateAlbum(rootAlbum, relativeAlbumIdentifier)
					  .SelectValue(__ => GetAlbum(fullyQualifiedAlbumIdentifier, page, perPage, recursive, flat, options)))
				.AsAsyncValue();
		}
    }
}
