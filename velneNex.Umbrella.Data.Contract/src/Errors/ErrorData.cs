/*
 * Error record made of module, operation and code strings plus key/value parameters, and a
 * KnownData subtype so modules register it.
 */
using System.Runtime.Serialization;

namespace velneNex.Umbrella.Data.Contract.Errors
{
    [DataContract]
    public class ErrorData : KnownData
    {
        [DataMember]
        public string Module { get; set; }
        
        [DataMember]
        public string Operation { get; set; }
        
        [DataMember]
        public string Code { get; set; }
        
        [DataMember]
        public ErrorParameterData[] Parameters { get; set; }
    }
}
