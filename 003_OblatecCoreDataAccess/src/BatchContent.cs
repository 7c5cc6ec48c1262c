/*
 * Maps PnS_BatchContent rows, an AssociatedRecord that links a required BatchID to a required
 * CompoundID with an optional concentration and unit. ContentBatchID is an optional second batch
 * reference. Free-form attributes are stored as JSON text and serialized through AttributesJson.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Oblatec.Core.DataAccess.Entities;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Oblatec.Core.DataAccess
{
    [Table("PnS_BatchContent")]
    public class BatchContent : AssociatedRecord
    {
        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        [Required]
        public string BatchID { get; set; }

        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        public string ContentBatchID { get; set; }

        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        [Required]
        public string CompoundID { get; set; }

        /// <summary>
        /// A double, unlike the decimal Dose in AnimalGroupDose, so concentrations are held as
        /// approximate binary floating point.
        /// </summary>
        public double? Conc { get; set; }

        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        public string ConcUnit { get; set; }

        [JsonIgnore]
        [Column(TypeName = "NVARCHAR(MAX)")]
        public string Attributes { get; set; }

        [NotMapped]
        [JsonProperty("attributes")]
        public JRaw AttributesJson
        {
            // Null Attributes give a JSON null, and any other text is passed through unparsed.
            get { return Attributes == null ? new JRaw("null") : new JRaw(Attributes); }
            set { Attributes = value.ToString(); }
        }
    }
}
