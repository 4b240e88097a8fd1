namespace velneNex.Umbrella.Validation
{
    /// <summary>
    /// An object that can check itself against the validation attributes on its properties.
    /// </summary>
    public abstract class Validatable : Injectable
    {
        private Validator validator;

        public Validator Validator
        {
            get { return Lazy.Get(ref validator, () => new Validator(this)); }
        }
    }
}
