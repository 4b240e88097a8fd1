using System;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reflection;
using ApplicationFramework.DAL;
using Bradatro.Client.Contracts;
using Bradatro.DAL.Entities;
using Bradatro.Entities;
using velneNex.Umbrella;
using velneNex.Umbrella.Concurrency;
using velneNex.Umbrella.Extensions;
using velneNex.Umbrella.Logging;

namespace Bradatro.Business.Services.Authentication
{
    /// <summary>
    /// Holds the signed-in login. It is kept encrypted in the authentication database, one row at
    /// most, so the next start signs the same user in again.
    /// </summary>
    public class AuthenticationService : IAuthenticationService
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly IAccountService _accountService;
        private readonly ISchedulers _schedulers;
        private readonly IUnitOfWorkFactory _unitOfWorkFactory;
        private readonly ReplaySubject<BradatroLogin> _identity;

        public AuthenticationService(IAccountService accountService, ISchedulers schedulers, IUnitOfWorkFactory unitOfWorkFactory)
        {
            _accountService = accountService;
            _schedulers = schedulers;
            _unitOfWorkFactory = unitOfWorkFactory;
            _identity = new ReplaySubject<BradatroLogin>(1, _schedulers.ThreadPool);
        }

        /// <summary>
        /// Replays the latest login to new subscribers; null means signed out.
        /// </summary>
        public IObservable<BradatroLogin> Identity
        {
            get { return _identity.AsObservable(); }
        }

        public BradatroLogin CurrentIdentity { get; private set; }

        /// <summary>
        /// True when a stored login was found. A stored login that cannot be read or decrypted is
        /// logged, and the user starts signed out.
        /// </summary>
        public IAsyncValue<bool> RestoreIdentity()
        {
            return _unitOfWorkFactory.ExecuteQuery<EncryptedBradatroLogin, EncryptedBradatroLogin>(q => q.FirstOrDefault(), _schedulers.ThreadPool)
                .Select(stored => stored.SelectOrDefault(s => s.Decrypt()))
                .Catch((System.Exception e) =>
                       {
                           _log.Error("Could not restore the stored login", e);
                           return Observable.Return<BradatroLogin>(null);
                       })
                .Do(SetIdentity)
                .Select(login => login != null)
                .AsAsyncValue();
        }

        /// <summary>
        /// False when the server answers without a login; server and network errors reach the
        /// caller. The login replaces any stored one before the identity changes.
        /// </summary>
        public IAsyncValue<bool> SignIn(string username, string password)
        {
            return _accountService.Login(username, password)
                .SelectMany(login => login == null
                                         ? Observable.Return(false)
                                         : _unitOfWorkFactory.Execute<EncryptedBradatroLogin>(r =>
                                                                                             {
                                                                                                 r.Query().ToArray().ForEach(r.Delete);
                                                                                                 r.Add(login.Encrypt());
                                                                                             }, _schedulers.ThreadPool)
                                               .Do(_ => SetIdentity(login))
                                               .Select(_ => true))
                .AsAsyncValue();
        }

        public IAsyncValue<bool> SignOut()
        {
            return _unitOfWorkFactory.Execute<EncryptedBradatroLogin>(r => r.Query().ToArray().ForEach(r.Delete), _schedulers.ThreadPool)
                .Do(_ => SetIdentity(null))
                .Select(_ => true)
                .AsAsyncValue();
        }

        private void SetIdentity(BradatroLogin login)
        {
            CurrentIdentity = login;
            _identity.OnNext(login);
        }
    }
}
