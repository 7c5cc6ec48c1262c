/*
 * Connects the data-access layer to SQL Server. The constructor passes a SqlConnection and a
 * SqlServerBuilder to DatabaseAdapterBase, and every query here runs through the inherited
 * ExecuteReader and ExecuteNonQuery. Schema loading reads INFORMATION_SCHEMA into a new Datamodel,
 * sends each column row to either a table or a view, and then loads sequences into the filled
 * model. Sequence numbers are reserved in one batched statement. Entities are written per table
 * with SqlBulkCopy, which either joins the caller's transaction or opens its own connection.
 */
using System;
using System.Data.SqlClient;
using System.Linq;
using Oblatec.Core.DataAccess.Model;
using Oblatec.Core.DataAccess.Queries;
using System.Collections.Generic;
using Oblatec.Core.Infrastructure;
using System.Data;
using System.Text.RegularExpressions;
using System.Text;
using Oblatec.Core.DataAccess.SqlBuilders;

namespace Oblatec.Core.DataAccess.Adapters
{
    public class SqlServerAdapter : DatabaseAdapterBase
    {
        /// <summary>
        /// Kept alongside the connection passed to the base, so that InsertEntities can open a
        /// separate bulk-copy connection when no transaction is active.
        /// </summary>
        private readonly string _connectionString;

        public SqlServerAdapter(OblatecSettings settings, Datamodel model, ICurrentUserAccessor currentUserAccessor) : 
            base(new SqlConnection(settings.ConnectionString), model, currentUserAccessor, new SqlServerBuilder(currentUserAccessor, model))
        {
            _connectionString = settings.ConnectionString;
        }

        /// <summary>
        /// All requests are sent as one batch. Each UPDATE adds its count and writes the new values
        /// and its request's index into a table variable through OUTPUT. FirstValue is the new
        /// NextValue minus Count: 45 returned with Count 5 gives 40.
        /// </summary>
        public override List<CreatedIDs> CreateIDs(List<CreatedIDs> requests)
        {
            var results = new List<CreatedIDs>();
            var statement = new StringBuilder();
            statement.AppendLine("DECLARE @sequences TABLE ( ID VARCHAR(30), NextValue INT, MinDigits INT, Prefix VARCHAR(30), RequestIndex INT );");

            var updates = new List<object>();
            for (int i = 0; i < requests.Count; i++)
            {
                var request = requests[i];
                // The index i ties each UPDATE to its own parameters and to the RequestIndex in
                // its output row. For example, two requests produce @count0/@seq0 and
                // @count1/@seq1.
                statement.AppendLine($"UPDATE Core_Sequence SET NextValue = NextValue + @count{i} OUTPUT INSERTED.ID, INSERTED.NextValue, INSERTED.MinDigits, INSERTED.Prefix, {i} INTO @sequences WHERE ID = @seq{i};");
                // Parameters are passed as one flat array of name, value, name, value, the same
                // order the other calls in these adapters use.
                updates.Add($"@count{i}");
                updates.Add(request.Count);
                updates.Add($"@seq{i}");
                updates.Add(request.SequenceID);
            }

            // Rows come back in request order. A request whose SequenceID matches no Core_Sequence
            // row produces no output row and therefore no result.
            statement.AppendLine("SELECT ID, NextValue, MinDigits, Prefix, RequestIndex FROM @sequences ORDER BY RequestIndex;");

            using (var reader = ExecuteReader(statement.ToString(), updates.ToArray()))
            {
                while (reader.Read())
                {
                    // Each row names its request, so two requests for one sequence get a block each.
                    var request = requests[reader.GetInt32(4)];
                    results.Add(new CreatedIDs
                    {
                        SequenceID = reader.GetString(0),
                        FirstValue = reader.GetInt32(1) - request.Count,
                        MinDigits = reader.GetInt32(2),
                        Prefix = reader.GetString(3),
                        Count = request.Count,
                        EClass = request.EClass
                    });
                }
            }

            return results;
        }

        /// <summary>
        /// Splits a script on lines that read SQL_STATEMENT_SEPARATOR and runs each piece as its
        /// own command with the same parameter array. For example, A, separator, B runs A and then
        /// B. Blank pieces, such as those between two separators in a row, are skipped.
        /// </summary>
        public override void ExecuteMultiStatementSql(string sql, params object[] parameters)
        {
            StringBuilder statement = new StringBuilder();
            // Lines are trimmed before the comparison, so the separator may be indented but must
            // stand alone on its line. A script whose line breaks differ from Environment.NewLine
            // may arrive as a single line and then runs as one command.
            string[] lines = sql.Split(Environment.NewLine, StringSplitOptions.None)
                                .Select(l => l.Trim())
                                .ToArray();

            foreach (var line in lines)
            {
                if (line == "SQL_STATEMENT_SEPARATOR")
                {
                    if (!string.IsNullOrWhiteSpace(statement.ToString()))
                        ExecuteNonQuery(statement.ToString(), parameters);
                    statement = new StringBuilder();
                }
                else
                {
                    statement.AppendLine(line);
                }
            }

            // Execute any remaining statement (or if there's no SQL_STATEMENT_SEPARATOR at the end
            if (!string.IsNullOrWhiteSpace(statement.ToString()))
            {
                ExecuteNonQuery(statement.ToString(), parameters);
            }
        }

        public override Datamodel LoadDatabaseTables()
        {
            return LoadDatabase();
        }

        /// <summary>
        /// A database may be incompatible with the model essentially in the data, not the code.
        /// </summary>
        /// <returns>A datamodel that matches the database state</returns>
        private Datamodel LoadDatabase()
        {
            // Starts empty, so the result reflects only what the database holds and not the model
            // given to the constructor.
            var model = new Datamodel();

            // The two left joins find the table's primary key and the column's place in it, so each
            // column comes once. PRIMARY_KEY is YES only on a key column.
            using (var reader = ExecuteReader(@"
SELECT c.table_name, 
       c.column_name, 
       c.data_type, 
       c.character_maximum_length, 
       t.table_type, 
       c.is_nullable, 
       CASE WHEN tc.CONSTRAINT_TYPE = 'PRIMARY KEY' AND kcu.COLUMN_NAME = c.COLUMN_NAME THEN 'YES' ELSE 'NO' END AS PRIMARY_KEY
  FROM information_schema.columns AS c
       JOIN information_schema.tables AS t 
            ON t.table_schema = c.table_schema AND t.table_name = c.table_name
       LEFT JOIN INFORMATION_SCHEMA.TABLE_CONSTRAINTS as TC 
            ON tc.TABLE_SCHEMA = c.TABLE_SCHEMA AND tc.TABLE_NAME = c.TABLE_NAME AND tc.CONSTRAINT_TYPE = 'PRIMARY KEY'
       LEFT JOIN INFORMATION_SCHEMA.KEY_COLUMN_USAGE as KCU 
            ON kcu.CONSTRAINT_SCHEMA = tc.CONSTRAINT_SCHEMA AND kcu.CONSTRAINT_NAME = tc.CONSTRAINT_NAME AND kcu.COLUMN_NAME = c.COLUMN_NAME
 WHERE t.table_type IN ( 'BASE TABLE', 'VIEW' )
       AND t.table_schema = 'dbo'
ORDER BY c.table_name, c.ordinal_position"))
            {
                while (reader.Read())
                {
                    // The WHERE filter leaves only VIEW and BASE TABLE rows, so every row that is
                    // not a view belongs to a table.
                    if(reader.GetString(4) == "VIEW")
                    {
                        AddViewColumn(model, reader);
                    }
                    else
                    {
                        AddTableColumn(model, reader);
                    }
                }
            }

            LoadSequences(model);

            return model;
        }

        public override List<Datamodel.View> LoadDatabaseViews()
        {
            // Builds the whole model, including tables and sequences, and returns only its views.
            return LoadDatabase().Views;
        }

        /// <summary>
        /// Entities are grouped by their Table object. Each group is written by one SqlBulkCopy
        /// into dbo followed by the table's FullName.
        /// </summary>
        public override void InsertEntities(List<DynamicEntity> entities)
        {
            foreach (var group in entities.GroupBy(e => e.Table))
            {
                var table = group.Key;
                using DataTable dt = new DataTable();
                // Inside a caller's transaction, the copy uses that connection and transaction, so
                // its rows commit or roll back with them. Otherwise it opens its own connection
                // from _connectionString. CheckConstraints and FireTriggers turn on constraint
                // checks and insert triggers, which bulk copy skips by default.
                using var bulkCopy = (Transaction != null)
                    ? new SqlBulkCopy((SqlConnection)Connection, SqlBulkCopyOptions.CheckConstraints | SqlBulkCopyOptions.FireTriggers, (SqlTransaction)Transaction)
                    : new SqlBulkCopy(_connectionString, SqlBulkCopyOptions.CheckConstraints | SqlBulkCopyOptions.FireTriggers);
                bulkCopy.DestinationTableName = "dbo." + table.FullName;

                // The DataTable's columns follow the order of table.Columns, and each one maps to
                // the destination column of the same name.
                foreach (var column in table.Columns)
                {
                    dt.Columns.Add(column.Name, column.DataTableType);
                    bulkCopy.ColumnMappings.Add(column.Name, column.Name);
                }
                foreach (var entity in group)
                {
                    // Values are produced in the same column order. A field the entity lacks is
                    // passed as null, so the row takes the DataColumn default, which is DBNull
                    // because none is set.
                    var columns = table.Columns.Select(c => (entity.HasField(c.Name)) ? entity.Value(c.Name) : null);
	                dt.Rows.Add(columns.ToArray());
                }
                bulkCopy.WriteToServer(dt);
                bulkCopy.Close();
            }
        }

        private void AddTableColumn(Datamodel model, IDataReader reader)
        {
            string fullName = reader.GetString(0);

            // Ignore tables that don't have underscores. These might actually be tables in the database, but they 
            // don't follow Oblatec conventions. Some of these tables are created by the OpenIddict stuff.
            if (!fullName.Contains('_'))
            {
                return;
            }

            // Splits at the first underscore: Core_Sequence gives group Core and name Sequence.
            // Any later underscores stay in the name, so A_B_C gives A and B_C.
            string group = fullName.Substring(0, fullName.IndexOf('_'));
            string name = fullName.Substring(fullName.IndexOf('_') + 1);

            // Rows arrive sorted by table name, one row per column. The first row of a table
            // creates its entry, and later rows find it by FullName, which Single requires to
            // match exactly one entry.
            if (!model.Tables.Any(t => t.FullName == fullName))
            {
                model.Tables.Add(new Datamodel.Table(name)
                {
                    Name = name,
                    Group = group
                });
            }

            Datamodel.Table table = model.Tables.Single(t => t.FullName == fullName);
            var column = new Datamodel.Column
            {
                Table = table,
                Name = reader.GetString(1),
                Size = reader.IsDBNull(3) ? "" : reader.GetInt32(3).ToString(),
                AllowNull = reader.GetString(5) == "YES",
                IsPrimaryKey = !reader.IsDBNull(6) && reader.GetString(6) == "YES"
            };
            // The type name is upper-cased before SetSqlServerType receives it.
            column.SetSqlServerType(reader.GetString(2).ToUpperInvariant());

            // MSSQL will show -1 for the size of some columns, which indicates MAX
            if(!string.IsNullOrEmpty(column.Size))
            {
                column.Size = column.Size.Replace("-1", "MAX");
            }

            table.Columns.Add(column);
        }

        private void AddViewColumn(Datamodel model, IDataReader reader)
        {
            string fullName = reader.GetString(0);
            // View names that do not fit OBLATEC_VIEW_NAME_PATTERN are skipped. Its first and
            // second capture groups supply the view's group and name.
            Match match = DatabaseAdapterBase.OBLATEC_VIEW_NAME_PATTERN.Match(fullName);
            if (!match.Success)
            {
                return;
            }

            string group = match.Groups[1].Value;
            string viewName = match.Groups[2].Value;

            if (!model.Views.Any(t => t.Name == viewName && t.Group == group))
            {
                model.Views.Add(new Datamodel.View()
                {
                    Name = viewName,
                    Group = group
                });
            }

            Datamodel.View view = model.Views.Single(t => t.Name == viewName && t.Group == group);

            // Unlike table columns, view columns are given no Table reference.
            var column = new Datamodel.Column
            {
                Name = reader.GetString(1),
                Size = reader.IsDBNull(3) ? "" : reader.GetInt32(3).ToString(),
                AllowNull = reader.GetString(5) == "YES",
                IsPrimaryKey = !reader.IsDBNull(6) && reader.GetString(6) == "YES"
            };
            column.SetSqlServerType(reader.GetString(2).ToUpperInvariant());

            // MSSQL will show -1 for the size of some columns, which indicates MAX
            if (!string.IsNullOrEmpty(column.Size))
            {
                column.Size = column.Size.Replace("-1", "MAX");
            }

            view.Columns.Add(column);
        }
    }
}
