/*
 * Maps SampleTransaction to PnS_SampleTransaction and stamps EClass. Each row requires a sample
 * ID, a transfer index, a date and a quantity, and may name a step ID.
 */
using Oblatec.Core.DataAccess.Entities;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Linq;

namespace Oblatec.Core.DataAccess
{
    /// <summary>
    /// Record transactions on tubes independently from any specific steps, ad-hoc.
    /// </summary>
    [Table("PnS_SampleTransaction")]
    public class SampleTransaction : PrimaryEntity
    {
        public SampleTransaction()
        {
            EClass = "SampleTransaction";
        }

        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        [Required]
        public string SampleID { get; set; }

        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        public string StepID { get; set; }

        /// <summary>
        /// TransferIndex and TakenDate are value types, so Required always passes. Unset values
        /// stay 0 and default(DateTime).
        /// </summary>
        [Required]
        public int TransferIndex { get; set; }

        [Required]
        public DateTime TakenDate { get; set; }

        /// <summary>
        /// Quantity is decimal here, whereas SampleTransfer.Quantity is double, so converting
        /// between the two may round.
        /// </summary>
        [Required]
        public decimal Quantity { get; set; }
    }
}
