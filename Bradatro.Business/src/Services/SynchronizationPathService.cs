/*
 * Keeps the list of folders to synchronize in the database and publishes the current list through
 * a replay subject that holds only the latest array. The constructor loads the stored folders on
 * the thread pool and pushes them, so late subscribers still receive them.
 * SetSynchronizedFoldersAsync compares the new list with the stored one, rejects duplicate or
 * nested paths, writes additions, deletions and updates in one read-write unit of work, and then
 * publishes the new list.
 */
using System;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Subjects;
using velneNex.Umbrella;
using velneNex.Umbrella.Concurrency;
using velneNex.Umbrella.Extensions;
using velneNex.Umbrella.Logging;
using Bradatro.Business.Contracts;
using Bradatro.Business.Exceptions;
using Bradatro.DAL;
using Bradatro.DAL.Entities;
using ApplicationFramework.DAL;

namespace Bradatro.Business.Services
{
    public class SynchronizationPathService : ISynchronizationPathService, IDisposable
    {
        private static readonly ILog _log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        private readonly IUnitOfWorkFactory _unitOfWorkFactory;

        /// <summary>
        /// Buffer size 1: a subscriber gets only the most recent array, and notifications are
        /// delivered on the thread pool.
        /// </summary>
        private readonly ReplaySubject<IFolderDescriptor[]> _folderList;
        private readonly CompositeDisposable _subscriptions = new CompositeDisposable();

        public SynchronizationPathService(ISchedulers schedulers,IUnitOfWorkFactory unitOfWorkFactory)
        {
	        _unitOfWorkFactory = unitOfWorkFactory;
            _folderList = new ReplaySubject<IFolderDescriptor[]>(1, schedulers.ThreadPool);

            RetrieveCurrentSynchronizedFolders(schedulers);
        }



        private void RetrieveCurrentSynchronizedFolders(ISchedulers schedulers)
        {
	        // A failed load is only logged, so nothing is published and SynchronizedFolders emits
	        // nothing until a later successful set.
	        AsyncValue.DeferredStart(() =>
	        {
		        var targetFolders = GetStoredFolderDescriptors();
		        _folderList.OnNext(targetFolders);
		        return Unit.Default;
	        }, schedulers.ThreadPool)
		        .Subscribe((_) => { }, (e) => _log.Error(e))
		        .DisposeWith(_subscriptions);
        }

        private IFolderDescriptor[] GetStoredFolderDescriptors()
        {
	        using (var uow = _unitOfWorkFactory.Create(WorkMode.ReadOnly))
	        {
		        var repository = uow.ServiceLocator.GetInstance<IRepository<SynchronizedPath>>();
		        // AsEnumerable moves the descriptor construction into memory instead of into the
		        // query.
		        return repository.Query()
			        .AsEnumerable()
			        .Select(synchedPath => new FolderDescriptor(synchedPath.Path, synchedPath.IsWatched, synchedPath.TargetAlbum))
			        .ToArray();
	        }
        }

        #region ISynchronizationPathService Members
        public IObservable<IFolderDescriptor[]> SynchronizedFolders { get { return _folderList; } }

        public IAsyncValue<Unit> SetSynchronizedFoldersAsync(IFolderDescriptor[] updatedFolderDescriptors, ISchedulers schedulers)
        {
	        return AsyncValue.DeferredStart(() =>
				{
				    SetSynchronizedFolders(updatedFolderDescriptors);
					return Unit.Default;
				}, schedulers.ThreadPool);
        }
        void SetSynchronizedFolders(IFolderDescriptor[] updatedFolderDescriptors)
        {
            // The stored list is an array, but the three sets are deferred and are only enumerated
            // inside the write unit of work below, after the monitoring check.
            var comparer = new FolderDescriptorPathComparer();
            var oldFolders = GetStoredFolderDescriptors();
            var unchangedFolders = updatedFolderDescriptors.Intersect(oldFolders, comparer);
            var removedFolders = oldFolders.Except(updatedFolderDescriptors, comparer);
            var insertedFolders = updatedFolderDescriptors.Except(oldFolders, comparer);

            // The check runs before any write, so a rejected list leaves the database unchanged
            // and publishes nothing; the exception reaches the caller through the async value.
            if (CheckIfAlreadyMonitored(updatedFolderDescriptors))
                throw new DualMonitoringException();
            using (var uow = _unitOfWorkFactory.Create(WorkMode.ReadWrite))
            {
                var repo = uow.ServiceLocator.GetInstance<IRepository<SynchronizedPath>>();
                foreach (var folder in insertedFolders)
                {
                    repo.Add(new SynchronizedPath
                                 {
                                     Path = folder.Path,
	                                 IsWatched = folder.IsWatched,
	                                 TargetAlbum = folder.TargetAlbum

                                 });
                }
                foreach (var descriptor in removedFolders)
                {
                    // Single throws if no row, or more than one row, has this path.
                    var targetPath = repo.Query().Single(sp => sp.Path.Equals(descriptor.Path));
                    repo.Delete(targetPath);
                }
                //all remaining unchanged folders
                foreach (var folder in unchangedFolders)
                {
                    var syncPath = repo.Query().Single(sp => sp.Path.Equals(folder.Path));
					syncPath.Path = folder.Path;
					syncPath.IsWatched = folder.IsWatched;
					syncPath.TargetAlbum = folder.TargetAlbum;
					
                }
                // Commits all three kinds of change together; an exception before this point
                // publishes nothing.
                uow.Complete();
            }
            // Subscribers are notified only after the commit, with the caller's array as given.
            _folderList.OnNext(updatedFolderDescriptors);
        }

        /// <summary>
        /// True means the list is invalid: a non-empty path appears twice, or one folder lies
        /// inside another.
        /// </summary>
        Boolean CheckIfAlreadyMonitored(IFolderDescriptor[] folders)
        {
            //Check for duplicates
            if (!folders.Where(f => f.Path.HasValue()).Select(f => f.Path).AreDistinct())
                return true;

            // Appending the separator stops false matches. "C:\Photos\" is a prefix of
            // "C:\Photos\2020\", so that pair is nested and gives true. "C:\Photo\" is not a
            // prefix of "C:\Photos\", so that pair passes. Case is ignored. A folder with no
            // overlap yields true, and any false makes the whole list invalid.
            return folders.Select(folder =>
                 folders
                    .Where(f => f.Path.HasValue())
                    .Where(f => f.Path != folder.Path)
                    .None(f =>
                         (folder.Path + Path.DirectorySeparatorChar).StartsWith(f.Path + Path.DirectorySeparatorChar,
                                                                                 StringComparison.OrdinalIgnoreCase)
                         || (f.Path + Path.DirectorySeparatorChar).StartsWith(folder.Path +
                                                                              Path.DirectorySeparatorChar,
                                                                              StringComparison.OrdinalIgnoreCase)))
                .Any(isOrphan => !isOrphan);
        }

        #endregion

        public void Dispose()
        {
            // The startup load subscription is disposed before the subject it publishes to.
            _subscriptions.Dispose();
            _folderList.Dispose();
        }

        public Boolean HasSynchronizedFolders()
        {
            // Reads the database directly rather than the cached list, so the answer does not
            // depend on the startup load having finished.
            var descriptors = GetStoredFolderDescriptors();
            return descriptors.Count() > 0;
        }
    }
}
