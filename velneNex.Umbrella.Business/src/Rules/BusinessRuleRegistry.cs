/*
 * Holds rule types, not instances, in two lists kept in registration order, duplicates included.
 * Business<T> resolves each type whenever its rules are enumerated.
 */
using System;
using System.Collections.Generic;

namespace velneNex.Umbrella.Business.Rules
{
    public class BusinessRuleRegistry : IBusinessRuleRegistry
    {
        public BusinessRuleRegistry()
        {
            Before = new List<Type>();
            After = new List<Type>();
        }
        public void RegisterBefore<T>() where T : IBusinessRule
        {
            Before.Add( typeof(T) );
        }

        public void RegisterAfter<T>() where T : IBusinessRule
        {
            After.Add( typeof(T) );
        }

        public ICollection<Type> Before { get; private set; }
        public ICollection<Type> After { get; private set;}
    }
}
