/*
 * Validates the updated entity through its own Validator when it is Validatable, and turns any
 * errors into one ValidationException that carries all the results.
 */
using System.Linq;
using velneNex.Umbrella.Business.Exceptions;
using velneNex.Umbrella.Entities;
using velneNex.Umbrella.Extensions;
using velneNex.Umbrella.Validation;

namespace velneNex.Umbrella.Business.Rules
{
    public class ValidationRule : Injectable, IBusinessRule
    {
        #region IBusinessRule Members

        public void Execute( Entity updated, Entity existing )
        {
            // note that we don't validate the 'existing' independently here, if you need to do so create a separate rule for it
            var validatable = updated as Validatable;
            // Entities that are not Validatable pass without any checks.
            if( validatable != null )
            {
                var errors = validatable.Validator.Validate();

                if( errors.Any() )
                {
                    // The message gives the error count and details only the first result; for
                    // example, two errors start it with "Validation failed with 2 error(s)". The
                    // full list goes into Results, which also copies it into Parameters.
                    var msg = string.Format("Validation failed with {0} error(s). First error: {1}.", 
                        errors.Length, 
                        errors.First().SelectOrDefault( result => "Field(s) " + result.MemberNames.JoinBy( ", " ) + 
                            " on entity " + updated.GetType().Name + ", " + result.ErrorMessage ) );
                    
                    throw new ValidationException( msg )
                    {
                        Entity = updated,
                        Module = "velneNex.Umbrella.Business",
                        Operation = "VALIDATE",
                        Code = "ERRORS",
                        Results = errors
                    };
                }
            }
        }

        #endregion
    }
}
