/*
 * Describes a source folder by path, name, watched flag and target album; descriptors compare
 * through IEquatable and change through Set, which returns a descriptor.
 */
using System;

namespace Bradatro.Business.Contracts
{
    /// <summary>
    /// Descriptor for a storage source item.
    /// </summary>
    public interface IFolderDescriptor : IEquatable<IFolderDescriptor>
    {
        string Path { get; }
        bool IsWatched { get; }
        string Name { get; }
        string TargetAlbum { get; }
        IFolderDescriptor Set(string path = null, string targetAlbum = null, string name = null);
    }
}
