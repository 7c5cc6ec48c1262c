using Microsoft.Data.Sqlite;
using Microsoft.Extensions.Caching.Memory;
using Oblatec.Core.DataAccess;
using Oblatec.Core.DataAccess.Adapters;
using Oblatec.Core.Infrastructure;
using Oblatec.Core.DataAccess.Model;

namespace Oblatec.Core.DataAccess.Managers
{
    public interface IDataAccessManager
    {
        /// <summary>
        /// Returns a new adapter. The caller owns it and must dispose it.
        /// </summary>
        IDatabaseAdapter CreateAdapter();
        /// <summary>
        /// Creates an IDbContext using EF Core for the purpose of allowing EF to work with the controller endpoints. Use the IDbContext for System.Linq.Expression queries that can be auto-converted into SQL.
        /// </summary>
        /// <returns>an IDbContext via Entity Framework to be used with database queries.</returns>
        OblatecDBContext CreateEFContext();
    }
}
