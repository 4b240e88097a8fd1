/*
 * Plain settable values describing which page to fetch and how to order it.
 */
using System.Linq.Expressions;

namespace velneNex.Umbrella.Entities
{
    public class PaginationOptions
    {
        public int Page { get; set; }
        public int PageSize { get; set; }
        public string OrderBy { get; set; }
        public bool IsDescending { get; set; }
    }
}
