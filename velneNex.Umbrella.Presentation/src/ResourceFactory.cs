using System.Reflection;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Resources;

namespace velneNex.Umbrella.Presentation
{
    public static class ResourceFactory
    {
        /// <summary>
        /// Resolves a resource of the given assembly through a WPF relative pack URI.
        /// </summary>
        public static StreamResourceInfo GetResource(Assembly assembly, string relativePath)
        {
            string referencedAssembly = assembly.FullName;
            // The assembly's full name starts with its simple name followed by a comma. Example:
            // "Foo.Bar, Culture=neutral" becomes "Foo.Bar", which gives the URI
            // "Foo.Bar;component/Images/a.png" for the path "Images/a.png".
            referencedAssembly = referencedAssembly.Substring(0, referencedAssembly.IndexOf(','));

            var resourceUri = new System.Uri(referencedAssembly + ";component/" + relativePath, System.UriKind.Relative);

            return Application.GetResourceStream(resourceUri);
        }

        public static BitmapImage GetImage(string relativePath)
        {
            // GetCallingAssembly is the assembly that called this method, so the relative path is
            // resolved inside the caller's own resources.
            StreamResourceInfo info = GetResource(Assembly.GetCallingAssembly(), relativePath);

            return GetImage(info);
        }

        public static BitmapImage GetImage(this StreamResourceInfo info)
        {
            // A missing resource yields a null image instead of an exception.
            if (info == null)
                return null;

            var image = new BitmapImage();
            // StreamSource has to be set between BeginInit and EndInit for the image to be built
            // from that stream.
            image.BeginInit();
            image.StreamSource = info.Stream;
            image.EndInit();
            return image;
        }
    }
}
