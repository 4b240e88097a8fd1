/*
 * Contract for registering rule types that run before or after persistence; the types are exposed
 * as mutable collections.
 */
using System;
using System.Collections.Generic;

namespace velneNex.Umbrella.Business.Rules
{
    public interface IBusinessRuleRegistry
    {
        void RegisterBefore<T>() where T : IBusinessRule;
        void RegisterAfter<T>() where T : IBusinessRule;
        ICollection<Type> Before { get; }
        ICollection<Type> After { get; }
    }
}
