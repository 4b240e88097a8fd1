/*
 * Carries one property change: the object that raised it, plus its old and new values.
 */
namespace velneNex.Umbrella.Presentation
{
    using System;

    public class DependencyPropertyChanged<T>
    {
        internal DependencyPropertyChanged(){}
        public T OldValue { get; internal set; }
        public T NewValue { get; internal set; }
        public Object Sender { get; internal set; }
    }
}
