/*
 * Collects BusinessExceptions reported during rule execution so they can be read back later.
 */
using System.Collections.Generic;
using velneNex.Umbrella.Business.Exceptions;

namespace velneNex.Umbrella.Business
{
    public interface IBusinessErrorTracker
    {
        void AddError( BusinessException error );
        IEnumerable<BusinessException> GetErrors();
    }
}
