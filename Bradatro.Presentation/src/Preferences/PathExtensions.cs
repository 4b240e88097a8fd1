using System;
using System.IO;

namespace Bradatro.Presentation.Preferences
{
    public static class PathExtensions
    {
        /// <summary>
        /// True when the path is the user's Pictures folder. Windows paths ignore case, and a
        /// trailing separator does not make a different folder.
        /// </summary>
        public static bool IsMyPicsFolder(this string path)
        {
            var myPictures = Environment.GetFolderPath(Environment.SpecialFolder.MyPictures);

            return myPictures.Length != 0 && String.Equals(TrimSeparators(path), TrimSeparators(myPictures), StringComparison.OrdinalIgnoreCase);
        }

        private static string TrimSeparators(string path)
        {
            return path.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
        }
    }
}
