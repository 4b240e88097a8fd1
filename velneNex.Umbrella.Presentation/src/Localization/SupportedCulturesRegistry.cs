using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using velneNex.Umbrella.Extensions;
using velneNex.Umbrella.Logging;

namespace velneNex.Umbrella.Presentation.Localization
{
    /// <summary>Represents a <see cref="ObservableCollection{CultureInfoDecorator}"/> implementing <see cref="ISupportedCulturesRegistry"/>.</summary>
    public class SupportedCulturesRegistry : ObservableCollection<CultureInfoDecorator>, ISupportedCulturesRegistry
    {
        /// <summary>
        /// Stays null until RegisterFallback is called.
        /// </summary>
        private CultureInfoDecorator fallback;

        /// <inheritdoc/>
        public void Register(CultureInfoDecorator cultureInfo)
        {
            this.AddDistinct(cultureInfo);
        }

        /// <inheritdoc/>
        public void RegisterFallback(CultureInfoDecorator cultureInfo)
        {
            // The last call wins. The fallback is also added to the supported list, so IsSupported
            // returns true for it.
            fallback = cultureInfo;

            this.Register(cultureInfo);
        }

        /// <inheritdoc/>
        public bool IsSupported(CultureInfoDecorator cultureInfo)
        {
            // Contains uses CultureInfoDecorator.Equals, so only an exact culture name matches.
            // "fr" does not match "fr-FR".
            return this.Contains(cultureInfo);
        }

        /// <inheritdoc/>
        public CultureInfoDecorator Fallback
        {
            get
            {
                // Uses the explicit fallback if one is set, else the first registered culture,
                // else the invariant culture when nothing is registered.
                return this.fallback ?? this.FirstOrDefault() ?? CultureInfoDecorator.InvariantCulture;
            }
        }
    }

    /// <summary>Contains extension methods for the <see cref="ISupportedCulturesRegistry"/> interface.</summary>
    public static class SupportedCulturesRegistryExtensions
    {
        /// <summary>Adds an item to the <see cref="ISupportedCulturesRegistry"/>.</summary>
        /// <param name="registry">The <see cref="ISupportedCulturesRegistry"/> to use.</param>
        /// <param name="cultureCode">The value to add to the current collection.</param>
        public static void Register(this ISupportedCulturesRegistry registry, string cultureCode)
        {
            // new CultureInfo throws CultureNotFoundException for an unknown culture code.
            registry.Register(new CultureInfoDecorator(new CultureInfo(cultureCode)));
        }

        /// <summary>Adds a fallback item to the <see cref="ISupportedCulturesRegistry"/>.</summary>
        /// <param name="registry">The <see cref="ISupportedCulturesRegistry"/> to use.</param>
        /// <param name="cultureCode">The value to define as the fallback item of the collection.</param>
        public static void RegisterFallback(this ISupportedCulturesRegistry registry, string cultureCode)
        {
            registry.RegisterFallback(new CultureInfoDecorator(new CultureInfo(cultureCode)));
        }

        /// <summary>Returns the value indicating if the current language is supported by the specified <see cref="ISupportedCulturesRegistry"/>.</summary>
        /// <param name="registry">The <see cref="ISupportedCulturesRegistry"/> to use.</param>
        /// <param name="cultureInfo">The <see cref="CultureInfo"/> to validate.</param>
        /// <returns>Returns true if the culture is supported; otherwise returns false.</returns>
        public static bool IsSupported(this ISupportedCulturesRegistry registry, CultureInfo cultureInfo)
        {
            return registry.IsSupported(new CultureInfoDecorator(cultureInfo));
        }
    }
}
