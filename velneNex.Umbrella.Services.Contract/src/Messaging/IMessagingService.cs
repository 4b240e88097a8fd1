/*
 * Shows message boxes, either with a caption and buttons or as text alone.
 */
#region

using System.Windows;

#endregion

namespace velneNex.Umbrella.Services.Messaging
{
  public interface IMessagingService
  {
    MessageBoxResult Show( string text, string caption, MessageBoxButton buttons = MessageBoxButton.OK );

    void Show( string text );
  }
}
