/*
 * Reply content holding a single album.
 */
namespace Bradatro.Entities
{
    public class AlbumResponse
    {
        public Album Album { get; set; }
    }
}
