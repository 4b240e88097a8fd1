/*
 * Keeps a stack of modal popups where at most the newest is shown. Open, Close and CloseCurrent
 * each return a deferred async value that performs its change on the dispatcher scheduler while
 * holding a lock on Popups. Subclasses supply Lock, which is called on every open, and Unlock,
 * which is called when the list becomes empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using velneNex.Umbrella.Extensions;

namespace velneNex.Umbrella.Services.Messaging.DisplayStrategies
{
    public abstract class ModalPopupManager : IPopupManager
    {
        protected readonly List<PopupDisplayStrategy> Popups = new List<PopupDisplayStrategy>();
        private readonly IScheduler _dispatcher;

        protected ModalPopupManager(IScheduler dispatcher)
        {
            _dispatcher = dispatcher;
        }

        public IAsyncValue<Unit> Open( PopupDisplayStrategy popup )
        {
            Func<Unit> onExecute = delegate
            {
                lock( Popups )
                {
                    // Lock runs on each Open, not just the first, so a subclass sees repeated Lock
                    // calls while popups stack up.
                    Lock();
                    // Every existing popup is hidden before the new one is added, leaving the new
                    // popup as the only visible one.
                    Popups.ForEach( p => p.Mode = PopupDisplayStrategy.DisplayMode.Hidden );
                    Popups.Add( popup );
                    popup.Mode = PopupDisplayStrategy.DisplayMode.Visible;                    
                }
                return Unit.Default;
            };
            return AsyncValue.DeferredStart(onExecute, _dispatcher);
        }

        public IAsyncValue<Unit> Close( PopupDisplayStrategy popup )
        {
            Func<Unit> onExecute = () =>
            {
                lock( Popups )
                {
                    InnerClose( popup );
                }
                return Unit.Default;
            };
            return AsyncValue.DeferredStart( onExecute, _dispatcher );            
        }

        public IAsyncValue<Unit> CloseCurrent()
        {
            Func<Unit> onExecute = () =>
            {
                lock( Popups )
                {
                    // First throws InvalidOperationException when no popup is visible, for example
                    // when the list is empty or every popup is hidden.
                    InnerClose( Popups.First( p => p.Mode == PopupDisplayStrategy.DisplayMode.Visible ) );
                }
                return Unit.Default;
            };
            return AsyncValue.DeferredStart( onExecute, _dispatcher );
        }

        private void InnerClose( PopupDisplayStrategy popup )
        {
            popup.Mode = PopupDisplayStrategy.DisplayMode.Closed;
            Popups.Remove( popup );
            // Example: with A then B open, closing B shows A again; closing A while B is visible
            // leaves B as it is; once the list is empty, Unlock runs.
            if( Popups.Count > 0 )
            {
                if (Popups.None(p => p.Mode == PopupDisplayStrategy.DisplayMode.Visible))
                {
                    Popups.Last().Mode = PopupDisplayStrategy.DisplayMode.Visible;
                }
            } else
            {
                Unlock();
            }
        }


        protected abstract void Lock();
        protected abstract void Unlock();

    }
}
