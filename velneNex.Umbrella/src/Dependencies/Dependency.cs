using System.ComponentModel;

namespace velneNex.Umbrella.Dependencies
{
    /// <summary>
    /// A dependency that changes only when told to through Invalidate.
    /// </summary>
    public class Dependency : IDependency
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public void Invalidate()
        {
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(string.Empty));
            }
        }
    }
}
