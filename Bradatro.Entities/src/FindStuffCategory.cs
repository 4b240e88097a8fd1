/*
 * A category with name, description, links, a search term and alternates; SubCategories nests the
 * same type, forming a tree.
 */
namespace Bradatro.Entities
{
    public class FindStuffCategory
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public string ThumbUrl { get; set; }
        public string Url { get; set; }
        public FindStuffCategory[] SubCategories { get; set; }
        public string SearchTerm { get; set; }
        public Alternate[] Alternates { get; set; }
    }
}
