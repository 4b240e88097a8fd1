/*
 * Shows a view model as a message asynchronously; OK and Ok are aliases of Complete.
 */
namespace velneNex.Umbrella.Services.Messaging
{
  public interface IAsyncMessagingService
  {
    IAsyncValue< MessagingResult > ShowAsync< TViewModel >( TViewModel viewModel )
      where TViewModel : IMessagingViewModel;
  }

  public enum MessagingResult
  {
    Complete,
    OK = Complete,
    Ok = Complete,
    Cancel
  }
}
