/*
 * Reads media info and metadata by URL without authentication through Repository. Deletes go
 * through SubDomainRepository with an authenticated request, so reads and deletes can be sent to
 * different hosts.
 */
namespace Bradatro.Client.Services
{
    #region Using Directives

    using System;
    using System.Reactive;
    using System.Reactive.Linq;
    using Bradatro.Client.Contracts;
    using Bradatro.Client.Extensions;
    using Bradatro.Entities;
    using velneNex.Umbrella;
    using velneNex.Umbrella.Web.Query;

    #endregion

    public class MediaService : IMediaService
    {
        public IRepository Repository { get; set; }

        public IRepository SubDomainRepository { get; set; }

        public MediaService(IRepository repository, IRepository subDomainRepository)
        {
            Repository = repository;
            SubDomainRepository = subDomainRepository;
        }

        public IAsyncValue<Media> GetMediaInfos(string url)
        {
            // The media URL is escaped once as the id parameter of the "!" endpoint, and only the
            // Media field of the response is returned.
            return Repository
                .Get()
                .Endpoint("!")
                .Param("id", Uri.EscapeDataString(url))
                .Json()
                .NotAuthenticated("GET", false)
                .ToQuery()
                .PBCache(Constants.DefaultCacheTimeToLive)
                .ToResponseEntity<MediaResponse>()
                .Cache()
                .Select(c => c.Media)
                .AsAsyncValue();
        }

        public IAsyncValue<MediaMetadata> GetMediaMetadata(string url)
        {
            // Here the URL is escaped twice to fit in one path segment, so "a/b" becomes
            // "a%252Fb". "/meta" is appended after escaping, so its slash stays a path separator.
            return Repository
                .Get()
                .Endpoint(Uri.EscapeDataString(Uri.EscapeDataString(url)) + "/meta")
                .Json()
                .NotAuthenticated("GET", false)
                .ToQuery()
                .PBCache(Constants.DefaultCacheTimeToLive)
                .ToResponseEntity<MediaMetadata>()
                .Cache()
                .AsAsyncValue();
        }

        public IAsyncValue<Unit> DeleteMedia(string url)
        {
            // The response body is discarded: each result is mapped to Unit, so callers learn only
            // that the delete completed.
            return SubDomainRepository
                .Delete()
                .Endpoint("!")
                .Param("id", Uri.EscapeDataString(url))
                .Json()
                .Authenticated("DELETE", true)
                .ToQuery()
                .Select(e => new Unit())
                .AsAsyncValue();
        }
    }
}
