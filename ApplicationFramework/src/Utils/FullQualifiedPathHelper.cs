/*
 * Converts between drive-letter paths and volume-based fully qualified paths using native Windows
 * calls. GetFullyQualifiedPath replaces a local drive's root with its volume name, or a mapped
 * network drive's root with its UNC name, and keeps the resolved remainder.
 * GetNonFullyQualifiedPaths goes the other way: it splits off the volume name and puts each of the
 * volume's mount points in front of the remainder. Both return their input unchanged below Windows
 * version 5.1 and for paths not in the form they handle.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using ApplicationFramework.Contracts;
using Microsoft.Win32.SafeHandles;
using System.Security;
using velneNex.Umbrella;
using velneNex.Umbrella.Extensions;

namespace ApplicationFramework.Utils
{
  public static class FullQualifiedPathHelper
  {
    #region constants
    const int _maxVolumeNameLength = 100;
    const int _uncInfoLevel = 1;
    const int _uncMoreData = 234;
    const int _uncNoError = 0;
    const string _volumeNameStart = @"\\?\Volume{";
    const int _volumeNameLength = 49;
    const string _uncStart = @"\\";
    #endregion constants

    #region members

    #region Lazy
    private static bool _isInvalidOs;
    /// <summary>
    /// Computed once and then cached; e.g. version 5.0 counts as invalid, while 5.1 and 6.0 do not.
    /// </summary>
    private static bool IsInvalidOs => Lazy.Get(ref _isInvalidOs, () =>
    {
      var major = Environment.OSVersion.Version.Major;
      var minor = Environment.OSVersion.Version.Minor;

      return major < 5 || (major == 5 && minor < 1);
    });
    #endregion Lazy

    #endregion

    #region methods

    public static string GetFullyQualifiedPath(string path)
    {
      if (IsInvalidOs)
      {
        return path;
      }

      // A path already in volume form passes through unchanged, so calling this again on its own
      // result gives the same value.
      if (path.StartsWith(_volumeNameStart, StringComparison.OrdinalIgnoreCase))
      {
        return path;
      }

      var resolvedPath = Path.GetFullPath(path);

      // UNC paths are returned as given, not in their resolved form.
      if (path.StartsWith(_uncStart, StringComparison.OrdinalIgnoreCase))
      {
        return path;
      }

      var pathRoot = Path.GetPathRoot(path);
      if (pathRoot.HasValue())
      {
        var driveName = string.Empty;
        var driveInfo = new DriveInfo(pathRoot);
        // A mapped network drive maps to its UNC name and a drive with no root directory gets no
        // replacement. Every other drive type maps to its volume name.
        switch (driveInfo.DriveType)
        {
          case DriveType.Network:
            driveName = GetUnc(pathRoot);
            break;
          case DriveType.NoRootDirectory:
            break;
          default:
            driveName = GetVolumeForMountPoint(pathRoot);
            break;
        }

        // Any case that produced no name returns the original path, not resolvedPath.
        if (!driveName.HasValue())
        {
          return path;
        }

        // E.g. D:\Work\..\a.txt on a local disk resolves to D:\a.txt, has the D:\ root trimmed,
        // and gets the volume name in front.
        return driveName + resolvedPath.TrimStart(pathRoot, StringComparison.OrdinalIgnoreCase);
      }

      return path;
    }

    private static string GetVolumeForMountPoint(string drive)
    {
      var sb = new StringBuilder(_maxVolumeNameLength);

      if (!NativeMethods.GetVolumeNameForVolumeMountPoint(drive, sb, _maxVolumeNameLength))
      {
        // If the lookup fails, the drive stands in for its own name: D:\ or D:/ becomes D: plus
        // the separator, which is D:\ again.
        return drive.Trim('\\', '/') + Path.DirectorySeparatorChar;
      }
      else
      {
        return sb.ToString();
      }
    }

    private static string[] GetMountPointsForVolume(string volumeDeviceName)
    {
      uint charCount = 0;
      var mountPoints = string.Empty;

      // This first call only measures: with an empty buffer it reports the needed length in
      // charCount, and a count of zero returns an empty array.
      NativeMethods.GetVolumePathNamesForVolumeNameW(volumeDeviceName, mountPoints, (uint)mountPoints.Length, ref charCount);
      if (charCount == 0)
      {
        return new string[] { };
      }

      mountPoints = new string('\0', (int)charCount);
      if (!NativeMethods.GetVolumePathNamesForVolumeNameW(volumeDeviceName, mountPoints, charCount, ref charCount))
      {
        throw new System.ComponentModel.Win32Exception(Marshal.GetLastWin32Error(), "Failed to resolve full qualified file name");
      }

      // The native result holds several strings separated by NUL characters, so splitting on NUL
      // with empty entries removed gives one entry per mount point.
      return mountPoints.Split(new[] { '\0' }, StringSplitOptions.RemoveEmptyEntries);
    }

    private static string GetUnc(string drive)
    {
      var bufferAddress = IntPtr.Zero;

      try
      {
        var bufferSize = 0;
        // The size probe is expected to fail with the more-data code and report the needed size in
        // bufferSize; any other result is thrown as a Win32Exception.
        var error = NativeMethods.WNetGetUniversalName(drive, _uncInfoLevel, (IntPtr)IntPtr.Size, ref bufferSize);

        if (error != _uncMoreData)
        {
          throw new Win32Exception(error);
        }

        bufferAddress = Marshal.AllocCoTaskMem(bufferSize);
        error = NativeMethods.WNetGetUniversalName(drive, _uncInfoLevel, bufferAddress, ref bufferSize);
        if (error != _uncNoError)
        {
          throw new Win32Exception(error);
        }

        // The string is read from just past the pointer-sized field at the start of the buffer,
        // with its length taken from the remaining bytes, and is then cut at its first NUL.
        var universalNameInfo = Marshal.PtrToStringAuto(new IntPtr(bufferAddress.ToInt64() + IntPtr.Size), (bufferSize - IntPtr.Size) / Marshal.SystemDefaultCharSize);
        return universalNameInfo.Substring(0, universalNameInfo.IndexOf('\0'));
      }
      finally
      {
        // Runs on every exit, including the throws above; if the probe threw before allocation,
        // freeing IntPtr.Zero does nothing.
        Marshal.FreeCoTaskMem(bufferAddress);
      }
    }

    public static IEnumerable<string> GetNonFullyQualifiedPaths(string fullyQualifiedPath)
    {
      if (IsInvalidOs)
      {
        return new[] { fullyQualifiedPath, };
      }

      // A path without the volume prefix is already drive-letter based, so it is returned as its
      // only form.
      if (!fullyQualifiedPath.Contains(_volumeNameStart))
      {
        return new[] { fullyQualifiedPath, };
      }
      if (fullyQualifiedPath.Length < _volumeNameLength)
      {
        throw new ArgumentException("Path is not a correct full qualified path", nameof(fullyQualifiedPath));
      }

      // The first _volumeNameLength characters are the volume name given to the mount-point
      // lookup. The rest is appended to every mount point, so a volume mounted in two places
      // yields two paths.
      var volumeName = fullyQualifiedPath.Substring(0, _volumeNameLength);
      var filePath = fullyQualifiedPath.Substring(_volumeNameLength);

      var mountPoints = GetMountPointsForVolume(volumeName);
      // Evaluated lazily over the array already fetched; a volume with no mount points gives an
      // empty sequence.
      return mountPoints.Select(mountPoint => mountPoint + filePath);
    }
    #endregion methods
  }
}
