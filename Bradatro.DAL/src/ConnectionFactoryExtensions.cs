/*
 * Wraps any connection factory so that SQL Server Compact files named with |DataDirectory| are
 * placed under the user's application data folder, optionally in a per-application subfolder.
 */
using System;
using System.Data.SqlServerCe;
using ApplicationFramework.DAL;
using velneNex.Umbrella;
using velneNex.Umbrella.Extensions;

namespace Bradatro.DAL
{
    public static class ConnectionFactoryExtensions
    {
        public static IConnectionFactory SqlCeToApplicationData( this IConnectionFactory factory, string applicationName )
        {
            return new SqlCeApplicationDataConnectionFactory( factory, applicationName );
        }

        public static IConnectionFactory SqlCeToApplicationData( this IConnectionFactory factory )
        {
            // Path.Combine skips an empty segment, so the file lands directly in the application
            // data directory.
            return new SqlCeApplicationDataConnectionFactory( factory, String.Empty );
        }
    }
}
