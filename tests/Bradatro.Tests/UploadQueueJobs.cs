/*
 * Drives the client's upload queue and auto backup end to end against the fixture's server. Each
 * test signs in a new user, starts the background services with StartServices, and queues files
 * either through Upload or through a folder set with Watch. It then polls the server's media, the
 * upload-progress page or the queue's stats with AppFixture.Eventually until they agree. Restart
 * builds a fresh per-user container over the same database, so a test can check what carries over
 * between runs. WindowsDrivesOnMono patches the folder watcher's Windows-only dependencies on
 * Unix, and StartServices installs it before resolving any service.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reflection;
using System.Threading;
using ApplicationFramework.Contracts.BackgroundTransfer;
using ApplicationFramework.DAL;
using ApplicationFramework.Services;
using ApplicationFramework.Services.BackgroundTransfer.PersistentService;
using ApplicationFramework.Services.BackgroundTransfer.PersistentService.Configurations;
using ApplicationFramework.Storage;
using ApplicationFramework.Utils;
using Bradatro.Business.Contracts;
using Bradatro.Business.Contracts.Synchronization;
using Bradatro.Business.Services;
using Bradatro.Business.Services.Synchronization;
using Bradatro.DAL.Entities;
using Bradatro.Entities;
using Bradatro.Presentation.UploadProgress;
using HarmonyLib;
using Newtonsoft.Json.Linq;
using Unity;
using velneNex.Umbrella.Client.Commands;
using velneNex.Umbrella.Unity;
using Xunit;

namespace Bradatro.Tests
{
    /// <summary>
    /// The upload queue (pause, resume, retry, clear, remove), auto backup of a watched folder and uploaded files being
    /// recorded and not sent again, and the rules they rest on.
    /// </summary>
    [Collection(AppCollection.Name)]
    public class UploadQueueJobs : IDisposable
    {
        readonly AppFixture _app;
        /// <summary>
        /// The GUID keeps each test's folder apart, because xunit builds a new instance of the
        /// class for every test.
        /// </summary>
        readonly string _folder = Path.Combine(Path.GetTempPath(), "Bradatro.Queue." + Guid.NewGuid().ToString("N"));

        public UploadQueueJobs(AppFixture app)
        {
            _app = app;
            // The fixture is shared across the collection, so its recordings are cleared before
            // this test produces any of its own.
            app.ClearRecorded();
            Directory.CreateDirectory(_folder);
        }

        public void Dispose()
        {
            // The folder is deleted recursively, watched subfolders included, before the error
            // check, so it is removed even when that check fails.
            Directory.Delete(_folder, true);
            // Failures on the thread pool are only logged by the product, so they fail the test
            // here.
            Assert.Empty(_app.Schedulers.Errors);
        }

        /// <summary>A file of the given size in the test's folder (or a subfolder), with its path.</summary>
        string NewFile(string name, int size = 1000, string folder = null)
        {
            var path = Path.Combine(folder ?? _folder, name);
            var content = new byte[size];
            // Seeding Random with the name gives files of different names different bytes as well,
            // generally.
            new Random(name.GetHashCode()).NextBytes(content);
            File.WriteAllBytes(path, content);
            return path;
        }

        /// <summary>BradatroDesktopApplication.StartBackgroundServices for the user's container (without its 5 s wait).</summary>
        void StartServices(IUnityContainer container)
        {
            // Called before the services below are resolved, so on Unix they get the drive
            // detector it registers.
            WindowsDrivesOnMono.Use(container);
            var scheduler = _app.Schedulers.ThreadPool;
            // Concat subscribes to the four start observables one after another, so each service
            // starts only after the previous observable completes. Await then blocks until the
            // whole sequence has finished.
            AppFixture.Await(new[]
            {
                container.Resolve<ISynchronizationWatcher>().Start(scheduler),
                container.Resolve<ISynchronizationService>().Start(scheduler),
                container.Resolve<IUploadManagerService>().StartMonitoringUploads(),
                container.Resolve<IBackgroundTransferService>().Start(scheduler)
            }.Concat().ToArray());
        }

        /// <summary>A restart of the app for the same user: a new per-user container over the same database.</summary>
        IUnityContainer Restart(string username)
        {
            var container = _app.CreateChildContainer(username);
            // Switching the locator sends lookups made through it to the new container rather than
            // to the previous run's.
            _app.UseLocator(new NullableUnityServiceLocator(container));
            return container;
        }

        /// <summary>The user's machine album, where uploads without a folder of their own go.</summary>
        static string MachineAlbum(IUnityContainer container, string username) =>
            username + "/" + container.Resolve<IAlbumServiceWrapper>().AutoUploadTargetAlbum;

        /// <summary>Queues an upload as SynchronizationService.Synchronize does, with its bookkeeping data.</summary>
        void Upload(IUnityContainer container, string username, string path, string name = null, MediaType type = MediaType.Image)
        {
            var file = AppFixture.Await(container.Resolve<IStorageService>().GetFile(path));
            // The album goes in twice: once prefixed with the user name as the upload target, and
            // once bare in the bookkeeping data.
            var album = container.Resolve<IAlbumServiceWrapper>().AutoUploadTargetAlbum;
            // The name defaults to the file's own name; the media type test passes a different one
            // to check that the server stores the target name.
            AppFixture.Await(container.Resolve<IAlbumServiceWrapper>().UploadMediaToAlbum(username + "/" + album, file, name ?? Path.GetFileName(path), type, 0,
                new Dictionary<string, string> { { "Synchronization.FullPath", path }, { "Synchronization.Album", album }, { "Synchronization.UploadMode", "Manual" } }));
        }

        /// <summary>
        /// The server's media for the user as JSON objects. The tests read fields such as name,
        /// album, size, seq, type and file from them.
        /// </summary>
        JObject[] Media(string username) => _app.Server.Media(username).Cast<JObject>().ToArray();

        /// <summary>The upload-progress page, shown as its view does (the list's content control initialises the list).</summary>
        UploadProgressViewModel ShowQueue(IUnityContainer container)
        {
            var page = _app.Show(new UploadProgressViewModel(), container);
            // No view exists in the tests, so the list's initialisation is triggered here by hand.
            page.PendingTransfers.Items.ViewInitialized();
            return page;
        }

        /// <summary>The page's list once it matches (the page fetches it on load and when the queue changes).</summary>
        static PendingUploadItemViewModel[] Listed(UploadProgressViewModel page, Func<PendingUploadItemViewModel[], bool> match, string what)
        {
            PendingUploadItemViewModel[] items = null;
            AppFixture.Eventually(() =>
            {
                // Take(1) reads the list's current value once per poll.
                var value = AppFixture.Await(page.PendingTransfers.Items.Value.Take(1)).Value;
                // A null value counts as an empty list, so a match on Length == 0 holds both
                // before the first fetch and after a clear.
                items = ((IEnumerable<PendingUploadItemViewModel>)value)?.ToArray() ?? new PendingUploadItemViewModel[0];
                return match(items);
            }, what);
            // Returns the items from the poll that matched, so the caller can act on exactly those
            // rows.
            return items;
        }

        [SkippableFact]
        public void Pause_holds_the_queue_resume_sends_it_and_clear_removes_the_completed_rows()
        {
            _app.RequireDatabase();
            using (var user = _app.SignInNewUser())
            {
                StartServices(user.Container);
                // Signing out leaves the page, which disposes its model.
                using (var page = ShowQueue(user.Container))
                {
                    var stats = user.Container.Resolve<IBackgroundTransferService>().Stats;

                    // The first wait makes sure Pause is enabled, because executing a disabled
                    // command would do nothing.
                    AppFixture.Eventually(() => page.Pause.CanExecute(null), "Pause is enabled while uploads run");
                    page.Pause.Execute(null);
                    AppFixture.Eventually(() => page.IsTransferServicePaused, "the page shows the queue paused");
                    Assert.Equal(ServiceState.Paused, AppFixture.Await(user.Container.Resolve<IBackgroundTransferStateService>().GetServiceState().Take(1)));

                    // The file is queued only after the page shows the pause, so it cannot be sent
                    // before the hold takes effect.
                    Upload(user.Container, user.Username, NewFile("held.jpg"));
                    AppFixture.Eventually(() => page.InQueueCount == 1, "the page counts one queued upload");
                    // A fixed wait: nothing arriving on the server can only be checked after
                    // giving the queue time to send.
                    Thread.Sleep(1500);
                    Assert.Empty(Media(user.Username));

                    AppFixture.Eventually(() => page.Resume.CanExecute(null), "Resume is enabled while paused");
                    page.Resume.Execute(null);
                    // Resume is asynchronous; IsExecuting turning false marks its end.
                    AppFixture.Eventually(() => !((IAsyncCommand2)page.Resume).IsExecuting, "the resume is done");
                    AppFixture.Eventually(() => Media(user.Username).Any(m => (string)m["name"] == "held.jpg"), "the held upload reaches the server");
                    // Single also proves that only one media item exists. With no folder of its
                    // own, the upload lands in the machine album.
                    Assert.Equal(MachineAlbum(user.Container, user.Username), (string)Media(user.Username).Single()["album"]);
                    AppFixture.Eventually(() => !page.IsTransferServicePaused && page.CompletedCount == 1 && page.InQueueCount == 0, "the page counts it completed");
                    Assert.Equal(ServiceState.Working, AppFixture.Await(user.Container.Resolve<IBackgroundTransferStateService>().GetServiceState().Take(1)));

                    AppFixture.Eventually(() => page.ClearCompleted.CanExecute(null), "Clear is enabled with a completed upload");
                    page.ClearCompleted.Execute(null);
                    _app.Status.WaitForText("Succesfully transferred items were cleared from the list");
                    // The stats object was taken before the pause, and both it and the page must
                    // read 0 after the clear.
                    AppFixture.Eventually(() => stats.CompletedCount == 0 && page.CompletedCount == 0, "the completed count is 0");
                    Listed(page, items => items.Length == 0, "the list is empty");
                    // Clearing removes rows from the list only; the media stays on the server.
                    Assert.Single(Media(user.Username));
                }
            }
        }

        [SkippableFact]
        public void Retry_restarts_an_upload_the_server_refused_once_the_quota_allows_it()
        {
            _app.RequireDatabase();
            using (var user = _app.SignInNewUser(("megabytes_allowed", 1)))
            {
                StartServices(user.Container);
                // Signing out leaves the page, which disposes its model.
                using (var page = ShowQueue(user.Container))
                {

                    // 2 << 20 is 2,097,152 bytes (2 MiB), above the 1 megabyte the account was
                    // given, so the server refuses the upload.
                    Upload(user.Container, user.Username, NewFile("big.jpg", 2 << 20));
                    AppFixture.Eventually(() => page.ErrorCount == 1 && page.InQueueCount == 0, "the refused upload counts as failed");
                    Assert.Empty(Media(user.Username));

                    // Raising the allowance to 10 megabytes makes the same file acceptable; Retry
                    // must then send it again.
                    _app.Server.SetAccount(user.Username, ("megabytes_allowed", 10));
                    AppFixture.Eventually(() => page.Retry.CanExecute(null), "Retry is enabled with a failed upload");
                    page.Retry.Execute(null);
                    _app.Status.WaitForText("Failed transfers have been restarted");
                    // The size check proves that the whole file arrived on the retry.
                    AppFixture.Eventually(() => Media(user.Username).Any(m => (string)m["name"] == "big.jpg" && (long)m["size"] == 2 << 20), "the retried upload reaches the server");
                    AppFixture.Eventually(() => page.ErrorCount == 0 && page.CompletedCount == 1, "the page counts it completed");
                }
            }
        }

        [SkippableFact]
        public void Resume_ends_with_its_storage_check_and_leaves_nothing_polling_after_sign_out()
        {
            _app.RequireDatabase();
            using (var user = _app.SignInNewUser())
            {
                StartServices(user.Container);
                // Signing out leaves the page, which disposes its model.
                using (var page = ShowQueue(user.Container))
                {
                    // Pause and resume with nothing queued, so the only work left afterwards is
                    // what the resume itself started.
                    AppFixture.Eventually(() => page.Pause.CanExecute(null), "Pause is enabled while uploads run");
                    page.Pause.Execute(null);
                    AppFixture.Eventually(() => page.IsTransferServicePaused, "the page shows the queue paused");
                    page.Resume.Execute(null);
                    AppFixture.Eventually(() => !((IAsyncCommand2)page.Resume).IsExecuting, "the resume is done");
                }
            }
            // The account is polled every 30 s; a poll still running for the resume would fail with nobody signed in.
            Thread.Sleep(TimeSpan.FromSeconds(32));
            // No message may have been raised and no scheduler error logged after the sign-out.
            Assert.Empty(_app.Messages.Items);
            Assert.Empty(_app.Schedulers.Errors);
        }

        [SkippableFact]
        public void Remove_takes_a_waiting_upload_out_of_the_queue()
        {
            _app.RequireDatabase();
            using (var user = _app.SignInNewUser())
            {
                StartServices(user.Container);
                // Signing out leaves the page, which disposes its model.
                using (var page = ShowQueue(user.Container))
                {
                    // Pausing first keeps both uploads waiting, so one of them can still be
                    // removed before it is sent.
                    AppFixture.Eventually(() => page.Pause.CanExecute(null), "Pause is enabled while uploads run");
                    page.Pause.Execute(null);
                    AppFixture.Eventually(() => page.IsTransferServicePaused, "the page shows the queue paused");
                    Upload(user.Container, user.Username, NewFile("keep.jpg"));
                    Upload(user.Container, user.Username, NewFile("drop.jpg"));

                    // The test waits until both rows are listed as waiting, so Remove acts on a
                    // row that is still queued.
                    var drop = Listed(page, items => items.Length == 2 && items.All(i => i.IsWaiting), "both uploads are listed waiting")
                        .Single(i => i.FileName == "drop.jpg");
                    drop.Remove.Execute(null);

                    // SequenceEqual also proves that keep.jpg is the only row left.
                    Listed(page, items => items.Select(i => i.FileName).SequenceEqual(new[] { "keep.jpg" }), "only keep.jpg is listed");
                    AppFixture.Eventually(() => page.InQueueCount == 1, "the page counts one queued upload");
                    page.Resume.Execute(null);
                    AppFixture.Eventually(() => !((IAsyncCommand2)page.Resume).IsExecuting, "the resume is done");
                    AppFixture.Eventually(() => page.CompletedCount == 1 && page.InQueueCount == 0, "the queue is done");
                    // The server received keep.jpg alone, so the removed upload was never sent.
                    Assert.Equal(new[] { "keep.jpg" }, Media(user.Username).Select(m => (string)m["name"]));
                }
            }
        }

        /// <summary>Stores the folder as the Preferences page does: watched, into &lt;machine&gt;/&lt;folder name&gt;.</summary>
        string Watch(IUnityContainer container, string name)
        {
            // FullName gives the absolute path that is stored as the watched folder.
            var folder = Directory.CreateDirectory(Path.Combine(_folder, name)).FullName;
            // The album is relative to the user: the machine album, a slash, then the folder's
            // name.
            var album = container.Resolve<IAlbumServiceWrapper>().AutoUploadTargetAlbum + "/" + name;
            // The tests call this before StartServices, so the watcher knows the folder when it
            // starts.
            AppFixture.Await(container.Resolve<ISynchronizationPathService>().SetSynchronizedFoldersAsync(new IFolderDescriptor[] { new FolderDescriptor(folder, true, album) }, _app.Schedulers));
            return folder;
        }

        [SkippableFact]
        public void A_photo_dropped_in_a_watched_folder_is_uploaded_to_its_album()
        {
            _app.RequireDatabase();
            using (var user = _app.SignInNewUser())
            {
                var folder = Watch(user.Container, "Holiday");
                StartServices(user.Container);
                // Watching has begun once the first scan of the folder is being checked.
                _app.Notifications.WaitForText("Checking for new photos & videos...");

                // The photo is written only after the first scan began, so it is picked up as a
                // new file rather than by that scan.
                NewFile("beach.jpg", folder: folder);
                // A longer limit than the default, since the watcher has to notice the file before
                // the queue can send it.
                AppFixture.Eventually(() => Media(user.Username).Any(m => (string)m["name"] == "beach.jpg"), "the dropped photo reaches the server", 40);
                Assert.Equal(MachineAlbum(user.Container, user.Username) + "/Holiday", (string)Media(user.Username).Single()["album"]);
                // The notification text, trailing space and newline included, must match exactly.
                _app.Notifications.WaitForText("1 photos & videos added. \n");
            }
        }

        [SkippableFact]
        public void An_uploaded_file_is_recorded_and_not_sent_again_after_a_restart()
        {
            _app.RequireDatabase();
            using (var user = _app.SignInNewUser())
            {
                var folder = Watch(user.Container, "Garden");
                // rose.jpg exists before the first run starts, so that run's scan finds it.
                var first = NewFile("rose.jpg", folder: folder);
                var album = user.Container.Resolve<IAlbumServiceWrapper>().AutoUploadTargetAlbum + "/Garden";
                // Each run gets its own container from Restart; both read the same database.
                using (var run = Restart(user.Username))
                {
                    StartServices(run);
                    AppFixture.Eventually(() => Media(user.Username).Any(m => (string)m["name"] == "rose.jpg"), "the photo reaches the server", 40);
                    // The user's original container opens the same database, so it sees what the
                    // run recorded.
                    var recorded = user.Container.Resolve<IUnitOfWorkFactory>();
                    AppFixture.Eventually(() => AppFixture.Await(recorded.ExecuteQuery<SynchronizedFile, SynchronizedFile[]>(q => q.ToArray(), _app.Schedulers.ThreadPool))
                        .Any(f => f.FullPath == first && f.Size == 1000 && f.TargetAlbum.TrimStart('/') == album), "the upload is recorded");
                    AppFixture.Eventually(() => run.Resolve<IBackgroundTransferService>().Stats.CompletedCount == 1, "the queue is done");
                }
                // rose.jpg's seq is kept, to show later that its server entry is still the same
                // one.
                var sent = (long)Media(user.Username).Single()["seq"];
                // Cleared so that the second run's wait for the added-photos text cannot match the
                // first run's notice.
                _app.Notifications.Clear();

                // tulip.jpg is created between the runs, so only it is new to the second run.
                NewFile("tulip.jpg", folder: folder);
                using (var run = Restart(user.Username))
                {
                    StartServices(run);
                    AppFixture.Eventually(() => Media(user.Username).Any(m => (string)m["name"] == "tulip.jpg"), "the new photo reaches the server", 40);
                    _app.Notifications.WaitForText("1 photos & videos added. \n");
                    AppFixture.Eventually(() => run.Resolve<IBackgroundTransferService>().Stats.InQueueCount == 0, "the queue is done");
                }
                // rose.jpg keeps its seq and there are two entries in all, so the recorded file
                // was not uploaded again.
                Assert.Equal(sent, (long)Media(user.Username).Single(m => (string)m["name"] == "rose.jpg")["seq"]);
                Assert.Equal(2, Media(user.Username).Length);
            }
        }

        [SkippableFact]
        public void Rule_a_recorded_file_is_done_only_with_the_same_size_and_a_time_within_a_second()
        {
            _app.RequireDatabase();
            using (var user = _app.SignInNewUser())
            {
                var store = user.Container.Resolve<ISynchronizationStore>();
                var storage = user.Container.Resolve<IStorageService>();
                var names = new[] { "same.jpg", "touched.jpg", "edited.jpg", "resized.jpg", "new.jpg" };
                var paths = names.Select(n => NewFile(n)).ToArray();
                // A fixed UTC time, set on each file before it is recorded, so later changes to
                // the time can be measured from it.
                var recordedAt = new DateTime(2024, 5, 1, 12, 0, 0, DateTimeKind.Utc);
                // Only the first four files are recorded; new.jpg never is.
                foreach (var path in paths.Take(4))
                {
                    File.SetLastWriteTimeUtc(path, recordedAt);
                    AppFixture.Await(store.SetSynchronized(AppFixture.Await(storage.GetFile(path)), "machine/Photos"));
                }

                // touched.jpg moves 800 ms, within a second, so it still counts as done.
                File.SetLastWriteTimeUtc(paths[1], recordedAt.AddMilliseconds(800));
                // edited.jpg moves 2 s, beyond a second, so it must be sent again.
                File.SetLastWriteTimeUtc(paths[2], recordedAt.AddSeconds(2));
                // Appending "more" makes resized.jpg 1004 bytes, and the time is then put back.
                // Only its size differs, and that alone makes it not done.
                File.AppendAllText(paths[3], "more");
                File.SetLastWriteTimeUtc(paths[3], recordedAt);

                var items = paths.Select(p => new SynchronizationWatcherItem { Item = AppFixture.Await(storage.GetFile(p)), Album = "machine/Photos" }).ToArray();
                // GetNotSynchronized gets all five files with the album they were recorded under,
                // and the names of those it returns are compared.
                var notDone = AppFixture.Await(store.GetNotSynchronized(items)).Select(i => Path.GetFileName(i.Item.Path));
                // The expected names follow the input order: edited, resized, then the
                // never-recorded new.jpg.
                Assert.Equal(new[] { "edited.jpg", "resized.jpg", "new.jpg" }, notDone);
            }
        }

        [SkippableFact]
        public void Rule_a_restart_queues_an_interrupted_upload_again_and_keeps_the_queue_paused()
        {
            _app.RequireDatabase();
            using (var user = _app.SignInNewUser())
            {
                var scheduler = _app.Schedulers.ThreadPool;
                using (var run = Restart(user.Username))
                {
                    StartServices(run);
                    // Pausing before the upload keeps cut.jpg in the queue rather than sent.
                    AppFixture.Await(run.Resolve<IUploadManagerService>().Pause(scheduler));
                    Upload(run, user.Username, NewFile("cut.jpg"));
                    AppFixture.Eventually(() => run.Resolve<IBackgroundTransferService>().Stats.InQueueCount == 1, "the upload is queued");
                    // The app stops while the file is being sent: its row is left in the Transfering state.
                    var state = typeof(PersistentBackgroundTransferItem).GetProperty("StateValue", BindingFlags.NonPublic | BindingFlags.Instance);
                    // Every persisted transfer row is rewritten, which here is the one queued
                    // upload.
                    AppFixture.Await(run.Resolve<IUnitOfWorkFactory>().Execute<PersistentBackgroundTransferItem>(r => r.Query().ToList().ForEach(i => state.SetValue(i, 1)), scheduler));
                }

                using (var run = Restart(user.Username))
                {
                    StartServices(run);
                    var service = run.Resolve<IBackgroundTransferService>();
                    // Read right after the second start: the pause from the first run is still in
                    // force.
                    Assert.Equal(ServiceState.Paused, AppFixture.Await(service.State.Take(1)));
                    // The fixed wait gives the queue time to send, to show that the requeued
                    // upload stays held while paused.
                    Thread.Sleep(1500);
                    Assert.Empty(Media(user.Username));

                    // Only an explicit Resume lets the interrupted upload go out.
                    AppFixture.Await(run.Resolve<IUploadManagerService>().Resume(scheduler));
                    AppFixture.Eventually(() => Media(user.Username).Any(m => (string)m["name"] == "cut.jpg"), "the interrupted upload is sent after Resume");
                }
            }
        }

        [SkippableFact]
        public void Rule_an_upload_sends_its_media_type_and_the_file_content_under_its_target_name()
        {
            _app.RequireDatabase();
            using (var user = _app.SignInNewUser())
            {
                StartServices(user.Container);
                // The file's name and its target name differ, so the check shows which one the
                // server stores.
                var clip = NewFile("MOV_0002.mp4", 5000);
                Upload(user.Container, user.Username, clip, "waves.mp4", MediaType.Video);

                AppFixture.Eventually(() => Media(user.Username).Length == 1, "the upload reaches the server");
                var media = Media(user.Username).Single();
                // Name and type are compared together as one tuple.
                Assert.Equal(("waves.mp4", "video"), ((string)media["name"], (string)media["type"]));
                // The server's file field is a local path to the bytes it stored, compared byte
                // for byte with the source.
                Assert.Equal(File.ReadAllBytes(clip), File.ReadAllBytes((string)media["file"]));
            }
        }
    }

    /// <summary>
    /// Test-only: under Mono the Windows parts beneath auto backup's folder watcher are missing. WMI's drive events
    /// (DriveDetectorService) give way to a drive detector that reports no drive plugged in or removed, and kernel32's
    /// GetVolumeNameForVolumeMountPoint answers as Windows does for a drive without a volume name, so the product's
    /// FullQualifiedPathHelper keeps the path's own root.
    /// </summary>
    sealed class WindowsDrivesOnMono : IDriveDetectorService
    {
        /// <summary>
        /// Lazy&lt;T&gt; runs the patch once per process, although Use is called for every
        /// container that StartServices sets up.
        /// </summary>
        static readonly Lazy<Harmony> Patched = new Lazy<Harmony>(() =>
        {
            // The product's call to kernel32 is pointed at GetVolumeNameForVolumeMountPoint below.
            var harmony = new Harmony("Bradatro.Tests.WindowsDrivesOnMono");
            // The private static method of the product that makes the kernel32 call.
            var caller = typeof(FullQualifiedPathHelper).GetMethod("GetVolumeForMountPoint", BindingFlags.Static | BindingFlags.NonPublic);
            // A transpiler rewrites the method's IL when it is patched, instead of wrapping the
            // call.
            harmony.Patch(caller, transpiler: new HarmonyMethod(typeof(WindowsDrivesOnMono), nameof(CallStandIn)));
            return harmony;
        });

        /// <summary>
        /// Each instruction whose operand is a method named GetVolumeNameForVolumeMountPoint is
        /// pointed at the static method below. All other instructions pass through unchanged, so
        /// the rest of the product's logic runs as written.
        /// </summary>
        static IEnumerable<CodeInstruction> CallStandIn(IEnumerable<CodeInstruction> instructions)
        {
            var standIn = typeof(WindowsDrivesOnMono).GetMethod(nameof(GetVolumeNameForVolumeMountPoint), BindingFlags.Static | BindingFlags.NonPublic);
            foreach (var instruction in instructions)
            {
                if (instruction.operand is MethodInfo method && method.Name == nameof(GetVolumeNameForVolumeMountPoint))
                    instruction.operand = standIn;
                yield return instruction;
            }
        }

        /// <summary>
        /// The signature matches the external call, so the rewritten IL stays valid. Returning
        /// false leaves the buffer untouched.
        /// </summary>
        static bool GetVolumeNameForVolumeMountPoint(string volumeMountPoint, System.Text.StringBuilder volumeName, uint bufferLength) => false;

        public static void Use(IUnityContainer container)
        {
            // Off Unix the real drive events and kernel32 are used, so nothing is patched or
            // registered.
            if (Environment.OSVersion.Platform != PlatformID.Unix)
                return;
            // Reading Value triggers the one-time patch.
            _ = Patched.Value;
            // Registered on the given container only, so each container from Restart needs Use
            // again, and StartServices calls it.
            container.RegisterInstance<IDriveDetectorService>(new WindowsDrivesOnMono());
        }

        /// <summary>
        /// Never emits and never completes, so no drive ever shows up or goes away.
        /// </summary>
        public IObservable<string> ObserveDriveCreations(IScheduler scheduler) => Observable.Never<string>();

        public IObservable<string> ObserveDriveDeletions(IScheduler scheduler) => Observable.Never<string>();
    }
}
