/*
 * Stores Bio_PlasmidCompound link rows as an AssociatedRecord. Each row requires a plasmid ID and
 * a compound ID, each up to 30 VARCHAR characters.
 */
using Oblatec.Core.DataAccess.Entities;
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Oblatec.Core.DataAccess
{
    /// <summary>
    /// Associates a plasmid subject with a compound.
    /// </summary>
    [Table("Bio_PlasmidCompound")]
    public class PlasmidCompound : AssociatedRecord
    {
        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        [Required]
        public string PlasmidID { get; set; }

        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        [Required]
        public string CompoundID { get; set; }

        /// <summary>
        /// Type is not Required, so a plasmid–compound link may carry no label.
        /// </summary>
        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        public string Type { get; set; }
    }
}
