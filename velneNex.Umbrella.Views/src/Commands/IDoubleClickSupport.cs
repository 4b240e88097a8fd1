/*
 * Declares a test of whether a position on a given WPF control is valid.
 */
using System.Windows;
using System.Windows.Controls;

namespace velneNex.Umbrella.Views.Commands
{
    public interface IDoubleClickSupport
    {
        bool IsValid(System.Windows.Controls.Control control, Point position);
    }
}
