/*
 * Builds database connections from a named entry in the application's configuration file. The
 * entry's provider name selects an ADO.NET provider factory, which creates a connection; that
 * connection receives the entry's connection string and is returned unopened.
 */
using System;
using System.Configuration;
using System.Data.Common;
using ApplicationFramework.DAL;

namespace Bradatro.DAL
{
    public class ConfigurationConnectionFactory : IConnectionFactory
    {
        private readonly string _connectionStringName;

        public ConfigurationConnectionFactory( string connectionStringName )
        {
            _connectionStringName = connectionStringName;
        }

        public DbConnection Create()
        {
            ConnectionStringSettings connectionString = ConfigurationManager.ConnectionStrings[_connectionStringName];

            // A name with no matching entry stops here with a clear message. Without this check,
            // reading ProviderName below would fail with a null reference.
            if ( connectionString == null )
            {
                throw new InvalidOperationException( "No connectionstring defined in configuration" );
            }

            DbProviderFactory factory = DbProviderFactories.GetFactory( connectionString.ProviderName );
            DbConnection connection = factory.CreateConnection();

            // The base DbProviderFactory.CreateConnection returns null, so a provider that doesn't
            // override it is caught here.
            if ( connection == null )
            {
                throw new InvalidOperationException( "Factory didn't return valid connection." );
            }

            connection.ConnectionString = connectionString.ConnectionString;

            return connection;
        }
    }
}
