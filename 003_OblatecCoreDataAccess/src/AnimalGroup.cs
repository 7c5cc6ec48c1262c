/*
 * Maps rows of the PnS_AnimalGroup table as a PrimaryEntity that tags itself with EClass
 * "AnimalGroup" and adds a required OriginID of at most 30 characters.
 */
using Oblatec.Core.DataAccess.Entities;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Oblatec.Core.DataAccess
{
    [Table("PnS_AnimalGroup")]
    public class AnimalGroup : PrimaryEntity
    {
        public AnimalGroup ()
        {
            EClass = "AnimalGroup";
        }

        [StringLength(30)]
        [Column(TypeName = "VARCHAR(30)")]
        [Required]
        public string OriginID { get; set; }

    }
}
