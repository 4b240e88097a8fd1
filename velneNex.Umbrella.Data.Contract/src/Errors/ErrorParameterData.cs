/*
 * One named string argument of an error, sent as a Key and Value pair.
 */
using System.Runtime.Serialization;

namespace velneNex.Umbrella.Data.Contract.Errors
{
    [DataContract]
    public class ErrorParameterData
    {
        [DataMember]
        public string Key { get; set; }
        
        [DataMember]
        public string Value { get; set; }
    }
}
