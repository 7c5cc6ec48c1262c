/*
 * Creates a new database, either through the upgrade path or directly from the data model. The
 * direct path runs the DBMS-specific initialization script generated from the model. It then marks
 * every selected DbUp script as already executed, so a later upgrade starts from the current
 * script set instead of replaying it against a schema that already exists.
 */
using Oblatec.Core.DataAccess;
using Oblatec.Core.DataAccess.Adapters;
using Oblatec.Core.DataAccess.Model.CodeGen;
using Oblatec.Core.Infrastructure;
using System;

namespace Oblatec.DbUp.Commands
{
    public class NewDbCommand: Command
    {
        public NewDbCommand(Options options): base(options)
        {
        }

    public override bool Execute()
    {
      // With migrations requested, the whole job goes to UpgradeCommand, and its result and any
      // exceptions pass straight through.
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

      // An unrecognised DBMS throws before any connection work, as in the upgrade command.
      switch(_options.DBMS)
      {
        case "SQLITE":
          using (var adapter = new SqliteAdapter(settings, _options.Model, null))
          {
            var codegen = new DatamodelCodegenSqlite(settings);
            // SQLite gets the whole initialization script in one ExecuteNonQuery call, while SQL
            // Server goes through ExecuteMultiStatementSql.
            adapter.ExecuteNonQuery(codegen.InitializeDatabase(_options.Model));

            Upgrader.GetSqliteUpgrader(_options).LogToConsole().Build().MarkAsExecuted();
          }
          break;
        case "SQLSERVER":
          using (var adapter = new SqlServerAdapter(settings, _options.Model, null))
          {
            var codegen = new DatamodelCodegenSqlServer(settings);
            adapter.ExecuteMultiStatementSql(codegen.InitializeDatabase(_options.Model));
            Upgrader.GetSqlServerUpgrader(_options).LogToConsole().Build().MarkAsExecuted();
          }
          break;
        default:
          throw new Exception("Unknown adapter: " + _options.DBMS);
      }

      return true;
    }
  }
}
