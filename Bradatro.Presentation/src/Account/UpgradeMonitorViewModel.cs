/*
 * Keeps the automatic-update preference in step with the settings store and checks for updates on
 * demand. OnInjected first subscribes to load the stored "UpgradeService.AutoUpdateState" (default
 * true) into CheckUpdateAutomatically. It then watches that property and writes each change back
 * to settings, and both subscriptions are disposed with Subscriptions. CheckForUpdate compares the
 * running version number with the one the upgrade service reports, tells the user the result, and
 * opens the returned URL if they choose Yes. AppVersion and BuildVersion are async values from the
 * version service.
 */
namespace Bradatro.Presentation.Account
{
    using System;
    using System.Globalization;
    using System.Reactive;
    using System.Reactive.Linq;
    using System.Reflection;
    using System.Windows;
    using System.Windows.Input;
    using ApplicationFramework.Extensions;
    using Bradatro.Business.Contracts;
    using velneNex.Umbrella;
    using velneNex.Umbrella.Client.Commands;
    using velneNex.Umbrella.Extensions;
    using velneNex.Umbrella.Logging;
    using velneNex.Umbrella.Presentation.Light;
    using velneNex.Umbrella.Presentation.Light.Extensions;

    public class UpgradeMonitorViewModel : ViewModelBase
    {
        /// <summary>
        /// A single static logger is shared by all instances. It is used by the settings
        /// subscriptions, while CheckForUpdate logs through this.Log().
        /// </summary>
        private static ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        protected override void OnInjected()
        {
            base.OnInjected();
            // The stored value is requested first, and then property changes are watched for
            // saving.
            this.GetAutoUpdateState().DisposeWith(this.Subscriptions);
            this.HandleUpdateCheck().DisposeWith(this.Subscriptions);
        }

        private IDisposable HandleUpdateCheck()
        {
            // Each change notification writes the current property value under the settings key.
            // SelectMany lets the writes overlap. Under Rx rules, an error ends this subscription
            // after logging, so later changes are not saved.
            return this.ObserveProperties("CheckUpdateAutomatically").SelectMany(_ => this.Services().Settings.SetValue<bool>("UpgradeService.AutoUpdateState", this.CheckUpdateAutomatically)).Subscribe(_ => _log.Debug("AutoUpdateState was modified"), err => _log.Error("Error setting the AutoUpdateState: ", err));
        }

        private IDisposable GetAutoUpdateState()
        {
            // The factory returns true when no value is stored, so automatic checking defaults to
            // on. The assignment runs on the dispatcher scheduler.
            return this.Services().Settings.GetValue<bool>(
                "UpgradeService.AutoUpdateState", () => true)
                .ObserveOn(this.DispatcherScheduler)
                                        .Select(autoUpdateState => this.CheckUpdateAutomatically = autoUpdateState)
                                        .AsAsyncValue()
                .Subscribe(_ => _log.Debug("Initial AutoUpdateState was loaded"), _ =>_log.Error("AutoUpdateState could not be loaded"));
        }

        public ICommand CheckForUpdate
        {
            get
            {
                // Trace: if the running version is 12, the string "12" is sent. A response of "13"
                // parses to 13, which is greater than 12, so the Yes/No prompt appears. A response
                // of "12" gives the OK-only "latest version" box, whose result is never Yes, so
                // that path just returns Unit on the thread-pool scheduler. A response version
                // that isn't an integer makes int.Parse throw inside the Select, which fails the
                // sequence. Yes opens response.Url in the browser.
                return this.CommandProvider()
                    .GetAsync("CheckForUpdate",
                              builder =>
                              builder.Execute(
                                  _ =>
                                  this.Services().VersionService.GetCurrentApplicationVersionNumber()
                                            .Do(__ => this.Log().Debug("Begin check for updates"))
                                            .SelectMany<int, Unit>(version =>
                                        this.Services().Upgrade.CheckForUpdatedVersion(version.ToString(CultureInfo.InvariantCulture))
                                        .Select(response => new
                                        { Result = (int.Parse(response.Version, CultureInfo.InvariantCulture) > version ? this.Services().Messaging.Show("A new version of Bradatro is available. Would you like to download it?", "Bradatro Upgrade", MessageBoxButton.YesNo) : this.Services().Messaging.Show("You have the latest Bradatro version", "Bradatro Upgrade", MessageBoxButton.OK)),
                                      response.Url })
                                            .SelectMany(x => x.Result == MessageBoxResult.Yes ? this.Services().Browser.NavigateTo(x.Url, this.ThreadPoolScheduler) : Observable.Return(Unit.Default, this.ThreadPoolScheduler)
                                            ))
                                        .SelectValueUnit()
                                        .Do(__ => this.Log().Debug("Ended checking for updates"))
                                        .AsAsyncValue()
                                        .Performance("UpgradeMonitorViewModel.CheckForUpdate")
                                  )
                                  .Error(
                                      _ => this.Services().Messaging.Show("Failed to check for update", "Error", MessageBoxButton.OK))
                    );
            }
        }

        /// <summary>
        /// The string key must match the name passed to ObserveProperties in HandleUpdateCheck, or
        /// changes will not be saved.
        /// </summary>
        public bool CheckUpdateAutomatically
        {
            get { return this.GetValue<bool>("CheckUpdateAutomatically"); }
            set { this.SetValue("CheckUpdateAutomatically", value); }
        }

        public IAsyncValueViewModel AppVersion
        {
            get
            {
                // Performance labels this lookup as "UpgradeMonitorViewModel.AppVersion". The
                // formatted text comes from the version service.
                return this.AsyncValueViewModelProvider()
                    .Get<string>(
                        "AppVersion",
                        builder =>
                        builder.Execute(
                            () =>
                            this.Services().VersionService.GetCurrentFormattedApplicationVersion().Performance(
                                "UpgradeMonitorViewModel.AppVersion"))
                    );
            }
        }

        public IAsyncValueViewModel BuildVersion
        {
            get
            {
                // The build version comes as a Version object rather than text, and is timed under
                // its own label.
                return this.AsyncValueViewModelProvider()
                    .Get<Version>(
                        "BuildVersion",
                        builder =>
                        builder.Execute(
                            () =>
                            this.Services().VersionService.GetCurrentBuildVersion().Performance(
                                "UpgradeMonitorViewModel.BuildVersion"))
                    );
            }
        }
    }
}
