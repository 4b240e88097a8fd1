using System.Windows;
using System.Windows.Controls;

namespace velneNex.Umbrella.Views.Extensions
{
    /// <summary>
    /// PasswordBox extensions that allow View > ViewModel binding of a PasswordBox content.
    /// </summary>
    public static class PasswordBoxExtensions
    {
        /// <summary>
        /// Attached property to (re)bind a PasswordBox to its view model
        /// </summary>
        public static readonly DependencyProperty BoundPasswordProperty = DependencyProperty.RegisterAttached(
            "BoundPassword", typeof (string), typeof (PasswordBoxExtensions), new PropertyMetadata(string.Empty, OnBoundPasswordChanged));

        /// <summary>
        /// This handler is attached to a PasswordBox to be able to evaluate if its content has changed
        /// and update the view model
        /// </summary>
        public static readonly DependencyProperty BindPasswordProperty = DependencyProperty.RegisterAttached(
            "BindPassword", typeof (bool), typeof (PasswordBoxExtensions), new PropertyMetadata(false, OnBindPasswordChanged));

        /// <summary>
        /// Set only while HandlePasswordChanged copies the box's text into BoundPassword, so
        /// OnBoundPasswordChanged does not write that same value back into the box.
        /// </summary>
        private static readonly DependencyProperty UpdatingPassword = DependencyProperty.RegisterAttached(
            "UpdatingPassword", typeof (bool), typeof (PasswordBoxExtensions), new PropertyMetadata(false));

        /// <summary>
        /// Helper method to attach or detach handler for a PasswordChanged
        /// </summary>
        private static void OnBoundPasswordChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var passwordBox = d as PasswordBox;
            // A BoundPassword value that arrives while BindPassword is still false is not copied
            // into the box, even after BindPassword later becomes true.
            if (passwordBox == null || !GetBindPassword(d))
            {
                return;
            }

            //Detach change handler
            passwordBox.PasswordChanged -= HandlePasswordChanged;

            //Set password box password
            var newPassword = (string) e.NewValue;

            // A null BoundPassword leaves the box unchanged. Because the handler is detached
            // above, this assignment cannot trigger a write back into BoundPassword.
            if (!GetUpdatingPassword(passwordBox) && newPassword != null)
            {
                passwordBox.Password = newPassword;
            }

            //Reattach change handler
            passwordBox.PasswordChanged += HandlePasswordChanged;
        }

        /// <summary>
        /// Helper method to bind or unbind a PasswordBox content to its view model
        /// </summary>
        private static void OnBindPasswordChanged(DependencyObject dp, DependencyPropertyChangedEventArgs e)
        {
            var passwordBox = dp as PasswordBox;
            if (passwordBox == null)
            {
                return;
            }

            var oldBindPassword = (bool) e.OldValue;
            var newBindPassword = (bool) e.NewValue;

            //Detach
            if (oldBindPassword)
            {
                // Removing before adding leaves at most one subscription. Switching true to false
                // stops updates to the view model.
                passwordBox.PasswordChanged -= HandlePasswordChanged;
            }

            //Attach
            if (newBindPassword)
            {
                passwordBox.PasswordChanged += HandlePasswordChanged;
            }
        }

        /// <summary>
        /// Handler for a password changed, updates the view model
        /// </summary>
        private static void HandlePasswordChanged(object sender, RoutedEventArgs e)
        {
            // The handler is only ever attached to PasswordBox instances, so this cast is not
            // null.
            var passwordBox = sender as PasswordBox;

            //Set a flag to indicate that we're updating the password
            SetUpdatingPassword(passwordBox, true);
            //Push the new password into the BoundPassword property
            SetBoundPassword(passwordBox, passwordBox.Password);
            // Property-changed callbacks run synchronously inside SetBoundPassword, so the flag is
            // still true there. It must be cleared here so later view model changes reach the box.
            SetUpdatingPassword(passwordBox, false);
        }

        /// <summary>
        /// The Get/Set pairs must be named after the registered property names so XAML can set the
        /// attached properties.
        /// </summary>
        public static void SetBindPassword(DependencyObject dp, bool value)
        {
            dp.SetValue(BindPasswordProperty, value);
        }

        public static bool GetBindPassword(DependencyObject dp)
        {
            return (bool) dp.GetValue(BindPasswordProperty);
        }

        public static string GetBoundPassword(DependencyObject dp)
        {
            return (string) dp.GetValue(BoundPasswordProperty);
        }

        public static void SetBoundPassword(DependencyObject dp, string value)
        {
            dp.SetValue(BoundPasswordProperty, value);
        }

        private static bool GetUpdatingPassword(DependencyObject dp)
        {
            return (bool) dp.GetValue(UpdatingPassword);
        }

        private static void SetUpdatingPassword(DependencyObject dp, bool value)
        {
            dp.SetValue(UpdatingPassword, value);
        }
    }
}
