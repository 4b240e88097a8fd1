/*
 * Wraps one file or folder chosen for manual upload and holds its display name, privacy setting
 * and optional password. Privacy arrives in two ways. The first is an observable assigned to
 * FilePrivacyChanges, whose subscription lives in a SerialDisposable so that assigning a new
 * observable drops the old one. The second is the SetPrivacy command, which prompts for a password
 * when Password is chosen and then notifies the owner through the constructor's callback.
 * OnInjected must run before FilePrivacyChanges is set, because the setter uses the
 * SerialDisposable created there.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows.Input;
using ApplicationFramework.Services.Messaging;
using ApplicationFramework.Services.Messaging.PasswordPrompt;
using ApplicationFramework.Storage;
using Bradatro.Entities;
using velneNex.Umbrella;
using velneNex.Umbrella.Client.Commands;
using velneNex.Umbrella.Extensions;
using velneNex.Umbrella.Presentation.Light;
using System.Collections.Generic;

namespace Bradatro.Presentation.ManualUpload
{
    public class UploadItemViewModel : ViewModelBase
    {
        /// <summary>
        /// Written by SetPrivacy: the prompt result when Password is chosen, null for any other
        /// setting.
        /// </summary>
        private string _password;

        private SerialDisposable _privacySubscriptions;

        private IObservable<PrivacySetting> _filePrivacyChanges;

        /// <summary>
        /// Owner's callback, invoked after each successful SetPrivacy so it can react to this
        /// item's new privacy.
        /// </summary>
        private readonly Action _folderPrivacyChanged;

        public UploadItemViewModel(IStorageItem item, Action folderPrivacyChanged)
        {
            _folderPrivacyChanged = folderPrivacyChanged;
            OriginalItem = item;
        }

        public string Password
        {
            get
            {
                return _password;
            }
        }

        protected override void OnInjected()
        {
            base.OnInjected();

            // Assigning a new Disposable to a SerialDisposable disposes the previous one; the
            // holder itself is disposed with Subscriptions.
            _privacySubscriptions= new SerialDisposable().DisposeWith(Subscriptions);
        }

        public IStorageItem OriginalItem { get; private set; }

        public string ItemName
        {
            // Files keep their name unchanged, while folder names pass through the validation
            // service with illegal characters replaced by "_".
            get { return IsFile ? GetValue("ItemName", () => OriginalItem.Name) : GetValue("ItemName", () => this.Services().ValidationService.ReplaceIllegalCharacters(OriginalItem.Name, "_")); }
            set { SetValue("ItemName", value); }
        }

        public bool IsPrivateFile
        {
            get { return GetValue("IsPrivateFile", () => false); }
            set{ SetValue("IsPrivateFile",value);}
        }

        public bool IsFile
        {
            // Decided by whether OriginalItem implements IStorageFile; any other storage item
            // counts as a folder.
            get { return GetValue("IsFile", () => OriginalItem is IStorageFile); }
        }

        public IObservable<PrivacySetting> FilePrivacyChanges
        {
            get
            {
                return _filePrivacyChanges;
            }
            set 
            {
                _filePrivacyChanges = value;
              // Replacing the SerialDisposable's content ends the subscription to the previously
              // assigned observable; an error is only logged and ends this subscription.
              _privacySubscriptions.Disposable = _filePrivacyChanges
                    .Do(privacy =>{
                        // Privacy is copied for files and folders alike; only IsPrivateFile
                        // depends on the item kind.
                        Privacy = privacy;
                        // IsPrivateFile is true only for a file whose privacy is Private; folders
                        // and every other setting clear it.
                        if (privacy == PrivacySetting.Private && IsFile)
                        {
                            IsPrivateFile = true;
                        }
                        else
                        {
                            IsPrivateFile = false;
                        }
                    })
                    .Subscribe(_ => { }, e => this.Log().Error("Couldnt subscribe to privacy"));

            }
        }

        public PrivacySetting Privacy
        {
            get { return GetValue("Privacy", () => PrivacySetting.Default); }
            set { SetValue("Privacy", value); }
        }

        public ICommand SetPrivacy
        {
            get
            {
                // Password opens the prompt for a new password; every other setting uses a
                // deferred null, so both branches yield a string that is stored in _password
                // before the chosen setting is passed on.
                return this.CommandProvider().GetAsync<PrivacySetting, PrivacySetting>("SetPrivacy", b => b
                    .Execute(privacy => (privacy == PrivacySetting.Password
                                            ? this.Services().AsyncMessaging.PasswordPrompt(ServiceLocator, title: "Password"
                                                                                    , message: "Please define the password"
                                                                                    , tooltip: "Passwords must be at least six characters long.\nThey can only contain the characters a-z, A-Z, 0-9, hyphen ( - ), and underscore ( _ ).\nPasswords cannot contain spaces or start with a zero."
                                                                                    , type: PasswordPromptViewModel.PromptType.EnterNew)
                                            : AsyncValue.DeferredStart(() => (string) null, ThreadPoolScheduler))
                                        .Select(password => _password = password)
                                            .Select(_ => privacy))
                    .Callback(privacy =>{
                                    // Privacy changes only after the prompt step succeeds; a
                                    // failure skips this callback and shows the error's message
                                    // instead.
                                    this.Privacy = privacy;
                                    _folderPrivacyChanged.Invoke();
                                })
                    .Error(e => this.Services().Messaging.Show(e.Message)));
            }
        }

        public IEnumerable<PrivacySetting> Privacies
        {
            get 
            {
               // The three settings offered for selection, in this order.
               return new[] { PrivacySetting.Default, PrivacySetting.Password, PrivacySetting.Private }; 
            }
        }
    }
}
