/*
 * Records one file's path, modification time and size, plus an optional target album.
 */
using System;
using Bradatro.Entities;

namespace Bradatro.DAL.Entities
{
    public class SynchronizedFile : Entity
    {
        public string FullPath { get; set; }

        public DateTime DateModified { get; set; }

        public long Size { get; set; }

        public string TargetAlbum { get; set; }
    }
}
