/*
 * Declares application control: Quit, BringToFront, RequestRestore, and a Unit stream that signals
 * bring-to-front requests.
 */
using System;
using System.Reactive;

namespace ApplicationFramework.Services.ApplicationControl
{
    public interface IApplicationControlService
    {
        void Quit();

        void BringToFront();

        IObservable<System.Reactive.Unit> RequestBringToFront { get; }

        void RequestRestore();
    }
}
