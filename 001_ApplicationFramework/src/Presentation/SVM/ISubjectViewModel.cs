using System;
using System.Reactive;
using ApplicationFramework.Presentation.OVM;

namespace ApplicationFramework.Presentation.SVM
{
    /// <summary>
    /// Receives values as an observer and shows them through Observable.
    /// </summary>
    public interface ISubjectViewModel<TValue> : ISubjectViewModel, IDisposable, IObserver<TValue>
    {
        IObservableViewModel<TValue> Observable { get; }
    }
}
