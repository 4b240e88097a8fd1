/*
 * A WPF control whose whole look comes from the style keyed to its own type.
 */
using System.Windows.Controls;
using ApplicationFramework.Utils;

namespace ApplicationFramework.Services.Messaging.StoragePopup
{
  public class StoragePopupControl : Control
  {
    public StoragePopupControl()
    {
      DefaultStyleKey = typeof(StoragePopupControl);
    }
  }
}
