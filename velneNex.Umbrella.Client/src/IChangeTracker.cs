/*
 * Edit-transaction tracker: objects are registered through Track, and IsDirty can be read or
 * reset.
 */
using System.ComponentModel;

namespace velneNex.Umbrella.Client
{
    public interface IChangeTracker : IEditableObject
    {
        void Track(object value);
        bool IsDirty
        {
            get;
            set;
        }
    } 
}
