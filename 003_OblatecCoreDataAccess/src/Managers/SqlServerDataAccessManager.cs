/*
 * Binds the shared data access manager base to SQL Server: the constructor passes its dependencies
 * to the base, and adapter creation builds a SqlServerAdapter from those stored settings, model
 * and user accessor.
 */
using Rebus.Bus;
using Oblatec.Core.DataAccess.Adapters;
using Oblatec.Core.DataAccess.Model;
using Oblatec.Core.Infrastructure;

namespace Oblatec.Core.DataAccess.Managers
{
    public class SqlServerDataAccessManager : DataAccessManagerBase
    {
        public SqlServerDataAccessManager(IBus bus, Datamodel model, OblatecSettings settings, ICurrentUserAccessor currentUserAccessor) : base(bus, model, settings, currentUserAccessor)
        {
        }

        /// <summary>
        /// Each call builds a new adapter, which the caller then owns and disposes, as
        /// DatasetQueryRunner does.
        /// </summary>
        public override IDatabaseAdapter CreateAdapter() => new SqlServerAdapter(_settings, _model, _currentUserAccessor);
    }
}
