/*
 * Shared names for the data folder and the named container registrations.
 */
namespace Bradatro.DAL
{
    public static class Constants
    {
        public const string ApplicationName = "Bradatro";
        public const string AuthenticationDatabase = "authentication";

        /// <summary>
        /// Passed as entropy to ProtectedData by SecurityHelper. Changing these bytes makes
        /// previously stored data impossible to unprotect.
        /// </summary>
        internal static readonly byte[] AdditionalEntropy = new byte[]
        {
            0, 0, 0, 0, 0, 0
        };
    }
}
