/*
 * Turns key-up events on a UI element into an observable stream that emits a Unit for each release
 * of WaitedKey.
 */
using System;
using System.Linq;
using System.Windows.Input;
using System.Windows;
using velneNex.Umbrella.Extensions;
using System.Reactive.Linq;

namespace velneNex.Umbrella.Views.Localization
{
    internal class KeyboardBehavior
    {
        public bool HandledEventsToo { get; set; }

        public Key WaitedKey { get; set; }

        public IObservable<System.Reactive.Unit> Attach(UIElement element)
        {
            // WaitedKey is read for each event, so changing it after Attach affects later key-ups.
            return
                KeyUpObservable(element)
                    .Where(args => args.EventArgs.Key == WaitedKey)
                    .Select(_ => new System.Reactive.Unit());
                    
        }

        private IObservable<System.Reactive.EventPattern<KeyEventArgs>> KeyUpObservable(UIElement element)
        {
            // The handler is added on subscribe and removed on dispose. HandledEventsToo is read
            // when subscribing, and lets key-ups already marked handled still reach the stream.
            return Observable.FromEventPattern<KeyEventHandler, KeyEventArgs>(
                h => new KeyEventHandler(h.Invoke),
                h => element.AddHandler(UIElement.KeyUpEvent, h, HandledEventsToo),
                h => element.RemoveHandler(UIElement.KeyUpEvent, h)
                );
        }
    }
}
