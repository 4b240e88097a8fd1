/*
 * Stores streams in isolated storage as pairs of files: a data file named by a GUID, and a
 * metadata file named by that GUID plus ".info2" holding a version, the key, the creation ticks
 * and the time-to-live ticks. Each key maps to a folder under the cache root, named by the key's
 * string hash code in 8 hex digits. Each folder's parsed metadata list is held in memory until
 * writing a new key or deleting an entry drops it. A reader/writer lock lets lookups share access,
 * while writes, clears and single-entry deletions are exclusive. Scavenging works on the cleanup
 * scheduler and deletes entries whose creation time plus time-to-live lies before the scheduler's
 * clock.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reflection;
using System.Threading;
using velneNex.Umbrella.Collections;
using velneNex.Umbrella.Extensions;
using velneNex.Umbrella.Logging;
using velneNex.Umbrella.Services.Contract.Persistence;
using velneNex.Umbrella.Services.Diagnostics;

namespace velneNex.Umbrella.Web.Cache
{
    public class HashedIsoStoreCache
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// Guards the files and the in-memory lists together, so a lookup never sees a folder while
        /// it is half written.
        /// </summary>
        private ReaderWriterLockSlim _syncLock = new ReaderWriterLockSlim();
        /// <summary>
        /// Holds each folder's parsed metadata array. A missing entry means the next lookup
        /// rebuilds it from disk.
        /// </summary>
        private SynchronizedDictionary<string, CacheFile[]> _fileLists = new SynchronizedDictionary<string, CacheFile[]>();
        /// <summary>
        /// Acts as a set of folders known to exist; only key presence matters and every value is
        /// null.
        /// </summary>
        private SynchronizedDictionary<string, object> _directoryExists = new SynchronizedDictionary<string, object>();
        private const string CacheDirectoryName = "«c";
        private const string CacheDirectoryPrefix = CacheDirectoryName + "\\";
        /// <summary>
        /// Number of attempts for each file open. An IsolatedStorageException waits 50 ms before
        /// the next try.
        /// </summary>
        private const int CacheFileAccessTries = 3;
        private const string MetadataExtension = ".info2";
        private IIsolatedStorageService _isoStore;
        private readonly IScheduler _cleanupScheduler;

        public HashedIsoStoreCache(IIsolatedStorageService isoStorage, IScheduler cleanupScheduler, bool scavengingEnabled = true)
        {
            _cleanupScheduler = cleanupScheduler;
            _isoStore = isoStorage;

            if (scavengingEnabled)
            {
                // start the scavenge task
                _cleanupScheduler.Schedule(TimeSpan.FromSeconds(20), () =>
                {
                    this.ScavengeEntries()
                        .Subscribe(
                            _ => { this.Log().Info("Scavenging done."); },
                            e => { this.Log().Error("Scavenging failed", e); });
                });
            }
        }

        /// <summary>
        /// Builds 256 deferred clears, one per folder prefix from "00*" to "FF*" (index 171 formats
        /// as "AB*", matching folder "AB12CD34"). Their order is shuffled by sorting on new GUIDs,
        /// Concat runs them one after another, and the result yields Unit once all have finished.
        /// </summary>
        public IAsyncValue<Unit> ScavengeEntries()
        {
            EnsureFolder(CacheDirectoryName);

            var cacheClears = Enumerable.Range(0, 256)
                .OrderBy(_ => Guid.NewGuid())
                .Select(index => ClearItems("{0:X2}*".InvariantCultureFormat(index)))
                .Concat()
                .ToArray();

            return cacheClears.SelectValueUnit();
        }

        /// <summary>
        /// Deletes every entry, expired or not, and every hashed folder, under the write lock.
        /// </summary>
        public void ClearCache()
        {
            try
            {
                // The write lock keeps lookups and writes out while folders are removed.
                _syncLock.EnterWriteLock();
                EnsureFolder(CacheDirectoryName);
                foreach (var directory in _isoStore.GetDirectoryNames(Path.Combine(CacheDirectoryPrefix, "*")))
                {
                    var path = Path.Combine(CacheDirectoryPrefix, directory);
                    // Each folder is emptied of its files first, and then the folder itself is
                    // removed.
                    foreach (var file in _isoStore.GetFileNames(path + @"\*"))
                    {
                        _isoStore.DeleteFile(Path.Combine(path, file));
                    }
                    _isoStore.DeleteDirectory(path);
                }
                // Both in-memory maps are reset, so later lookups rescan from disk and later
                // writes recreate their folders.
                _fileLists.Clear();
                _directoryExists.Clear();
            }
            finally
            {
                _syncLock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Looks up the key's metadata under the read lock and copies the whole data file into
        /// memory, so no file handle outlives the lock. Returns null on a miss. Expiry is not
        /// checked here: an entry past its time-to-live is still returned until a scavenge deletes
        /// it.
        /// </summary>
        public CacheItem<Stream> GetStream(string key)
        {
            using (Performance.Measure("Hashed_isoStoreCache.GetStream"))
            {
                try
                {
                    using (Performance.Measure("Hashed_isoStoreCache.GetStream.AcquireLock"))
                    {
                        _syncLock.EnterReadLock();
                    }

                    var directory = DirectoryHash(key);

                    var cacheEntry = GetCacheEntry(key, directory);
                    if (cacheEntry != null)
                    {
                        if (cacheEntry != null)
                        {
                            // The data file lives in the same hashed folder as its metadata and is
                            // named by the bare GUID, with no extension.
                            var stream = _isoStore.OpenFile(directory + "\\" + cacheEntry.UniqueId.ToString(), FileMode.Open, FileAccess.Read, FileShare.Read);
                            using (stream)
                            {
                                var memoryData = new byte[stream.Length];
                                stream.Read(memoryData, 0, (int)stream.Length);
                                return new CacheItem<Stream>(cacheEntry.CreationTime, new MemoryStream(memoryData));
                            }
                        }
                    }
                    return null;
                }
                catch (Exception ex)
                {
                    // Errors are logged and rethrown; the finally block releases the read lock
                    // either way.
                    _log.DebugFormat(ex);
                    throw;
                }
                finally
                {
                    _syncLock.ExitReadLock();
                }
            }
        }

        /// <summary>
        /// The first delegate loads any cached array for the folder into cacheFiles and reports
        /// whether one existed. The second builds the array from the folder's ".info2" files and
        /// stores it under the folder name.
        /// </summary>
        private CacheFile GetCacheEntry(string key, string directory)
        {
            CacheFile[] cacheFiles = null;

            _fileLists.Lock.Write(d => (cacheFiles = d.GetValueOrDefault(directory)) != null,
                d =>
                {
                    EnsureFolder(directory);
                    var files = _isoStore.GetFileNames(directory + @"\*");
                    cacheFiles = files.Where(fileName => fileName.EndsWith(MetadataExtension, StringComparison.OrdinalIgnoreCase))
                        .Select(fileName => new CacheFile(_isoStore, directory + @"\" + fileName))
                        .Where(cf => cf.UniqueId != Guid.Empty)
                        .ToArray();
                    d[directory] = cacheFiles;
                });

            // Keys whose hash codes are equal share a folder, so the exact key is matched with
            // ordinary string equality.
            return cacheFiles.FirstOrDefault(file => file.CacheKey == key);
        }

        public class CacheFile
        {
            private IIsolatedStorageService _isoStore;

            public CacheFile(IIsolatedStorageService isoStore)
            {
                if (isoStore == null) throw new ArgumentNullException("isoStore");
                _isoStore = isoStore;
            }

            /// <summary>
            /// Reads the layout Save writes: a short version number (skipped), the key, the
            /// creation ticks as UTC, then the time-to-live ticks. A zero-length file or any error
            /// other than IsolatedStorageException stops at once, and only IsolatedStorageException
            /// is retried. If every attempt fails, the properties keep their default values.
            /// </summary>
            public CacheFile(IIsolatedStorageService isoStore, string infoFileName)
                : this(isoStore)
            {
                for (var i = 0; i < CacheFileAccessTries; i++)
                {
                    try
                    {
                        using (var stream = _isoStore.OpenFile(infoFileName, FileMode.Open, FileAccess.Read, FileShare.Read))
                        {
                            if (stream.Length == 0)
                            {
                                _log.DebugFormat("WARNING: File " + infoFileName + " length is zero.");
                                break;
                            }

                            using (var reader = new BinaryReader(stream))
                            {
                                reader.ReadInt16();
                                CacheKey = reader.ReadString();
                                CreationTime = new DateTime(reader.ReadInt64(), DateTimeKind.Utc);
                                TimeToLive = new TimeSpan(reader.ReadInt64());

                                // The file name without its extension is split at '_', and the
                                // part before the first underscore is parsed as the GUID.
                                UniqueId = new Guid(Path.GetFileNameWithoutExtension(infoFileName).Split('_')[0]);
                                break;
                            }
                        }
                    }
                    catch (IsolatedStorageException ex)
                    {
                        _log.DebugFormat(ex);
                        Thread.Sleep(50);
                    }
                    catch (Exception ex)
                    {
                        _log.DebugFormat(ex);
                        break;
                    }
                }
            }

            /// <summary>
            /// CacheKey must be set before calling, because it chooses the target folder.
            /// FileMode.Create overwrites any earlier metadata for the same GUID. After three
            /// failed attempts the method returns without having written anything.
            /// </summary>
            public void Save()
            {
                var metaFile = UniqueId.ToString() + MetadataExtension;
                for (var i = 0; i < CacheFileAccessTries; i++)
                {
                    try
                    {
                        using (var stream = _isoStore.OpenFile(Path.Combine(DirectoryHash(CacheKey), metaFile), FileMode.Create, FileAccess.Write, FileShare.None))
                        using (var writer = new BinaryWriter(stream, System.Text.Encoding.UTF8))
                        {
                            // Format version 1; the reading constructor skips this value.
                            writer.Write((short)1);
                            writer.Write(CacheKey);
                            writer.Write(CreationTime.Ticks);
                            writer.Write(TimeToLive.Ticks);
                        }
                        break;
                    }
                    catch (IsolatedStorageException ex)
                    {
                        _log.DebugFormat(ex);
                        Thread.Sleep(50);
                    }
                }
            }

            public Guid UniqueId { get; set; }
            public string CacheKey { get; set; }
            /// <summary>
            /// The reading constructor assigns a UTC DateTime here, which converts implicitly to an
            /// offset of zero.
            /// </summary>
            public DateTimeOffset CreationTime { get; set; }
            public TimeSpan TimeToLive { get; set; }
        }

        /// <summary>
        /// Runs under the write lock. A new key gets a fresh GUID, a creation time from the
        /// scheduler clock and the given time-to-live. An existing key keeps its GUID, so both of
        /// its files are overwritten in place with a new time and time-to-live. The metadata is
        /// saved before the data is copied.
        /// </summary>
        public void WriteStream(string key, Stream stream, TimeSpan timeToLive)
        {
            using (Performance.Measure("Hashed_isoStoreCache.WriteStream"))
            {
                try
                {
                    using (Performance.Measure("Hashed_isoStoreCache.WriteStream.AcquireLock"))
                    {
                        _syncLock.EnterWriteLock();
                    }

                    var directory = DirectoryHash(key);
                    var cacheFile = GetCacheEntry(key, directory);
                    if (cacheFile == null)
                    {
                        cacheFile = new CacheFile(_isoStore)
                        {
                            UniqueId = Guid.NewGuid(),
                            CacheKey = key,
                            CreationTime = _cleanupScheduler.Now.ToUniversalTime(),
                            TimeToLive = timeToLive
                        };
                        // The new entry is missing from the folder's cached array, so the array is
                        // dropped and the next lookup rescans the folder.
                        _fileLists.Remove(directory);
                    }
                    else
                    {
                        cacheFile.CreationTime = DateTime.UtcNow;
                        cacheFile.TimeToLive = timeToLive;

                    }

                    string path = Path.Combine(directory, cacheFile.UniqueId.ToString());
                    EnsureFolder(directory);
                    cacheFile.Save();

                    // The data copy is retried only on IsolatedStorageException, up to three times
                    // with a 50 ms wait between tries.
                    for (var tries = 0; tries < CacheFileAccessTries; tries++)
                        try
                        {
                            using (var dest = _isoStore.OpenFile(path, FileMode.Create, FileAccess.Write, FileShare.None))
                            {
                                stream.CopyTo(dest);
                                break;
                            }
                        }
                        catch (IsolatedStorageException ex)
                        {
                            _log.DebugFormat(ex);
                            Thread.Sleep(50);
                        }
                }
                catch (Exception ex)
                {
                    _log.DebugFormat(ex);
                    throw;
                }
                finally
                {
                    _syncLock.ExitWriteLock();
                }
            }
        }
        /// <summary>
        /// Lists, on the cleanup scheduler, the root folders matching the prefix, then the metadata
        /// paths inside them, and hands those paths to RemoveFiles.
        /// </summary>
        private IAsyncValue<Unit> ClearItems(string prefix)
        {
            return AsyncValue.DeferredStart(
                    () => Performance.Measure(
                        "ClearItems.GetDirectoryNames",
                        () => _isoStore.GetDirectoryNames(Path.Combine(CacheDirectoryPrefix, prefix))),
                    _cleanupScheduler)
                .SelectValue<string[], string[]>(GetFilesForFolders)
                .SelectValue<string[], Unit>(RemoveFiles);
        }

        private IAsyncValue<Unit> RemoveFiles(string[] files)
        {
            // Each deletion is deferred and run in turn through Concat, so the write lock is taken
            // once per entry rather than for the whole pass, and lookups can run in between.
            return files
                .Select(f => AsyncValue.DeferredStart(
                    () => { Performance.Measure("HashedIsoStore.DeleteCacheEntry", () => DeleteCacheEntry(f)); },
                    _cleanupScheduler))
                .Concat()
                .ToArray()
                .SelectValueUnit();
        }

        private IAsyncValue<string[]> GetFilesForFolders(string[] directories)
        {
            // Returns full paths of the form root\folder\name.info2, flattened across all of the
            // matched folders.
            return directories
                .Select(directory => AsyncValue.DeferredStart(
                    () => Performance.Measure(
                        "HashedIsoStore.GetFilesForFolders",
                        () => _isoStore.GetFileNames(Path.Combine(CacheDirectoryPrefix, directory) + @"\*" + MetadataExtension)
                            .Select(name => Path.Combine(Path.Combine(CacheDirectoryPrefix, directory), name))
                            .ToArray()),
                    _cleanupScheduler))
                .Concat()
                .SelectMany(files => files)
                .ToArray()
                .AsAsyncValue();
        }

        /// <summary>
        /// Rereads the metadata under the write lock and deletes the entry only if it has expired
        /// by the scheduler clock. For example, an entry created at 10:00 UTC with a 30-minute
        /// time-to-live is removed at 10:31 and kept at 10:29. Failures are logged and swallowed,
        /// so the rest of the scavenge continues.
        /// </summary>
        private void DeleteCacheEntry(string file)
        {
            try
            {
                try
                {
                    _syncLock.EnterWriteLock();
                    var cacheFile = new CacheFile(_isoStore, file);
                    if (cacheFile.CreationTime + cacheFile.TimeToLive < _cleanupScheduler.Now.ToUniversalTime())
                    {
                        if (this.Log().IsDebugEnabled)
                        {
                            this.Log().DebugFormat("Deleting [{0}] from the cache", file);
                        }
                        _isoStore.DeleteFile(file);
                        // The data file sits beside its metadata and is named by the bare GUID.
                        _isoStore.DeleteFile(Path.Combine(Path.GetDirectoryName(file), cacheFile.UniqueId.ToString()));
                        // Dropping the folder's list stops lookups from returning the entry that
                        // was just removed.
                        _fileLists.Remove(DirectoryHash(cacheFile.CacheKey));
                    }
                }
                catch (Exception e)
                {
                    this.Log().Error("Failed to delete [{0}] from the cache.".InvariantCultureFormat(file), e);
                }
            }
            finally
            {
                _syncLock.ExitWriteLock();
            }
        }

        /// <summary>
        /// Produces the cache root plus 8 hex digits; for example, hash 0x1A2B3C4D gives folder
        /// 1A2B3C4D. The first two digits are the prefix that scavenging matches.
        /// </summary>
        private static string DirectoryHash(string uniqueName)
        {
            return Path.Combine(CacheDirectoryPrefix, GetHashCode(uniqueName));
        }

        /// <summary>
        /// Each folder is marked once in _directoryExists, so storage is asked about it only once
        /// until ClearCache resets the marks. When the folder is missing, the loop visits the full
        /// path and then each parent, creating any level not yet marked, and stops when
        /// GetDirectoryName returns an empty string.
        /// </summary>
        private void EnsureFolder(string folderName)
        {
            _directoryExists.Lock.Write(c => c.ContainsKey(folderName), c =>
            {
                if (!_isoStore.DirectoryExists(folderName))
                {
                    for (var dir = folderName;
                         dir != "";
                         dir = Path.GetDirectoryName(dir))
                    {
                        if (!c.ContainsKey(dir))
                        {
                            _isoStore.CreateDirectory(dir);
                        }
                    }
                }
                c[folderName] = null;
            });
        }

        private static string GetHashCode(string key)
        {
            // Formatting an int as "X8" uses its two's-complement bits, so a negative hash such as
            // -1 becomes "FFFFFFFF", and the result is always 8 digits.
            return key.GetHashCode().ToString("X8", CultureInfo.InvariantCulture);
        }
    }
}
