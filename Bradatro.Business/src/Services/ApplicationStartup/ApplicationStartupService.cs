using System.Reactive;
using System.Reactive.Linq;
using Bradatro.Business.Contracts;
using velneNex.Umbrella;

namespace Bradatro.Business.Services.ApplicationStartup
{
    public class ApplicationStartupService : IApplicationStartupService
    {
        private readonly IAlbumServiceWrapper _albumService;

        public ApplicationStartupService(IAlbumServiceWrapper albumService)
        {
            _albumService = albumService;
        }

        /// <summary>
        /// Makes sure the album "root/machine name" exists on the server, creating it when it is
        /// missing. Fails when the server cannot be reached.
        /// </summary>
        public IAsyncValue<Unit> CreateDefaultAutoUploadAlbum()
        {
            return _albumService.GetRootAlbumIdentifier()
                .SelectMany(rootAlbum => _albumService.GetOrCreateAlbum(rootAlbum, _albumService.AutoUploadTargetAlbum))
                .SelectValueUnit();
        }
    }
}
