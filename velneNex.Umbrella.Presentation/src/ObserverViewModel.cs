/*
 * Keeps the last pushed item in Value and raises its change notification only on completion;
 * errors are ignored.
 */
namespace velneNex.Umbrella.Presentation
{
	using System;

	public class ObserverViewModel<T> : ViewModel<T>, IObserver<T>
	{
		public T Value { get; private set; }

		public virtual void OnNext(T item)
		{
			Value = item;
		}

		public virtual void OnCompleted()
		{
			OnPropertyChanged(() => Value);
		}

		public virtual void OnError(Exception ex)
		{
		}
	}
}
