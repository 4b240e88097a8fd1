/*
 * Gives a message view model the controller that closes it.
 */
namespace velneNex.Umbrella.Services.Messaging
{
  public interface IMessagingViewModel
  {
    IMessagingController Controller { get; set; }
  }
}
