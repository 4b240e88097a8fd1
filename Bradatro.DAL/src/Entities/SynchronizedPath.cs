/*
 * A stored folder path, whether it is watched, and its target album.
 */
using Bradatro.Entities;

namespace Bradatro.DAL.Entities
{
    public class SynchronizedPath : Entity
    {
        public string Path { get; set; }

        public bool IsWatched { get; set; }

        public string TargetAlbum { get; set; }
    }
}
