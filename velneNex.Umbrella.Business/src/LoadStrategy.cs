/*
 * How entities are to be loaded; the id-based Read extensions default to Eager.
 */
namespace velneNex.Umbrella.Business
{
    public enum LoadStrategy
    {
       Eager,
       Lazy,
       EnsureFull,
       EnsureStub,
       DatabaseOnly
    }
}
