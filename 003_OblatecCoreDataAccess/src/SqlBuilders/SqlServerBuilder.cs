/*
 * SQL Server dialect for SqlBuilder: OFFSET/FETCH paging, ISNULL, JSON_VALUE, and an audit copy
 * into a same-named table in the Audit schema before a delete.
 */
using Oblatec.Core.DataAccess.Model;
using Oblatec.Core.DataAccess.Queries;
using Oblatec.Core.Infrastructure;
using System.Text;

namespace Oblatec.Core.DataAccess.SqlBuilders
{
    public class SqlServerBuilder : SqlBuilder
    {
        public SqlServerBuilder(ICurrentUserAccessor currentUserAccessor, Datamodel model) : base(currentUserAccessor, model)
        {
        }

        protected override string GeneratePaging(int fetch, int offset)
        {
            // Offset comes first here: fetch 10 and offset 20 give "OFFSET 20 ROWS FETCH NEXT 10
            // ROWS ONLY".
            return string.Format("OFFSET {0} ROWS FETCH NEXT {1} ROWS ONLY", offset, fetch);
        }

        protected override string ReplaceNull(string field, string replacementValue, bool isString = true)
        {
            if(isString)
            {
                // Quotes are doubled, so it's becomes 'it''s'; a non-string value is inserted as
                // given.
                replacementValue = "'" + replacementValue.Replace("'", "''") + "'";
            }

            return "ISNULL(" + field + ", " + replacementValue + ")";
        }

        protected override string ReplaceJSON(QueryDefinition.Field field)
        {
            // Path "a.b" gives "JSON_VALUE(Name, '$.a.b')"; a null Path gives "$.".
            return "JSON_VALUE(" + field.Name + ", '$." + (field.Path ?? string.Empty).Replace("'", "''") + "')";
        }

        protected override string InsertDeleteAuditEvent(string tableName, string columns)
        {
            StringBuilder sb = new StringBuilder();

            sb.AppendLine($"INSERT INTO Audit.{tableName} (AuditOP, ModifiedDate, ModifiedUtc, ModifiedBy, {columns})");
            // @DeletedBy and @DeleteID come from GenerateDelete's parameters; getdate is local
            // time and getutcdate is UTC.
            sb.AppendLine($"SELECT 'D' AS AuditOP, getdate() AS ModifiedDate, getutcdate() AS ModifiedUtc, @DeletedBy AS ModifiedBy, {columns} FROM {tableName} WHERE ID = @DeleteID");

            return sb.ToString();
        }
    }
}
