using velneNex.Umbrella.Extensions;
using velneNex.Umbrella.Presentation.Light;

namespace Bradatro.Presentation
{
	/// <summary>
	/// Extensions for the <see cref="ViewModelBase"/>.
	/// </summary>
	public static class ViewModelBaseExtensions
	{
		/// <summary>
		/// Retrieves an extension point targeting services.
		/// </summary>
		/// <param name="viewModel">This instance of the extended <see cref="ViewModelBase"/>.</param>
		/// <returns>The new extension point.</returns>
		public static ServicesExtensionPoint Services(this ViewModelBase viewModel)
		{
			// A new extension point is built on every call and holds only the view model, so
			// callers need not cache it; each service is still looked up again when its property
			// is read.
			return new ServicesExtensionPoint(viewModel);
		}
	}
}
