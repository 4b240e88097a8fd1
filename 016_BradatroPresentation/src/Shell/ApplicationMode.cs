using CommonServiceLocator;

namespace Bradatro.Presentation.Shell
{
    /// <summary>
    /// Equality and hash use Mode only; two instances with different redirect pages or service
    /// locators compare equal, so a change of RedirectPage alone is not seen as a new mode.
    /// </summary>
    public class ApplicationMode
    {
        public enum AppMode { SignedOut, Wizard, FirstUx, SignedIn }

        public ApplicationMode(AppMode mode, IServiceLocator serviceLocator, ApplicationPages redirectPage)
        {
            Mode = mode;
            ServiceLocator = serviceLocator;
            RedirectPage = redirectPage;
        }

        public IServiceLocator ServiceLocator { get; private set; }
        public AppMode Mode { get; private set; }
        public ApplicationPages RedirectPage { get; private set; }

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
