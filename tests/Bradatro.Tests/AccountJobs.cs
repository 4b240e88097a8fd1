/*
 * Tests for the account, storage, update and about features, run through the product's own
 * services and view models against the fixture's local server. Every test shares one AppFixture
 * with the rest of its xunit collection, so the constructor clears what earlier tests recorded,
 * and Dispose fails the test if anything failed on the thread pool. Tests that need the database
 * first call RequireDatabase, then sign in a fresh user whose account values are set on the
 * server, and resolve the product's services from that user's Unity container. The browser is
 * swapped for a recorder in that container, and results arrive through observables that
 * AppFixture.Await and AppFixture.Eventually wait on.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Windows;
using ApplicationFramework.Contracts.BackgroundTransfer;
using ApplicationFramework.Storage;
using Bradatro.Business.Contracts;
using Bradatro.Business.Services.AccountStorageStatus;
using Bradatro.Business.Services.Version;
using Bradatro.Client.Contracts;
using Bradatro.Entities;
using Bradatro.Presentation.About;
using Bradatro.Presentation.Account;
using Unity;
using velneNex.Umbrella;
using velneNex.Umbrella.Client.Commands;
using velneNex.Umbrella.Presentation.Light.Extensions;
using velneNex.Umbrella.Unity;
using Xunit;

namespace Bradatro.Tests
{
    /// <summary>
    /// The account page (storage and plan), the storage state from the quota, the update check, the about page (version)
    /// and account polling, and the rules they rest on.
    /// </summary>
    [Collection(AppCollection.Name)]
    public class AccountJobs : IDisposable
    {
        /// <summary>
        /// Shared by every test of the collection, so changes a test makes to the server, such as
        /// its version, must be undone by that test.
        /// </summary>
        readonly AppFixture _app;

        public AccountJobs(AppFixture app)
        {
            _app = app;
            // Recorded items, such as message boxes, would otherwise carry over from the previous
            // test and break checks like Assert.Empty(_app.Messages.Items).
            app.ClearRecorded();
        }

        /// <summary>What failed on the thread pool, which the product only logs, fails the test.</summary>
        public void Dispose() => Assert.Empty(_app.Schedulers.Errors);

        /// <summary>Stands for the browser: records the addresses the product opens instead of starting a process.</summary>
        sealed class RecordingBrowser : IBrowserService
        {
            /// <summary>
            /// A blocking collection, so Next can wait for an address that the product opens from
            /// another thread. Each Next takes one address, in the order they were opened.
            /// </summary>
            public readonly BlockingCollection<Uri> Opened = new BlockingCollection<Uri>();

            public IAsyncValue<Unit> NavigateTo(Uri url, IScheduler scheduler)
            {
                // Nothing is launched: the address is only recorded, and the navigation reports
                // completion at once.
                Opened.Add(url);
                return AsyncValue.Return(Unit.Default);
            }

            public Uri Next()
            {
                // Waits at most 20 seconds, then fails with the message if nothing was opened.
                Assert.True(Opened.TryTake(out var url, TimeSpan.FromSeconds(20)), "nothing was opened in the browser");
                return url;
            }
        }

        static RecordingBrowser UseRecordingBrowser(UserSession user)
        {
            var browser = new RecordingBrowser();
            // Registered in this user's container before the page or monitor is shown, so that the
            // browser service they resolve is this recorder.
            user.Container.RegisterInstance<IBrowserService>(browser);
            return browser;
        }

        /// <summary>Where the stand-in sends the browser for a signed site-login link (null if it refuses it).</summary>
        static string SiteLoginTarget(Uri signed)
        {
            var request = (HttpWebRequest)WebRequest.Create(signed);
            // Without this, the request would follow the redirect to the target site, and the
            // Location header could not be read from the response.
            request.AllowAutoRedirect = false;
            try
            {
                // Only a 302 (Redirect) gives an address. Any other success status gives null.
                using (var response = (HttpWebResponse)request.GetResponse())
                    return response.StatusCode == HttpStatusCode.Redirect ? response.Headers[HttpResponseHeader.Location] : null;
            }
            catch (WebException e) when (e.Response != null)
            {
                // GetResponse throws for error statuses, and a refusal that comes with a response
                // gives null. A failure with no response at all is not caught here, so it fails
                // the test.
                return null;
            }
        }

        /// <summary>
        /// As AppFixture.Show, with the page's bindings read before the view loads, as WPF does: the async values
        /// start loading when the view loads.
        /// </summary>
        AccountViewModel ShowAccountPage(UserSession user, EventHandler getMoreStorageChanged = null)
        {
            // The locator wraps the signed-in user's container, so the page gets that user's
            // services, including a recording browser registered earlier.
            var page = new AccountViewModel { ServiceLocator = new NullableUnityServiceLocator(user.Container) };
            var view = new TestView();
            page.View = view;
            // The getters are read for their effect: each creates the value or command that a WPF
            // binding would read before the view loads.
            GC.KeepAlive(new object[] { page.Username, page.AccountDetails, page.GetMoreStorage, page.ViewPlanOptions });
            if (getMoreStorageChanged != null)
                page.GetMoreStorage.CanExecuteChanged += getMoreStorageChanged;
            view.Load();
            return page;
        }

        /// <summary>The first value the page shows, once its view asks for it as the page's AsyncContent does.</summary>
        static T Shown<T>(IAsyncValueViewModel value)
        {
            // Must come before Value is read, in the order AsyncContent uses. Values whose content
            // is not a T are skipped, and the first T ends the wait.
            value.ViewInitialized();
            return AppFixture.Await(value.Value.Select(c => c.Value).OfType<T>().Take(1));
        }

        /// <summary>Uploads a file of this many bytes to the account's root album through the product's upload queue.</summary>
        void Upload(UserSession user, int bytes)
        {
            // Named after the user, so tests with different users never write to the same path.
            var path = Path.Combine(_app.AppData, user.Username + ".jpg");
            File.WriteAllBytes(path, new byte[bytes]);
            var file = AppFixture.Await(user.Container.Resolve<IStorageService>().GetFile(path));
            // Only queues the upload. Nothing is sent until the transfer service is started on the
            // next line.
            AppFixture.Await(user.Container.Resolve<IAlbumServiceWrapper>().UploadMediaToAlbum(user.Username, file, "big.jpg", MediaType.Image, bytes, new Dictionary<string, string>()));
            AppFixture.Await(user.Container.Resolve<IBackgroundTransferService>().Start(_app.Schedulers.ThreadPool));
            // Checks for exactly one media item, which holds only because each test signs in a new
            // user with an empty account. This wait is given a longer timeout than the others.
            AppFixture.Eventually(() => _app.Server.Media(user.Username).Count == 1, "the file is uploaded", 60);
        }

        [SkippableFact]
        public void Account_page_shows_the_pro_account_and_offers_no_more_storage()
        {
            _app.RequireDatabase();
            // The server's account starts with 750 MB allowed, the MediumPro level and premium
            // set, and nothing used.
            using (var user = _app.SignInNewUser(("megabytes_allowed", 750), ("account_level", "MediumPro"), ("premium", true)))
            {
                var page = ShowAccountPage(user);

                var account = Shown<AccountInfo>(page.AccountDetails);
                // Remaining is capacity minus usage: 750 − 0 = 750.
                Assert.Equal((750L, 0L, 750L, AccountLevel.MediumPro, true), (account.Capacity, account.Usage, account.Remaining, account.AccountLevel, account.IsPremium));
                Assert.Equal(user.Username, Shown<string>(page.Username));
                // Polled because the command's state follows the account, which arrives after the
                // page loads.
                AppFixture.Eventually(() => !page.GetMoreStorage.CanExecute(null), "Get More Storage is disabled for a pro account");
            }
        }

        [SkippableFact]
        public void Free_account_gets_more_storage_and_views_plans_through_the_signed_site_login()
        {
            _app.RequireDatabase();
            using (var user = _app.SignInNewUser())
            {
                var browser = UseRecordingBrowser(user);
                // The command answers true until its first value, the account's level, reaches it.
                var accountReached = new ManualResetEventSlim();
                // The handler marks the first change of Get More Storage. Until then its
                // CanExecute is true no matter the level.
                var page = ShowAccountPage(user, (s, e) => accountReached.Set());
                Assert.Equal(AccountLevel.Free, Shown<AccountInfo>(page.AccountDetails).AccountLevel);

                Assert.True(accountReached.Wait(TimeSpan.FromSeconds(20)), "the account reaches Get More Storage");
                // Checked only after the account has reached the command, so a true here comes
                // from the Free level.
                Assert.True(page.GetMoreStorage.CanExecute(null), "Get More Storage is enabled for a free account");
                page.GetMoreStorage.Execute(null);
                // Get More Storage opens a signed site-login link, and the address the server
                // redirects it to must be the pricing page with its tracking parameters.
                Assert.Equal("http://site.example/pricing?utm_source=windtu&utm_medium=pricing", SiteLoginTarget(browser.Next()));

                page.ViewPlanOptions.Execute(null);
                var signed = browser.Next();
                // View Plan Options also goes through the signed /sitelogin link on the API host,
                // and the server sends it on to the upgrade page.
                Assert.Equal(("api.media.example", "/sitelogin"), (signed.Host, signed.AbsolutePath));
                Assert.Equal("http://site.example/upgrade?utm_source=windtu&utm_medium=goPRO", SiteLoginTarget(signed));
                // Neither command may show a message box.
                Assert.Empty(_app.Messages.Items);
            }
        }

        [SkippableFact]
        public void A_full_quota_pauses_the_uploads_tray_popups_need_WPF()
        {
            // TrayViewModel.MonitorAccountStorage reaches its popups, but they build BitmapImages (PresentationCore), which
            // Mono lacks: the storage state they are shown from and the uploads' pause are checked here.
            _app.RequireDatabase();
            using (var user = _app.SignInNewUser())
            {
                // 8 << 20 is 8,388,608, so this is one byte past 8 MiB, which the server's account
                // counts as 9 megabytes used.
                Upload(user, (8 << 20) + 1);
                Assert.Equal(9L, (long)_app.Server.Account(user.Username)["megabytes_used"]);
                var manager = user.Container.Resolve<IUploadManagerService>();
                // A ReplaySubject keeps every state, so Skip(n).Take(1) reads the n-th state no
                // matter when it arrived.
                var states = new ReplaySubject<StorageStatus>();
                using (manager.StorageState.Subscribe(states))
                {
                    // Monitoring starts only after the subscription above, so the first state is
                    // caught.
                    AppFixture.Await(manager.StartMonitoringUploads());
                    Assert.Equal(StorageStatus.WithinCapacity, AppFixture.Await(states.Take(1)));

                    // 9 of 10 MB is 90%, the soft limit: the state changes, but uploads keep
                    // working.
                    _app.Server.SetAccount(user.Username, ("megabytes_allowed", 10));
                    AppFixture.Await(manager.Refresh());
                    Assert.Equal(StorageStatus.SoftLimitOverflow, AppFixture.Await(states.Skip(1).Take(1)));
                    Assert.Equal(ServiceState.Working, AppFixture.Await(manager.UploadStatus.Take(1)));

                    // 9 of 9 MB is 100%: the storage is full.
                    _app.Server.SetAccount(user.Username, ("megabytes_allowed", 9));
                    AppFixture.Await(manager.Refresh());
                    Assert.Equal(StorageStatus.Full, AppFixture.Await(states.Skip(2).Take(1)));
                    // Waits for Paused rather than taking the first status, which may still be
                    // Working.
                    Assert.Equal(ServiceState.Paused, AppFixture.Await(manager.UploadStatus.FirstAsync(state => state == ServiceState.Paused)));
                }
            }
        }

        [SkippableFact]
        public void A_newer_server_version_prompts_and_yes_opens_the_download()
        {
            _app.RequireDatabase();
            // The number the tests compare is the one the version service derives from the
            // assembly version.
            var current = AppFixture.Await(_app.Root.Resolve<IVersionService>().GetCurrentApplicationVersionNumber());
            using (var user = _app.SignInNewUser())
            {
                var browser = UseRecordingBrowser(user);
                var monitor = _app.Show(new UpgradeMonitorViewModel(), user.Container);
                try
                {
                    // One above the current number is a newer version. The answer is set before
                    // the check, so the prompt is answered Yes.
                    _app.Server.SetVersion(("version", current + 1), ("url", "http://site.example/download/bradatro.msi"));
                    _app.Messages.Answer = MessageBoxResult.Yes;
                    monitor.CheckForUpdate.Execute(null);
                    _app.Messages.WaitFor(text => text == "A new version of Bradatro is available. Would you like to download it?");
                    // Yes opens exactly the address the server returned with the version.
                    Assert.Equal("http://site.example/download/bradatro.msi", browser.Next().OriginalString);
                }
                finally
                {
                    // Runs even if the test fails, so later tests of the collection do not get
                    // this version from the server.
                    _app.Server.SetVersion(("version", 0));
                }
            }
        }

        [SkippableFact]
        public void The_same_server_version_says_up_to_date()
        {
            _app.RequireDatabase();
            var current = AppFixture.Await(_app.Root.Resolve<IVersionService>().GetCurrentApplicationVersionNumber());
            using (var user = _app.SignInNewUser())
            {
                var browser = UseRecordingBrowser(user);
                var monitor = _app.Show(new UpgradeMonitorViewModel(), user.Container);
                try
                {
                    // The same number as the running version means no update.
                    _app.Server.SetVersion(("version", current));
                    monitor.CheckForUpdate.Execute(null);
                    _app.Messages.WaitFor(text => text == "You have the latest Bradatro version");
                    // Waits for the command to end, so the empty browser check is not made while
                    // the check could still open the download.
                    AppFixture.Eventually(() => !((IAsyncCommand2)monitor.CheckForUpdate).IsExecuting, "the check ends");
                    Assert.Empty(browser.Opened);
                }
                finally
                {
                    _app.Server.SetVersion(("version", 0));
                }
            }
        }

        /// <summary>The stand-in only serves whole numbers, so the upgrade service's reply stands in here.</summary>
        sealed class UpgradeReply : IUpgradeService
        {
            /// <summary>
            /// A version that is not a whole number, so converting it to a version number fails.
            /// </summary>
            public IAsyncValue<BradatroUpdateResponse> CheckForUpdatedVersion(string version) =>
                AsyncValue.Return(new BradatroUpdateResponse { Version = "1.2.3", Url = "http://site.example/download" });
        }

        [SkippableFact]
        public void A_non_numeric_server_version_fails_the_check()
        {
            _app.RequireDatabase();
            using (var user = _app.SignInNewUser())
            {
                // Registered before the monitor is shown, so the monitor's check gets this reply
                // and not the server's.
                user.Container.RegisterInstance<IUpgradeService>(new UpgradeReply());
                var monitor = _app.Show(new UpgradeMonitorViewModel(), user.Container);
                monitor.CheckForUpdate.Execute(null);
                _app.Messages.WaitFor(text => text == "Failed to check for update");
                // The failure shows only its message: no download prompt is shown and no other
                // message appears.
                Assert.Equal(new[] { "Failed to check for update" }, _app.Messages.Items);
            }
        }

        [Fact]
        public void About_shows_the_assembly_version()
        {
            // Uses the root container and no user or database, so this is a plain Fact.
            var about = _app.Show(new AboutViewModel(), _app.Root);
            var assembly = typeof(VersionService).Assembly.GetName().Version;
            // The whole four-part assembly version is compared as text.
            Assert.Equal(assembly.ToString(), about.VersionNumber.ToString());
        }

        [SkippableFact]
        public void Each_read_of_the_account_polls_the_server()
        {
            // The 30 s repeat runs on the fixture's real thread-pool scheduler: only the poll each read starts with is checked.
            _app.RequireDatabase();
            using (var user = _app.SignInNewUser(("megabytes_allowed", 300)))
            {
                var accounts = user.Container.Resolve<IAccountInfoService>();
                // With nothing uploaded, the first read gives capacity 300 at the Free level.
                var first = AppFixture.Await(accounts.Account.Take(1));
                Assert.Equal((300L, AccountLevel.Free), (first.Capacity, first.AccountLevel));

                _app.Server.SetAccount(user.Username, ("megabytes_allowed", 400), ("account_level", "Pro"));
                // A new subscription gets the changed account at once, without waiting for the 30
                // s repeat, because each read begins with a poll. Remaining is 400 − 0 = 400.
                var next = AppFixture.Await(accounts.Account.Take(1));
                Assert.Equal((400L, 400L, AccountLevel.Pro), (next.Capacity, next.Remaining, next.AccountLevel));
            }
        }

        [SkippableFact]
        public void Storage_state_edges_at_90_and_100_percent_and_zero_capacity()
        {
            _app.RequireDatabase();
            using (var user = _app.SignInNewUser())
            {
                // Brings usage to 9 MB, as in the quota test above.
                Upload(user, (8 << 20) + 1);
                var manager = user.Container.Resolve<IUploadManagerService>();
                // Select is lazy, so the ToArray below changes the allowance and reads the state
                // one value at a time, in order. With 9 MB used: 11 gives 81.8% (within), 10 gives
                // 90% (soft limit), 9 gives 100% and 8 gives 112.5% (both full), and a capacity of
                // 0 counts as full.
                var states = new[] { 11, 10, 9, 8, 0 }.Select(allowed =>
                {
                    _app.Server.SetAccount(user.Username, ("megabytes_allowed", allowed));
                    // Counts on each new subscription reading the account from the server again,
                    // as the polling test shows.
                    return AppFixture.Await(manager.StorageState.Take(1));
                });
                Assert.Equal(new[] { StorageStatus.WithinCapacity, StorageStatus.SoftLimitOverflow, StorageStatus.Full, StorageStatus.Full, StorageStatus.Full }, states.ToArray());
                // With capacity 0 and 9 MB used, remaining space is reported as 0, not as 0 − 9.
                Assert.Equal(0L, AppFixture.Await(user.Container.Resolve<IAccountInfoService>().ObserveRemainingSpace().Take(1)));
            }
        }

        [Fact]
        public void Version_number_is_major_and_two_digit_minor_and_build()
        {
            var versions = _app.Root.Resolve<IVersionService>();
            var v = typeof(VersionService).Assembly.GetName().Version;
            // For example, 1.2.3 gives 1 × 10000 + 2 × 100 + 3 = 10203.
            Assert.Equal(v.Major * 10000 + v.Minor * 100 + v.Build, AppFixture.Await(versions.GetCurrentApplicationVersionNumber()));
            // The same version formats as "1.02.03": the minor part and the build are padded to
            // two digits.
            Assert.Equal($"{v.Major}.{v.Minor:00}.{v.Build:00}", AppFixture.Await(versions.GetCurrentFormattedApplicationVersion()));
        }

        [Fact]
        public void Usage_percentage_rounds_and_is_capped_at_full()
        {
            // The second and third arguments are capacity and usage, in that order.
            AccountInfo Used(long usage, long capacity) => new AccountInfo("Free", capacity, usage, 0, null, AccountLevel.Free, false);
            // 333/1000 is 33.3%, which rounds to 33, and 336/1000 is 33.6%, which rounds to 34.
            // 1200/1000 is 120%, capped at 100, and a capacity of 0 counts as 100.
            Assert.Equal(new[] { 33d, 34d, 100d, 100d }, new[] { Used(333, 1000), Used(336, 1000), Used(1200, 1000), Used(0, 0) }.Select(a => a.UsagePercentage));
        }

        [Fact]
        public void Account_level_reads_known_levels_in_any_case_and_anything_else_as_free()
        {
            AccountLevel Level(string value) => new BradatroUser { AccountTypeValue = value }.AccountLevel;
            // Case is ignored ("demopro" gives DemoPro). An unknown name, a numeric string such as
            // "42" and null all give Free, so numbers are not read as enum values.
            Assert.Equal(new[] { AccountLevel.Pro, AccountLevel.DemoPro, AccountLevel.Free, AccountLevel.Free, AccountLevel.Free },
                new[] { "Pro", "demopro", "Gold", "42", null }.Select(Level).ToArray());
        }
    }
}
