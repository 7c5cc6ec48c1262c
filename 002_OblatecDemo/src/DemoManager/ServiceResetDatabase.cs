using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Extensions.DependencyInjection;
using Oblatec.Core.DataAccess.Adapters;
using Oblatec.Core.DataAccess.Managers;
using Oblatec.Core.DataAccess.Model;
using Oblatec.Core.DataAccess.Model.CodeGen;
using Oblatec.Core.Infrastructure;
using Oblatec.Core.Infrastructure.UserManagement;


namespace Oblatec.Demo.DemoManager
{
    public class ServiceResetDatabase
    {

        readonly IDataAccessManager _dam;
        readonly ICurrentUserAccessor _currentUserAccessor;
        readonly OblatecSettings _settings;
        readonly Datamodel _model;


        public ServiceResetDatabase(
            IDataAccessManager dam,
            ICurrentUserAccessor currentUserAccessor,
            OblatecSettings settings,
            Datamodel model
            )
        {
            this._dam = dam;
            this._currentUserAccessor = currentUserAccessor;
            this._settings = settings;
            this._model = model;
        }

        public void ResetGroups(List<string> groups)
        {
            // A table is selected when its Group equals any of the given names, ignoring case. An
            // empty list selects no tables.
            ResetTables(_model.Tables.Where(t => groups.Any(g => t.Group.Equals(g, StringComparison.InvariantCultureIgnoreCase))));
            
        }


        public void ResetFullTables(List<string> tables)
        {
            // Matching is on FullName and ignores case, so "core_user" selects a table named
            // Core_User. Names that match no table are skipped without error.
            ResetTables(_model.Tables.Where(t => tables.Any(ft => t.FullName.Equals(ft, StringComparison.InvariantCultureIgnoreCase))));
            
        }

        /// <summary>
        /// Builds the truncate script for the configured engine and runs it in a single
        /// ExecuteNonQuery on a fresh adapter, which is disposed afterwards.
        /// </summary>
        void ResetTables(IEnumerable<Datamodel.Table> tables)
        {
            IDatamodelCodegenDatabase codegen = null;

            // The DBMS value is matched exactly, so a value other than these two leaves codegen
            // null.
            switch (_settings.Database.DBMS)
            {
                case "SQLITE":
                    codegen = new DatamodelCodegenSqlite(_settings);
                    break;
                case "SQLSERVER":
                    codegen = new DatamodelCodegenSqlServer(_settings);
                    break;
            }

            using (var adapter = _dam.CreateAdapter())
            {
                // Core_Sequence is matched by exact, case-sensitive name and is always left out,
                // even when its group or full name was requested, so the sequence table keeps its
                // values. If codegen is still null because DBMS was neither SQLITE nor SQLSERVER,
                // this call throws NullReferenceException.
                var truncateSql = codegen.TruncateTables(tables.Where(t => t.FullName != "Core_Sequence"));

                // A null or empty script means no table SQL was produced, so nothing is executed.
                if (!string.IsNullOrEmpty(truncateSql))
                {
                    adapter.ExecuteNonQuery(truncateSql);
                }
            }
        }
    }
}
