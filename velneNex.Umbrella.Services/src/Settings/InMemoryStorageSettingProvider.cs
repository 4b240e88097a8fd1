namespace velneNex.Umbrella.Services.Settings
{
    using System;
    using System.Reactive.Concurrency;
    using System.Collections.Generic;

    /// <summary>
    /// Provides access to application and user settings, no persistance mechanism involved
    /// </summary>
    public class InMemoryStorageSettingProvider : SettingProviderBase, IDisposable
    {
        private readonly IScheduler _saveScheduler;
        private readonly Object _storageLock = new object();
        IDictionary<String, Object> _dictionary = new Dictionary<string, object>();

        /// <summary>
        /// Initializes a new instance of the InMemoryStorageSettingProvider class
        /// </summary>
        /// <param name="accessScheduler">AccessScheduler</param>
        public InMemoryStorageSettingProvider(IScheduler accessScheduler)
            : base(accessScheduler)
        {
        }

        /// <summary>
        /// Internal implementation for GetValue of an setting
        /// </summary>
        /// <typeparam name="T">Expected value type</typeparam>
        /// <param name="name">The name of the value to get</param>
        /// <param name="value">The value of the setting, after this method completes</param>
        /// <returns>True if a value is found, else false.</returns>
        protected override Boolean InternalGetValue<T>(String name, out T value)
        {
            // Reads and writes share one lock, so a lookup never sees the dictionary while another
            // thread is changing it.
            lock (_storageLock)
            {
                Object valueObject;
                if (_dictionary.TryGetValue(name, out valueObject))
                {
                    // The stored object is cast straight to T. Asking for a key with a different
                    // type than it was stored with throws InvalidCastException instead of
                    // returning false.
                    value = (T)valueObject;
                    return true;
                }
                else
                {
                    // A missing key gives false and default(T): null for reference types, zero for
                    // numbers.
                    value = default(T);
                    return false;
                }
            }
        }

        /// <summary>
        /// Internal implementation for SetValue of an setting
        /// </summary>
        /// <typeparam name="T">Value type</typeparam>
        /// <param name="name">The setting name to save the value to</param>
        /// <param name="value">The value to save</param>
        protected override void InternalSetValue<T>(String name, T value)
        {
            lock (_storageLock)
            {
                // The indexer overwrites an existing key and adds a missing one, so repeated saves
                // keep only the latest value.
                _dictionary[name] = value;
            }
        }
    }
}
