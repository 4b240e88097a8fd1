/*
 * Reply content holding a single Media item.
 */
namespace Bradatro.Entities
{
    public class MediaResponse
    {
        public Media Media { get; set; }
    }
}
