/*
 * Declares a QueryDefinition subclass that adds no members of its own.
 */
using Oblatec.Core.DataAccess.Adapters;
using Oblatec.Core.DataAccess.Model;
using Oblatec.Core.DataAccess.SqlBuilders;

namespace Oblatec.Core.DataAccess.Queries.Definitions
{
    public class QuerySuggestEntities : QueryDefinition
    {
    }
}
