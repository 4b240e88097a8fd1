/*
 * Converts a login to and from its stored form, using SecurityHelper's binary serialization and
 * per-user data protection.
 */
using Bradatro.Entities;

namespace Bradatro.DAL.Entities
{
    public static class BradatroLoginExtensions
    {
        public static EncryptedBradatroLogin Encrypt( this BradatroLogin login )
        {
            return new EncryptedBradatroLogin { Data = SecurityHelper.Encrypt( login ) };
        }

        public static BradatroLogin Decrypt( this EncryptedBradatroLogin loginData )
        {
            return SecurityHelper.Decrypt<BradatroLogin>( loginData.Data );
        }
    }
}
