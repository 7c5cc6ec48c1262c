/*
 * Maps a per-sample quantity for an MS hit to AppMS_ResultMSQuantity. HitID and SampleID are both
 * required and name the hit and the sample the row belongs to.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using Oblatec.Core.DataAccess.Entities;

namespace Oblatec.Core.DataAccess
{
    [Table("AppMS_ResultMSQuantity")]
    public class ResultMSQuantity : ResultEntity
    {
        public ResultMSQuantity() : base()
        {
            EClass = "ResultMSQuantity";
        }

        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        [Required]
        public string HitID { get; set; }

        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        [Required]
        public string SampleID { get; set; }

        public double? Area { get; set; }
        public double? Quantity { get; set; }

        /// <summary>
        /// Only 10 characters, far shorter than the value-text columns of the other result tables.
        /// </summary>
        [StringLength(10)]
        [Column(TypeName = "VARCHAR(10)")]
        public string QuantityText { get; set; }

        public string Spectrum { get; set; }
    }
}
