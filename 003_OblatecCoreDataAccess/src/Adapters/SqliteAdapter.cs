using Microsoft.Data.Sqlite;
using Oblatec.Core.Infrastructure;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using Oblatec.Core.DataAccess.Model;
using Oblatec.Core.DataAccess.Queries;
using Oblatec.Core.DataAccess.SqlBuilders;

namespace Oblatec.Core.DataAccess.Adapters
{
    public class SqliteAdapter : DatabaseAdapterBase
    {
        private readonly string _connectionString;

        public SqliteAdapter(OblatecSettings settings, Datamodel model, ICurrentUserAccessor currentUserAccessor) :
            base(new SqliteConnection(settings.ConnectionString), model, currentUserAccessor, new SqliteBuilder(currentUserAccessor, model))
        {
            _connectionString = settings.ConnectionString;
        }

        /// <summary>
        /// Reserves Count numbers for each request. FirstValue is the current NextValue, and
        /// NextValue is then raised by Count: NextValue 40 with Count 5 returns 40 and stores 45.
        /// </summary>
        public override List<CreatedIDs> CreateIDs(List<CreatedIDs> requests)
        {
            var results = new List<CreatedIDs>();
            // Outside a transaction of the caller's, the reads and updates get one of their own,
            // so that no other connection reads a sequence between them.
            var ownTransaction = Transaction == null;
            if (ownTransaction)
            {
                BeginTransaction();
            }

            // Requests are handled in order, so two requests for the same sequence get consecutive
            // blocks. Count 5 and then Count 3, starting from 40, return 40 and 45 and leave 48.
            foreach (var request in requests)
            {
                var result = new CreatedIDs();
                using (var reader = ExecuteReader("SELECT NextValue, MinDigits, Prefix FROM Core_Sequence WHERE ID = @seq", "@seq", request.SequenceID))
                {
                    reader.Read();
                    result.SequenceID = request.SequenceID;
                    result.FirstValue = reader.GetInt32(0);
                    result.MinDigits = reader.GetInt32(1);
                    result.Prefix = reader.GetString(2);
                    result.Count = request.Count;
                    result.EClass = request.EClass;
                }

                // The new value is computed from the value just read rather than incremented
                // inside the database, which is why the read and the write must share one
                // transaction.
                ExecuteNonQuery("UPDATE Core_Sequence SET NextValue = @next WHERE ID = @seq",
                    "@next", result.FirstValue + result.Count, "@seq", result.SequenceID);
                results.Add(result);
            }

            // Only a transaction opened here is committed; a caller's transaction stays open for
            // the caller to finish.
            if (ownTransaction)
            {
                CommitTransaction();
            }
            return results;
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
            var model = new Datamodel();

            using (var reader = ExecuteReader("SELECT type, tbl_name FROM sqlite_master WHERE type IN ('view', 'table')"))
            {
                while (reader.Read())
                {
                    if (reader.GetString(0) == "table")
                    {
                        AddTableColumn(model, reader.GetString(1));
                    }
                    else
                    {
                        AddViewColumn(model, reader.GetString(1));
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
        /// Does not split the script: every SQL_STATEMENT_SEPARATOR becomes a semicolon, and the
        /// whole script runs as one command with the shared parameters. Blank or whitespace-only
        /// input does nothing.
        /// </summary>
        public override void ExecuteMultiStatementSql(string sql, params object[] parameters)
        {
            if (string.IsNullOrWhiteSpace(sql))
            {
                return;
            }

            ExecuteNonQuery(sql.Replace("SQL_STATEMENT_SEPARATOR", ";"), parameters);
        }

        /// <summary>
        /// Applies the base conversion first, then narrows SQLite storage values according to the
        /// column's ClrType. With a null column, or a value that is already of the target type, the
        /// base result is returned unchanged.
        /// </summary>
        protected override object CastValue(object value, Datamodel.Column column, string columnName)
        {
            value = base.CastValue(value, column, columnName);

            if (column != null)
            {
                if (column.ClrType == "bool" && value is long)
                {
                    // SQLite stores booleans as integers that are read back as long. A value of 1
                    // gives true; any other number gives false.
                    return (long)value == 1;
                }

                if (column.ClrType == "int" && value is long)
                {
                    // Integers are read back as long, and the cast narrows them to the model's
                    // int.
                    return (int)(long)value;
                }

                if (column.ClrType == "DateTime" && value is string)
                {
                    // Text that matches neither pattern, such as a bare date or ISO text with a T, is
                    // parsed as it stands.
                    return GetDateTimeFromString((string)value) ?? DateTime.Parse((string)value, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.RoundtripKind);
                }
            }

            return value;
        }

        public override void InsertEntities(List<DynamicEntity> entities)
        {
            foreach (var group in entities.GroupBy(e => e.Table))
            {
                var table = group.Key;

                // Insert new entities
                string statement = "INSERT INTO " + table.FullName + " ("
                        + string.Join(",", table.Columns.Select(c => c.Name))
                        + ") VALUES ";

                foreach (var entity in group)
                {
                    List<string> paramNames = new List<string>();
                    var parameters = new List<object>();
                    foreach (var column in table.Columns)
                    {
                        paramNames.Add("@C" + column.Name);
                        parameters.Add("@C" + column.Name);

                        // JSON columns are sent as the string form of the value, and a null value
                        // is sent as null. Other columns send the raw value, or null when the
                        // entity lacks the field.
                        if (column.Type == "JSON")
                        {
                            parameters.Add(entity.Value(column.Name)?.ToString());
                        }
                        else
                        {
                            parameters.Add((entity.HasField(column.Name)) ? entity.Value(column.Name) : null);
                        }
                    }

                    // Each entity is a separate command, so N entities in a group run N INSERT
                    // statements.
                    ExecuteNonQuery(statement + "(" + string.Join(",", paramNames) + ")", parameters.ToArray());
                }
            }
        }

        /// <summary>
        /// Parses SQLite text timestamps of the form yyyy-MM-dd HH:mm:ss, with or without a
        /// three-digit fraction. Returns null when neither pattern matches, and CastValue then
        /// falls back to DateTime.Parse.
        /// </summary>
        private DateTime? GetDateTimeFromString(string date)
        {
            // The pattern with the fraction is tried first because the plain pattern also matches
            // the start of a fractional string and would drop the milliseconds. Neither pattern is
            // anchored, so a match anywhere in the text counts, and a longer fraction keeps only
            // its first three digits.
            string pattern = @"(\d{4})-(\d{2})-(\d{2}) (\d{2}):(\d{2}):(\d{2})\.(\d{3})";
            var match = Regex.Match(date, pattern);
            if (match.Success)
            {
                int year = System.Convert.ToInt32(match.Groups[1].Value);
                int month = System.Convert.ToInt32(match.Groups[2].Value);
                int day = System.Convert.ToInt32(match.Groups[3].Value);
                int hour = System.Convert.ToInt32(match.Groups[4].Value);
                int minute = System.Convert.ToInt32(match.Groups[5].Value);
                int second = System.Convert.ToInt32(match.Groups[6].Value);
                int millisecond = System.Convert.ToInt32(match.Groups[7].Value);

                // The result has Kind Unspecified. Parts out of range, such as month 13, make the
                // constructor throw.
                return new DateTime(year, month, day, hour, minute, second, millisecond);
            }

            pattern = @"(\d{4})-(\d{2})-(\d{2}) (\d{2}):(\d{2}):(\d{2})";
            match = Regex.Match(date, pattern);
            if (match.Success)
            {
                int year = System.Convert.ToInt32(match.Groups[1].Value);
                int month = System.Convert.ToInt32(match.Groups[2].Value);
                int day = System.Convert.ToInt32(match.Groups[3].Value);
                int hour = System.Convert.ToInt32(match.Groups[4].Value);
                int minute = System.Convert.ToInt32(match.Groups[5].Value);
                int second = System.Convert.ToInt32(match.Groups[6].Value);

                return new DateTime(year, month, day, hour, minute, second);
            }

            return null;
        }

        private void AddTableColumn(Datamodel model, string fullName)
        {
            // Ignore openiddict and aspnet tables because that adds a whole bunch of junk to our model
            if(fullName.Contains("OpenIddict") || fullName.Contains("AspNet") ||
                fullName.StartsWith("_Audit", StringComparison.Ordinal) ||
                fullName == "sqlite_sequence" ||
                fullName == "SchemaVersions")
            {
                return;
            }

            // Tables that are kept are split at the first underscore into group and name, so
            // Core_Sequence gives Core and Sequence.
            string group = fullName.Substring(0, fullName.IndexOf('_'));
            string name = fullName.Substring(fullName.IndexOf('_') + 1);

            if (!model.Tables.Any(t => t.FullName == fullName))
            {
                model.Tables.Add(new Datamodel.Table(name)
                {
                    Name = name,
                    Group = group
                });
            }

            Datamodel.Table table = model.Tables.Single(t => t.FullName == fullName);

            // PRAGMA table_info will get table columns, names and types.
            using (var reader = ExecuteReader("PRAGMA table_info(" + fullName + ")"))
            {
                while (reader.Read())
                {
                    Datamodel.Column column = CreateColumnFromTableInfoRow(reader);
                    // The Table link is set here because CreateColumnFromTableInfoRow builds
                    // columns without one. View columns stay unlinked.
                    column.Table = table;
                    table.Columns.Add(column);
                }
            }
        }

        private void AddViewColumn(Datamodel model, string fullName)
        {
            // View names that do not fit OBLATEC_VIEW_NAME_PATTERN are skipped. Capture groups 1
            // and 2 supply the group and the view name.
            Match match = DatabaseAdapterBase.OBLATEC_VIEW_NAME_PATTERN.Match(fullName);
            if (!match.Success)
            {
                return;
            }

            string group = match.Groups[1].Value;
            string viewName = match.Groups[2].Value;

            if (!model.Views.Any(t => t.Name == viewName && t.Group == group))
            {
                model.Views.Add(new Datamodel.View() {
                    Name = viewName,
                    Group = group
                });
            }

            var view = model.Views.Single(t => t.Name == viewName && t.Group == group);

            // PRAGMA table_info will get table columns, names and types.
            using (var reader = ExecuteReader("PRAGMA table_info(" + fullName + ")"))
            {
                while (reader.Read())
                {
                    view.Columns.Add(CreateColumnFromTableInfoRow(reader));
                }
            }
        }

        private Datamodel.Column CreateColumnFromTableInfoRow(IDataReader reader)
        {
            string columnType = reader.GetString(2).ToUpperInvariant();
            // SQLite allows columns with no declared type, such as view columns computed from
            // expressions; these are treated as VARCHAR.
            if(string.IsNullOrEmpty(columnType))
            {
                columnType = "VARCHAR";
            }

            var column = new Datamodel.Column(
                reader.GetString(1),
                null,
                reader.GetString(3) == "0",
                reader.GetString(5) != "0");
            column.SetSqliteType(columnType);
            return column;
        }
    }
}
