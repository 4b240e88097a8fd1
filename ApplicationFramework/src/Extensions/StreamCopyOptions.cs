/*
 * Declares byte-sized flags for stream copies that combine bitwise; for example, DisposeSource |
 * ResetTargetPosition is 1 | 8 = 9.
 */
using System;

namespace ApplicationFramework.Extensions
{
    /// <summary>
    /// Options for stream copy operations
    /// </summary>
    [Flags]
    public enum StreamCopyOptions : byte
    {
        None = 0,
        DisposeSource = 1 << 0,
        DisposeTarget = 1 << 1,
        ResetSourcePosition = 1 << 2,
        ResetTargetPosition = 1 << 3,
        /// <summary>
        /// The Close names reuse the Dispose bits.
        /// </summary>
        CloseSource = DisposeSource,
        CloseDestination = DisposeTarget,
    }
}
