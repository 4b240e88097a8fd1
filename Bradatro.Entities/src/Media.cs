/*
 * A media item with its attributes, several address variants, a thumbnail, a description and a
 * title; MediaAttributes.Type tells an image from a video.
 */
namespace Bradatro.Entities
{
    public class Media
    {
        public MediaAttributes Attributes { get; set; }
        public string BrowseUrl { get; set; }
        public string Url { get; set; }
        public string MobileUrl { get; set; }
        public string SourceUrl { get; set; }
        public string AlbumUrl { get; set; }
        public string Thumb { get; set; }
        public string Description { get; set; }
        public string Title { get; set; }
    }
}
