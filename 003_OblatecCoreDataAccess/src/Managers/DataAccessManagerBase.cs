/*
 * Hands out database access objects. The base class keeps the bus, settings, current-user accessor
 * and datamodel given to its constructor. Each CreateEFContext call builds a new EF context from
 * the first three of these, and CreateAdapter is left to subclasses. The SQLite subclass answers
 * with a SqliteAdapter built from the settings, model and user accessor.
 */
using Newtonsoft.Json;
using Rebus.Bus;
using Rebus.Messages;
using Oblatec.Core.DataAccess.Adapters;
using Oblatec.Core.DataAccess.Model;
using Oblatec.Core.Infrastructure;

namespace Oblatec.Core.DataAccess.Managers
{
    public abstract class DataAccessManagerBase : IDataAccessManager
    {
        private readonly IBus _bus;
        protected readonly OblatecSettings _settings;
        protected readonly ICurrentUserAccessor _currentUserAccessor;
        protected readonly Datamodel _model;

        protected DataAccessManagerBase(IBus bus, Datamodel model, OblatecSettings settings, ICurrentUserAccessor currentUserAccessor)
        {
            _bus = bus;
            _settings = settings;
            _currentUserAccessor = currentUserAccessor;
            _model = model;
        }

        public abstract IDatabaseAdapter CreateAdapter();

        /// <summary>
        /// The bus reaches only the EF context, never an adapter; the datamodel goes only to
        /// adapters.
        /// </summary>
        public OblatecDBContext CreateEFContext()
        {
            return new OblatecDBContext(_bus, _settings, _currentUserAccessor);
        }
    }

    public class SqliteDataAccessManager : DataAccessManagerBase
    {
        public SqliteDataAccessManager(IBus bus, Datamodel model, OblatecSettings settings, ICurrentUserAccessor currentUserAccessor) : base(bus, model, settings, currentUserAccessor) { }

        public override IDatabaseAdapter CreateAdapter()
        {
            return new SqliteAdapter(_settings, _model, _currentUserAccessor);
        }
    }
}
