/*
 * Tests the database migration tool against SQLite test databases, both through its command-line
 * entry point and by calling UpgradeCommand and the SQL Server and EF Core code generators
 * directly. Run feeds Program.Main an empty standard input and returns its exit code.
 * AssertFullSchema is the shared check that a database holds every table, view, audit trigger pair
 * and fresh sequence row of a model. The upgrade tests add columns and tables to
 * DbupDatamodel.DbupModel and then run UpgradeCommand with options built for that model, checking
 * both the changes it applies and the ones it refuses.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Oblatec.Core.DataAccess.Model;
using Oblatec.Core.DataAccess.Model.CodeGen;
using Oblatec.Core.Infrastructure;
using Oblatec.DbUp;
using Oblatec.DbUp.Commands;
using Xunit;

namespace Oblatec.Tests
{
    public class MigrationToolTests
    {
        /// <summary>
        /// Any read from standard input during the command sees end of input at once instead of
        /// waiting for a user. The result is the exit code of Main, which the tests compare with 0
        /// for success.
        /// </summary>
        static int Run(params string[] args)
        {
            Console.SetIn(new StringReader(""));
            return Program.Main(args);
        }

        /// <summary>
        /// Selecting from each table or view is itself the existence check, because SQLite raises
        /// an error for a missing one.
        /// </summary>
        static void AssertFullSchema(TestDatabase db, Datamodel model)
        {
            foreach (var table in model.Tables)
            {
                db.Scalar("SELECT COUNT(*) FROM " + table.FullName);
                // An audited table must carry exactly two triggers in sqlite_master, matched on
                // the table's full name.
                if (table.DoAudit)
                    Assert.Equal(2, db.Count("SELECT COUNT(*) FROM sqlite_master WHERE type = 'trigger' AND tbl_name = @p0", table.FullName));
            }
            foreach (var view in model.Views)
                db.Scalar("SELECT COUNT(*) FROM " + view.FullName);
            // In a fresh database no sequence has been used, so each table with a generated
            // sequence ID has exactly one row still at NextValue 1. For example, three such tables
            // must give a count of 3.
            Assert.Equal(model.Tables.Count(t => t.IDIsGeneratedSequence), db.Count("SELECT COUNT(*) FROM Core_Sequence WHERE NextValue = 1"));
        }

        [Fact]
        public void NewDbCreatesEveryTableViewTriggerAndSequence()
        {
            using (var db = new TestDatabase())
            {
                Assert.Equal(0, Run("--dbms", "sqlite", "-cs", db.ConnectionString, "new-db"));
                AssertFullSchema(db, DbupDatamodel.DbupModel);
                // An upgrade right after new-db has nothing to change and must still exit with 0.
                Assert.Equal(0, Run("--dbms", "sqlite", "-cs", db.ConnectionString, "upgrade"));
                // A second new-db on the same database, given without --dbms, must exit with -1.
                Assert.Equal(-1, Run("-cs", db.ConnectionString, "new-db"));
            }
        }

        [Fact]
        public void NewDbWithMigrationsCreatesTheSameSchema()
        {
            using (var db = new TestDatabase())
            {
                // Console.Out is captured so the migration log can be inspected. The finally block
                // restores it even when the assert throws, so later output still reaches the real
                // console.
                var output = new StringWriter();
                var console = Console.Out;
                Console.SetOut(output);
                try { Assert.Equal(0, Run("--dbms", "sqlite", "-cs", db.ConnectionString, "new-db", "--use-migrations")); }
                finally { Console.SetOut(console); }
                // This log line shows that the schema was built by running the migrations.
                Assert.Contains("Beginning database upgrade", output.ToString());
                AssertFullSchema(db, DbupDatamodel.DbupModel);

                // The table has a composite primary key on two of its three columns. It is looked
                // up below as "Pair", without its Test_ prefix.
                db.Scalar("CREATE TABLE Test_Pair (A INT, B INT, C INT, PRIMARY KEY (A, B))");
                using (var adapter = db.Manager().CreateAdapter())
                    Assert.Equal(new[] { true, true, false }, adapter.LoadDatabaseTables().FindTable("Pair").Columns.Select(c => c.IsPrimaryKey));
            }
        }

        [Fact]
        public void UpgradeAddsTablesAndColumnsAndAuditsThem()
        {
            // Create gives a database that already has the schema, since rows are inserted into
            // its tables straight away.
            using (var db = TestDatabase.Create())
            {
                // The existing sample row forces the upgrade to backfill the new NOT NULL column.
                db.Scalar("INSERT INTO PnS_Sample (ID, SortIndex, CreatedDate, CreatedUtc, CreatedBy, Version, ModifiedDate, ModifiedUtc, ModifiedBy, Status, Name, Type, PosRow, PosCol, Format, IsControl) " +
                    "VALUES ('SA0001', 0, date('now'), datetime('now'), 'ADMIN', 1, date('now'), datetime('now'), 'ADMIN', 'Initial', 'S1', 'Tube', 0, 0, 'Tube', 0)");

                db.Scalar("INSERT INTO Core_Note (ID, SortIndex, CreatedDate, CreatedUtc, CreatedBy, Version, ModifiedDate, ModifiedUtc, ModifiedBy, Status, Name, Type, SubjectClass, SubjectID) " +
                    "VALUES ('N0001', 0, date('now'), datetime('now'), 'ADMIN', 1, date('now'), datetime('now'), 'ADMIN', 'Initial', 'N1', 'Note', 'Sample', 'SA0001')");

                var model = DbupDatamodel.DbupModel;
                var sample = model.FindTable("Sample");
                // The third constructor flag false makes Grade NOT NULL. UpgradeDefaultValue is an
                // SQL literal, quotes included, and it fills existing rows with "A".
                sample.Columns.Add(new Datamodel.Column(sample, "Grade", "VARCHAR(10)", false, false, false) { UpgradeDefaultValue = "'A'" });
                var note = model.FindTable("Note");
                // Topic is nullable. Adding it to an audited table must also carry it into the
                // audit trigger, as the last two asserts check.
                note.Columns.Add(new Datamodel.Column(note, "Topic", "NVARCHAR(50)", true, false, false));
                var enumTable = model.FindTable("Enum");
                enumTable.Columns.Add(new Datamodel.Column(enumTable, "Rank", "INT", true, false, false));
                // The parsed snippet adds a new table, Gadget, in group Test. It is parsed against
                // the model, and its tables are appended before the upgrade runs.
                model.Tables.AddRange(DatamodelParser.Parse("GROUP: Test\nTABLE: Gadget BasicEntity NoUpdates\n    ID: G\n    Label NVARCHAR(50)", model).Tables);

                Assert.True(new UpgradeCommand(db.Options(model)).Execute());

                Assert.Equal("A", db.Scalar("SELECT Grade FROM PnS_Sample WHERE ID = 'SA0001'"));
                // The storage item view still answers after its table changed, and it counts the
                // one sample.
                Assert.Equal(1, db.Count("SELECT COUNT(*) FROM PnS_V_StorageItem"));
                // COUNT(Rank) skips NULLs, so 0 means the new nullable column was added with no
                // values set.
                Assert.Equal(0, db.Count("SELECT COUNT(Rank) FROM Core_Enum"));
                // The new table's SQLite audit table is named _Audit_ plus the full name. It
                // exists and is empty.
                Assert.Equal(0, db.Count("SELECT COUNT(*) FROM _Audit_Test_Gadget"));
                Assert.Equal(1, db.Count("SELECT COUNT(*) FROM Core_Sequence WHERE ID = 'GadgetID'"));
                db.Scalar("UPDATE Core_Note SET Topic = 'pH' WHERE ID = 'N0001'");
                // The update is written to the audit table together with the new column's value,
                // so the triggers were rebuilt with Topic.
                Assert.Equal("pH", db.Scalar("SELECT Topic FROM _Audit_Core_Note WHERE AuditOp = 'U'"));
            }
        }

        [Fact]
        public void UpgradeReportsWhatItCannotChange()
        {
            using (var db = TestDatabase.Create())
            {
                // Two enum rows exist, so a new NOT NULL column without any default cannot be
                // filled.
                db.Scalar("INSERT INTO Core_Enum (Category, Value) VALUES ('Unit', 'ml'), ('Unit', 'l')");
                var model = DbupDatamodel.DbupModel;
                var enumTable = model.FindTable("Enum");
                enumTable.Columns.Add(new Datamodel.Column(enumTable, "Rank", "INT", false, false, false));

                var error = Assert.Throws<CommandException>(() => new UpgradeCommand(db.Options(model)).Execute());
                Assert.Contains("New NOT NULL columns must set a Default or UpgradeDefault value in the datamodel for column: Rank", error.Message);

                model = DbupDatamodel.DbupModel;
                // A fresh model changes only the type of an existing column, which the upgrade
                // refuses with its own message.
                model.FindTable("Enum").FindColumn("Label").Type = "INT";
                error = Assert.Throws<CommandException>(() => new UpgradeCommand(db.Options(model)).Execute());
                Assert.Contains("Cannot change type of existing column: Label", error.Message);
            }
        }

        [Fact]
        public void GeneratedDTOsDeclareEachModelTable()
        {
            var model = DbupDatamodel.DbupModel;
            var dtos = DatamodelCodegenEFCore.GenerateDTOs(model);

            // Split yields one more piece than there are separators, so for example two class
            // headers give three pieces and a count of 2.
            Assert.Equal(model.Tables.Count, dtos.Split("public partial class ").Length - 1);
            // The generated text uses CRLF line endings and maps each class to its full table name
            // with a Table attribute.
            Assert.Contains("[Table(\"PnS_Sample\")]\r\n    public partial class Sample : PrimaryEntity", dtos);
            Assert.Contains("public int PosRow { get; set; }", dtos);
            // Balanced braces are a rough check that the generated code is structurally complete.
            Assert.Equal(dtos.Count(c => c == '{'), dtos.Count(c => c == '}'));
        }

        [Fact]
        public void SqlServerScriptHoldsTablesAuditTriggersSequencesAndViews()
        {
            var model = DbupDatamodel.DbupModel;
            var sql = new DatamodelCodegenSqlServer(new OblatecSettings()).InitializeDatabase(model);

            Assert.Contains("CREATE TABLE PnS_Sample(\r\nID VARCHAR(30) NOT NULL PRIMARY KEY,", sql);
            Assert.Contains("CREATE TABLE Core_XRef(\r\nID BIGINT NOT NULL PRIMARY KEY IDENTITY(1,1),", sql);
            // In the SQL Server script, audit tables live in an Audit schema rather than under the
            // _Audit_ prefix checked at the end. The sequence table gets no audit table.
            Assert.Contains("CREATE TABLE Audit.PnS_Sample(", sql);
            Assert.DoesNotContain("CREATE TABLE Audit.Core_Sequence(", sql);
            Assert.Contains("CREATE TRIGGER PnS_Sample_Update ON PnS_Sample FOR UPDATE AS", sql);
            // Each generated-ID table seeds its sequence row with an ID prefix, a start value of 1
            // and a minimum digit count.
            Assert.Contains("INSERT INTO Core_Sequence (ID, Prefix, NextValue, MinDigits) VALUES ('SampleID', 'S', 1, 4)", sql);
            Assert.Contains("CREATE VIEW Core_V_Entity AS", sql);
            Assert.Contains("JOIN Audit.Core_File f ON", sql);
            Assert.DoesNotContain("_Audit_", sql);

            var sample = model.FindTable("Sample");
            // Each pair holds a column as it is and as it should become: here Grade goes from
            // nullable to NOT NULL with an upgrade default.
            var alter = new DatamodelCodegenSqlServer(new OblatecSettings()).GenerateAlterColumns(new List<Tuple<Datamodel.Column, Datamodel.Column>> {
                Tuple.Create(new Datamodel.Column(sample, "Grade", "VARCHAR(10)", true, false, false), new Datamodel.Column(sample, "Grade", "VARCHAR(10)", false, false, false) { UpgradeDefaultValue = "'A'" }) });
            // Existing NULLs are backfilled with the upgrade default, and a default constraint
            // named DF_<table>_<column> is dropped.
            Assert.Contains("UPDATE PnS_Sample SET Grade = 'A' WHERE Grade IS NULL", alter);
            Assert.Contains("DROP CONSTRAINT DF_PnS_Sample_Grade", alter);
        }
    }
}
