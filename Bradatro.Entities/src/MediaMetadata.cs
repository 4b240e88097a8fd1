/*
 * Width and height of a media item, as integers.
 */
namespace Bradatro.Entities
{
    public class MediaMetadata
    {
        public int Width { get; set; }
        public int Height { get; set; }
    }
}
