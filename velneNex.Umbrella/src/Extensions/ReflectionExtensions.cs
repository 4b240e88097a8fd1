using System;
using System.Reflection;

namespace velneNex.Umbrella.Extensions
{
    public static class ReflectionExtensions
    {
        /// <summary>
        /// Reads and writes the public instance properties and fields of the object by name.
        /// </summary>
        public static ObjectReflection Reflection(this object source)
        {
            return new ObjectReflection(source);
        }

        /// <summary>
        /// True when the type is T, derives from it or implements it.
        /// </summary>
        public static bool Is<T>(this Type type)
        {
            return typeof(T).IsAssignableFrom(type);
        }

        public static Version GetVersionNumber(this Assembly assembly)
        {
            return assembly.GetName().Version;
        }
    }

    public class ObjectReflection
    {
        private const BindingFlags MemberFlags = BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly;

        private readonly object _target;

        public ObjectReflection(object target)
        {
            _target = target;
        }

        public object Get(string name)
        {
            var member = FindMember(name);
            var property = member as PropertyInfo;
            return property != null ? property.GetValue(_target, null) : ((FieldInfo)member).GetValue(_target);
        }

        public T Get<T>(string name)
        {
            var value = Get(name);
            return value == null ? default(T) : (T)value;
        }

        public void Set(string name, object value)
        {
            var member = FindMember(name);
            var property = member as PropertyInfo;
            if (property != null)
                property.SetValue(_target, value, null);
            else
                ((FieldInfo)member).SetValue(_target, value);
        }

        /// <summary>
        /// The most derived property, else field, of that name; a member hidden with "new" is not
        /// returned.
        /// </summary>
        private MemberInfo FindMember(string name)
        {
            var targetType = _target.GetType();
            for (var type = targetType; type != null; type = type.BaseType)
            {
                var property = type.GetProperty(name, MemberFlags);
                if (property != null && property.GetIndexParameters().Length == 0)
                    return property;

                var field = type.GetField(name, MemberFlags);
                if (field != null)
                    return field;
            }
            throw new MissingMemberException(targetType.FullName, name);
        }
    }
}
