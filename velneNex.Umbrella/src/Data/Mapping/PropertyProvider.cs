/*
 * Gives the converters each kind of data property separately, so that each kind is mapped in its
 * own pass. Every call reflects the object's runtime type and wraps each property in a descriptor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using velneNex.Umbrella.Data.Contract;

namespace velneNex.Umbrella.Data.Mapping
{
    /// <summary>
    /// Sorts the readable and writable public properties of a data object: components are
    /// ComponentData members, references are EntityData members, collections are arrays of either,
    /// and everything else is a scalar.
    /// </summary>
    public static class PropertyProvider
    {
        public static IEnumerable<IValueMemberDescriptor> GetScalarProperties<T>(T value)
        {
            // An array whose elements are not data, such as int[], stays a scalar, because only
            // arrays of data count as collections.
            return GetProperties(value).Where(x => !IsData(x.Type) && !IsDataCollection(x.Type));
        }

        public static IEnumerable<IValueMemberDescriptor> GetComponentProperties<T>(T value)
        {
            // EntityData types are held back here so that only GetReferenceProperties returns them
            // and the converter maps them once.
            return GetProperties(value).Where(x => IsData(x.Type) && !IsReference(x.Type));
        }

        public static IEnumerable<IValueMemberDescriptor> GetReferenceProperties<T>(T value)
        {
            return GetProperties(value).Where(x => IsReference(x.Type));
        }

        public static IEnumerable<IValueMemberDescriptor> GetCollectionProperties<T>(T value)
        {
            return GetProperties(value).Where(x => IsDataCollection(x.Type));
        }

        /// <summary>
        /// Properties that are read-only, write-only or indexed are dropped, since the converters
        /// both read and set every property. The query is deferred.
        /// </summary>
        private static IEnumerable<IValueMemberDescriptor> GetProperties(object value)
        {
            return value.GetType()
                .GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(x => x.CanRead && x.CanWrite && x.GetIndexParameters().Length == 0)
                .Select(x => (IValueMemberDescriptor)new PropertyValueMemberDescriptor(x));
        }

        private static bool IsData(Type type)
        {
            return typeof(ComponentData).IsAssignableFrom(type);
        }

        private static bool IsReference(Type type)
        {
            // Walks up the base types because a data class may derive from a closed EntityData<T>
            // rather than being one itself.
            for (; type != null; type = type.BaseType)
            {
                if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(EntityData<>))
                {
                    return true;
                }
            }

            return false;
        }

        private static bool IsDataCollection(Type type)
        {
            return type.IsArray && IsData(type.GetElementType());
        }
    }
}
