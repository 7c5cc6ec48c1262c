/*
 * Stores PnS_RackTube link rows as an AssociatedRecord. Each row places one sample at a row and
 * column in a rack set, and both IDs are required.
 */
using Oblatec.Core.DataAccess.Entities;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Oblatec.Core.DataAccess
{
    /// <summary>
    /// Records the placement of tubes onto racks
    /// </summary>
    [Table("PnS_RackTube")]
    public class RackTube : AssociatedRecord
    {
        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        [Required]
        public string RackSetID { get; set; }

        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        [Required]
        public string SampleID { get; set; }

        /// <summary>
        /// PosRow and PosCol are non-nullable ints, so an unset position is saved as 0. No range or
        /// numbering base is enforced here.
        /// </summary>
        [Required]
        public int PosRow { get; set; }

        [Required]
        public int PosCol { get; set; }
    }
}
