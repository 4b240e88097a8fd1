using System;
using System.ComponentModel;

namespace velneNex.Umbrella.Dependencies
{
    /// <summary>
    /// A value computed on each read, announced as changed whenever one of the dependencies it was
    /// built on changes.
    /// </summary>
    public class ValueDependency<T> : IDependency<T>
    {
        private readonly Func<T> value;

        public ValueDependency(Func<T> value, params IDependency[] dependencies)
        {
            this.value = value;

            // The handlers are never removed, so the dependencies keep this value alive for as long
            // as they live. Null entries stand for "no dependency" and are skipped.
            foreach (var dependency in dependencies)
            {
                if (dependency != null)
                {
                    dependency.PropertyChanged += (s, e) => OnValueChanged();
                }
            }
        }

        public T Value
        {
            get { return value(); }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnValueChanged()
        {
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs("Value"));
            }
        }
    }
}
