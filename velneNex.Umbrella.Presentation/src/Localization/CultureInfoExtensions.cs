/*
 * Picks the closest supported culture: first an exact name match, then the same two-letter
 * language, then a retry with the parent culture until the invariant culture is reached. The
 * registry overload replaces an invariant result with the registry's Fallback.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace velneNex.Umbrella.Presentation.Localization
{
    public static class CultureInfoExtensions
    {
        public static CultureInfoDecorator GetNearest(this IEnumerable<CultureInfoDecorator> decorators, CultureInfo cultureInfo)
        {
            // Example with supported {en-US, fr-FR}: fr-CA has no exact match but matches fr-FR by
            // language. de-AT matches nothing, so the search recurses to de and then to invariant.
            if (!cultureInfo.Equals(CultureInfo.InvariantCulture))
            {
                var decorator = decorators.FirstOrDefault(info => cultureInfo.Name == info.CultureInfo.Name);

                if (decorator == null)
                {
                    decorator = decorators.FirstOrDefault(info => cultureInfo.TwoLetterISOLanguageName == info.CultureInfo.TwoLetterISOLanguageName);

                    if (decorator == null)
                    {
                        return decorators.GetNearest(cultureInfo.Parent);
                    }
                }

                return decorator;
            }

            // The new invariant decorator is equal by name to
            // CultureInfoDecorator.InvariantCulture, so the registry overload recognises it and
            // substitutes Fallback.
            return new CultureInfoDecorator(cultureInfo);
        }

        public static CultureInfoDecorator GetNearest(this IEnumerable<CultureInfoDecorator> decorators, CultureInfoDecorator cultureInfo)
        {
            if (!cultureInfo.Equals(CultureInfoDecorator.InvariantCulture))
            {
                // The method group uses the decorator's name-based Equals.
                var decorator = decorators.FirstOrDefault(cultureInfo.Equals);

                if (decorator == null)
                {
                    decorator = decorators.FirstOrDefault(info => cultureInfo.Language == info.Language);

                    if (decorator == null)
                    {
                        // The recursion passes to the CultureInfo overload, which walks the rest
                        // of the Parent chain.
                        return decorators.GetNearest(cultureInfo.CultureInfo.Parent);
                    }
                }

                return decorator;
            }

            return cultureInfo;
        }

        public static CultureInfoDecorator GetNearest(this ISupportedCulturesRegistry registry, CultureInfoDecorator current)
        {
            var culture = ((IEnumerable<CultureInfoDecorator>)registry).GetNearest(current);
            
            if (!culture.Equals(CultureInfoDecorator.InvariantCulture))
            {
                return culture;
            }

            return registry.Fallback;
        }
    }
}
