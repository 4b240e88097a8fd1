/*
 * Localize sets an exception's Module and Code from the member that a selector expression picks,
 * and returns the same exception so it can be thrown inline.
 */
using System;
using System.Linq.Expressions;
using System.Reflection;
using velneNex.Umbrella.Extensions;

namespace velneNex.Umbrella.Business.Exceptions
{
    public static class BusinessExceptionExtensions
    {
        public static TException Localize<TException>( this TException exception, Expression<Func<string>> selector ) where TException : BusinessException
        {
            var member = selector.FindMember<string>();
            // When FindMember yields nothing, Module and Code keep their previous values.
            if (member != null)
            {
                exception.Module = member.DeclaringType.FullName;
                exception.Code = member.Name;
            }
            return exception;
        }
    }
   
}
