using ApplicationFramework.Storage;

namespace Bradatro.Business.Services
{
    public class ItemSynchronization
    {
        public IStorageItem Source { get; set; }
    }

    public class ItemSynchronization<TItem> : ItemSynchronization where TItem : IStorageItem
    {
        public ItemSynchronization(TItem source)
        {
            Source = source;
            base.Source = source;
        }

        /// <summary>
        /// This hides the base Source. The constructor assigns both, so code that reads
        /// the typed property and code that reads the base property get the same value.
        /// </summary>
        public new TItem Source { get; private set; }
    }

    public class FileSynchronization : ItemSynchronization<IStorageFile>
    {
        public FileSynchronization(FolderSynchronization parent, IStorageFile sourceItem)
            : base(sourceItem)
        {
            Parent = parent;
            // The name is copied once from the source file. Later renames change only this copy.
            FileName = sourceItem.Name;
        }

        public FileSynchronization SetParent(FolderSynchronization parent)
        {
            // This makes a shallow copy, so the new entry shares the source file and its metadata
            // values with the original.
            var @new = MemberwiseClone() as FileSynchronization;
            @new.Parent = parent;
            return @new;
        }

        public FolderSynchronization Parent { get; private set; }

        public string Description { get; set; }
        public string FileName { get; set; }
        public int? Size { get; set; }
        public double? Latitude { get; set; }
        public double? Longitude { get; set; }
        public double? Compass { get; set; }
        public System.DateTime CaptureTime { get; set; }
    }
}
