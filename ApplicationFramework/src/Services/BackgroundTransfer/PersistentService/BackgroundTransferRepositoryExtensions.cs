using System;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;

using velneNex.Umbrella.Services.Diagnostics;

using ApplicationFramework.Contracts.BackgroundTransfer;
using ApplicationFramework.DAL;

namespace ApplicationFramework.Services.BackgroundTransfer.PersistentService
{
    /// <summary>
    /// Some extensions of the repository required by by PersistentBackgroundTransferService.
    /// See PersistentBackgroundTransferService class.
    /// </summary>
    internal static class BackgroundTransferRepositoryExtensions
    {
        /// <summary>
        /// Removes old backgroundtasks.
        /// </summary>
        /// <param name="repository">The repository.</param>
        /// <param name="retentionDelay">Time completed backgroundtasks are kept.</param>
        /// <param name="neededPlaces">The number of entries we want to remove.</param>
        /// <returns>The number of removed rows.</returns>
        public static int TryRemove(this IRepository<PersistentBackgroundTransferItem> repository, TimeSpan retentionDelay, int neededPlaces)
        {
            using (Performance.Measure("BackgroundTransferRepositoryExtensions.TryRemove"))
            {
                // Example: with a seven day retention at noon UTC on the 10th, only items last
                // updated at or before noon on the 3rd qualify.
                var maxDate = DateTime.UtcNow - retentionDelay;
                // The oldest items come first, so when more items qualify than neededPlaces, the
                // most recent ones are kept.
                var items = repository.Query()
                                      .Where(ItemTransferState.Completed)
                                      .Where(i => i.LastUpdateDate <= maxDate)
                                      .OrderBy(i => i.LastUpdateDate)
                                      .Take(neededPlaces)
                                      .ToList();

                // Deletes are only queued on the repository here; the returned count is rows
                // selected, not rows committed.
                items.ForEach(repository.Delete);
                return items.Count;
            }
        }

        /// <summary>
        /// Queries the specified state.
        /// </summary>
        /// <param name="query">The query.</param>
        /// <param name="state">The item transfert state.</param>
        /// <returns></returns>
        public static IQueryable<PersistentBackgroundTransferItem> Where(this IQueryable<PersistentBackgroundTransferItem> query, ItemTransferState state)
        {
            //Convert the ItemTransferState into int as it's the actual database column type.
            var stateValue = (int)state;
            // The enum is cast to a local int outside the lambda, so the store compares against
            // the int column.
            return query.Where(i => i.StateValue == stateValue);
        }

        /// <summary>
        /// Eagerly Fetches the IBackgroundTransferItem references
        /// </summary>
        /// <param name="query">The query.</param>
        /// <returns></returns>
        public static IQueryable<PersistentBackgroundTransferItem> IncludeReferences(this IQueryable<PersistentBackgroundTransferItem> query)
        {
            // ExtraDataValue must be loaded for in-memory reads of extra data, since it is not
            // fetched lazily here.
            return query.Include(i => i.UploadFile).Include(i => i.DownloadFile).Include(i => i.ExtraDataValue);
        }
    }
}
