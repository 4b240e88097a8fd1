// Replaces System.Data.SqlServerCe.SqlCeProviderFactory of Microsoft SQL Server Compact 4.0, the ADO.NET provider registered
// as "System.Data.SqlServerCe.4.0" in the system.data DbProviderFactories configuration.
using System.Data.Common;

namespace System.Data.SqlServerCe
{
    public sealed class SqlCeProviderFactory : DbProviderFactory
    {
        public static readonly SqlCeProviderFactory Instance = new SqlCeProviderFactory();

        public override DbConnection CreateConnection()
        {
            return new SqlCeConnection();
        }
    }
}
