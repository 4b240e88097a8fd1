/*
 * Fetches a user's details and a page of that user's recent uploads through the injected
 * repository. Both calls build an authenticated JSON GET, cache the reply for the default time to
 * live and return it as an async value. They share no state other than Repository.
 */
#region Using Directives

using System;
using System.Globalization;
using ApplicationFramework;
using Bradatro.Client.Contracts;
using velneNex.Umbrella;
using velneNex.Umbrella.Extensions;
using velneNex.Umbrella.Web.Query;
using Bradatro.Client.Extensions;
using Bradatro.Entities;

#endregion

namespace Bradatro.Client.Services
{
    public class UserService : IUserService
    {
        /// <summary>
        /// Settable, so the repository can be swapped after construction; each call reads it when
        /// it builds its query.
        /// </summary>
        public IRepository Repository { get; set; }

        public UserService(IRepository repository)
        {
            Repository = repository;
        }

        /// <summary>
        /// The user name is appended to the user endpoint path. The result is cached for the
        /// default time to live.
        /// </summary>
        public IAsyncValue<BradatroUser> GetUserDetails(string user)
        {
            return Repository.Get().
                            Endpoint("user").
                            AppendPath(user).
                            Json().
                            Authenticated().
                            ToQuery().
                            PBCache(Constants.DefaultCacheTimeToLive).
                            ToResponseEntity<BradatroUser>().
                            AsAsyncValue();
        }

        public IAsyncValue<UserMedia> GetRecentUploads(string user, int page = 1, int itemsPerPage = 20)
        {
            // Pages start at 1, so zero or a negative page is rejected before any request is
            // built.
            if (page <= 0)
                throw new ArgumentOutOfRangeException("page", "Page is 1-indexed, and cannot be inferior to 1.");

            // When user is null, blank or "-", page is dropped and itemsPerPage is sent as num;
            // otherwise page and perpage are sent. For example, "alice" with page 3 sends page=3
            // and perpage=20, while "-" with itemsPerPage 50 sends only num=50. Unlike
            // GetUserDetails, the entity also passes through Cache() before it is returned.
            return Repository.
                Get().
                Endpoint(user).AppendPath("/search").
                Param("page", page.ToString(CultureInfo.InvariantCulture), () => !string.IsNullOrWhiteSpace(user) && !user.Equals("-")).
                Param("perpage", itemsPerPage.ToString(CultureInfo.InvariantCulture), () => !string.IsNullOrWhiteSpace(user) && !user.Equals("-")).
                Param("num", itemsPerPage.ToString(CultureInfo.InvariantCulture), () => string.IsNullOrWhiteSpace(user) || user.Equals("-")).
                Json().
                Authenticated().
                ToQuery().
                PBCache(Constants.DefaultCacheTimeToLive).
                ToResponseEntity<UserMedia>().
                Cache().
                AsAsyncValue();
        }
    }
}
