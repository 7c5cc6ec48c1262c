/*
 * Maps EvM_Subscription rows as a PrimaryEntity tagged "Subscription" that holds two JSON
 * documents, a filter and a destination. Each is stored as NVARCHAR(MAX) text hidden from
 * serializers. Unmapped JRaw wrappers expose them as raw JSON under "filter" and "destination".
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Oblatec.Core.DataAccess.Entities;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Oblatec.Core.DataAccess
{
    [Table("EvM_Subscription")]
    public class Subscription : PrimaryEntity
    {
        public Subscription ()
        {
            EClass = "Subscription";
        }

        [JsonIgnore]
        [Column(TypeName = "NVARCHAR(MAX)")]
        public string Filter { get; set; }

        [NotMapped]
        [JsonProperty("filter")]
        public JRaw FilterJson
        {
            get { return Filter == null ? new JRaw("null") : new JRaw(Filter); }
            // Stores whatever text the JRaw yields from ToString, without parsing it.
            set { Filter = value.ToString(); }
        }

        [JsonIgnore]
        [Column(TypeName = "NVARCHAR(MAX)")]
        public string Destination { get; set; }

        [NotMapped]
        [JsonProperty("destination")]
        public JRaw DestinationJson
        {
            get { return Destination == null ? new JRaw("null") : new JRaw(Destination); }
            // The same as the filter setter: the text is kept as given, and a null column reads
            // back as a JSON null.
            set { Destination = value.ToString(); }
        }
    }
}
