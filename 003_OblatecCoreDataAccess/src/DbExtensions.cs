/*
 * Reader helpers that return null for database NULLs, and a case-insensitive lookup of a column by
 * name.
 */
using static Oblatec.Core.DataAccess.Model.Datamodel;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace Oblatec.Core.DataAccess
{
    public static class DbExtensions
    {
        public static string GetStringOrNull(this IDataReader reader, int iCol)
        {
            // IsDBNull is checked first because GetString on a NULL column throws instead of
            // returning null.
            if (reader.IsDBNull(iCol))
            {
                return null;
            }

            return reader.GetString(iCol);
        }

        public static DateTime? GetDateTimeOrNull(this IDataReader reader, int iCol)
        {
            if (reader.IsDBNull(iCol))
            {
                return null;
            }

            // Same pattern as GetStringOrNull: a NULL column gives null instead of an exception.
            return reader.GetDateTime(iCol);
        }

        public static bool ContainsName(this List<Column> columns, string columnName)
        {
            // The comparison ignores case, so "name" matches a column called "NAME".
            return columns.Any(c => c.Name.Equals(columnName, StringComparison.InvariantCultureIgnoreCase));
        }


    }
}
