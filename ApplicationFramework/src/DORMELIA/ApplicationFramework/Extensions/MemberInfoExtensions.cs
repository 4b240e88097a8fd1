using System.Reflection;

namespace DORMELIA.ApplicationFramework.Extensions
{
    public static class MemberInfoExtensions
    {
        /// <summary>
        /// The member as the more specific kind, e.g. a PropertyInfo; null when it is another kind.
        /// </summary>
        public static T As<T>(this MemberInfo member) where T : MemberInfo
        {
            return member as T;
        }
    }
}
