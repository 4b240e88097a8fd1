/*
 * Declares an enumerable set of CultureInfoDecorator values with registration, a support check,
 * and a fallback culture that is registered separately.
 */
using System.Collections.Generic;

namespace velneNex.Umbrella.Presentation.Localization
{
    public interface ISupportedCulturesRegistry : IEnumerable<CultureInfoDecorator>
    {
        void Register(CultureInfoDecorator cultureInfo);

        void RegisterFallback(CultureInfoDecorator cultureInfo);

        bool IsSupported(CultureInfoDecorator cultureInfo);

        CultureInfoDecorator Fallback { get; }
    }
}
