/*
 * Defines a disposable unit of work that also provides a service locator.
 */
using System;
using velneNex.Umbrella;

namespace ApplicationFramework.DAL
{
    public interface IUnitOfWork : IDisposable, IServiceLocatorProvider
    {
        void Flush();

        void Complete();
    }
}
