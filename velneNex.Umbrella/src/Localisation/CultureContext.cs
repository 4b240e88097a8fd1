using System;
using System.Globalization;
using System.Threading;

namespace velneNex.Umbrella.Localisation
{
    /// <summary>
    /// Sets the culture and UI culture of the current thread until disposed, then puts the previous
    /// ones back; dispose it on the same thread.
    /// </summary>
    public sealed class CultureContext : IDisposable
    {
        private readonly CultureInfo _previousCulture;
        private readonly CultureInfo _previousUICulture;

        public CultureContext(CultureInfo culture)
        {
            var thread = Thread.CurrentThread;
            _previousCulture = thread.CurrentCulture;
            _previousUICulture = thread.CurrentUICulture;
            thread.CurrentCulture = culture;
            thread.CurrentUICulture = culture;
        }

        public void Dispose()
        {
            var thread = Thread.CurrentThread;
            thread.CurrentCulture = _previousCulture;
            thread.CurrentUICulture = _previousUICulture;
        }
    }
}
