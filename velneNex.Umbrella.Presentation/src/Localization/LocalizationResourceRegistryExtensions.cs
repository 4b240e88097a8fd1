/*
 * Scans an assembly's embedded ".resources" streams, skipping ".g.resources", and registers a
 * ResourceManager for each one under a prefix taken from its name. The whole scan is timed under a
 * name that includes the assembly's full name.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Resources;
using velneNex.Umbrella.Extensions;
using velneNex.Umbrella.Services.Diagnostics;

namespace velneNex.Umbrella.Presentation.Localization
{
    public static class LocalizationResourceRegistryExtensions
    {
        public static void Register(this ILocalizationResourceRegistry registry, Assembly assembly)
        {
            using(Performance.Measure("LocalisationResource.Register(" + assembly.FullName + ")"))
            {
                assembly
                    .GetManifestResourceNames()
                    .Where(name => name.EndsWith(".resources", StringComparison.OrdinalIgnoreCase) && !name.EndsWith(".g.resources", StringComparison.OrdinalIgnoreCase))
                    .Select(name => name.TrimEnd(".resources", StringComparison.OrdinalIgnoreCase))
                    .ForEach(
                        name =>
                        {
                            var resourceManager = new ResourceManager(name, assembly);
                            // Example: "MyApp.Resources.Strings" gives prefix "Strings". Names in
                            // different namespaces with the same last segment share one prefix, so
                            // the registry gets several managers under that key.
                            var prefix = name.Split('.').Last();

                            registry.Register(prefix, resourceManager);
                        }
                    );
            }
        }
    }
}
