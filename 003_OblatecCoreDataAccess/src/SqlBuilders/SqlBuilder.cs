/*
 * Turns a QueryDefinition into SQL text plus a flat parameter list, with row-level access checks
 * built into every query. GenerateResult and GenerateCount first store the query, parameter list
 * and parameter style in fields that the private helpers read, so one instance builds one query at
 * a time. GenerateFromJoinWhere writes three CTEs: acl from RlsBuilder, ent for the view's
 * filtered rows, and accessTypes pairing each row's id with the access types it matches. The
 * caller's SELECT then runs over ent. Dialect subclasses supply paging, JSON extraction, null
 * replacement and the audit insert done before a delete.
 */
using Oblatec.Core.DataAccess.Model;
using Oblatec.Core.DataAccess.Queries;
using Oblatec.Core.Infrastructure;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Oblatec.Core.DataAccess.SqlBuilders
{
    public abstract class SqlBuilder
    {
        protected readonly ICurrentUserAccessor _currentUserAccessor;
        protected readonly Datamodel _model;
        protected bool _useIndexedParameters = false;

        /// <summary>
        /// Set again at the start of each GenerateResult or GenerateCount call and read by the
        /// helpers, so one instance must not build two queries at once.
        /// </summary>
        protected QueryDefinition _query;
        protected List<object> _parameters;

        protected abstract string GeneratePaging(int fetch, int offset);
        protected abstract string ReplaceJSON(QueryDefinition.Field field);
        protected abstract string ReplaceNull(string field, string replacementValue, bool isString = true);
        protected abstract string InsertDeleteAuditEvent(string tableName, string columns);

        protected SqlBuilder(ICurrentUserAccessor currentUserAccessor, Datamodel model)
        {
            _currentUserAccessor = currentUserAccessor;
            _model = model;
        }

        /// <summary>
        /// Also called by WhereBuilder, so filters, sortings and select columns render fields the
        /// same way. The JSON branch passes the field to the dialect, which uses field.Name without
        /// the alias; Postfix is appended in both branches.
        /// </summary>
        public string GetField(QueryDefinition.Field field)
        {
            // If this is a JSON field, we need to extract the right property
            if(field.IsJson)
            {
                return ReplaceJSON(field) + field.Postfix;
            }

            // If this is a non-JSON field, we can just generate it like we did before
            return field.TableOrViewAlias + "." + field.Name + field.Postfix;
        }

        /// <summary>
        /// For a distinct query the result reads "SELECT COUNT(*) FROM (SELECT DISTINCT ... FROM
        /// ent ...) AS distinctRows". Passing count = true keeps the AccessType column out, which
        /// would otherwise follow "SELECT COUNT(*)" as an invalid extra column.
        /// </summary>
        public (string Sql, List<object> Parameters) GenerateCount(QueryDefinition query,
                                                                 List<object> parameters = null,
                                                                 bool useIndexedParameters = false)
        {
            _query = query;
            _parameters = parameters ?? new List<object>();
            _useIndexedParameters = useIndexedParameters;

            // A distinct query counts its distinct rows, not the rows that they come from.
            string select = _query.IsDistinct ? "SELECT COUNT(*) FROM (" + GenerateSelect() : "SELECT COUNT(*)";

            return (GenerateFromJoinWhere(select, true) + (_query.IsDistinct ? ") AS distinctRows" : ""), _parameters);
        }

        /// <summary>
        /// The audit insert copies the row before the DELETE runs, so the two must stay in this
        /// order. Columns starting with "Modified" are left out because the audit insert writes
        /// ModifiedDate, ModifiedUtc and ModifiedBy itself.
        /// </summary>
        public (string Sql, List<object> Parameters) GenerateDelete(object id, string entityClass)
        {
            Datamodel.Table table = _model.FindTable(entityClass);
            StringBuilder sql = new StringBuilder();
            string columns;

            if(table.DoAudit)
            {
                columns = string.Join(", ", table.Columns
                                                    .Where(c => !c.Name.StartsWith("Modified"))
                                                    .Select(c => c.Name));

                sql.AppendLine(InsertDeleteAuditEvent(table.FullName, columns));
                sql.AppendLine("SQL_STATEMENT_SEPARATOR");
            }

            sql.AppendLine($"DELETE FROM {table.FullName} WHERE id = @DeleteID");
            // Each statement ends with the literal line SQL_STATEMENT_SEPARATOR, which is written
            // as plain text and is not SQL.
            sql.AppendLine("SQL_STATEMENT_SEPARATOR");
            List<object> parameters = new List<object>();

            // These parameters are always named pairs, whatever the indexed setting, and
            // @DeletedBy is added even when the table is not audited.
            parameters.Add("@DeletedBy"); parameters.Add(_currentUserAccessor.CurrentUser.ID);
            parameters.Add("@DeleteID"); parameters.Add(id);

            return (sql.ToString(), parameters);
        }

        /// <summary>
        /// The returned SQL is the whole statement: the CTEs, the select, then ORDER BY and paging.
        /// </summary>
        public (string Sql, List<object> Parameters) GenerateResult(QueryDefinition query,
                                                                  List<object> parameters = null,
                                                                  bool useIndexedParameters = false)
        {
            _query = query;
            _parameters = parameters ?? new List<object>();
            _useIndexedParameters = useIndexedParameters;

            string select = GenerateSelect();
            string fromJoinWhere = GenerateFromJoinWhere(select);

            StringBuilder remainingSql = new StringBuilder();
            remainingSql.Append(fromJoinWhere);

            if(_query.Sortings.Any())
            {
                remainingSql.AppendLine(GenerateOrderBy());
            }

            // Paging needs an ORDER BY on SQL Server, so "ORDER BY 1" sorts by the first select
            // column. Example: Offset 20, Fetch 10, no sortings gives "ORDER BY 1" then "OFFSET 20
            // ROWS FETCH NEXT 10 ROWS ONLY".
            if(_query.Offset != 0 || _query.Fetch != 0)
            {
                if(!_query.Sortings.Any())
                {
                    remainingSql.AppendLine("ORDER BY 1");
                }
                remainingSql.AppendLine(GeneratePaging());
            }

            return (remainingSql.ToString(), _parameters);
        }

        private string GeneratePaging()
        {
            return GeneratePaging(_query.Fetch, _query.Offset);
        }

        private string GenerateWhereClause()
        {
            // Passing the shared list lets the filter's parameters follow those already added by
            // RlsBuilder and the xref conditions. Indexed placeholders point at list positions, so
            // their order in the text need not match.
            return new WhereBuilder(_query.FilterExpression, _parameters, _useIndexedParameters, this).GetSql();
        }

        private string GenerateOrderBy()
        {
            // Sortings Name ascending and Date descending on alias ent give "ORDER BY ent.Name,
            // ent.Date DESC".
            string orderByClause = string.Join(", ", _query.Sortings.Select(x => GetField(x.Field) + (x.Direction == QueryDefinition.Sorting.Dir.DESC ? " DESC" : "")));

            if(string.IsNullOrEmpty(orderByClause))
            {
                orderByClause = "1";
            }

            return "ORDER BY " + orderByClause;
        }

        /// <summary>
        /// Explicit query columns win; otherwise every view column is taken from ent. DISTINCT is
        /// prepended last, giving "SELECT DISTINCT 'View' AS EClass, ...".
        /// </summary>
        private string GenerateSelect()
        {
            string selectColumns = null;
            if(_query.Columns.Any())
            {
                selectColumns = string.Join(", ", _query.Columns.Select(GetField));
            }
            else
            {
                List<Datamodel.Column> columns = _query.View.Columns;

                if(_query.IncludeRedacted)
                {
                    // With IncludeRedacted the rows the user may not see stay in the result, but
                    // every column not marked always visible comes back NULL for them.
                    selectColumns = string.Join(", ", columns.Select(x => x.IsAlwaysVisible
                                                                              ? "ent." + x.Name
                                                                              : $"CASE WHEN EXISTS(SELECT * FROM accessTypes WHERE accessTypes.ID = ent.{IdColumn} AND accessType <> 'None') THEN ent.{x.Name} ELSE NULL END AS {x.Name}"));
                }
                else
                {
                    selectColumns = string.Join(", ", columns.Select(x => "ent." + x.Name));
                }
            }

            if(_query.IncludeEClassColumn)
            {
                selectColumns = "'" + _query.View.Name + "' AS EClass, " + selectColumns;
            }

            if(_query.IsDistinct)
            {
                selectColumns = "DISTINCT " + selectColumns;
            }

            return "SELECT " + selectColumns;
        }

        private string GenerateFrom()
        {
            // The alias ent is used inside the ent CTE and again by the outer "FROM ent", so
            // "ent.Column" works in both.
            return "FROM " + _query.View.FullName + " ent";
        }

        /// <summary>
        /// The column that ties a row to its access types: the first column of the view.
        /// </summary>
        private string IdColumn => _query.View.Columns.FirstOrDefault().Name;

        /// <summary>
        /// Output shape: "WITH acl AS (...), ent AS (SELECT ent.* FROM view ent joins WHERE ...),
        /// accessTypes AS (...)", then the select, FROM ent, and the visibility filter.
        /// </summary>
        private string GenerateFromJoinWhere(string select, bool count = false)
        {
            StringBuilder sql = new StringBuilder();

            // RlsBuilder gets the same parameter list, so its parameters are added first and the
            // later ones continue after them.
            RlsBuilder rlsBuilder = new RlsBuilder(_query, _parameters, _model, _currentUserAccessor.CurrentUser);

            sql.AppendLine("WITH acl AS (");
            sql.AppendLine(string.Join(" UNION ", rlsBuilder.GetACL()));
            sql.AppendLine("), ent AS (");

            sql.AppendLine("SELECT ent.*");
            sql.AppendLine(GenerateFrom());

            // Handle these special customWhere joins separately from the normal joins,
            // and handle the customWhere parameters separately from the filter parameters
            StringBuilder customWhere = new StringBuilder();
            // Keeps rows that the given id links to through Core_XRef, matching ToID to the row's
            // ID.
            if(!string.IsNullOrEmpty(_query.XRefFromID))
            {
                sql.AppendLine("JOIN Core_XRef AS xref ON xref.ToID = ent.ID");
                customWhere.Append("xref.FromID = ");
                AddParameter("XRefFromID", _query.XRefFromID, customWhere);
            }
            if(!string.IsNullOrEmpty(_query.XRefToID))
            {
                sql.AppendLine("JOIN Core_XRef AS xref ON xref.FromID = ent.ID");
                customWhere.Append("xref.ToID = ");
                AddParameter("XRefToID", _query.XRefToID, customWhere);
            }
            // The type condition refers to the xref alias, so it is added only when an xref join
            // was written.
            if(!string.IsNullOrEmpty(_query.XRefType) && customWhere.Length > 0)
            {
                customWhere.Append(" AND xref.Type = ");
                AddParameter("XRefType", _query.XRefType, customWhere);
            }

            // The joins go inside the ent CTE, so filters and CustomWhere can refer to their
            // aliases.
            string customJoins = GenerateCustomJoin();
            if(!string.IsNullOrEmpty(customJoins))
            {
                sql.AppendLine(customJoins);
            }

            string filterWhere = null;
            if(_query.FilterExpression != null)
            {
                filterWhere = GenerateWhereClause();
            }

            // Empty parts are dropped and the rest joined with AND; for example filter "(ent.A =
            // @A0)" and CustomWhere "x > 1" give "WHERE (ent.A = @A0) AND x > 1".
            List<string> whereParts = new List<string> { filterWhere, customWhere.ToString(), _query.CustomWhere };

            if(whereParts.Any(x => !string.IsNullOrEmpty(x)))
            {
                sql.AppendLine("WHERE " + string.Join(" AND ", whereParts.Where(x => !string.IsNullOrEmpty(x))));
            }

            // The column that ties a row to its access types
            // These are used below to format the ACL and EntAccessType stuff
            string idColumn = IdColumn;

            // Add the ACL table
            sql.AppendLine($"), accessTypes AS (SELECT acl.AccessType, ent.{idColumn} AS ID FROM acl,");
            // Crossing acl with ent, or with ent plus the RLS reference join, yields one row per
            // matching access type, so an id can appear several times.
            if(!string.IsNullOrEmpty(rlsBuilder.GetRefJoin()))
            {
                sql.AppendLine("(ent " + rlsBuilder.GetRefJoin() + ")");
            }
            else
            {
                sql.AppendLine("ent");
            }
            // Conditions "a" and "b" give "WHERE (a) OR (b)".
            sql.AppendLine("WHERE (" + string.Join(") OR (", rlsBuilder.GetConditions()) + ")");
            sql.AppendLine(")");

            sql.AppendLine(select);

            // Add the EntAccessType column logic; a distinct query that does not show it leaves it
            // out, so that each row comes once whatever the access to the rows behind it.
            if(!count && (_query.IncludeAccessTypeColumn || !_query.IsDistinct))
            {
             // The leading comma continues the caller's select list. Write wins over Read, and a
             // row with neither gets 'None'.
             sql.AppendLine($@",
CASE 
    WHEN EXISTS(SELECT * FROM accessTypes WHERE accessTypes.ID = ent.{idColumn} AND AccessType = 'Write') THEN 'Write'
    WHEN EXISTS(SELECT * FROM accessTypes WHERE accessTypes.ID = ent.{idColumn} AND AccessType = 'Read') THEN 'Read'
    ELSE 'None'
END AS AccessType");
            }

            sql.AppendLine("FROM ent");

            // Add the custom joins again
            if(!string.IsNullOrEmpty(customJoins))
            {
                // The ent CTE exposes only ent.*, so joined aliases used in select columns or
                // sortings must be joined again in the outer query.
                sql.AppendLine(customJoins);
            }

            // The rows that the user may not see are left out before paging, so that the pages
            // and the total agree.
            if(!_query.IncludeRedacted)
            {
                sql.AppendLine($"WHERE EXISTS(SELECT * FROM accessTypes WHERE accessTypes.ID = ent.{idColumn} AND AccessType <> 'None')");
            }

            return sql.ToString();
        }

        /// <summary>
        /// A Left join gives "LEFT JOIN Table AS t ON constraint"; no joins gives an empty string.
        /// </summary>
        private string GenerateCustomJoin()
        {
            StringBuilder customJoins = new StringBuilder();

            if(_query.Joins.Any())
            {
                foreach(QueryDefinition.Join j in _query.Joins)
                {
                    string customJoin = "JOIN " + j.TableOrViewName + " AS " + j.Alias + " ON " + j.Constraint;
                    
                    if(j.Left)
                    {
                        customJoin = "LEFT " + customJoin;
                    }

                    customJoins.AppendLine(customJoin);
                }
            }

            return customJoins.ToString();
        }

        private void AddParameter(string name, string value, StringBuilder sql)
        {            
            int index = _parameters.Count;

            if(_useIndexedParameters)
            {   
                sql.Append("{" + index + "}");
            }
            else
            {
                if(index > 0) { index /= 2; }
                sql.Append($"@{name}{index}");
                _parameters.Add($"@{name}{index}");                
            }
            _parameters.Add(value);
        }
    }
}
