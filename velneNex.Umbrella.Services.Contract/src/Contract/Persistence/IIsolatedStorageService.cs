/*
 * Defines file and directory operations on isolated storage behind an interface. It covers the
 * space figures, creating, copying, moving and deleting, existence checks, name listings with
 * optional search patterns, timestamps, and opening streams. Callers dispose the streams returned
 * by CreateFile and OpenFile.
 */
#region

using System;
using System.IO;

#endregion

namespace velneNex.Umbrella.Services.Contract.Persistence
{
  public interface IIsolatedStorageService
  {
    #region Public Properties

    long AvailableFreeSpace { get; }

    long Quota { get; }

    #endregion

    #region Public Methods

    void CopyFile( string sourceFileName, string destinationFileName );
    /// <summary>
    /// The overload with a flag controls whether an existing destination file is overwritten.
    /// </summary>
    void CopyFile( string sourceFileName, string destinationFileName, bool overwrite );
    void CreateDirectory( string dir );

    Stream CreateFile( string path );

    void DeleteDirectory( string dir );
    void DeleteFile( string file );

    bool DirectoryExists( string path );

    bool FileExists( string path );

    DateTimeOffset GetCreationTime( string path );

    string[] GetDirectoryNames();

    string[] GetDirectoryNames( string searchPattern );

    string[] GetFileNames();

    string[] GetFileNames( string searchPattern );

    DateTimeOffset GetLastAccessTime( string path );

    DateTimeOffset GetLastWriteTime( string path );

    /// <summary>
    /// The result reports whether the quota was raised.
    /// </summary>
    bool IncreaseQuotaTo( long newQuotaSize );

    void MoveDirectory( string sourceDirectoryName, string destinationDirectoryName );
    void MoveFile( string sourceFileName, string destinationFileName );

    Stream OpenFile( string path, FileMode mode );
    Stream OpenFile( string path, FileMode mode, FileAccess access );
    /// <summary>
    /// The overloads add the file access and then the sharing mode to the open mode.
    /// </summary>
    Stream OpenFile( string path, FileMode mode, FileAccess access, FileShare share );

    #endregion
  }
}
