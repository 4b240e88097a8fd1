/*
 * Reads settings by name as observable streams with an optional default, produced synchronously or
 * asynchronously, writes them asynchronously, and answers two boolean flags.
 */
using System;
using velneNex.Umbrella;
using System.Reactive;

namespace Bradatro.Business.Services.Contracts
{
    public interface ISettingsService
    {
        IObservable<T> GetValue<T>(string name, Func<IAsyncValue<T>> defaultSelector = null);
        IObservable<T> GetValue<T>(string name, Func<T> defaultSelector);

        IAsyncValue<Unit> SetValue<T>(string name, T value);

        bool IsMyPicturesBackupOptedOut();

        bool HasGoneThroughIntroFlow();
    }
}
