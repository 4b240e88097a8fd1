using System;
using velneNex.Umbrella.Concurrency;

namespace ApplicationFramework.Storage.Service
{
    /// <summary>
    /// A path on disk; what it reports is read from disk each time it is asked.
    /// </summary>
    public abstract class StorageItem : IStorageItem
    {
        private readonly ISchedulers _schedulers;

        protected StorageItem(ISchedulers schedulers, string path)
        {
            _schedulers = schedulers;
            Path = path;
        }

        protected ISchedulers Schedulers
        {
            get { return _schedulers; }
        }

        public string Path { get; private set; }

        /// <summary>
        /// The last part of the path; a trailing separator is ignored.
        /// </summary>
        public string Name
        {
            get { return System.IO.Path.GetFileName(Path.TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar)); }
        }

        /// <summary>
        /// Last write time with a zero offset, so its ticks are UTC ticks.
        /// </summary>
        public abstract DateTimeOffset DateModified { get; }
    }
}
