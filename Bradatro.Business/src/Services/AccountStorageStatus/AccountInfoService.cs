/*
 * Polls the current user's details through the user service and turns each reply into an
 * AccountInfo. It exposes that stream of snapshots along with views of the remaining space and of
 * capacity changes. User details and recent uploads pass straight through to the user service.
 */
using System;
using System.Reactive.Linq;
using Bradatro.Business.Contracts;
using Bradatro.Client.Contracts;
using velneNex.Umbrella;
using velneNex.Umbrella.Concurrency;
using velneNex.Umbrella.Extensions;
using Bradatro.Entities;

namespace Bradatro.Business.Services.AccountStorageStatus
{
    public class AccountInfoService : IAccountInfoService
    {
        private readonly ISchedulers _schedulers;
        private readonly IUserService _userService;
        private readonly IAuthenticationService _authenticationService;

        public AccountInfoService(ISchedulers schedulers, IUserService userService, IAuthenticationService authenticationService)
        {
            _schedulers = schedulers;
            _userService = userService;
            _authenticationService = authenticationService;
        }

        #region Implementation of IAccountInfoService

        public IObservable<AccountInfo> Account
        {
            get
            {
                // The timer fires at once and then every 30 seconds, and the username is read
                // again on each tick. Remaining is clamped at 0, so 120 used of 100 allowed gives
                // 0. Each access to this property builds a new polling chain. Replay(1) with
                // RefCount shares that chain among its subscribers and hands late subscribers the
                // latest snapshot.
                return Observable.Timer(TimeSpan.Zero, TimeSpan.FromSeconds(30), _schedulers.ThreadPool)
                    .SelectManyDisposePrevious(_ => GetUserDetails(_authenticationService.CurrentIdentity.Username))
                    .Select(
                    userInfo => new AccountInfo(userInfo.AccountTypeValue, userInfo.MBAllowed, userInfo.MBUsed, Math.Max((userInfo.MBAllowed - userInfo.MBUsed), 0L), userInfo.ProfilePicture, userInfo.AccountLevel, userInfo.IsPremiumAccount))
                    .Replay(1, _schedulers.ThreadPool)
                    .RefCount();
            }
        }

        public IAsyncValue<System.Reactive.Unit> GetCapacityChanged(TimeSpan timeout)
        {
            // DistinctUntilChanged with Skip(1) ignores the first capacity seen, so only a later,
            // different capacity emits. Timeout fails the result if no change arrives in time.
            return Account.Select(a => a.Capacity)
                .DistinctUntilChanged()
                .Skip(1)
                .Timeout(timeout, _schedulers.ThreadPool)
                .SelectValueUnit();
        }

        public IObservable<long> ObserveRemainingSpace()
        {
            return Account.Select(a => a.Remaining);
        }

        public IAsyncValue<BradatroUser> GetUserDetails(string user)
        {
            return _userService.GetUserDetails(user);
        }

        public IAsyncValue<UserMedia> GetRecentUploads(string user, int page = 1, int itemsPerPage = 20)
        {
            return _userService.GetRecentUploads(user, page, itemsPerPage);
        }

        #endregion
    }

}
