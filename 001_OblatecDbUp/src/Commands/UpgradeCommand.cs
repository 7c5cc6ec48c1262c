/*
 * Brings an existing database up to the data model. After the optional DbUp scripts, it adds
 * missing tables and columns and rebuilds triggers, indices and sequences. It then checks the
 * result against the model, recreates views and re-seeds data. Execute picks the DBMS-specific
 * DbUp builder, adapter and code generator, and runs the schema steps on that one adapter, inside
 * a transaction except on SQLite. Any failing step throws, rolls back that transaction and
 * disposes the adapter; success returns true.
 */
using DbUp;
using DbUp.Engine;
using Oblatec.Core.DataAccess;
using Oblatec.Core.DataAccess.Adapters;
using Oblatec.Core.DataAccess.Model;
using Oblatec.Core.DataAccess.Model.CodeGen;
using static Oblatec.Core.DataAccess.Model.Datamodel;
using Oblatec.Core.Infrastructure;
using System;
using System.Linq;
using System.Text;

namespace Oblatec.DbUp.Commands
{
    public class UpgradeCommand : Command
    {
        public UpgradeCommand(Options options) : base(options)
        {
        }

    public override bool Execute()
    {
            IDatamodelCodegenDatabase codegen;
      var settings = new OblatecSettings()
      {
        ConnectionString = _options.ConnectionString,
        Instance = new OblatecSettings.InstanceSettings()
        {
          URIBase = _options.URIBase
        }
      };
      global::DbUp.Builder.UpgradeEngineBuilder upgradeEngineBuilder = null;
      IDatabaseAdapter adapter = null;
      // An unknown DBMS throws here before any connection work.
      switch (_options.DBMS)
      {   
        case "SQLITE":
          upgradeEngineBuilder = Upgrader.GetSqliteUpgrader(_options);
          adapter = new SqliteAdapter(settings, _options.Model, null);
          codegen = new DatamodelCodegenSqlite(settings);
                    break;
        case "SQLSERVER":
          upgradeEngineBuilder = Upgrader.GetSqlServerUpgrader(_options);
          adapter = new SqlServerAdapter(settings, _options.Model, null);
          codegen = new DatamodelCodegenSqlServer(settings);
                    break;
        default:
                    throw new Exception("Unknown adapter: " + _options.DBMS);
      }

      try
      {
        // SQLite runs without an adapter transaction; the same test guards the commit and the
        // rollback, so they only touch a transaction that was begun.
        if (_options.DBMS != "SQLITE")
        {
          adapter.BeginTransaction();
        }

        if (_options.OblatecDatamodel)
        {
          Write("Run upgrade-scripts");
          // DbUp runs only the embedded scripts its journal has not yet recorded; a failed result
          // is turned into an exception so the catch below rolls back.
          DatabaseUpgradeResult result = upgradeEngineBuilder.LogToConsole().Build().PerformUpgrade();
          if (!result.Successful)
          {
            throw new CommandException("An error occurred during DbUp upgrade", result.Error);
          }
        }
        
        //Add tables and columns as necessary
        Write("Add tables and columns dynamically");
        // Compares the model with the tables as they are before any dynamic change. Errors list
        // existing columns that cannot be changed to match the model and stop the run before
        // anything is added.
        var differences = new DatamodelDifferences(_options.Model, adapter.LoadDatabaseTables(), _options.DBMS, adapter);
        if (differences.Errors.Any())
        {
          // The first error follows the header's CRLF and later ones are joined with a newline and
          // two spaces, e.g. errors a and b give "...:\r\na\n  b".
          throw new CommandException("Some of the existing columns cannot be upgraded:\r\n" + string.Join("\n  ", differences.Errors));
        }
        (new DynamicUpgrade(adapter, codegen, differences, _options.Model)).Execute();


        //Create all triggers
        Write("Re-create all triggers");
        // Triggers and indices are regenerated for all model tables on every run; an empty script
        // means there is nothing to create and is skipped.
        var triggerSql = codegen.GenerateAuditTriggers(_options.Model.Tables);
        if (!string.IsNullOrEmpty(triggerSql))
        {
          adapter.ExecuteMultiStatementSql(triggerSql);
        }

        //Create all indices
        Write("Re-create all indices");
        var indexSql = codegen.GenerateIndices(_options.Model.Tables);
        if (!string.IsNullOrEmpty(indexSql))
        {
          adapter.ExecuteMultiStatementSql(indexSql);
        }

        //Add sequences
        if (_options.Model.Sequences.Any())
        {
          Write("Update sequences");
          // Select is lazy, so string.Join produces one UpsertSequence snippet per sequence,
          // concatenated with nothing between them.
          var sql = _options.Model.Sequences.Select(s => codegen.UpsertSequence(s));
          adapter.ExecuteMultiStatementSql(string.Join("", sql));
        }

        //Check columns
        Write("Check for datamodel compatibility");
        // Tables are read again so the check sees the columns added above; any table or column
        // still missing or differing is collected into one report.
        var tables = adapter.LoadDatabaseTables();
        var diff = new DatamodelDifferences(_options.Model, tables, _options.DBMS, adapter);

        if (!diff.AreCompatible)
        {
          var builder = new StringBuilder();

          if (diff.MissingTables.Any())
          {
            builder.AppendLine("The following tables are missing: " + string.Join(", ", (diff.MissingTables.Select(x => x.FullName))));
          }

          if (diff.MissingColumns.Any())
          {
            builder.AppendLine("The following columns are missing: " + string.Join(", ", (diff.MissingColumns.Select(x => x.Name + "[" + x.Table.FullName + "]"))));
          }

          if (diff.DifferentColumns.Any())
          {
            builder.AppendLine("The following columns are not the same:");
            foreach (var t in diff.DifferentColumns)
            {
              // Item1 is the column found in the database and Item2 the one the model expects,
              // matching the Actual and Expected labels.
              builder.AppendLine("Table: " + t.Item1.Table);
              builder.AppendLine("  Actual:");
              builder.AppendLine("    " + t.Item1);
              builder.AppendLine("  Expected:");
              builder.AppendLine("    " + t.Item2);
            }
          }

          throw new CommandException("Database mismatch:\r\n" + builder.ToString());
        }

        Write("Re-create all views");
        // Views are generated only once the compatibility check above has passed.
        var viewSql = codegen.GenerateViews(_options.Model.Views);
        if (!string.IsNullOrEmpty(viewSql))
        {
          adapter.ExecuteMultiStatementSql(viewSql);
        }


        // Seed data is loaded only for the built-in data model, the same condition that gates the
        // DbUp scripts.
        if (_options.OblatecDatamodel)
        {
          Write("Re-seed data");
          //Load data
                    string seedSql = codegen.InsertSeedData();
                    if (!string.IsNullOrEmpty(seedSql))
          {
            adapter.ExecuteMultiStatementSql(seedSql);
          }
        }

        if (_options.DBMS != "SQLITE")
          adapter.CommitTransaction();
            }
      catch
      {
        if (_options.DBMS != "SQLITE")
          adapter.RollbackTransaction();
        // The bare throw keeps the original stack trace for the caller's handler.
        throw;
      }
      finally
      {
        // The adapter is disposed on both success and failure, after the commit or rollback has
        // run.
        adapter.Dispose();
      }

      // Reached only when every step succeeded; failures leave as exceptions, never as false.
      return true;
    }
    }
}
