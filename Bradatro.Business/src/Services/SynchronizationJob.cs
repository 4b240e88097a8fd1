/*
 * Holds the items to synchronize, optional errors and an upload mode; SetChildren swaps in a new
 * item set and returns this same instance so calls can be chained.
 */
using System.Collections.Generic;
using Bradatro.Business.Services.Errors;

namespace Bradatro.Business.Services
{
    public class SynchronizationJob
    {
        /// <summary>
        /// Errors stays null, not empty, when no errors are passed.
        /// </summary>
        public SynchronizationJob(IEnumerable<ItemSynchronization> synchronizableItems, IEnumerable <SynchronizationError> errors = null)
        {
           
            SynchronizableItems = synchronizableItems;
            Errors = errors;
        }

        public Constants.UploadMode JobUploadMode { get; set; } 
        public IEnumerable<ItemSynchronization> SynchronizableItems { get; private set; }

        public IEnumerable<SynchronizationError> Errors { get; private set; }

        public SynchronizationJob SetChildren(IEnumerable<ItemSynchronization> children)
        {
            // The previous sequence is replaced, not merged.
            SynchronizableItems = children;
            return this;
        }
    }
}
