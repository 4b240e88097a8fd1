using System.Runtime.Serialization;

namespace velneNex.Umbrella.Data.Contract.Errors
{
    /// <summary>
    /// Error data that also carries an entity key and a Path string.
    /// </summary>
    [DataContract]
    public class EntityErrorData : ErrorData
    {
        [DataMember]
        public EntityKeyData Key { get; set; }
        
        [DataMember]
        public string Path { get; set; }
    }
}
