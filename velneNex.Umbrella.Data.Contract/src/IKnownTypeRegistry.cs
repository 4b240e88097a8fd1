using System;
using System.Collections.Generic;

namespace velneNex.Umbrella.Data.Contract
{
    /// <summary>
    /// Handle the known types registration
    /// </summary>
    public interface IKnownTypeRegistry
    {
        /// <summary>
        /// Distinct contract namespaces gathered from the registered types and their assemblies.
        /// </summary>
        IEnumerable<string> Namespaces { get; }

        IEnumerable<Type> Types { get; }

        void Register(Type type);
    }
}
