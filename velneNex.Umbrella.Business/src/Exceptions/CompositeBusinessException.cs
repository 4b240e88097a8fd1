/*
 * Groups several BusinessExceptions into one exception. It derives from Exception, not
 * BusinessException, so a catch for BusinessException, as in ExecuteRules, does not catch it.
 */
using System;
using System.Collections.Generic;

namespace velneNex.Umbrella.Business.Exceptions
{
    public class CompositeBusinessException : Exception
    {
        public CompositeBusinessException()
        {
            Items = new List<BusinessException>();
        }
        
        public IList<BusinessException> Items
        {
            get; set;
        }
    }
   
}
