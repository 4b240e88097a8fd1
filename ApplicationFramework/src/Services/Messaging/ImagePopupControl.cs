using System.Windows.Controls;

namespace ApplicationFramework.Services.Messaging
{
    public class ImagePopupControl : Control
    {
        public ImagePopupControl()
        {
            // The image comes from the theme style keyed on this type.
            DefaultStyleKey = typeof(ImagePopupControl);
        }
    }
}
