/*
 * Turns a JSON object into a query on the named view, with the class and access-type columns and
 * CLOBs included. Each filter is parsed and ANDed onto the expression. fetch and offset set
 * paging, sortings are appended in order, and operations are deserialized as a list. A null json
 * leaves only the defaults. Validate runs last, so any unknown field name throws.
 */
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using static Oblatec.Core.DataAccess.Queries.QueryDefinition;

namespace Oblatec.Core.DataAccess.Queries.Definitions {
    public class QueryFromJSON : QueryDefinition {


        #region Public Constructors

        public QueryFromJSON(Model.Datamodel model, string tableOrViewName, JObject json, DatasetQueryScope scope) {
            View = model.FindView(tableOrViewName);
            IncludeEClassColumn = true;
            IncludeAccessTypeColumn = true;
            IncludeClobs = true;
            JToken filters;
            if (json != null && json.TryGetValue("filters", out filters)) {
                foreach (JObject filter in filters) {
                    // AddFilter nests to the left, so filters A, B, C become ((A AND B) AND C);
                    // the scope is passed on to resolve lookup values.
                    AddFilter(ParseJSONFilter(filter, scope), "AND");
                }
            }
            if (json?["fetch"] != null) {
                Fetch = json["fetch"].Value<int>();
            }
            if (json?["offset"] != null) {
                Offset = json["offset"].Value<int>();
            }
            if (json?["sortings"] != null) {
                foreach (JObject sorting in json["sortings"]) {
                    Sortings.Add(ParseJSONSorting(sorting));
                }
            }
            if (json?["operations"] != null) {
                Operations = json["operations"].ToObject<List<Operation>>();

            }

            Validate();

        }
        #endregion Public Constructors
    }
}
