/*
 * One page of items, with a Count field that is set separately from the array.
 */
using System.Runtime.Serialization;

namespace velneNex.Umbrella.Data.Contract
{
    [DataContract]
    public class PaginatedResponseData<TData> : KnownData
    {
        [DataMember]
        public TData[] Items { get; set; }

        [DataMember]
        public int Count { get; set; }
    }
}
