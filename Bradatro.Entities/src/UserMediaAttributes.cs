/*
 * Paging of a result: current page, totals and page size.
 */
namespace Bradatro.Entities
{
    public class UserMediaAttributes
    {
        public int Page { get; set; }
        public int TotalPages { get; set; }
        public int TotalResults { get; set; }
        public int PerPage { get; set; }
    }
}
