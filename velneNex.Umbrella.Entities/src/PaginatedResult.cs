/*
 * Carries a list of items together with a separate count.
 */
using System.Collections.Generic;

namespace velneNex.Umbrella.Entities
{
    public class PaginatedResult<T>
    {
        public IList<T> Items { get; set; }
        public int TotalCount { get; set; }
    }
}
