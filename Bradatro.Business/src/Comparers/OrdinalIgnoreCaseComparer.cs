/*
 * Compares strings for equality ordinally and ignoring case, with hash codes from
 * StringComparer.OrdinalIgnoreCase so that equal strings hash alike; x must be non-null.
 */
using System;
using System.Collections.Generic;

namespace Bradatro.Business.Comparers
{
    public class OrdinalIgnoreCaseComparer : IEqualityComparer<string>
    {
        public bool Equals(string x, string y)
        {
            return x.Equals(y, StringComparison.OrdinalIgnoreCase);
        }

        #region IEqualityComparer<string> Members
        public int GetHashCode(string obj)
        {
            return StringComparer.OrdinalIgnoreCase.GetHashCode(obj);
        }

        #endregion
    }
}
