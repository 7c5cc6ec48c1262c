/*
 * Stores WFM_SampleTransfer link rows as an AssociatedRecord. Each row moves a quantity from a
 * required in-sample to a required out-sample. It may name a step ID and a unit, and it carries a
 * transfer index.
 */
using Oblatec.Core.DataAccess.Entities;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Oblatec.Core.DataAccess
{
    /// <summary>
    /// A junction of a transfer between two samples (In and Out).
    /// </summary>
    [Table("WFM_SampleTransfer")]
    public class SampleTransfer : AssociatedRecord
    {

        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        public string StepID { get; set; }

        [Required]
        public int TransferIndex { get; set; }

        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        [Required]
        public string InSampleID { get; set; }

        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        [Required]
        public string OutSampleID { get; set; }

        /// <summary>
        /// Quantity is a non-nullable double, so a transfer saved without one records 0. The
        /// optional Unit is not checked against it here.
        /// </summary>
        [Required]
        public double Quantity { get; set; }

        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        public string Unit { get; set; }
    }
}
