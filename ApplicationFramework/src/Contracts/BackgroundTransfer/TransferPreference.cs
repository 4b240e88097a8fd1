/*
 * Defines transfer preferences; None, with value zero, is the only member.
 */
namespace ApplicationFramework.Contracts.BackgroundTransfer
{
    public enum TransferPreference
    {
        None,
    }
}
