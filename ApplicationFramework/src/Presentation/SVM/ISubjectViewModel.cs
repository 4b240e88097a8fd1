using System;
using System.Reactive;
using ApplicationFramework.Presentation.OVM;

namespace ApplicationFramework.Presentation.SVM
{
    /// <summary>
    /// Marks subject view models whatever their value type, so views can find their Observable.
    /// </summary>
    public interface ISubjectViewModel
    {
    }

    /// <summary>
    /// Receives values as an observer and shows them through Observable.
    /// </summary>
    public interface ISubjectViewModel<TValue> : ISubjectViewModel, IDisposable, IObserver<TValue>
    {
        IObservableViewModel<TValue> Observable { get; }
    }
}
