/*
 * Row holding a serialized, protected login in Data.
 */
using Bradatro.Entities;

namespace Bradatro.DAL.Entities
{
    public class EncryptedBradatroLogin : Entity
    {
        public byte[] Data { get; set; }
    }
}
