/*
 * Holds an OData JSON response body. The rows serialize under "value" next to a computed
 * "@odata.context", while Hostname and Name stay out of the JSON and only build that URL.
 */
using Microsoft.Extensions.Primitives;
using Newtonsoft.Json;
using Oblatec.Core.DataAccess.Adapters;
using Oblatec.Core.DataAccess.Managers;
using Oblatec.Core.DataAccess.Model;
using Oblatec.Core.DataAccess.Queries;
using Oblatec.Core.DataAccess.Queries.Definitions;
using System.Collections.Generic;

namespace Oblatec.Core.DataAccess.OData
{
    public class ODataSetPayload
    {
        [JsonIgnore]
        public string Hostname { get; set; }

        [JsonIgnore]
        public string Name { get; set; }

        [JsonProperty(PropertyName = "@odata.context")]
        public string ODataContext 
        { 
            get 
            {
                // Hostname "host" and Name "Orders" give "host/odata/$metadata#Orders"; a null or
                // empty Name drops the "#" part.
                return Hostname + "/odata/$metadata" + (string.IsNullOrEmpty(Name) ? "" : "#" + Name);
            } 
        }

        [JsonProperty(PropertyName = "value")]
        public IEnumerable<Dictionary<string, object>> Value { get; set; }
    }
}
