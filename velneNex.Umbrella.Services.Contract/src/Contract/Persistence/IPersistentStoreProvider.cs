/*
 * Takes in objects whose state is to be persisted.
 */
namespace velneNex.Umbrella.Services.Contract.Persistence
{
  public interface IPersistentStoreProvider
  {
    void Register( Patterns.IPersistableState persistableState );
  }
}
