/*
 * Reads the browse category tree without authentication, with responses cached through PBCache and
 * Cache. The tree is fetched either whole from the "-" endpoint or one named category at a time.
 */
namespace Bradatro.Client.Services
{
    #region Using Directives

    using System.Reactive;
    using System.Reactive.Linq;
    using Bradatro.Client.Contracts;
    using Bradatro.Client.Extensions;
    using Bradatro.Entities;
    using velneNex.Umbrella;
    using velneNex.Umbrella.Extensions;
    using velneNex.Umbrella.Web.Query;

    #endregion

    public class FindStuffService : IFindStuffService
    {
        public IRepository Repository { get; set; }

        public FindStuffService(IRepository repository)
        {
            Repository = repository;
        }

        public IAsyncValue<FindStuffCategory> GetFindStuffCategories()
        {
            // The root has no category record of its own, so the returned list becomes the
            // SubCategories of a synthetic node named "all". This gives callers the same shape
            // that GetFindStuffCategory returns.
            return Repository
                .Get()
                .Endpoint("-")
                .AppendPath("/category")
                .Json()
                .NotAuthenticated("GET", false)
                .ToQuery()
                .PBCache(Constants.DefaultCacheTimeToLive)
                .ToResponseEntity<FindStuffCategories>()
                .Cache()
                .Select(c => new FindStuffCategory { Name = "all", SubCategories = c.Categories })
                .AsAsyncValue();
        }

        public IAsyncValue<FindStuffCategory> GetFindStuffCategory(string categoryName)
        {
            // The category name goes into the path unescaped, followed by "/category"; only the
            // Category field of the response is returned.
            return Repository
                .Get()
                .Endpoint(categoryName)
                .AppendPath("/category")
                .Json()
                .NotAuthenticated("GET", false)
                .ToQuery()
                .PBCache(Constants.DefaultCacheTimeToLive)
                .ToResponseEntity<FindStuffCategoryResponse>()
                .Cache()
                .Select(c => c.Category)
                .AsAsyncValue();
        }
    }
}
