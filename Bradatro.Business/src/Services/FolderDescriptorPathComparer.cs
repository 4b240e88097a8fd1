using System.Collections.Generic;
using System.Linq;
using Bradatro.Business.Contracts;

namespace Bradatro.Business.Services
{
    /// <summary>
    /// Used to compare the local path and not the whole entities.
    /// The other properties may be different.
    /// </summary>
    public class ElementWiseFolderDescriptorsComparer : IEqualityComparer<IFolderDescriptor[]>
    {
        /// <summary>
        /// Arrays are compared as sets by the descriptors' own equality, so order does not matter.
        /// Duplicates count only through the length check.
        /// </summary>
        public bool Equals(IFolderDescriptor[] x, IFolderDescriptor[] y)
        {
            if (ReferenceEquals(x, null) || ReferenceEquals(y, null))
            {
                return false;
            }

            if (ReferenceEquals(x, y))
            {
                return true;
            }

            if (x.Count() != y.Count())
            {
                return false;
            }

            // Two nulls are unequal, even when compared with each other.
            return x.Except(y).Count() == 0 && y.Except(x).Count() == 0;
        }

        public int GetHashCode(IFolderDescriptor[] obj)
        {
            // The hash combines the distinct descriptors' hashes only, so it ignores order and duplicates.
            var hash = 0;

            return obj.Distinct().Aggregate(hash, (current, folderDescriptor) => current ^ folderDescriptor.GetHashCode());
        }
    }

    public class FolderDescriptorPathComparer : IEqualityComparer<IFolderDescriptor>
    {
        public bool Equals(IFolderDescriptor x, IFolderDescriptor y)
        {
            if (ReferenceEquals(x, null) || ReferenceEquals(y, null))
            {
                return false;
            }

            if (ReferenceEquals(x, y))
            {
                return true;
            }

            // Only Path decides equality here; watch state and target album are ignored.
            return x.Path.Equals(y.Path);
        }

        public int GetHashCode(IFolderDescriptor obj)
        {
            return obj.Path.GetHashCode();
        }
    }
}
