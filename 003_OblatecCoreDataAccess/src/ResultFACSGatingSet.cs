/*
 * Maps a FACS gating set to AppFACS_ResultFACSGatingSet, with a description, the plate and file it
 * belongs to, and its parameters. Parameters are kept as NVARCHAR(MAX) text. They are serialized
 * as embedded JSON named parameters through ParametersJson, while the text property itself is
 * hidden from JSON.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using Newtonsoft.Json;
using Oblatec.Core.DataAccess.Entities;

namespace Oblatec.Core.DataAccess
{
    [Table("AppFACS_ResultFACSGatingSet")]
    public class ResultFACSGatingSet : ResultEntity
    {
        public ResultFACSGatingSet() : base()
        {
            EClass = "ResultFACSGatingSet";
        }

        [StringLength(100)]
        [Column(TypeName = "NVARCHAR(100)")]
        public string Description { get; set; }

        [JsonIgnore]
        [Column(TypeName = "NVARCHAR(MAX)")]
        public string Parameters { get; set; }

        [NotMapped]
        [JsonProperty("parameters")]
        public Newtonsoft.Json.Linq.JRaw ParametersJson
        {
            get
            {
                // A null column becomes JSON null. Any other text is written unquoted, so it must
                // already be valid JSON.
                return (Parameters != null) ? new Newtonsoft.Json.Linq.JRaw(Parameters) : new Newtonsoft.Json.Linq.JRaw("null");
            }
            set
            {
                Parameters = value.ToString();
            }
        }

        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        public string PlateID { get; set; }

        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        public string FileID { get; set; }
    }
}
