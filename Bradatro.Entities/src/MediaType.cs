/*
 * Kind of a media item, Image or Video, used by MediaAttributes.Type.
 */
namespace Bradatro.Entities
{
    public enum MediaType
    {
        Image,
        Video
    }
}
