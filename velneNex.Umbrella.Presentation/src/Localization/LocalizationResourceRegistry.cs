using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Resources;
using velneNex.Umbrella.Extensions;
using velneNex.Umbrella.Services.Diagnostics;

namespace velneNex.Umbrella.Presentation.Localization
{
    /// <summary>Default implementation of <see cref="ILocalizationResourceRegistry"/>.</summary>
    public class LocalizationResourceRegistry : ILocalizationResourceRegistry
    {
        /// <summary>Default prefix name.</summary>
        public const string FallBackPrefixName = "SharedResources";
        
        /// <summary>
        /// Prefix maps to its resource managers in registration order.
        /// </summary>
        private IDictionary<string, List<ResourceManagerDecorator>> values = new Dictionary<string, List<ResourceManagerDecorator>>();

        /// <summary>Initializes a new instance of the <see cref="LocalizationResourceRegistry"/> class.</summary>
        /// <param name="cultureProvider">Culture associate to a set of resource.</param>
        public LocalizationResourceRegistry(ICultureProvider cultureProvider)
        {
            CultureProvider = cultureProvider;
        }

        /// <summary>Gets the <see cref="ICultureProvider"/> associated to this <see cref="LocalizationResourceRegistry"/>.</summary>
        public ICultureProvider CultureProvider
        {
            get;
            private set;
        }
        
        /// <inheritdoc/>
        public void Register(string prefix, ResourceManager manager)
        {
            // Several managers may share a prefix, e.g. same-named resource files from different
            // assemblies.
            var manangers = values.FindOrCreate(prefix, () => new List<ResourceManagerDecorator>());
            manangers.Add(new ResourceManagerDecorator(manager));
        }

        /// <inheritdoc/>
        public string GetString(string prefix, string resourceName)
        {
            return this.GetString(prefix, resourceName, this.CultureProvider.Current);
        }

        /// <inheritdoc/>
        public string GetString(string prefix, string resourceName, CultureInfoDecorator cultureInfo)
        {
            // A missing or unregistered prefix is resolved against SharedResources.
            if(!prefix.HasValue() || !values.ContainsKey(prefix))
            {
                return this.GetResourceString(FallBackPrefixName, resourceName, cultureInfo);
            }

            return this.GetResourceString(prefix, resourceName, cultureInfo);
        }

        private string GetResourceString(string prefix, string resourceName, CultureInfoDecorator cultureInfo)
        {
            var managers = values.GetValueOrDefault(prefix);

            if(managers != null)
            {
                // Select is lazy and FirstOrDefault stops at the first non-null value, so managers
                // are queried in registration order until one has the string.
                var result = managers.Select(manager => manager.GetString(cultureInfo.CultureInfo, resourceName)).FirstOrDefault(value => value != null);

                if(result != null)
                {
                    return result;
                }

                // A miss under a named prefix is retried once under SharedResources. A miss there
                // returns null.
                if(prefix != FallBackPrefixName)
                {
                    return this.GetResourceString(FallBackPrefixName, resourceName, cultureInfo);
                }

                return null;
            }

            // Returned when the prefix has no managers, including when SharedResources itself was
            // never registered.
            return "--- ERROR ---";
        }
    }
}
