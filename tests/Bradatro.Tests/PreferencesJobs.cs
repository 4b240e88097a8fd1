using System;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using ApplicationFramework.Contracts.Messaging;
using ApplicationFramework.DAL;
using ApplicationFramework.Services.Messaging;
using Bradatro.Business.Contracts;
using Bradatro.Business.Contracts.Synchronization;
using Bradatro.Business.Exceptions;
using Bradatro.Business.Services;
using Bradatro.Business.Services.Contracts;
using Bradatro.Business.Services.FolderPrivacy;
using Bradatro.DAL.Entities;
using Bradatro.Entities;
using Bradatro.Presentation;
using Bradatro.Presentation.Preferences;
using Bradatro.Presentation.Privacy;
using Bradatro.Presentation.Quality;
using Bradatro.Presentation.Shell;
using Bradatro.Presentation.Wizard;
using Newtonsoft.Json.Linq;
using Unity;
using velneNex.Umbrella.Presentation.Light;
using velneNex.Umbrella.Presentation.Light.Extensions;
using velneNex.Umbrella.Unity;
using Xunit;
using Resolution = Bradatro.Business.Constants.ResolutionItem;

namespace Bradatro.Tests
{
    /// <summary>
    /// The first-run intro, the setup wizard, the folders to back up, folder privacy, auto backup on/off and upload
    /// quality, with the rules they rest on.
    /// </summary>
    [Collection(AppCollection.Name)]
    public class PreferencesJobs : IDisposable
    {
        /// <summary>
        /// The one fixture shared by the whole collection; its recorded items and scheduler errors
        /// carry over between tests unless cleared.
        /// </summary>
        readonly AppFixture _app;
        /// <summary>
        /// A unique root per test-class instance, so folders made by Folder never collide between
        /// tests and Dispose can delete them all at once.
        /// </summary>
        readonly string _folders = Path.Combine(Path.GetTempPath(), "BradatroFolders_" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// The folder that a new user's preferences page lists by itself before any folder is
        /// stored; the tests wait for it before changing the list.
        /// </summary>
        readonly string _pictures;
        /// <summary>
        /// Read in a field initializer, which runs before the constructor body overwrites the
        /// variable. It is null when the variable was unset, and Dispose then passes null back,
        /// which removes the variable.
        /// </summary>
        readonly string _picturesBefore = Environment.GetEnvironmentVariable("XDG_PICTURES_DIR");

        public PreferencesJobs(AppFixture app)
        {
            _app = app;
            // Clearing here means Messages, Navigation and Schedulers.Errors hold only what this
            // test caused, which Dispose relies on when it asserts no errors.
            app.ClearRecorded();
            // My Pictures (Mono reads it from XDG_PICTURES_DIR): a folder of this test's own.
            _pictures = Folder("Pictures");
            Environment.SetEnvironmentVariable("XDG_PICTURES_DIR", _pictures);
        }

        /// <summary>
        /// Cleanup runs before the assertion, so a failed Assert.Empty still leaves the environment
        /// restored and the folders deleted.
        /// </summary>
        public void Dispose()
        {
            Environment.SetEnvironmentVariable("XDG_PICTURES_DIR", _picturesBefore);
            // An IOException, such as one from a file still held open, is swallowed so a cleanup
            // problem does not fail an otherwise passing test.
            try
            {
                Directory.Delete(_folders, true);
            }
            catch (IOException)
            {
            }
            Assert.Empty(_app.Schedulers.Errors);
        }

        /// <summary>A real folder on disk under this test's temporary folder.</summary>
        string Folder(string relativePath) => Directory.CreateDirectory(Path.Combine(_folders, relativePath)).FullName;

        /// <summary>
        /// Runs a new query for all rows of T through the user's unit-of-work factory on the thread
        /// pool and blocks for the array (up to 30 s). Each call reads afresh, which is what lets
        /// Eventually loops see later writes.
        /// </summary>
        T[] Rows<T>(UserSession user) where T : class =>
            AppFixture.Await(user.Container.Resolve<IUnitOfWorkFactory>().ExecuteQuery<T, T[]>(q => q.ToArray(), _app.Schedulers.ThreadPool));

        /// <summary>
        /// The stored text of one setting, or null while no row has that name; SingleOrDefault
        /// throws if two rows share it.
        /// </summary>
        string Setting(UserSession user, string name) => Rows<ApplicationSetting>(user).SingleOrDefault(s => s.Name == name)?.Value;

        /// <summary>
        /// As AppFixture.Show, with the page's bindings read before its view loads, as WPF does (the async values
        /// wait for the view's Loaded).
        /// </summary>
        static T Open<T>(T page, UserSession user, Func<T, object> bindings) where T : ViewModelBase
        {
            page.ServiceLocator = new NullableUnityServiceLocator(user.Container);
            var view = new TestView();
            page.View = view;
            // Calling the selector creates the page's async values before Load, as WPF bindings
            // would; KeepAlive keeps the returned values referenced so the call is not discarded.
            GC.KeepAlive(bindings(page));
            view.Load();
            return page;
        }

        /// <summary>
        /// Reads the folder list, Save and the auto-backup switch, the three values every
        /// preferences page in these tests is bound to.
        /// </summary>
        static T OpenPreferences<T>(T page, UserSession user) where T : PreferencesViewModel =>
            Open(page, user, p => new object[] { p.SynchronizableFolder.SynchronizedFolders, p.SaveCommand, p.AutoUpload.AutoBackup });

        /// <summary>What an async value shows now, once its view has asked for it (as the view's AsyncContent does).</summary>
        static object Current(IAsyncValueViewModel value)
        {
            value.ViewInitialized();
            // Take(1) gives the value the async value holds now; Await throws a TimeoutException
            // if none comes within 30 s.
            return AppFixture.Await(value.Value.Take(1)).Value;
        }

        /// <summary>The folder rows the page shows now.</summary>
        static string[] Shown(PreferencesViewModel page) =>
            (Current(page.SynchronizableFolder.SynchronizedFolders) as FolderDescriptorViewModel[])?.Select(f => f.Path).ToArray() ?? new string[0];

        /// <summary>
        /// Holds once every given path is shown; extra rows do not matter. For example, paths {A}
        /// with shown {A, B} leaves Except empty, so it is satisfied.
        /// </summary>
        static void WaitUntilShown(PreferencesViewModel page, params string[] paths) =>
            AppFixture.Eventually(() => !paths.Except(Shown(page)).Any(), "the page lists " + string.Join(", ", paths));

        /// <summary>Whether the channel shows this text within the time.</summary>
        static bool Shows(TestAsyncMessaging channel, string text, int seconds)
        {
            // WaitForText signals absence only by a TimeoutException, so it is turned into false;
            // a test can then assert that a text did not appear, at the cost of waiting the full
            // time.
            try
            {
                channel.WaitForText(text, seconds);
                return true;
            }
            catch (TimeoutException)
            {
                return false;
            }
        }

        /// <summary>
        /// Unlike Current, skips values that are null or not a T and waits for the first T, so it
        /// does not return before the list has loaded.
        /// </summary>
        static T ValueOf<T>(IAsyncValueViewModel value) where T : class
        {
            value.ViewInitialized();
            return AppFixture.Await(value.Value.Select(c => c.Value as T).Where(v => v != null).Take(1));
        }

        /// <summary>The privacy a folder's privacy view model shows (its value wraps the setting).</summary>
        static PrivacySetting? ShownPrivacy(IAsyncValueViewModel value)
        {
            var shown = Current(value);
            // The shown object's type is not named here, so its PrivacySetting property is read by
            // reflection; a null value yields null.
            return (PrivacySetting?)shown?.GetType().GetProperty("PrivacySetting").GetValue(shown);
        }

        static void Save(PreferencesViewModel page)
        {
            // Save is enabled only while the page differs from what is stored (see the test of
            // that rule), and not before the page has loaded, so the command is executed only once
            // it can run.
            AppFixture.Eventually(() => page.SaveCommand.CanExecute(null), "Save is enabled");
            page.SaveCommand.Execute(null);
        }

        JToken ServerAlbum(UserSession user, string id) => _app.Server.Albums(user.Username).SingleOrDefault(a => (string)a["id"] == user.Username + "/" + id);

        /// <summary>A folder row as the Preferences page makes it: its album is the machine's album + "/" + the folder's name.</summary>
        static IFolderDescriptor Row(UserSession user, string path) =>
            new FolderDescriptor(path, true, user.Container.Resolve<IAlbumServiceWrapper>().AutoUploadTargetAlbum + "/" + Path.GetFileName(path));

        /// <summary>Types the password into the prompt and presses OK; true if that closes the prompt.</summary>
        static bool EnterPassword(PasswordPromptViewModel prompt, string password)
        {
            var closed = false;
            // The subscription lasts only for the OK press, so closed becomes true only if Execute
            // completes the prompt at once. A later completion no longer sets the local.
            using (prompt.Completed.Subscribe(_ => closed = true))
            {
                prompt.Value = password;
                prompt.Ok.Execute(null);
            }
            return closed;
        }

        /// <summary>
        /// A new signed-in user as BradatroDesktopApplication.InitializeApp leaves it before the first page: the intro and
        /// manual-upload settings read (so stored) and the machine's album created.
        /// </summary>
        UserSession SignIn()
        {
            var user = _app.SignInNewUser();
            var settings = user.Container.Resolve<ISettingsService>();
            // Reading a setting for the first time stores its default (see that test), so these
            // reads leave the intro flag and the manual-upload choice stored as the application
            // would.
            settings.HasGoneThroughIntroFlow();
            AppFixture.Await(settings.GetValue("Wizard.ManualUpload", () => false).Take(1));
            // The machine's album is created here because Row and the stored rows' TargetAlbum are
            // built from AutoUploadTargetAlbum.
            AppFixture.Await(user.Container.Resolve<IApplicationStartupService>().CreateDefaultAutoUploadAlbum());
            return user;
        }

        /// <summary>A user who has folders stored already (so My Pictures is not added).</summary>
        void StoreFolders(UserSession user, params string[] paths) =>
            AppFixture.Await(user.Container.Resolve<ISynchronizationPathService>().SetSynchronizedFoldersAsync(paths.Select(p => Row(user, p)).ToArray(), _app.Schedulers));

        [SkippableFact]
        public void First_run_intro_stores_its_flag_and_the_chosen_folders()
        {
            _app.RequireDatabase();
            using (var user = SignIn())
            {
                // The intro hosts a nested preferences page, so its folder list is the binding
                // read before load.
                var intro = Open(new FirstUxShellViewModel(), user, p => p.UserUploadPreferences.SynchronizableFolder.SynchronizedFolders);
                var chosen = Folder("Holidays");
                var preferences = intro.UserUploadPreferences;
                WaitUntilShown(preferences, _pictures);
                preferences.SynchronizableFolder.DropFoldersCommand.Execute(new[] { chosen });
                WaitUntilShown(preferences, _pictures, chosen);

                // Two presses from the first step reach Step3State, and by then the intro flag
                // must be stored.
                intro.NextStepCommand.Execute(null);
                intro.NextStepCommand.Execute(null);
                Assert.Equal("Step3State", intro.CurrentVisualState);
                AppFixture.Eventually(() => Setting(user, "FirstUx.HasGoneThroughIntroFlow") == "True", "the intro flag is stored");

                AppFixture.Eventually(() => intro.FinishCommand.CanExecute(null), "Finish is enabled");
                intro.FinishCommand.Execute(null);
                _app.Navigation.WaitFor(p => p == ApplicationPages.UploadProgress);
                // Both sides are sorted because only the set of stored paths is checked, not their
                // order.
                Assert.Equal(new[] { _pictures, chosen }.OrderBy(p => p), Rows<SynchronizedPath>(user).Select(r => r.Path).OrderBy(p => p));
                Assert.Equal("True", Setting(user, "SynchronizationService.AutoSyncState"));
            }
        }

        [SkippableFact]
        public void Wizard_next_saves_the_preferences_and_moves_to_the_next_page()
        {
            _app.RequireDatabase();
            using (var user = SignIn())
            {
                var page = OpenPreferences(new WizardPreferencesViewModel(), user);
                WaitUntilShown(page, _pictures);
                AppFixture.Eventually(() => page.WizardNavigation.Next.CanExecute(null), "Next is enabled");
                // Next saves the page first: the stored rows then hold just My Pictures, the only
                // folder shown.
                page.WizardNavigation.Next.Execute(null);

                _app.Navigation.WaitFor(p => p == ApplicationPages.WizardPrivacy);
                Assert.Equal(new[] { _pictures }, Rows<SynchronizedPath>(user).Select(r => r.Path));

                // The privacy step, as WizardPrivacyViewModel builds its navigation, goes on to quality.
                var privacy = _app.Show(new WizardNavigationViewModel(ApplicationPages.WizardPrivacy), user.Container);
                AppFixture.Eventually(() => privacy.Next.CanExecute(null), "Next is enabled on the privacy step");
                privacy.Next.Execute(null);
                _app.Navigation.WaitFor(p => p == ApplicationPages.WizardQuality);
            }
        }

        [SkippableFact]
        public void Wizard_last_and_complete_store_their_settings()
        {
            _app.RequireDatabase();
            using (var user = SignIn())
            {
                var preferences = OpenPreferences(new WizardPreferencesViewModel(), user);
                AppFixture.Eventually(() => preferences.Last.CanExecute(null), "Last is enabled");
                // Last skips to the education page and stores Wizard.ManualUpload as True, where
                // SignIn had stored its default.
                preferences.Last.Execute(null);
                _app.Navigation.WaitFor(p => p == ApplicationPages.WizardEducation);
                AppFixture.Eventually(() => Setting(user, "Wizard.ManualUpload") == "True", "manual upload is chosen");

                var education = _app.Show(new WizardEducationViewModel(), user.Container);
                // The education page is the wizard's end: it has no next page, and Complete stores
                // Wizard.Completed.
                Assert.False(education.WizardNavigation.HasNextPage);
                education.WizardNavigation.Complete.Execute(null);
                AppFixture.Eventually(() => Setting(user, "Wizard.Completed") == "True", "the wizard is completed");
            }
        }

        [SkippableFact]
        public void Chosen_folders_are_stored_on_save_and_removing_my_pictures_opts_out()
        {
            _app.RequireDatabase();
            using (var user = SignIn())
            {
                var page = OpenPreferences(new PreferencesViewModel(), user);
                WaitUntilShown(page, _pictures);
                var chosen = Folder("Family");
                page.SynchronizableFolder.DropFoldersCommand.Execute(new[] { chosen });
                WaitUntilShown(page, chosen);
                // The row view models are needed because DeleteCommand takes the row to remove as
                // its parameter.
                var pictures = ValueOf<FolderDescriptorViewModel[]>(page.SynchronizableFolder.SynchronizedFolders).Single(f => f.Path == _pictures);
                AppFixture.Eventually(() => pictures.DeleteCommand.CanExecute(pictures), "Remove is enabled");
                pictures.DeleteCommand.Execute(pictures);
                AppFixture.Eventually(() => !Shown(page).Contains(_pictures), "My Pictures is removed");
                Save(page);

                _app.Navigation.WaitFor(p => p == ApplicationPages.UploadProgress);
                // Single also proves My Pictures was not stored.
                var row = Rows<SynchronizedPath>(user).Single();
                Assert.Equal(chosen, row.Path);
                // The stored row keeps the page's own settings: watched, and its album is the
                // machine's album followed by the folder's name.
                Assert.True(row.IsWatched);
                Assert.Equal(user.Container.Resolve<IAlbumServiceWrapper>().AutoUploadTargetAlbum + "/Family", row.TargetAlbum);
                AppFixture.Eventually(() => Setting(user, "SynchronizationService.AutoPopulateMyPicturesOptOut") == "True", "the opt-out is stored");

                // The next visit shows the stored folder and does not bring My Pictures back.
                var again = OpenPreferences(new PreferencesViewModel(), user);
                WaitUntilShown(again, chosen);
                // Exact equality, so My Pictures must not come back once the opt-out is stored.
                Assert.Equal(new[] { chosen }, Shown(again));
            }
        }

        [SkippableFact]
        public void Folder_names_must_be_2_to_50_characters()
        {
            _app.RequireDatabase();
            using (var user = SignIn())
            {
                var page = OpenPreferences(new PreferencesViewModel(), user);
                WaitUntilShown(page, _pictures);
                // The bounds are inclusive: names of 1 and 51 characters are refused, and names of
                // 2 and 50 characters are kept.
                string[] names = { "a", "ab", new string('f', 50), new string('f', 51) };
                // All four are dropped at once, so one message covers both refused names while the
                // valid ones are still added.
                page.SynchronizableFolder.DropFoldersCommand.Execute(names.Select(Folder).ToArray());

                _app.Messages.WaitFor(m => m.StartsWith("The name of one or more of your folders has an unsupported length.") && m.Contains("between 2 and 50 characters"));
                WaitUntilShown(page, Path.Combine(_folders, names[1]), Path.Combine(_folders, names[2]));
                // Ordinal order puts uppercase before lowercase, so "Pictures" (P is 0x50) comes
                // before "ab" (a is 0x61), which comes before the fifty f's.
                Assert.Equal(new[] { "Pictures", names[1], names[2] }, Shown(page).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal));
            }
        }

        [SkippableFact]
        public void A_folder_inside_or_around_a_chosen_one_is_refused()
        {
            _app.RequireDatabase();
            using (var user = SignIn())
            {
                var page = OpenPreferences(new PreferencesViewModel(), user);
                WaitUntilShown(page, _pictures);
                var inside = Folder("Pictures/2020");
                var sibling = Folder("Pictures2");
                // "inside" lies under My Pictures and _folders contains it, so both are refused.
                // "Pictures2" shares the text "Pictures" without being nested, so it is accepted,
                // which shows nesting is judged by path and not by string prefix.
                page.SynchronizableFolder.DropFoldersCommand.Execute(new[] { inside, _folders, sibling });

                _app.Status.WaitForText("A conflict occurred because one of the folders added either has or is part of a folder already being monitored.");
                WaitUntilShown(page, sibling);
                Assert.Equal(new[] { _pictures, sibling }, Shown(page));
            }
        }

        [SkippableFact]
        public void Save_refuses_nested_folders_added_together_and_stores_nothing()
        {
            _app.RequireDatabase();
            using (var user = SignIn())
            {
                var page = OpenPreferences(new PreferencesViewModel(), user);
                WaitUntilShown(page, _pictures);
                var outer = Folder("Trips");
                var inner = Folder("Trips/Rome");
                // Both are added to the page together without being refused at drop time; the
                // conflict shows only on save.
                page.SynchronizableFolder.DropFoldersCommand.Execute(new[] { outer, inner });
                WaitUntilShown(page, outer, inner);
                Save(page);

                // The expected text is taken from the exception itself, so the test follows its
                // wording.
                _app.Status.WaitForText(new DualMonitoringException().Message);
                Assert.Empty(Rows<SynchronizedPath>(user));
                // Refused saves do not leave the page, unlike the successful saves above, which go
                // to UploadProgress.
                Assert.DoesNotContain(ApplicationPages.UploadProgress, _app.Navigation.Items);
            }
        }

        [SkippableFact]
        public void Folder_privacy_reaches_the_server()
        {
            _app.RequireDatabase();
            using (var user = SignIn())
            {
                var folder = Row(user, Folder("Garden"));
                var root = AppFixture.Await(user.Container.Resolve<IAlbumServiceWrapper>().GetRootAlbumIdentifier());
                var row = Open(new FolderItemPrivacySettingsViewModel(root, folder), user, p => p.Value);
                // Reading the privacy creates the folder's album.
                AppFixture.Eventually(() => ShownPrivacy(row.Value) == PrivacySetting.Private, "the album's privacy is shown");
                // The album exists on the server before any privacy is set, only from reading it.
                Assert.NotNull(ServerAlbum(user, folder.TargetAlbum));

                row.SetPrivacy.Execute(PrivacySetting.Public);
                AppFixture.Eventually(() => (string)ServerAlbum(user, folder.TargetAlbum)["privacy"] == "Public", "the album is public");
                // The page shows the new privacy only after the server holds it.
                AppFixture.Eventually(() => ShownPrivacy(row.Value) == PrivacySetting.Public, "the new privacy is shown");
            }
        }

        [SkippableFact]
        public void Protecting_a_folder_asks_for_a_password_of_valid_format()
        {
            _app.RequireDatabase();
            using (var user = SignIn())
            {
                var folder = Row(user, Folder("Kids"));
                var root = AppFixture.Await(user.Container.Resolve<IAlbumServiceWrapper>().GetRootAlbumIdentifier());
                var properties = Open(new FolderPropertiesViewModel(), user, p => p.Value);
                properties.Initialize(root, folder);
                AppFixture.Eventually(() => ShownPrivacy(properties.Value) == PrivacySetting.Private, "the album's privacy is shown");

                string refusal = null;
                // Starts true so that Assert.False fails if the answer never ran; refusal likewise
                // stays null then and fails its assertion.
                var closedOnRefusal = true;
                // The doubles call this with the prompt they were asked to show. A five-character
                // password is entered first and must leave the prompt open with its error; a valid
                // one then closes it, and Ok is returned.
                _app.Popups.Answer = shown =>
                {
                    var prompt = (PasswordPromptViewModel)shown;
                    closedOnRefusal = EnterPassword(prompt, "12345");
                    refusal = prompt.ErrorNotification;
                    return EnterPassword(prompt, "kids-2020") ? MessaggingResult.Ok : MessaggingResult.Cancel;
                };
                properties.SetPrivacy.Execute(PrivacySetting.Protected);

                AppFixture.Eventually(() => (string)ServerAlbum(user, folder.TargetAlbum)["privacy"] == "Protected", "the album is protected");
                Assert.Equal("kids-2020", (string)ServerAlbum(user, folder.TargetAlbum)["password"]);
                Assert.Equal("Invalid password format.", refusal);
                Assert.False(closedOnRefusal);
            }
        }

        [SkippableFact]
        public void Auto_backup_off_stops_watching_the_folders()
        {
            _app.RequireDatabase();
            using (var user = SignIn())
            {
                var watched = Folder("Camera");
                StoreFolders(user, watched);
                WindowsDrivesOnMono.Use(user.Container);
                // Starting the service shows the checking notification once; the test waits for it
                // before clearing.
                AppFixture.Await(user.Container.Resolve<ISynchronizationService>().Start(_app.Schedulers.ThreadPool));
                const string checking = "Checking for new photos & videos...";
                _app.Notifications.WaitForText(checking);
                var page = OpenPreferences(new PreferencesViewModel(), user);
                WaitUntilShown(page, watched);
                // The watcher sees a new file.
                _app.Notifications.Clear();
                File.WriteAllText(Path.Combine(watched, "before.txt"), "seen");
                _app.Notifications.WaitForText(checking);

                page.AutoUpload.AutoBackup = false;
                Save(page);
                AppFixture.Eventually(() => Setting(user, "SynchronizationService.AutoSyncState") == "False", "auto backup is off");

                // Cleared so that any earlier notification cannot make the negative check below
                // fail.
                _app.Notifications.Clear();
                File.WriteAllText(Path.Combine(watched, "after.txt"), "not seen");
                // Waits the full 8 s when nothing is shown; a notification within that time means
                // the folder is still watched.
                Assert.False(Shows(_app.Notifications, checking, 8));
            }
        }

        [SkippableFact]
        public void Chosen_quality_is_stored_and_original_is_offered_to_a_premium_account_only()
        {
            _app.RequireDatabase();
            using (var user = SignIn())
            {
                var page = Open(new QualityViewModel(), user, p => p.ResolutionSelection.Resolutions);
                var resolutions = ValueOf<SelectableListViewModel<Resolution>>(page.ResolutionSelection.Resolutions);
                // The entry with Resolution 0 is listed but not available to an account that is
                // not premium.
                Assert.False(resolutions.Single(r => r.Resolution == 0).IsAvailable);

                var large = resolutions.Single(r => r.Resolution == 2048);
                resolutions.Select.Execute(large);
                AppFixture.Eventually(() => resolutions.SelectedItem == large, "the choice is highlighted");
                // Checked once the highlight is seen; the choice is stored as text.
                Assert.Equal("2048", Setting(user, "SynchronizationService.PhotoUploadResolution"));

                // Only a page opened after this change sees the premium flag; the first page is
                // not checked again.
                _app.Server.SetAccount(user.Username, ("premium", true));
                var premium = Open(new QualityViewModel(), user, p => p.ResolutionSelection.Resolutions);
                Assert.True(ValueOf<SelectableListViewModel<Resolution>>(premium.ResolutionSelection.Resolutions).Single(r => r.Resolution == 0).IsAvailable);
            }
        }

        [SkippableFact]
        public void Save_is_enabled_only_while_the_preferences_differ_from_the_stored_ones()
        {
            _app.RequireDatabase();
            using (var user = SignIn())
            {
                // Folders are stored before the page opens, so the page matches what is stored and
                // My Pictures is not added.
                StoreFolders(user, Folder("Stored"));
                var page = OpenPreferences(new PreferencesViewModel(), user);
                WaitUntilShown(page, Path.Combine(_folders, "Stored"));
                Assert.False(page.SaveCommand.CanExecute(null));
                page.AutoUpload.AutoBackup = false;
                AppFixture.Eventually(() => page.SaveCommand.CanExecute(null), "Save is enabled after a change");
                page.AutoUpload.AutoBackup = true;
                // Setting the switch back to its stored value disables Save again, so the
                // comparison is against what is stored and not against whether anything was ever
                // changed.
                AppFixture.Eventually(() => !page.SaveCommand.CanExecute(null), "Save is disabled once the change is undone");
            }
        }

        [SkippableFact]
        public void A_setting_read_for_the_first_time_stores_its_default()
        {
            _app.RequireDatabase();
            using (var user = SignIn())
            {
                var settings = user.Container.Resolve<ISettingsService>();
                // The first read finds no row, returns the default 640 and stores it as "640".
                Assert.Equal(640, AppFixture.Await(settings.GetValue("SynchronizationService.PhotoUploadResolution", () => 640).Take(1)));
                Assert.Equal("640", Setting(user, "SynchronizationService.PhotoUploadResolution"));
                // The second read returns the stored 640 and ignores the new default of 1024.
                Assert.Equal(640, AppFixture.Await(settings.GetValue("SynchronizationService.PhotoUploadResolution", () => 1024).Take(1)));
            }
        }

        [Fact]
        public void Password_prompt_accepts_six_or_more_allowed_characters_not_starting_with_zero()
        {
            // The refused cases are: null, five characters ("12345", "a1234"), a leading zero, a
            // space, and a non-ASCII letter in an otherwise valid six characters. Each gets a
            // fresh prompt, since a refused one stays open with its error.
            foreach (var refused in new[] { null, "12345", "a1234", "0abcdef", "abc def", "abcdé1" })
            {
                var prompt = _app.Show(new PasswordPromptViewModel(), _app.Root);
                Assert.False(EnterPassword(prompt, refused), refused);
                Assert.Equal("Invalid password format.", prompt.ErrorNotification);
            }
            // The accepted cases show that hyphens, underscores, both letter cases and a leading
            // non-zero digit are allowed, along with lengths of six or more.
            foreach (var accepted in new[] { "a12345", "1abcde", "-_aZ09", "Zz9_-xLong" })
                Assert.True(EnterPassword(_app.Show(new PasswordPromptViewModel(), _app.Root), accepted), accepted);
        }

        [Fact]
        public void Password_privacy_without_a_password_is_refused_before_reaching_the_server()
        {
            // The first argument is null, so the call can pass Assert.Throws only by refusing
            // before anything uses it: a NullReferenceException would fail the exact-type check.
            var service = new FolderPrivacyService(null, _app.Schedulers);
            var folder = new FolderDescriptor("/photos/Secret", true, "Machine/Secret");
            var error = Assert.Throws<InvalidOperationException>(() => AppFixture.Await(service.UpdatePrivacySettings("root", folder, PrivacySetting.Password, "")));
            Assert.Equal("A password needs to be specified to set the privacy protection to Shared.", error.Message);
        }
    }
}
