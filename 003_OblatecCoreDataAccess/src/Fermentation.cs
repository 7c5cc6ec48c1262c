/*
 * Maps Fermentation to PnS_Fermentation. It holds a required origin ID, optional bioreactor and
 * cell clone IDs, optional start, end and inoculation times, a volume in millilitres and a Setup
 * blob. Setup is kept as raw text that JSON skips, and it is serialized only through SetupJson,
 * which embeds it as raw JSON.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Oblatec.Core.DataAccess.Entities;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Oblatec.Core.DataAccess
{
    /// <summary>
    /// Use this subject to record the vessels and inoculation date for bioreactors and spinners. 
    /// </summary>
    [Table("PnS_Fermentation")]
    public class Fermentation : PrimaryEntity
    {
        public Fermentation()
        {
            EClass = "Fermentation";
        }

        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        [Required]
        public string OriginID { get; set; }

        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        public string BioreactorID { get; set; }

        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        public string CellCloneID { get; set; }

        /// <summary>
        /// Start and end each appear twice, as DateStart/DateEnd and as DtiStart/DtiEnd. All are
        /// nullable and independent, so any of them may be set without the others.
        /// </summary>
        public DateTime? DateStart { get; set; }

        public DateTime? DtiStart { get; set; }

        public DateTime? DateEnd { get; set; }

        public DateTime? DtiEnd { get; set; }

        public DateTime? DtiInoculation { get; set; }

        [JsonIgnore]
        [Column(TypeName = "NVARCHAR(MAX)")]
        public string Setup { get; set; }

        [NotMapped]
        [JsonProperty("setup")]
        public JRaw SetupJson
        {
            get
            {
                // A null Setup serializes as the JSON literal null. Assigning SetupJson replaces
                // Setup with the token's text.
                if (Setup != null)
                    return new JRaw(Setup);
                else
                    return new JRaw("null");
            }
            set
            {
                Setup = value.ToString();
            }
        }

        public double? Volume_ml { get; set; }
    }
}
