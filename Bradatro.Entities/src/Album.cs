/*
 * An album with its attributes, sub-albums, media and a parent link; Identifier and Privacy are
 * derived from the attributes.
 */
using System;

namespace Bradatro.Entities
{
    public class Album
    {
        public AlbumAttributes Attributes { get; set; }
        public Album[] SubAlbums { get; set; }
        public Media[] Medias { get; set; }
        public Album ParentAlbum { get; set; }

        /// <summary>
        /// Path of the album from the user's root, e.g. "john/PC/Holidays".
        /// </summary>
        public string Identifier
        {
            // Recurses up through the parents, so root "john" with child "PC" gives "john/PC";
            // Attributes must be non-null at every level.
            get { return ParentAlbum == null ? Attributes.Name : ParentAlbum.Identifier + "/" + Attributes.Name; }
        }

        public PrivacySetting Privacy
        {
            get
            {
                PrivacySetting privacy;
                // Case-insensitive parse, so "private" gives Private; null or unknown names give
                // Default.
                return Enum.TryParse(Attributes.Privacy, true, out privacy) ? privacy : PrivacySetting.Default;
            }
        }
    }
}
