/*
 * Holds the current culture and publishes changes to it. Setting Current pushes the value into a
 * subject, and the subscription made in the constructor keeps it if it is supported or otherwise
 * replaces it with the nearest supported culture or the fallback. It then stores the result and
 * applies it to the thread's culture and UI culture. CultureInfos replays the stored value on the
 * dispatcher scheduler, followed by later pushes. Disposing removes the subscription, so later
 * sets of Current no longer change the stored value.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using CommonServiceLocator;
using velneNex.Umbrella.Extensions;
using velneNex.Umbrella.Logging;

namespace velneNex.Umbrella.Presentation.Localization
{
    public class CultureProvider : ICultureProvider, IDisposable
    {
        private readonly ISubject<CultureInfoDecorator> cultureInfos = new Subject<CultureInfoDecorator>();
        private readonly IScheduler _dispatcherScheduler = DispatcherScheduler.Instance;
        private CultureInfoDecorator current;
        private CompositeDisposable _subscriptions;

        public CultureProvider(IServiceLocator serviceLocator, ISupportedCulturesRegistry supportedCultures)
        {
            SupportedCultures = supportedCultures;
            ServiceLocator = serviceLocator;
            // Until Current is first set, current stays null, and CultureInfos starts with null.
            cultureInfos
                .Select(culture => SupportedCultures.IsSupported(culture) ? culture : SupportedCultures.GetNearest(culture))
                .Subscribe(
                    cid =>
                    {
                        current = cid;

                        // A plain Subject calls its observers on the thread that calls OnNext, so
                        // only the thread that sets Current gets these cultures.
                        Thread.CurrentThread.CurrentCulture = cid.CultureInfo;
                        Thread.CurrentThread.CurrentUICulture = cid.CultureInfo;
                    },
                    err =>
                    {
                        Debugger.Break();
                    }
                ).DisposeWith(Subscriptions);
        }

        public ISupportedCulturesRegistry SupportedCultures
        {
            get;
            private set;
        }

        public IServiceLocator ServiceLocator
        {
            get;
            private set;
        }

        public bool IsCurrentAutoSelected
        {
            get;
            private set;
        }

        public CultureInfoDecorator Current
        {
            get
            {
                return current;
            }
            set
            {
                // IsCurrentAutoSelected is only ever set to false in this class.
                IsCurrentAutoSelected = false;
                cultureInfos.OnNext(value);
            }
        }

        public IObservable<CultureInfoDecorator> CultureInfos
        {
            get
            {
                // current is read when this getter runs, not when a subscriber attaches, so a
                // subscription made later can start with a stale value.
                return cultureInfos.StartWith(_dispatcherScheduler, current);
            }
        }

        protected CompositeDisposable Subscriptions
        {
            get
            {
                return Lazy.Get(ref _subscriptions, () => new CompositeDisposable());
            }
        }

        #region Dispose

        ~CultureProvider()
        {
            this.Dispose(false);
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Used by both Dispose and the finalizer; the disposing flag is not consulted.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            _subscriptions.SafeDispose();
            _subscriptions = null;
        }

        #endregion
    }
}
