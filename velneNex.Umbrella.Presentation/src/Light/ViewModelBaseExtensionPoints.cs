using velneNex.Umbrella.Extensions;
using velneNex.Umbrella.Presentation.Light.Resources;
using velneNex.Umbrella.Presentation.Localization;

using ValidationExtensions = velneNex.Umbrella.Extensions.ValidationExtensions;

namespace velneNex.Umbrella.Presentation.Light
{
    /// <summary>
    /// Extension for localization
    /// </summary>
    public sealed class ResourcesExtensionPoint : IExtensionPoint<ViewModelBase>
    {
        private IResourcesService _resourcesService;
        public ResourcesExtensionPoint(ViewModelBase source)
        {
            // Rejects a null view model before the service locator is reached.
            ValidationExtensions.NotNull(ValidationExtensions.Validation(source), "source");

            ExtendedValue = source;
            // The service is resolved once, when the extension point is built; later changes to
            // the locator's registration are not seen by this instance.
            _resourcesService = source.ServiceLocator.GetInstance<IResourcesService>();
        }

        /// <summary>
        /// Returns a String for the given named resource, using the view of the view model.
        /// </summary>
        public string GetString(string id)
        {
            // Passes the view model's View so the service can resolve the id against it; the View
            // is read at each call, not at construction.
            return _resourcesService.Get(id, this.ExtendedValue.View);
        }


        /// <summary>
        /// Returns a String for the given named resource.
        /// </summary>
        public string GetString(string scope, string id)
        {
            // No view is passed here, so the lookup depends only on the id and the scope given.
            return _resourcesService.Get(id, null, scope);
        }

        /// <summary>
        /// The view model this extension point was built for; set only in the constructor.
        /// </summary>
        public ViewModelBase ExtendedValue { get; private set; }
        System.Type IExtensionPoint.ExtendedType { get { return typeof(ViewModelBase); } }
        object IExtensionPoint.ExtendedValue { get { return ExtendedValue; } }
    }

    /// <summary>
    /// Extension for localization
    /// </summary>
    [System.Obsolete("Replaced by ResourcesExtensionPoint")]
    public sealed class LocalizationExtensionPoint: IExtensionPoint<ViewModelBase>
    {
        private readonly ILocalizationResourceRegistry _resourceRegistry;
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="source"></param>
        /// <exception cref="System.ArgumentNullException"></exception>
        public LocalizationExtensionPoint(ViewModelBase source)
        {
            // Same null check as ResourcesExtensionPoint, done before the registry is resolved.
            ValidationExtensions.NotNull(ValidationExtensions.Validation(source), "source");

            ExtendedValue = source;
            // The registry is resolved once per extension point and kept for its lifetime.
            _resourceRegistry = source.ServiceLocator.GetInstance<ILocalizationResourceRegistry>();
        }

        /// <summary>
        /// Returns a String for the given named resource within the given scope.
        /// </summary>
        public string GetString(string scope, string resourceName)
        {
            // Scope comes first here, while ResourcesExtensionPoint.GetString(scope, id) passes
            // the id first to its service.
            return _resourceRegistry.GetString(scope, resourceName);
        }

        public ViewModelBase ExtendedValue { get; private set; }
        System.Type IExtensionPoint.ExtendedType { get { return typeof(ViewModelBase); } }
        object IExtensionPoint.ExtendedValue { get { return ExtendedValue; } }
    }
}
