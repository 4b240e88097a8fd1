/*
 * Serializable user with only a name; it is a KnownData subtype.
 */
using System.Runtime.Serialization;

namespace velneNex.Umbrella.Data.Contract.Security
{
    [DataContract]
    public class UserData : KnownData
    {
        [DataMember]
        public string Name { get; set; }
    }
}
