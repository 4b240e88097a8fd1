#region Using Directives

// ReSharper disable AssignNullToNotNullAttribute
using velneNex.Umbrella.Extensions;
using velneNex.Umbrella.Presentation.Light.Resources;

using ValidationExtensions = velneNex.Umbrella.Extensions.ValidationExtensions;
using System;
#endregion

namespace velneNex.Umbrella.Presentation.Light
{
    /// <summary>
    /// ViewModelBase extensions.
    /// </summary>
    public static class ViewModelBaseExtensions
    {
        /// <summary>
        /// Create an <see cref="ResourcesExtensionPoint"/> for the given <see cref="ViewModelBase"/>
        /// </summary>
        /// <param name="viewModel"></param>
        /// <returns></returns>
        public static ResourcesExtensionPoint Resources(this ViewModelBase viewModel)
        {
            // A new extension point is built on every call, so each call resolves the resources
            // service again.
            return new ResourcesExtensionPoint(viewModel);
        }

        /// <summary>
        /// Kept for callers of the older registry; new code should use Resources().
        /// </summary>
        [Obsolete("Use .Resources() instead")]
        public static LocalizationExtensionPoint Localization(this ViewModelBase viewModel)
        {
            return new LocalizationExtensionPoint(viewModel);
        }
    }
}
// ReSharper restore AssignNullToNotNullAttribute
