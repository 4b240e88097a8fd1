/*
 * Wraps a CultureInfo with upper-cased language and culture codes, and compares instances only by
 * the wrapped culture's name.
 */
using System;
using System.Globalization;

namespace velneNex.Umbrella.Presentation.Localization
{
    public class CultureInfoDecorator
    {
        private static readonly CultureInfoDecorator invariantCulture = new CultureInfoDecorator(CultureInfo.InvariantCulture);
        
        public CultureInfoDecorator(CultureInfo cultureInfo)
        {
            CultureInfo = cultureInfo;
            // For "fr-CA", Language becomes "FR" and Culture becomes "FR-CA".
            Language = cultureInfo.TwoLetterISOLanguageName.ToUpperInvariant();
            Culture = cultureInfo.Name.ToUpperInvariant();
        }

        public CultureInfo CultureInfo
        {
            get;
            private set;
        }

        public string Language
        {
            get;
            private set;
        }

        public string Culture
        {
            get;
            private set;
        }

        public static CultureInfoDecorator InvariantCulture
        {
            get
            {
                return invariantCulture;
            }
        }

        public override bool Equals(object obj)
        {
            var other = obj as CultureInfoDecorator;

            // Equality and GetHashCode both use CultureInfo.Name, so two separate decorators for
            // "en-US" are equal and hash alike.
            return other != null && other.CultureInfo.Name == CultureInfo.Name;
        }

        public override int GetHashCode()
        {
            return CultureInfo.Name.GetHashCode();
        }
    }
}
