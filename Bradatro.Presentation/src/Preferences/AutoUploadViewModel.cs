using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Bradatro.Business.Extensions.Analytics;
using velneNex.Umbrella;
using velneNex.Umbrella.Extensions;
using velneNex.Umbrella.Presentation.Light;

namespace Bradatro.Presentation.Preferences
{
    /// <summary>
    /// Preferences section for the automatic backup switch. It reports whether the switch differs
    /// from its stored value.
    /// </summary>
    public class AutoUploadViewModel : ViewModelBase
    {
        /// <summary>
        /// Holds the value read from settings on the first read of AutoBackup, and the saved value
        /// after each save. It is compared on each set and on save to decide whether anything changed.
        /// </summary>
        private bool _autoUploadInitialValue;
        private ReplaySubject<bool> _autoUploadSettingChanged;

        protected override void OnInjected()
        {
            base.OnInjected();

            // Replays only the latest value, so a new subscriber learns at once whether there is
            // an unsaved change. It starts with false, meaning nothing has changed.
            _autoUploadSettingChanged = new ReplaySubject<bool>(1, ThreadPoolScheduler).DisposeWith(Subscriptions);
            _autoUploadSettingChanged.OnNext(false);
        }

        public bool AutoBackup
        {
            get
            {
                // Reads the stored setting once, defaulting to true when it is absent, and blocks
                // on First. Reading AutoBackup before any set is what records the initial value.
                return this.GetValue<bool>("AutoBackup", () => this.Services().Settings.GetValue<bool>("SynchronizationService.AutoSyncState", () => true)
                                                                    .Do(value => _autoUploadInitialValue = value)
                                                                    .First());
            }
            set
            {
                this.SetValue("AutoBackup", value);
                // Reads AutoBackup back after setting it, which also makes sure the initial value
                // has been loaded before the comparison.
                _autoUploadSettingChanged.OnNext(AutoBackup != _autoUploadInitialValue);
            }
        }

        public IObservable<bool> AutoUploadSettingChanged
        {
            get
            {
                return _autoUploadSettingChanged;
            }
        }

        internal IAsyncValue<Unit> Save()
        {
            return this.Services().Settings.SetValue("SynchronizationService.AutoSyncState", AutoBackup)
                                                        .Do(_ => { 
                                                                        // After saving there is no pending change, and the
                                                                        // initial value becomes the saved value. Toggling
                                                                        // again is therefore compared with the value last
                                                                        // saved.
                                                                        _autoUploadSettingChanged.OnNext(false); 
                                                                        if (_autoUploadInitialValue != AutoBackup)
                                                                        {
                                                                            // Analytics are logged only when the saved value
                                                                            // differs from the previously stored value.
                                                                            this.Services().Analytics.LogAutoUploadSetting(AutoBackup);
                                                                        }
                                                                        _autoUploadInitialValue = AutoBackup;
                                                                    })
                                                        .AsAsyncValue();
        }
    }
}
