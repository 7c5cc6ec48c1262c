/*
 * Builds a query from OData-style URL parameters. $top and $skip set paging, $select adds columns,
 * and $orderby adds sortings. $filter is split into parts, and each part is matched by regular
 * expressions into one Filter. The view is resolved first because GetField checks its columns,
 * then parameters are parsed and validated. For the OData endpoint the access-type and class
 * columns are dropped and property names keep their case.
 */
using Microsoft.Extensions.Primitives;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using static Oblatec.Core.DataAccess.Queries.QueryDefinition;

namespace Oblatec.Core.DataAccess.Queries.Definitions {
    /// <summary>
    /// Implements the OData specification to build a query - based on the 'root level' OData specification format ($filter=expression, $top=100) that uses a very simple parser to generate filters
    /// </summary>
    public class QueryFromODataURL : QueryDefinition {

        #region Fields

        /// <summary>
        /// Method form such as contains(Description, 'force'), giving operator "contains", field
        /// "Description" and value "force"; the value may hold only word characters and spaces.
        /// </summary>
        private static readonly Regex filterMethodInputRegex = new Regex(@"(\w+)\(\s*(.*),\s*'([\w\s]+)'\s*\)");
        /// <summary>
        /// Comparison form "field op value": "Released eq True" gives field Released, operator eq
        /// and value True, and "ID eq '7'" gives value 7 with the quotes removed.
        /// </summary>
        private static readonly Regex filterRegex = new Regex(@"(.*)\s+(\w+)\s+'?(.*?)'?$");
        /// <summary>
        /// "Status in ('A', 'B')" gives field Status and list text "'A', 'B'".
        /// </summary>
        private static readonly Regex filterInRegex = new Regex(@"(.*)\s+in\s+\((.*)\)");
        /// <summary>
        /// Detects a list of numbers; it is only checked when no quoted value is found.
        /// </summary>
        private static readonly Regex filterNumberValueRegex = new Regex(@"([\d\.],?)");
        // Created Date > '05/02/2017 13:36:16'
        //Released == True
        //Created Date < '2017/01/06 00:00:00.000'
        //DATE_TIME like '%21/03/2017 16:57%
        //Description contains 'force'
        private static readonly Regex filterTextValueRegex = new Regex(@"('.+',?)");
        /// <summary>
        /// The comma and whitespace after a closing quote, collapsed so the quoted list can be
        /// split on "','".
        /// </summary>
        private static readonly Regex filterTextSep = new Regex(@"',\s+");

        #endregion Fields

        #region Public Constructors
        public QueryFromODataURL(Model.Datamodel model, string viewName, IEnumerable<KeyValuePair<string, StringValues>> queryParams,bool forODataEndpoint=false) {
            View = model.FindView(viewName);
            if (forODataEndpoint) {
                IncludeAccessTypeColumn = false;
                IncludeEClassColumn = false;
                CamelCasePropertyNames = false;
            }
            ParseQueryParams(queryParams);
            Validate();
        }
        #endregion Public Constructors

        #region Private Methods

        /// <summary>
        /// A null sequence leaves the defaults. Keys other than the five below are ignored, and a
        /// key with several values is handled once per value. int.Parse throws on a non-integer
        /// $top or $skip.
        /// </summary>
        private void ParseQueryParams(IEnumerable<KeyValuePair<string, StringValues>> queryParams) {
            if (queryParams == null) {
                return;
            }
            foreach (var kv in queryParams) {
                foreach (var param in kv.Value) {
                    switch (kv.Key) {
                        case "$top":
                            Fetch = int.Parse(param);
                            break;
                        case "$skip":
                            Offset = int.Parse(param);
                            break;
                        case "$select":
                            // Spaces are removed first, so "Name, ID" selects Name and ID.
                            Columns.AddRange(param.Replace(" ", "").Split(',').Select(x => GetField(x)));
                            break;
                        case "$orderby":
                            // "Name desc, ID" sorts Name DESC and ID ASC; a missing or
                            // unrecognised second word leaves the default ASC.
                            foreach (var col in param.Split(',').Select(x => x.Trim().Split(' '))) {
                                var sorting = new Sorting() { Field = GetField(col[0]) };
                                if (col.Length > 1) {
                                    sorting.Direction = col[1].ToUpperInvariant() == "DESC" ? Sorting.Dir.DESC : Sorting.Dir.ASC;
                                }
                                Sortings.Add(sorting);
                            }
                            break;

                        case "$filter":
                            Filter filter = null;
                            // Splits only on a lowercase " and ". Each new part becomes the left
                            // side, so parts A, B, C give (C AND (B AND A)).
                            foreach (var part in param.Split(" and ").Select(x => x.Trim())) {
                                var currentFilter = GetFilter(part);
                                if (filter != null) {
                                    filter = new Filter(currentFilter, "AND", filter);
                                }
                                else {
                                    filter = currentFilter;
                                }
                            }
                            // Assignment replaces any filter set earlier, including one from a
                            // previous $filter value.
                            FilterExpression = filter;
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// The method form is tried first, then the in form before the comparison form. This
        /// matters because "X in (1)" would also match the comparison pattern. When no pattern
        /// matches, null is returned.
        /// </summary>
        private Filter GetFilter(string part) {
            Filter filter = null;
            var filterMethodMatch = filterMethodInputRegex.Match(part);
            if (filterMethodMatch.Success) {
                filter = new Filter(GetField(filterMethodMatch.Groups[2].ToString()), filterMethodMatch.Groups[1].ToString().ToLowerInvariant(), filterMethodMatch.Groups[3].ToString());
            }
            else {
                var inMatch = filterInRegex.Match(part);
                var match = filterRegex.Match(part);
                if (inMatch.Success) {
                    List<String> values = null;
                    var valuesStr = inMatch.Groups[2].ToString();
                    // For quoted values, "'A', 'B'" becomes "'A','B'", splits into "'A" and "B'",
                    // and trimming the quotes yields A and B. For a numeric list, "1, 2.5" splits
                    // on commas into 1 and 2.5. If neither pattern matches, the values stay null.
                    if (filterTextValueRegex.IsMatch(valuesStr)) {
                        values = filterTextSep.Replace(valuesStr, "',").Split("','").Select(v => v.Trim().TrimStart('\'').TrimEnd('\'')).ToList();
                    }
                    else if (filterNumberValueRegex.IsMatch(valuesStr)) {
                        values = valuesStr.Split(',').Select(v => v.Trim()).ToList();
                    }
                    filter = new Filter(GetField(inMatch.Groups[1].ToString()), "in", values);
                }
                else if (match.Success) {
                    // The operator is lowercased, so "EQ" and "eq" give the same filter.
                    filter = new Filter(GetField(match.Groups[1].ToString()), match.Groups[2].ToString().ToLowerInvariant(), match.Groups[3].ToString());
                }
            }

            return filter;
        }
        #endregion Private Methods

    }
}
