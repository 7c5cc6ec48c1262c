/*
 * Maps Approval rows to WFM_Approval, stamping EClass in the constructor. Each row links an
 * experiment ID and a result set ID, each up to 30 VARCHAR characters, with Notes that have no
 * length attribute.
 */
using Oblatec.Core.DataAccess.Entities;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Oblatec.Core.DataAccess
{
    [Table("WFM_Approval")]
    public class Approval : PrimaryEntity
    {
        public Approval()
        {
            EClass = "Approval";
        }

        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        public string ExperimentID { get; set; }

        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        public string ResultSetID { get; set; }

        public string Notes { get; set; }
    }
}
