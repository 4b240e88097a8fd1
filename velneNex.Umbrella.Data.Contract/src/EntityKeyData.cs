/*
 * Entity key whose equality compares Id and the Version bytes by content, with a hash that agrees
 * with it; Type plays no part in either.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;

namespace velneNex.Umbrella.Data.Contract
{
    /// <summary>
    /// Represents an entity key based.
    /// An entity key defines identity and timestamp based concurrency
    /// </summary>
    [DataContract]
    public class EntityKeyData
    {
        [DataMember]
        public Guid Id { get; set; }
        
        [DataMember]
        public byte[] Version { get; set; }
        
        [DataMember]
        public string Type { get; set; }
        
        public override int GetHashCode()
        {
            var idHash = Id.GetHashCode();
            // A null version hashes as 0, so a key without a version hashes to its Id hash alone.
            var versionHash = Version == null ? 0 : GetVersionHash(Version);
            
            return idHash ^ versionHash;
        }
        
        private static int GetVersionHash(byte[] version)
        {
            unchecked
            {
                // Seed 17 and factor 31 fold the bytes in order, so {1,2} gives (17*31+1)*31+2 =
                // 16370 while {2,1} gives 16400.
                var hash = 17;
                foreach (var b in version)
                {
                    hash = hash * 31 + b;
                }
                return hash;
            }
        }
        
        public override bool Equals(object obj)
        {
            var other = obj as EntityKeyData;
            
            if (other == null)
            {
                return false;
            }
            
            // Two null versions match, but a null version never matches a non-null one.
            return Equals(Id, other.Id)
                && (Version == null
                    ? other.Version == null
                    : other.Version != null && Version.SequenceEqual(other.Version));
        }
    }
}
