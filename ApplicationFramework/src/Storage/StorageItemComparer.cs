/*
 * Treats storage items as equal when their Path strings match exactly and case-sensitively, and
 * takes the hash code from that same Path.
 */
using System;
using System.Collections.Generic;

namespace ApplicationFramework.Storage
{
  public class StorageItemComparer : IEqualityComparer<IStorageItem>
  {
    #region IEqualityComparer<IStorageItem> Members

    public bool Equals(IStorageItem first, IStorageItem second)
    {
      return first.Path.Equals(second.Path);
    }

    public int GetHashCode(IStorageItem obj)
    {
      return obj.Path.GetHashCode();
    }

    #endregion
  }
}
