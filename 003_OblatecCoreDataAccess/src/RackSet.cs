using Oblatec.Core.DataAccess.Entities;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Oblatec.Core.DataAccess
{
    /// <summary>
    /// Track the placement of samples into rack(s) at a specific time in order to record the rack layout.
    /// </summary>
    [Table("PnS_RackSet")]
    public class RackSet : PrimaryEntity
    {
        /// <summary>
        /// EClass is fixed to the class name so each stored row carries its type tag.
        /// </summary>
        public RackSet() {
            EClass = "RackSet";
        }

        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        [Required]
        public string PlateID { get; set; }

        /// <summary>
        /// Both the UTC instant and a separate date are required; neither is derived from the other
        /// in this class.
        /// </summary>
        [Required]
        public DateTime RecordedUtc { get; set; }

        [Required]
        public DateTime RecordedDate { get; set; }
    }
}
