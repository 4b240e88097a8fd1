using System;
using System.Collections.Generic;

namespace velneNex.Umbrella
{
    public static class Lazy
    {
        /// <summary>
        /// Fills the field from the factory while it holds its default value, and returns it.
        /// </summary>
        public static T Get<T>(ref T field, Func<T> factory)
        {
            if (EqualityComparer<T>.Default.Equals(field, default(T)))
                field = factory();
            return field;
        }
    }
}
