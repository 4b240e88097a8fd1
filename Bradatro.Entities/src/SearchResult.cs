/*
 * A search result: paging attributes plus the matching media list.
 */
namespace Bradatro.Entities
{
    public class SearchResult
    {
        public UserMediaAttributes Attributes { get; set; }
        public MediaList PrimaryMedias { get; set; }
    }
}
