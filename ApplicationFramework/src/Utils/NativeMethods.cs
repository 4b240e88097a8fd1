/*
 * Declares three platform calls, two into kernel32 and one into mpr.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace ApplicationFramework.Utils
{
    /// <summary>
    /// Windows volume and network drive calls used to resolve fully qualified paths.
    /// </summary>
    internal static class NativeMethods
    {
        /// <summary>
        /// Writes the volume name for a mount point, such as a drive root, into volumeName;
        /// bufferLength gives its capacity in characters, and the mount point must end with a
        /// backslash.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool GetVolumeNameForVolumeMountPoint(string volumeMountPoint, StringBuilder volumeName, uint bufferLength);

        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool GetVolumePathNamesForVolumeNameW(string volumeName, string volumePathNames, uint bufferLength, ref uint returnLength);

        /// <summary>
        /// Maps a path on a mapped drive to its network form; infoLevel picks the structure written
        /// to buffer, and bufferSize reports the size needed.
        /// </summary>
        [DllImport("mpr.dll", CharSet = CharSet.Auto)]
        internal static extern int WNetGetUniversalName(string localPath, int infoLevel, IntPtr buffer, ref int bufferSize);
    }
}
