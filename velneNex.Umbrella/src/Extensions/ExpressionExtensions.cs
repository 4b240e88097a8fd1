using System;
using System.Linq.Expressions;
using System.Reflection;

namespace velneNex.Umbrella.Extensions
{
    public static class ExpressionExtensions
    {
        /// <summary>
        /// The name of the member the expression reads, e.g. "Save" for () => Save.
        /// </summary>
        public static string GetMemberName<T>(this Expression<Func<T>> selector)
        {
            return GetMemberName((LambdaExpression)selector);
        }

        /// <summary>
        /// The member the expression reads, or null when its body is not a member access.
        /// </summary>
        public static MemberInfo FindMember<T>(this Expression<Func<T>> selector)
        {
            return FindMember((LambdaExpression)selector);
        }

        internal static string GetMemberName(LambdaExpression selector)
        {
            var member = FindMember(selector);
            if (member == null)
                throw new ArgumentException("The expression does not read a member: " + selector, "selector");
            return member.Name;
        }

        internal static MemberInfo FindMember(LambdaExpression selector)
        {
            var body = selector.Body;
            // A value-type member read as object arrives wrapped in a conversion.
            while (body.NodeType == ExpressionType.Convert || body.NodeType == ExpressionType.ConvertChecked)
                body = ((UnaryExpression)body).Operand;

            var memberExpression = body as MemberExpression;
            return memberExpression != null ? memberExpression.Member : null;
        }
    }
}
