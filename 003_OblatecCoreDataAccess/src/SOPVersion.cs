/*
 * Maps SOPVersion to WFM_SOPVersion and stamps EClass. Each row requires the ID of its SOP and
 * holds its own optional ProtocolText, unbounded like SOP.ProtocolText.
 */
using Oblatec.Core.DataAccess.Entities;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Oblatec.Core.DataAccess
{
    [Table("WFM_SOPVersion")]
    public class SOPVersion : PrimaryEntity
    {
        public SOPVersion()
        {
            EClass = "SOPVersion";
        }


        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        [Required]
        public string SOPID { get; set; }

        public string ProtocolText { get; set; }
    }
}
