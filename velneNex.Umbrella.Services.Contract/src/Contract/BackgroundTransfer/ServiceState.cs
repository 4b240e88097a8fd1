/*
 * Lists the run states of the transfer service.
 */
namespace velneNex.Umbrella.Services.Contract.BackgroundTransfer
{
  public enum ServiceState
  {
    Stopped = 0,
    Working = 1,
    Paused = 2
  }
}
