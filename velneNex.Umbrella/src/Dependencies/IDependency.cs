using System.ComponentModel;

namespace velneNex.Umbrella.Dependencies
{
    /// <summary>
    /// Something others can depend on: it raises PropertyChanged whenever what it stands for has
    /// changed.
    /// </summary>
    public interface IDependency : INotifyPropertyChanged
    {
    }

    public interface IDependency<out T> : IDependency
    {
        /// <summary>
        /// Read on demand; PropertyChanged tells when a new read may give another value.
        /// </summary>
        T Value { get; }
    }
}
