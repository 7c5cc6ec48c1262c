/*
 * Builds a distinct list of the values in one column, sorted by that column, with paging and any
 * other OData parameters handled by the base class. The column is selected under an alias, and
 * AddFilters adds an optional text match and then a not-null condition. When the column is a
 * foreign key to a table with a Name column, that table is left-joined as fk and its name is
 * selected as well, so the search text can match either the stored value or the referenced name.
 */
using Microsoft.Extensions.Primitives;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Oblatec.Core.DataAccess.Queries.Definitions {
    /// <summary>
    /// Search for a value within a specified column in the table
    /// </summary>
    public class QuerySuggestFieldValues : QueryFromODataURL {

        #region Public Constructors

        public QuerySuggestFieldValues(Model.Datamodel model, string eClass, string field, string queryStr =null, IEnumerable<KeyValuePair<string, StringValues>> queryParams = null) :base(model,eClass,queryParams) {
            Columns.Add(GetField(field,"as value"));
            Sortings.Add(new Sorting() { Field = GetField(field) });
            AddFilters(model, field, queryStr);
            IncludeAccessTypeColumn = false;
            IncludeEClassColumn = false;
            IsDistinct = true;
            Validate();
        }
        #endregion Public Constructors
        private void AddFilters(Model.Datamodel model, string field, string queryStr) {
            Filter filter = null;
            if (!string.IsNullOrEmpty(queryStr)) {
                filter = new Filter(GetField(field), "contains", queryStr);
            }
            var column = View.Columns.FirstOrDefault(x => x.Name.Equals(field, StringComparison.InvariantCultureIgnoreCase));
            if (!string.IsNullOrEmpty(column?.ForeignKeyTo)) {
                var refTable = model.FindTable(column.ForeignKeyTo);
                if (refTable.Columns.ContainsName("Name")) {
                    Columns.Add(new Field("fk.name", null, "as name"));
                    Joins.Add(new Join(refTable.FullName, "fk", $"fk.ID = ent.{field}", true));
                    if (!string.IsNullOrEmpty(queryStr)) {
                        // With text "ab" this becomes (field contains ab OR fk.name contains ab),
                        // which is then ANDed with the field isnotnull condition.
                        filter = new Filter(filter, "OR", new Filter(GetField("fk.name"), "contains", queryStr));
                    }
                }
            }
            if (filter != null) {
                AddFilter(filter, "AND");
            }
            AddFilter(new Filter(GetField(field), "isnotnull"), "AND");


        }
    }
}
