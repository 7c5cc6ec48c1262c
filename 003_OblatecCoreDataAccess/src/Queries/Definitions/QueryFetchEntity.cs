/*
 * Builds a query for the single row whose ID column equals the given id, with the access-type,
 * class and redacted options switched on; Validate throws if the view has no ID column.
 */
using Newtonsoft.Json.Linq;
using static Oblatec.Core.DataAccess.Queries.QueryDefinition;

namespace Oblatec.Core.DataAccess.Queries.Definitions {
    public class QueryFetchEntity : QueryDefinition {

        #region Public Constructors

        public QueryFetchEntity(Model.Datamodel model, string lcEClass, string id) {
            View = model.FindView(lcEClass);
            IncludeAccessTypeColumn = true;
            IncludeEClassColumn = true;
            IncludeRedacted = true;
            FilterExpression = new Filter(new Field("ID"), "eq", id);
            Validate();
        }

        #endregion Public Constructors
    }
}
