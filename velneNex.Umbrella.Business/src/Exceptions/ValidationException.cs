/*
 * Validation error that keeps the DataAnnotations results and mirrors them into Parameters as
 * text.
 */
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace velneNex.Umbrella.Business.Exceptions
{
    public class ValidationException : EntityBusinessException
    {
        #region Constructors
        public ValidationException()
        {
        }
        public ValidationException( string message ) : base(message)
        {
        }
        #endregion
        #region Validation Results

        private ValidationResult[] results;

        public ValidationResult[] Results
        {
            get { return results; }
            set
            {
                results = value;

                if( results != null )
                {
                    // Each result becomes its message followed, in brackets, by its member names,
                    // each ending in ';', and then a newline: ErrorMessage "Required" on member
                    // Name gives Required[Name;] followed by a newline. Setting null keeps any
                    // earlier text.
                    Parameters["ValidationException.Results"] = results
                        .Aggregate( string.Empty, ( msg, vr ) => msg + string.Format( "{0}[{1}]\n", vr.ErrorMessage,
                            vr.MemberNames.Aggregate( string.Empty, ( acc, fld ) => acc + fld + ';' ) ) );
                }
            }
        }

        #endregion
    }
}
