using System.Threading;

namespace velneNex.Umbrella.Patterns.Sources
{
    /// <summary>
    /// A value per thread; a thread that has not set it reads the default.
    /// </summary>
    public class ThreadLocalSource<T>
    {
        private readonly ThreadLocal<T> _value = new ThreadLocal<T>();

        public T Value
        {
            get { return _value.Value; }
            set { _value.Value = value; }
        }
    }
}
