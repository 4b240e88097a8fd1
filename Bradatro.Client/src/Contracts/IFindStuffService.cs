/*
 * Contract for fetching find-stuff categories, either all of them or one by name.
 */
using velneNex.Umbrella;
using Bradatro.Entities;

namespace Bradatro.Client.Contracts
{
    public interface IFindStuffService
    {
        IAsyncValue<FindStuffCategory> GetFindStuffCategories();
        IAsyncValue<FindStuffCategory> GetFindStuffCategory(string categoryName);
    }
}
