using System;
using System.Linq;
using System.Reactive.Linq;
using ApplicationFramework.Contracts.BackgroundTransfer;
using ApplicationFramework.DAL;
using Bradatro.Business.Contracts;
using Bradatro.Business.Contracts.Synchronization;
using Bradatro.Business.Services.Authentication;
using Bradatro.Client.Contracts;
using Bradatro.DAL.Entities;
using Bradatro.Presentation.Account;
using Bradatro.Presentation.Login;
using Unity;
using velneNex.Umbrella.Client.Commands;
using Xunit;

namespace Bradatro.Tests
{
    /// <summary>Jobs 1 (sign in), 3 (sign out) and 22 (start with a stored login).</summary>
    [Collection(AppCollection.Name)]
    public class SignInJobs
    {
        readonly AppFixture _app;

        public SignInJobs(AppFixture app)
        {
            _app = app;
            app.ClearRecorded();
        }

        EncryptedBradatroLogin[] StoredLogins() =>
            AppFixture.Await(_app.Root.Resolve<IUnitOfWorkFactory>("authentication")
                .ExecuteQuery<EncryptedBradatroLogin, EncryptedBradatroLogin[]>(q => q.ToArray(), _app.Schedulers.ThreadPool));

        BradatroLoginViewModel LoginPage(string username, string password)
        {
            var page = _app.Show(new BradatroLoginViewModel(), _app.Root);
            page.Username = username;
            page.Password = password;
            return page;
        }

        [SkippableFact]
        public void Job1_sign_in_stores_the_login_and_signs_the_user_in()
        {
            _app.RequireDatabase();
            var (username, password) = _app.Server.CreateAccount();
            var page = LoginPage(username, password);
            try
            {
                page.Login.Execute(null);

                _app.Status.WaitForText("Signed In!");
                Assert.Equal(username, AppFixture.Await(_app.Authentication.Identity.Take(1)).Username);
                Assert.Equal(username, StoredLogins().Single().Decrypt().Username);
                // Login stays disabled while the app starts.
                AppFixture.Eventually(() => !((IAsyncCommand2)page.Login).IsExecuting && !page.Login.CanExecute(null), "Login is disabled");
            }
            finally
            {
                AppFixture.Await(_app.Authentication.SignOut());
            }
        }

        [SkippableFact]
        public void Job1_wrong_password_is_refused_and_cleared()
        {
            _app.RequireDatabase();
            var (username, _) = _app.Server.CreateAccount();
            var page = LoginPage(username, "not-the-password");
            page.Login.Execute(null);

            _app.Messages.WaitFor(text => text == "Invalid username or password.");
            AppFixture.Eventually(() => page.Password == string.Empty, "the password is cleared");
            Assert.Null(_app.Authentication.CurrentIdentity);
            Assert.Empty(StoredLogins());
        }

        [Fact]
        public void Job1_login_needs_both_fields()
        {
            var page = LoginPage("someone", null);
            AppFixture.Eventually(() => !page.Login.CanExecute(null), "Login is disabled without a password");
            page.Password = "secret";
            AppFixture.Eventually(() => page.Login.CanExecute(null), "Login is enabled with both fields");
            page.Username = "";
            AppFixture.Eventually(() => !page.Login.CanExecute(null), "Login is disabled without a username");
        }

        [SkippableFact]
        public void Job3_sign_out_forgets_the_stored_login()
        {
            _app.RequireDatabase();
            using (var user = _app.SignInNewUser())
            {
                var page = _app.Show(new AccountViewModel(), user.Container);
                page.SignOut.Execute(null);

                AppFixture.Eventually(() => _app.Authentication.CurrentIdentity == null, "the user is signed out");
                Assert.Null(AppFixture.Await(_app.Authentication.Identity.Take(1)));
                Assert.Empty(StoredLogins());
            }
        }

        [SkippableFact]
        public void Job22_start_restores_the_login_creates_the_default_album_and_starts_the_services()
        {
            _app.RequireDatabase();
            var (username, password) = _app.Server.CreateAccount();
            AppFixture.Await(_app.Authentication.SignIn(username, password));
            try
            {
                // The next start: a new authentication service over the same database restores the stored login.
                var restarted = new AuthenticationService(_app.Root.Resolve<IAccountService>(), _app.Schedulers, _app.Root.Resolve<IUnitOfWorkFactory>("authentication"));
                Assert.True(AppFixture.Await(restarted.RestoreIdentity()));
                var identity = AppFixture.Await(restarted.Identity.Take(1));
                Assert.Equal(username, identity.Username);

                // BradatroDesktopApplication.InitializeApp: the user's container, the default album, then StartBackgroundServices
                // (without its 5 s wait).
                using (var container = _app.CreateChildContainer(identity.Username))
                {
                    AppFixture.Await(container.Resolve<IApplicationStartupService>().CreateDefaultAutoUploadAlbum());
                    var machineAlbum = username + "/" + container.Resolve<IAlbumServiceWrapper>().AutoUploadTargetAlbum;
                    Assert.Contains(machineAlbum, _app.Server.Albums(username).Select(a => (string)a["id"]));

                    var scheduler = _app.Schedulers.ThreadPool;
                    var started = AppFixture.Await(new[]
                    {
                        container.Resolve<ISynchronizationWatcher>().Start(scheduler).Select(_ => "Synchronization watcher"),
                        container.Resolve<ISynchronizationService>().Start(scheduler).Select(_ => "Synchronization service"),
                        container.Resolve<IUploadManagerService>().StartMonitoringUploads().Select(_ => "Upload Manager Service"),
                        container.Resolve<IBackgroundTransferService>().Start(scheduler).Select(_ => "Background transfer")
                    }.Concat().ToArray());
                    Assert.Equal(new[] { "Synchronization watcher", "Synchronization service", "Upload Manager Service", "Background transfer" }, started);
                }
            }
            finally
            {
                AppFixture.Await(_app.Authentication.SignOut());
            }
        }
    }
}
