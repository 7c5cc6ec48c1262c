/*
 * Maps a feature on a bio-sequence to Assay_ResultSeqFeature, giving start and end positions, the
 * DNA and protein sequences as unbounded text, and a quality document. Quality is stored as
 * NVARCHAR(MAX) text and reaches JSON only through QualityJson, as an embedded value named
 * quality.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using Newtonsoft.Json;
using Oblatec.Core.DataAccess.Entities;

namespace Oblatec.Core.DataAccess
{
    [Table("Assay_ResultSeqFeature")]
    public class ResultSeqFeature : ResultEntity
    {
        public ResultSeqFeature() : base()
        {
            EClass = "ResultSeqFeature";
        }

        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        public string BioSequenceID { get; set; }

        /// <summary>
        /// Both positions are optional, and no order between them is enforced here.
        /// </summary>
        public int? PosStart { get; set; }
        public int? PosEnd { get; set; }

        [JsonIgnore]
        [Column(TypeName = "NVARCHAR(MAX)")]
        public string Quality { get; set; }

        [NotMapped]
        [JsonProperty("quality")]
        public Newtonsoft.Json.Linq.JRaw QualityJson
        {
            get
            {
                return (Quality != null) ? new Newtonsoft.Json.Linq.JRaw(Quality) : new Newtonsoft.Json.Linq.JRaw("null");
            }
            set
            {
                Quality = value.ToString();
            }
        }

        public string DnaSeq { get; set; }

        public string ProtSeq { get; set; }
    }
}
