/*
 * Pairs an application mode with a service locator and a redirect page. Equality and hash use only
 * Mode.
 */
using CommonServiceLocator;

namespace Bradatro.Presentation.Shell
{
    public class ApplicationMode
    {
        /// <summary>
        /// LoggedOut/LoggedIn are the names the application uses for SignedOut/SignedIn;
        /// Uninitialized (no user yet) is treated as signed out.
        /// </summary>
        public enum AppMode { SignedOut, Wizard, FirstUx, SignedIn, WizardCompleted, LoggedOut = SignedOut, LoggedIn = SignedIn, Uninitialized = SignedOut }

        public ApplicationMode(AppMode mode, IServiceLocator serviceLocator, ApplicationPages redirectPage)
        {
            Mode = mode;
            ServiceLocator = serviceLocator;
            RedirectPage = redirectPage;
        }

        public IServiceLocator ServiceLocator { get; private set; }
        public AppMode Mode { get; private set; }
        public ApplicationPages RedirectPage { get; private set; }

        /// <summary>
        /// Instances with the same Mode are equal even when RedirectPage or ServiceLocator differ;
        /// because of the aliases, LoggedIn also equals SignedIn.
        /// </summary>
        public override bool Equals(object obj)
        {
            var other = obj as ApplicationMode;

            return other != null && Mode.Equals(other.Mode);
        }

        public override int GetHashCode()
        {
            return Mode.GetHashCode();
        }
    }
}
