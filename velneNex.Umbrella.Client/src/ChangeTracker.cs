using System.Collections.Specialized;
using System.ComponentModel;

namespace velneNex.Umbrella.Client
{
    /// <summary>
    /// Becomes dirty when a tracked object raises a property or collection change. An edit begun
    /// with BeginEdit and cancelled with CancelEdit restores the dirty state it started from.
    /// </summary>
    public class ChangeTracker : IChangeTracker
    {
        private bool? isDirtyBeforeEdit;

        public bool IsDirty { get; set; }

        public void Track(object value)
        {
            var notifyPropertyChanged = value as INotifyPropertyChanged;
            if (notifyPropertyChanged != null)
            {
                notifyPropertyChanged.PropertyChanged += (s, e) => IsDirty = true;
            }

            var notifyCollectionChanged = value as INotifyCollectionChanged;
            if (notifyCollectionChanged != null)
            {
                notifyCollectionChanged.CollectionChanged += (s, e) => IsDirty = true;
            }
        }

        public void BeginEdit()
        {
            isDirtyBeforeEdit = IsDirty;
        }

        public void EndEdit()
        {
            isDirtyBeforeEdit = null;
        }

        public void CancelEdit()
        {
            if (isDirtyBeforeEdit.HasValue)
            {
                IsDirty = isDirtyBeforeEdit.Value;
                isDirtyBeforeEdit = null;
            }
        }
    }
}
