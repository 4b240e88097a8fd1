/*
 * Page request whose number and size are both nullable, so either can be left unset.
 */
using System.Runtime.Serialization;

namespace velneNex.Umbrella.Data.Contract
{
    [DataContract]
    public class PaginatedRequestData : KnownData
    {
        [DataMember]
        public int? Page { get; set; }

        [DataMember]
        public int? PageSize { get; set; }
    }
}
