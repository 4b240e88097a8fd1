/*
 * Counts, owner, thumbnail, title and paging of an album as the service sends them; Privacy stays
 * a raw string that Album.Privacy parses.
 */
namespace Bradatro.Entities
{
    public class AlbumAttributes
    {
        public string Name { get; set; }
        public int PhotoCount { get; set; }
        public int SubAlbumCount { get; set; }
        public string Username { get; set; }
        public int VideoCount { get; set; }
        public string Thumb { get; set; }
        public string Title { get; set; }
        public string Privacy { get; set; }
        public int PerPage { get; set; }
        public int Page { get; set; }
    }
}
