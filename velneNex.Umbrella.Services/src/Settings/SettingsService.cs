namespace velneNex.Umbrella.Services.Settings
{
    using System;
    using System.Reactive;
    using System.Reactive.Concurrency;
    using System.Reactive.Linq;
    using System.Reactive.Subjects;
    using velneNex.Umbrella.Extensions;
    using velneNex.Umbrella.Services.Contract.Settings;

    /// <summary>
    /// Service available to read and write settings as an IObservable.
    /// </summary>
    /// <typeparam name="TKey">Type of keys for the settings storage.</typeparam>
    public class SettingsService<TKey> : ISettingsService<TKey>, IDisposable
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SettingsService{TKey}"/> class.
        /// </summary>
        /// <param name="provider">The provider.</param>
        /// <param name="scheduler">The scheduler.</param>
        public SettingsService(ISettingProvider provider, IScheduler scheduler)
        {
            _scheduler = scheduler;
            _provider = provider;
        }

        /// <summary>
        /// Gets a setting or a default value if no setting is found.
        /// </summary>
        /// <typeparam name="TValue">The type of the value.</typeparam>
        /// <param name="key">The key.</param>
        /// <param name="defaultSelector">The default selector.</param>
        /// <returns>
        /// A IObservable provided a single value using <see cref="ISettingProvider"/>
        /// </returns>
        public IObservable<TValue> GetValue<TValue>(TKey key, Func<IAsyncValue<TValue>> defaultSelector = null)
        {
            IAsyncValue<TValue> asyncValue = _provider.GetValue<TValue>(key.ToString());

            // With no default selector, findDefaultValue stays null and an empty result is passed
            // on unchanged, with nothing stored.
            var findDefaultValue = defaultSelector.SelectOrDefault(s => s());
            if (findDefaultValue != null)
            {
                // When the provider has no value, the default is produced, written through
                // SetValue, and emitted only after that write finishes. Later reads then find it
                // stored and skip the default.
                asyncValue = asyncValue.WhenEmpty(
                    findDefaultValue.SelectValue(
                        value => SetValue(key, value).Select(_ => value)))
                    .AsAsyncValue();
            }

            // After the stored or default value, the stream goes on with every later SetValue for
            // this key, so a subscriber sees each change. Updates are matched with Equals on the
            // key, while storage uses key.ToString().
            return asyncValue.Merge(_settingsUpdate
                    .Where(u => u.First.Equals(key))
                    .Select(u => (TValue)u.Second), _scheduler);
        }

        /// <summary>
        /// Gets a setting or a default value if no setting is found.
        /// </summary>
        /// <typeparam name="TValue">The type of the value.</typeparam>
        /// <param name="key">The key.</param>
        /// <param name="defaultSelector">The default selector.</param>
        /// <returns>
        /// A IObservable provided a single value using <see cref="ISettingProvider" />
        /// </returns>
        public IObservable<TValue> GetValue<TValue>(TKey key, Func<TValue> defaultSelector = null)
        {
            // The plain default function is wrapped so it runs on _scheduler only when a default
            // is actually needed, not when GetValue is called.
            return GetValue(key,
                defaultSelector.SelectOrDefault<Func<TValue>, Func<IAsyncValue<TValue>>>(
                selector => () => AsyncValue.DeferredStart(selector, _scheduler)));
        }

        /// <summary>
        /// Sets a new setting value.
        /// </summary>
        /// <typeparam name="T">The type of the value.</typeparam>
        /// <param name="key">The key.</param>
        /// <param name="value">The value.</param>
        /// <returns>
        /// An IAsyncValue that signals when the operation is completed.
        /// </returns>
        public IAsyncValue<Unit> SetValue<T>(TKey key, T value)
        {
            // Watchers are told only after the provider's write succeeds. A failed write gives no
            // update notification.
            return
                _provider.SetValue(key.ToString(), value)
                         .Do(_ => _settingsUpdate.OnNext(new Umbrella.Tuple<TKey, Object> { First = key, Second = value })).AsAsyncValue();
        }

        /// <summary>
        /// Disposes this instance.
        /// </summary>
        public void Dispose()
        {
            // After Dispose, a later SetValue that tries to notify through the subject throws
            // ObjectDisposedException.
            _settingsUpdate.Dispose();
        }

        private readonly IScheduler _scheduler;
        private ISettingProvider _provider;
        private readonly Subject<Umbrella.Tuple<TKey, Object>> _settingsUpdate = new Subject<Umbrella.Tuple<TKey, Object>>();
    }
}
