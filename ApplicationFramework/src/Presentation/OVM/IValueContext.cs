/*
 * Wraps a value of type T, exposed through a read-only Value property.
 */
namespace ApplicationFramework.Presentation.OVM
{
    public interface IValueContext<T>
    {
        T Value { get; }
    }
}
