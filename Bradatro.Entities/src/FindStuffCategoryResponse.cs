/*
 * Reply content that holds exactly one FindStuffCategory object.
 */
namespace Bradatro.Entities
{
    public class FindStuffCategoryResponse
    {
        public FindStuffCategory Category { get; set; }
    }
}
