/*
 * Reply content holding a single SearchResult.
 */
namespace Bradatro.Entities
{
    public class SearchResultResponse
    {
        public SearchResult SearchResult { get; set; }
    }
}
