/*
 * Hosts the preferences page made of two child view models, one for synchronizable folders and one
 * for auto upload. It keeps a single dirty flag in a one-value replay subject. OnInjected creates
 * the subject and seeds it false, and it must run before OnLoaded, which feeds the flag from the
 * children's change streams. The flag enables the Save command and decides whether leaving the
 * page asks the user to confirm. Saving runs auto upload first and the folder list second, clears
 * the flag, and then navigates to upload progress.
 */
using System;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Windows;
using System.Windows.Input;
using velneNex.Umbrella;
using velneNex.Umbrella.Presentation.Light;
using Bradatro.Business.Exceptions;
using Bradatro.Business.Services;
using Bradatro.Entities;
using System.Reactive.Linq;
using velneNex.Umbrella.Extensions;
using ApplicationFramework.Services.Messaging;
using System.Reactive.Subjects;
using velneNex.Umbrella.Presentation.Navigation;
using velneNex.Umbrella.Client.Commands;

namespace Bradatro.Presentation.Preferences
{
    public class PreferencesViewModel : velneNex.Umbrella.Presentation.Light.ViewModelBase
    {
        private ReplaySubject<bool> _autoUploadSettingsModified;

        public PreferencesViewModel()
        {
            RegisterChildViewModels(
                SynchronizableFolder = new SynchronizableFolderViewModel(),
                AutoUpload = new AutoUploadViewModel());
        }

        protected override void OnInjected()
        {
            base.OnInjected();
            // Replaying only the latest value on the immediate scheduler gives each late
            // subscriber, such as CanExecute or the navigation check, the current dirty state at
            // once.
            _autoUploadSettingsModified = new ReplaySubject<bool>(1, Scheduler.Immediate).DisposeWith(Subscriptions);

            // Seed it with the dirty state as false.
            _autoUploadSettingsModified.OnNext(false);
        }

        protected override void OnLoaded(bool firstLoad)
        {
            base.OnLoaded(firstLoad);
            // This runs on every load, since firstLoad is not checked.
            MonitorSettingsChanges();
            // The unsaved-changes prompt is wired up only for users who have finished the intro
            // flow.
            var firstTimeUser = !this.Services().Settings.HasGoneThroughIntroFlow();
            if (!firstTimeUser)
            {
                NotifyUserOfPossibleLossOfData();
            }
        }

        #region Child View Models

        public SynchronizableFolderViewModel SynchronizableFolder
        {
            get;
            private set;
        }

        public AutoUploadViewModel AutoUpload
        {
            get;
            private set;
        }

        #endregion Child View Models

        #region Commands

        public ICommand SaveCommand
        {
            get
            {
                // Save is enabled only while the dirty flag is true. Failures are logged, and the
                // navigation to upload progress runs only as the success callback.
                return this.CommandProvider().GetAsync<Unit>(
                    "SaveCommand",
                    builder =>
                        builder
                            .CanExecute(_autoUploadSettingsModified)
                            .Execute(_ => SaveContext())
                            .Error(e => this.Log().Error("Failed to save the folders", e))
                            .Callback(_ => this.Services().Navigation.NavigateToUploadProgress()));

            }
        }

        #endregion

        public IAsyncValue<Unit> SaveContext()
        {
            // The folder save starts only after the auto upload save yields a value. Do does not
            // swallow errors, so a failure shows a five-second status message and still reaches
            // the command's error handler. A DualMonitoringException is additionally logged at
            // debug level.
            return AutoUpload.Save()
                .SelectValue(_ => SynchronizableFolder.Save()
                            .Do(__ =>
                            {
                                _autoUploadSettingsModified.OnNext(false);
                                this.Log().Debug("Saved preferences context");
                            },
                                error =>
                                {
                                   if (error is DualMonitoringException)
                                   {
                                       this.Log().Debug("A conflict occurred because one of the folders added either has or is part of a folder already being monitored.");
                                   }

                                   Status(error.Message, TimeSpan.FromSeconds(5));
                               }).AsAsyncValue());

        }

        private IDisposable Status(string text, TimeSpan delay)
        {
            // The status call returns an IDisposable, which the caller in SaveContext discards.
            return this.Services().Status.SerialStatus(delay, text, this.Services().Schedulers);
        }

        private void MonitorSettingsChanges()
        {
            // CombineLatest emits only after both children have emitted at least once, and then
            // reports dirty when either side is true. For example, folders false and auto upload
            // true gives true.
            SynchronizableFolder
                .FolderListModified
                .CombineLatest(AutoUpload.AutoUploadSettingChanged, (folderListModified, autoUploadSettingModified) => folderListModified || autoUploadSettingModified)
                .Subscribe(_autoUploadSettingsModified)
                .DisposeWith(Subscriptions);
        }

        private void NotifyUserOfPossibleLossOfData()
        {
            // On each navigation away from Preferences, the replayed dirty value is read once. If
            // it is true, a Yes/No box appears, and answering No sets Cancel. Cancelled attempts
            // are filtered out, so Take(1) ends the watch only after the first navigation that
            // goes ahead.
            this.Services()
                .Navigation
                .OnNavigating
                .Where(p => p.Target != ApplicationPages.Preferences)
                .SelectMany(args => _autoUploadSettingsModified.Select(folderListModified => new { Args = args, PreferenceSettingsModified = folderListModified }).Take(1, ThreadPoolScheduler))
                .Do(state =>
                {
                    if (state.PreferenceSettingsModified)
                    {
                        const string message = "You have unsaved changes in your Auto Backup settings. To save your changes, you must click 'Save' prior to leaving this page.\n Are you sure you want to leave this page?";
                        if (this.Services().Messaging.Show(message, "Changes will be lost", MessageBoxButton.YesNo) == MessageBoxResult.No)
                        {
                            state.Args.Cancel = true;
                        }
                    }
                })
                .Where(state => !state.Args.Cancel)
                .Take(1, ThreadPoolScheduler)
                .Subscribe(
                    _ => { },
                    e => this.Log().Error("Error occured upon navigation of the auto backup page", e))
                .DisposeWith(Subscriptions);
        }
    }
}
