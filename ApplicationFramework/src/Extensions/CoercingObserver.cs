/*
 * Observer adapter that forwards completion and errors unchanged and converts each value to
 * TTarget. If TTarget is Unit, every value becomes Unit.Default; otherwise the virtual Convert is
 * used.
 */
namespace ApplicationFramework.Extensions
{
    using System.Reactive;
    using System;
    
    internal class CoercingObserver<TSource, TTarget> : IObserver<TSource>
    {
        private readonly IObserver<TTarget> target;

        public CoercingObserver(IObserver<TTarget> target)
        {
            this.target = target;
        }

        public void OnCompleted()
        {
            this.target.OnCompleted();
        }

        public void OnError(Exception error)
        {
            this.target.OnError(error);
        }

        public void OnNext(TSource value)
        {
            if(typeof(TTarget) == typeof(Unit))
            {
                target.OnNext((TTarget)(object)Unit.Default);
                return;
            }

            target.OnNext(Convert(value));
        }

        protected virtual TTarget Convert(TSource value)
        {
            // This cast throws InvalidCastException unless the boxed value is exactly a TTarget.
            // For example, an int does not unbox to long. Subclasses can override it.
            return (TTarget)(object)value;
        }
    }
}
