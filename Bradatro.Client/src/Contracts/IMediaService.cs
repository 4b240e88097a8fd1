/*
 * Contract for reading a media item's details and metadata by URL, and for deleting it by URL.
 */
using System.Reactive;
using velneNex.Umbrella;
using Bradatro.Entities;

namespace Bradatro.Client.Contracts
{
    public interface IMediaService
    {
        IAsyncValue<Media> GetMediaInfos(string url);
        IAsyncValue<MediaMetadata> GetMediaMetadata(string url);
        IAsyncValue<Unit> DeleteMedia(string url);
    }
}
