using System;
using System.Reactive;
using Bradatro.Business.Services.AccountStorageStatus;
using velneNex.Umbrella;
using Bradatro.Entities;
using Bradatro.Client.Contracts;

namespace Bradatro.Business.Contracts
{
    /// <summary>
    /// Gives account, storage and upload details for a user.
    /// </summary>
    public interface IAccountInfoService
    {
        /// <summary>
        ///  A stream of information about the current user's account, including storage info.
        /// </summary>
        IObservable<AccountInfo> Account { get; }


        /// <summary>
        /// A stream of the account's remaining storage space.
        /// </summary>
        IObservable<long> ObserveRemainingSpace();
        /// <summary>
        /// Completes when capacity changes, waiting no longer than the timeout given.
        /// </summary>
        IAsyncValue<Unit> GetCapacityChanged(TimeSpan timeout);
        IAsyncValue<BradatroUser> GetUserDetails(string user);
        /// <summary>
        /// Pages through a user's recent uploads, 20 items per page and starting at page 1 by
        /// default.
        /// </summary>
        IAsyncValue<UserMedia> GetRecentUploads(string user, int page = 1, int itemsPerPage = 20);
    }
}
