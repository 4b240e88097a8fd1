/*
 * An array of Media items, used as SearchResult.PrimaryMedias.
 */
namespace Bradatro.Entities
{
    public class MediaList
    {
        public Media[] Medias { get; set; }
    }
}
