/*
 * Shows and changes the privacy setting of one folder under a root album. After injection the
 * descriptor goes through the validation service, which replaces illegal characters with "_".
 * FolderName and Path are copied from that result, and every later service call uses the same
 * descriptor. Value loads the current setting on the thread pool. SetPrivacy records the choice in
 * analytics and asks for a password only for PasswordProtected. It then sends the update and
 * re-fetches Value on success, or reports the failure in a message box.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Input;
using ApplicationFramework.Services.Messaging;
using ApplicationFramework.Services.Messaging.PasswordPrompt;
using CommonServiceLocator;
using Bradatro.Business.Contracts;
using Bradatro.Business.Extensions.Analytics;
using Bradatro.Entities;
using velneNex.Umbrella;
using velneNex.Umbrella.Client.Commands;
using velneNex.Umbrella.Extensions;
using velneNex.Umbrella.Presentation.Light;
using velneNex.Umbrella.Presentation.Light.Extensions;

namespace Bradatro.Presentation.Privacy
{
    public class FolderItemPrivacySettingsViewModel : ViewModelBase
    {
        /// <summary>
        /// Root album identifier, passed with the descriptor to every folder privacy service call.
        /// </summary>
        private readonly string _rootAlbum;
        /// <summary>
        /// Not readonly because UpdateFolderDescriptorWithValidNames swaps in the sanitized
        /// descriptor; Value and UpdateAlbumPrivacy read the field at call time, so they see the
        /// replaced one.
        /// </summary>
        private IFolderDescriptor _descriptor;

        public FolderItemPrivacySettingsViewModel(string rootAlbum, IFolderDescriptor descriptor)
        {
            _rootAlbum = rootAlbum;
            _descriptor = descriptor;
        }

        /// <summary>
        /// Runs from OnInjected; until then FolderName and Path stay null because the constructor
        /// does not set them.
        /// </summary>
        private void UpdateFolderDescriptorWithValidNames()
        {
            _descriptor = this.Services().ValidationService.ReplaceIllegalCharacters(_descriptor, "_");
            FolderName = _descriptor.Name;
            Path = _descriptor.Path;
        }

        protected override void OnInjected()
        {
            base.OnInjected();
            UpdateFolderDescriptorWithValidNames();
        }

        public IAsyncValueViewModel Value
        {
            get
            {
                // Defer makes the service query run on each subscription rather than when the
                // pipeline is built, and SubscribeOn moves that query onto the thread pool.
                return this.AsyncValueViewModelProvider()
                    .Get<PrivacySettingWrapper>("Value", b=> b.Execute(() => Observable.Defer(() => this.Services().FolderPrivacyService.GetPrivacySetting(_rootAlbum, _descriptor))
                            .Select(setting => new PrivacySettingWrapper {PrivacySetting = setting})
                            .SubscribeOn(ThreadPoolScheduler)
                            .AsAsyncValue())
                        .NoGate()
                        .CacheOnlyMaxAge()
                        .AutoRefresh()
                        );
            }
        }

        public sealed override IServiceLocator ServiceLocator
        {
            get { return base.ServiceLocator; }
            set { base.ServiceLocator = value; }
        }

        public string FolderName { get; set; }
        public string Path { get; private set; }

        /// <summary>
        /// Choices offered in this fixed order; a new array is built on each get.
        /// </summary>
        public IEnumerable<PrivacySetting> Privacies
        {
            get
            {
                return new[] {PrivacySetting.Public, PrivacySetting.PasswordProtected, PrivacySetting.Private};
            }
        }

        public ICommand SetPrivacy
        {
            get
            {
                // The command parameter is the chosen setting; on success Value.Fetch reloads the
                // shown setting so it matches what was saved, and any exception goes to
                // NotifyUserOfError.
                return this.CommandProvider()
                    .GetAsync<PrivacySetting, Unit>("SetPrivacy", b => b.Execute(SetAlbumPrivacy).Callback(Value.Fetch).Error(NotifyUserOfError));
            }
        }

        private void NotifyUserOfError(Exception e)
        {
            this.Log().Warn("Failed to set privacy", e);

            const string errorMessageTemplate = "Could not update the privacy: {0}";
            var exceptionResponse = this.Services().ExceptionResponse.GetUserReadableErroMessage(e);
            // Falls back to the raw exception text when the exception response service returns
            // null, e.g. "Could not update the privacy: " followed by e.Message.
            var message = exceptionResponse == null ? errorMessageTemplate.InvariantCultureFormat(e.Message) : errorMessageTemplate.InvariantCultureFormat(exceptionResponse.Message);

            this.Services().Messaging.Show(message, "Error", MessageBoxButton.OK);
        }

        private IAsyncValue<Unit> SetAlbumPrivacy(PrivacySetting privacy)
        {
            this.Services().Analytics.LogAlbumPrivacySetting(privacy);

            // Both branches yield an async string, so one update path serves all settings: a
            // repeated, checked password prompt for PasswordProtected, otherwise a null password
            // produced on the thread pool.
            var passwordPrompt = privacy == PrivacySetting.PasswordProtected 
                ? this.Services().AsyncMessaging.PasswordPrompt(ServiceLocator, "Password", "Please define the password",
                "Passwords must be at least six characters long.\nThey can only contain the characters a-z, A-Z, 0-9, hyphen ( - ), and underscore ( _ ).\nPasswords cannot contain spaces or start with a zero.", PasswordPromptViewModel.PromptType.RepeatedChecked, null) 
                : AsyncValue.DeferredStart(()=> (string)null, ThreadPoolScheduler);
            
            // The update starts only once the prompt or the null branch has produced its value.
            return passwordPrompt.SelectValue(password => UpdateAlbumPrivacy(password, privacy)).AsAsyncValue();
        }

        private IAsyncValue<Unit> UpdateAlbumPrivacy(string password, PrivacySetting privacy)
        {
            return this.Services().FolderPrivacyService.UpdatePrivacySettings(_rootAlbum, _descriptor, privacy, password);
        }

        /// <summary>
        /// Equality and hash depend only on the wrapped setting, so two fetches returning the same
        /// setting give equal wrappers.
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
