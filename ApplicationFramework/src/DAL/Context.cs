/*
 * Entity Framework context over a connection supplied by the caller. Entity configurations are
 * resolved through a service locator and added when the model is built. Getting a set opens the
 * connection on demand and, when an isolation level was given, starts one transaction. Close
 * saves, then commits or rolls back, closes the connection and can also dispose it. One lock
 * serialises opening, closing and ObjectContext creation.
 */
namespace ApplicationFramework.DAL
{
    using CommonServiceLocator;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.Common;
    using System.Data.Entity;
    using System.Data.Entity.Infrastructure;
    using System.Data.Entity.Core.Objects;
    using System.Linq;
    using velneNex.Umbrella;

    public class Context : DbContext
    {
        /// <summary>
        /// Configuration types to resolve; their resolved objects are cached in
        /// _configurationIntances.
        /// </summary>
        private readonly IEnumerable<Type> _configurations;
        private readonly IsolationLevel? _isolationLevel;
        private readonly IServiceLocator _serviceLocator;
        /// <summary>
        /// Non-null only while a transaction started by OpenIfNeeded is pending; Close commits or
        /// rolls it back and then clears it.
        /// </summary>
        private DbTransaction _transaction;
        private ObjectContext _context;
        private IEnumerable<object> _configurationIntances;
        private readonly object _gate = new object();

        public Context(DbConnection connection, IEnumerable<Type> configurations, IsolationLevel? isolationLevel, IServiceLocator serviceLocator)
            : base(connection, contextOwnsConnection: false)
        {
            _configurations = configurations;
            _isolationLevel = isolationLevel;
            _serviceLocator = serviceLocator;

            // With lazy loading off, navigation properties stay empty unless they are loaded
            // explicitly, for example with Include.
            this.Configuration.LazyLoadingEnabled = false;
            this.Configuration.AutoDetectChangesEnabled = true;
        }

        /// <summary>
        /// This hides DbContext.Set rather than overriding it, so only calls made through a
        /// Context-typed reference open the connection and start the transaction.
        /// </summary>
        public new IDbSet<T> Set<T>() where T : class
        {
            this.OpenIfNeeded();
            
            return base.Set<T>();
        }

        public ObjectContext ObjectContext
        {
            get
            {
                lock (_gate)
                {
                    return Lazy.Get(ref _context, () => ((IObjectContextAdapter)this).ObjectContext);

                }
            }
        }

        public IEnumerable<object> ConfigurationInstances
        {
            get
            {
                // ToArray materialises the resolved objects, so enumerating them again does not
                // ask the locator for new instances.
                return Lazy.Get(ref _configurationIntances, () => _configurations.Select(c => _serviceLocator.GetInstance(c)).ToArray());
            }
        }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            base.OnModelCreating(modelBuilder);

            // Dynamic dispatch picks the Configurations.Add overload that matches each
            // configuration object's concrete runtime type.
            foreach(dynamic configuration in this.ConfigurationInstances)
                modelBuilder.Configurations.Add(configuration);
        }

        private void OpenIfNeeded()
        {
            lock (_gate)
            {
                // With an isolation level, the connection is opened and the transaction begun
                // together, once. Later calls see the stored transaction and do nothing.
                if (_isolationLevel.HasValue)
                {
                    if (_transaction == null)
                    {
                        this.ObjectContext.Connection.Open();
                        _transaction = this.ObjectContext.Connection.BeginTransaction(_isolationLevel.Value);
                    }
                }
                else
                {
                    // Without a transaction, the connection is opened again whenever it is not
                    // open, for example after a Close that kept the context.
                    if (this.ObjectContext.Connection.State != ConnectionState.Open)
                    {
                        this.ObjectContext.Connection.Open();
                    }
                }
            }
        }

        public void Close(bool saveChanges)
        {
            this.Close(saveChanges, true);
        }

        public void Close(bool saveChanges, bool disposeContext)
        {
            lock (_gate)
            {
                if (saveChanges)
                {
                    // If saving fails, a nested Close rolls back and closes the connection. The
                    // original exception is then rethrown. The lock allows this re-entry on the
                    // same thread.
                    try
                    {
                        this.SaveChanges();
                    }
                    catch
                    {
                        this.Close(false, disposeContext);
                        throw;
                    }
                }

                if (_transaction != null)
                {
                    if (saveChanges)
                    {
                        _transaction.Commit();
                    }
                    else
                    {
                        _transaction.Rollback();
                    }

                    // Clearing the field lets a later Set call on a kept context begin a new
                    // transaction.
                    _transaction = null;
                }

                if (this.ObjectContext.Connection.State == ConnectionState.Open)
                {
                    this.ObjectContext.Connection.Close();
                }

                // The connection is disposed here because the context was built without owning it.
                if (disposeContext)
                {
                    this.ObjectContext.Connection.Dispose();
                    this.ObjectContext.Dispose();
                }
            }
        }
    }

    public static class ContextFactoryExtensions
    {
        /// <summary>
        /// Generic shortcut that passes typeof(T) to the factory's RegisterConfiguration.
        /// </summary>
        public static void RegisterConfiguration<T>(this IContextFactory contextFactory)
        {
            contextFactory.RegisterConfiguration(typeof(T));
        }
    }
}
