/*
 * Declares a registry of resource types and images, looked up by module and code or path, or by
 * Type, with images returned as BitmapImage.
 */
using System;
using System.Windows.Media.Imaging;

namespace velneNex.Umbrella.Presentation.Resources
{
    public interface IResourceRegistry
    {
        void Register(Type resourcesType);

        void RegisterImage(Type type, String module, String moduleRelativePath);

        String Find(String module, String code);

        BitmapImage FindImage(Type type);

        BitmapImage FindImage(String module, String moduleRelativePath);
    }
}
