namespace Bradatro.Business.Services.FolderPrivacy
{
    using System;
    using System.Reactive;
    using System.Reactive.Linq;
    using Business.Contracts;
    using Entities;
    using velneNex.Umbrella;
	using velneNex.Umbrella.Concurrency;
	using velneNex.Umbrella.Extensions;
    using velneNex.Umbrella.Logging;

    public class FolderPrivacyService : IFolderPrivacyService
    {
        private static readonly ILog _log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        private readonly IAlbumServiceWrapper _albumService;
        private readonly ISchedulers _schedulers;

        public FolderPrivacyService(IAlbumServiceWrapper albumService, ISchedulers schedulers)
        {
            _albumService = albumService;
            _schedulers = schedulers;
        }

        /// <summary>
        /// Gets the folder privacy settings.
        /// </summary>
        /// <param name="rootAlbum">The root album.</param>
        /// <param name="folder">The folder.</param>
        public IAsyncValue<PrivacySetting> GetPrivacySetting(string rootAlbum, IFolderDescriptor folder)
        {
            // The album is created first if it is missing, so reading a folder's privacy can
            // create a server album as a side effect.
            return _albumService
                .GetOrCreateAlbum(rootAlbum, folder.TargetAlbum)
                .SelectValue(_ => _albumService.GetAlbumPrivacySettings(rootAlbum, folder.TargetAlbum));
        }

        /// <summary>
        /// Updates the folder privacy.
        /// </summary>
        /// <param name="rootAlbum">The root album.</param>
        /// <param name="folder">The folder.</param>
        /// <param name="setting">The setting.</param>
        /// <param name="password">The shared album password.</param>
        /// <exception cref="InvalidOperationException">A password needs to be specified to set the privacy protection to Shared.</exception>
        public IAsyncValue<Unit> UpdatePrivacySettings(string rootAlbum, IFolderDescriptor folder, PrivacySetting setting, string password = null)
        {
            // The change is logged before validation, so this message also appears for rejected
            // requests.
            _log.Debug("The privacy setting for {0} has been changed to:  {1}".InvariantCultureFormat(folder.Name, setting));

            //Enforce a password
            if (setting == PrivacySetting.Password && password.IsNullOrEmpty())
            {
                return Observable.Throw<Unit>(
                    new InvalidOperationException("A password needs to be specified to set the privacy protection to Shared."),
                    _schedulers.ThreadPool).AsAsyncValue();
            }

            return _albumService.UpdateAlbumPrivacySettings(rootAlbum, folder.TargetAlbum, setting, password);
        }
    }
}
