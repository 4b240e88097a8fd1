using System;

namespace velneNex.Umbrella.Extensions
{
    /// <summary>
    /// Fluent argument checks: value.Validation().NotNull("value").
    /// </summary>
    public static class ValidationExtensions
    {
        public static ArgumentValidation<T> Validation<T>(this T value)
        {
            return new ArgumentValidation<T>(value);
        }

        /// <summary>
        /// Throws ArgumentNullException naming the parameter when the value is null.
        /// </summary>
        public static ArgumentValidation<T> NotNull<T>(this ArgumentValidation<T> validation, string paramName)
        {
            if (validation.Value == null)
                throw new ArgumentNullException(paramName);
            return validation;
        }
    }

    public class ArgumentValidation<T>
    {
        public ArgumentValidation(T value)
        {
            Value = value;
        }

        public T Value { get; private set; }
    }
}
