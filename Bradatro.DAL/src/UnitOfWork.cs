/*
 * Scopes one Context to a piece of work. Its ServiceLocator lazily builds a child Unity container
 * that holds this context and maps IRepository<T> to Repository<T>, so repositories resolved
 * through it share the context. Flush saves pending changes, and Complete marks the work as
 * successful; both are refused in Read mode. Dispose runs once. It closes the context, passing
 * whether Complete was called, then disposes the context and any child container.
 */
using System;
using ApplicationFramework.DAL;
using CommonServiceLocator;
using Unity;
using Unity.Lifetime;
using velneNex.Umbrella;
using velneNex.Umbrella.Extensions;
using velneNex.Umbrella.Unity;
using System.Data.Entity;

namespace Bradatro.DAL
{
    public class UnitOfWork : IUnitOfWork, IServiceLocatorProvider
    {
        private readonly IServiceLocator _serviceLocator;
        private readonly WorkMode _mode;
        private readonly Context _context;       
        private NullableUnityServiceLocator _childServiceLocator;
        private bool _isDisposed;
        private bool _isCompleted;

        public UnitOfWork( IServiceLocator serviceLocator, WorkMode mode, Context context )
        {
            _serviceLocator = serviceLocator;
            _mode = mode;
            _context = context;
        }

        public IServiceLocator ServiceLocator
        {
            get
            {
                return Lazy.Get( ref _childServiceLocator, () =>
                {
                    var container = _serviceLocator.GetInstance<IUnityContainer>().CreateChildContainer();
                    container.AddNewExtension<UnityExtension>();
                    container.RegisterInstance( _context );
                    // HierarchicalLifetimeManager gives one repository per closed type in this
                    // child container, and disposes it with the container.
                    container.RegisterType( typeof( IRepository<> ), typeof( Repository<> ), new HierarchicalLifetimeManager() );

                    return new NullableUnityServiceLocator( container );
                } );
            }
        }

        public void Flush()
        {
            CheckDisposed();

            if ( _mode == WorkMode.Read )
            {
                throw new InvalidOperationException( "Cannot flush in read mode" );
            }

            _context.SaveChanges();
        }

        public void Complete()
        {
            CheckDisposed();

            if ( _mode == WorkMode.Read )
            {
                throw new InvalidOperationException( "Cannot complete in read mode" );
            }

            // Only recorded here; the flag takes effect in Dispose, where it is passed to
            // Context.Close.
            _isCompleted = true;
        }

        private void CheckDisposed()
        {
            if ( _isDisposed )
            {
                throw new ObjectDisposedException( "Unit of work disposed!" );
            }
        }

        public void Dispose()
        {
            // The lock makes a second, concurrent Dispose throw ObjectDisposedException rather
            // than close the context twice.
            lock ( this )
            {
                CheckDisposed();
                _isDisposed = true;
            }

            _context.Close( _isCompleted, true );
            _context.Dispose();

            // The child container exists only if ServiceLocator was read. Disposing it also
            // disposes the repositories it created.
            _childServiceLocator.Maybe( s => s.Container.Dispose() );
        }
    }
}
