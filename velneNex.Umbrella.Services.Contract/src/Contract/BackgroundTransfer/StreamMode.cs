/*
 * Lists the ways a content stream may be opened.
 */
namespace velneNex.Umbrella.Services.Contract.BackgroundTransfer
{
  public enum StreamMode
  {
    ReadWrite = 0,
    Read = 1,
    Write = 2
  }
}
