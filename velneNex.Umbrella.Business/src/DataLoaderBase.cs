/*
 * Subclasses implement Load by calling Load<T>(), which resolves each LoaderBase from the service
 * locator and runs it in call order.
 */
using CommonServiceLocator;

namespace velneNex.Umbrella.Business
{
    public abstract class DataLoaderBase : Injectable, IDataLoader
    {
        public abstract void Load();

        protected virtual void Load<T>() where T : LoaderBase
        {
            var loader = ServiceLocator.GetInstance<T>();
            loader.Load();
        }
    }
   
}
