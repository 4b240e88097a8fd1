/*
 * Turns a target URL into an authenticated site-login address by adding the URL as the redirecturl
 * parameter of a GET on the injected repository.
 */
using System;
using System.Reactive.Concurrency;
using ApplicationFramework;
using Bradatro.Client.Contracts;
using velneNex.Umbrella;
using velneNex.Umbrella.Extensions;
using velneNex.Umbrella.Web.Query;
using Bradatro.Client.Extensions;

namespace Bradatro.Client.Services
{
    public class SiteLoginService : ISiteLoginService
    {
        public IRepository Repository { get; set; }

        public SiteLoginService(IRepository repository)
        {
            Repository = repository;
        }

        public IAsyncValue<Uri> GetNavigateToUri(string url)
        {
            // The result is the built address itself rather than a server response, produced on
            // the thread-pool scheduler once the deferred value starts.
            return AsyncValue.DeferredStart(() => Repository.
                Get().
                Param("redirecturl", url).
                Authenticated().
                Uri, 
                Scheduler.ThreadPool);
        }
    }
}
