using System;
using System.Reflection;

namespace velneNex.Umbrella.Data.Mapping
{
    /// <summary>
    /// A member holding a value, read and written on any instance of its type.
    /// </summary>
    public interface IValueMemberDescriptor
    {
        MemberInfo MemberInfo { get; }

        Type Type { get; }

        object GetValue(object instance);

        void SetValue(object instance, object value);
    }
}
