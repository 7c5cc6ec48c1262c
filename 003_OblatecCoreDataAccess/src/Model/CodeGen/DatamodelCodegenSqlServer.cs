/*
 * Turns the datamodel's tables, columns, views and sequence settings into SQL Server script text;
 * nothing here opens a connection. Each method returns a string, and most split it into batches
 * with a literal SQL_STATEMENT_SEPARATOR line that SQL Server itself would reject, so the text
 * must be split on that marker before it runs. InitializeDatabase chains the create methods for an
 * empty database. GenerateIndices, GenerateMissingColumns, GenerateAlterColumns and TruncateTables
 * are not called by it and need the tables to exist already. Model names, types, sizes and
 * defaults are pasted in verbatim, with no quoting added.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Oblatec.Core.Infrastructure;

namespace Oblatec.Core.DataAccess.Model.CodeGen
{
    public class DatamodelCodegenSqlServer : IDatamodelCodegenDatabase
    {
        private readonly OblatecSettings _oblatecSettings;

        public DatamodelCodegenSqlServer(OblatecSettings oblatecSettings)
        {
            _oblatecSettings = oblatecSettings;
        }

        /// <summary>
        /// Emits one CREATE TABLE per table, with its columns in Columns order, and every column
        /// line ends in a comma, the last one too. For example, a column Code of type NVARCHAR,
        /// Size 50 and AllowNullString NOT NULL gives the line Code NVARCHAR(50) NOT NULL,. Only
        /// columns and inline primary keys are written here; indexes come from GenerateIndices.
        /// </summary>
        public string GenerateTables(IEnumerable<Datamodel.Table> tables)
        {
            var sb = new StringBuilder();

            foreach (var table in tables)
            {
                sb.AppL("CREATE TABLE {0}(", table.FullName);

                foreach (var col in table.Columns)
                {
                    sb.Append(col.Name);
                    sb.Append(" " + col.SqlServerType);
                    if (!string.IsNullOrEmpty(col.Size))
                        sb.Append("(" + col.Size + ")");
                    sb.Append(" " + col.AllowNullString);
                    if (col.IsPrimaryKey)
                    {
                        sb.Append(" PRIMARY KEY");
                        // Only BIGINT and INT keys become IDENTITY(1,1), so the database numbers
                        // new rows 1, 2, 3 and inserts normally leave the column out. Keys of any
                        // other type, such as NVARCHAR, must be filled by the caller.
                        if (col.SqlServerType == "BIGINT" || col.SqlServerType == "INT")
                            sb.Append(" IDENTITY(1,1)");
                    }

                    // DefaultValue is raw SQL, so a text default must carry its own quotes, as in
                    // 'New'; a null DefaultValue adds no clause.
                    if (col.DefaultValue != null)
                        sb.Append(" DEFAULT " + col.DefaultValue);
                    sb.AppendLine(",");
                }
                sb.AppendLine(")");
                sb.AppendLine("SQL_STATEMENT_SEPARATOR" + Environment.NewLine);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Each index is wrapped in IF NOT EXISTS against sys.indexes by name, so the script can
        /// run again on a database that already has it. The blocks are joined by line breaks only,
        /// with no separator, so the result is a single batch.
        /// </summary>
        public string GenerateIndices(IEnumerable<Datamodel.Table> tables)
        {
            var sb = new StringBuilder();

            // A table gets UQ_Name__ only if it has a Name column, does not set
            // AllowDuplicateNames and is not in the ResultEntity category. The index then rejects
            // a second row with the same Name.
            foreach (var table in tables.Where(x => !x.AllowDuplicateNames && x.Columns.ContainsName("Name") && x.TableCategory != "ResultEntity"))
                sb.AppendLine($@"IF NOT EXISTS(SELECT * FROM sys.indexes WHERE name = 'UQ_Name__{table.FullName}' AND object_id = OBJECT_ID('dbo.{table.FullName}'))
    BEGIN
        CREATE UNIQUE INDEX UQ_Name__{table.FullName} ON dbo.{table.FullName} ( Name )
    END");

            // Every column with a ForeignKeyTo value gets a plain index, for example
            // FK__Lab_Sample__SampleTypeID for column SampleTypeID of a table whose FullName is
            // Lab_Sample. Only the index is made; this class declares no foreign key constraint
            // for model tables.
            foreach (var table in tables.Where(x => x.Columns.Any(c => !string.IsNullOrEmpty(c.ForeignKeyTo))))
                foreach (var col in table.Columns.Where(x => !string.IsNullOrEmpty(x.ForeignKeyTo)))
                    sb.AppendLine($@"IF NOT EXISTS(SELECT * FROM sys.indexes WHERE name = 'FK__{table.FullName}__{col.Name}' AND object_id = OBJECT_ID('dbo.{table.FullName}'))
    BEGIN
        CREATE INDEX FK__{table.FullName}__{col.Name} ON dbo.{table.FullName} ( {col.Name} )
    END");

            return sb.ToString();
        }

        /// <summary>
        /// Adds each missing column to its table and, when the table is audited and its audit table
        /// exists, to the audit copy as well. The ADD spans two lines, with the name on the first
        /// and type, size and nullability on the next, and SQL Server reads this as one statement.
        /// </summary>
        public string GenerateMissingColumns(DatamodelDifferences differences)
        {
            var sb = new StringBuilder();

            foreach (var col in differences.MissingColumns)
            {
                sb.AppendLine("ALTER TABLE " + col.Table.FullName + " ADD " + col.Name);
                sb.Append(col.SqlServerType ?? "");
                if (!string.IsNullOrEmpty(col.Size))
                    sb.Append("(" + col.Size + ")");
                sb.AppendLine(" " + col.AllowNullString);

                // This branch handles a NOT NULL column that has no DefaultValue but has an
                // UpgradeDefaultValue. SQL Server will not add a NOT NULL column to a table with
                // rows unless a default fills them, so UpgradeDefaultValue is attached to the ADD.
                // The ALTER COLUMN after it restates the type, size and nullability on their own.
                if (string.IsNullOrEmpty(col.DefaultValue) && !string.IsNullOrEmpty(col.UpgradeDefaultValue) && !col.AllowNull)
                {
                    sb.AppendLine("DEFAULT " + col.UpgradeDefaultValue);
                    sb.AppendLine("SQL_STATEMENT_SEPARATOR");

                    sb.AppendLine("ALTER TABLE " + col.Table.FullName + " ALTER COLUMN " + col.Name);
                    sb.Append(col.SqlServerType ?? "");
                    if (!string.IsNullOrEmpty(col.Size))
                        sb.Append("(" + col.Size + ")");
                    sb.AppendLine(" " + col.AllowNullString);
                }
                else if (!string.IsNullOrEmpty(col.DefaultValue))
                {
                    sb.AppendLine("DEFAULT " + col.DefaultValue);
                }
                
                sb.AppendLine("SQL_STATEMENT_SEPARATOR");

                // The audit copy gets only type and size, with no nullability or default clause,
                // matching the columns GenerateAuditTables writes. The IF EXISTS guard skips it
                // when the audit table has not been created.
                if (col.Table.DoAudit)
                {
                    sb.AppL("IF EXISTS ( SELECT * FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_SCHEMA = 'Audit' AND TABLE_NAME = '{0}' )", col.Table.FullName);
                    sb.AppL("BEGIN");

                    sb.AppendLine("ALTER TABLE Audit." + col.Table.FullName + " ADD " + col.Name + " ");
                    sb.Append(col.SqlServerType ?? "");
                    if (!string.IsNullOrEmpty(col.Size))
                        sb.Append("(" + col.Size + ")");
                    sb.AppendLine();

                    sb.AppL("END");
                    sb.AppL("SQL_STATEMENT_SEPARATOR" + Environment.NewLine);
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Each pair is (the database's column, the model's column). The ALTER statements below use
        /// the model's definition throughout; databaseCol is read only for its AllowNull flag.
        /// </summary>
        public string GenerateAlterColumns(List<Tuple<Datamodel.Column, Datamodel.Column>> differentColumns)
        {
            var sb = new StringBuilder();

            foreach (var item in differentColumns)
            {
                var databaseCol = item.Item1;
                var modelCol = item.Item2;

                // The constraint name is built from the table group, name and column. For example,
                // group Lab, table Sample and column Grade give DF_Lab_Sample_Grade. It is dropped
                // first because SQL Server will not alter a column that still has a default bound
                // to it.
                string DF_Name = "DF_" + modelCol.Table.Group + "_" + modelCol.Table.Name + "_" + modelCol.Name;

                // Only a default constraint with exactly this name is found and dropped.
                sb.AppendLine("IF EXISTS(SELECT * FROM sys.objects WHERE type = 'D' AND name = '"+DF_Name+"')");
                sb.AppendLine("BEGIN");
                sb.AppendLine("ALTER TABLE " + modelCol.Table.FullName + " DROP CONSTRAINT " + DF_Name);
                sb.AppendLine("END");
                sb.AppendLine("SQL_STATEMENT_SEPARATOR");

                // This runs when the column becomes NOT NULL: the model's column (modelCol) is
                // NOT NULL and the database's (databaseCol) allows nulls. The rows that hold NULL
                // are filled with UpgradeDefaultValue, or DefaultValue if that is empty, before the
                // ALTER COLUMN; the other rows keep their values.
                if (!modelCol.AllowNull && databaseCol.AllowNull)
                {
                    var upgradeDefaultValue = string.IsNullOrEmpty(modelCol.UpgradeDefaultValue) ? modelCol.DefaultValue : modelCol.UpgradeDefaultValue;
                    sb.AppendLine("UPDATE " + modelCol.Table.FullName + " SET " + modelCol.Name + " = " + upgradeDefaultValue + " WHERE " + modelCol.Name + " IS NULL");
                    sb.AppendLine("SQL_STATEMENT_SEPARATOR");
                }

                // The column is restated wholly from the model, so type, size and nullability
                // change in one statement. ALTER COLUMN cannot carry a default, which is why the
                // default is added again separately below.
                sb.Append("ALTER TABLE " + modelCol.Table.FullName + " ALTER COLUMN " + modelCol.Name + " " + modelCol.SqlServerType);
                if (!string.IsNullOrEmpty(modelCol.Size))
                    sb.Append("(" + modelCol.Size + ")");
                sb.AppendLine(" " + modelCol.AllowNullString);

                // The default is added back under DF_Name, so the drop above finds it the next
                // time this column changes. If the model has no DefaultValue, the column is left
                // with no default after the drop.
                if (!string.IsNullOrEmpty(modelCol.DefaultValue))
                {
                    sb.AppendLine("SQL_STATEMENT_SEPARATOR");
                    sb.AppendLine("ALTER TABLE " + modelCol.Table.FullName + " ADD CONSTRAINT " + DF_Name + " DEFAULT " + modelCol.DefaultValue + " FOR " + modelCol.Name);
                }

                sb.AppendLine("SQL_STATEMENT_SEPARATOR");

                // The audit copy is changed to the new type and size, with no nullability clause
                // like its other columns, and only when the audit table exists.
                if (modelCol.Table.DoAudit)
                {
                    sb.AppL("IF EXISTS ( SELECT * FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_SCHEMA = 'Audit' AND TABLE_NAME = '{0}' )", modelCol.Table.FullName);
                    sb.AppL("BEGIN");
                    
                    sb.Append("ALTER TABLE Audit." + modelCol.Table.FullName + " ALTER COLUMN " + modelCol.Name + " " + modelCol.SqlServerType);
                    if (!string.IsNullOrEmpty(modelCol.Size))
                        sb.Append("(" + modelCol.Size + ")");
                    sb.AppendLine();

                    sb.AppendLine("END");
                    sb.AppendLine("SQL_STATEMENT_SEPARATOR");
                }
            }

            return sb.ToString();
        }

        /// <summary>
        /// Creates the Audit schema if it is missing, then an Audit table of the same FullName for
        /// each table with DoAudit. CREATE SCHEMA must be the only statement in its batch, so it
        /// runs through sp_executesql rather than sitting directly inside the IF block.
        /// </summary>
        public string GenerateAuditTables(IEnumerable<Datamodel.Table> tables)
        {
            var sb = new StringBuilder();

            sb.AppL(@"IF NOT EXISTS ( SELECT schema_name FROM information_schema.schemata WHERE schema_name = 'Audit' )");
            sb.AppL(@"BEGIN");
            sb.AppL(@"  EXEC sp_executesql N'CREATE SCHEMA Audit'");
            sb.AppL(@"END" + Environment.NewLine);

            foreach (var table in tables.Where(t => t.DoAudit))
            {
                sb.AppL(@"IF NOT EXISTS ( SELECT * FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_SCHEMA = 'Audit' AND TABLE_NAME = '{0}' )", table.FullName);
                sb.AppL(@"BEGIN");
                sb.AppL("CREATE TABLE Audit.{0}(", table.FullName);
                sb.AppL("  AuditID BIGINT NOT NULL PRIMARY KEY IDENTITY(1, 1),");
                sb.AppL("  AuditOp CHAR(1) NOT NULL,");

                // Model columns are copied by type and size only, with no PRIMARY KEY, IDENTITY,
                // nullability or default. One base row can therefore appear in many audit rows,
                // and its ID values insert as plain data.
                foreach (var col in table.Columns)
                    sb.AppL("  {0} {1}{2},", col.Name, col.SqlServerType, !string.IsNullOrEmpty(col.Size) ? "(" + col.Size + ")" : "");

                sb.AppL(")");
                sb.AppL(@"END");
                sb.AppL("SQL_STATEMENT_SEPARATOR" + Environment.NewLine);
            }

            return sb.ToString();
        }

        /// <summary>
        /// For each audited table, drops and recreates an insert trigger and an update trigger,
        /// which copy every row of INSERTED, the new values, into the audit table with AuditOP 'I'
        /// or 'U'. No delete trigger is made, so deletes and TRUNCATE leave no audit row. The
        /// column list follows table.Columns in the same order for INSERT and SELECT, so the audit
        /// table must hold each of those columns.
        /// </summary>
        public string GenerateAuditTriggers(IEnumerable<Datamodel.Table> tables)
        {
            var sb = new StringBuilder();

            foreach (var table in tables.Where(t => t.DoAudit))
            {
                sb.AppL("DROP TRIGGER IF EXISTS " + table.FullName + "_Insert");
                // The separator after each DROP is needed because CREATE TRIGGER must be the first
                // statement in its batch.
                sb.AppL("SQL_STATEMENT_SEPARATOR");

                sb.AppL("CREATE TRIGGER " + table.FullName + "_Insert ON " + table.FullName + " FOR INSERT AS");
                sb.AppL("INSERT INTO Audit." + table.FullName + " (AuditOP, " + string.Join(", ", table.Columns.Select(c => c.Name)) + ")");
                sb.AppL("SELECT 'I', " + string.Join(", ", table.Columns.Select(c => c.Name)) + "");
                sb.AppL("FROM INSERTED");
                sb.AppL("SQL_STATEMENT_SEPARATOR\r\n");

                sb.AppL("DROP TRIGGER IF EXISTS " + table.FullName + "_Update");
                sb.AppL("SQL_STATEMENT_SEPARATOR");
                sb.AppL("CREATE TRIGGER " + table.FullName + "_Update ON " + table.FullName + " FOR UPDATE AS");
                sb.AppL("INSERT INTO Audit." + table.FullName + " (AuditOP, " + string.Join(", ", table.Columns.Select(c => c.Name)) + ")");
                sb.AppL("SELECT 'U', " + string.Join(", ", table.Columns.Select(c => c.Name)) + "");
                sb.AppL("FROM INSERTED");
                sb.AppL("SQL_STATEMENT_SEPARATOR" + Environment.NewLine);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Writes one upsert for each table with IDIsGeneratedSequence set, taking the sequence ID,
        /// prefix and minimum digit count from the table.
        /// </summary>
        public string UpsertSequences(IEnumerable<Datamodel.Table> tables)
        {
            var sb = new StringBuilder();

            foreach (var table in tables.Where(x => x.IDIsGeneratedSequence))
                sb.AppL(UpsertSequence(new Sequence { ID = table.SequenceID, Prefix = table.IDPrefix, MinDigits = table.IDMinDigits }));

            return sb.ToString();
        }

        /// <summary>
        /// An existing Core_Sequence row gets only its prefix and minDigits updated, so NextValue
        /// survives a rerun, and a new row starts NextValue at 1. For example, ID Sample, prefix S
        /// and MinDigits 5 insert ('Sample', 'S', 1, 5). ID and prefix go inside single quotes as
        /// they are, and MinDigits goes in unquoted. Placeholders {3} and {4} receive the same ID
        /// as {0}.
        /// </summary>
        public string UpsertSequence(Sequence sequence)
        {
            return string.Format(@"IF EXISTS (SELECT * FROM Core_Sequence WHERE ID = '{0}')
BEGIN
   UPDATE Core_Sequence SET prefix = '{1}', minDigits = {2} WHERE ID = '{3}'
END 
ELSE
BEGIN
   INSERT INTO Core_Sequence (ID, Prefix, NextValue, MinDigits) VALUES ('{4}', '{5}', 1, {6}) 
END
SQL_STATEMENT_SEPARATOR
", sequence.ID, sequence.Prefix, sequence.MinDigits, sequence.ID, sequence.ID, sequence.Prefix, sequence.MinDigits);
        }

        /// <summary>
        /// Emits a TRUNCATE for each table in dbo and, when DoAudit is set, for its Audit copy, so
        /// the history is cleared along with the data. The statements are joined without
        /// separators, in the order the tables are given. TRUNCATE fires no triggers, so no audit
        /// rows are written by the clearing.
        /// </summary>
        public string TruncateTables(IEnumerable<Datamodel.Table> tables)
        {
            var sb = new StringBuilder();

            foreach (var table in tables)
            {
                sb.AppL("TRUNCATE TABLE dbo.{0}", table.FullName);
                if (table.DoAudit)
                    sb.AppL("TRUNCATE TABLE Audit.{0}", table.FullName);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Drops each view if it is present and creates it again from SqlView, pasted unchanged
        /// after AS, so a changed definition replaces the old one on every run. The method changes
        /// its input: every view passed in has SqlView set to null when it returns.
        /// </summary>
        public string GenerateViews(List<Datamodel.View> views)
        {
            var sb = new StringBuilder();

            foreach (var view in views)
            {
                sb.AppL("DROP VIEW IF EXISTS " + view.FullName);
                sb.AppL("SQL_STATEMENT_SEPARATOR");

                sb.AppL("CREATE VIEW " + view.FullName + " AS " + view.SqlView);
                sb.AppL("SQL_STATEMENT_SEPARATOR");

                // Prevent duplicate views generation.
                view.SqlView = null;
            }

            return sb.ToString();
        }

        /// <summary>
        /// Builds the script for an empty database in a fixed order: Identity and OpenIddict
        /// tables, model tables, audit tables, audit triggers, sequences, views, then seed data.
        /// Triggers come after both the base and audit tables they name, and the sequence rows need
        /// Core_Sequence to exist already. Indexes are not included. Because GenerateViews clears
        /// SqlView, this call leaves the model's views without their SQL.
        /// </summary>
        public string InitializeDatabase(Datamodel model)
        {
            var sb = new StringBuilder();

            sb.AppendLine("-- #############################");
            sb.AppendLine("-- CREATE ASP.NET USER MANAGEMENT TABLES");
            sb.AppendLine(GenerateUserTables());

            sb.AppendLine("-- #############################");
            sb.AppendLine("-- CREATE TABLES");
            sb.AppendLine(GenerateTables(model.Tables));
            
            sb.AppendLine("-- #############################");
            sb.AppendLine("-- CREATE AUDIT TABLES");
            sb.AppendLine(GenerateAuditTables(model.Tables));

            sb.AppendLine("-- #############################");
            sb.AppendLine("-- CREATE AUDIT TRIGGERS");
            sb.AppendLine(GenerateAuditTriggers(model.Tables));

            sb.AppendLine("-- #############################");
            sb.AppendLine("-- CREATE SEQUENCES");
            sb.AppendLine(UpsertSequences(model.Tables));

            sb.AppendLine("-- #############################");
            sb.AppendLine("-- CREATE VIEWS");
            sb.AppendLine(GenerateViews(model.Views));

            sb.AppendLine("-- #############################");
            sb.AppendLine("-- SEED DATA");
            sb.AppendLine(InsertSeedData());

            return sb.ToString();
        }

        /// <summary>
        /// Returns a fixed script for the ASP.NET Core Identity and OpenIddict tables that does not
        /// depend on the model. Each foreign key is added after both of its tables exist, with WITH
        /// CHECK ADD and then CHECK CONSTRAINT. The Identity keys cascade deletes from users and
        /// roles to claims, logins and role links, while the OpenIddict keys do not cascade. No
        /// CREATE TABLE here is guarded by IF NOT EXISTS, and the column End is bracketed because
        /// END is a reserved word.
        /// </summary>
        public string GenerateUserTables()
        {
            return @"
CREATE TABLE AspNetRoleClaims(
	Id int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	ClaimType nvarchar(max) NULL,
	ClaimValue nvarchar(max) NULL,
	RoleId nvarchar(450) NOT NULL
)
SQL_STATEMENT_SEPARATOR

CREATE TABLE AspNetRoles(
	Id nvarchar(450) NOT NULL PRIMARY KEY,
	ConcurrencyStamp nvarchar(max) NULL,
	Name nvarchar(256) NULL,
	NormalizedName nvarchar(256) NULL
)
SQL_STATEMENT_SEPARATOR

CREATE TABLE AspNetUserClaims(
	Id int IDENTITY(1,1) NOT NULL PRIMARY KEY,
	ClaimType nvarchar(max) NULL,
	ClaimValue nvarchar(max) NULL,
	UserId nvarchar(450) NOT NULL
)
SQL_STATEMENT_SEPARATOR

CREATE TABLE AspNetUserLogins(
	LoginProvider nvarchar(450) NOT NULL,
	ProviderKey nvarchar(450) NOT NULL,
	ProviderDisplayName nvarchar(max) NULL,
	UserId nvarchar(450) NOT NULL,
 CONSTRAINT PK_AspNetUserLogins PRIMARY KEY CLUSTERED 
(
	LoginProvider ASC,
	ProviderKey ASC
)
)
SQL_STATEMENT_SEPARATOR

CREATE TABLE AspNetUserRoles(
	UserId nvarchar(450) NOT NULL,
	RoleId nvarchar(450) NOT NULL,
 CONSTRAINT PK_AspNetUserRoles PRIMARY KEY CLUSTERED 
(
	UserId ASC,
	RoleId ASC
)
)

SQL_STATEMENT_SEPARATOR

CREATE TABLE AspNetUsers(
	Id nvarchar(450) NOT NULL PRIMARY KEY,
	AccessFailedCount int NOT NULL,
	ConcurrencyStamp nvarchar(max) NULL,
	Email nvarchar(256) NULL,
	EmailConfirmed bit NOT NULL,
	LockoutEnabled bit NOT NULL,
	LockoutEnd datetimeoffset(7) NULL,
	NormalizedEmail nvarchar(256) NULL,
	NormalizedUserName nvarchar(256) NULL,
	PasswordHash nvarchar(max) NULL,
	PhoneNumber nvarchar(max) NULL,
	PhoneNumberConfirmed bit NOT NULL,
	SecurityStamp nvarchar(max) NULL,
	TwoFactorEnabled bit NOT NULL,
	UserName nvarchar(256) NULL
)
SQL_STATEMENT_SEPARATOR

CREATE TABLE AspNetUserTokens(
	UserId nvarchar(450) NOT NULL,
	LoginProvider nvarchar(450) NOT NULL,
	Name nvarchar(450) NOT NULL,
	Value nvarchar(max) NULL,
 CONSTRAINT PK_AspNetUserTokens PRIMARY KEY CLUSTERED 
(
	UserId ASC,
	LoginProvider ASC,
	Name ASC
)
)
SQL_STATEMENT_SEPARATOR

ALTER TABLE AspNetRoleClaims  WITH CHECK ADD  CONSTRAINT FK_AspNetRoleClaims_AspNetRoles_RoleId FOREIGN KEY(RoleId)
REFERENCES AspNetRoles (Id)
ON DELETE CASCADE
SQL_STATEMENT_SEPARATOR

ALTER TABLE AspNetRoleClaims CHECK CONSTRAINT FK_AspNetRoleClaims_AspNetRoles_RoleId
SQL_STATEMENT_SEPARATOR

ALTER TABLE AspNetUserClaims  WITH CHECK ADD  CONSTRAINT FK_AspNetUserClaims_AspNetUsers_UserId FOREIGN KEY(UserId)
REFERENCES AspNetUsers (Id)
ON DELETE CASCADE
SQL_STATEMENT_SEPARATOR

ALTER TABLE AspNetUserClaims CHECK CONSTRAINT FK_AspNetUserClaims_AspNetUsers_UserId
SQL_STATEMENT_SEPARATOR

ALTER TABLE AspNetUserLogins  WITH CHECK ADD  CONSTRAINT FK_AspNetUserLogins_AspNetUsers_UserId FOREIGN KEY(UserId)
REFERENCES AspNetUsers (Id)
ON DELETE CASCADE
SQL_STATEMENT_SEPARATOR

ALTER TABLE AspNetUserLogins CHECK CONSTRAINT FK_AspNetUserLogins_AspNetUsers_UserId
SQL_STATEMENT_SEPARATOR

ALTER TABLE AspNetUserRoles  WITH CHECK ADD  CONSTRAINT FK_AspNetUserRoles_AspNetRoles_RoleId FOREIGN KEY(RoleId)
REFERENCES AspNetRoles (Id)
ON DELETE CASCADE
SQL_STATEMENT_SEPARATOR

ALTER TABLE AspNetUserRoles CHECK CONSTRAINT FK_AspNetUserRoles_AspNetRoles_RoleId
SQL_STATEMENT_SEPARATOR

ALTER TABLE AspNetUserRoles  WITH CHECK ADD  CONSTRAINT FK_AspNetUserRoles_AspNetUsers_UserId FOREIGN KEY(UserId)
REFERENCES AspNetUsers (Id)
ON DELETE CASCADE
SQL_STATEMENT_SEPARATOR

ALTER TABLE AspNetUserRoles CHECK CONSTRAINT FK_AspNetUserRoles_AspNetUsers_UserId
SQL_STATEMENT_SEPARATOR

CREATE TABLE OpenIddictApplications(
	Id nvarchar(450) NOT NULL,
	ClientId nvarchar(450) NULL,
	ClientSecret nvarchar(max) NULL,
	DisplayName nvarchar(max) NULL,
	LogoutRedirectUri nvarchar(max) NULL,
	RedirectUri nvarchar(max) NULL,
	Type nvarchar(max) NULL,
 CONSTRAINT PK_OpenIddictApplications PRIMARY KEY CLUSTERED 
(
	Id ASC
)
)
SQL_STATEMENT_SEPARATOR

CREATE TABLE OpenIddictAuthorizations(
	Id nvarchar(450) NOT NULL,
	ApplicationId nvarchar(450) NULL,
	Scope nvarchar(max) NULL,
	Subject nvarchar(max) NULL,
    Status nvarchar(max) NULL,
 CONSTRAINT PK_OpenIddictAuthorizations PRIMARY KEY CLUSTERED 
(
	Id ASC
)
)
SQL_STATEMENT_SEPARATOR

ALTER TABLE OpenIddictAuthorizations  WITH CHECK ADD  CONSTRAINT FK_OpenIddictAuthorizations_OpenIddictApplications_ApplicationId FOREIGN KEY(ApplicationId)
REFERENCES OpenIddictApplications (Id)
SQL_STATEMENT_SEPARATOR

ALTER TABLE OpenIddictAuthorizations CHECK CONSTRAINT FK_OpenIddictAuthorizations_OpenIddictApplications_ApplicationId
SQL_STATEMENT_SEPARATOR

CREATE TABLE OpenIddictScopes(
	Id nvarchar(450) NOT NULL,
	Description nvarchar(max) NULL,
 CONSTRAINT PK_OpenIddictScopes PRIMARY KEY CLUSTERED 
(
	Id ASC
)
)
SQL_STATEMENT_SEPARATOR

CREATE TABLE OpenIddictTokens(
	Id nvarchar(450) NOT NULL,
	ApplicationId nvarchar(450) NULL,
	AuthorizationId nvarchar(450) NULL,
	Subject nvarchar(max) NULL,
	Type nvarchar(max) NULL,
    Status nvarchar(max) NULL,
    Hash nvarchar(max) NULL,
    Ciphertext nvarchar(max) NULL,
    Start datetimeoffset(7) NULL,
    [End] datetimeoffset(7) NULL,
 CONSTRAINT PK_OpenIddictTokens PRIMARY KEY CLUSTERED 
(
	Id ASC
)
)
SQL_STATEMENT_SEPARATOR

ALTER TABLE OpenIddictTokens  WITH CHECK ADD  CONSTRAINT FK_OpenIddictTokens_OpenIddictApplications_ApplicationId FOREIGN KEY(ApplicationId)
REFERENCES OpenIddictApplications (Id)
SQL_STATEMENT_SEPARATOR

ALTER TABLE OpenIddictTokens CHECK CONSTRAINT FK_OpenIddictTokens_OpenIddictApplications_ApplicationId
SQL_STATEMENT_SEPARATOR

ALTER TABLE OpenIddictTokens  WITH CHECK ADD  CONSTRAINT FK_OpenIddictTokens_OpenIddictAuthorizations_AuthorizationId FOREIGN KEY(AuthorizationId)
REFERENCES OpenIddictAuthorizations (Id)
SQL_STATEMENT_SEPARATOR

ALTER TABLE OpenIddictTokens CHECK CONSTRAINT FK_OpenIddictTokens_OpenIddictAuthorizations_AuthorizationId
SQL_STATEMENT_SEPARATOR
";
        }

        /// <summary>
        /// Produces no seed statements, so the SEED DATA section of InitializeDatabase holds only
        /// its header lines.
        /// </summary>
        public string InsertSeedData()
        {
            return "";
        }
    }
}
