/*
 * Turns a Datamodel's table and column descriptions into generated source text: C# entity classes
 * with EF Core data annotations, and DDL scripts in the Oracle style plus a Postgres-named
 * variant. Each generator walks the tables in the order given, appends lines to one StringBuilder
 * through AppL, and returns the whole text; no state is kept between calls. A BIGINT first column
 * drives identity generation, as a DatabaseGenerated attribute in C# or as a sequence plus insert
 * trigger in SQL. SQL statements are separated by a line holding only a slash.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.ComponentModel.DataAnnotations;
using Oblatec.Core.DataAccess.Entities;
using Oblatec.Core.Infrastructure;
using Newtonsoft.Json;

namespace Oblatec.Core.DataAccess.Model.CodeGen {

  public class DatamodelCodegenEFCore {
    /// <summary>
    /// Wraps one partial class per table, in model order, inside a single namespace block of the
    /// returned source.
    /// </summary>
    public static string GenerateDTOs(Datamodel model) {
      var sb = new StringBuilder();
      sb.AppL("using System;");
      sb.AppL("using System.ComponentModel.DataAnnotations;");
      sb.AppL("using System.ComponentModel.DataAnnotations.Schema;");
      sb.AppL("using Newtonsoft.Json;");
      sb.AppL("using Newtonsoft.Json.Linq;");
      sb.AppL("using Oblatec.Core.DataAccess.Entities;");
      sb.AppL("using Oblatec.Core.Infrastructure;");
      sb.AppL("");
      sb.AppL("namespace Oblatec.Core.DataAccess");
      sb.AppL("{{");
      foreach (var table in model.Tables) {
        CreateDTO(sb, table);
        sb.AppL("");
      }
      sb.AppL("}}");
      return sb.ToString();
    }
    /// <summary>
    /// The first column in the list becomes the [Key] property. If that column is shared and
    /// skipped, no [Key] attribute is written at all.
    /// </summary>
    private static void CreateDTO(StringBuilder sb, Datamodel.Table table) {
      sb.AppL("    [Table(\"{0}\")]", table.FullName);
      sb.AppL("    public partial class " + table.Name + " : " + table.ClassInheritsFrom);
      sb.AppL("    {{");
      if (table.IsEntity) {
        // Doubled braces are format escapes, so table "Order" yields a constructor that sets
        // EClass = "Order".
        sb.AppL(
@"        public {0}()
        {{
            EClass = ""{0}"";
        }}", table.Name);
      }
      var idColumn = table.Columns[0];
      for (int i = 0; i < table.Columns.Count; ++i) {
        Datamodel.Column column = table.Columns[i];
        // Shared columns are left out of every table whose category is not "Raw".
        if (column.IsShared && table.TableCategory != "Raw") continue;
        if (i == 0) {
          sb.AppL("        [Key]");
          if (column.Type == "BIGINT")
            sb.AppL("        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]");
        }
        AddColumn(sb, column);
      }
      // IDataRow classes get empty audit methods, so audit calls on them change nothing.
      if (table.ClassInheritsFrom == "IDataRow") {
        sb.AppL("");
        sb.AppL("        public void CreatedAudit(CurrentUser currentUser)");
        sb.AppL("        {{");
        sb.AppL("        }}");
        sb.AppL("");
        sb.AppL("        public void ModifiedAudit(CurrentUser currentUser)");
        sb.AppL("        {{");
        sb.AppL("        }}");
      }
      // Only updateable BasicEntity classes get version and modification columns, and their
      // CreatedAudit copies the created values into the modified ones, so a new row starts with
      // Modified equal to Created.
      if (table.ClassInheritsFrom == "BasicEntity" && table.IsUpdateable) {
        sb.AppL("");
        sb.AppL("        [Required]");
        sb.AppL("        public int Version {{ get; set; }}");
        sb.AppL("        [Required]");
        sb.AppL("        public DateTime ModifiedDate {{ get; set; }}");
        sb.AppL("        [Required]");
        sb.AppL("        public DateTime ModifiedUtc {{ get; set; }}");
        sb.AppL("        [Required]");
        sb.AppL("        public string ModifiedBy {{ get; set; }}");
        sb.AppL("");
        sb.AppL("        public override void CreatedAudit(CurrentUser currentUser)");
        sb.AppL("        {{");
        sb.AppL("            CreatedDate = Now.Date;");
        sb.AppL("            CreatedUtc = Now.Utc;");
        sb.AppL("            CreatedBy = currentUser.ID;");
        sb.AppL("            ModifiedDate = CreatedDate;");
        sb.AppL("            ModifiedUtc = CreatedUtc;");
        sb.AppL("            ModifiedBy = currentUser.ID;");
        sb.AppL("        }}");
      }
      sb.AppL("    }}");
    }

    private static void AddColumn(StringBuilder sb, Datamodel.Column column) {
      // A JSON column becomes two properties: a stored NVARCHAR(MAX) string hidden from the
      // serializer, and an unmapped JRaw wrapper serialized under the lower-first name. For
      // example, column "Settings" is serialized as "settings" through SettingsJson. A null stored
      // value is emitted as the JSON literal null, and the setter stores value.ToString().
      if (column.Type == "JSON") {
        sb.AppL("        [JsonIgnore]");
        sb.AppL("        [Column(TypeName = \"NVARCHAR(MAX)\")]");
        sb.AppL("        public {0} {1} {{ get; set; }}", column.ClrType, column.Name);
        sb.AppL("");
        sb.AppL("        [NotMapped]");
        sb.AppL("        [JsonProperty(\"{0}\")]", column.Name.ToLowerFirst());
        sb.AppL("        public JRaw {0}Json {{ get {{ return {0} == null ? new JRaw(\"null\") : new JRaw({0}); }} set {{ {0} = value.ToString(); }} }}", column.Name);
      }
      else {
        // A length limit is written only for string columns with a size other than MAX. An
        // explicit column type is added only for VARCHAR and NVARCHAR, so Size "50" with
        // SqlServerType "NVARCHAR" gives TypeName "NVARCHAR(50)".
        if (!string.IsNullOrEmpty(column.Size) && column.Size != "MAX" && column.IsStringType) {
          sb.AppL("        [StringLength({0})]", column.Size);
          switch (column.Type) {
            case "VARCHAR":
            case "NVARCHAR":
              sb.AppL("        [Column(TypeName = \"{0}{1}\")]", column.SqlServerType, "(" + column.Size + ")");
              break;
            default:
              break;
          }
        }
        if (!column.AllowNull)
          sb.AppL("        [Required]");
        // NullableOperator is appended directly to the CLR type name.
        sb.AppL("        public {0}{1} {2} {{ get; set; }}", column.ClrType, column.NullableOperator, column.Name);
      }
    }
  }
  public class DatamodelCodegenOracle {
    public static string GenerateTables(IEnumerable<Datamodel.Table> tables) {
      var sb = new StringBuilder();
      foreach (var table in tables) {
        sb.AppL("CREATE TABLE {0}(", table.FullName);
        foreach (var column in table.Columns)
          sb.AppL("  {0} {1} {2} {3},", column.Name, column.OracleType + (!string.IsNullOrEmpty(column.Size) ? "(" + column.Size + ")" : ""),
            (column.AllowNull) ? "" : "NOT NULL", (column.IsPrimaryKey) ? "PRIMARY KEY" : "");
        // Deletes the comma after the last column. The offset of 3 assumes a two-character line
        // ending follows that comma.
        sb.Remove(sb.Length - 3, 1);
        sb.AppL(");");
        sb.AppL("/\n");
        // The sequence and trigger names use table.Name, while the table itself is addressed by
        // FullName. The trigger fills the id column from the sequence on each insert.
        if (table.Columns[0].Type == "BIGINT") {
          sb.AppL("CREATE SEQUENCE Seq_{0};", table.Name);
          sb.AppL("/\n");
          sb.AppL("CREATE OR REPLACE TRIGGER TrgI_{0}", table.Name);
          sb.AppL("  BEFORE INSERT ON {0}", table.FullName);
          sb.AppL("  FOR EACH ROW");
          sb.AppL("BEGIN");
          sb.AppL("  SELECT Seq_{0}.nextval INTO :new.id FROM dual;", table.Name);
          sb.AppL("END;");
          sb.AppL("/\n");
        }
      }
      return sb.ToString();
    }
    public static string GenerateAuditTables(IEnumerable<Datamodel.Table> tables) {
      var sb = new StringBuilder();
      // Only tables with DoAudit set get an audit table, A_<Name>. It holds AuditID and AuditOp
      // followed by every source column, with types written without size and no primary key flag.
      foreach (var table in tables.Where(t => t.DoAudit)) {
        sb.AppL("CREATE TABLE A_{0}(", table.Name);
        sb.AppL("  AuditID NUMBER(20,0) NOT NULL PRIMARY KEY,");
        sb.AppL("  AuditOp CHAR(1) NOT NULL,");
        foreach (var column in table.Columns)
          sb.AppL("  {0} {1} {2},", column.Name, column.OracleType, (column.AllowNull) ? "" : "NOT NULL");
        sb.Remove(sb.Length - 3, 1);
        sb.AppL(");");
        sb.AppL("/\n");
        sb.AppL("CREATE SEQUENCE SeqA_{0};", table.Name);
        sb.AppL("/\n");
        sb.AppL("CREATE OR REPLACE TRIGGER TrgIA_{0}", table.Name);
        sb.AppL("  BEFORE INSERT ON A_{0}", table.Name);
        sb.AppL("  FOR EACH ROW");
        sb.AppL("BEGIN");
        sb.AppL("  SELECT SeqA_{0}.nextval INTO :new.AuditID FROM dual;", table.Name);
        sb.AppL("END;");
        sb.AppL("/\n");
      }
      return sb.ToString();
    }
    public static string TruncateTables(Datamodel model) {
      var sb = new StringBuilder();
      // Appended without a line break, so the first DELETE follows "BEGIN " on the same line. The
      // result is one anonymous block deleting from every table in model order.
      sb.Append("BEGIN ");
      foreach (var table in model.Tables)
        sb.AppL("DELETE FROM {0};", table.FullName);
      sb.AppL("END;");
      return sb.ToString();
    }
    public static string InsertSequences(Datamodel model) {
      var sb = new StringBuilder();
      sb.Append("BEGIN ");
      foreach (var table in model.Tables) {
        // Writes one Core_Sequence row per PrimaryEntity table, starting at NextValue 1.
        // IDMinDigits is inserted unquoted. With no such table, the block holds no statements.
        if (table.TableCategory == "PrimaryEntity") {
          sb.AppL("INSERT INTO Core_Sequence(ID, NextValue, Prefix, MinDigits)");
          sb.AppL("VALUES ('{0}', 1, '{1}', {2});", SqlLiteral(table.SequenceID), SqlLiteral(table.IDPrefix), table.IDMinDigits);
        }
      }
      sb.AppL("END;");
      return sb.ToString();
    }
    private static string SqlLiteral(object value) {
      // Doubles single quotes so the text can sit inside a quoted SQL literal, for example A'B
      // becomes A''B.
      return Convert.ToString(value)?.Replace("'", "''");
    }
  }
  public class DatamodelCodegenPostgres {
    /// <summary>
    /// Follows the same steps as the Oracle generator, with three differences: sizes are not
    /// written, sequence and trigger names are built from FullName, and the column types still come
    /// from OracleType.
    /// </summary>
    public static string GenerateTables(IEnumerable<Datamodel.Table> tables) {
      var sb = new StringBuilder();
      foreach (var table in tables) {
        sb.AppL("CREATE TABLE {0}(", table.FullName);
        foreach (var column in table.Columns)
          sb.AppL("  {0} {1} {2} {3},", column.Name, column.OracleType,
            (column.AllowNull) ? "" : "NOT NULL", (column.IsPrimaryKey) ? "PRIMARY KEY" : "");
        sb.Remove(sb.Length - 3, 1);
        sb.AppL(");");
        sb.AppL("/\n");
        if (table.Columns[0].Type == "BIGINT") {
          sb.AppL("CREATE SEQUENCE Seq_{0};", table.FullName);
          sb.AppL("/\n");
          sb.AppL("CREATE OR REPLACE TRIGGER Trg_Insert_{0}", table.FullName);
          sb.AppL("  BEFORE INSERT ON {0}", table.FullName);
          sb.AppL("  FOR EACH ROW");
          sb.AppL("BEGIN");
          sb.AppL("  SELECT Seq_{0}.nextval INTO :new.id FROM dual;", table.FullName);
          sb.AppL("END;");
          sb.AppL("/\n");
        }
      }
      return sb.ToString();
    }
  }
}
