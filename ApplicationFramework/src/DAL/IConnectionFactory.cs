/*
 * Declares a factory whose Create returns an ADO.NET DbConnection.
 */
using System.Data.Common;
using System.Data.Entity.Core.EntityClient;

namespace ApplicationFramework.DAL
{
    public interface IConnectionFactory
    {
        DbConnection Create();
    }
}
