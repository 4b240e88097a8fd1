/*
 * A single Load entry point for code that populates data.
 */
namespace velneNex.Umbrella.Business
{
    public interface IDataLoader
    {
        void Load();
    }
}
