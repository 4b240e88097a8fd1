/*
 * Base classes for enum-like types. Each instance adds itself to a static list kept per generic
 * instantiation. Implicit conversions go from an instance to its value and from a value back to
 * the first registered instance that Equals it. The two-parameter form wraps any TValue; the
 * one-parameter form wraps a string.
 */
namespace ApplicationFramework.Utils
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;

    public class EnumClass<TEnum, TValue>
    {
        private readonly TValue value;
        /// <summary>
        /// Shared by every subclass with the same type arguments, and created on first
        /// construction.
        /// </summary>
        private static List<EnumClass<TEnum, TValue>> values;

        protected EnumClass( TValue value )
        {
            this.value = value;
            if(EnumClass<TEnum, TValue>.values == null)
                EnumClass<TEnum, TValue>.values = new List<EnumClass<TEnum, TValue>>();
                // Runs for every instance, not only when the list was just created.
                EnumClass<TEnum, TValue>.values.Add( this );
        }

        public override string ToString()
        {
            // Capitalises the first character: value "red" on a subclass Color gives "Color.Red".
            // An empty value makes Substring throw.
            var name = value.ToString().Substring(0, 1).ToUpperInvariant() + value.ToString().Substring(1, value.ToString().Length-1);
            return string.Format( CultureInfo.InvariantCulture, "{0}.{1}", GetType().Name, name );
        }


        public static implicit operator TValue( EnumClass<TEnum, TValue> f )
        {
            return f.value;
        }

        public static implicit operator EnumClass<TEnum, TValue>( TValue str )
        {
            // First throws InvalidOperationException when no instance has this value, and
            // ArgumentNullException if no instance was ever constructed.
            return values.First( f => f.value.Equals( str ) );
        }
    }

    public class EnumClass<TEnum>
    {
        private readonly string value;
        private static List<EnumClass<TEnum>> values;

        protected EnumClass( string value )
        {
            this.value = value;
            if (EnumClass<TEnum>.values == null)
                EnumClass<TEnum>.values = new List<EnumClass<TEnum>>();
                EnumClass<TEnum>.values.Add( this );
        }

        public override string ToString()
        {
            var name = value.ToString().Substring(0, 1).ToUpperInvariant() + value.ToString().Substring(1, value.ToString().Length-1);
            return string.Format( CultureInfo.InvariantCulture, "{0}.{1}", GetType().Name, name );
        }


        public static implicit operator string( EnumClass<TEnum> f )
        {
            return f.value;
        }

        public static implicit operator EnumClass<TEnum>( string str )
        {
            // String Equals here is ordinal and case-sensitive: "Red" will not find "red".
            return values.First( f => f.value.Equals( str ) );
        }
    }
}
