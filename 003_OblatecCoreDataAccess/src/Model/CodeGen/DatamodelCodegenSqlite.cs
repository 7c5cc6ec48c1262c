/*
 * Turns a Datamodel into SQLite script text: tables, audit tables, audit triggers, unique name
 * indices, views, sequences and delete statements, plus upgrade scripts for added or changed
 * columns. Nothing here runs the SQL. InitializeDatabase joins the generators in a fixed order,
 * and the column upgrade paths reuse GenerateTables and GenerateAuditTables to recreate a table
 * from the current model. Some generators change the model objects they are given: AlterColumn
 * temporarily swaps a column's DefaultValue, and GenerateViews clears each view's SqlView, so what
 * later calls see depends on which calls ran before them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Oblatec.Core.Infrastructure;

namespace Oblatec.Core.DataAccess.Model.CodeGen
{
    public class DatamodelCodegenSqlite : IDatamodelCodegenDatabase
    {
        private readonly OblatecSettings _oblatecSettings;

        public DatamodelCodegenSqlite(OblatecSettings oblatecSettings)
        {
            _oblatecSettings = oblatecSettings;
        }

        /// <summary>
        /// SQLite has no TRUNCATE, so each table is emptied with DELETE, and its _Audit_ copy is
        /// emptied too when the table is audited. Statements follow the order of the input tables.
        /// </summary>
        private string TruncateStatements(IEnumerable<Datamodel.Table> tables)
        {
            var sql = new StringBuilder();
            foreach (var table in tables)
            {
                sql.AppendLine($"DELETE FROM {table.FullName};");
                if (table.DoAudit)
                {
                    sql.AppendLine($"DELETE FROM _Audit_{table.FullName};");
                }
            }
            return sql.ToString();
        }

        public string GenerateUserTables()
        {
            // Every statement uses IF NOT EXISTS, so running the script against an existing
            // database leaves the tables as they are. Deleting a role or user cascades to its
            // claims, logins and role links.
            return @"--
-- AspNet tables
--
CREATE TABLE IF NOT EXISTS AspNetRoles(
	Id nvarchar(450) NOT NULL PRIMARY KEY,
	ConcurrencyStamp nvarchar NULL,
	Name nvarchar(256) NULL,
	NormalizedName nvarchar(256) NULL
);

CREATE TABLE IF NOT EXISTS AspNetUsers(
	Id nvarchar(450) NOT NULL PRIMARY KEY,
	AccessFailedCount int NOT NULL,
	ConcurrencyStamp nvarchar NULL,
	Email nvarchar(256) NULL,
	EmailConfirmed bit NOT NULL,
	LockoutEnabled bit NOT NULL,
	LockoutEnd datetimeoffset(7) NULL,
	NormalizedEmail nvarchar(256) NULL,
	NormalizedUserName nvarchar(256) NULL,
	PasswordHash nvarchar NULL,
	PhoneNumber nvarchar NULL,
	PhoneNumberConfirmed bit NOT NULL,
	SecurityStamp nvarchar NULL,
	TwoFactorEnabled bit NOT NULL,
	UserName nvarchar(256) NULL
);

CREATE TABLE IF NOT EXISTS AspNetUserTokens(
	UserId nvarchar(450) NOT NULL,
	LoginProvider nvarchar(450) NOT NULL,
	Name nvarchar(450) NOT NULL,
	Value nvarchar NULL,
    PRIMARY KEY (UserId, LoginProvider, Name)
);

CREATE TABLE IF NOT EXISTS AspNetRoleClaims(
	Id INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT,
	ClaimType nvarchar NULL,
	ClaimValue nvarchar NULL,
	RoleId nvarchar(450) NOT NULL,
    FOREIGN KEY (RoleId) REFERENCES AspNetRoles (Id) ON DELETE CASCADE
);

CREATE TABLE IF NOT EXISTS AspNetUserClaims(
	Id INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT,
	ClaimType nvarchar NULL,
	ClaimValue nvarchar NULL,
	UserId nvarchar(450) NOT NULL,
    FOREIGN KEY (UserId) REFERENCES AspNetUsers (Id) ON DELETE CASCADE
);

CREATE TABLE IF NOT EXISTS AspNetUserLogins(
	LoginProvider nvarchar(450) NOT NULL,
	ProviderKey nvarchar(450) NOT NULL,
	ProviderDisplayName nvarchar NULL,
	UserId nvarchar(450) NOT NULL,
    PRIMARY KEY (UserId, LoginProvider, ProviderKey),
    FOREIGN KEY (UserId) REFERENCES AspNetUsers (Id) ON DELETE CASCADE
);

CREATE TABLE IF NOT EXISTS AspNetUserRoles(
	UserId nvarchar(450) NOT NULL,
	RoleId nvarchar(450) NOT NULL,
    PRIMARY KEY (UserId, RoleId),
    FOREIGN KEY (RoleId) REFERENCES AspNetRoles (Id) ON DELETE CASCADE,
    FOREIGN KEY (UserId) REFERENCES AspNetUsers (Id) ON DELETE CASCADE
);
";
        }

        /// <summary>
        /// Each column becomes one line, and the lines are joined with ",\r\n". For example, a
        /// non-null INTEGER primary key Id with no default becomes "  Id INTEGER NOT NULL PRIMARY
        /// KEY AUTOINCREMENT ". AUTOINCREMENT is added only when the primary key's type is exactly
        /// "INTEGER".
        /// </summary>
        public string GenerateTables(IEnumerable<Datamodel.Table> tables)
        {
            var sql = new StringBuilder();
            foreach (var table in tables)
            {
                sql.AppendLine($"CREATE TABLE IF NOT EXISTS {table.FullName}(");

                var lines = table.Columns.Select(column =>
                    $"  {column.Name} {column.SqliteType}" +
                    (column.AllowNull ? "" : " NOT NULL") +
                    (column.IsPrimaryKey ? (" PRIMARY KEY" + (column.SqliteType == "INTEGER" ? " AUTOINCREMENT" : "")) : "") +
                    (column.DefaultValue != null ? " DEFAULT " + column.DefaultValue : " "));

                sql.AppendLine(string.Join(",\r\n", lines));

                // AppendLine after ");\r\n" leaves a blank line between the table blocks.
                sql.AppendLine(");\r\n");
            }
            return sql.ToString();
        }

        /// <summary>
        /// The audit copy has its own AuditID key and an AuditOp flag, followed by every model
        /// column with its type only. Because it has no NOT NULL, key or default constraints, the
        /// same source row can be recorded many times.
        /// </summary>
        public string GenerateAuditTables(IEnumerable<Datamodel.Table> tables)
        {
            var sql = new StringBuilder();
            foreach (var table in tables.Where(t => t.DoAudit))
            {
                sql.AppendLine($"CREATE TABLE IF NOT EXISTS _Audit_{table.FullName}(");
                sql.AppendLine($@"  AuditID INTEGER NOT NULL PRIMARY KEY AUTOINCREMENT,");
                sql.AppendLine($@"  AuditOp CHAR(1) NOT NULL,");

                var lines = table.Columns.Select(column =>
                    $"  {column.Name} {column.SqliteType}");
                sql.AppendLine(string.Join(",\r\n", lines));
                sql.AppendLine(");\r\n");
            }
            return sql.ToString();
        }

        /// <summary>
        /// The triggers are dropped first, so the CREATE that follows always builds them again with
        /// the table's current column list. Each trigger copies the new.* values into the audit
        /// table, flagged 'I' for an insert or 'U' for an update. These triggers record no deletes.
        /// </summary>
        public string GenerateAuditTriggers(IEnumerable<Datamodel.Table> tables)
        {
            var sql = new StringBuilder();
            foreach (var table in tables.Where(t => t.DoAudit))
            {
                sql.AppendLine($@"DROP TRIGGER IF EXISTS {table.FullName}_Insert;");
                sql.AppendLine($@"DROP TRIGGER IF EXISTS {table.FullName}_Update;");
                sql.AppendLine($@"CREATE TRIGGER IF NOT EXISTS {table.FullName}_Insert AFTER INSERT ON {table.FullName} BEGIN");
                sql.AppendLine($@"INSERT INTO _Audit_{table.FullName} (AuditOP, {string.Join(", ", table.Columns.Select(c => c.Name))})");
                sql.AppendLine($@"VALUES ('I', {string.Join(", ", table.Columns.Select(c => "new." + c.Name))});");
                sql.AppendLine($@"END;");
                sql.AppendLine($@"CREATE TRIGGER IF NOT EXISTS {table.FullName}_Update AFTER UPDATE ON {table.FullName} BEGIN");
                sql.AppendLine($@"INSERT INTO _Audit_{table.FullName} (AuditOP, {string.Join(", ", table.Columns.Select(c => c.Name))})");
                sql.AppendLine($@"VALUES ('U', {string.Join(", ", table.Columns.Select(c => "new." + c.Name))});");
                sql.AppendLine($@"END;");
            }
            return sql.ToString();
        }

        /// <summary>
        /// Only tables that forbid duplicate names, have a Name column and are not in the
        /// "ResultEntity" category get a unique index on Name. The index is dropped and rebuilt so
        /// that it matches the current table.
        /// </summary>
        public string GenerateIndices(IEnumerable<Datamodel.Table> tables)
        {
            var sql = new StringBuilder();
            foreach (var table in tables.Where(x => !x.AllowDuplicateNames && x.Columns.ContainsName("Name") && x.TableCategory != "ResultEntity"))
            {
                sql.AppendLine($@"DROP INDEX IF EXISTS UQ_Name_{table.FullName}");
                // These statements are separated by a SQL_STATEMENT_SEPARATOR marker line instead
                // of the semicolons that the other generators use.
                sql.AppendLine($@"SQL_STATEMENT_SEPARATOR
");
                sql.AppendLine($@"CREATE UNIQUE INDEX IF NOT EXISTS UQ_Name_{table.FullName} ON {table.FullName} ( Name )");
                sql.AppendLine($@"SQL_STATEMENT_SEPARATOR
");
            }
            return sql.ToString();
        }

        public string GenerateViews(List<Datamodel.View> views)
        {
            var sql = new StringBuilder();
            foreach (var view in views)
            {
                // The view SQL is rewritten for SQLite: the "Audit." schema prefix becomes the
                // "_Audit_" table prefix (for example, Audit.Orders becomes _Audit_Orders), "dbo."
                // is removed, and every "+" becomes the "||" concatenation operator.
                var lines = view.SqlView.Replace("Audit.", "_Audit_").Replace("dbo.", "").Replace("+", "||").Split(Environment.NewLine);
                sql.AppL("DROP VIEW IF EXISTS " + view.FullName + ";");
                sql.AppL("CREATE VIEW " + view.FullName + " AS");
                foreach (var line in lines)
                {
                    sql.AppL(line);
                }
                sql.AppL(";");

                // Clears the view's SQL in the model after it has been emitted, so a later call
                // that gets the same view object has no SqlView text to rewrite.
                view.SqlView = null;
            }
            return sql.ToString();
        }

        /// <summary>
        /// Each missing column gets its own transaction. When a column is NOT NULL and has no
        /// default, it is added with UpgradeDefaultValue so that existing rows get a value, and the
        /// table is then rebuilt by AlterColumn. A column with a default gets that default, and a
        /// nullable column with no default gets neither.
        /// </summary>
        public string GenerateMissingColumns(DatamodelDifferences differences)
        {
            var sb = new StringBuilder();

            foreach (var column in differences.MissingColumns)
            {
                sb.AppendLine("BEGIN TRANSACTION;");
                sb.AppendLine($"ALTER TABLE {column.Table.FullName} ADD COLUMN {column.Name} {column.SqliteType} {column.AllowNullString} ");

                if (string.IsNullOrEmpty(column.DefaultValue) && !column.AllowNull)
                {
                    sb.AppendLine("DEFAULT " + column.UpgradeDefaultValue + ";");
                    AlterColumn(sb, column);
                }
                else if (!string.IsNullOrEmpty(column.DefaultValue))
                {
                    sb.AppendLine("DEFAULT " + column.DefaultValue + ";");
                }
                else
                {
                    sb.AppendLine(";");
                }

                // The audit copy gets the column with its type only, as in GenerateAuditTables.
                if (column.Table.DoAudit)
                    sb.AppendLine($"ALTER TABLE _Audit_{column.Table.FullName} ADD COLUMN {column.Name} {column.SqliteType};");
                sb.AppendLine($"COMMIT;");
            }

            return sb.ToString();
        }

        /// <summary>
        /// Item1 is the column as it was before and Item2 is the column as it is now. The table is
        /// rebuilt, and an audited table's audit copy is rebuilt in the same way inside the same
        /// transaction.
        /// </summary>
        public string GenerateAlterColumns(List<Tuple<Datamodel.Column, Datamodel.Column>> differentColumns)
        {
            var sb = new StringBuilder();

            foreach(var difference in differentColumns)
            {
                var previousColumn = difference.Item1;
                var column = difference.Item2;
                
                sb.AppendLine("BEGIN TRANSACTION;");
                AlterColumn(sb, column, previousColumn);

                if (column.Table.DoAudit)
                {
                    var columnNames = string.Join(", ", column.Table.Columns.Select(x => x.Name));
                    sb.AppendLine($"ALTER TABLE _Audit_{column.Table.FullName} RENAME TO tmp__Audit_{column.Table.FullName};");
                    sb.AppendLine(GenerateAuditTables(new List<Datamodel.Table> { column.Table }));
                    // AuditID is copied explicitly, so existing audit rows keep their ids and new
                    // ones continue after them.
                    sb.AppendLine($"INSERT INTO _Audit_{column.Table.FullName}(AuditID, AuditOP, {columnNames})SELECT AuditID, AuditOP, {columnNames} FROM tmp__Audit_{column.Table.FullName};");
                    sb.AppendLine($"DROP TABLE tmp__Audit_{column.Table.FullName};");
                }

                sb.AppendLine($"COMMIT;");
            }

            return sb.ToString();
        }

        private void AlterColumn(StringBuilder sql, Datamodel.Column column, Datamodel.Column previousColumn = null)
        {
            // Records whether the model itself had a default, because DefaultValue may be
            // overwritten below and the final step needs the original state.
            var defaultValue = column.DefaultValue;

            // When there is no model default, the upgrade default is put in temporarily, so the
            // rebuilt table can accept existing rows in a NOT NULL column.
            if (!string.IsNullOrEmpty(column.UpgradeDefaultValue) && string.IsNullOrEmpty(defaultValue))
            {
                column.DefaultValue = column.UpgradeDefaultValue;
            }

            // SQLite cannot change a column in place, so the table is renamed, recreated from the
            // model under its old name, refilled with the same column list, and the renamed copy
            // dropped.
            // The legacy rename leaves the views reading the table by its name, not by tmp_.
            sql.AppendLine("PRAGMA legacy_alter_table = ON;");
            sql.AppendLine($@"ALTER TABLE {column.Table.FullName} RENAME TO tmp_{column.Table.FullName};");
            sql.AppendLine(GenerateTables(new List<Datamodel.Table> { column.Table }));

            // When a column changes from nullable to NOT NULL, existing NULLs in the renamed copy
            // are first set to the default, which may be the temporary upgrade default. Otherwise
            // the copy into the new NOT NULL table would fail on those rows.
            if (previousColumn != null && !column.AllowNull && previousColumn.AllowNull)
            {
                sql.AppendLine($@"UPDATE tmp_{column.Table.FullName} SET {column.Name} = {column.DefaultValue} WHERE {column.Name} IS NULL;");
            }

            // The same column list from the current model is used on both sides of the copy, so
            // the old table must already contain every model column.
            var columnNames = string.Join(", ", column.Table.Columns.Select(x => x.Name));

            sql.AppendLine($@"INSERT INTO {column.Table.FullName}({columnNames})SELECT {columnNames} FROM tmp_{column.Table.FullName};");
            sql.AppendLine($@"DROP TABLE tmp_{column.Table.FullName};");

            // remove the default value after all the alterations are made.
            if (!string.IsNullOrEmpty(column.UpgradeDefaultValue) && string.IsNullOrEmpty(defaultValue))
            {
                column.DefaultValue = null;

                sql.AppendLine($@"ALTER TABLE {column.Table.FullName} RENAME TO tmp_{column.Table.FullName};");
                sql.AppendLine(GenerateTables(new List<Datamodel.Table> { column.Table }));
                sql.AppendLine($@"INSERT INTO {column.Table.FullName}({columnNames})SELECT {columnNames} FROM tmp_{column.Table.FullName};");
                sql.AppendLine($@"DROP TABLE tmp_{column.Table.FullName};");
            }
        }

        /// <summary>
        /// Only tables whose ids come from a generated sequence get a Core_Sequence row.
        /// </summary>
        public string UpsertSequences(IEnumerable<Datamodel.Table> tables)
        {
            var sql = new StringBuilder();
            foreach (var table in tables.Where(x => x.IDIsGeneratedSequence))
            {
                sql.AppendLine(UpsertSequence(new Sequence { ID = table.SequenceID, Prefix = table.IDPrefix, MinDigits = table.IDMinDigits }));
            }
            return sql.ToString();
        }

        public string UpsertSequence(Sequence sequence)
        {
            // INSERT OR REPLACE overwrites Prefix and MinDigits from the model. COALESCE keeps the
            // existing NextValue, so a sequence at 42 stays at 42, and a new sequence starts at 1.
            return $@"INSERT OR REPLACE INTO Core_Sequence (ID, NextValue, Prefix, MinDigits) 
                      VALUES ('{sequence.ID}', COALESCE((SELECT NextValue FROM Core_Sequence WHERE ID = '{sequence.ID}'), 1), '{sequence.Prefix}', {sequence.MinDigits});";
        }

        public string TruncateTables(IEnumerable<Datamodel.Table> tables)
        {
            return TruncateStatements(tables);
        }

        /// <summary>
        /// Order matters: the base tables come first, then the audit tables, then the triggers that
        /// write into them, then the sequences. Views come after all the tables they read. Unique
        /// indices are not part of this script.
        /// </summary>
        public string InitializeDatabase(Datamodel model)
        {
            var sql = new StringBuilder();
            sql.AppendLine(GenerateUserTables());
            sql.AppendLine(GenerateTables(model.Tables));
            sql.AppendLine(GenerateAuditTables(model.Tables));
            sql.AppendLine(GenerateAuditTriggers(model.Tables));
            sql.AppendLine(UpsertSequences(model.Tables));
            sql.AppendLine(GenerateViews(model.Views));
            sql.AppendLine(InsertSeedData());
            return sql.ToString();
        }

        public string InsertSeedData()
        {
            return "";
        }
    }
}
