/*
 * Shows and changes the privacy setting for one folder's album under a root album. Initialize must
 * be called first: it stores the root album and the sanitized descriptor, then queues a fetch of
 * Value on the dispatcher. Value reads the current setting from the folder privacy service on the
 * thread pool and wraps it for comparison. The SetPrivacy command logs the choice to analytics and
 * asks for a new password only when Protected is chosen. It then sends the update and, on success,
 * fetches Value again so the view reflects the stored setting. Failures are logged and shown in a
 * message box.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Input;
using CommonServiceLocator;
using velneNex.Umbrella;
using velneNex.Umbrella.Client.Commands;
using velneNex.Umbrella.Extensions;
using velneNex.Umbrella.Presentation.Light;
using velneNex.Umbrella.Presentation.Light.Extensions;
using Bradatro.Business.Contracts;
using Bradatro.Business.Extensions.Analytics;
using Bradatro.Entities;
using Unit = System.Reactive.Unit;
using ApplicationFramework.Services.Messaging;
using ApplicationFramework.Services.Messaging.PasswordPrompt;

namespace Bradatro.Presentation.Preferences
{
    public class FolderPropertiesViewModel : velneNex.Umbrella.Presentation.Light.ViewModelBase
    {
        private string _rootAlbum;
        private IFolderDescriptor _descriptor;

        public void Initialize(string rootAlbum, IFolderDescriptor descriptor)
        {
            _rootAlbum = rootAlbum;
            _descriptor = this.Services().ValidationService.ReplaceIllegalCharacters(descriptor, "_");

            // Value is built for manual refresh, so this explicit Fetch is what loads the first
            // setting. It is scheduled on the dispatcher rather than executed inline.
            DispatcherScheduler.Schedule(() => Value.Fetch.Execute());
        }

        public IAsyncValueViewModel Value
        {
            get
            {
                // Defer makes every fetch call the service with the current _rootAlbum and
                // _descriptor rather than values captured when the builder ran. SubscribeOn moves
                // that call onto the thread pool.
                return this.AsyncValueViewModelProvider().Get<PrivacySettingWrapper>(
                    "Value",
                    builder => builder
                        .Execute(() => Observable
                            .Defer(() => this.Services().FolderPrivacyService.GetPrivacySetting(_rootAlbum, _descriptor))
                            .Select(setting => new PrivacySettingWrapper { PrivacySetting = setting })
                            .Do(setting =>
                            {
                                this.Log().Debug("Album privacy received for {0} : privacy is {1}".InvariantCultureFormat(_descriptor.Name, setting.PrivacySetting));
                            })
                            .SubscribeOn(ThreadPoolScheduler)
                            .AsAsyncValue())
                        .NoGate()
                        .ManualRefresh());
            }
        }

        public IEnumerable<PrivacySetting> Privacies
        {
            get
            {
                // The options are returned in a fixed order, Public, Protected, Private, and a new
                // array is created on every read.
                return new[] { PrivacySetting.Public, PrivacySetting.Protected, PrivacySetting.Private };
            }
        }

        public ICommand SetPrivacy
        {
            get
            {
                // The command takes the chosen PrivacySetting as its parameter. A successful run
                // triggers Value.Fetch to reload the setting, and a failure goes to
                // NotifyUserOfError.
                return this.CommandProvider().GetAsync<PrivacySetting, Unit>(
                    "SetPrivacy",
                    builder => builder.Execute(SetAlbumPrivacy).Callback(Value.Fetch).Error(NotifyUserOfError));
            }
        }

        public sealed override IServiceLocator ServiceLocator
        {
            get
            {
                return base.ServiceLocator;
            }
            set
            {
                base.ServiceLocator = value;
            }
        }

        private void NotifyUserOfError(Exception e)
        {
            this.Log().Warn("Failed to set privacy", e);
            var message = "Could not update the privacy: {0}";
            var response = this.Services().ExceptionResponse.GetUserReadableErroMessage(e);
            // A readable message from the exception response service is preferred; otherwise the
            // raw exception text is used. For example, with no response and e.Message "timeout",
            // the user sees "Could not update the privacy: timeout".
            var msg = response == null ? message.InvariantCultureFormat(e.Message) : message.InvariantCultureFormat(response.Message);
            this.Services().Messaging.Show(msg, "Error", MessageBoxButton.OK);
        }

        private IAsyncValue<Unit> SetAlbumPrivacy(PrivacySetting privacy)
        {
            this.Services().Analytics.LogAlbumPrivacySetting(privacy);

            // Both branches yield an asynchronous string so one chain follows either way:
            // Protected waits for the password prompt, and any other setting produces a null
            // password on the thread pool.
            var getPasswordValue = privacy == PrivacySetting.Protected
                ? this.Services().AsyncMessaging.PasswordPrompt(ServiceLocator, "Password", "Please define the password", "Passwords must be at least six characters long.\nThey can only contain the characters a-z, A-Z, 0-9, hyphen ( - ), and underscore ( _ ).\nPasswords cannot contain spaces or start with a zero.", PasswordPromptViewModel.PromptType.CreateNewPassword)
                : AsyncValue.DeferredStart(() => (string)null, ThreadPoolScheduler);

            // The update starts only after a password value arrives, and that password is passed
            // with the setting to the service.
            return getPasswordValue.SelectValue(password => UpdateAlbumPrivacy(password, privacy)).AsAsyncValue();
        }

        private IAsyncValue<Unit> UpdateAlbumPrivacy(string password, PrivacySetting privacy)
        {
            return this.Services().FolderPrivacyService.UpdatePrivacySettings(_rootAlbum, _descriptor, privacy, password);
        }

        /// <summary>
        /// Compares by the wrapped setting, so two fetches returning the same setting are equal.
        /// The hash code follows the same field to stay consistent with Equals.
        /// </summary>
        private class PrivacySettingWrapper
        {
            public PrivacySetting PrivacySetting { get; set; }
            public override bool Equals(object obj)
            {
                var other = obj as PrivacySettingWrapper;
                return other != null && PrivacySetting.Equals(other.PrivacySetting);
            }

            public override int GetHashCode()
            {
                return PrivacySetting.GetHashCode();
            }
        }

    }
}
