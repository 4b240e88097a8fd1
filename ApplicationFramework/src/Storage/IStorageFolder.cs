/*
 * Declares a storage folder whose subfolders and files arrive as observable streams and which can
 * be created, each optionally on a scheduler.
 */
using System;
using velneNex.Umbrella;
using System.Reactive;
using System.Reactive.Concurrency;

namespace ApplicationFramework.Storage
{
    public interface IStorageFolder : IStorageItem
    {
        IObservable<IStorageFolder> GetFolders(IScheduler scheduler = null);

        IObservable<IStorageFile> GetFiles(IScheduler scheduler = null);
        
        IAsyncValue<Unit> Create(IScheduler scheduler = null);
    }
}
