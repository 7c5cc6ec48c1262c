/*
 * Maps one FACS count row to AppFACS_ResultFACSCount. It links a tube, gating set and population
 * by 30-character identifiers and holds the count with its percentages of parent and total.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using Oblatec.Core.DataAccess.Entities;

namespace Oblatec.Core.DataAccess
{
    [Table("AppFACS_ResultFACSCount")]
    public class ResultFACSCount : ResultEntity
    {
        public ResultFACSCount() : base()
        {
            EClass = "ResultFACSCount";
        }

        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        public string TubeID { get; set; }

        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        public string GatingSetID { get; set; }

        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        public string PopulationID { get; set; }

        /// <summary>
        /// All three figures are nullable and independent. The percentages are stored as given, not
        /// derived from Count.
        /// </summary>
        public int? Count { get; set; }
        public decimal? PctParent { get; set; }
        public decimal? PctTotal { get; set; }
    }
}
