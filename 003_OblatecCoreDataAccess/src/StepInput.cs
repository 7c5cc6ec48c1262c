/*
 * Stores WFM_StepInput link rows as an AssociatedRecord. Each row ties a step to an entity, given
 * by ID plus class name, with a quantity and a position, all required.
 */
using Oblatec.Core.DataAccess.Entities;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Oblatec.Core.DataAccess
{
    [Table("WFM_StepInput")]
    public class StepInput : AssociatedRecord
    {
        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        [Required]
        public string StepID { get; set; }

        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        [Required]
        public string EntityID { get; set; }
        
        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        [Required]
        public string EntityClass { get; set; }

        [Required]
        public decimal Quantity { get; set; }

        /// <summary>
        /// Position is a required int, so it defaults to 0 when unset. Uniqueness or order of
        /// positions within a step is not enforced here.
        /// </summary>
        [Required]
        public int Position { get; set; }
    }
}
