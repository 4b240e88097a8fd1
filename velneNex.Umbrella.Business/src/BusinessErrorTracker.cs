/*
 * Keeps reported business errors in an in-memory list in arrival order, duplicates included.
 * GetErrors returns that same list, so errors added later show up in a sequence already obtained.
 */
using System.Collections.Generic;
using velneNex.Umbrella.Business.Exceptions;

namespace velneNex.Umbrella.Business
{
    public class BusinessErrorTracker : IBusinessErrorTracker
    {
        private readonly List<BusinessException> errors = new List<BusinessException>();

        public void AddError( BusinessException error )
        {
            errors.Add( error );
        }

        public IEnumerable<BusinessException> GetErrors()
        {
            return errors;
        }
    }
}
