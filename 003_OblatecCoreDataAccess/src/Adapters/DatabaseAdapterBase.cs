/*
 * Implements the shared part of a database adapter over one IDbConnection: reading rows into
 * DynamicEntity objects, fetching an entity together with its files, audit events, cross
 * references and hierarchy, updating and deleting rows, and managing one transaction at a time.
 * SQL comes from the injected SqlBuilder or from inline templates. ExecuteNonQuery, ExecuteScalar
 * and ExecuteReader build commands through CreateCommand, which binds parameters from a flat
 * name/value array and attaches the current transaction. Each such command is kept in a list until
 * a commit, rollback or Dispose disposes it. Subclasses supply ID creation, model loading, inserts
 * and multi-statement execution, and can reshape SQL and values through the virtual hooks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Dynamic;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Oblatec.Core.DataAccess.Model;
using Oblatec.Core.DataAccess.Queries;
using Oblatec.Core.DataAccess.Queries.Definitions;
using Oblatec.Core.DataAccess.SqlBuilders;
using Oblatec.Core.Infrastructure;

namespace Oblatec.Core.DataAccess.Adapters
{
    public abstract class DatabaseAdapterBase : IDatabaseAdapter
    {
        private readonly IDbConnection _connection;
        /// <summary>
        /// Holds every command created by the Execute methods; commit and rollback dispose only
        /// those bound to their transaction, so commands run outside a transaction stay here until
        /// Dispose.
        /// </summary>
        private readonly List<IDbCommand> _commands = new List<IDbCommand>();
        /// <summary>
        /// Null while no transaction is open; BeginTransaction sets it and CommitTransaction or
        /// RollbackTransaction clear it, so only one level exists at a time.
        /// </summary>
        private IDbTransaction _transaction;
        private readonly Datamodel _model;
        private readonly ICurrentUserAccessor _currentUserAccessor;
        private readonly SqlBuilder _sqlBuilder;
        /// <summary>
        /// Splits a view name at "_V_": for "Core_V_EntityAttribute", group 1 is "Core" and group 2
        /// is "EntityAttribute".
        /// </summary>
        protected static readonly Regex OBLATEC_VIEW_NAME_PATTERN = new Regex("^([A-Za-z]+)_V_(.*)$");

        protected DatabaseAdapterBase(IDbConnection connection,
                                      Datamodel model,
                                      ICurrentUserAccessor currentUserAccessor,
                                      SqlBuilder sqlBuilder)
        {
            _connection = connection;
            _model = model;
            _currentUserAccessor = currentUserAccessor;
            _sqlBuilder = sqlBuilder;
            // The connection is opened here, so the adapter is usable once constructed;
            // CreateCommand reopens it if it is found closed later.
            _connection.Open();
        }

        // Have IDbConnection implementations use same property name as IDatabaseAdapter
        public IDbConnection Connection => _connection;

        public IDbTransaction Transaction => _transaction;

        public abstract List<CreatedIDs> CreateIDs(List<CreatedIDs> requests);

        public abstract Datamodel LoadDatabaseTables();
        public abstract List<Datamodel.View> LoadDatabaseViews();

        public virtual void UpdateEntities(List<DynamicEntity> entities)
        {
            foreach (var entity in entities)
            {
                var parameters = new List<object>();
                // Keys are lower-cased, so parameter names and SET columns are lower case whatever
                // the entity's casing; version and eclass are never written directly.
                var columns = entity.Keys.Select(f => f.ToLowerInvariant()).Where(f => f != "version" && f != "eclass");
                foreach (var col in columns)
                {
                    parameters.Add("@" + col);
                    // Every key must exist as a column of the table, since the found column's Type
                    // is read without a null check; JSON columns are bound as their string form.
                    if (entity.Table.FindColumn(col).Type == "JSON")
                    {
                        parameters.Add(entity.Value(col)?.ToString());
                    }
                    else
                    {
                        parameters.Add(entity.Value(col));
                    }
                }
                var sql = $"UPDATE {entity.Table.FullName} SET " + string.Join(",", columns.Select(f => $"{f} = @{f}"));
                if (entity.Table.IsUpdateable)
                {
                    sql += ", Version = Version + 1";
                }
                this.ExecuteNonQuery(sql + " WHERE id = @id", parameters.ToArray());
            }
        }

        protected virtual void SetValueOnRecordField(System.Reflection.PropertyInfo propertyInfo, object entity, Object value)
        {
            propertyInfo.SetValue(entity, value);
        }

        /// <summary>
        /// ReadDataFromSql calls this for each non-null cell; a JSON column arrives as a string and
        /// is parsed into a Json.NET object, while other values, and cells whose name has no view
        /// column (column null), pass through unchanged.
        /// </summary>
        protected virtual object CastValue(object value, Datamodel.Column column, string columnName)
        {
            if (column != null && column.Type == "JSON" && value != null)
            {
                value = JsonConvert.DeserializeObject<dynamic>((string) value);
            }
            return value;
        }

        /// <summary>
        /// Copies the ID prefix and minimum digit count from Core_Sequence onto matching model
        /// tables; nothing is read when the model has no Core_Sequence table.
        /// </summary>
        protected void LoadSequences(Datamodel model)
        {
            if (model.Tables.Any(t => t.FullName.Equals("Core_Sequence")))
            {
                using (var reader = this.ExecuteReader("SELECT ID, NextValue, Prefix, MinDigits FROM Core_Sequence"))
                {
                    while (reader.Read())
                    {
                        var tableName = reader.GetString(0);
                        // A sequence ID names its table plus an "ID" suffix, so "SampleID" matches
                        // the table named "Sample" ignoring case; rows without a matching table
                        // are ignored.
                        if (tableName.EndsWith("ID", StringComparison.Ordinal))
                        {
                            tableName = tableName.Substring(0, tableName.Length - 2);
                        }
                        var table = model.Tables.FirstOrDefault(x => x.Name.Equals(tableName, StringComparison.InvariantCultureIgnoreCase));
                        if (table != null)
                        {
                            table.IDPrefix = reader.GetString(2);
                            table.IDMinDigits = reader.GetInt32(3);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// For example, "Core_EntityAttribute.EClass" becomes "EClass", or "eClass" when camelCase
        /// is requested.
        /// </summary>
        private string GetNormalizedColumnName(string colName, bool camelCasePropertyNames)
        {
            // Remove SqlServer's table prefixes from e.g. "Core_EntityAttribute.EClass", since this can conflict with other columns/part of serialized JSON.
            if (colName.Contains('.'))
            {
                colName = colName.Split('.')[1];
            }

            // Convert 'PascalCase' to 'camelCase', if needed.
            if (camelCasePropertyNames)
            {
                colName = colName.ToLowerFirst();
            }
            return colName;
        }

        /// <summary>
        /// Runs sql and turns each row into a DynamicEntity keyed by normalized column names, using
        /// query.View only to find each column's type for CastValue. Rows whose accessType is
        /// "None" are dropped unless IncludeRedacted is set, and accessType is removed unless
        /// IncludeAccessTypeColumn is set. Passing an existing result appends rows to it.
        /// </summary>
        private QueryResult ReadDataFromSql(QueryDefinition query, string sql, List<object> parameters,
            QueryResult result = null)
        {
            if (result == null)
                result = new QueryResult();

            using (var reader = this.ExecuteReader(sql, parameters.ToArray()))
            {
                while (reader.Read())
                {
                    var row = new DynamicEntity();
                    for (var i = 0; i < reader.FieldCount; i++)
                    {
                        var colName = reader.GetName(i);
                        var normColName = GetNormalizedColumnName(colName, query.CamelCasePropertyNames);

                        // SingleOrDefault throws if two view columns share this name ignoring
                        // case.
                        var column = query.View.Columns.SingleOrDefault(x => x.Name.Equals(normColName, StringComparison.InvariantCultureIgnoreCase));
                        object value = null;
                        if (!reader.IsDBNull(i))
                        {
                            value = CastValue(reader.GetValue(i), column, normColName);
                        }

                        row[normColName] = value;
                    }

                    var accessType = row.Value<string>("accessType");

                    if (!query.IncludeRedacted && !string.IsNullOrEmpty(accessType) && accessType.Equals("None"))
                    {
                        continue;
                    }
                    if (!query.IncludeAccessTypeColumn && !string.IsNullOrEmpty(accessType))
                    {
                        row.Remove("accessType");
                    }
                    result.Rows.Add(row);
                }
            }
            // A Total of zero means no count was supplied, so the number of rows read is used.
            if (result.Total == 0)
            {
                result.Total = result.Rows.Count;
            }

            return result;
        }

        public void BeginTransaction()
        {
            // Only one transaction level is supported; a second begin throws instead of nesting.
            if (_transaction != null)
            {
                throw new Exception("Nested begin-transaction calls not handled, yet");
            }
            _transaction = _connection.BeginTransaction();
        }

        public virtual void CommitTransaction()
        {
            if (_transaction == null)
            {
                throw new Exception("Committing transaction without begin");
            }
            // Commands must be disposed before the transaction ends.
            DisposeCommands(_transaction);
            _transaction.Commit();
            // Clearing the field lets a later BeginTransaction succeed.
            _transaction = null;
        }

        public virtual void RollbackTransaction()
        {
            if (_transaction == null)
            {
                throw new Exception("Rolling back transaction without begin");
            }
            // As with commit, commands of this transaction are disposed before it ends.
            DisposeCommands(_transaction);
            _transaction.Rollback();
            _transaction = null;
        }

        /// <summary>
        /// Reads the rows and, only when Fetch limits them, runs a separate count query; for
        /// example, Fetch 20 over 135 matching rows returns 20 rows with Total 135. Without a
        /// limit, Total is the number of rows read.
        /// </summary>
        public QueryResult ExecuteQueryDefinition(QueryDefinition query)
        {
            // Build the Select SQL statement and execute it:
            var (selectSql, allParameters) = _sqlBuilder.GenerateResult(query);
            QueryResult result = this.ReadDataFromSql(query, selectSql, allParameters);

            if (query.Fetch > 0)
            {
                var (countSql, cntParameters) = _sqlBuilder.GenerateCount(query);
                // Query with Fetch limit > 0, so also perform total count query:
                result.Total = (long) (dynamic) this.ExecuteScalar(countSql, cntParameters.ToArray());
            }
            return result;
        }

        /// <summary>
        /// Searches entities in two passes: direct matches on ID, Name or ExternalID, then matches
        /// on attribute values through a join. Second-pass rows with an id and eClass already found
        /// are dropped, and Total is recounted over the merged rows.
        /// </summary>
        public QueryResult ExecuteEntityIndexQuery(string searchTerm)
        {
            // First, obtain direct hits on ID, Name and ExternalID fields in Entity view:
            var query = new QueryDefinition
            {
                IsDistinct = true,
                View = _model.FindView("Entity"),
                IncludeAccessTypeColumn = false,
                IncludeEClassColumn = false,
                CustomWhere = "ent.ID LIKE @SearchTerm OR ent.Name LIKE @SearchTerm OR ent.ExternalID LIKE @SearchTerm"
            };
            var (sql, arguments) = _sqlBuilder.GenerateResult(query);
            // Parameters are a flat name/value list, so the name and then its value are appended;
            // a term "ab" is bound as "%ab%" and used by all three LIKE conditions.
            arguments.Add("@SearchTerm");
            arguments.Add("%" + searchTerm + "%");
            QueryResult entities = this.ReadDataFromSql(query, sql, arguments);

            // Second exec, now without union on Entity view, so we can join EAV table and Value column for hits on that table:
            query.Joins.Add(new QueryDefinition.Join("Core_V_EntityAttribute", "a", "a.ID = ent.ID AND a.EntityClass = ent.EClass", false));
            query.CustomWhere = "a.Value LIKE @SearchTerm";
            (sql, arguments) = _sqlBuilder.GenerateResult(query);
            arguments.Add("@SearchTerm");
            arguments.Add("%" + searchTerm + "%");
            QueryResult res = this.ReadDataFromSql(query, sql, arguments);

            // Third, rows from the second exec that already exists in the result from the first exec, are excluded from the second exec results,
            // then the rows from the second exec are added to the result from the 1st exec.
            IEnumerable<DynamicEntity> rest = res.Rows.Where(ar => !entities.Rows.Any(er => er["id"].Equals(ar["id"]) && er["eClass"].Equals(ar["eClass"])));

            entities.Rows.AddRange(rest);
            entities.Total = entities.Rows.Count;

            return entities;
        }

        /// <summary>
        /// Returns null when nothing is found, and the bare row when access is missing or "None".
        /// Otherwise it attaches lists of rows under files and auditEvents, adds xRefs and usedIn
        /// for entity tables, and adds children, or parents and children, for the classes named
        /// below.
        /// </summary>
        public virtual DynamicEntity FetchEntity(string id, string lcEClass)
        {
            // The class is lower-cased so the comparisons below match and @entityClass is bound in
            // lower case.
            lcEClass = lcEClass.ToLowerInvariant();
            // Create entity fetch query for current entity class:
            var query = new QueryFetchEntity(_model, lcEClass, id);

            var (sql, parameters) = _sqlBuilder.GenerateResult(query);

            // Execute query and parse result into dictionaries (JSON-like objects):
            QueryResult queryResult = this.ReadDataFromSql(query, sql, parameters);

            if (queryResult.Rows.Count == 0)
                return null; // entity not found

            DynamicEntity entity = queryResult.Rows[0];

            // No access to entity? No need to do more lookups then:
            if (entity["accessType"] == null || entity.Value<string>("accessType").Equals("None", StringComparison.InvariantCultureIgnoreCase))
            {
                return entity; // no need to load additional data
            }

            // Create sub parameter list, common for several of the upcoming queries: 
            var subQueryParams = new List<object> { "@entityClass", lcEClass, "@entityID", id };

            // Build relevant sub queries depending on current entity class:
            // (built using sql templates, to minimize the usage of intermediary objects, like Table and Columns)

            // Files for current entity:
            var filesQuery = @"SELECT ID, Name, MediaType, Type, Size
                                   FROM Core_File 
                                  WHERE SubjectClass LIKE @entityClass AND SubjectID = @entityID
                               ORDER BY Name";
            // The QueryDefinition only supplies a view so that ReadDataFromSql can look up column
            // types for CastValue.
            QueryResult filesResult = this.ReadDataFromSql(new QueryDefinition { View = _model.FindTable("File") }, filesQuery, subQueryParams);
            entity["files"] = filesResult.Rows;

            // Audit Trial for current entity
            var auditeventsQuery = @"SELECT *
                                   FROM Log_AuditEvent 
                                  WHERE SubjectClass LIKE @entityClass AND SubjectID = @entityID";
            QueryResult auditEventsResult = this.ReadDataFromSql(new QueryDefinition { View = _model.FindTable("AuditEvent") }, auditeventsQuery, subQueryParams);
            entity["auditEvents"] = auditEventsResult.Rows;

            // Cross references and workflow usage are loaded only when the entity's view is a
            // Table flagged IsEntity.
            if (query.View is Datamodel.Table table && table.IsEntity)
            {
                // XRefs for current entity:
                var xRefsQuery = @"SELECT SortIndex, Type, FromClass, FromID, ToClass, ToID 
                                   FROM Core_XRef 
                                  WHERE (FromClass LIKE @entityClass AND FromID = @entityID) OR (ToClass LIKE @entityClass AND ToID = @entityID) 
                               ORDER BY SortIndex, Type, FromID, ToID, ID";
                QueryResult xRefsResult = this.ReadDataFromSql(new QueryDefinition { View = _model.FindTable("XRef") }, xRefsQuery, subQueryParams);
                entity["xRefs"] = xRefsResult.Rows;

                // WFM data for current entity:
                var usedInQuery = @"SELECT s.ID, s.Type, s.Status, s.UserID, s.DepartmentID, s.Description, s.DateStarted, s.DateCompleted, s.Name
                                    FROM WFM_StepInput AS si 
                                    JOIN WFM_Step AS s ON s.ID = si.StepID WHERE si.EntityID = @entityID AND si.EntityClass LIKE @entityClass
                                ORDER BY si.SortIndex";
                QueryResult usedInResult =
                    this.ReadDataFromSql(new QueryDefinition { View = _model.FindTable("StepInput") }, usedInQuery, subQueryParams);
                entity["usedIn"] = usedInResult.Rows;
            }

            // These classes keep ParentID in their own table, so children are rows of the same
            // view whose ParentID is this id.
            if (lcEClass == "sample" || lcEClass == "experiment" || lcEClass == "step")
            {
                // Children of current entity:
                var childrenQuery = @"SELECT ID AS ChildID, ParentID
                                       FROM " + query.View.FullName + @" 
                                      WHERE ParentID = @entityID
                                   ORDER BY ID";
                QueryResult childrenResult = this.ReadDataFromSql(new QueryDefinition { View = query.View }, childrenQuery, subQueryParams);
                entity["children"] = childrenResult.Rows;
            }
            else if (lcEClass == "plate" || lcEClass == "resultset")
            {
                // Parent relationships for current entity:
                var pc = new QueryDefinition { View = _model.FindTable(lcEClass == "resultset" ? "ResultSetParent" : "PlateParent") };

                var parentsSql = @"SELECT ChildID, ParentID, Type
                                      FROM " + pc.View.FullName + @" 
                                     WHERE ChildID = @entityID
                                  ORDER BY SortIndex, ID";
                QueryResult parentsCmdResult = this.ReadDataFromSql(pc, parentsSql, subQueryParams);
                entity["parents"] = parentsCmdResult.Rows;

                // Children for current entity:
                var childrenSql = @"SELECT ChildID, ParentID, Type
                                       FROM " + pc.View.FullName + @" 
                                      WHERE ParentID = @entityID
                                   ORDER BY SortIndex, ID";
                QueryResult childrenCmdResult = this.ReadDataFromSql(pc, childrenSql, subQueryParams);
                entity["children"] = childrenCmdResult.Rows;
            }

            return entity;
        }

        /// <summary>
        /// Fetches only the id column and returns true only for exactly one row whose accessType is
        /// "Write", compared case-sensitively. Unlike FetchEntity, the class is passed as given.
        /// Rows with access "None" are already dropped by ReadDataFromSql unless redacted rows are
        /// included.
        /// </summary>
        public bool CanEdit(string id, string entityClass)
        {
            var query = new QueryFetchEntity(_model, entityClass, id) { Columns = new List<QueryDefinition.Field> { new QueryDefinition.Field("id") } };
            var (sql, parameters) = _sqlBuilder.GenerateResult(query);
            QueryResult result = this.ReadDataFromSql(query, sql, parameters);
            return result.Count == 1 && result.Rows[0].Value<string>("accessType") == "Write";
        }

        /// <summary>
        /// The builder may produce several statements, hence ExecuteMultiStatementSql; this
        /// overload takes a numeric id and DeleteEntity takes a string id.
        /// </summary>
        public void DeleteAssociatedRecord(long id, string entityClass)
        {
            var (deleteSql, deleteParameters) = _sqlBuilder.GenerateDelete(id, entityClass);
            this.ExecuteMultiStatementSql(deleteSql, deleteParameters.ToArray());
        }

        public void DeleteEntity(string id, string entityClass)
        {
            var (deleteSql, deleteParams) = _sqlBuilder.GenerateDelete(id, entityClass);
            this.ExecuteMultiStatementSql(deleteSql, deleteParams.ToArray());
        }

        public abstract void InsertEntities(List<DynamicEntity> entitiesToInsert);

        public abstract void ExecuteMultiStatementSql(string sql, params object[] parameters);
        
        public int ExecuteNonQuery(string sql, params object[] parameters)
        {
            var command = CreateCommand(sql, parameters);
            // The command is recorded so a later commit, rollback or Dispose disposes it.
            this._commands.Add(command);
            return command.ExecuteNonQuery();
        }

        public object ExecuteScalar(string sql, params object[] parameters)
        {
            var command = CreateCommand(sql, parameters);
            this._commands.Add(command);
            return command.ExecuteScalar();
        }

        /// <summary>
        /// The caller owns the returned reader and must dispose it, as the using blocks here do;
        /// the command itself stays in the list.
        /// </summary>
        public IDataReader ExecuteReader(string sql, params object[] parameters)
        {
            var command = CreateCommand(sql, parameters);
            this._commands.Add(command);
            return command.ExecuteReader();
        }

        /// <summary>
        /// Hook for subclasses to rewrite SQL text before it is set on a command; the base returns
        /// it unchanged.
        /// </summary>
        protected virtual string PreprocessSql(string sql)
        {
            return sql;
        }

        protected virtual IDbCommand CreateCommand(string sql, params object[] parameters)
        {
            if (_connection.State != ConnectionState.Open)
            {
                _connection.Open();
            }

            // If Transaction is not null make sure that it is the same as the connection
            IDbCommand command = _connection.CreateCommand();
            // Binds the open transaction, or null when none, so commands join it and
            // DisposeCommands can select them by it.
            command.Transaction = _transaction;
            command.CommandText = PreprocessSql(sql);
            for (var i = 0; i < parameters.Length; i += 2)
            {
                var value = parameters[i + 1];
                // Null and empty strings are both bound as DBNull, so an empty string is stored as
                // NULL.
                if (value == null || value.Equals(""))
                {
                    value = DBNull.Value;
                }
                IDbDataParameter parameter = command.CreateParameter();
                parameter.ParameterName = (string) parameters[i];
                parameter.Value = value;
                command.Parameters.Add(parameter);
            }
            return command;
        }

        /// <summary>
        /// Order matters: an open transaction is rolled back first, which disposes its commands,
        /// then the rest are disposed before the connection is closed.
        /// </summary>
        public void Dispose()
        {
            if (_transaction != null)
            {
                RollbackTransaction();
            }
            DisposeCommands();
            _connection.Close();
            _connection.Dispose();
        }

        /// <summary>
        /// Disposes the commands bound to the given transaction, or every command when none is
        /// given.
        /// </summary>
        private void DisposeCommands(IDbTransaction currentTransaction = null)
        {
            // Dispose of all commands related to the current transaction, OR if no input all commands at all:
            var commands = (currentTransaction == null ? _commands : this._commands.Where(c => c.Transaction == currentTransaction)).ToList();
            foreach (var command in commands)
            {
                command.Dispose();
            }

            // Clear out all those command references, since we disposed of them:
            _commands.RemoveAll(commands.Contains);
        }
    }
}
