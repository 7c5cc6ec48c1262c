/*
 * Defines the single entry point that a demo setup class implements to seed the database from the
 * services it is given.
 */
using Oblatec.Core.DataAccess.Managers;
using Oblatec.Core.DataAccess.Model;
using Oblatec.Core.Infrastructure;
using Oblatec.Core.Infrastructure.UserManagement;
using Oblatec.Core.Registry;
using Oblatec.Core.Settings;

namespace Oblatec.Demo.DemoManager
{
    public interface IDemoSetup
    {
       void InitializeDatabase(IDataAccessManager dam, Datamodel model, IoCFactory ioc, ICurrentUserAccessor currentUserAccessor, SettingsRepository settings);
    }
}
