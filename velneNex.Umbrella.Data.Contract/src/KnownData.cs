using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace velneNex.Umbrella.Data.Contract
{
    /// <summary>
    /// Represent a data that can be transfer to and from the server
    /// All known data should define a canonical name within their data contract namespace
    /// http://msdn.microsoft.com/en-us/library/system.runtime.serialization.datacontractattribute.namespace.aspx
    /// </summary>
    [DataContract]
    [KnownType("Get")]
    public class KnownData
    {
        /// <summary>
        /// Gets a list of all known type implementers
        /// This method allow us to gather the known types dynamically without having to bind manually
        /// <see cref="Get"/>
        /// </summary>
        public static IEnumerable<Type> Get()
        {
            // The DataContractSerializer calls this through KnownType("Get"). It must stay static,
            // parameterless and return IEnumerable<Type>. The result is every type the modules
            // registered, so a subclass is only found after its module has initialised.
            return KnownTypeRegistry.Get();
        }
    }
}
