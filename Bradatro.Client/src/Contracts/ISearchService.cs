/*
 * Contract for searching images by name, starting at page 1 with 20 items per page by default.
 */
#region Using Directives

using velneNex.Umbrella;
using Bradatro.Entities;

#endregion

namespace Bradatro.Client.Contracts
{
    public interface ISearchService
    {
        IAsyncValue<UserMedia> SearchImages(string name, int page=1, int itemsPerPage=20);
    }
}
