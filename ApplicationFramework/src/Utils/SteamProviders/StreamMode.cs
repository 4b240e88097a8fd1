/*
 * Kinds of access a caller asks of a stream provider.
 */
namespace ApplicationFramework.Utils.SteamProviders
{
    public enum StreamMode
    {
        /// <summary>
        /// Zero, so a default StreamMode value means both read and write.
        /// </summary>
        ReadWrite = 0,
        Read = 1,
        Write = 2
    }
}
