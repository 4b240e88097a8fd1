/*
 * Collects the data contract types the serializer must know, and derives the XML namespaces they
 * use. Modules call Register at startup; the KnownType hook on KnownData then calls the static
 * Get, which asks the service locator for the registered IKnownTypeRegistry and returns its Types.
 * Namespaces is computed on first read and cached, so types registered after that read do not
 * change it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using CommonServiceLocator;
using velneNex.Umbrella.Extensions;

namespace velneNex.Umbrella.Data.Contract
{
    public class KnownTypeRegistry : IKnownTypeRegistry
    {
        private readonly List<Type> types = new List<Type>();
        
        private List<string> namespaces;

        public static IEnumerable<Type> Get()
        {
            return Get(null);
        }

        /// <summary>
        /// The provider argument is not used, so every caller gets the same registered types.
        /// </summary>
        public static IEnumerable<Type> Get(ICustomAttributeProvider attributeProvider)
        {
            // The registry is resolved on each call, so the result comes from whichever instance
            // the container returns.
            return ServiceLocator.Current.GetInstance<IKnownTypeRegistry>().Types;
        }

        public IEnumerable<string> Namespaces
        {
            get
            {
                // Once built, the list is returned as is, so later Register calls are not
                // reflected.
                if (this.namespaces != null)
                {
                    return this.namespaces;
                }
                
                this.namespaces = new List<string>();
                
                // Assembly-level ContractNamespace values come first, then per-type DataContract
                // namespaces, each kept in first-seen order.
                var assemblies = this.types.Select(x => x.Assembly).Distinct();
                
                foreach (var assembly in assemblies)
                {
                    var customAttribute = Attribute.GetCustomAttribute(
                        assembly,
                        typeof (ContractNamespaceAttribute));
                    
                    if (customAttribute != null)
                    {
                        var contractNamespaceAttribute = (ContractNamespaceAttribute) customAttribute;
                        
                        // Attributes without a namespace are skipped, and the Contains check drops
                        // duplicates.
                        if (contractNamespaceAttribute.ContractNamespace != null &&
                            !this.namespaces.Contains(contractNamespaceAttribute.ContractNamespace))
                        {
                            this.namespaces.Add(contractNamespaceAttribute.ContractNamespace);
                        }
                    }
                }
                
                foreach (var type in this.types)
                {
                    var customAttribute = Attribute.GetCustomAttribute(
                        type,
                        typeof (DataContractAttribute));
                    
                    if (customAttribute != null)
                    {
                        var dataContractAttribute = (DataContractAttribute) customAttribute;
                        
                        if (dataContractAttribute.Namespace != null &&
                            !this.namespaces.Contains(dataContractAttribute.Namespace))
                        {
                            this.namespaces.Add(dataContractAttribute.Namespace);
                        }
                    }
                }
                
                return this.namespaces;
            }
        }

        public IEnumerable<Type> Types
        {
            get
            {
                return this.types;
            }
        }

        public void Register(Type type)
        {
            this.types.AddDistinct(type);
        }
    }
}
