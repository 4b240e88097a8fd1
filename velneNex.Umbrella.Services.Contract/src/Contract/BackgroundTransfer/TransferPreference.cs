/*
 * Lists transfer preferences; only None is defined.
 */
namespace velneNex.Umbrella.Services.Contract.BackgroundTransfer
{
  public enum TransferPreference
  {
    None = 0
  }
}
