using Microsoft.Extensions.Primitives;
using System.Collections.Generic;

namespace Oblatec.Core.DataAccess.OData
{
    public interface IODataService
    {
        /// <summary>
        /// Returns the service metadata document as text.
        /// </summary>
        string GetMetadataEDMX();

        /// <summary>
        /// Creates a parentless, non-namespaced feed list of the available EntitySets
        /// </summary>
        ODataSetPayload GetRoot();
        /// <summary>
        /// The root feed in Atom form, with links built from hostname.
        /// </summary>
        string GetRootAtomFeed(string hostname);

        /// <summary>
        /// Creates a payload for an entityset (table/view) with ODataSettings added.
        /// </summary>
        /// <param name="view">the view/table to extract.</param>
        ODataSetPayload GetEntitySet(string view, IEnumerable<KeyValuePair<string, StringValues>> queryString);
        /// <summary>
        /// The entity set in Atom form. Query string options are applied as in GetEntitySet.
        /// </summary>
        string GetEntitySetAtomFeed(string hostname, string view, IEnumerable<KeyValuePair<string, StringValues>> queryString);
    }
}
