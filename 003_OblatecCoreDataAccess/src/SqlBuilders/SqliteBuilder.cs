/*
 * SQLite dialect for SqlBuilder: LIMIT/OFFSET paging, ifnull, json_extract, and an audit copy into
 * a table prefixed "_Audit_" before a delete.
 */
using Oblatec.Core.DataAccess.Model;
using Oblatec.Core.DataAccess.Queries;
using Oblatec.Core.Infrastructure;
using System.Text;

namespace Oblatec.Core.DataAccess.SqlBuilders
{
    public class SqliteBuilder : SqlBuilder
    {
        public SqliteBuilder(ICurrentUserAccessor currentUserAccessor, Datamodel model) : base(currentUserAccessor, model)
        {
        }

        protected override string GeneratePaging(int fetch, int offset)
        {
            // Fetch comes first here: fetch 10 and offset 20 give "LIMIT 10 OFFSET 20".
            return string.Format("LIMIT {0} OFFSET {1}", fetch, offset);
        }

        protected override string ReplaceNull(string field, string replacementValue, bool isString = true)
        {
            if(isString)
            {
                // Quotes are doubled, so it's becomes 'it''s'; a non-string value is inserted as
                // given.
                replacementValue = "'" + replacementValue.Replace("'", "''") + "'";
            }

            return "ifnull(" + field + ", " + replacementValue + ")";
        }

        protected override string ReplaceJSON(QueryDefinition.Field field)
        {
            // Path "a.b" gives "json_extract(Name, '$.a.b')"; a null Path gives "$.".
            return "json_extract(" + field.Name + ", '$." + (field.Path ?? string.Empty).Replace("'", "''") + "')";
        }

        protected override string InsertDeleteAuditEvent(string tableName, string columns)
        {
            StringBuilder sb = new StringBuilder();

            sb.AppendLine($"INSERT INTO _Audit_{tableName} (AuditOP, ModifiedDate, ModifiedUtc, ModifiedBy, {columns})");
            // date('now') gives only the UTC date, while datetime('now') gives the UTC date and
            // time.
            sb.AppendLine($"SELECT 'D' AS AuditOP, date('now') AS ModifiedDate, datetime('now') AS ModifiedUtc, @DeletedBy AS ModifiedBy, {columns} FROM {tableName} WHERE ID = @DeleteID");

            return sb.ToString();
        }
    }
}
