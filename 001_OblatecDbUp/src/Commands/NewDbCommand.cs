using Oblatec.Core.DataAccess;
using Oblatec.Core.DataAccess.Adapters;
using Oblatec.Core.DataAccess.Model.CodeGen;
using Oblatec.Core.Infrastructure;

namespace Oblatec.DbUp.Commands
{
    public class NewDbCommand: Command
    {
        public NewDbCommand(Options options): base(options)
        {
        }

    public override bool Execute()
    {
      // With migrations the new database is built exactly like an upgrade of an empty one.
      if(_options.UseMigrationsForNewDatabase)
        return new UpgradeCommand(_options).Execute();
      return CreateFromScratch();
    }

    private bool CreateFromScratch()
    {
      var settings = new OblatecSettings()
      {
        ConnectionString = _options.ConnectionString,
        Instance = new OblatecSettings.InstanceSettings()
        {
          URIBase = _options.URIBase
        }
      };

      // An unrecognised DBMS matches no case, so nothing is created and true is still returned.
      switch(_options.DBMS)
      {
        case "SQLITE":
          using (var adapter = new SqliteAdapter(settings, _options.Model, null))
          {
            var codegen = new DatamodelCodegenSqlite(settings);
            // The schema comes straight from the model, so the migration scripts are only marked
            // as executed. A later upgrade then runs only scripts added after this.
            adapter.ExecuteNonQuery(codegen.InitializeDatabase(_options.Model));

            Upgrader.GetSqliteUpgrader(_options).LogToConsole().Build().MarkAsExecuted();
          }
          break;
        case "SQLSERVER":
          using (var adapter = new SqlServerAdapter(settings, _options.Model, null))
          {
            var codegen = new DatamodelCodegenSqlServer(settings);
            // SQL Server uses the multi-statement call, where SQLite above uses a single
            // ExecuteNonQuery.
            adapter.ExecuteMultiStatementSql(codegen.InitializeDatabase(_options.Model));
            Upgrader.GetSqlServerUpgrader(_options).LogToConsole().Build().MarkAsExecuted();
          }
          break;
      }

      return true;
    }
  }
}
