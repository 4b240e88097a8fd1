/*
 * Wraps another background transfer service so that each item it creates carries OAuth parameters
 * in its address. The parameters are signed with the login that is current when the item is
 * created. Every other member forwards unchanged to the inner service. When signed out,
 * CurrentIdentity is null and the address is signed without a token.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reactive;
using System.Reactive.Concurrency;
using ApplicationFramework.Contracts.BackgroundTransfer;
using Bradatro.Client.Contracts;
using Bradatro.Client.Extensions;
using velneNex.Umbrella;

namespace Bradatro.Client.BackgroundTransferAuthInjection
{
    /// <summary>
    /// Signs each transfer with the OAuth credentials of the current login when it is sent;
    /// everything else goes to the inner service.
    /// </summary>
    public class AuthInjectorBackGroundTransferService : IBackgroundTransferService
    {
        private readonly IBackgroundTransferService _innerService;
        private readonly IAuthenticationService _authenticationService;

        /// <summary>
        /// Both dependencies are stored as given; the identity is read on every Create, not
        /// captured here.
        /// </summary>
        public AuthInjectorBackGroundTransferService(IBackgroundTransferService innerService, IAuthenticationService authenticationService)
        {
            _innerService = innerService;
            _authenticationService = authenticationService;
        }

        /// <summary>
        /// The persistent service creates the inner item only when it sends a queued transfer. Queued
        /// transfers are multipart POSTs with their parameters in the body, so only the oauth_*
        /// parameters go into the address.
        /// </summary>
        public IBackgroundTransferItem Create(string scope, string uri)
        {
            // Signs a POST over the address without its query and over an empty parameter list, so
            // the upload's body fields are not part of the signature; new Uri throws for a
            // relative or malformed string.
            var oauthParameters = OAuthSignature.Create("POST", new Uri(uri), Enumerable.Empty<KeyValuePair<string, string>>(), _authenticationService.CurrentIdentity);
            return _innerService.Create(scope, uri + (uri.Contains("?") ? "&" : "?") + UriFactory.CreateUrlEncodedParameters(oauthParameters.OrderBy(p => p.Key, StringComparer.Ordinal)));
        }

        /// <summary>
        /// From here on each member passes its arguments, scheduler included, straight to the inner
        /// service.
        /// </summary>
        public IAsyncValue<IEnumerable<IBackgroundTransferItemStatusObservable>> GetQueue(string scope, int page, int perPage, IScheduler scheduler)
        {
            return _innerService.GetQueue(scope, page, perPage, scheduler);
        }

        public IAsyncValue<bool> IsInQueue(Expression<Func<IBackgroundTransferItem, bool>> equalityComparer, IScheduler scheduler)
        {
            return _innerService.IsInQueue(equalityComparer, scheduler);
        }

        public IAsyncValue<IEnumerable<T>> AreInQueue<T>(IEnumerable<T> items, Func<T, Expression<Func<IBackgroundTransferItem, bool>>> equalityComparerFactory, IScheduler scheduler)
        {
            return _innerService.AreInQueue(items, equalityComparerFactory, scheduler);
        }

        public IObservable<IBackgroundTransferItemStatusObservable> ObserveScope(string scope)
        {
            return _innerService.ObserveScope(scope);
        }

        public IAsyncValue<Unit> Start(IScheduler scheduler)
        {
            return _innerService.Start(scheduler);
        }

        public IBackgroundTransferStats Stats
        {
            get { return _innerService.Stats; }
        }

        public IAsyncValue<int> CanEnqueue(IScheduler scheduler, int count = 1)
        {
            return _innerService.CanEnqueue(scheduler, count);
        }

        public IAsyncValue<Unit> Pause(IScheduler scheduler)
        {
            return _innerService.Pause(scheduler);
        }

        public IAsyncValue<Unit> Resume(IScheduler scheduler)
        {
            return _innerService.Resume(scheduler);
        }

        public IObservable<ServiceState> State
        {
            get { return _innerService.State; }
        }
    }
}
