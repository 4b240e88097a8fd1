/*
 * A user is itself auditable and carries a Name marked Required for validation.
 */
using velneNex.Umbrella.Validation.Validators;

namespace velneNex.Umbrella.Entities.Security
{
    public abstract class User : Auditable
    {
        private string name;

        [Required]
        public virtual string Name
        {
            get { return name; }
            set { this.SetValue(() => Name, ref name, value); }
        }
    }
}
