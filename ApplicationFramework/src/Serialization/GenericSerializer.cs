/*
 * An ISerializer that dispatches reading to the deserializer factory registered for the requested
 * type. Factories are stored untyped and cast back on use. Each Deserialize call asks the factory
 * for a new deserializer. Serialize always throws.
 */
using System;
using System.Collections.Generic;
using System.IO;
using velneNex.Umbrella.Patterns.Serialization;

namespace ApplicationFramework.Serialization
{
    /// <summary>
    /// Deserializes each registered type with the deserializer registered for it. It only reads:
    /// no serializer is registered with it.
    /// </summary>
    public class GenericSerializer : ISerializer
    {
        /// <summary>
        /// Keyed by the exact type, so a factory registered for a derived type is not found by
        /// Deserialize of its base type.
        /// </summary>
        private readonly IDictionary<Type, Func<object>> _deserializerFactories = new Dictionary<Type, Func<object>>();

        public void Register<T>(Func<IDeserializer<T>> factory)
        {
            // A later registration for the same type replaces the earlier one.
            lock (_deserializerFactories)
                _deserializerFactories[typeof(T)] = factory;
        }

        public T Deserialize<T>(Stream stream)
        {
            Func<object> factory;
            lock (_deserializerFactories)
                if (!_deserializerFactories.TryGetValue(typeof(T), out factory))
                    throw new NotSupportedException("No deserializer registered for " + typeof(T).FullName);

            // The factory and the deserializer run outside the lock, so slow deserialization does
            // not block registration or other reads.
            return ((IDeserializer<T>)factory()).Deserialize(stream);
        }

        public Stream Serialize(object value)
        {
            throw new NotSupportedException("GenericSerializer only deserializes.");
        }
    }
}
