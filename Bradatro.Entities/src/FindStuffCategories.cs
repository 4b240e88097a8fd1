/*
 * An array of FindStuffCategory entries as sent in one reply.
 */
namespace Bradatro.Entities
{
    public class FindStuffCategories
    {
        public FindStuffCategory[] Categories { get; set; }
    }
}
