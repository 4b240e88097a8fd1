/*
 * Lets a message view model end its display as complete or cancelled.
 */
namespace velneNex.Umbrella.Services.Messaging
{
  public interface IMessagingController
  {
    void Complete();

    void Cancel();
  }
}
