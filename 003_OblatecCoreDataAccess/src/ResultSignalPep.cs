/*
 * Maps a ResultSignalPep row to Assay_ResultSignalPep. The peptide sequence, its length and the
 * algorithm are required, and the protein sequence ID is optional. The algorithm parameters are
 * kept as NVARCHAR(MAX) text and serialized through ParametersJson as embedded JSON named
 * parameters.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using Newtonsoft.Json;
using Oblatec.Core.DataAccess.Entities;

namespace Oblatec.Core.DataAccess
{
    [Table("Assay_ResultSignalPep")]
    public class ResultSignalPep : ResultEntity
    {
        public ResultSignalPep() : base()
        {
            EClass = "ResultSignalPep";
        }

        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        public string ProtSeqID { get; set; }

        [StringLength(100)]
        [Column(TypeName = "VARCHAR(100)")]
        [Required]
        public string PeptideSeq { get; set; }

        /// <summary>
        /// Stored apart from PeptideSeq, so nothing here checks that it matches the sequence's
        /// length. As a non-nullable int, it is 0 unless set.
        /// </summary>
        [Required]
        public int Length { get; set; }

        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        [Required]
        public string Algorithm { get; set; }

        [JsonIgnore]
        [Column(TypeName = "NVARCHAR(MAX)")]
        public string Parameters { get; set; }

        [NotMapped]
        [JsonProperty("parameters")]
        public Newtonsoft.Json.Linq.JRaw ParametersJson
        {
            get
            {
                return (Parameters != null) ? new Newtonsoft.Json.Linq.JRaw(Parameters) : new Newtonsoft.Json.Linq.JRaw("null");
            }
            set
            {
                Parameters = value.ToString();
            }
        }
    }
}
