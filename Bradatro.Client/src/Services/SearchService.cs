/*
 * Searches for images under a name and returns one page of results. The injected repository builds
 * an unauthenticated JSON GET. The reply is cached for the default time to live, read as a
 * SearchResultResponse, cached again and reshaped into UserMedia.
 */
using System;
using System.Globalization;
using System.Reactive.Linq;
using ApplicationFramework;
using Bradatro.Client.Contracts;
using velneNex.Umbrella;
using velneNex.Umbrella.Extensions;
using velneNex.Umbrella.Web.Query;
using Bradatro.Client.Extensions;
using Bradatro.Entities;

namespace Bradatro.Client.Services
{
    public class SearchService : ISearchService
    {
        public IRepository Repository { get; set; }

        public SearchService(IRepository repository)
        {
            Repository = repository;
        }

        public IAsyncValue<UserMedia> SearchImages(string name, int page=1, int itemsPerPage=20)
        {
            // Pages start at 1, so zero or a negative page is rejected before any request is
            // built.
            if (page <= 0)
                throw new ArgumentOutOfRangeException("page", "Page is 1-indexed, and cannot be inferior to 1.");

            // When name is null, blank or "-", page is dropped and itemsPerPage is sent as num;
            // otherwise page and perpage are sent. For example, "cats" with page 2 sends page=2
            // and perpage=20, while "-" sends only num=20. Only the result's attributes and
            // primary medias are kept.
            return Repository.
                Get().
                Endpoint(name).AppendPath("/image").
                Param("page", page.ToString(CultureInfo.InvariantCulture), () => !string.IsNullOrWhiteSpace(name) && !name.Equals("-")).
                Param("perpage", itemsPerPage.ToString(CultureInfo.InvariantCulture), () => !string.IsNullOrWhiteSpace(name) && !name.Equals("-")).
                Param("num", itemsPerPage.ToString(CultureInfo.InvariantCulture), () => string.IsNullOrWhiteSpace(name) || name.Equals("-")).
                Json().
                NotAuthenticated().
                ToQuery().
                PBCache(Constants.DefaultCacheTimeToLive).
                ToResponseEntity<SearchResultResponse>().
                Cache().
                Select(c => new UserMedia { Attributes = c.SearchResult.Attributes, Medias = c.SearchResult.PrimaryMedias.Medias }).
                AsAsyncValue();
        }
    }
}
