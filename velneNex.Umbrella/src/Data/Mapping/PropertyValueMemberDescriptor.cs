/*
 * Wraps a PropertyInfo so the converters can read and write it through IValueMemberDescriptor.
 * Type is the declared property type.
 */
using System;
using System.Reflection;

namespace velneNex.Umbrella.Data.Mapping
{
    public class PropertyValueMemberDescriptor : IValueMemberDescriptor
    {
        private readonly PropertyInfo property;

        public PropertyValueMemberDescriptor(PropertyInfo property)
        {
            this.property = property;
        }

        public MemberInfo MemberInfo
        {
            get { return property; }
        }

        public Type Type
        {
            get { return property.PropertyType; }
        }

        public object GetValue(object instance)
        {
            // Passes no index arguments, so this only fits non-indexed properties.
            return property.GetValue(instance, null);
        }

        public void SetValue(object instance, object value)
        {
            property.SetValue(instance, value, null);
        }
    }
}
