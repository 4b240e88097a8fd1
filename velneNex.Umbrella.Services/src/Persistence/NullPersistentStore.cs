/*
 * Persistent store provider that accepts registrations and ignores them, so nothing is ever
 * persisted.
 */
using velneNex.Umbrella.Patterns;
using velneNex.Umbrella.Services.Contract.Persistence;

namespace velneNex.Umbrella.Services.Persistence
{
    public class NullPersistentStore : IPersistentStoreProvider
    {
        public void Register( IPersistableState persistableState )
        {
        }
    }
}
