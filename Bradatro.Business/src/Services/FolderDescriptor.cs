/*
 * Describes a local folder by path, watched flag, target album and a name taken from the last path
 * segment. Set returns a changed shallow copy, and equality compares path, watched flag and target
 * album but not name.
 */
using System;
using System.IO;
using Bradatro.Business.Contracts;

namespace Bradatro.Business.Services
{
    public class FolderDescriptor : IFolderDescriptor, IEquatable<IFolderDescriptor>
    {
        public FolderDescriptor(string path, bool isWatched, string targetAlbum)
        {
            Path = path;
            IsWatched = isWatched;
            TargetAlbum = targetAlbum;
            // Name is derived once with Path.GetFileName: "C:\Photos\2012" gives "2012", while a
            // path ending in a separator gives an empty name.
            Name = System.IO.Path.GetFileName(Path);
        }

        public string Path { get; private set; }
        public string TargetAlbum { get; private set; }
        public bool IsWatched { get; private set; }
        public string Name { get; private set; }

        public IFolderDescriptor Set(string path = null, string targetAlbum = null, string name = null)
        {
            // The clone leaves this instance unchanged; null arguments keep current values, so
            // nothing can be cleared to null here, and Name is not re-derived when only the path
            // changes.
            var @new = MemberwiseClone() as FolderDescriptor;
            @new.Path = path ?? Path;
            @new.TargetAlbum = targetAlbum ?? TargetAlbum;
            @new.Name = name ?? Name;
            return @new;
        }

        public bool Equals(IFolderDescriptor other)
        {
            // Only FolderDescriptor instances can be equal; other IFolderDescriptor
            // implementations give false.
            var @new = other as FolderDescriptor;
            if (ReferenceEquals(@new, null))
            {
                return false;
            }

            if (ReferenceEquals(this, @new))
            {
                return true;
            }

            // Descriptors with null paths are unequal unless they are the same instance.
            if (Path == null || other.Path == null)
            {
                return false;
            }

            return Path.Equals(other.Path) && IsWatched.Equals(other.IsWatched) && TargetAlbum.Equals(other.TargetAlbum);
        }

        public override int GetHashCode()
        {
            return Path.GetHashCode() ^ IsWatched.GetHashCode() ^ TargetAlbum.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            var other = obj as FolderDescriptor;

            return other != null && Equals(other);
        }
    }
}
