/*
 * Turns a folder's place in the synchronization tree into an album path.
 */
namespace Bradatro.Business.Extensions.Synchronization
{
    using System.Collections.Generic;
    using System.Linq;
    using Bradatro.Business.Services;
    using velneNex.Umbrella.Extensions;
    using ApplicationFramework.Extensions;

    public static class FolderSynchronizationExtensions
    {
        /// <summary>
        /// An empty TargetAlbum returns the root unchanged. Otherwise the names along the Parent
        /// chain run top-down, with empty ones dropped and the first removed: root R, TargetAlbum
        /// /Trips and names Pics then 2020 give R/Trips/2020.
        /// </summary>
        public static string BuildRelativeAlbumPath(this FolderSynchronization f, string rootAlbumIdentifier = "")
        {
            if (f.TargetAlbum.IsNullOrEmpty())
                return rootAlbumIdentifier;

            string result = rootAlbumIdentifier + "/" + f.TargetAlbum.TrimStart('/');

            List<string> list = f.Traverse(i => i.Parent).Reverse().Select(i => i.Name).Where(i => !i.IsNullOrEmpty()).ToList();

            if (list.Any())
                list.RemoveAt(0);

            return result + (list.Count() > 0 ? "/" + string.Join("/", list) : string.Empty);
        }
    }
}
