using CommonServiceLocator;
using global::Unity;

namespace velneNex.Umbrella
{
    /// <summary>
    /// Gets its service locator by property injection (BuildUp) or by assignment; OnInjected runs
    /// each time a new locator is set.
    /// </summary>
    public abstract class Injectable : IServiceLocatorProvider
    {
        private IServiceLocator _serviceLocator;

        [Dependency]
        public virtual IServiceLocator ServiceLocator
        {
            get { return _serviceLocator; }
            set
            {
                // BuildUp sets an overridden property once per declaration; the same locator
                // again injects nothing new.
                if (ReferenceEquals(_serviceLocator, value))
                    return;
                _serviceLocator = value;
                OnInjected();
            }
        }

        public IUnityContainer Container
        {
            get { return ServiceLocator.GetInstance<IUnityContainer>(); }
        }

        protected virtual void OnInjected()
        {
        }
    }
}
