/*
 * Forwards application control requests to delegates supplied by the host. Quit, BringToFront and
 * RequestRestore each call their delegate directly on the caller's thread. RequestBringToFront
 * only hands out the stream passed in as showRequest.
 */
using System;
using System.Reactive;

namespace ApplicationFramework.Services.ApplicationControl
{
    public class ApplicationControlService : IApplicationControlService
    {
        private readonly Action _quitRequest;
        private readonly Action _bringToFrontRequest;
        private readonly Action _restoreRequest;
        private readonly IObservable<Unit> _showRequest;

        /// <summary>
        /// No argument is checked, so a null delegate only fails with a NullReferenceException when
        /// its method is called.
        /// </summary>
        public ApplicationControlService(Action quitRequest, Action bringToFrontRequest, Action restoreRequest, IObservable<Unit> showRequest)
        {
            _quitRequest = quitRequest;
            _bringToFrontRequest = bringToFrontRequest;
            _showRequest = showRequest;
            _restoreRequest = restoreRequest;
        }

        public void Quit()
        {
            _quitRequest();
        }

        public void BringToFront()
        {
            _bringToFrontRequest();
        }

        public void RequestRestore()
        {
            _restoreRequest();
        }

        public IObservable<Unit> RequestBringToFront
        {
            get { return _showRequest; }
        }
    }
}
