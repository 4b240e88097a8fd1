/*
 * Records which files have been synchronized to which target album and checks a file's current
 * size and UTC modification time against that record, allowing one second of clock difference.
 * Every query and write runs through the unit-of-work factory on the injected scheduler and comes
 * back as an async value. SetSynchronized inserts or refreshes the record that IsSynchronized and
 * GetNotSynchronized later compare against.
 */
using System;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Linq;
using System.Linq.Expressions;
using System.Reactive.Linq;
using ApplicationFramework.DAL;
using ApplicationFramework.Extensions;
using ApplicationFramework.Storage;
using velneNex.Umbrella;
using velneNex.Umbrella.Extensions;
using Bradatro.Business.Contracts.Synchronization;
using Bradatro.DAL.Entities;

namespace Bradatro.Business.Services.Synchronization
{
	public class SynchronizationStore : ISynchronizationStore
	{
		private readonly IUnitOfWorkFactory _unitOfWorkFactory;
		private readonly IScheduler _scheduler;

		/// <summary>
		/// One second in ticks (10,000,000); a file whose time is 0.4 s away from the stored time
		/// still counts as unchanged.
		/// </summary>
		private static readonly long _timeEpsilon = TimeSpan.FromSeconds(1).Ticks;

		public SynchronizationStore(IUnitOfWorkFactory unitOfWorkFactory, IScheduler dbAccess)
		{
			_unitOfWorkFactory = unitOfWorkFactory;
			_scheduler = dbAccess;
		}

		public IAsyncValue<Boolean> IsSynchronized(IStorageFile item, String targetAlbum)
		{
			return _unitOfWorkFactory.ExecuteQuery<SynchronizedFile, SynchronizedFile>(q => q.FirstOrDefault(f => f.FullPath == item.Path && f.TargetAlbum == targetAlbum), _scheduler)
				.Select(dbItem =>
				{
					// A missing record means the file was never synchronized to this album, so the
					// result is false; otherwise the times must lie within the tolerance and the
					// sizes must be equal.
					return dbItem != null
						&& Math.Abs(item.DateModified.UtcDateTime.Ticks - dbItem.DateModified.Ticks) < _timeEpsilon
						&& item.Size == dbItem.Size;
				})
				.AsAsyncValue();
		}

		/// <summary>
		/// Each item is looked up by path alone, without the album, and the first matching record
		/// is used; items with no record, a time more than one second off, or a different size are
		/// returned.
		/// </summary>
		public IAsyncValue<SynchronizationWatcherItem[]> GetNotSynchronized(SynchronizationWatcherItem[] items)
		{
			//DateModified in DB stored in UTC
			return _unitOfWorkFactory.ExecuteQuery<SynchronizedFile, System.Tuple<SynchronizationWatcherItem, SynchronizedFile>[]>(q =>
				items
				.Select(i => new System.Tuple<SynchronizationWatcherItem, SynchronizedFile>(i, q.FirstOrDefault(f => f.FullPath == i.Item.Path)))
				.ToArray(),
				_scheduler)
				.Select(tuples =>
					tuples
					.Where(t =>
						{
							return t.Item2 == null
								|| Math.Abs(t.Item1.Item.DateModified.UtcDateTime.Ticks - t.Item2.DateModified.Ticks) > _timeEpsilon
								|| t.Item1.Item.Size != t.Item2.Size;
						})
					.Select(t => t.Item1)
					.ToArray())
				.Performance("SynchronizationStore.GetNotSynchronized");
		}

		/// <summary>
		/// Insert-or-update for the path and album pair; the stored time is the UTC form of the
		/// file's modification time, so comparisons above use UTC ticks on both sides.
		/// </summary>
		public IAsyncValue<Unit> SetSynchronized(IStorageFile item, String targetAlbum)
		{
			return _unitOfWorkFactory.Execute<SynchronizedFile>(r =>
				{
					var dbItem = r.Query().FirstOrDefault(f => f.FullPath == item.Path && f.TargetAlbum == targetAlbum);
					if (dbItem == null)
					{
						dbItem = new SynchronizedFile
						{
							FullPath = item.Path,
							Size = item.Size,
							DateModified = item.DateModified.UtcDateTime,
							TargetAlbum = targetAlbum
						};
						r.Add(dbItem);
					}
					else
					{
						// The existing entity is changed in place; no explicit save call is made
						// here.
						dbItem.Size = item.Size;
						dbItem.DateModified = item.DateModified.UtcDateTime;
					}
				},_scheduler);
		}
	}
}
