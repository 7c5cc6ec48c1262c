using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Oblatec.Core.Infrastructure;

namespace Oblatec.Core.DataAccess.Queries
{
    public class QueryDefinition
    {

        #region Public Classes

        /// <summary>
        /// Specify an aggregation function like max(x), min(x), sum(x), etc
        /// </summary>
        public class Operation
        {
            #region Public Properties

            public string Field { get; set; }
            public string Type { get; set; }
            public List<string> Columns { get; set; }
            public List<RowFilter> RowFilters { get; set; }

            #endregion Public Properties
        }

        /// <summary>
        /// Specify a filter used for calculating an operation. For example: You want to get the max of column VALUE by using columns 2,3,4,5,6 where column 7 equals 'Force'. This requires a filter for column 7 (the header name), description = 'Force'
        /// </summary>
        public class RowFilter
        {
            #region Public Properties

            public string Field { get; set; }
            public double Min { get; set; }
            public double Max { get; set; }


            public RowFilter()
            {
            }
            #endregion Public Properties
        }


        /// <summary>
        /// Definition of a field which can be a nested column in a table / view such as channelsMetadata[65]['dataTypeDesc']
        /// </summary>
        public class Field
        {
            #region Public Constructors

            public Field(string name)
            {
                // A dotted name is split at its first dot into alias and column, so "fk.name"
                // gives alias "fk" and column "name"; any part after a second dot is dropped, and
                // an undotted name keeps the default alias "ent".
                if (name.Contains("."))
                {
                    var parts = name.Split('.');
                    TableOrViewAlias = parts[0];
                    Name = parts[1];
                    return;
                }
                Name = name;
            }

            public Field(string name, string path, string postfix = "") : this(name)
            {
                Path = path;
                // The postfix always gets a leading space, so "as value" becomes " as value" and
                // an omitted postfix leaves a single trailing space.
                this.Postfix = " " + postfix;
            }

            #endregion Public Constructors

            #region Public Properties

            /// <summary>
            /// Alias of the table or view the field belongs to
            /// </summary>
            public string TableOrViewAlias { get; } = "ent";

            /// <summary>
            /// Name of the column in the view
            /// </summary>
            public string Name { get; }

            /// <summary>
            /// Path of / to the property within a JSON document
            /// </summary>
            public string Path { get; }

            /// <summary>
            ///  Can postfix the field name, used when aliasing
            /// </summary>
            public string Postfix { get; }

            /// <summary>
            /// A field counts as JSON only when GetField found its first segment among the view's
            /// columns and passed the rest on as a path.
            /// </summary>
            public bool IsJson => !string.IsNullOrEmpty(Path);
            #endregion Properties

            #region Public Methods

            public override string ToString()
            {
                // Used in validation error messages; a plain field prints as "ent.ID. " because
                // Path is null and Postfix may be empty or a space.
                return $"{TableOrViewAlias}.{Name}.{ Path}{Postfix}";
            }

            #endregion Public Methods
        }

        /// <summary>
        /// An defined a filter which relates a field to a value, OR groups two filters
        /// </summary>
        public class Filter
        {
            #region Public Constructors

            public Filter(Field field, string @operator) : base()
            {
                // Every field filter needs a field; only the Left/Operator/Right constructor
                // builds a node without one.
                Field = field ?? throw new ArgumentException("field cannot be empty");
                Operator = @operator;
            }

            public Filter(Field field, string @operator, string value) : this(field, @operator)
            {
                Value = value;
            }
            public Filter(Field field, string @operator, List<string> values) : this(field, @operator)
            {
                Values = values;
            }
            /// <summary>
            /// Grouping node: Field stays null, so code walking the tree must check Left or Right
            /// before reading Field.
            /// </summary>
            public Filter(Filter left, string @operator, Filter right) : base()
            {
                Left = left;
                LROperator = @operator;
                Right = right;
            }
            #endregion Public Constructors

            #region Public Properties

            /// <summary>
            /// Equals comparison in a filter expression
            /// </summary>
            public const string OP_EQUALS = "eq";

            public const string OP_NOT_EQUALS = "neq";

            /// <summary>
            /// In collection of values
            /// </summary>
            public const string OP_IN = "in";

            public const string OP_NOT_IN = "not_in";

            public const string OP_CONTAINS = "contains";

            public const string OP_STARTS_WITH = "startswith";

            public const string OP_ENDS_WITH = "endswith";

            public const string OP_NOT_NULL = "isnotnull";

            /// <summary>
            /// AND in a filter expression
            /// </summary>
            public const string LROP_AND = "AND";

            /// <summary>
            /// OR in a filter expression
            /// </summary>
            public const string LROP_OR = "OR";

            public Field Field { get; private set; }

            public string Operator { get; private set; }
            public string Value { get; private set; }

            public List<string> Values { get; private set; }

            public Filter Left { get; private set; }

            public string LROperator { get; private set; }

            public Filter Right { get; private set; }

            #endregion Public Properties
        }


        /// <summary>
        /// Join definition
        /// </summary>
        public class Join
        {
            #region Public Constructors

            public Join(string tableOrViewName, string alias, string constraint, bool left = false) : base()
            {
                TableOrViewName = tableOrViewName;
                Alias = alias;
                Constraint = constraint;
                Left = left;
            }

            #endregion Public Constructors

            #region Public Properties

            public string TableOrViewName { get; private set; }
            public string Alias { get; private set; }
            public string Constraint { get; private set; }

            /// <summary>
            /// Left or right join specification, default false
            /// </summary>
            public bool Left { get; private set; }

            #endregion Public Properties
        }


        /// <summary>
        /// Sorting expression for sorting by a column on the view for a given direction
        /// </summary>
        public class Sorting
        {
            #region Public Enums

            /// <summary>
            /// Sorting direction enum that maps to the order by clause expression sorting direction
            /// </summary>
            public enum Dir
            {
                /// <summary>
                /// Map to ASC
                /// </summary>
                ASC,

                /// <summary>
                /// Map to DESC
                /// </summary>
                DESC
            }

            #endregion Public Enums

            #region Public Properties

            public Field Field { get; set; }
            public Dir Direction { get; set; }

            #endregion Public Properties
        }
        #endregion Public Classes

        #region Public Properties

        public Model.Datamodel.View View { get; set; }

        public int Offset { get; set; }

        public int Fetch { get; set; }

        public Filter FilterExpression { get; set; }

        public List<Field> Columns { get; set; } = new List<Field>();

        public List<Sorting> Sortings { get; set; } = new List<Sorting>();

        public List<Operation> Operations { get; set; } = new List<Operation>();

        public List<Join> Joins { get; private set; } = new List<Join>();

        public bool CamelCasePropertyNames { get; set; } = true;

        public bool IncludeAccessTypeColumn { get; set; } = true;

        public bool IncludeEClassColumn { get; set; } = true;

        /// <summary>
        /// If true, all records will be fetching, including redacted records for consumers outside sphere, space and bpo that dont have access
        /// </summary>
        public bool IncludeRedacted { get; set; }

        public bool IncludeClobs { get; set; }

        /// <summary>
        /// Perform a distinct query (selecting unique values)
        /// </summary>
        public bool IsDistinct { get; set; }

        /// <summary>
        /// <para>Query all references (outgoing and incoming) from the specified object to the the type (used by NXQL, such as Specimen etc). This has no effect if null or empty</para>
        /// </summary>
        public string XRefToID { get; set; }

        /// <summary>
        /// <para>Query all references (outgoing and incoming) pointing from ALL the type (used by NXQL, such as Specimen etc) to the the specified object.  This has no effect if null or empty</para>
        /// </summary>
        public string XRefFromID { get; set; }

        /// <summary>
        /// Can be set to <see cref="Oblatec.Core.DataAccess.Model.Datamodel"/> types or a general XRef Type. Ignored if <see cref="XRefToID"/> is null
        /// </summary>
        public string XRefType { get; set; }

        /// <summary>
        /// Pass in a custom where clause to evaluate.
        /// </summary>
        public string CustomWhere { get; set; }

        #endregion Public Properties

        #region Public Constructors

        public QueryDefinition()
        {

        }
        #endregion Public Constructors

        #region Public Methods

        /// <summary>
        /// Perform basic validation , check fields etc
        /// </summary>
        public void Validate()
        {
            ValidateFieldNames();
        }

        /// <param name="op">L/R filter operator in WHERE clause </param>
        public void AddFilter(Filter filter, string op = "OR")
        {
            if (FilterExpression == null)
            {
                FilterExpression = filter;
                return;
            }
            // The existing expression becomes the left side, so each call nests one level deeper:
            // adding A, B, C gives ((A op B) op C).
            FilterExpression = new Filter(FilterExpression, op, filter);
        }

        public Field GetField(string field, string postfix = "")
        {
            // "channelsMetadata.65.dataTypeDesc" becomes column channelsMetadata with path
            // "65.dataTypeDesc" only if channelsMetadata is a view column; otherwise the dotted
            // text goes to the Field constructor, which reads the first segment as a table alias.
            if (field.Contains("."))
            {
                var name = field.Split('.')[0];
                if (View.Columns.ContainsName(name))
                {
                    return new Field(name, string.Join('.', field.Split('.').Skip(1)), postfix);
                }
            }
            return new Field(field, null, postfix);
        }

        public Sorting ParseJSONSorting(JObject sorting)
        {
            var dirVal = sorting.Value<string>("direction");
            var dir = Sorting.Dir.ASC;
            // Any direction other than "desc" in any case, including a missing one, sorts
            // ascending.
            if (!string.IsNullOrEmpty(dirVal) && dirVal.Equals("desc", StringComparison.InvariantCultureIgnoreCase))
            {
                dir = Sorting.Dir.DESC;
            }

            return new Sorting()
            {
                Field = GetField(sorting.Value<string>("field")),
                Direction = dir
            };
        }

        /// <summary>
        /// Parse a filter expression, that is {field:'field Name', value:'abvd1',op:'eq'}
        /// </summary>
        public Filter ParseJSONFilter(JObject filter, DatasetQueryScope scope = null)
        {
            var field = GetField(filter.Value<string>("field"));
            // Without "op" the operator defaults to "in" for the array and "values" forms.
            var filterOp = "in";

            if (filter["op"] != null)
            {
                filterOp = filter.Value<string>("op");
            }

            // The "in" form resolves a lookup through the scope and is skipped when no scope is
            // given, falling through to "values" or the single value.
            if (filter["in"] != null && scope != null)
            {
                var lookups = scope.ProcessArrayLookup(filter["in"].Value<string>());
                return new Filter(field, filterOp, lookups);
            }
            else if (filter["values"] != null)
            {
                var values = filter["values"].Select(v => v.Value<string>()).Select(v => scope != null ? scope.ProcessLookup(v) : v).ToList();
                return new Filter(field, filterOp, values);
            }
            else
            {
                var filterValue = filter.Value<string>("value");
                // The single-value form defaults to "eq" instead of "in"; an explicit "op" still
                // replaces it.
                filterOp = "eq";//default binary expression
                if (filter["op"] != null)
                {
                    filterOp = filter.Value<string>("op");
                }
                var finalValue = scope != null ? scope.ProcessLookup(filterValue) : filterValue;
                return new Filter(field, filterOp, finalValue);
            }
        }
        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Perform simple validation on field names , by checking if they exist in the view
        /// </summary>
        private void ValidateFieldNames()
        {
            // Filter fields may belong to a joined alias, while selected columns need an alias
            // check and sort fields are checked only by column name against the view.
            ValidateFilter(FilterExpression);

            foreach (var column in Columns)
            {
                if (!ValidateColumn(column))
                {
                    throw new UserMessageException($"The field '{column}' was not found in the view '{View.Name}'.", "");
                }
            }

            foreach (var sorting in Sortings)
            {
                if (!ValidateField(sorting.Field))
                {
                    throw new UserMessageException($"The field '{sorting.Field}' was not found in the view '{View.Name}'.", "");
                }
            }
        }

        private void ValidateFilter(Filter filter)
        {
            if (filter == null)
            {
                return;
            }
            // A combined filter validates both its sides.
            if (filter.Left != null)
            {
                ValidateFilter(filter.Left);
                ValidateFilter(filter.Right);
            }
            else if (filter.Right != null)
            {
                ValidateFilter(filter.Right);
            }
            else if (!ValidateField(filter.Field) && !Joins.Any(j => j.Alias.Equals(filter.Field.TableOrViewAlias, StringComparison.InvariantCultureIgnoreCase)))
            {
                throw new UserMessageException($"The field '{filter.Field}' was not found in the view '{View.Name}'.", "");
            }
        }

        private bool ValidateField(Field field)
        {
            return View.Columns.ContainsName(field.Name);
        }

        private bool ValidateColumn(Field field)
        {
            // Any column on a joined alias is accepted without checking the joined table's
            // columns.
            if (Joins.Any(j => j.Alias.Equals(field.TableOrViewAlias, StringComparison.InvariantCultureIgnoreCase)))
            {
                return true;
            }
            // Only the default "ent" alias is checked against the view; any other alias without a
            // join fails.
            return field.TableOrViewAlias == "ent" && ValidateField(field);
        }

        private string ConvertDateString(string inputDate)
        {
            DateTime date;
            if (DateTime.TryParse(inputDate, out date))
            {
                // Parsing uses the current culture, so the same input can read as a different date
                // on another machine; input that fails to parse is returned unchanged.
                return date.ToString("dd-MMM-yyyy");
            }

            return inputDate;
        }

        #endregion Private Methods
    }
}
