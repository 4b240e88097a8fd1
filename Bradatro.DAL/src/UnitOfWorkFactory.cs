/*
 * Creates one UnitOfWork per call, each with a new Context at the isolation level fixed at
 * construction (Module passes ReadCommitted). The mode only controls whether Flush and Complete
 * are allowed.
 */
using ApplicationFramework.DAL;
using CommonServiceLocator;

namespace Bradatro.DAL
{
    public class UnitOfWorkFactory : IUnitOfWorkFactory
    {
        private readonly IServiceLocator _serviceLocator;
        private readonly IContextFactory _contextFactory;

        public UnitOfWorkFactory( IServiceLocator serviceLocator, IContextFactory contextFactory, System.Data.IsolationLevel isolationLevel )
        {
            _serviceLocator = serviceLocator;
            _contextFactory = contextFactory;
            _isolationLevel = isolationLevel;
        }

        private readonly System.Data.IsolationLevel _isolationLevel;

        public IUnitOfWork Create( WorkMode mode )
        {
            return new UnitOfWork( _serviceLocator, mode, _contextFactory.Create( _isolationLevel ) );
        }
    }
}
