using System;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using ApplicationFramework.DAL;
using Bradatro.App;
using Bradatro.Business.Contracts;
using Bradatro.Business.Services;
using Bradatro.Business.Services.Authentication;
using Bradatro.Client.Contracts;
using Bradatro.DAL.Entities;
using Bradatro.Presentation.Account;
using Bradatro.Presentation.Login;
using Unity;
using velneNex.Umbrella.Client.Commands;
using velneNex.Umbrella.Unity;
using Xunit;

namespace Bradatro.Tests
{
    /// <summary>Sign in, sign out and a start with a stored login.</summary>
    [Collection(AppCollection.Name)]
    public class SignInJobs : IDisposable
    {
        readonly AppFixture _app;

        public SignInJobs(AppFixture app)
        {
            _app = app;
            // The fixture is shared by the whole collection, so what an earlier test recorded is
            // dropped before this one starts.
            app.ClearRecorded();
        }

        /// <summary>What failed on the thread pool, which the product only logs, fails the test.</summary>
        public void Dispose() => Assert.Empty(_app.Schedulers.Errors);

        /// <summary>
        /// Reads every stored login on the thread-pool scheduler and blocks until the query ends;
        /// an empty array means no login is kept.
        /// </summary>
        EncryptedBradatroLogin[] StoredLogins() =>
            AppFixture.Await(_app.Root.Resolve<IUnitOfWorkFactory>("authentication")
                .ExecuteQuery<EncryptedBradatroLogin, EncryptedBradatroLogin[]>(q => q.ToArray(), _app.Schedulers.ThreadPool));

        BradatroLoginViewModel LoginPage(string username, string password)
        {
            // The page is shown with the root container, as before anyone is signed in.
            var page = _app.Show(new BradatroLoginViewModel(), _app.Root);
            page.Username = username;
            page.Password = password;
            return page;
        }

        [SkippableFact]
        public void Sign_in_stores_the_login_and_signs_the_user_in()
        {
            _app.RequireDatabase();
            var (username, password) = _app.Server.CreateAccount();
            var page = LoginPage(username, password);
            try
            {
                // Execute only starts the command; its result arrives later, so the steps below
                // wait for it.
                page.Login.Execute(null);

                _app.Status.WaitForText("Signed In!");
                // Identity is an observable; Take(1) awaits its current value, here the signed-in
                // user.
                Assert.Equal(username, AppFixture.Await(_app.Authentication.Identity.Take(1)).Username);
                // Single also proves that exactly one login was stored, not one per attempt.
                Assert.Equal(username, StoredLogins().Single().Decrypt().Username);
                // Login stays disabled while the app starts.
                AppFixture.Eventually(() => !((IAsyncCommand2)page.Login).IsExecuting && !page.Login.CanExecute(null), "Login is disabled");
            }
            finally
            {
                // Signing out even when an assertion fails keeps the next test from starting with
                // this user signed in.
                AppFixture.Await(_app.Authentication.SignOut());
            }
        }

        [SkippableFact]
        public void Wrong_password_is_refused_and_cleared()
        {
            _app.RequireDatabase();
            var (username, _) = _app.Server.CreateAccount();
            var page = LoginPage(username, "not-the-password");
            page.Login.Execute(null);

            _app.Messages.WaitFor(text => text == "Invalid username or password.");
            // Polled, since the password is cleared after the refusal is shown.
            AppFixture.Eventually(() => page.Password == string.Empty, "the password is cleared");
            Assert.Null(_app.Authentication.CurrentIdentity);
            // A refused sign-in must leave nothing stored for the next start to restore.
            Assert.Empty(StoredLogins());
        }

        [Fact]
        public void Login_needs_both_fields()
        {
            // A null password counts as missing; this test needs no database or server.
            var page = LoginPage("someone", null);
            AppFixture.Eventually(() => !page.Login.CanExecute(null), "Login is disabled without a password");
            page.Password = "secret";
            AppFixture.Eventually(() => page.Login.CanExecute(null), "Login is enabled with both fields");
            // An empty username disables Login just as the null password did.
            page.Username = "";
            AppFixture.Eventually(() => !page.Login.CanExecute(null), "Login is disabled without a username");
        }

        [SkippableFact]
        public void Sign_out_forgets_the_stored_login()
        {
            _app.RequireDatabase();
            // The signed-in user comes with its own container, which the account page resolves
            // from; disposing it ends that user's scope.
            using (var user = _app.SignInNewUser())
            {
                var page = _app.Show(new AccountViewModel(), user.Container);
                page.SignOut.Execute(null);

                AppFixture.Eventually(() => _app.Authentication.CurrentIdentity == null, "the user is signed out");
                // After signing out, the current value of Identity is null.
                Assert.Null(AppFixture.Await(_app.Authentication.Identity.Take(1)));
                Assert.Empty(StoredLogins());
            }
        }

        /// <summary>
        /// BradatroDesktopApplication.StartBackgroundServices, which InitializeApp calls once the user's mode starts: after
        /// its 5 s wait it starts the services in order; disposing stops them. The application object is made without its
        /// constructor, which builds the WPF shell.
        /// </summary>
        static IDisposable StartBackgroundServices(IUnityContainer container)
        {
            var application = FormatterServices.GetUninitializedObject(typeof(BradatroDesktopApplication));
            // Found by name because the method is not public; if it is renamed, GetMethod returns
            // null and this call throws.
            return (IDisposable)typeof(BradatroDesktopApplication).GetMethod("StartBackgroundServices", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(application, new object[] { container });
        }

        [SkippableFact]
        public void Start_restores_the_login_creates_the_default_album_and_starts_the_services()
        {
            _app.RequireDatabase();
            var (username, password) = _app.Server.CreateAccount();
            AppFixture.Await(_app.Authentication.SignIn(username, password));
            try
            {
                // The next start: a new authentication service over the same database restores the stored login.
                var restarted = new AuthenticationService(_app.Root.Resolve<IAccountService>(), _app.Schedulers, _app.Root.Resolve<IUnitOfWorkFactory>("authentication"));
                // True means the new service found a stored login and read an identity from it.
                Assert.True(AppFixture.Await(restarted.RestoreIdentity()));
                var identity = AppFixture.Await(restarted.Identity.Take(1));
                Assert.Equal(username, identity.Username);

                // BradatroDesktopApplication.InitializeApp: the user's container, the default album, then the background
                // services, with a folder chosen in the preferences.
                using (var container = _app.CreateChildContainer(identity.Username))
                {
                    // Code that resolves through the locator now gets the user's services; the
                    // finally block puts the root locator back.
                    _app.UseLocator(new NullableUnityServiceLocator(container));
                    WindowsDrivesOnMono.Use(container);
                    var startup = container.Resolve<IApplicationStartupService>();
                    AppFixture.Await(startup.CreateDefaultAutoUploadAlbum());
                    var machineAlbum = container.Resolve<IAlbumServiceWrapper>().AutoUploadTargetAlbum;
                    // Album ids are paths from the username, so the new machine album appears as
                    // username/album.
                    Assert.Contains(username + "/" + machineAlbum, _app.Server.Albums(username).Select(a => (string)a["id"]));

                    // One folder per username, so accounts from other tests never share a watched
                    // folder.
                    var folder = Directory.CreateDirectory(Path.Combine(_app.AppData, "watched-" + username)).FullName;
                    AppFixture.Await(container.Resolve<ISynchronizationPathService>().SetSynchronizedFoldersAsync(
                        new IFolderDescriptor[] { new FolderDescriptor(folder, true, machineAlbum + "/Watched") }, _app.Schedulers));
                    using (StartBackgroundServices(container))
                    {
                        // The services start only after their 5 s wait, so this waits up to 30 s
                        // for the first scan's notification.
                        _app.Notifications.WaitForText("Checking for new photos & videos...", 30);
                        File.WriteAllBytes(Path.Combine(folder, "start.jpg"), new byte[] { 0xFF, 0xD8, 0xFF, 0xD9 });
                        AppFixture.Eventually(() => _app.Server.Media(username).Any(m => (string)m["name"] == "start.jpg"),
                            "the watched folder's new photo is uploaded", 40);
                    }
                    // Checked after disposal has stopped the services: no message box was shown at
                    // any point.
                    Assert.Empty(_app.Messages.Items);
                }
            }
            finally
            {
                AppFixture.Await(_app.Authentication.SignOut());
                // Restores the root locator after UseLocator, even when the test fails.
                _app.UseRootLocator();
            }
        }
    }
}
