using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace velneNex.Umbrella.Views.Extensions
{
	public static class DependencyObjectExtensions
	{
		/// <summary>
		/// The nearest ancestor of type T, through the visual tree and else the logical tree, or
		/// null when there is none.
		/// </summary>
		public static T FindFirstParent<T>(this DependencyObject element, bool includeSelf) where T : DependencyObject
		{
			var current = includeSelf ? element : GetParent(element);

			while (current != null)
			{
				var match = current as T;
				if (match != null)
				{
					return match;
				}

				current = GetParent(current);
			}

			return null;
		}

		private static DependencyObject GetParent(DependencyObject element)
		{
			var parent = element is Visual || element is Visual3D ? VisualTreeHelper.GetParent(element) : null;

			return parent ?? LogicalTreeHelper.GetParent(element);
		}
	}
}
