/*
 * Maps a FACS population to AppFACS_ResultFACSPopulation. It links the population to its parent
 * and root, gating set, file and plate by 30-character identifiers.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using Oblatec.Core.DataAccess.Entities;

namespace Oblatec.Core.DataAccess
{
    [Table("AppFACS_ResultFACSPopulation")]
    public class ResultFACSPopulation : ResultEntity
    {
        public ResultFACSPopulation() : base()
        {
            EClass = "ResultFACSPopulation";
        }

        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        public string ParentID { get; set; }

        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        public string RootID { get; set; }

        /// <summary>
        /// The type is not nullable, so the column holds false unless set, and Required adds no
        /// further check.
        /// </summary>
        [Required]
        public bool IsTotal { get; set; }

        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        public string GatingSetID { get; set; }

        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        public string FileID { get; set; }

        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        public string PlateID { get; set; }

        /// <summary>
        /// Unbounded text with no declared column type, unlike the fixed-length identifier columns.
        /// </summary>
        public string Lineage { get; set; }
    }
}
