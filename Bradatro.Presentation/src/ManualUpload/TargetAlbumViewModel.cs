/*
 * Lets the user pick the album that manual uploads go to, and create a new album along the way.
 * The Albums async value fetches the current user's root album and flattens it with its sub-albums
 * into one array. It pairs that array with the auto-upload album identifier and sets SelectedAlbum
 * as a side effect. Every SelectedAlbum change is pushed into a BehaviorSubject exposed as
 * ObservableSelectedAlbum. CreateAlbum shows a creation dialog and stores the new album's
 * identifier in _albumToSelectIdentifier; it then refetches Albums so that the selection step
 * picks the new album.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Windows.Input;
using ApplicationFramework.Contracts.Messaging;
using Bradatro.Entities;
using Bradatro.Presentation.Create_Album;
using velneNex.Umbrella;
using velneNex.Umbrella.Client.Commands;
using velneNex.Umbrella.Extensions;
using velneNex.Umbrella.Presentation.Light;
using velneNex.Umbrella.Presentation.Light.Extensions;
using System.Reactive.Disposables;
using System.Reactive.Subjects;

namespace Bradatro.Presentation.ManualUpload
{
    public class TargetAlbumViewModel : ViewModelBase
    {
        /// <summary>
        /// Replays the latest SelectedAlbum to each new subscriber and starts with null; it is
        /// created in OnInjected, so ObservableSelectedAlbum returns null until injection has run.
        /// </summary>
        private BehaviorSubject<Album> _selectedAlbum;
        /// <summary>
        /// Identifier built by CreateAlbum as parent identifier plus "/" plus the new name; on each
        /// Albums fetch it takes precedence over the auto-upload album, and while it matches no
        /// fetched album the auto-upload album is chosen.
        /// </summary>
        private string _albumToSelectIdentifier;

        protected override void OnInjected()
        {
            base.OnInjected();

            // This assignment happens before the subject and the property subscription exist; the
            // subject's own initial null gives subscribers the same starting value.
            SelectedAlbum = null;

            _selectedAlbum = new BehaviorSubject<Album>(null);

            // Each SelectedAlbum change notification re-reads the property and forwards it to the
            // subject; the subscription is disposed together with Subscriptions.
            this.ObserveProperty("SelectedAlbum")
                .Select(_ => SelectedAlbum)
                .Subscribe(_selectedAlbum)
                .DisposeWith(Subscriptions);
        }

        public IObservable<Album> ObservableSelectedAlbum
        {
            get
            {
                return _selectedAlbum;
            }
        }

        public Album SelectedAlbum
        {
            get { return GetValue<Album>("SelectedAlbum"); }
            set { SetValue("SelectedAlbum", value); }
        }

        public IAsyncValueViewModel<Album[]> Albums
        {
            get
            {
                // Refreshes bypass the cache, and the user's albums are requested with the
                // arguments 0 and 20; a root R with sub-albums A and B becomes [R, A, B], and Zip
                // pairs that array with the auto-upload identifier before selection.
                return this.AsyncValueViewModelProvider().Get<Album[]>("Albums", b =>
                    b.RefreshCachePolicy(velneNex.Umbrella.Web.Query.Cache.CachePolicy.NoCache).Execute(() =>
                       this.Services().Album.GetAlbum(this.Services().Authentication.CurrentIdentity.Username, 0, 20)
                                       .Do(_ => this.Log().Debug("List of albums have been fetched from the server"))
                                       .Select(rootAlbum => (new[] { rootAlbum }).Concat(rootAlbum.SubAlbums.Safe()).ToArray())
                                       .Zip(this.Services().Album.GetAutoUploadAlbumIdentifier(), (albums, autoUploadAlbumIdentifier) => new { Albums = albums, DefaultUploadAlbumIdentifier = autoUploadAlbumIdentifier })
                                       .Do(x =>
                                                  {
                                                      // Example: after creating "Trip" under "root",
                                                      // _albumToSelectIdentifier is "root/Trip" and that
                                                      // album is selected; if nothing matches, the album
                                                      // equal to the auto-upload identifier is chosen, and
                                                      // if that also fails SelectedAlbum becomes null.
                                                      SelectedAlbum = x.Albums.FirstOrDefault(album => album.Identifier == _albumToSelectIdentifier)
                                                                      ?? x.Albums.FirstOrDefault(album => album.Identifier == x.DefaultUploadAlbumIdentifier);
                                                  })
                                        .Select(x => x.Albums)
                                        .AsAsyncValue()));
            }
        }

        public ICommand CreateAlbum
        {
            get
            {
                // Waits for the current Albums value, opens the creation dialog with that array,
                // and on success refetches Albums through the callback so the new album is
                // selected; failures show a fixed error message.
                return this.CommandProvider().GetAsync<Unit>("CreateAlbum", b => b
                            .Execute(_ => Albums.Value
                                                      .AsAsyncValue()
                                                      .Select(valueContext =>
                                                              {
                                                                  var cavm = new CreateAlbumViewModel(valueContext.Value as Album[]);
                                                                  // The dialog view model is built with new rather
                                                                  // than injected, so it is given this view model's
                                                                  // ServiceLocator to reach the same services.
                                                                  cavm.ServiceLocator = ServiceLocator;
                                                                  return cavm;
                                                              })
                                                      .SelectMany(cavm => this.Services().AsyncMessaging
                                                                                 .ShowAsync(this.Services().Schedulers, cavm)
                                                                                 .SelectMany(result =>
                                                                                 {
                                                                                     // Only an OK result continues; any other result
                                                                                     // yields an empty sequence, so the "New Album was
                                                                                     // created" log line below is skipped.
                                                                                     if (result == MessaggingResult.OK)
                                                                                     {
                                                                                         // Example: parent identifier "root" and name "Trip"
                                                                                         // give "root/Trip", which the next Albums fetch
                                                                                         // looks for.
                                                                                         _albumToSelectIdentifier = cavm.SelectedAlbum.Identifier + "/" + cavm.AlbumName;

                                                                                         return Observable.Return(cavm, ThreadPoolScheduler);
                                                                                     }

                                                                                     return Observable.Empty<CreateAlbumViewModel>(ThreadPoolScheduler);
                                                                                 }))
                                                      .Do(__ => this.Log().Debug("New Album was created"))
                                                      .SelectValueUnit()
                                                 )
                            .Callback(Albums.Fetch)
                            .Error(_ => this.Services().Messaging.Show("Failed to create album", "Error"))
                    );
            }
        }
    }
}
