/*
 * Declares a single startup step that creates the default auto-upload album.
 */
using System.Reactive;
using velneNex.Umbrella;

namespace Bradatro.Business.Contracts
{
    public interface IApplicationStartupService
    {
        IAsyncValue<Unit> CreateDefaultAutoUploadAlbum();
    }
}
