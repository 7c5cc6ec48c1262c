/*
 * Builds DbUp upgrade engines for SQLite or SQL Server from the connection string. Each loads the
 * embedded scripts of this assembly whose resource names start with the generic prefix or that
 * engine's own prefix. Callers add logging, build the engine, and then run or mark the scripts.
 */
using DbUp;
using DbUp.Builder;
using Oblatec.Core.DataAccess;
using Oblatec.Core.DataAccess.Model.CodeGen;
using System;
using System.Data.SqlClient;
using System.Reflection;

namespace Oblatec.DbUp
{
  class Upgrader
  {
    public static UpgradeEngineBuilder GetSqliteUpgrader(Options options)
    {
            return DeployChanges.To.SqliteDatabase(options.ConnectionString)
              .WithScriptsEmbeddedInAssembly(GetAssembly(), filename => IsGeneric(filename) || filename.StartsWith("Ixvino.DbUp.Scripts.Sqlite"));
    }

    public static UpgradeEngineBuilder GetSqlServerUpgrader(Options options)
    {        
            // Only the SQL Server builder asks DbUp for a transaction; the SQLite builder keeps
            // DbUp's default.
            return DeployChanges.To.SqlDatabase(options.ConnectionString)
            .WithTransaction()
            
            .WithScriptsEmbeddedInAssembly(GetAssembly(), filename => IsGeneric(filename) || filename.StartsWith("Ixvino.DbUp.Scripts.SqlServer"));
    }

    private static Assembly GetAssembly()
    {
      return typeof(Upgrader).GetTypeInfo().Assembly;
    }

    private static bool IsGeneric(string filename) { return filename.StartsWith("Ixvino.DbUp.Scripts.Generic");}
  }
}
