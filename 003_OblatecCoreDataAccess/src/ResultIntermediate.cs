/*
 * Maps an intermediate result to Assay_ResultIntermediate, whose only own data is a JSON document
 * stored as NVARCHAR(MAX) text. Serializers see it through ContentJson as embedded JSON named
 * content rather than as an escaped string.
 */
using System.ComponentModel.DataAnnotations.Schema;

using Newtonsoft.Json;
using Oblatec.Core.DataAccess.Entities;

namespace Oblatec.Core.DataAccess
{
    [Table("Assay_ResultIntermediate")]
    public class ResultIntermediate : ResultEntity
    {
        public ResultIntermediate() : base()
        {
            EClass = "ResultIntermediate";
        }

        [JsonIgnore]
        [Column(TypeName = "NVARCHAR(MAX)")]
        public string Content { get; set; }

        [NotMapped]
        [JsonProperty("content")]
        public Newtonsoft.Json.Linq.JRaw ContentJson
        {
            get
            {
                // Null text maps to JSON null.
                return (Content != null) ? new Newtonsoft.Json.Linq.JRaw(Content) : new Newtonsoft.Json.Linq.JRaw("null");
            }
            set
            {
                Content = value.ToString();
            }
        }
    }
}
