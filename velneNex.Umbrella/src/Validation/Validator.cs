using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace velneNex.Umbrella.Validation
{
    /// <summary>
    /// Checks every property of the target that carries validation attributes.
    /// </summary>
    public class Validator
    {
        private readonly object target;

        public Validator(object target)
        {
            this.target = target;
        }

        /// <summary>
        /// Every failure found, or an empty array when the target is valid.
        /// </summary>
        public ValidationResult[] Validate()
        {
            var results = new List<ValidationResult>();
            System.ComponentModel.DataAnnotations.Validator.TryValidateObject(target, new ValidationContext(target, null, null), results, true);
            return results.ToArray();
        }
    }
}
