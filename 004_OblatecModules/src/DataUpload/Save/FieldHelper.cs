/*
 * Converts JSON values into typed column values and fills default values on a dynamic entity
 * before it is saved. GetFieldValue maps each token by the column's SQL type. The Set methods fill
 * fields that are absent or null. SetNotNullDefaultColumns applies declared defaults, and
 * SetNullValueTypes puts zeros or false into value-type columns. If SetNullValueTypes ran first,
 * its zeros would occupy those columns and the declared defaults would no longer be applied.
 */
using System;
using System.Globalization;
using System.Linq;
using Oblatec.Core.DataAccess;
using static Oblatec.Core.DataAccess.Model.Datamodel;
using Oblatec.Core.DataAccess.Queries;
using Newtonsoft.Json.Linq;

namespace Oblatec.Modules.DataUpload.Save {
  public class FieldHelper {

    /// <summary>
    /// Sets the given value on the field in the given entity, if the field doesn't already exist.
    /// </summary>
    public static void SetDefault(DynamicEntity entity, string fieldName, object value) {
      // A field that is already present, even as null, is left untouched. Names that are not table
      // columns are ignored.
      if (!entity.HasField(fieldName) && entity.Table.Columns.ContainsName(fieldName)) {
        entity.Add(fieldName, value);
      }
    }

    /// <summary>
    /// Sets all columns with a default value that the entity left unset or null.
    /// </summary>
    public static void SetNotNullDefaultColumns(DynamicEntity entity) {
      foreach (var column in entity.Table.Columns.Where(c => !c.AllowNull && !string.IsNullOrEmpty(c.DefaultValue) && (!entity.HasField(c.Name) || entity.Value(c.Name) == null))) {
        object value = null;
        // Any default other than "0" becomes true. For string columns, the first and last
        // characters are stripped, so "'abc'" becomes "abc".
        if (column.ClrType == "bool") { value = column.DefaultValue != "0"; }
        else if (column.ClrType == "int") { value = int.Parse(column.DefaultValue); }
        else if (column.ClrType == "string") { value = column.DefaultValue.Substring(1, column.DefaultValue.Length - 2); }

        entity[column.Name] = value;
      }
    }

    /// <summary>
    /// An empty token text yields null whatever the column. With no column, or a type not listed
    /// below, the token's text string is returned.
    /// </summary>
    public static object GetFieldValue(Column column, JToken value) {
      object obj = value.ToString();
      if (string.IsNullOrEmpty((string)obj)) {
        return null;
      }
      if (column == null) {
        return obj;
      }

      switch (column.Type) {
        case "INT":
          obj = value.Value<int>();
          break;
        case "BIGINT":
          obj = value.Value<long>();
          break;
        case "BIT":
          obj = value.Value<bool>();
          break;
        case "FLOAT":
          obj = value.Value<double>();
          break;
        case "DECIMAL":
          obj = (decimal)value.Value<double>();
          break;

        case "DATE":
        case "DATETIME2":
          obj = ExtractDateFromJToken(value);
          break;

        case "BLOB":
          // Input that is not valid Base64 throws a FormatException.
          obj = Convert.FromBase64String(value.ToString());
          break;

        case "JSON":
          obj = value;
          break;
      }
      return obj;
    }

    /// <summary>
    /// Some primitive types (bool, int etc.) do not support NULL. Thus if a null value is used for such a field, change it to some type of default value.
    /// </summary>
    public static void SetNullValueTypes(DynamicEntity entity) {
      // Columns in IgnoreFields are skipped. Columns of other CLR types, such as string, stay
      // absent or null.
      foreach (var column in entity.Table.Columns.Where(c => !entity.HasField(c.Name) || entity.Value(c.Name) == null).Where(c => !ServiceSaveEntities.IgnoreFields.Contains(c.Name, StringComparer.InvariantCultureIgnoreCase))) {
        object obj = null;
        switch (column.ClrType) {
          case "bool":
            obj = false;
            break;
          case "int":
            obj = 0;
            break;
          case "long":
            obj = 0L;
            break;
          case "decimal":
            obj = 0M;
            break;
          case "double":
            obj = 0D;
            break;
        }
        if (obj != null) {
          entity[column.Name] = obj;
        }
      }
    }

    /// <summary>
    /// Tries an invariant-culture parse that assumes local time, then an integer day count, and
    /// finally Json.NET's own DateTime conversion.
    /// </summary>
    private static DateTime? ExtractDateFromJToken(JToken token) {
      var val = token.Value<string>();

      DateTime date;
      if (DateTime.TryParse(val, CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal, out date)) {
        return date;
      }

      int serial;
      // Only serials strictly between 40000 and 100000 are accepted. For example, 45000 becomes
      // the fixed base date plus 45000 days.
      if (int.TryParse(val, out serial) && serial > 40000 && serial < 100000) {
        return new DateTime(1899, 12, 30).AddDays(serial);
      }
      
      return token.Value<DateTime?>();
    }
    
  }
}
