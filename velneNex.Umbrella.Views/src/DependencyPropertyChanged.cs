#region Using Directives

using System.Windows;

#endregion Using Directives

namespace velneNex.Umbrella.Views
{
    /// <summary>
    /// Dependency property changed info.
    /// </summary>
    /// <typeparam name="T">Type of the dependency property</typeparam>
    public class DependencyPropertyChanged<T>
    {
        /// <summary>
        /// Instances are only created inside this assembly, which fills in the values.
        /// </summary>
        internal DependencyPropertyChanged()
        {
        }

        /// <summary>
        /// Gets the old value.
        /// </summary>
        public T OldValue { get; internal set; }

        /// <summary>
        /// Gets the new value.
        /// </summary>
        public T NewValue { get; internal set; }

        /// <summary>
        /// Gets the source object where the change happened.
        /// </summary>
        public object Sender { get; internal set; }
    }
}
