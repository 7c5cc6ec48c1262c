/*
 * Renders a QueryDefinition.Filter tree into a SQL boolean expression, putting each value into a
 * parameter list instead of the text. The constructor does all the work; GetSql and GetParameters
 * only return the results. A node with Left set becomes "(left OP right)", and a leaf is chosen by
 * its operator name. When a SqlBuilder is given, fields render through its GetField, so JSON paths
 * and postfixes match the rest of the query. Parameter naming matches SqlBuilder.AddParameter, so
 * the shared list stays consistent.
 */
using Oblatec.Core.DataAccess.Model;
using Oblatec.Core.DataAccess.Queries;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Oblatec.Core.DataAccess.SqlBuilders
{
    public class WhereBuilder
    {
        private readonly QueryDefinition.Filter _filterExpression;
        private readonly SqlBuilder _sqlBuilder;
        private readonly List<object> _parameters;
        private readonly bool _useIndexedParameters;
        private string _sql;

        /// <summary>
        /// A passed list is appended to in place, which is how SqlBuilder gets the filter's values
        /// after GetSql.
        /// </summary>
        public WhereBuilder(QueryDefinition.Filter filterExpression, List<object> parameters = null, bool useIndexedParameters = false, SqlBuilder sqlBuilder = null)
        {
            _filterExpression = filterExpression;
            _sqlBuilder = sqlBuilder;
            _useIndexedParameters = useIndexedParameters;
            _parameters = parameters ?? new List<object>();
            Generate();
        }

        public string GetSql()
        {
            return _sql;
        }

        public List<object> GetParameters()
        {
            return _parameters;
        }

        private void Generate()
        {
            _sql = RecursiveGenerate(_filterExpression, new StringBuilder()).ToString();
        }

        private StringBuilder RecursiveGenerate(QueryDefinition.Filter filter, StringBuilder sql)
        {
            // A null node writes nothing.
            if(filter == null)
            {
                return sql;
            }

            // Left "Name eq A", LROperator "AND" and Right "Date isnull" give "(ent.Name = @Name0
            // AND ent.Date IS NULL)" for alias ent. LROperator is inserted exactly as given.
            if(filter.Left != null)
            {
                sql.Append("(");
                RecursiveGenerate(filter.Left, sql);
                sql.Append(" " + filter.LROperator + " ");
                RecursiveGenerate(filter.Right, sql);
                sql.Append(")");
            }
            else
            {
                switch(filter.Operator)
                {
                    case "eq":
                        AddWhereEquals(filter, sql);
                        break;
                    case "neq":
                        AddWhereNotEquals(filter, sql);
                        break;
                    case "in":
                        AddWhereIn(filter, sql);
                        break;
                    case "not_in":
                        AddWhereNotIn(filter, sql);
                        break;
                    case "startswith":
                        AddWhereStartsWith(filter, sql);
                        break;
                    case "contains":
                        AddWhereContains(filter, sql);
                        break;
                    case "doesnotcontain":
                        AddWhereDoesNotContain(filter, sql);
                        break;
                    case "endswith":
                        AddWhereEndsWith(filter, sql);
                        break;
                    case "isnull":
                        sql.Append(GetField(filter.Field) + " IS NULL");
                        break;
                    case "isnotnull":
                        sql.Append(GetField(filter.Field) + " IS NOT NULL");
                        break;
                    // The empty-string tests compare against '' directly and add no parameter.
                    case "isempty":
                        sql.Append(GetField(filter.Field) + " = ''");
                        break;
                    case "isnotempty":
                        sql.Append(GetField(filter.Field) + " <> ''");
                        break;
                    default:
                        // Any operator name outside the list above stops generation with an
                        // exception.
                        throw new System.Exception("The filter operation " + filter.Operator + " is not supported.");
                }
            }

            return sql;
        }

        private void AddWhereIn(QueryDefinition.Filter filter, StringBuilder sql)
        {
            // "IN ()" is not valid SQL, so an empty list becomes "0=1", which matches no rows.
            if(!filter.Values.Any())
            {
                sql.Append("0=1");
                return;
            }

            sql.Append(GetField(filter.Field) + " IN (");
            for(int i = 0; i < filter.Values.Count; i++)
            {
                if(i > 0) { sql.Append(", "); }
                // Each value gets the field name plus its position, and AddParameter adds its own
                // suffix: values a and b on Status from an empty list give "@Status00, @Status11".
                AddParameter(filter.Field.Name + i, filter.Values[i], sql);
            }
            sql.Append(")");
        }

        private void AddWhereNotIn(QueryDefinition.Filter filter, StringBuilder sql)
        {
            // An empty exclusion list becomes "1=1", which matches every row.
            if(!filter.Values.Any())
            {
                sql.Append("1=1");
                return;
            }

            sql.Append(GetField(filter.Field) + " NOT IN (");
            for(int i = 0; i < filter.Values.Count; i++)
            {
                if(i > 0) { sql.Append(", "); }
                AddParameter(filter.Field.Name + i, filter.Values[i], sql);
            }
            sql.Append(")");
        }

        private void AddWhereStartsWith(QueryDefinition.Filter filter, StringBuilder sql)
        {
            sql.Append(GetField(filter.Field) + " LIKE ");
            // The wildcard is built into the value, so "ab" is passed as "ab%".
            AddParameter(filter.Field.Name, filter.Value + "%", sql);
        }

        private void AddWhereContains(QueryDefinition.Filter filter, StringBuilder sql)
        {
            sql.Append(GetField(filter.Field) + " LIKE ");
            AddParameter(filter.Field.Name, "%" + filter.Value + "%", sql);
        }

        private void AddWhereDoesNotContain(QueryDefinition.Filter filter, StringBuilder sql)
        {
            sql.Append(GetField(filter.Field) + " NOT LIKE ");
            AddParameter(filter.Field.Name, "%" + filter.Value + "%", sql);
        }

        private void AddWhereEndsWith(QueryDefinition.Filter filter, StringBuilder sql)
        {
            sql.Append(GetField(filter.Field) + " LIKE ");
            AddParameter(filter.Field.Name, "%" + filter.Value, sql);
        }

        private void AddWhereEquals(QueryDefinition.Filter filter, StringBuilder sql)
        {
            sql.Append(GetField(filter.Field) + " = ");
            AddParameter(filter.Field.Name, filter.Value, sql);
        }

        private void AddWhereNotEquals(QueryDefinition.Filter filter, StringBuilder sql)
        {
            sql.Append(GetField(filter.Field) + " <> ");
            AddParameter(filter.Field.Name, filter.Value, sql);
        }

        /// <summary>
        /// Works the same as SqlBuilder.AddParameter: the list count picks the placeholder index,
        /// halved in named mode because each parameter takes a name and a value.
        /// </summary>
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

        private string GetField(QueryDefinition.Field field)
        {
            // Without a SqlBuilder, a field is plain alias.name, with no JSON extraction and no
            // Postfix.
            return _sqlBuilder?.GetField(field) ?? field.TableOrViewAlias + "." + field.Name;
        }
    }
}
