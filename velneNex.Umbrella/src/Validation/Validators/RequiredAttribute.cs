namespace velneNex.Umbrella.Validation.Validators
{
    /// <summary>
    /// The value must be set; an empty string counts as not set.
    /// </summary>
    public class RequiredAttribute : System.ComponentModel.DataAnnotations.RequiredAttribute
    {
    }
}
