using System.Windows;
using System.Windows.Markup;

namespace velneNex.Umbrella.Views.Localization
{
	/// <summary>
	/// This class represents a string that should be localized using the localization system.
	/// </summary>
	[ContentProperty( "Value")]
	public class LocalizedString : DependencyObject
	{
        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        /// <value>The value.</value>
		public string Value
		{
			get { return (string) GetValue( ValueProperty ); }
			set { SetValue( ValueProperty, value ); }
		}

        public string Scope
        {
            get { return (string)GetValue(ScopeProperty); }
            set { SetValue(ScopeProperty, value); }
        }

        public override string ToString()
		{
			return Value;
		}

        /// <summary>
        /// Both are registered as attached so they can also be set on other objects.
        /// </summary>
        public static readonly DependencyProperty ValueProperty = DependencyProperty.RegisterAttached( "Value", typeof( string ), typeof( LocalizedString ), null );
		public static readonly DependencyProperty ScopeProperty = DependencyProperty.RegisterAttached( "Scope", typeof (string), typeof (LocalizedString), null);
	}
}
