using System;
using System.Windows;
using System.Windows.Controls;

namespace velneNex.Umbrella.Views.Behaviors
{
    /// <summary>
    /// Generic interface for windows
    /// </summary>
    /// <remarks>This interface allow to customize the dialog services without
    /// binding it to a specific Window type</remarks>
    public interface IWindow
    {
        /// <summary>
        /// Closed event of Window
        /// </summary>
        event EventHandler Closed;

        /// <summary>
        /// Gets or sets the Window Content
        /// </summary>
        object Content { get; set; }

        /// <summary>
        /// Gets or sets the Window Owner
        /// </summary>
        object Owner { get; set; }

        /// <summary>
        /// Gets or sets the Window style
        /// </summary>
        Style Style { get; set; }

        /// <summary>
        /// Display the Window
        /// </summary>
        void Show();

        /// <summary>
        /// Closes the window shown by Show. Owner and Content are typed as object, so
        /// implementations need not be a WPF Window.
        /// </summary>
        void Close();
    }
}
