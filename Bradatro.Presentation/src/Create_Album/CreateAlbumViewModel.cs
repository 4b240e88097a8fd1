/*
 * View model for a dialog that creates a new album under a chosen parent album and gives it a
 * privacy setting. Injection preselects the parent and resets privacy to Private with an empty
 * password. The create command first validates the name, then creates the album. It then reads the
 * new album's privacy from the server and updates it only when it differs from the chosen setting.
 * SetPrivacy records the chosen setting, plus a prompted password for the Password option, and
 * failures of the create chain surface as text in ErrorNotification.
 */
using ApplicationFramework.Contracts.Messaging;
using CommonServiceLocator;
using velneNex.Umbrella;
using velneNex.Umbrella.Client.Commands;
using velneNex.Umbrella.Presentation.Light;
using velneNex.Umbrella.Services.Contract;
using velneNex.Umbrella.Web;
using Bradatro.Entities;
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Windows.Input;
using ApplicationFramework.Extensions;
using velneNex.Umbrella.Extensions;
using ApplicationFramework.Services.Messaging;
using ApplicationFramework.Services.Messaging.PasswordPrompt;
using System.Collections.Generic;
using Bradatro.Business;
using System.Linq;

namespace Bradatro.Presentation.Create_Album
{
    public class CreateAlbumViewModel : MessagingViewModelBase
    {
        /// <summary>
        /// The array is the list of possible parent albums that SetSelectedAlbum picks from; with
        /// an empty array SelectedAlbum ends up null.
        /// </summary>
        public CreateAlbumViewModel(Album[] albums)
        {
            Albums = albums;
        }

        public string AlbumName
        {
            get { return this.GetValue<string>("AlbumName"); }
            set { this.SetValue("AlbumName", value); }
        }

        public string CustomUrl
        {
            get { return this.GetValue<string>("CustomUrl"); }
            set { this.SetValue("CustomUrl", value); }
        }

        public Album[] Albums { get; private set; }

        public Album SelectedAlbum
        {
            get { return this.GetValue<Album>("SelectedAlbum"); }
            set { this.SetValue("SelectedAlbum", value); }
        }

        public string ErrorNotification
        {
            get { return this.GetValue<string>("ErrorNotification"); }
            set { this.SetValue("ErrorNotification", value); }
        }

        /// <summary>
        /// Privacy and _password get defaults here, so a create run without SetPrivacy uses Private
        /// and an empty password.
        /// </summary>
        protected override void OnInjected()
        {
            base.OnInjected();

            this.SetSelectedAlbum();
            this.Privacy = PrivacySetting.Private;
            _password = String.Empty;
        }

        /// <summary>
        /// Selects the album whose Identifier equals the auto-upload identifier, or the first album
        /// when none matches; if the lookup fails the error is only logged and SelectedAlbum keeps
        /// its value, and the subscription is disposed with Subscriptions.
        /// </summary>
        public void SetSelectedAlbum()
        {
            this.Services().Album.GetAutoUploadAlbumIdentifier()
                .Do(identifier => this.SelectedAlbum = (this.Albums.FirstOrDefault(album => album.Identifier == identifier) ?? this.Albums.FirstOrDefault()))
                .Subscribe(_ => { }, e => this.Log().Error("Couldn't select the Auto Backup Album", e))
                .DisposeWith(this.Subscriptions);
        }

        public ICommand CreateAlbumCommand
        {
            get
            {
                // CanExecute is recomputed 250 ms after AlbumName stops changing and is true only
                // when the name has a value; an invalid name becomes a BradatroException with code
                // 107 that goes to the Error handler instead of creating anything, and success
                // calls Complete.
                return this.CommandProvider().GetAsync<Unit>("CreateAlbum", b => b
                    .CanExecute(this.ObservePropertyWithInitialValue(o => o.AlbumName)
                        .Throttle(TimeSpan.FromMilliseconds(250), this.ThreadPoolScheduler)
                        .Select(_ => AlbumName.HasValue()))
                    .Execute(_ => this.Services().ValidationService.CheckFolderName(AlbumName).SelectValue(isValid =>
                        isValid
                        ? CreateAlbumAndUpdatePrivacy()
                        : Observable.Throw<Unit>(new BradatroException
                        {
                            Code = 107,
                            DisplayMessage = "Album name must be between 2 and 50 alphanumeric characters"
                        }, ThreadPoolScheduler).AsAsyncValue()))
                    .Callback(_ => Complete())
                    .Error(err =>
                    {
                        // The readable message is used only when it is not null, otherwise
                        // ErrorNotification keeps its old text; code 116 gets the server's
                        // suggestion appended, and if the lookup itself throws, the message is
                        // picked by the original exception's type.
                        try
                        {
                            var errorResponse = this.Services().ExceptionResponse.GetUserReadableErroMessage(err);
                            if (errorResponse.Message != null)
                            {
                                var errorMessage = errorResponse.Message;
                                if (errorResponse.Code == 116)
                                {
                                    errorMessage += string.Concat(", suggestion ", errorResponse.Extras.Suggestion);
                                }
                                ErrorNotification = errorMessage;
                            }
                        }
                        catch (Exception)
                        {
                            if (err is WebExceptionWithResponse)
                            {
                                ErrorNotification = err.Message;
                            }
                            else if (err is BradatroException)
                            {
                                ErrorNotification = (err as BradatroException).DisplayMessage;
                            }
                            else
                            {
                                ErrorNotification = "There was a problem connection to the Bradatro server.";
                            }
                        }
                    }));
            }
        }

        private IAsyncValue<Unit> CreateAlbumAndUpdatePrivacy()
        {
            this.Log().Debug("Begin album creation");
            // Example: username "jane", parent "jane/Trips", name "Rome" gives branch "Trips",
            // relative identifier "Trips/Rome" and creation path "jane/Trips/Rome"; with parent
            // "jane" the branch is empty and the relative identifier is just "Rome".
            var username = this.Services().Authentication.CurrentIdentity.Username;
            var branchFromUserRoot = SelectedAlbum.Identifier.TrimStart(username, StringComparison.OrdinalIgnoreCase).TrimStart("/", StringComparison.OrdinalIgnoreCase);
            var relativeAlbumIdentifier = branchFromUserRoot.HasValue() ? "{0}/{1}".Inject(branchFromUserRoot, AlbumName) : AlbumName;

            var createAlbum = this.Services().Album.CreateAlbum("{0}/{1}".Inject(SelectedAlbum.Identifier, AlbumName));
            // The privacy step addresses the album by the username as root plus the path relative
            // to it, while creation uses the full path; it is chained to run after createAlbum via
            // SelectValue.
            var updatePrivacy = UpdateAlbumPrivacySetting(relativeAlbumIdentifier, username);

            return createAlbum.SelectValue(_ => updatePrivacy)
                .Do(_ => this.Log().Debug("End Album creation"))
                .AsAsyncValue()
                .Performance("CreateAlbumViewModel.CreateAlbumCommand");
        }

        /// <summary>
        /// When the server value already equals Privacy, completes with Unit on the thread pool
        /// without an update; otherwise it sends Privacy together with _password.
        /// </summary>
        private IAsyncValue<Unit> UpdateAlbumPrivacySetting(string relativeAlbumIdentifier, string rootAlbum)
        {
            return this.Services().Album.GetAlbumPrivacySettings(rootAlbum, relativeAlbumIdentifier)
                .Do(_ => this.Log().Debug("Begin updating privacy"))
                .SelectMany(serverPrivacyValue => serverPrivacyValue == Privacy
                    ? AsyncValue.DeferredStart(() => Unit.Default, ThreadPoolScheduler)
                    : this.Services().Album.UpdateAlbumPrivacySettings(rootAlbum, relativeAlbumIdentifier, Privacy, _password))
                .Do(_ => this.Log().Debug("End updating privacy settings"))
                .AsAsyncValue()
                .Performance("CreateAlbumViewModel.UpdateAlbumPrivacySetting");
        }

        /// <summary>
        /// Failures while cancelling are only logged.
        /// </summary>
        public ICommand CancelCommand
        {
            get
            {
                return this.CommandProvider().Get("Cancel", b => b
                    .Execute(_ => Cancel())
                    .Error(err => this.Log().Error("Error while cancelling prompt")));
            }
        }

        /// <summary>
        /// Only set in OnInjected and by the SetPrivacy callback.
        /// </summary>
        public PrivacySetting Privacy
        {
            get { return this.GetValue<PrivacySetting>("Privacy"); }
            private set { this.SetValue("Privacy", value); }
        }

        /// <summary>
        /// Fixed set and order of options offered to the view.
        /// </summary>
        public IEnumerable<PrivacySetting> Privacies
        {
            get
            {
                return new[] { PrivacySetting.Private, PrivacySetting.Password, PrivacySetting.Public };
            }
        }

        /// <summary>
        /// Null after choosing Private or Public, the prompted password after choosing Password,
        /// and empty right after injection.
        /// </summary>
        private string _password;
        public ICommand SetPrivacy
        {
            get
            {
                // Password shows a new-password prompt and any other option yields null; the
                // password is stored before the callback sets Privacy, and if the prompt fails the
                // error is shown and Privacy stays unchanged.
                return this.CommandProvider().GetAsync<PrivacySetting, PrivacySetting>("SetPrivacy", b => b
                    .Execute(privacy => (privacy == PrivacySetting.Password
                            ? this.Services().AsyncMessaging.PasswordPrompt(ServiceLocator, "Password", "Please define the password",
                                        "Passwords must be at least six characters long.\n" +
                                        "They can only contain the characters a-z, A-Z, 0-9, hyphen ( - ), and underscore ( _ ).\n" +
                                        "Passwords cannot contain spaces or start with a zero.",
                                        PasswordPromptViewModel.PromptType.New, null)
                            : AsyncValue.DeferredStart(() => (string)null, ThreadPoolScheduler))
                        .Select((string password) => _password = password)
                        .Select(_ => privacy))
                    .Callback(privacy => Privacy = privacy)
                    .Error(e => this.Services().Messaging.Show(e.Message)));
            }
        }
    }
}
