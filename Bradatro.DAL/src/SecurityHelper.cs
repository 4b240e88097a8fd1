/*
 * Serializes an object to bytes with the Umbrella binary serialization, then protects them with
 * Windows DPAPI under CurrentUser scope and Constants.AdditionalEntropy. Decrypt reverses both
 * steps. Only the same Windows user with the same entropy can read the data back.
 */
using System.IO;
using System.Security.Cryptography;
using velneNex.Umbrella.Extensions;

namespace Bradatro.DAL
{
    public static class SecurityHelper
    {
        public static byte[] Encrypt( object obj )
        {
            if ( obj == null )
            {
                throw new System.InvalidOperationException( "Cannot encrypt null value" );
            }

            byte[] data;

            using ( var stream = new MemoryStream() )
            {
                SerializationExtensions.Serialization( obj ).Binary( stream );
                stream.Position = 0;
                data = stream.ToArray();
            }

            return ProtectedData.Protect( data, Constants.AdditionalEntropy, DataProtectionScope.CurrentUser );
        }

        public static T Decrypt<T>( byte[] encryptedData )
        {
            // Throws CryptographicException when the bytes were protected for another user or with
            // different entropy.
            byte[] data = ProtectedData.Unprotect( encryptedData, Constants.AdditionalEntropy, DataProtectionScope.CurrentUser );
            return SerializationExtensions.Serialization<T>( default( T ) ).Binary( data );
        }
    }
}
