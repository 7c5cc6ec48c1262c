/*
 * Maps an online fermentation result to AppFerm_ResultFermOnline, tied to a FermentationID and
 * carrying a JSON document stored as text in Content. ContentJson exposes that text to JSON
 * serializers as a raw value named content, while Content itself is ignored by them.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using Newtonsoft.Json;
using Oblatec.Core.DataAccess.Entities;

namespace Oblatec.Core.DataAccess
{
    [Table("AppFerm_ResultFermOnline")]
    public class ResultFermOnline : ResultEntity
    {
        public ResultFermOnline() : base()
        {
            EClass = "ResultFermOnline";
        }

        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        public string FermentationID { get; set; }

        [JsonIgnore]
        [Column(TypeName = "NVARCHAR(MAX)")]
        public string Content { get; set; }

        [NotMapped]
        [JsonProperty("content")]
        public Newtonsoft.Json.Linq.JRaw ContentJson
        {
            get
            {
                // Null text becomes the JSON literal null.
                return (Content != null) ? new Newtonsoft.Json.Linq.JRaw(Content) : new Newtonsoft.Json.Linq.JRaw("null");
            }
            set
            {
                Content = value.ToString();
            }
        }
    }
}
