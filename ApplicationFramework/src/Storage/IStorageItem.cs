using System;

namespace ApplicationFramework.Storage
{
    /// <summary>
    /// A file or folder on disk, known by its path.
    /// </summary>
    public interface IStorageItem
    {
        string Path { get; }

        string Name { get; }

        DateTimeOffset DateModified { get; }
    }
}
