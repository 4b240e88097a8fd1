using System;

namespace ApplicationFramework.Services.BackgroundTransfer.PersistentService
{
    /// <summary>
    /// One stored key/value pair of an item's extra data; the item owns its rows.
    /// </summary>
    public class PersistentBackgroundTransferExtraData
    {
        public PersistentBackgroundTransferExtraData()
        {
            Id = Guid.NewGuid();
        }

        public Guid Id { get; set; }

        public string Key { get; set; }

        public string Value { get; set; }
    }
}
