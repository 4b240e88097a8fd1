/*
 * Runs the manual-upload page, the album dialog and the synchronization service against the server
 * that `_app.Server` exposes, and checks the folder rules: name characters, files and subfolders
 * per folder, depth and path length, with how their errors are resolved. Each test writes files
 * under a fresh temporary folder through `Disk` and signs in a new user. It then either drops the
 * folder onto a shown `ManualUploadViewModel` or builds the job directly through `BuildJob`, as
 * the page does. `Albums`, `ServerMedia` and `ErrorNames` turn jobs and server state into string
 * arrays, so assertions compare plain arrays. The constructor clears the fixture's records, and
 * `Dispose` deletes the disk folder and asserts no thread-pool failures.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Windows;
using ApplicationFramework.Contracts.BackgroundTransfer;
using ApplicationFramework.Contracts.Messaging;
using ApplicationFramework.Storage;
using ApplicationFramework.Storage.Service;
using Bradatro.Business.Contracts;
using Bradatro.Business.Contracts.Synchronization;
using Bradatro.Business.Extensions.Synchronization;
using Bradatro.Business.Services;
using Bradatro.Business.Services.Errors;
using Bradatro.Entities;
using Bradatro.Presentation;
using Bradatro.Presentation.Create_Album;
using Bradatro.Presentation.ManualUpload;
using Unity;
using velneNex.Umbrella.Presentation.Light;
using velneNex.Umbrella.Unity;
using Xunit;

namespace Bradatro.Tests
{
    /// <summary>Manual upload, creating an album, and folder errors and their resolutions.</summary>
    [Collection(AppCollection.Name)]
    public class ManualUploadJobs : IDisposable
    {
        /// <summary>
        /// These are the file contents `Disk` writes. The first test compares each file the server
        /// stored with them byte for byte, looked up by file name.
        /// </summary>
        static readonly byte[] Png = { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A, 0, 0, 0, 13, 0x49, 0x48, 0x44, 0x52, 0, 0, 0, 1, 0, 0, 0, 1, 8, 2, 0, 0, 0, 0x90, 0x77, 0x53, 0xDE };
        static readonly byte[] Jpg = { 0xFF, 0xD8, 0xFF, 0xC0, 0, 11, 8, 0, 1, 0, 1, 1, 1, 0x11, 0, 0xFF, 0xD9 };

        readonly AppFixture _app;
        /// <summary>
        /// Created per test over the fixture's dispatcher scheduler and disposed first in
        /// `Dispose`, before the error check.
        /// </summary>
        readonly DispatcherOnMono _dispatcher;
        /// <summary>
        /// Root for every `Disk` call. xUnit makes a new class instance for each test, so each test
        /// gets its own folder, deleted in `Dispose`. Eight GUID characters keep the prefix short.
        /// </summary>
        readonly string _disk = Path.Combine(Path.GetTempPath(), "Bradatro.ManualUpload." + Guid.NewGuid().ToString("N").Substring(0, 8));

        public ManualUploadJobs(AppFixture app)
        {
            _app = app;
            // Drops what earlier tests left in the recorded messages, navigation and error queue.
            // `Items` and `WaitFor` then see only this test's output, and the `Errors` check in
            // `Dispose` covers only this test.
            app.ClearRecorded();
            _dispatcher = new DispatcherOnMono(app.Schedulers.Dispatcher);
        }

        public void Dispose()
        {
            _dispatcher.Dispose();
            // Tests that never call `Disk` create no folder, hence the existence check.
            if (Directory.Exists(_disk))
                Directory.Delete(_disk, true);
            // Runs after the test body, so a thread-pool failure fails a test whose own assertions
            // passed.
            Assert.Empty(_app.Schedulers.Errors);
        }

        /// <summary>Writes the files (paths relative to a new folder on disk, "/" between parts) and returns that folder.</summary>
        string Disk(params (string Path, byte[] Bytes)[] files)
        {
            // A new six-character subfolder per call, so two `Disk` calls in one test never share
            // files.
            var root = Path.Combine(_disk, Guid.NewGuid().ToString("N").Substring(0, 6));
            foreach (var (path, bytes) in files)
            {
                // Paths are written with '/' and converted. For example, "Trip/a.jpg" becomes
                // root, Trip, a.jpg joined with the platform's separator.
                var full = Path.Combine(root, path.Replace('/', Path.DirectorySeparatorChar));
                // Creates every missing parent. For a file at the top such as "c.png" the
                // directory is root itself, which this call also creates.
                Directory.CreateDirectory(Path.GetDirectoryName(full));
                File.WriteAllBytes(full, bytes);
            }
            return root;
        }

        /// <summary>
        /// Names 0000.jpg, 0001.jpg and so on, with empty contents. Four digits keep ordinal order
        /// equal to numeric order, so `Files("Trip", 2501)` yields Trip/0000.jpg through
        /// Trip/2500.jpg.
        /// </summary>
        static (string, byte[])[] Files(string folder, int count) =>
            Enumerable.Range(0, count).Select(i => (folder + "/" + i.ToString("D4") + ".jpg", new byte[0])).ToArray();

        /// <summary>
        /// Shows the page as the manual-upload view does (its album list is bound before the page loads) and returns
        /// the albums it lists.
        /// </summary>
        Album[] ShowWithAlbums(ViewModelBase viewModel, TargetAlbumViewModel target, UserSession user)
        {
            // Puts the navigation on the `ManualUpload` page before anything is shown, as a real
            // navigation to the page would.
            _app.Navigation.CurrentRequest = _app.Navigation.CreateNavigationRequest(ApplicationPages.ManualUpload);
            viewModel.ServiceLocator = new NullableUnityServiceLocator(user.Container);
            var view = new TestView();
            viewModel.View = view;
            // The album list is taken before `view.Load`, in the order the view binds it;
            // `ViewInitialized` follows the load.
            var albums = target.Albums;
            view.Load();
            albums.ViewInitialized();
            // Skips values whose `Value` is not an `Album[]` and returns the first that is.
            // `Await` fails after 30 seconds if none arrives.
            return (Album[])AppFixture.Await(albums.Value.Where(v => v.Value is Album[]).Take(1)).Value;
        }

        /// <summary>The manual-upload page, shown, and the albums it lists; StartUpload is disabled until items are validated.</summary>
        (ManualUploadViewModel Page, Album[] Albums) ManualUploadPage(UserSession user)
        {
            var page = new ManualUploadViewModel();
            var albums = ShowWithAlbums(page, page.TargetAlbum, user);
            // Confirms the page starts with nothing validated. Tests later wait for `StartUpload`
            // to become enabled after dropping files.
            AppFixture.Eventually(() => !page.StartUpload.CanExecute(null), "StartUpload is disabled");
            return (page, albums);
        }

        /// <summary>What reached the server: "album: file name", in order.</summary>
        string[] ServerMedia(UserSession user) =>
            _app.Server.Media(user.Username).Select(m => (string)m["album"] + ": " + (string)m["name"]).OrderBy(m => m, StringComparer.Ordinal).ToArray();

        /// <summary>The job the manual-upload page builds for these paths and the chosen album (ManualUploadViewModel.BuildJob).</summary>
        SynchronizationJob BuildJob(UserSession user, string targetAlbum, params string[] paths)
        {
            // Reads the storage items for the paths, then asks for a job in `Desynchronization`
            // mode aimed at `targetAlbum`. `Single` requires the service to return exactly one
            // job.
            var items = AppFixture.Await(user.Container.Resolve<IStorageService>().GetItems(paths));
            return AppFixture.Await(user.Container.Resolve<ISynchronizationService>()
                .BuildSynchronizationJob(items, new FolderDescriptor(null, true, targetAlbum), Bradatro.Business.Constants.UploadMode.Desynchronization)).Single();
        }

        /// <summary>Each album the job uploads into, as Synchronize names it, with its file names: "album: a.jpg, b.jpg".</summary>
        static string[] Albums(SynchronizationJob job, string root) =>
            job.SynchronizableItems.OfType<FolderSynchronization>()
                .SelectMany(Flatten)
                .OrderBy(f => f.BuildRelativeAlbumPath(root), StringComparer.Ordinal)
                .Select(f => f.BuildRelativeAlbumPath(root) + ": " + string.Join(", ", f.Children.OfType<FileSynchronization>().Select(file => file.FileName).OrderBy(n => n, StringComparer.Ordinal)))
                .ToArray();

        /// <summary>
        /// Depth-first, parent before children: Trip containing Day1 containing Morning yields
        /// Trip, Day1, Morning. The illegal-characters test relies on this order when it takes
        /// `Last()` as the deepest folder.
        /// </summary>
        static IEnumerable<FolderSynchronization> Flatten(FolderSynchronization folder) =>
            new[] { folder }.Concat(folder.Children.OfType<FolderSynchronization>().SelectMany(Flatten));

        /// <summary>
        /// Names in the job's own order, unsorted. Tests compare them with arrays of at most one
        /// name.
        /// </summary>
        static string[] ErrorNames(SynchronizationJob job) => job.Errors.Select(e => e.Definition.Name).ToArray();

        [SkippableFact]
        public void Manual_upload_puts_the_files_in_the_chosen_server_album()
        {
            _app.RequireDatabase();
            // notes.txt is dropped with the rest, but only the three images are expected on the
            // server.
            var disk = Disk(("Trip/a.jpg", Jpg), ("Trip/b.png", Png), ("c.png", Png), ("notes.txt", new byte[] { 1 }));
            using (var user = _app.SignInNewUser())
            {
                // As the app starts: the default album (which the page preselects), then the transfers.
                AppFixture.Await(user.Container.Resolve<IApplicationStartupService>().CreateDefaultAutoUploadAlbum());
                AppFixture.Await(user.Container.Resolve<IBackgroundTransferService>().Start(_app.Schedulers.ThreadPool));
                var (page, albums) = ManualUploadPage(user);
                // The page preselects another album, the default one created above. The test
                // switches to the user's root album, whose identifier is the username.
                Assert.NotEqual(user.Username, page.TargetAlbum.SelectedAlbum.Identifier);
                page.TargetAlbum.SelectedAlbum = albums.Single(a => a.Identifier == user.Username);

                page.DropFilesCommand.Execute(new[] { Path.Combine(disk, "Trip"), Path.Combine(disk, "c.png"), Path.Combine(disk, "notes.txt") });
                AppFixture.Eventually(() => page.StartUpload.CanExecute(null), "the items are validated");
                page.StartUpload.Execute(null);

                _app.Status.WaitForText("Items successfully enqueued.");
                _app.Navigation.WaitFor(p => p == ApplicationPages.UploadProgress);
                AppFixture.Eventually(() => _app.Server.Media(user.Username).Count == 3, "three files reach the server");
                // Trip becomes a sub-album under the chosen album, while the loose c.png goes
                // straight into it.
                Assert.Equal(new[] { user.Username + "/Trip: a.jpg", user.Username + "/Trip: b.png", user.Username + ": c.png" }, ServerMedia(user));
                var sent = new Dictionary<string, byte[]> { ["a.jpg"] = Jpg, ["b.png"] = Png, ["c.png"] = Png };
                // Each file stored on the server must hold exactly the bytes written locally for
                // that name.
                Assert.All(_app.Server.Media(user.Username), m => Assert.Equal(sent[(string)m["name"]], File.ReadAllBytes((string)m["file"])));
                // Once the upload is enqueued, the page's item list is empty.
                Assert.Empty(page.UploadItems);
            }
        }

        [SkippableFact]
        public void Created_album_is_on_the_server_with_the_chosen_privacy_and_becomes_the_target()
        {
            _app.RequireDatabase();
            using (var user = _app.SignInNewUser())
            {
                // The album selector is shown on its own, acting as both the page and the album
                // source.
                var target = new TargetAlbumViewModel();
                ShowWithAlbums(target, target, user);
                // Runs when a popup is shown, and its result is how that popup closes. Here the
                // shown popup is the album dialog, which the handler fills in.
                _app.Popups.Answer = shown =>
                {
                    // The user names the album, makes it public and presses Create (and closes the dialog if it shows again).
                    var dialog = (CreateAlbumViewModel)shown;
                    // A second popup is cancelled instead of creating the album a second time.
                    if (_app.Popups.Items.Length > 1)
                        return MessaggingResult.Cancel;
                    AppFixture.Eventually(() => dialog.SelectedAlbum != null, "the parent album is preselected");
                    dialog.AlbumName = "Holidays";
                    dialog.SetPrivacy.Execute(PrivacySetting.Public);
                    AppFixture.Eventually(() => dialog.Privacy == PrivacySetting.Public && dialog.CreateAlbumCommand.CanExecute(null), "Create is enabled");
                    dialog.CreateAlbumCommand.Execute(null);
                    // Waits for the dialog to complete before reporting `Complete`, so the album
                    // exists on the server when the popup closes.
                    AppFixture.Await(dialog.Completed);
                    return MessaggingResult.Complete;
                };

                target.CreateAlbum.Execute(null);

                var created = user.Username + "/Holidays";
                AppFixture.Eventually(() => target.SelectedAlbum?.Identifier == created, "the new album is selected");
                // No other popup may appear within one second, so `WaitFor` must time out.
                Assert.Throws<TimeoutException>(() => _app.Popups.WaitFor(shown => shown != _app.Popups.Items[0], 1));
                Assert.Equal("Public", (string)_app.Server.Albums(user.Username).Single(a => (string)a["id"] == created)["privacy"]);
            }
        }

        [SkippableFact]
        public void One_character_name_is_refused_and_a_taken_name_gets_the_servers_suggestion()
        {
            _app.RequireDatabase();
            using (var user = _app.SignInNewUser())
            {
                var albums = user.Container.Resolve<IAlbumServiceWrapper>();
                // Trip exists beforehand, so the second attempt collides with a taken name.
                AppFixture.Await(albums.CreateAlbum(user.Username + "/Trip"));
                // The dialog gets the user's root album as its only parent.
                var dialog = _app.Show(new CreateAlbumViewModel(new[] { AppFixture.Await(albums.GetAlbum(user.Username)) }), user.Container);

                // One character is below the two-character minimum; the refusal appears as
                // `ErrorNotification`.
                dialog.AlbumName = "a";
                AppFixture.Eventually(() => dialog.CreateAlbumCommand.CanExecute(null), "Create is enabled");
                dialog.CreateAlbumCommand.Execute(null);
                AppFixture.Eventually(() => dialog.ErrorNotification == "Album name must be between 2 and 50 alphanumeric characters", "the name is refused");

                dialog.AlbumName = "Trip";
                AppFixture.Eventually(() => dialog.CreateAlbumCommand.CanExecute(null), "Create is enabled");
                dialog.CreateAlbumCommand.Execute(null);
                AppFixture.Eventually(() => dialog.ErrorNotification == "An album with this name already exists., suggestion Trip2", "the suggestion is shown");

                // Only the root and the pre-created Trip exist: neither "a" nor a second Trip was
                // created.
                Assert.Equal(new[] { user.Username, user.Username + "/Trip" }, _app.Server.Albums(user.Username).Select(a => (string)a["id"]));
            }
        }

        [SkippableFact]
        public void Too_deep_folder_is_retained_as_siblings_when_the_user_says_yes_and_uploaded()
        {
            _app.RequireDatabase();
            // Album "Trip" sits at depth 1 under the root, so Day1 (depth 5) is fine and Morning (depth 6) is too deep.
            var disk = Disk(("Trip/Europe/Italy/Rome/Day1/y.jpg", Jpg), ("Trip/Europe/Italy/Rome/Day1/Morning/x.jpg", Jpg));
            using (var user = _app.SignInNewUser())
            {
                AppFixture.Await(user.Container.Resolve<IBackgroundTransferService>().Start(_app.Schedulers.ThreadPool));
                var (page, albums) = ManualUploadPage(user);
                page.TargetAlbum.SelectedAlbum = albums.Single();
                // Yes is the retain choice, as the message text below states.
                _app.Messages.Answer = MessageBoxResult.Yes;

                page.DropFilesCommand.Execute(new[] { Path.Combine(disk, "Trip") });
                AppFixture.Eventually(() => page.StartUpload.CanExecute(null), "the items are validated");
                // Exactly one message box is shown during validation, offering retain or flatten.
                Assert.Contains("Select Yes to retain and No to flatten.", _app.Messages.Items.Single());
                page.StartUpload.Execute(null);

                AppFixture.Eventually(() => _app.Server.Media(user.Username).Count == 2, "both files reach the server");
                // Morning is lifted up beside Day1, named after its lineage below Rome.
                var rome = user.Username + "/Trip/Europe/Italy/Rome";
                // Morning, one level too deep, becomes Day1_Morning: its name joined to Day1's
                // with '_', placed beside Day1 under Rome.
                Assert.Equal(new[] { rome + "/Day1: y.jpg", rome + "/Day1_Morning: x.jpg" }, ServerMedia(user));
            }
        }

        [SkippableFact]
        public void Too_deep_folder_flattened_gets_its_files_renamed_into_the_deepest_allowed_album()
        {
            _app.RequireDatabase();
            // Under the album "Uploads", Trip is at depth 2 and Day1 at 6.
            var disk = Disk(("Trip/Europe/Italy/Rome/Day1/y.jpg", Jpg), ("Trip/Europe/Italy/Rome/Day1/Morning/x.jpg", Jpg));
            using (var user = _app.SignInNewUser())
            {
                var job = BuildJob(user, "Uploads", Path.Combine(disk, "Trip"));
                Assert.Equal(new[] { "FolderIsTooDeepError" }, ErrorNames(job));

                // `AutoResolveNonDefault` takes the flattening choice instead of retaining, as
                // `AutoResolve` would not here.
                var flattened = AppFixture.Await(user.Container.Resolve<ISynchronizationService>().AutoResolveNonDefault(job));

                Assert.Empty(flattened.Errors);
                // Albums left without files show nothing after the colon. `"u"` is the root given
                // to `BuildRelativeAlbumPath`. Traced: Day1/y.jpg becomes Day1_y.jpg, and
                // Day1/Morning/x.jpg becomes Day1_Morning_x.jpg, both in Rome.
                Assert.Equal(
                    new[] { "u/Uploads/Trip: ", "u/Uploads/Trip/Europe: ", "u/Uploads/Trip/Europe/Italy: ", "u/Uploads/Trip/Europe/Italy/Rome: Day1_Morning_x.jpg, Day1_y.jpg" },
                    Albums(flattened, "u"));
            }
        }

        [SkippableFact]
        public void Folder_of_more_than_2500_files_is_split_into_albums_of_2500()
        {
            _app.RequireDatabase();
            // 2501 files, one past the limit.
            var disk = Disk(Files("Trip", 2501));
            using (var user = _app.SignInNewUser())
            {
                var job = BuildJob(user, "Uploads", Path.Combine(disk, "Trip"));
                Assert.Equal(new[] { "FolderIsTooBigError" }, ErrorNames(job));

                var split = AppFixture.Await(user.Container.Resolve<ISynchronizationService>().AutoResolve(job));

                Assert.Empty(split.Errors);
                var albums = split.SynchronizableItems.OfType<FolderSynchronization>()
                    .Select(f => f.BuildRelativeAlbumPath("u") + " " + f.Children.OfType<FileSynchronization>().Count()).ToArray();
                // The first 2500 files stay in Trip, and the single file left over goes into a new
                // sibling, Trip_1.
                Assert.Equal(new[] { "u/Uploads/Trip 2500", "u/Uploads/Trip_1 1" }, albums);
            }
        }

        [SkippableFact]
        public void Folder_of_more_than_2500_files_inside_another_keeps_its_siblings()
        {
            _app.RequireDatabase();
            // Outer holds a.jpg, the subfolder Other and the over-full Big; the split must change
            // only Big.
            var disk = Disk(Files("Outer/Big", 2501).Append(("Outer/a.jpg", Jpg)).Append(("Outer/Other/b.jpg", Jpg)).ToArray());
            using (var user = _app.SignInNewUser())
            {
                var job = BuildJob(user, "Uploads", Path.Combine(disk, "Outer"));
                Assert.Equal(new[] { "FolderIsTooBigError" }, ErrorNames(job));

                var split = AppFixture.Await(user.Container.Resolve<ISynchronizationService>().AutoResolve(job));

                Assert.Empty(split.Errors);
                var albums = split.SynchronizableItems.OfType<FolderSynchronization>().SelectMany(Flatten)
                    .Select(f => f.BuildRelativeAlbumPath("u") + " " + f.Children.OfType<FileSynchronization>().Count()).OrderBy(a => a, StringComparer.Ordinal).ToArray();
                // Ordinal order puts "Outer 1" first because a space sorts before '/'.
                Assert.Equal(new[] { "u/Uploads/Outer 1", "u/Uploads/Outer/Big 2500", "u/Uploads/Outer/Big_1 1", "u/Uploads/Outer/Other 1" }, albums);
            }
        }

        [SkippableFact]
        public void Folder_of_more_than_200_folders_moves_the_rest_beside_it()
        {
            _app.RequireDatabase();
            // 201 subfolders s000 to s200, one past the limit, each with an empty x.jpg. top.jpg
            // gives Trip itself a file.
            var disk = Disk(Enumerable.Range(0, 201).Select(i => ("Trip/s" + i.ToString("D3") + "/x.jpg", new byte[0])).Append(("Trip/top.jpg", Jpg)).ToArray());
            using (var user = _app.SignInNewUser())
            {
                var job = BuildJob(user, "Uploads", Path.Combine(disk, "Trip"));
                Assert.Equal(new[] { "FolderHasTooManyFoldersError" }, ErrorNames(job));

                var moved = AppFixture.Await(user.Container.Resolve<ISynchronizationService>().AutoResolve(job));

                Assert.Empty(moved.Errors);
                var albums = Albums(moved, "u");
                // 202 albums: Trip, the 200 subfolders it keeps, and s200 moved beside it.
                Assert.Equal(202, albums.Length);
                Assert.Equal(200, albums.Count(a => a.StartsWith("u/Uploads/Trip/s")));
                Assert.Contains("u/Uploads/Trip: top.jpg", albums);
                // Trip_s200 sorts last because '_' comes after both '/' and ':' in ordinal order.
                Assert.Equal("u/Uploads/Trip_s200: x.jpg", albums.Last());
            }
        }

        [SkippableFact]
        public void Illegal_characters_in_folder_names_become_underscores()
        {
            _app.RequireDatabase();
            // '!' and '#' are not allowed in album names.
            var disk = Disk(("Trip!/Day#1/x.jpg", Jpg));
            using (var user = _app.SignInNewUser())
            {
                var job = BuildJob(user, "Uploads", Path.Combine(disk, "Trip!"));
                Assert.Empty(ErrorNames(job));
                // Building the job already replaces them, so no error is raised: Trip! becomes
                // Trip_, and Day#1 becomes Day_1.
                Assert.Equal(new[] { "u/Uploads/Trip_: ", "u/Uploads/Trip_/Day_1: x.jpg" }, Albums(job, "u"));

                // A name given later (as resolutions rename folders) is checked again and mended by the resolution.
                var day = Flatten(job.SynchronizableItems.OfType<FolderSynchronization>().Single()).Last();
                day.Name = "Day 1 (b)";
                // A new job with the same items and no errors, so `FindErrors` reports only what
                // the rename introduced.
                var found = AppFixture.Await(user.Container.Resolve<IErrorBuilder>().FindErrors(new SynchronizationJob(job.SynchronizableItems, new SynchronizationError[0])));
                Assert.Equal(new[] { "FolderContainsIllegalCharactersError" }, ErrorNames(found));
                var mended = AppFixture.Await(user.Container.Resolve<ISynchronizationService>().AutoResolve(found));
                Assert.Empty(mended.Errors);
                // Each parenthesis becomes '_' while spaces stay: "Day 1 (b)" becomes "Day 1 _b_".
                Assert.Equal("Day 1 _b_", day.Name);
            }
        }

        [SkippableFact]
        public void File_whose_path_reaches_260_characters_is_left_out()
        {
            _app.RequireDatabase();
            var root = Disk(("Trip/x.jpg", Jpg));
            // A 100-character folder name brings full paths near the limit.
            var folder = Path.Combine(root, "Trip", new string('d', 100));
            Directory.CreateDirectory(folder);
            // Builds a name whose full path has the given length: folder, one separator, the name,
            // then ".jpg" (4 characters). For a 150-character folder and length 259: 259 − 150 − 5
            // = 104 'f's.
            string Named(int length) => new string('f', length - folder.Length - 5) + ".jpg";
            File.WriteAllBytes(Path.Combine(folder, Named(259)), Jpg);
            File.WriteAllBytes(Path.Combine(folder, Named(260)), Jpg);
            using (var user = _app.SignInNewUser())
            {
                var job = BuildJob(user, "Uploads", Path.Combine(root, "Trip"));

                // Any error about the long path must be one the user may ignore.
                Assert.DoesNotContain(job.Errors, e => !e.CanBeIgnored);
                // Only the 259-character path is kept; the 260-character one is absent.
                Assert.Equal(new[] { "u/Uploads/Trip: x.jpg", "u/Uploads/Trip/" + new string('d', 100) + ": " + Named(259) }, Albums(job, "u"));
            }
        }

        [Fact]
        public void Rule_album_and_folder_names_are_2_to_50_letters_digits_spaces_underscores_or_hyphens()
        {
            // Built directly without container or database, so this test is a plain `[Fact]`.
            var validation = new Bradatro.Business.Services.Validation.FolderValidationService(_app.Schedulers);
            var names = new[] { "ab", new string('x', 50), "My trip-2_x", "a", new string('x', 51), "", "Trip!", "Été", "a/b" };
            var valid = names.Where(n => AppFixture.Await(validation.CheckFolderName(n))).ToArray();
            // `Where` keeps the input order. Refused are: one character, 51 characters, empty,
            // '!', accented letters and '/'.
            Assert.Equal(new[] { "ab", new string('x', 50), "My trip-2_x" }, valid);
        }

        [SkippableFact]
        public void Rule_limits_2500_files_200_folders_and_depth_5_are_errors_only_past_them()
        {
            _app.RequireDatabase();
            using (var user = _app.SignInNewUser())
            {
                var schedulers = _app.Schedulers;
                // Builds the item tree in memory; the paths under /p are never created. A top
                // folder targets "Uploads/" plus its name, children share their parent's target,
                // and the generated subfolders are empty.
                FolderSynchronization Folder(FolderSynchronization parent, string name, int files = 0, int folders = 0)
                {
                    var folder = new FolderSynchronization(parent, parent?.TargetAlbum ?? "Uploads/" + name, new StorageFolder(schedulers, "/p/" + name));
                    var children = Enumerable.Range(0, files).Select(i => (ItemSynchronization)new FileSynchronization(folder, new StorageFile(schedulers, "/p/" + name + "/" + i + ".jpg")))
                        .Concat(Enumerable.Range(0, folders).Select(i => new FolderSynchronization(folder, folder.TargetAlbum, new StorageFolder(schedulers, "/p/" + name + "/" + i)).SetChildren(new ItemSynchronization[0])));
                    return folder.SetChildren(children.ToArray());
                }
                // A chain of `levels` single folders below Top, each the only child of the one
                // before.
                FolderSynchronization Nested(int levels)
                {
                    var top = Folder(null, "Top");
                    var folder = top;
                    for (var level = 0; level < levels; level++)
                    {
                        var child = Folder(folder, "L" + level);
                        folder.SetChildren(new[] { child });
                        folder = child;
                    }
                    return top;
                }
                var errors = user.Container.Resolve<IErrorBuilder>();
                // Names joined with commas, or "" when the folder has no error.
                string Errors(FolderSynchronization folder) => string.Join(",", ErrorNames(AppFixture.Await(errors.FindErrors(new SynchronizationJob(new[] { folder }, new SynchronizationError[0])))));

                // "Uploads/Top" is depth 2: three nested levels reach 5, four reach 6.
                Assert.Equal(new[] { "", "FolderIsTooBigError", "", "FolderHasTooManyFoldersError", "", "FolderIsTooDeepError" },
                    new[] { Folder(null, "A", files: 2500), Folder(null, "B", files: 2501), Folder(null, "C", folders: 200), Folder(null, "D", folders: 201), Nested(3), Nested(4) }.Select(Errors));
            }
        }
    }
}
