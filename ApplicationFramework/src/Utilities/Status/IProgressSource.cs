using System;

namespace ApplicationFramework.Utilities.Status
{
    /// <summary>
    /// Something whose work the status display follows: its progress state and its errors.
    /// </summary>
    public interface IProgressSource
    {
        IObservable<ProgressState> StateChanged { get; }

        IObservable<Exception> Errors { get; }
    }
}
