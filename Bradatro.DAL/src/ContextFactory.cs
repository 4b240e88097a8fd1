/*
 * Creates Context instances for one database. Each instance gets a fresh connection from
 * ConnectionFactory, the configuration types registered here and the service locator. The static
 * constructor installs a process-wide Entity Framework initializer for Context: create-if-missing,
 * wrapped by each decorator in InitializerDecorators.
 */
using System;
using System.Collections.Generic;
using System.Data;
using ApplicationFramework.DAL;
using CommonServiceLocator;
using System.Linq;
using System.Data.Entity;

namespace Bradatro.DAL
{
    public class ContextFactory : IContextFactory
    {
        /// <summary>
        /// Decorators wrap in list order, so the last entry is outermost. Editing the list affects
        /// only later SetDatabaseInitilizer calls.
        /// </summary>
        public static List<Func<IDatabaseInitializer<Context>, IDatabaseInitializer<Context>>> InitializerDecorators { get; set; }

        static ContextFactory()
        {
            // Insert decorators in order
            InitializerDecorators = new List<Func<IDatabaseInitializer<Context>, IDatabaseInitializer<Context>>>()
            {
                i => new IndexInjector( i )
            };

            SetDatabaseInitilizer( new CreateDatabaseIfNotExists<Context>() );
        }

        public static void SetDatabaseInitilizer( IDatabaseInitializer<Context> initializer )
        {
            // Aggregate folds the list over the initializer: with [d1, d2], the result is
            // d2(d1(initializer)).
            Func<IDatabaseInitializer<Context>, IDatabaseInitializer<Context>> DecorateInitializer = i => InitializerDecorators.Aggregate( i, ( i1, decorator ) => decorator( i1 ) );
            // Database.SetInitializer is global per context type, so the last call here applies to
            // every ContextFactory in the process.
            Database.SetInitializer( DecorateInitializer( initializer ) );
        }

        private readonly IList<Type> _configurations = new List<Type>();
        private readonly IServiceLocator _serviceLocator;

        public ContextFactory( IServiceLocator serviceLocator, IConnectionFactory connectionFactory )
        {
            _serviceLocator = serviceLocator;
            ConnectionFactory = connectionFactory;
        }

        public IConnectionFactory ConnectionFactory { get; set; }

        public void RegisterConfiguration( Type type )
        {
            _configurations.Add( type );
        }

        public Context Create( IsolationLevel? isolationLevel )
        {
            // Every call creates a new connection and a new Context. The caller disposes them, as
            // UnitOfWork.Dispose does.
            return new Context( ConnectionFactory.Create(), _configurations, isolationLevel, _serviceLocator );
        }
    }
}
