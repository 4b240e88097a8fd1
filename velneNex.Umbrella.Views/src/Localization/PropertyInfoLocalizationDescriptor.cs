/*
 * Localizes a plain CLR property found by name on the target's runtime type. Init accepts writable
 * properties and read-only InlineCollection properties. Setting an InlineCollection replaces its
 * content with the string. Other properties are assigned through reflection, receiving the string
 * itself or, for ImageSource, a BitmapImage.
 */
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using velneNex.Umbrella.Extensions;

namespace velneNex.Umbrella.Views.Localization
{
	internal class PropertyInfoLocalizationDescriptor : LocalizationValueDesciptor
	{
		
		private PropertyInfo PropertyInfo { get; set; }

		internal override bool InnerInit()
		{
			PropertyInfo = Target.GetType().GetProperty(PropertyName);
			if (PropertyInfo == null)
			{
				return false;
			}
			// Read-only InlineCollection properties are accepted because their contents are
			// replaced, not the property itself.
			if (!PropertyInfo.CanWrite && PropertyInfo.PropertyType != typeof(InlineCollection))
			{
				return false;
			}

			return true;
		}

		internal override void InnerSetValue(string value)
		{
			if (PropertyInfo.PropertyType == typeof(InlineCollection))
			{
				var inline = Target.Reflection().Get( PropertyInfo.Name) as InlineCollection;
				if (inline != null)
				{
					inline.Clear();
					inline.Add(value);
				}
			}
			else
			{
				try
				{
					// Exceptions from converting or setting the value are swallowed, so a bad
					// conversion leaves the old value in place.
					var convertedValue = ConvertToPropertyType(PropertyInfo.PropertyType, value);
					Target.Reflection().Set(PropertyInfo.Name, convertedValue);
				}
				catch ( Exception )
				{
				}
			}
		}

		private static object ConvertToPropertyType(Type type, string value)
		{
			// The string is taken as a relative URI, for example 'Images/save.png'.
			if (type == typeof(ImageSource))
			{
				return new BitmapImage(new Uri(value, UriKind.Relative));
			}

			return value;
		}

        [Obsolete]
		public override string GetValue()
		{
			return Localization.GetContent(Target, PropertyName);

		}
	}
}
